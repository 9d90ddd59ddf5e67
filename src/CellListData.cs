using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The board grid of one level: every cell of the rowCount x colCount matrix, linked to its
/// neighbours and portals, with the counters and flags the goals and mechanics read.
/// </summary>
public class CellListData
{
	public CellData[][] matrix { get; private set; }
	public List<CellData> list { get; private set; }
	public int rowCount { get; private set; }
	public int colCount { get; private set; }

	/// <summary>
	/// Level cells may be given in editor coordinates; these offsets bring them onto the board.
	/// Custom fills are shifted by the same amount.
	/// </summary>
	public int rowShift { get; private set; }
	public int colShift { get; private set; }

	public int totalShell { get; private set; }
	public int shellCount { get; private set; }
	public int startChestCount { get; private set; }
	public int currentChestCount { get; set; }

	public bool hasFish { get; set; }
	public bool hasIvy { get; set; }
	public bool hasSnitch { get; set; }
	public bool hasSnitchGenerator { get; set; }
	public bool hasMovableGarbageStartPosition { get; private set; }
	public bool hasAntilineGarbageStartPosition { get; private set; }
	public bool hasTimerBombsStartPositions { get; private set; }
	public bool quicksandModeLevel { get; private set; }
	public bool needCreateNewQuicksand { get; set; }

	public List<CellData> chameleonCellList { get; private set; }
	public List<CellData> tornadoCellList { get; private set; }
	public List<CellData> mustBeFillOnStartList { get; private set; }

	public bool chameleonModeLevel { get { return chameleonCellList != null && chameleonCellList.Count > 0; } }
	public bool tornadoModeLevel { get { return tornadoCellList != null && tornadoCellList.Count > 0; } }
	public bool hasShell { get { return shellCount > 0; } }

	public CellListData()
	{
		list = new List<CellData>();
		chameleonCellList = new List<CellData>();
		tornadoCellList = new List<CellData>();
		mustBeFillOnStartList = new List<CellData>();
	}

	public void Load(LevelLibItem level)
	{
		Clear();
		rowCount = level.rowCount;
		colCount = level.colCount;

		// Shifted only when some cell lies outside the board as given.
		bool outside = level.cells.Exists(c => c.row >= rowCount || c.col >= colCount || c.row < 0 || c.col < 0);
		rowShift = outside ? level.rowOffset : 0;
		colShift = outside ? level.colOffset : 0;

		matrix = new CellData[rowCount][];
		for (int r = 0; r < rowCount; r++)
		{
			matrix[r] = new CellData[colCount];
			for (int c = 0; c < colCount; c++)
			{
				matrix[r][c] = new CellData(r, c, OnShellRemoved);
				list.Add(matrix[r][c]);
			}
		}

		// Links are set before CellData.Load, which copies the neighbour references.
		foreach (CellData cell in list)
		{
			cell.topCell = GetCell(cell.row - 1, cell.col);
			cell.bottomCell = GetCell(cell.row + 1, cell.col);
			cell.leftCell = GetCell(cell.row, cell.col - 1);
			cell.rightCell = GetCell(cell.row, cell.col + 1);
			cell.topLeftCell = GetCell(cell.row - 1, cell.col - 1);
			cell.topRightCell = GetCell(cell.row - 1, cell.col + 1);
			cell.bottomLeftCell = GetCell(cell.row + 1, cell.col - 1);
			cell.bottomRightCell = GetCell(cell.row + 1, cell.col + 1);
		}

		foreach (FieldCellStruct source in level.cells)
		{
			CellData cell = GetCell(source.row - rowShift, source.col - colShift);
			if (cell != null)
			{
				cell.Load(source);
			}
		}

		LinkPortals();

		foreach (CellData cell in list)
		{
			if (!cell.enabled)
				continue;
			if (cell.shell != null)
				totalShell++;
			if (cell.chest != null)
				startChestCount++;
			hasIvy |= cell.hasIvy;
			hasSnitch |= cell.hasSnitch;
			hasSnitchGenerator |= cell.hasSnitchStartPosition;
			hasMovableGarbageStartPosition |= cell.hasMovableGarbageStartPosition;
			hasAntilineGarbageStartPosition |= cell.hasAntilineGarbageStartPosition;
			hasTimerBombsStartPositions |= cell.hasTimerBombStartPosition;
			quicksandModeLevel |= cell.hasQuicksand || cell.hasSandGenerator;
			if (cell.mustBeFillOnStart)
				mustBeFillOnStartList.Add(cell);
		}
		shellCount = totalShell;
		currentChestCount = startChestCount;
		FillModeLists();
		SetupHighestCells();
	}

	public CellData GetCell(int row, int col)
	{
		if (row < 0 || col < 0 || row >= rowCount || col >= colCount)
			return null;
		return matrix[row][col];
	}

