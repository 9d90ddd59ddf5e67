/*
 * Places the starting gems on a level's cells and can undo that placement. PrepareCells sorts the
 * source cells into category lists. Generate then fills them in a fixed order: special items taken
 * from the level's pop functions go into their own cells first, and TryGenerateSimpleGems fills
 * the remaining empty work cells with colored gems last. Each placed gem is recorded with the push
 * callback that returns it, so Reset can unfix and release them and PushGemsToList can export
 * them. PrepareCells must run before Generate, and snitchGeneratorCells is static, so all
 * instances share it.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using PFExtensions;

public class GemListDataGenerationInfo
{
    /// <summary>
    /// Each gem this instance places, paired with its push callback, in placement order; Reset and
    /// PushGemsToList walk this list.
    /// </summary>
    private List<GemListDataGenerationGemInfo> generatedGemInfos = new List<GemListDataGenerationGemInfo>();

    /// <summary>
    /// Enabled cells with no block, quicksand or chest, and not both snitch and timer-bomb start;
    /// every other list below is filled from these, so every cell that gets a gem here is a work
    /// cell.
    /// </summary>
    public List<CellData> workCells = new List<CellData>();
    public List<CellData> freeCells = new List<CellData>();
    /// <summary>
    /// Either a filtered list of its own or, when there is no ivy, the very same list object as
    /// freeCells.
    /// </summary>
    public List<CellData> freeCellsWithoutIvy = new List<CellData>();
    public List<CellData> generatorCells = new List<CellData>();
    public List<CellData> movableGarbageStartPositionCells = new List<CellData>();
    public List<CellData> antilineGarbageStartPositionCells = new List<CellData>();
    public List<CellData> birdStartPositionCells = new List<CellData>();
    public List<CellData> timerBombStartPositionCells = new List<CellData>();
    public List<CellData> ivyCells = new List<CellData>();
    public List<CellData> snitchCells = new List<CellData>();
    /// <summary>
    /// Static, so each PrepareCells call replaces it for every instance, and Generate reads
    /// whatever the latest call stored.
    /// </summary>
    public static List<CellData> snitchGeneratorCells = new List<CellData>();

    /// <summary>
    /// The category lists are only appended to, never cleared, so a second call on the same
    /// instance adds duplicates of the cells already collected.
    /// </summary>
    public void PrepareCells(List<CellData> sourceCellList)
    {
        // Snitch generators work under quicksand too, so they are collected before the skip below.
        snitchGeneratorCells = sourceCellList.FindAll(cell => cell.enabled && cell.hasSnitchStartPosition);

        foreach (var cell in sourceCellList)
        {
            // Skipped cells get no generated gem at all, not even a simple one, because the final
            // fill walks workCells only.
            if (cell.enabled == false || cell.block != null || cell.hasQuicksand || cell.chest != null || (cell.hasSnitch && cell.hasTimerBombStartPosition))
            {
                continue;
            }

            workCells.Add(cell);

            if (cell.hasGenerator)
            {
                generatorCells.Add(cell);
            }
            // Cells with fetter, whirl or dirt are kept out of the free lists that receive color
            // bombs, coins and clews.
            if (!cell.hasFetter && !cell.hasWhirl && !cell.HasDirt)
            {
                freeCells.Add(cell);
            }
            if (cell.hasMovableGarbageStartPosition)
            {
                movableGarbageStartPositionCells.Add(cell);
            }
            if (cell.hasAntilineGarbageStartPosition)
            {
                antilineGarbageStartPositionCells.Add(cell);
            }
            if (cell.hasBirdStartPosition)
            {
                birdStartPositionCells.Add(cell);
            }
            if (cell.hasTimerBombStartPosition)
            {
                timerBombStartPositionCells.Add(cell);
            }
            if (cell.hasIvy)
            {
                ivyCells.Add(cell);
            }
            if (cell.hasSnitch)
            {
                snitchCells.Add(cell);
            }
        }
        // Runs after the loop because it needs the complete freeCells and ivyCells.
        FormFreeCellsWithoutIvy();
    }

    public void FormFreeCellsWithoutIvy()
    {
        // With no free cells, freeCellsWithoutIvy stays empty, and the generation calls that use
        // it place nothing.
        if (freeCells != null && freeCells.Count > 0)
        {
            if (ivyCells.Count > 0)
            {
                foreach (var cell in freeCells)
                {
                    if (IvyMechanics.IsCellInMechanicArea(ivyCells, cell.row, cell.col) == false)
                    {
                        freeCellsWithoutIvy.Add(cell);
                    }
                }
            }
            else
            {
                // This shares the list rather than copying it, so any later change to one list
                // shows in the other.
                freeCellsWithoutIvy = freeCells;
            }
        }
    }

    /// <summary>
    /// The order matters because each placement only takes cells that have no gem yet. Earlier
    /// categories claim cells first, so a generator cell taken by a rune cannot also take a fish,
    /// and simple gems fill what is left.
    /// </summary>
    public void Generate(LevelData level)
    {
        if (level.hasRunesForGeneration && level.levelLib.isFreeGreneration)
        {
            TryGenerateGems(generatorCells, level.PopRuneForGeneration, level.PushRuneForGeneration);
        }

        if (level.cells.hasMovableGarbageStartPosition)
        {
            // The count comes from the level's start positions, not from the prepared list; if
            // fewer empty cells remain, placement stops early.
            TryGenerateGems(movableGarbageStartPositionCells, PopMovableGarbageGem, PushMovableGarbageGem, level.cells.GetMovableGarbageStartPositions().Count);
        }

        if (level.cells.hasAntilineGarbageStartPosition)
        {
            TryGenerateGems(antilineGarbageStartPositionCells, PopAntilineGarbageGem, PushAntilineGarbageGem, level.cells.GetAntilineGarbageStartPositions().Count);
        }

        if (level.hasBirdForGeneration)
        {
            TryGenerateGems(birdStartPositionCells, level.PopBirdForGeneration, level.PushBirdForGeneration, level.cells.GetBirdStartPosition().Count);
        }

        if (level.hasTimerBombs)
        {
            // Uses the prepared list's size, so it tries to fill every timer-bomb start cell.
            TryGenerateGems(timerBombStartPositionCells, level.PopTimerBombForGeneration, level.PushTimerBombForGeneration, timerBombStartPositionCells.Count);
        }

        if (level.hasColorBombsForGeneration)
        {
            TryGenerateGems(freeCellsWithoutIvy, level.PopColorBombForGeneration, level.PushColorBombForGeneration);
        }
        if (level.hasCoinsForGeneration)
        {
            TryGenerateGems(freeCellsWithoutIvy, level.PopCoinForGeneration, level.PushCoinForGeneration);
        }
        if (level.hasClewForGeneration)
        {
            TryGenerateGems(freeCellsWithoutIvy, level.PopClewForGeneration, level.PushClewForGeneration);
        }
        if (level.hasIvy)
        {
            foreach (var cell in ivyCells)
            {
                IvyMechanics.Create(cell);
            }
            // Clearing the flag keeps a later Generate call from creating the ivy a second time.
            level.hasIvy = false;
        }
        if (level.HasSnitchGenerator)
        {
            // Reads the static list that PrepareCells filled; it is shared across instances.
            foreach (var cell in snitchGeneratorCells)
            {
                SnitchMechanics.Create(cell);
            }

            level.HasSnitchGenerator = false;
        }

        if (level.HasSnitch)
        {
            TryGenerateGems(snitchCells, level.PopSnitchStart, level.PushSnitchForGeneration, snitchCells.Count);
        }
        if(level.HasFishForGeneration)
        {
            TryGenerateGems(generatorCells, level.PopFishForGeneration, level.PushFishForGeneration);
        }
        // Runs last so it sees every cell the special items already took.
        TryGenerateSimpleGems(level);
    }

    /// <summary>
    /// The movable-garbage pop and push pair: pop builds a fresh gem for each call, and push cleans
    /// it up on Reset.
    /// </summary>
    private GemData PopMovableGarbageGem()
    {
        var gem = new GemData();

        gem.LoadMovableGarbage();

        return gem;
    }

    private void PushMovableGarbageGem(GemData gem)
    {
        gem.Cleanup();
    }

    private GemData PopAntilineGarbageGem()
    {
        var gem = new GemData();

        gem.LoadAntilineGarbage();

        return gem;
    }

    private void PushAntilineGarbageGem(GemData gem)
    {
        gem.Cleanup();
    }

    private void PushSimpleGem(GemData gem)
    {
        gem.Cleanup();
    }

    /// <summary>
    /// Places up to count gems, one per randomly chosen empty cell, and returns when no cell comes
    /// back, so fewer than count can result. popFunc runs only after a cell is found, so no item is
    /// taken from the source when nothing can hold it.
    /// </summary>
    private void TryGenerateGems(List<CellData> cellList, Func<GemData> popFunc, Action<GemData> pushFunc, int count = 1)
    {
        for (var i = 0; i < count; i++)
        {
            var cell = GetRandomCellWithoutGem(cellList);
            if (cell == null)
            {
                return;
            }

            var gem = popFunc();

            SetGemToCell(gem, cell);
            generatedGemInfos.Add(new GemListDataGenerationGemInfo(gem, pushFunc));
        }
    }

    private CellData GetRandomCellWithoutGem(List<CellData> list)
    {
        if (list.Count == 0)
        {
            return null;
        }

        var newList = new List<CellData>();

        foreach (var cell in list)
        {
            // Cells that already hold a gem or are bubble start positions are never candidates.
            if (cell.gem == null && (!cell.hasBubbleStartPosition))
            {
                newList.Add(cell);
            }
        }

        return newList.GetRandomElement();
    }

    /// <summary>
    /// Links the gem and the cell in both directions and fixes the gem;
    /// GemListDataGenerationGemInfo.Reset and Reset undo all three.
    /// </summary>
    private void SetGemToCell(GemData gem, CellData cell)
    {
        gem.cell = cell;
        cell.gem = gem;
        gem.isFixed = true;
    }

    /// <summary>
    /// The empty work cells are shuffled, then colored by cycling through the level's colors from a
    /// random start. For example, with colors [a, b, c] and a start index of 2, the cells get c, a,
    /// b, c in turn, so neighbouring picks never repeat a color.
    /// </summary>
    private void TryGenerateSimpleGems(LevelData level)
    {
        var cells = new List<CellData>();

        foreach (var cell in workCells)
        {
            if (cell.gem == null)
            {
                cells.Add(cell);
            }
        }

        ArrayHelper.Shuffle(cells);

        var levelColors = level.levelLib.colors;
        var colorCount = levelColors.Count;

        // The integer overload of Random.Range excludes its maximum, so the start index lies from
        // 0 to colorCount - 1.
        var index = UnityEngine.Random.Range(0, colorCount);

        foreach (var cell in cells)
        {
            // These cells stay empty, and the color index does not advance for them.
            if (cell.mustBeFillOnStart == true)
            {
                continue;
            }
            var colorIndex = levelColors[index];

            index = (index + 1) % colorCount;

            var gem = new GemData();
            // Only logs the missing color index; the gem is still loaded with whatever the lookup
            // returns.
            if (ColorLibrary.instance.GetItem(colorIndex) == null)
                Debug.Log(colorIndex);
            gem.LoadSimple(ColorLibrary.instance.GetItem(colorIndex), false);
            SetGemToCell(gem, cell);
            generatedGemInfos.Add(new GemListDataGenerationGemInfo(gem, PushSimpleGem));
        }
    }

    /// <summary>
    /// Each gem is first unfixed, detached and pushed back, and then the work cells' gem links are
    /// cleared; clearing only workCells is enough because every cell given a gem came from them.
    /// </summary>
    public void Reset()
    {
        foreach (var gemInfo in generatedGemInfos)
        {
            gemInfo.Reset();
        }

        generatedGemInfos.Clear();

        foreach (var cell in workCells)
        {
            cell.gem = null;
        }
    }

    /// <summary>
    /// Appends in placement order without clearing the target list first.
    /// </summary>
    public void PushGemsToList(List<GemData> list)
    {
        foreach (var gemInfo in generatedGemInfos)
        {
            list.Add(gemInfo.gem);
        }
    }
}

public class GemListDataGenerationGemInfo
{
    private Action<GemData> pushFunc;

    public GemListDataGenerationGemInfo(GemData gem, Action<GemData> pushFunc)
    {
        this.gem = gem;
        this.pushFunc = pushFunc;
    }

    public GemData gem { get; private set; }

    /// <summary>
    /// The gem is detached before pushFunc runs, so the callback receives a gem with no cell.
    /// </summary>
    public void Reset()
    {
        gem.isFixed = false;
        gem.cell = null;
        pushFunc(gem);
    }
}
