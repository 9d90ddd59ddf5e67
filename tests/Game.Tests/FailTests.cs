/*
 * Plays level 12 until its moves run out, then checks the two ways out of the extra-moves offer:
 * buying moves for coins resumes play, and closing the offer fails the level and takes a life.
 * PlayLevelOut drives the board through random turn variants inside PlayToOffer and leaves the
 * offer open for each test.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class FailTests : LevelTest
{
    /// <summary>Opens level 12 from the map and plays its moves out with the hint's moves, which leave its whirl and bubble goals unmet.</summary>
    private void PlayLevelOut()
    {
        EnterLevel(12);
        Assert.True(WaitFor(() => Panel != null && Panel.isLoaded && Panel.interactionAllowed && WindowsManager.instance.HasNoOpenWindows(), 15f), "the board did not take input");
        PlayToOffer(() =>
        {
            // At most 40 moves are made; the loop also stops as soon as the offer shows or play is
            // done.
            for (int i = 0; i < 40 && Find(Offer) == null && !LevelScene.playDone; i++)
            {
                // Makes up to 30 random draws and keeps the first variant that is not null; with
                // none, a second of frames passes and the attempt still counts toward the 40.
                List<GemData> move = Enumerable.Range(0, 30).Select(_ => Level.gems.GetRandomTurnVariant()).FirstOrDefault(v => v != null);
                if (move == null) { Wait(1); continue; }
                // A move is a drag from the first gem's cell to the second gem's cell.
                Do("press " + Point(move[0].cell), "move " + Point(move[1].cell), "release");
                WaitFor(() => Panel.interactionAllowed || Find(Offer) != null, 10f);
            }
        });
        // The moves must be used up without a win, so that the offer is the out-of-moves one.
        Assert.Equal(0, Level.turnLeftCount);
        Assert.False(Level.TestVictory(0));
        Wait(1);
    }

    [Fact]
    public void OutOfMovesExtraMovesBoughtForCoinsResumePlay()
    {
        if (Isolate()) return;
        PlayLevelOut();
        // Coins are set to 500 after the offer opens; the asserts then need a move count equal to
        // boost 12's effect counter and a balance below 500.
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
    public void ClosingTheOfferFailsTheLevelAndCostsALife()
    {
        if (Isolate()) return;
        PlayLevelOut();
        // Closing the offer must open the fail window and cost exactly one life.
        int lives = UserData.instance.life.count;

        Do("click " + Offer + "/view/closeBtn");
        Assert.True(WaitFor(() => Find("WindowLevelFail(Clone)") != null, 5f), "no fail window\n" + string.Join("\n", Errors));
        Assert.Equal(lives - 1, UserData.instance.life.count);
        NoErrors();
    }
}
