/*
 * Turns simple gems into bubbles during a level, reading all board and level state from the shared
 * PlayPanel instance. The constructor reads the spawn probability, then converts every cell marked
 * as a bubble start position. GenerateBubble rolls against that probability only while live
 * bubbles, plain and dirty, are fewer than the bursts still needed for the goal.
 */
using System;
using System.Linq;
using UnityEngine;
using Random = UnityEngine.Random;

public class BubblesManager
{
	private readonly float _probability;
	private static GameObject _bubblePrefab;
	public bool isMatchCheckNeeded;

	public BubblesManager ()
	{
		// The level must already be loaded here, because this read has no PlayPanel availability
		// check.
		_probability = PlayPanel.instance.level.levelLib.bubbleProbability;
		FillBubbleCells();
	}


	public void AddBubble (CellData cellData)
	{
		if (CanAddBubble(cellData))
			PlayPanel.instance.TransformGemToBubble(cellData.gem);
	}

	public bool CanAddBubble (CellData cellData)
	{
		return cellData != null && cellData.gem != null && cellData.gem.libItem.id == GemLibrary.ID_SIMPLE;
	}

	public void GenerateBubble (CellData cellData)
	{
		if (!IsGenerationAllowed())
			return;

		float random = Random.Range(0f, 1f);
		// A roll of exactly 0 is rejected, so a probability of 0 never spawns a bubble.
		if (random > 0 && random <= _probability)
			AddBubble(cellData);
	}


	public int AliveDirtyBubbleAmount
	{
		get
		{
			return !PlayPanel.IsAvailable() ? 0 : PlayPanel.instance.cellsLayer.cellViews.Count(pair => pair.Key.hasDirtyBubble);
		}
	}

	public int AliveBubbleAmount
	{
		get
		{
			return !PlayPanel.IsAvailable() ? 0 : PlayPanel.instance.cellsLayer.cellViews.Count(pair => pair.Key.hasBubble);
		}
	}


	public static bool BubblesLevelMode
	{
		get
		{
			return PlayPanel.instance.level.cells.list.Any(cell => cell.hasBubbleStartPosition);
		}
	}

	public static GameObject BubblePrefab
	{
		get
		{
			return _bubblePrefab ?? (_bubblePrefab = Resources.Load<GameObject>("SpecialTiles/bubble"));
		}
	}


	public bool IsGenerationAllowed ()
	{
		if (!PlayPanel.IsAvailable())
			return false;

		if (PlayPanel.instance.level.TestBurstBubblesGoalDone())
			return false;

		// Example: 2 plain and 1 dirty bubble alive, with 3 bursts left, gives 3 >= 3, so
		// generation stops.
		if (AliveBubbleAmount + AliveDirtyBubbleAmount >= PlayPanel.instance.level.BurstBubbleCountRemainsToGoal())
			return false;

		return true;
	}

	public void FillBubbleCells ()
	{
		if (!PlayPanel.IsAvailable())
			return;

		foreach (var cell in PlayPanel.instance.level.cells.list)
			if (cell.hasBubbleStartPosition)
				AddBubble(cell);
	}

	public bool CheckBubbleMatches ()
	{
		if (isMatchCheckNeeded && PlayPanel.instance.CheckMatches())
		{
			PlayPanel.instance.AddInteractionLock("unknown");

			// Releases the lock after 0.1 seconds, under the key it was added with.
			PlayPanel.instance.Invoke(0.1f, () => PlayPanel.instance.RemoveInteractionLock("unknown"));

			return true;
		}

		return false;
	}
}
