using UnityEngine;
using Xunit;

/// <summary>What the tests that play inside a level share: the board, its cells and a finger's swap.</summary>
public abstract class LevelTest : GameTest
{
    protected static PlayPanel Panel => PlayPanel.instance;
    protected static LevelData Level => LevelScene.levelData;

    protected static CellData Cell(int row, int col) => Level.cells.matrix[row][col];

    /// <summary>Errors of the level's own code (the loader animation lacks art, outside these jobs).</summary>
    protected List<string> LevelErrors => Errors.Where(e => !e.Contains("LoadingWindowController")).ToList();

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

    /// <summary>Plays the hint's move until the win window opens.</summary>
    protected void PlayToWin()
    {
        for (int i = 0; i < 30 && !LevelScene.playDone; i++)
        {
            List<GemData> hint = Level.gems.GetRandomTurnVariant();
            Swap(hint[0].cell, hint[1].cell);
        }
        Assert.True(WaitFor(() => Find("WindowLevelWin(Clone)") != null, 15f), "no win window\n" + string.Join("\n", LevelErrors));
    }
}