	/// <summary>
	/// An input portal drops its gems into the output portal with the same id.
	/// </summary>
	private void LinkPortals()
	{
		foreach (CellData input in list)
		{
			if (!input.hasPortal || !input.hasPortalInput)
				continue;
			foreach (CellData output in list)
			{
				if (output.hasPortal && !output.hasPortalInput && output.portalID == input.portalID)
				{
					input.bottomPortalCell = output;
					output.topPortalCell = input;
				}
			}
		}
	}

	private void FillModeLists()
	{
		chameleonCellList.Clear();
		tornadoCellList.Clear();
		foreach (CellData cell in list)
		{
			if (cell.hasChameleon)
				chameleonCellList.Add(cell);
			if (cell.hasTornado)
				tornadoCellList.Add(cell);
		}
	}

	private void OnShellRemoved(CellData cell)
	{
		shellCount--;
		LevelData level = LevelScene.levelData;
		if (level != null && level.onShellCountChange != null)
			level.onShellCountChange(totalShell - shellCount);
	}

	/// <summary>
	/// The highest cell of a column is its first enabled cell from the top; snitches that reach it
	/// start eating.
	/// </summary>
	public void SetupHighestCells()
	{
		for (int c = 0; c < colCount; c++)
		{
			bool found = false;
			for (int r = 0; r < rowCount; r++)
			{
				CellData cell = matrix[r][c];
				cell.isHighestCell = !found && cell.enabled;
				found |= cell.enabled;
			}
		}
	}

	/// <summary>
	/// True when the cell lets a gem fall in and nothing can fall straight into it: no generator
	/// is reachable above it through cells that let gems fall out.
	/// </summary>
	public bool IsAllowsFallInDiagonal(CellData cell)
	{
		if (!cell.IsAllowsVerticalFallIn())
			return false;
		CellData candidate = cell;
		while (candidate != null)
		{
			if (candidate.enabled && candidate.hasGenerator)
				return false;

			CellData next = (candidate.hasPortal && !candidate.hasPortalInput && candidate.topPortalCell != null)
				? candidate.topPortalCell : candidate.topCell;
			if (next == null || !next.IsAllowsVerticalFallOut())
				return true;
			candidate = next;
		}
		return true;
	}

	/// <summary>
	/// After a player turn that did not clear quicksand, it spreads into one random neighbouring
	/// cell holding a plain piece. Null when it does not grow.
	/// </summary>
	public CellData GetQuicksandGrowth()
	{
		if (!needCreateNewQuicksand)
			return null;

		List<CellData> candidates = new List<CellData>();
		foreach (CellData cell in list)
		{
			if (!cell.enabled || !cell.hasQuicksand)
				continue;
			foreach (CellData near in new CellData[] { cell.topCell, cell.bottomCell, cell.leftCell, cell.rightCell })
			{
				if (near != null && near.enabled && !near.hasQuicksand && near.block == null && near.chest == null
					&& !near.HasDirt && !near.hasTornado && !near.hasWhirl && !near.isMechanicsBody && !near.isUntouchable
					&& near.lockCount == 0 && near.gem != null && near.gem.isFixed && !near.gem.libItem.isGuidable
					&& !GemLibrary.instance.IsBirdItem(near.gem.libItem) && !GemLibrary.instance.IsFishItem(near.gem.libItem)
					&& !candidates.Contains(near))
				{
					candidates.Add(near);
				}
			}
		}

		if (candidates.Count == 0)
			return null;
		return candidates[Random.Range(0, candidates.Count)];
	}

	public List<CellData> GetMovableGarbageStartPositions()
	{
		return list.FindAll(c => c.enabled && c.hasMovableGarbageStartPosition);
	}

	public List<CellData> GetAntilineGarbageStartPositions()
	{
		return list.FindAll(c => c.enabled && c.hasAntilineGarbageStartPosition);
	}

	public List<CellData> GetBirdStartPosition()
	{
		return list.FindAll(c => c.enabled && c.hasBirdStartPosition);
	}

	/// <summary>
	/// Cells are matched to the saved ones by position; gems are restored separately.
	/// </summary>
	public void RestoreFromSave(LevelDataSaver save)
	{
		foreach (CellDataSaver saved in save.cells.savedList)
		{
			CellData cell = GetCell(saved.row, saved.col);
			if (cell != null)
			{
				cell.RestoreFromSave(saved);
			}
		}
		shellCount = save.cells.shellCount;
		currentChestCount = save.cells.currentChestCount;
		needCreateNewQuicksand = false;
		FillModeLists();
	}

	public void Clear()
	{
		list.Clear();
		chameleonCellList.Clear();
		tornadoCellList.Clear();
		mustBeFillOnStartList.Clear();
		matrix = new CellData[0][];
		rowCount = colCount = 0;
		rowShift = colShift = 0;
		totalShell = shellCount = 0;
		startChestCount = currentChestCount = 0;
		hasFish = hasIvy = hasSnitch = hasSnitchGenerator = false;
		hasMovableGarbageStartPosition = hasAntilineGarbageStartPosition = hasTimerBombsStartPositions = false;
		quicksandModeLevel = needCreateNewQuicksand = false;
	}
}
