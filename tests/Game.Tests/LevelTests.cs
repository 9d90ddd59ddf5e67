using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class LevelTests : LevelTest
{
    /// <summary>Quits the level (escape, then OK) back to the map.</summary>
    private void QuitToMap()
    {
        Do("key escape");
        Assert.True(WaitFor(() => Find("WindowAlert(Clone)") != null, 3f), "no quit confirm");
        Do("click WindowAlert(Clone)/okBtn");
        Assert.True(WaitFor(() => GlobalSceneManager.instance.IsMapScene(), 10f), "the map did not open\n" + string.Join("\n", Errors));
    }

    /// <summary>Waits for the board to settle and the prestart goals window to close itself.</summary>
    private void WaitForPlay()
    {
        Assert.True(WaitFor(() => Panel != null && Panel.isLoaded && Panel.interactionAllowed && WindowsManager.instance.HasNoOpenWindows(), 10f), "the board did not take input\n" + string.Join("\n", Errors));
    }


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

    /// <summary>Makes every gem plain, coloured so that no three of a colour line up in a row or a column.</summary>
    private static void PaintWithNoMatch()
    {
        foreach (CellData c in Level.cells.list.Where(c => c.enabled && c.gem != null))
        {
            Level.gems.TransformGem(c.gem, GemLibrary.instance.simpleItem);
            c.gem.ChangeColor(ColorLibrary.instance.GetItem(1 + (2 * c.row + c.col) % 5));
        }
    }

    [Fact]
    public void SwapsMatchScoreAndRefillAMissSwapsBackFreeAndAStuckBoardIsShuffled()
    {
        if (Isolate()) return;
        EnterLevel(3);
        WaitForPlay();

        // The hint's move (its first two gems) lines up: score, one move spent, the board refilled.
        List<GemData> hint = Level.gems.GetRandomTurnVariant();
        int moves = Level.turnLeftCount;
        Swap(hint[0].cell, hint[1].cell);
        Assert.True(Level.score > 0, "no score\n" + string.Join("\n", Errors));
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

        // A board whose only swaps pair a colour bomb with runes has no move: the hint shows none, and once a refused
        // swap leaves the board idle, it is shuffled.
        PaintWithNoMatch();
        Level.gems.TransformGem(Cell(3, 3).gem, GemLibrary.instance.colorBombItem);
        foreach (CellData c in new[] { Cell(2, 3), Cell(4, 3), Cell(3, 2), Cell(3, 4) })
        {
            Level.gems.TransformGem(c.gem, GemLibrary.instance.GetItem((int)GemLibrary.GEM_TYPES.rune_1));
            c.gem.ChangeColor(null);
        }
        Assert.Null(Level.gems.GetRandomTurnVariant());
        Dictionary<GemData, int> columns = Level.gems.list.Where(g => g.cell != null).ToDictionary(g => g, g => g.cell.col);
        Swap(Cell(3, 3), Cell(2, 3));
        // Falls keep a gem in its column; the shuffle deals gems across columns.
        Assert.True(columns.Count(p => p.Key.cell != null && p.Key.cell.col != p.Value) > 4, "no shuffle");
        Assert.True(Level.gems.CheckHasMoves());
        Assert.Empty(Errors);
    }

    /// <summary>Plays the hint's move until the level is done or the count runs out; returns the moves made.</summary>
    private int PlayHints(int count)
    {
        int made = 0;
        for (; made < count && !LevelScene.playDone; made++)
        {
            List<GemData> hint = Level.gems.GetRandomTurnVariant();
            if (hint == null) { Wait(1); continue; }            // the board is being shuffled
            SwapHint(hint);
        }
        return made;
    }

    [Fact]
    public void AWinShowsTheStarsRecordsTheScoreSyncsAndGoesOn()
    {
        if (Isolate()) return;
        StartServer();
        EnterLevel(3);
        WaitForPlay();

        PlayHints(30);
        Assert.True(WaitFor(() => Find("WindowLevelWin(Clone)") != null, 15f), $"no win window {Level.turnLeftCount} {Level.score} {LevelScene.playDone} {Panel.interactionAllowed} " + WindowsAndErrors());
        CompletedLevelStatisticsStruct stats = UserData.instance.levelStatistics.GetStatistics(3);
        Assert.Equal(Level.score, stats.bestScore);
        Assert.Equal(3, UserData.instance.levelStatistics.lastPassedLevel);
        Assert.True(WaitFor(() => UserData.instance.levelStatistics.levelsForSynchronize.Count == 0, 10f), "the win was not synced");
        int stars = LevelScene.levelLib.GetCompleteStarsCount(Level.score);
        Assert.InRange(stars, 1, 3);

        Wait(4);
        Do("click WindowLevelWin(Clone)/mainPartButtonsController/nextLevelBtn");
        Assert.True(WaitFor(() => Find("WindowStartLevel(Clone)") != null, 10f), "the next level was not offered\n" + string.Join("\n", Errors));
        Assert.Equal(4, Find("WindowStartLevel(Clone)").GetComponent<StartLevelWindowController>().levelLib.id);
        Assert.Empty(Errors);
    }

    [Fact]
    public void ALossToTheSnitchesOffersTheGloveForCoins()
    {
        if (Isolate()) return;
        // Level 14 asks for more snitches than it sends, so its moves run out (hint moves caught all three in a CI run).
        StartServer(null, c => c["level"][13]["condition_list"][0]["count"] = 4);
        EnterLevel(14);
        UserData.instance.money.SetCount(CurrencyLibrary.instance.GetItem(2).name, 500);
        WaitForPlay();

        PlayToOffer(() => PlayHints(40));
        Assert.False(Level.TestVictory(0));
        Assert.True(Find("WindowAdditionalMoves(Clone)/view/glovePanel/panelObject") != null, "no glove offer");
        Assert.Null(Find("WindowAdditionalMoves(Clone)/view/buyPanel/panelObject"));
        int moves = Level.turnLeftCount;
        Wait(1);
        Do("click WindowAdditionalMoves(Clone)/view/glovePanel/buttonObject");
        Assert.True(WaitFor(() => Find("WindowAdditionalMoves(Clone)") == null && Panel.interactionAllowed, 10f), "the glove did not resume play\n" + string.Join("\n", Errors));
        Assert.True(UserData.instance.money.GetCount(CurrencyLibrary.instance.GetItem(2)) < 500);
        Assert.False(LevelScene.playDone);
        Assert.Empty(Errors);
    }

    [Fact]
    public void SettingsPauseTheBoardAndQuittingTheLevelCostsALife()
    {
        if (Isolate()) return;
        EnterLevel(3);
        int lives = UserData.instance.life.count;
        WaitForPlay();
        int moves = Level.turnLeftCount;

        Do("click levelUI/settingsBtnLandscape");
        Assert.True(WaitFor(() => Find("WindowSettings(Clone)") != null, 3f), "no settings\n" + string.Join("\n", Errors));
        List<GemData> hint = Level.gems.GetRandomTurnVariant();
        Swap(hint[0].cell, hint[1].cell);
        Assert.Equal(moves, Level.turnLeftCount);
        bool sound = AudioManager.instance.GetSoundEnabled();
        Do("click WindowSettings(Clone)/soundBtn");
        Assert.NotEqual(sound, AudioManager.instance.GetSoundEnabled());
        Do("click WindowSettings(Clone)/closeBtn");
        Assert.True(WaitFor(() => Find("WindowSettings(Clone)") == null, 3f), "the settings stayed");
        Swap(hint[0].cell, hint[1].cell);
        Assert.Equal(moves - 1, Level.turnLeftCount);

        QuitToMap();
        Assert.Equal(lives - 1, UserData.instance.life.count);
        Assert.Empty(Errors);
    }

    [Fact]
    public void TheWhipFromTheBoostBarBreaksTheTappedGemForNoMove()
    {
        if (Isolate()) return;
        EnterLevel(9);
        UserData.instance.AddBoost(BoostLibrary.ID_WHIP, 1);
        WaitForPlay();
        int moves = Level.turnLeftCount;

        Do("click Boost(Clone)/buttonObject 1");                    // the whip, first on the bar
        Assert.True(Panel.activeBoost != null && Panel.activeBoost.isWhip, "the whip was not taken up\n" + string.Join("\n", Errors));
        CellData target = Level.cells.list.First(c => Plain(c) && c.row > 1);
        GemData gem = target.gem;
        Do("press " + Point(target), "release");
        Assert.True(WaitFor(() => Panel.interactionAllowed && target.gem != gem, 10f), "the whip did not break the gem");
        Assert.Equal(0, Boosts(BoostLibrary.ID_WHIP));
        Assert.Equal(moves, Level.turnLeftCount);
        Assert.Null(Panel.activeBoost);
        Assert.Empty(Errors);
    }

    [Fact]
    public void AStartBoostTickedInTheStartWindowIsSpentAndPutsAColourBombOnTheBoard()
    {
        if (Isolate()) return;
        EnterLevel(9, BoostLibrary.ID_GENERATE_COLOR_BOMB);
        Assert.Contains(BoostLibrary.ID_GENERATE_COLOR_BOMB, LevelScene.startBoosts);
        Assert.Equal(0, Boosts(BoostLibrary.ID_GENERATE_COLOR_BOMB));
        WaitForPlay();
        Assert.Contains(Level.gems.list, g => g.cell != null && GemLibrary.instance.IsColorBombItem(g.libItem));
        Assert.Empty(Errors);
    }

    [Fact]
    public void ATimedLevelRunsOnTheClockAndMovesSpendNoTurns()
    {
        if (Isolate()) return;
        EnterLevel(10);
        WaitForPlay();
        Assert.False(LevelScene.levelLib.restriction.isTurnType);
        // The panel shows the seconds left as hh:mm:ss (90 at the start, less as the device clock runs).
        string shown = Find("restrictionPanel/valueLabel").GetComponent<UILabel>().text;
        Assert.True(TimeSpan.TryParse(shown, out TimeSpan span) && span.TotalSeconds > 80 && span.TotalSeconds <= 90, "panel " + shown);

        PlayHints(2);
        Assert.True(Level.score > 0);
        Assert.False(LevelScene.playDone);
        // The level's clock is the device clock: it runs down to zero from the start.
        int now = PFExtensions.PFExtension.GetTimestamp();
        // (Extra-time gems matched on the way add their seconds.)
        Assert.True(Level.GetLeftTime(now) > 80, "left " + Level.GetLeftTime(now));
        Assert.Equal(0, Level.GetLeftTime(now + 300));
        Assert.Empty(Errors);
    }

    [Fact]
    public void TheConditionsPanelShowsEachGoalAndCountsItDown()
    {
        if (Isolate()) return;
        EnterLevel(9);
        WaitForPlay();

        List<ConditionController> goals = Find("conditionsPanelController/conditionsGrid").GetComponentsInChildren<ConditionController>().ToList();
        Assert.Equal(new[] { "1000", "0/12", "0/12", "0/2" }, goals.Select(g => g.label.text));
        // A move that lines up red (colour 1) or blue (colour 3) gems, the two colour goals.
        for (int i = 0; i < 6 && goals[1].currentValue + goals[2].currentValue == 0; i++)
        {
            List<GemData> move = Enumerable.Range(0, 30).Select(_ => Level.gems.GetRandomTurnVariant())
                .OrderByDescending(v => v.Skip(2).Count(g => g.color != null && (g.color.id == 1 || g.color.id == 3))).First();
            Swap(move[0].cell, move[1].cell);
        }
        Assert.Contains(goals.Skip(1).Take(2), g => g.currentValue > 0);
        Assert.Contains(goals.Skip(1).Take(2), g => g.label.text == g.currentValue + "/12" || g.tick.gameObject.activeSelf);
        Assert.Empty(Errors);
    }


    [Fact]
    public void AGoalMetWithMovesLeftEndsTheLevelAndSpendsTheMovesOnTheBonus()
    {
        if (Isolate()) return;
        EnterLevel(6);
        WaitForPlay();
        // A rate above the moves left still turns them into one line gem, and each move left scores once.
        Controls.instance.convertingTurnsToLineGemCoef = 100;
        Controls.instance.convertingTurnsToScore = 1000003;

        int left = MeetTheShellGoalWithLineGems();
        Assert.True(left > 1, "no move was left");
        // The moves left were spent on the winning bonus.
        Assert.True(WaitFor(() => Find("WindowLevelWin(Clone)") != null, 20f), "no win window\n" + string.Join("\n", Errors));
        Assert.Equal(0, Level.turnLeftCount);
        Assert.Equal(Level.score, UserData.instance.levelStatistics.GetStatistics(6).bestScore);
        // The one line gem's ticks, 0.3 s apart, go on under the win window.
        Assert.True(WaitFor(() => Level.score / 1000003 == left - 1, 10f), $"{Level.score / 1000003} of {left - 1} moves scored");
        Assert.Empty(Errors);
    }

    [Fact]
    public void TheClewBlastAndTheWinningBonusDrawNoCellUnderATornado()
    {
        if (Isolate()) return;
        StartToMenu();
        UserData.instance.tutorial.PassScenario(100500);
        Do("click playBtn");
        LevelLibrary.instance.GetItem(6).restriction.value = 100;
        OpenFromMap(6);
        WaitForPlay();

        // A clew matched in the bottom row blasts every gem of its colour but the one under a tornado.
        Controls.instance.blowClewCount = 100;
        PaintWithNoMatch();
        Level.gems.TransformGem(Cell(5, 0).gem, GemLibrary.instance.clewItem);
        Cell(5, 1).gem.ChangeColor(Cell(5, 0).gem.color);
        Cell(1, 3).AddTornado();
        int moves = Level.turnLeftCount;
        Swap(Cell(4, 2), Cell(5, 2));
        Assert.True(Panel.interactionAllowed && Level.turnLeftCount == moves - 1, "the clew move did not play out\n" + string.Join("\n", Errors));

        // More moves left than simple gems: the bonus draws every simple gem but the one under a tornado.
        Controls.instance.convertingTurnsToLineGemCoef = 1;
        Level.cells.list.Last(c => c.enabled && c.gem != null).AddTornado();
        MeetTheShellGoalWithLineGems();
        Assert.True(WaitFor(() => Find("WindowLevelWin(Clone)") != null, 60f), "no win window\n" + string.Join("\n", Errors));
        Assert.Empty(Errors);
    }

    /// <summary>A horizontal line gem fired along each shell row (the double shells' row twice) meets the shell goal in three
    /// moves at most: before each, the board is painted with no match, whatever the fill brought. Returns the moves left
    /// before the last.</summary>
    private int MeetTheShellGoalWithLineGems()
    {
        int left = 0;
        foreach (int row in new[] { 2, 3, 3 }.TakeWhile(_ => !Level.TestConditionComplete(0)))
        {
            PaintWithNoMatch();
            // The line gem and the next cell take the row's first colour; the third comes in from below.
            ColorLibItem color = Cell(row, 0).gem.color;
            Level.gems.TransformGem(Cell(row, 0).gem, GemLibrary.instance.lineItem);
            Cell(row, 1).gem.ChangeColor(color);
            Cell(row + 1, 2).gem.ChangeColor(color);
            left = Level.turnLeftCount;
            Swap(Cell(row + 1, 2), Cell(row, 2));
        }
        Assert.True(Level.TestConditionComplete(0), "the shell goal was not met in three line-gem moves");
        return left;
    }

    [Fact]
    public void SwappingTheLineGemIntoTheBombFiresTheirCombo()
    {
        if (Isolate()) return;
        EnterLevel(5);
        WaitForPlay();
        CellData line = Cell(6, 5), bomb = Cell(6, 6);
        GemData lineGem = line.gem, bombGem = bomb.gem;
        Assert.True(GemLibrary.instance.IsLineItem(lineGem.libItem) && GemLibrary.instance.IsBombItem(bombGem.libItem));

        Swap(line, bomb);
        Assert.True(WaitFor(() => Panel.interactionAllowed, 10f));
        // The combo clears three rows and three columns through the bomb's cell.
        Assert.True(Level.score >= 13 * 3 * GemLibrary.instance.simpleItem.points, "score " + Level.score);
        // The two swapped gems fired and left the board (what falls in after may line up new ones).
        Assert.DoesNotContain(lineGem, Level.gems.list);
        Assert.DoesNotContain(bombGem, Level.gems.list);
        Assert.Empty(Errors);
    }

    /// <summary>The special gem a swap should make at its target: five in a line a colour bomb, a cross of two lines a bomb, four a line gem.</summary>
    private static string ShapeAt(CellData from, CellData to)
    {
        ColorLibItem ColorAt(CellData c) => (c == from ? to : c == to ? from : c).gem?.color;
        int Run(int dr, int dc)
        {
            int n = 1;
            for (CellData x = to.GetAdjacentCell(dr, dc); x != null && ColorAt(x) == ColorAt(to); x = x.GetAdjacentCell(dr, dc)) n++;
            for (CellData x = to.GetAdjacentCell(-dr, -dc); x != null && ColorAt(x) == ColorAt(to); x = x.GetAdjacentCell(-dr, -dc)) n++;
            return n;
        }
        int h = Run(0, 1), v = Run(1, 0);
        return Math.Max(h, v) >= 5 ? "colour bomb" : h >= 3 && v >= 3 ? "bomb" : Math.Max(h, v) == 4 ? "line" : "none";
    }

    /// <summary>Plays the level's set-up swap and checks the special gem it leaves on the board (none stands there before).</summary>
    private void ShapeMakes(int level, int row, int col, int toRow, int toCol)
    {
        OpenFromMap(level);
        WaitForPlay();
        // The random fill around the set-up may lengthen its line: the shape on the board decides.
        string kind = ShapeAt(Cell(row, col), Cell(toRow, toCol));
        Assert.NotEqual("none", kind);
        GemLibrary lib = GemLibrary.instance;
        Func<string[]> made = () => Level.gems.list.Where(g => g.cell != null && g.libItem != null)
            .Select(g => lib.IsLineItem(g.libItem) ? "line" : lib.IsBombItem(g.libItem) ? "bomb" : lib.IsColorBombItem(g.libItem) ? "colour bomb" : null)
            .Where(k => k != null).ToArray();
        Do("press " + Point(Cell(row, col)), "move " + Point(Cell(toRow, toCol)), "release");
        // Seen as it is made: a cascade of the random refill may blow it before the board settles.
        Assert.True(WaitFor(() => made().Contains(kind), 10f), $"level {level}: {kind} expected, made: {string.Join(", ", made())}\n" + string.Join("\n", Errors));
        WaitFor(() => Panel.interactionAllowed, 10f);
        Assert.Empty(Errors);
    }

    [Fact]
    public void MatchShapesMakeSpecialGems()
    {
        if (Isolate()) return;
        // The catalogue's set-ups: four in a column (level 2), an L of five (level 3), five in a row (level 4).
        StartToMenu();
        UserData.instance.tutorial.PassScenario(100500);
        for (int i = 1; i <= 3; i++)
            UserData.instance.levelStatistics.AddCompletionResult(LevelLibrary.instance.GetItem(i), 5000);
        Do("click playBtn");
        ShapeMakes(2, 3, 5, 3, 4);
        QuitToMap();
        ShapeMakes(3, 2, 5, 3, 5);
        QuitToMap();
        ShapeMakes(4, 5, 4, 4, 4);
    }

    [Fact]
    public void AMatchOnShellsBreaksThemAndCountsTheShellGoalDown()
    {
        if (Isolate()) return;
        EnterLevel(6);
        WaitForPlay();
        int shells = Level.GetShellRemainingCount();

        // Level 6's set-up: the swap lines up three on the shell row.
        Swap(Cell(2, 3), Cell(3, 3));
        Assert.True(Level.GetShellRemainingCount() <= shells - 3, $"shells {shells} -> {Level.GetShellRemainingCount()}");
        ConditionController goal = Find("conditionsPanelController/conditionsGrid").GetComponentsInChildren<ConditionController>()[1];
        Assert.Equal(Level.GetShellRemainingCount(), goal.totalValue - goal.currentValue);
        Assert.Empty(Errors);
    }

    /// <summary>Plays the hint (of 30) with the most gems that the filter takes.</summary>
    private void PlayHintMost(Func<GemData, bool> filter) => PlayHint(v => -v.Count(g => g.cell != null && filter(g)));

    /// <summary>Plays the hint (of 30) that ranks lowest, the first drawn of those.</summary>
    private void PlayHint(Func<List<GemData>, int> rank)
    {
        List<GemData> move = Enumerable.Range(0, 30).Select(_ => Level.gems.GetRandomTurnVariant()).Where(v => v != null).OrderBy(rank).FirstOrDefault();
        if (move == null) { Wait(1); return; }                 // the board is being shuffled
        SwapHint(move);
    }

    /// <summary>Swaps a hint's two gems; while the board takes input, the game takes the swap as a move.</summary>
    private void SwapHint(List<GemData> hint)
    {
        int turns = Level.turnsCount;
        bool live = Panel.interactionAllowed && !LevelScene.playDone;
        string pair = hint[0].libItem.id + " and " + hint[1].libItem.id;
        Swap(hint[0].cell, hint[1].cell);
        Assert.True(!live || Level.turnsCount > turns, "the game refused the hinted swap of " + pair);
    }

    private static bool IsSnitch(GemData g) => g != null && GemLibrary.instance.IsSnitchItem(g.libItem);

    [Fact]
    public void AnLMatchHitsTheTwoLayerBlockInItsInnerCornerOnce()
    {
        if (Isolate()) return;
        // Level 3 set up so that (3,3) swapped into (3,4) makes an L of five round a two-layer block at (4,5).
        StartServer(null, c =>
        {
            c["level"][2]["customFillColors"] = Newtonsoft.Json.Linq.JArray.Parse("[{x:3,y:3,color_id:1},{x:4,y:3,color_id:2},{x:5,y:3,color_id:1},{x:6,y:3,color_id:1},{x:4,y:4,color_id:1},{x:4,y:5,color_id:1}]");
            c["level"][2]["field"].First(f => (int)f["x"] == 5 && (int)f["y"] == 4)["elements"] = new Newtonsoft.Json.Linq.JArray(17);
        });
        EnterLevel(3);
        WaitForPlay();
        Do("press " + Point(Cell(3, 3)), "move " + Point(Cell(3, 4)), "release");
        Assert.True(WaitFor(() => Cell(4, 5).block?.id != 17, 5f), "the match left the block");
        Assert.Equal(16, Cell(4, 5).block?.id);
    }

    [Fact]
    public void TheShovelClearsTheDirtAndMatchesOpenTheChestsToTheirGoalWithNoGemFallingIntoABlock()
    {
        if (Isolate()) return;
        // Ten minutes in place of level 10's ninety seconds, so the moves below run till each goal is met.
        StartServer(null, c => c["level"][9]["restriction"]["value"] = 600);
        EnterLevel(10);
        UserData.instance.AddBoost(BoostLibrary.ID_SHOVEL, 1);
        WaitForPlay();
        int dirt = Level.cells.list.Count(c => c.HasDirt);

        // Moves by the dirt, then by the chests, else the lowest, which deal the bottom rows anew;
        // no gem may fall into a block or closed chest.
        void PlayBy(Func<CellData, bool> target)
        {
            PlayHint(v => -v.Where(g => g.cell != null).Sum(g => g.cell.row
                + (new[] { g.cell.topCell, g.cell.bottomCell, g.cell.leftCell, g.cell.rightCell }.Any(c => c != null && target(c)) ? 100 : 0)));
            Assert.DoesNotContain(Level.cells.list, c => c.gem != null && (c.block != null || c.chest != null));
        }
        for (int i = 0; i < 60 && Level.cells.list.Count(c => c.HasDirt) == dirt; i++)
            PlayBy(c => c.HasDirt);
        Assert.True(Level.cells.list.Count(c => c.HasDirt) < dirt, "matches left the dirt");
        ClickBoost(b => b.id == BoostLibrary.ID_SHOVEL);
        Assert.True(WaitFor(() => Panel.interactionAllowed && !Level.cells.list.Any(c => c.HasDirt), 10f), "the shovel left dirt");
        // Matches by the chests open both and pay the chest goal.
        for (int i = 0; i < 60 && Level.currentChestTreasureCount < 2; i++)
            PlayBy(c => c.chest != null);
        ConditionController chests = Find("conditionsPanelController/conditionsGrid").GetComponentsInChildren<ConditionController>().Last();
        Assert.True(WaitFor(() => chests.currentValue == 2, 5f), "chest goal " + chests.currentValue + "\n" + string.Join("\n", Errors));
        Assert.Empty(Errors);
    }

    [Fact]
    public void WhirlsShowTillTheFlugerSnitchesClimbFromTheBottomTillCaughtOrCleanedAndTheBroomSweepsQuicksand()
    {
        if (Isolate()) return;
        // Levels 12, 15 and 14 open from the second map.
        StartToMenu();
        UserData.instance.tutorial.PassScenario(100500);
        for (int i = 1; i < 15; i++)
            UserData.instance.levelStatistics.AddCompletionResult(LevelLibrary.instance.GetItem(i), 5000);
        Do("click playBtn");

        // Level 12: its whirls show, the whip kills one, and the fluger takes the rest.
        OpenFromMap(12);
        UserData.instance.AddBoost(BoostLibrary.ID_WHIP, 1);
        UserData.instance.AddBoost(BoostLibrary.ID_FLUGER, 1);
        WaitForPlay();
        List<CellData> whirls = Level.cells.list.Where(c => c.hasWhirl).ToList();
        Assert.NotEmpty(whirls);
        Assert.All(whirls, c => Assert.NotNull(Panel.cellsLayer.cellViews[c].whirlController.GetComponentInChildren<tk2dSprite>()));
        ClickBoost(b => b.id == BoostLibrary.ID_WHIP);
        Do("press " + Point(whirls[0]), "release");
        Assert.True(WaitFor(() => Panel.interactionAllowed && !whirls[0].hasWhirl, 10f), "the whip left the whirl");
        Wait(1.5f);
        ClickBoost(b => b.id == BoostLibrary.ID_FLUGER);
        Assert.True(WaitFor(() => Panel.interactionAllowed && !Level.cells.list.Any(c => c.hasWhirl), 5f), "the fluger left whirls");
        Assert.Empty(Errors);
        QuitToMap();

        // Level 15, the quicksand level, offers the broom: it sweeps all quicksand but the sand generator's.
        OpenFromMap(15);
        UserData.instance.AddBoost(BoostLibrary.ID_BROOM, 1);
        WaitForPlay();
        ClickBoost(b => b.id == BoostLibrary.ID_BROOM);
        Assert.True(WaitFor(() => Panel.interactionAllowed && !Level.cells.list.Any(c => c.hasQuicksand && !c.hasSandGenerator), 10f), "the broom left quicksand");
        Assert.Empty(Errors);
        QuitToMap();

        // Level 14: the whip catches the first snitch and its view goes; the next climbs from a bottom generator; the cleaner takes it.
        OpenFromMap(14);
        UserData.instance.AddBoost(BoostLibrary.ID_WHIP, 1);
        UserData.instance.AddBoost(BoostLibrary.ID_RESTORE_SNITCHES, 1);
        WaitForPlay();
        ClickBoost(b => b.id == BoostLibrary.ID_WHIP);
        Do("press " + Point(Level.cells.list.First(c => IsSnitch(c.gem))), "release");
        Assert.True(WaitFor(() => Level.snitchManager.destroyed == 1 && Panel.interactionAllowed, 10f), "the snitch was not caught");
        Wait(1.5f);
        Assert.Empty(UnityEngine.Object.FindObjectsOfType<SnitchView>());
        for (int i = 0; i < 15 && !Level.cells.list.Any(c => IsSnitch(c.gem)); i++)
            PlayHintMost(g => g.cell.row >= 4);                     // by the bottom generators, which refill the cells cleared
        PlayHints(1);
        Assert.True(Level.cells.list.Any(c => IsSnitch(c.gem)), $"no snitch came {Level.turnLeftCount} {Level.snitchManager.spawned} {Level.snitchManager.alive} {Level.snitchManager.destroyed} {LevelScene.playDone}");
        Assert.False(Level.hasEatingSnitches || LevelScene.playDone, "the snitch escaped");
        ClickBoost(b => b.id == BoostLibrary.ID_RESTORE_SNITCHES);
        Do("press " + Point(Cell(5, 0)), "release");
        // The cleaned snitches count as caught.
        Assert.True(WaitFor(() => Level.snitchManager.destroyed > 1 && !Level.cells.list.Any(c => IsSnitch(c.gem)), 10f), "the snitch cleaner left snitches");
        Wait(1);
        Assert.Empty(Errors);
    }
}
