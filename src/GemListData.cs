using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The gems on the board of one level: the start fill (custom cells first, then generation
/// without ready matches and with at least one move), the kind counters the goals read, the move
/// search for hints and the shuffle.
/// </summary>
public class GemListData
{
	private const int FILL_ATTEMPTS = 20;
	private const int SHUFFLE_ATTEMPTS = 100;

	private LevelData level;

	public List<GemData> list { get; private set; }

	public int runeCount { get; private set; }
	public int coinCount { get; private set; }
	public int clewCount { get; private set; }
	public int birdCount { get; private set; }
	public int timerBombCount { get; private set; }
	public bool hasTimerBombsStartPositions { get; private set; }

	public bool HasSnitches
	{
		get { return list.Exists(g => g.libItem != null && GemLibrary.instance.IsSnitchItem(g.libItem)); }
	}

	public GemListData()
	{
		list = new List<GemData>();
	}

	public void Load(LevelData level)
	{
		this.level = level;
		Clear();

		GemListDataGenerationInfo info = new GemListDataGenerationInfo();
		info.PrepareCells(level.cells.list);

		List<GemData> customGems = new List<GemData>();
		PlaceCustomGems(customGems);
		for (int attempt = 1; ; attempt++)
		{
			info.Generate(level);
			ClearMechanicsBodies();
			RemoveReadyMatches(customGems);
			if (attempt >= FILL_ATTEMPTS || (!HasAnyMatch() && CheckHasMoves()))
				break;
			// Reset empties every work cell, so the hand-placed gems are put back.
			info.Reset();
			foreach (GemData gem in customGems)
			{
				if (gem.cell != null)
					gem.cell.gem = gem;
			}
		}

		list.AddRange(customGems);
		info.PushGemsToList(list);
		list.RemoveAll(g => g.cell == null || g.cell.gem != g);
		foreach (GemData gem in list)
		{
			Count(gem, 1);
		}
	}

	/// <summary>
	/// Gems the level places by hand. Runes, birds and timer bombs are taken from the level's pools
	/// so the goals count them; a mouse marks its cell for MouseMechanics.
	/// </summary>
	private void PlaceCustomGems(List<GemData> customGems)
	{
		customGems.Clear();
		LevelLibItem lib = level.levelLib;
		if (lib.customFillColors == null)
			return;

		foreach (CustomFillColorStruct fill in lib.customFillColors)
		{
			CellData cell = level.cells.GetCell(fill.row - level.cells.rowShift, fill.col - level.cells.colShift);
			if (cell == null || !cell.enabled)
				continue;

			ColorLibItem color = fill.color != 0 ? ColorLibrary.instance.GetItem(fill.color) : null;
			GemData gem = null;
			if (fill.isRune && level.hasRunesForGeneration)
			{
				gem = level.PopRuneForGenerationByID(fill.gem);
			}
			else if (fill.isBird && level.hasBirdForGeneration && color != null)
			{
				gem = level.PopBirdForGenerationByColor(color);
			}
			else if (fill.isTimerBomb && level.TimerBombs != null && color != null)
			{
				gem = level.PopTimerBombForGenerationByColor(color);
				hasTimerBombsStartPositions = true;
			}
			else if (fill.isSnitch)
			{
				gem = level.PopSnitch(color);
			}

			if (gem == null)
			{
				gem = new GemData();
				gem.LoadFromCustomFillStruct(fill);
			}

			if (fill.isMouse)
			{
				cell.isMouse = true;
			}

			gem.cell = cell;
			gem.isFixed = true;
			cell.gem = gem;
			customGems.Add(gem);
		}
	}

	/// <summary>
	/// Mechanics bodies (ivy) and sand generators hold no gem.
	/// </summary>
	private void ClearMechanicsBodies()
	{
		foreach (CellData cell in level.cells.list)
		{
			if ((cell.isMechanicsBody || cell.hasSandGenerator) && cell.gem != null)
			{
				cell.gem.cell = null;
				cell.gem = null;
			}
		}
	}

	/// <summary>
	/// Recolours generated plain gems that would start the level inside a line of three.
	/// </summary>
	private void RemoveReadyMatches(List<GemData> customGems)
	{
		List<int> colors = level.levelLib.colors;
		foreach (CellData cell in level.cells.list)
		{
			GemData gem = cell.gem;
			if (gem == null || customGems.Contains(gem) || !GemLibrary.instance.IsSimpleItem(gem.libItem) || !HasMatchAt(cell))
				continue;

			List<int> allowed = new List<int>();
			foreach (int id in colors)
			{
				gem.ChangeColor(ColorLibrary.instance.GetItem(id));
				if (!HasMatchAt(cell))
					allowed.Add(id);
			}
			if (allowed.Count > 0)
				gem.ChangeColor(ColorLibrary.instance.GetItem(allowed[UnityEngine.Random.Range(0, allowed.Count)]));
		}
	}

	public void AddGem(GemData gem)
	{
		list.Add(gem);
		Count(gem, 1);
	}

	public void RemoveGem(GemData gem)
	{
		if (gem != null && list.Remove(gem))
		{
			Count(gem, -1);
		}
	}

	public void TransformGem(GemData gem, GemLibItem targetGemLibItem, bool vertical = false)
	{
		bool listed = list.Contains(gem);
		if (listed)
			Count(gem, -1);
		gem.Transform(targetGemLibItem, vertical);
		if (listed)
			Count(gem, 1);
	}

	private void Count(GemData gem, int delta)
	{
		GemLibItem item = gem.libItem;
		if (item == null)
			return;
		GemLibrary lib = GemLibrary.instance;
		if (item.isGuidable)
			runeCount += delta;
		if (lib.IsCoinItem(item))
			coinCount += delta;
		if (lib.IsClewItem(item))
			clewCount += delta;
		if (lib.IsBirdItem(item))
			birdCount += delta;
		if (lib.IsTimerBombItem(item))
			timerBombCount += delta;
	}

	/// <summary>
	/// Restores the gems after the cells; the counters come from the save and the level's tracked
	/// timer bombs are pointed at the restored gems.
	/// </summary>
	public void RestoreFromSave(LevelDataSaver save)
	{
		list.Clear();
		foreach (GemDataSaver saved in save.gems.saveList)
		{
			GemData gem = new GemData();
			gem.RestoreFromSave(saved);
			gem.isFixed = true;
			if (gem.cell != null)
				gem.cell.gem = gem;
			list.Add(gem);
		}

		runeCount = save.gems.runeCount;
		coinCount = save.gems.coinCount;
		clewCount = save.gems.clewCount;
		birdCount = save.gems.birdCount;
		timerBombCount = save.gems.timerBombCount;

		if (level != null && level.TimerBombs != null)
		{
			level.TimerBombs.Clear();
			level.TimerBombs.AddRange(list.FindAll(g => GemLibrary.instance.IsTimerBombItem(g.libItem)));
		}
	}

	public void Clear()
	{
		foreach (GemData gem in list)
		{
			gem.Cleanup();
		}
		list.Clear();
		runeCount = coinCount = clewCount = birdCount = timerBombCount = 0;
		hasTimerBombsStartPositions = false;
	}

	#region moves

	public bool CheckHasMoves()
	{
		return FindTurnVariants(true).Count > 0;
	}

	/// <summary>
	/// The gems of one possible move, picked at random: the two swapped gems and the gems they
	/// would line up with. Null when no move exists.
	/// </summary>
	public List<GemData> GetRandomTurnVariant()
	{
		List<List<GemData>> variants = FindTurnVariants(false);
		if (variants.Count == 0)
			return null;
		return variants[UnityEngine.Random.Range(0, variants.Count)];
	}

	private List<List<GemData>> FindTurnVariants(bool firstOnly)
	{
		List<List<GemData>> result = new List<List<GemData>>();
		if (level == null || level.cells.list == null)
			return result;

		foreach (CellData a in level.cells.list)
		{
			if (!CanSwap(a))
				continue;
			foreach (CellData b in new CellData[] { a.rightCell, a.bottomCell })
			{
				if (b == null || !CanSwap(b))
					continue;
				List<GemData> variant = TestSwap(a, b);
				if (variant != null)
				{
					result.Add(variant);
					if (firstOnly)
						return result;
				}
			}
		}
		return result;
	}

	private bool CanSwap(CellData cell)
	{
		return cell.enabled && !cell.isUntouchable && cell.lockCount == 0 && cell.TestAllowsSwapOutGem()
			&& cell.gem.isFixed && !cell.gem.isCellLocked && cell.gem.libItem != null;
	}

	/// <summary>
	/// A swap counts when it fires a combo (the swaps PlayPanel treats as combos) or lines up three.
	/// </summary>
	private List<GemData> TestSwap(CellData a, CellData b)
	{
		GemData ga = a.gem;
		GemData gb = b.gem;

		if (IsComboSwap(ga.libItem, gb.libItem))
			return new List<GemData> { ga, gb };

		List<GemData> line = new List<GemData>();
		CollectLine(b, ga, a, b, line);
		CollectLine(a, gb, a, b, line);
		if (line.Count == 0)
			return null;

		line.Insert(0, ga);
		if (!line.Contains(gb))
			line.Insert(1, gb);
		return line;
	}

	/// <summary>
	/// The pairs PlayPanel.TryProcessComboSwap fires: a cat bomb or coin with anything, line gems,
	/// bombs and colour bombs with each other, and a colour bomb with a simple gem, snitch, timer
	/// bomb, bird, fish or bubble.
	/// </summary>
	private bool IsComboSwap(GemLibItem x, GemLibItem y)
	{
		GemLibrary lib = GemLibrary.instance;
		if (lib.IsCatBombItem(x) || lib.IsCatBombItem(y) || lib.IsCoinItem(x) || lib.IsCoinItem(y))
			return true;
		if (lib.TestItemCanMakeComboSwapWithSame(x) && lib.TestItemCanMakeComboSwapWithSame(y))
			return true;
		return (lib.IsColorBombItem(x) && IsColorBombPartner(y)) || (lib.IsColorBombItem(y) && IsColorBombPartner(x));
	}

	private bool IsColorBombPartner(GemLibItem item)
	{
		GemLibrary lib = GemLibrary.instance;
		return lib.IsSimpleItem(item) || lib.IsSnitchItem(item) || lib.IsTimerBombItem(item)
			|| lib.IsBirdItem(item) || lib.IsFishItem(item) || lib.IsBubbleItem(item);
	}

	/// <summary>
	/// Adds the gems that would line up with gem placed at target, reading the board as if the
	/// gems of a and b were swapped.
	/// </summary>
	private void CollectLine(CellData target, GemData gem, CellData a, CellData b, List<GemData> line)
	{
		if (!gem.libItem.isColored || gem.color == null || target.hasWhirl)
			return;

		List<GemData> hor = new List<GemData>();
		Walk(target, 0, 1, gem.color, a, b, hor);
		Walk(target, 0, -1, gem.color, a, b, hor);
		List<GemData> ver = new List<GemData>();
		Walk(target, 1, 0, gem.color, a, b, ver);
		Walk(target, -1, 0, gem.color, a, b, ver);

		if (hor.Count >= 2)
			line.AddRange(hor);
		if (ver.Count >= 2)
			line.AddRange(ver);
	}

	private void Walk(CellData from, int rowDelta, int colDelta, ColorLibItem color, CellData a, CellData b, List<GemData> found)
	{
		CellData cell = from.GetAdjacentCell(rowDelta, colDelta);
		while (cell != null && cell.lockCount == 0 && !cell.hasWhirl)
		{
			GemData gem = cell == a ? b.gem : cell == b ? a.gem : cell.gem;
			if (gem == null || !gem.isFixed || gem.libItem == null || !gem.libItem.isColored || gem.color != color)
				return;
			found.Add(gem);
			cell = cell.GetAdjacentCell(rowDelta, colDelta);
		}
	}

	private bool HasMatchAt(CellData cell)
	{
		List<GemData> line = new List<GemData>();
		if (cell.gem != null && cell.gem.libItem != null)
			CollectLine(cell, cell.gem, null, null, line);
		return line.Count > 0;
	}

	private bool HasAnyMatch()
	{
		return level.cells.list.Exists(c => c.gem != null && c.gem.isFixed && HasMatchAt(c));
	}

	#endregion

	/// <summary>
	/// Deals the movable gems out over their cells again until the board has no ready match and
	/// has a move. Reports false, leaving the board as it was, when no such deal is found.
	/// </summary>
	public void StuporShuffle(Action<bool> callback)
	{
		List<CellData> cells = level.cells.list.FindAll(c => CanSwap(c) && !c.hasRuneReceiver);
		List<GemData> gems = cells.ConvertAll(c => c.gem);
		List<GemData> original = new List<GemData>(gems);

		for (int attempt = 0; attempt < SHUFFLE_ATTEMPTS; attempt++)
		{
			gems.Shuffle();
			Deal(cells, gems);
			if (!HasAnyMatch() && CheckHasMoves())
			{
				callback(true);
				return;
			}
		}

		Deal(cells, original);
		callback(false);
	}

	private void Deal(List<CellData> cells, List<GemData> gems)
	{
		for (int i = 0; i < cells.Count && i < gems.Count; i++)
		{
			cells[i].gem = gems[i];
			gems[i].cell = cells[i];
		}
	}
}
