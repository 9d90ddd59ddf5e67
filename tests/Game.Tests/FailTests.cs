using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class FailTests : LevelTest
{
    private const string Offer = "WindowAdditionalMoves(Clone)";

    /// <summary>Opens level 12 from the map and plays its moves out with the hint's moves, which leave its whirl and bubble goals unmet.</summary>
    private void PlayLevelOut()
    {
        EnterLevel(12);
        Assert.True(WaitFor(() => Panel != null && Panel.isLoaded && Panel.interactionAllowed && WindowsManager.instance.HasNoOpenWindows(), 15f), "the board did not take input");
        // A board left with no swap at the end goes straight to the fail window (no offer): then replay.
        for (int attempt = 0; attempt < 3 && Find(Offer) == null; attempt++)
        {
            if (attempt > 0)
            {
                Assert.True(Find("WindowLevelFail(Clone)") != null && !Level.gems.CheckHasMoves(), "no extra-moves offer: moves " + Level.turnLeftCount + " windows " + string.Join(",", WindowsManager.instance.OpenedWindows.Select(w => w.name)) + "\n" + string.Join("\n", Errors));
                Wait(1);
                Do("click WindowLevelFail(Clone)/replayBtn");
                Assert.True(WaitFor(() => Panel != null && Panel.isLoaded && Level.turnLeftCount > 0 && Panel.interactionAllowed && WindowsManager.instance.HasNoOpenWindows(), 15f), "the replay did not take input");
            }
            for (int i = 0; i < 40 && Find(Offer) == null && !LevelScene.playDone; i++)
            {
                List<GemData> move = Enumerable.Range(0, 30).Select(_ => Level.gems.GetRandomTurnVariant()).FirstOrDefault(v => v != null);
                if (move == null) { Wait(1); continue; }
                Do("press " + Point(move[0].cell), "move " + Point(move[1].cell), "release");
                WaitFor(() => Panel.interactionAllowed || Find(Offer) != null, 10f);
            }
            WaitFor(() => Find(Offer) != null || Find("WindowLevelFail(Clone)") != null, 10f);
        }
        Assert.True(Find(Offer) != null, "no extra-moves offer\n" + string.Join("\n", Errors));
        Assert.Equal(0, Level.turnLeftCount);
        Assert.False(Level.TestVictory(0));
        Wait(1);
    }

    [Fact]
    public void J40_OutOfMovesExtraMovesBoughtForCoinsResumePlay()
    {
        if (Isolate()) return;
        PlayLevelOut();
        UserData.instance.money.SetCount(CurrencyLibrary.instance.GetItem(2).name, 500);
        Assert.True(Find(Offer + "/view/buyPanel/panelObject") != null, "no buy offer");

        Do("click " + Offer + "/view/buyPanel/buttonObject");
        Assert.True(WaitFor(() => Find(Offer) == null && Panel.interactionAllowed, 10f), "play did not resume\n" + string.Join("\n", Errors));
        Assert.Equal(BoostLibrary.instance.GetItem(12).effectCounter, Level.turnLeftCount);
        Assert.True(Money < 500, "no coins taken");
        Assert.False(LevelScene.playDone);
        NoErrors();
    }

    [Fact]
    public void J40_ClosingTheOfferFailsTheLevelAndCostsALife()
    {
        if (Isolate()) return;
        PlayLevelOut();
        int lives = UserData.instance.life.count;

        Do("click " + Offer + "/view/closeBtn");
        Assert.True(WaitFor(() => Find("WindowLevelFail(Clone)") != null, 5f), "no fail window\n" + string.Join("\n", Errors));
        Assert.Equal(lives - 1, UserData.instance.life.count);
        NoErrors();
    }
}
