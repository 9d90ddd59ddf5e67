using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Turns one board gem into a cat bomb, choosing by falling preference.
/// </summary>
public static class CatbombHelper
{
	public static void CreateCatbomb()
	{
		GemData cbGem = GetGemForCatbomb();
		PlayPanel.instance.TransformGemToCatbomb(cbGem);
	}
	
	/// <summary>
	/// Candidates are shuffled once, so each pass picks at random within its tier. With no simple,
	/// line, bomb or colour bomb on the board, the list is empty and the final index throws.
	/// </summary>
	private static GemData GetGemForCatbomb()
	{
		List<GemData> choosenGems = new List<GemData>();

		foreach (GemData gem in GemsLayer.gemViews.Keys)
		{
			int id = gem.libItem.id;
			if (id == GemLibrary.ID_SIMPLE ||
			    id == GemLibrary.ID_LINE ||
			    id == GemLibrary.ID_BOMB ||
			    id == GemLibrary.ID_COLOR_BOMB)
			{
				choosenGems.Add(gem);
			}
		}

		ArrayHelper.Shuffle(choosenGems);

		foreach (GemData gem in choosenGems)
		{
			//simple gems chosen first
			if (IsLibItemSimple(gem) && !IsCovered(gem) && IsFarEnoughFromNotAvailableCells(gem.cell))
			{
				return gem;
			}
		}

		foreach (GemData gem in choosenGems)
		{
			//then acceptable gems (bombs, color bombs and lines)
			if (IsLibItemAcceptable(gem) && !IsCovered(gem) && IsFarEnoughFromNotAvailableCells(gem.cell))
			{
				return gem;
			}
		}

		foreach (GemData gem in choosenGems)
		{
			//if there is no any of chosen simple gem without covers, return gem without covers (regarding simples first)
			if (IsLibItemSimple(gem) && !IsCovered(gem))
			{
				return gem;
			}
		}

		foreach (GemData gem in choosenGems)
		{
			//if there is no any of chosen simple gem without covers, return gem without covers (regarding acceptables first)
			if (IsLibItemAcceptable(gem) && !IsCovered(gem))
			{
				return gem;
			}
		}

		foreach (GemData gem in choosenGems)
		{
			//if there is no any gem without covers at all, return any gem that is suitable for converting
			if (IsLibItemAcceptable(gem) || IsLibItemSimple(gem))
			{
				return gem;
			}
		}

		return choosenGems[0];
	}

	/// <summary>
	/// True only when the two cells on each side in all four directions exist and are enabled, so
	/// the gem is at least two cells from any edge or hole.
	/// </summary>
	private static bool IsFarEnoughFromNotAvailableCells(CellData cell)
	{
		bool notAvailable = true;

		return cell.leftCell != null && cell.leftCell.leftCell != null && cell.leftCell.enabled && cell.leftCell.leftCell.enabled &&
			   cell.rightCell != null && cell.rightCell.rightCell != null && cell.rightCell.enabled && cell.rightCell.rightCell.enabled &&
			   cell.topCell != null && cell.topCell.topCell != null && cell.topCell.enabled && cell.topCell.topCell.enabled &&
			   cell.bottomCell != null && cell.bottomCell.bottomCell != null && cell.bottomCell.enabled && cell.bottomCell.bottomCell.enabled == notAvailable;
	}

	private static bool IsLibItemSimple(GemData gem)
	{
		return gem.libItem.id == GemLibrary.ID_SIMPLE;
	}

	private static bool IsLibItemAcceptable(GemData gem)
	{
		return
			gem.libItem.id == GemLibrary.ID_BOMB ||
			gem.libItem.id == GemLibrary.ID_COLOR_BOMB ||
			gem.libItem.id == GemLibrary.ID_LINE;
	}

	/// <summary>
	/// A fetter, quicksand or whirl on the cell counts as covered.
	/// </summary>
	private static bool IsCovered(GemData gem)
	{
		return gem.cell.hasFetter || gem.cell.hasQuicksand || gem.cell.hasWhirl;
	}
}
