using UnityEngine;
using Xunit;

/// <summary>What the tests that play inside a level share: the board, its cells and a finger's swap.</summary>
public abstract class LevelTest : GameTest
{
    protected static PlayPanel Panel => PlayPanel.instance;
    protected static LevelData Level => LevelScene.levelData;

    protected static CellData Cell(int row, int col) => Level.cells.matrix[row][col];

    /// <summary>Starts, opens the map with Play and plays level id through its pillow and the start-level window.</summary>
    protected void EnterLevel(int id, int startBoost = 0, bool tutorialPassed = true)
    {
        StartToMenu();
        UserData.instance.tutorial.PassScenario(100500);
        Do("click playBtn");
        OpenFromMap(id, startBoost, tutorialPassed);
    }

    /// <summary>Once the map opens: wins the levels before id (and passes its tutorial unless told not to), and opens level id
    /// from its pillow with Play, a start boost ticked where one is given.</summary>
    protected void OpenFromMap(int id, int startBoost = 0, bool tutorialPassed = true)
    {
        if (tutorialPassed)
            UserData.instance.tutorial.PassScenario(id);
        for (int i = 1; i < id; i++)
            UserData.instance.levelStatistics.AddCompletionResult(LevelLibrary.instance.GetItem(i), 5000);
        if (startBoost > 0)
            UserData.instance.AddBoost(startBoost, 1);
        Assert.True(WaitFor(() => GlobalSceneManager.instance.IsMapScene() && MapScene.instance != null), "the map did not open");
        Wait(1);
        Assert.True(WaitFor(() => !CatchMeManager.Instance.IsRunning), "the kitten kept running");
        Do("click Pillow_" + id);
        Assert.True(WaitFor(() => Find("WindowStartLevel(Clone)") != null, 3f), "no start-level window " + WindowsAndErrors());
        if (startBoost > 0)
        {
            Wait(0.5f);
            Do("click StartLevelBoostItem(Clone)/toggle");
        }
        Do("click WindowStartLevel(Clone)/buttonsController/playBtn");
        Assert.True(WaitFor(() => GlobalSceneManager.instance.IsLevelScene(), 10f), "the level did not open");
        Wait(3);
    }

    /// <summary>Takes up the boost bar's boost that fits, as a tap on its button.</summary>
    protected static void ClickBoost(Func<BoostLibItem, bool> which)
    {
        BoostItemController boost = UnityEngine.Object.FindObjectsOfType<BoostItemController>().First(b => b.gameObject.activeInHierarchy && which(b.boostData));
        Assert.True(UICamera.SimulateClick(boost.transform.Find("buttonObject").gameObject));
        Wait(0.1f);
    }

    /// <summary>The screen point of a cell's centre (screen and world map one to one).</summary>
    protected static string Point(CellData cell)
    {
        Transform t = Panel.transform;
        float x = t.localPosition.x + cell.col * PlayPanel.CELL_WIDTH * t.localScale.x;
        float y = t.localPosition.y - cell.row * PlayPanel.CELL_HEIGHT * t.localScale.y;
        return FormattableString.Invariant($"{x} {y}");
    }

    /// <summary>Drags the gem of one cell onto the next, as a finger does, and lets the move play out.</summary>
    protected void Swap(CellData from, CellData to)
    {
        Do("press " + Point(from), "move " + Point(to), "release");
        WaitFor(() => Panel.interactionAllowed, 10f);
    }

    /// <summary>The open windows, then the errors logged: the detail of a failed wait.</summary>
    protected string WindowsAndErrors() => string.Join(",", WindowsManager.instance.OpenedWindows.Select(w => w.name)) + "\n" + string.Join("\n", Errors);

    protected const string Offer = "WindowAdditionalMoves(Clone)";

    /// <summary>Plays the moves until the level is lost and the extra-moves offer opens. A board left with no swap at the end
    /// goes straight to the fail window (no offer): then the level is replayed.</summary>
    protected void PlayToOffer(Action playMoves)
    {
        for (int attempt = 0; attempt < 6 && Find(Offer) == null; attempt++)
        {
            if (attempt > 0)
            {
                Assert.True(Find("WindowLevelFail(Clone)") != null && !Level.gems.CheckHasMoves(), "no extra-moves offer: moves " + Level.turnLeftCount + " windows " + WindowsAndErrors());
                Wait(1);
                Do("click WindowLevelFail(Clone)/replayBtn");
                Assert.True(WaitFor(() => Panel != null && Panel.isLoaded && Level.turnLeftCount > 0 && Panel.interactionAllowed && WindowsManager.instance.HasNoOpenWindows(), 15f), "the replay did not take input: lives " + UserData.instance.life.count + " windows " + WindowsAndErrors());
            }
            playMoves();
            WaitFor(() => Find(Offer) != null || Find("WindowLevelFail(Clone)") != null, 10f);
        }
        Assert.True(Find(Offer) != null, $"no extra-moves offer {Level.turnLeftCount} {LevelScene.playDone} " + WindowsAndErrors());
    }

    /// <summary>Plays the hint's move until the win window opens.</summary>
    protected void PlayToWin()
    {
        for (int i = 0; i < 30 && !LevelScene.playDone; i++)
        {
            List<GemData> hint = Level.gems.GetRandomTurnVariant();
            Swap(hint[0].cell, hint[1].cell);
        }
        Assert.True(WaitFor(() => Find("WindowLevelWin(Clone)") != null, 15f), "no win window\n" + string.Join("\n", Errors));
    }
}
