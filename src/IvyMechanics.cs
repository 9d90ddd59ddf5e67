using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Ivy grown from one cell: the cell itself is the body, and a leg holds each enabled neighbour
/// above, below, left and right. A leg's gem cannot move or match until an effect or the whip
/// clears the leg; every leg counts toward the ivy goal, and the body goes once all legs are gone.
/// </summary>
public class IvyMechanics : MonoBehaviour
{
	public enum LinkType
	{
		Top,
		Bottom,
		Left,
		Right
	}

	/// <summary>
	/// The legs still holding their cells; a save keeps this list and a rewind restores it.
	/// </summary>
	public List<LinkType> involvedCellViewsForRestore = new List<LinkType>();

	private CellData bodyCell;
	private IvyView view;

	public static IvyMechanics Create(CellData cell)
	{
		IvyMechanics ivy = PlayPanel.instance.gameObject.AddComponent<IvyMechanics>();
		ivy.Load(cell);
		PlayPanel.instance.ivyMechanicsList.Add(ivy);
		return ivy;
	}

	/// <summary>
	/// True when the position is an ivy cell or next to one.
	/// </summary>
	public static bool IsCellInMechanicArea(List<CellData> ivyCells, int row, int col)
	{
		foreach (CellData cell in ivyCells)
		{
			if (Math.Abs(cell.row - row) + Math.Abs(cell.col - col) <= 1)
				return true;
		}
		return false;
	}

	private void Load(CellData cell)
	{
		bodyCell = cell;
		SetupBody(true);

		foreach (LinkType link in Enum.GetValues(typeof(LinkType)))
		{
			CellData leg = GetLegCell(link);
			if (leg != null && leg.enabled && !leg.isMechanicsBody && leg.mechanics == null && leg.block == null && leg.chest == null && !leg.hasQuicksand)
			{
				involvedCellViewsForRestore.Add(link);
				SetupLeg(leg, true);
			}
		}

		LevelScene.levelData.IncreaseIvyGoalCounts(involvedCellViewsForRestore.Count);
	}

	/// <summary>
	/// The view is made once the board layout (cell size) is known.
	/// </summary>
	private void Start()
	{
		view = new GameObject("Ivy").AddComponent<IvyView>();
		view.transform.parent = PlayPanel.instance.transform;
		view.transform.localPosition = new Vector3(bodyCell.col * PlayPanel.CELL_WIDTH, -bodyCell.row * PlayPanel.CELL_HEIGHT, -5f);
		view.transform.localScale = Vector3.one * PlayPanel.PlayPanelScale;
		view.gameObject.SetActive(involvedCellViewsForRestore.Count > 0);
	}

	private CellData GetLegCell(LinkType link)
	{
		switch (link)
		{
			case LinkType.Top:
				return bodyCell.topCell;
			case LinkType.Bottom:
				return bodyCell.bottomCell;
			case LinkType.Left:
				return bodyCell.leftCell;
			default:
				return bodyCell.rightCell;
		}
	}

	private bool IsSetUp(CellData cell)
	{
		return cell.mechanics == this;
	}

	private void SetupBody(bool on)
	{
		bodyCell.mechanics = on ? this : null;
		bodyCell.ivyMechanics = on ? this : null;
		bodyCell.isMechanicsBody = on;
		bodyCell.isUntouchable = on;
		bodyCell.lockCount += on ? 1 : -1;
	}

	/// <summary>
	/// A held cell is locked, so its gem neither falls nor matches, and only the whip or an effect
	/// reaches it.
	/// </summary>
	private void SetupLeg(CellData leg, bool on)
	{
		leg.mechanics = on ? this : null;
		leg.ivyMechanics = on ? this : null;
		leg.isUntouchable = on;
		leg.lockCount += on ? 1 : -1;
	}

	/// <summary>
	/// Clears the leg on the cell; the caller refills and re-checks the cell.
	/// </summary>
	public void CleanCell(CellData cell)
	{
		foreach (LinkType link in involvedCellViewsForRestore)
		{
			if (GetLegCell(link) != cell)
				continue;

			involvedCellViewsForRestore.Remove(link);
			SetupLeg(cell, false);
			PlayLegAnimation(link);
			LevelScene.levelData.IncreaseIvyCollectedCounts();

			if (involvedCellViewsForRestore.Count == 0)
			{
				SetupBody(false);
				if (view != null)
					view.gameObject.SetActive(false);
				PlayPanel.instance.BlowIvyBody(bodyCell);
			}
			return;
		}
	}

	private void PlayLegAnimation(LinkType link)
	{
		if (view != null && view.ivyMechanicsPositionAnimators != null && (int)link < view.ivyMechanicsPositionAnimators.Length)
		{
			TweenPosition animator = view.ivyMechanicsPositionAnimators[(int)link];
			if (animator != null)
			{
				animator.ResetToBeginning();
				animator.PlayForward();
			}
		}
	}

	/// <summary>
	/// After a rewind the cells are back as saved but keep the locks of the later board, so the
	/// body and legs are set up again from the restored list.
	/// </summary>
	public void Reload()
	{
		bool alive = involvedCellViewsForRestore.Count > 0;
		if (IsSetUp(bodyCell) != alive)
			SetupBody(alive);

		foreach (LinkType link in Enum.GetValues(typeof(LinkType)))
		{
			CellData leg = GetLegCell(link);
			if (leg == null)
				continue;
			bool held = involvedCellViewsForRestore.Contains(link);
			if (IsSetUp(leg) != held)
				SetupLeg(leg, held);
		}

		if (view != null)
			view.gameObject.SetActive(alive);
	}
}
