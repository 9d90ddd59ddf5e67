using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class LevelTests : GameTest
{
    /// <summary>Wins levels 1..id-1, opens the map and plays level id through its pillow and the start-level window.</summary>
    private void EnterLevel(int id)
    {
        StartToMenu();
        UserData.instance.tutorial.PassScenario(100500);
        UserData.instance.tutorial.PassScenario(id);
        for (int i = 1; i < id; i++)
            UserData.instance.levelStatistics.AddCompletionResult(LevelLibrary.instance.GetItem(i), 5000);
        Do("click playBtn");
        Assert.True(WaitFor(() => GlobalSceneManager.instance.IsMapScene() && MapScene.instance != null), "the map did not open");
        Wait(1);
        Assert.True(WaitFor(() => !CatchMeManager.Instance.IsRunning), "the kitten kept running");
        Do("click Pillow_" + id);
        Assert.True(WaitFor(() => Find("WindowStartLevel(Clone)") != null, 3f), "no start-level window\n" + string.Join("\n", Errors));
        Do("click WindowStartLevel(Clone)/buttonsController/playBtn");
        Assert.True(WaitFor(() => GlobalSceneManager.instance.IsLevelScene(), 10f), "the level did not open");
        Wait(3);
    }

    private static PlayPanel Panel => PlayPanel.instance;
    private static LevelData Level => LevelScene.levelData;

    /// <summary>The screen point of a cell's centre (screen and world map one to one).</summary>
    private static string Point(CellData cell)
    {
        Transform t = Panel.transform;
        float x = t.localPosition.x + cell.col * PlayPanel.CELL_WIDTH * t.localScale.x;
        float y = t.localPosition.y - cell.row * PlayPanel.CELL_HEIGHT * t.localScale.y;
        return FormattableString.Invariant($"{x} {y}");
    }

    /// <summary>Drags the gem of one cell onto the next, as a finger does, and lets the move play out.</summary>
    private void Swap(CellData from, CellData to)
    {
        Do("press " + Point(from), "move " + Point(to), "release");
        WaitFor(() => Panel.interactionAllowed, 10f);
    }

    /// <summary>Waits for the board to settle and the prestart goals window to close itself.</summary>
    private void WaitForPlay()
    {
        Assert.True(WaitFor(() => Panel != null && Panel.isLoaded && Panel.interactionAllowed && WindowsManager.instance.HasNoOpenWindows(), 10f), "the board did not take input\n" + string.Join("\n", Errors));
    }

    /// <summary>Errors of the level's own code (the start-level window and the loader lack art outside these jobs).</summary>
    private List<string> LevelErrors => Errors.Where(e => !e.Contains("LoadingWindowController") && !e.Contains("ChampionsPanelController") && !e.Contains("SocialFriendsWindowController")).ToList();

    /// <summary>Whether swapping the plain gems of two cells would line up three of a colour.</summary>
    private static bool LinesUp(CellData a, CellData b)
    {
        ColorLibItem ColorAt(CellData c) => (c == a ? b : c == b ? a : c).gem?.color;
        foreach (CellData c in new[] { a, b })
            foreach ((int dr, int dc) in new[] { (0, 1), (1, 0) })
            {
                int n = 1;
                for (CellData x = c.GetAdjacentCell(dr, dc); x != null && ColorAt(x) == ColorAt(c); x = x.GetAdjacentCell(dr, dc)) n++;
                for (CellData x = c.GetAdjacentCell(-dr, -dc); x != null && ColorAt(x) == ColorAt(c); x = x.GetAdjacentCell(-dr, -dc)) n++;
                if (n >= 3) return true;
            }
        return false;
    }

    private static bool Plain(CellData c) => c != null && c.enabled && c.gem != null && c.gem.libItem == GemLibrary.instance.simpleItem;

    [Fact]
    public void J33_SwapsMatchScoreAndRefillAMissSwapsBackFreeAndAStuckBoardIsShuffled()
    {
        if (Isolate()) return;
        EnterLevel(3);
        WaitForPlay();

        // The hint's move (its first two gems) lines up: score, one move spent, the board refilled.
        List<GemData> hint = Level.gems.GetRandomTurnVariant();
        int moves = Level.turnLeftCount;
        Swap(hint[0].cell, hint[1].cell);
        Assert.True(Level.score > 0, "no score\n" + string.Join("\n", LevelErrors));
        Assert.Equal(moves - 1, Level.turnLeftCount);
        Assert.All(Level.cells.list.Where(c => c.enabled), c => Assert.NotNull(c.gem));

        // A swap that lines up nothing goes back and costs no move.
        CellData a = Level.cells.list.First(c => Plain(c) && Plain(c.rightCell) && c.gem.color != c.rightCell.gem.color && !LinesUp(c, c.rightCell));
        CellData b = a.rightCell;
        GemData gemA = a.gem, gemB = b.gem;
        int score = Level.score;
        Swap(a, b);
        Assert.Same(gemA, a.gem);
        Assert.Same(gemB, b.gem);
        Assert.Equal(score, Level.score);
        Assert.Equal(moves - 1, Level.turnLeftCount);

        // A board left without a move (forced here by the panel's own switch) is shuffled after the move.
        Panel.HackNeedShuffle = true;
        Dictionary<GemData, int> columns = Level.gems.list.Where(g => g.cell != null).ToDictionary(g => g, g => g.cell.col);
        hint = Level.gems.GetRandomTurnVariant();
        Swap(hint[0].cell, hint[1].cell);
        Panel.HackNeedShuffle = false;
        // Falls keep a gem in its column; the shuffle deals gems across columns.
        Assert.True(columns.Count(p => p.Key.cell != null && p.Key.cell.col != p.Value) > 4, "no shuffle");
        Assert.True(Level.gems.CheckHasMoves());
        Assert.Empty(LevelErrors);
    }

    /// <summary>Plays the hint's move until the level is done or the count runs out; returns the moves made.</summary>
    private int PlayHints(int count)
    {
        int made = 0;
        for (; made < count && !LevelScene.playDone; made++)
        {
            List<GemData> hint = Level.gems.GetRandomTurnVariant();
            if (hint == null) break;
            Swap(hint[0].cell, hint[1].cell);
        }
        return made;
    }

    [Fact]
    public void Scratch()
    {
        if (Isolate()) return;
        int id = int.Parse(System.Environment.GetEnvironmentVariable("JL_LEVEL") ?? "1");
        EnterLevel(id);
        WaitForPlay();
        var log = new System.Text.StringBuilder();
        for (int i = 0; i < 30 && !LevelScene.playDone; i++)
        {
            PlayHints(1);
            log.AppendLine($"move {i}: score {Level.score} left {Level.turnLeftCount} done {LevelScene.playDone} cond {Level.TestConditionComplete(0)} t {Time.time}");
        }
        Wait(3);
        log.AppendLine("windows: " + string.Join(",", WindowsManager.instance.OpenedWindows.Select(w => w.name)));
        System.IO.File.WriteAllText("/tmp/jl/log.txt", log.ToString());
        System.IO.File.WriteAllText("/tmp/jl/dump.txt", FrameLoop.Dump());
        System.IO.File.WriteAllText("/tmp/jl/errors.txt", string.Join("\n-----\n", LevelErrors));
    }
}
