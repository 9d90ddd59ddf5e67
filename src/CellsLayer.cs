/*
 * Builds one CellView for each board cell, keyed by its CellData, and passes visual changes on a
 * cell to that view. Create, or Load for a saved cell list, instantiates the views under the back,
 * front and high-front children of CellLayer. On a fresh board it also starts hungry cats, mice
 * and sand generators. A hungry cat first fences off its neighbouring cells in the level data and
 * then gets its view. Clear cleans up every view and empties the map.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class CellsLayer : MonoBehaviour
{
	private LevelData level;
	/// <summary>
	/// Filled by Create and Load. Every Transform, Blow and Show method indexes it directly, so a
	/// cell without a view throws KeyNotFoundException.
	/// </summary>
	public Dictionary<CellData, CellView> cellViews;

	[SerializeField] private GameObject cellView;

	/// <summary>
	/// Holds cat views created or reparented here; Clear empties it.
	/// </summary>
	List<HungryCatView> catList = new List<HungryCatView> ();
	
	public CellsLayer ()
	{
	}

	public void Create (LevelData level, bool isReload = false)
	{
		this.level = level;
		
		cellViews = new Dictionary<CellData, CellView> ();

		Transform layer = transform.Find ("CellLayer").transform;

		Transform backLayer = layer.Find ("BackLayer").transform;
		Transform frontLayer = layer.Find ("FrontLayer").transform;
		Transform highFrontLayer = layer.Find ("HighFrontLayer").transform;
		
		foreach (CellData[] col in level.cells.matrix) {
			foreach (CellData cell in col) {
				GameObject cellViewObject = Instantiate (cellView);
				CellView cellViewScript = cellViewObject.GetComponent<CellView> ();
				cellViewScript.Load (cell, backLayer, frontLayer, highFrontLayer);

				// Columns map to x and rows to negative y, with z fixed at -1. For example, row 2,
				// column 3 sits at (3*CELL_WIDTH, -2*CELL_HEIGHT, -1).
				cellViewObject.transform.localPosition = new Vector3 (cell.col * PlayPanel.CELL_WIDTH, -cell.row * PlayPanel.CELL_HEIGHT, -1);
				cellViewObject.transform.localScale = Vector3.one * PlayPanel.PlayPanelScale;

				cellViews [cell] = cellViewScript;

				// On reload only the views are rebuilt; cats, mice and sand generators are not
				// started here.
				if (!isReload) {
					TryAddSpecialView (cell);
				}
			}
		}
	}

	void TryAddSpecialView (CellData cell)
	{
		if (cell.hasHungryCatPosition) {
			AddHungryCat (cell);
		}
		// A mouse placed by the level and a sand generator start their mechanics with the board.
		if (cell.isMouse) {
			PlayPanel.instance.gameObject.AddComponent<MouseMechanics> ().Load (cell);
		}
		if (cell.hasSandGenerator) {
			PlayPanel.instance.gameObject.AddComponent<SandGenerator> ().Load (cell);
		}
	}
	
	/// <summary>
	/// The neighbours are blocked and the heights recomputed before the cat view is made, and
	/// hasFish is then set on the whole cell list.
	/// </summary>
	public void AddHungryCat (CellData cell)
	{
		CheckHungryCatPlace (cell);

		// When no manager instance exists, a new manager is constructed first.
		if (HungryCatManager.Instance == null) {
			new HungryCatManager ();
		}

		HungryCatView catView = HungryCatManager.Instance.CreateCatView (cellViews [cell]);
		level.cells.hasFish = true;

		catList.Add (catView);
	}

	/// <summary>
	/// Every cell with a cat position gets a new cat on each call. Saved cat state is restored only
	/// after that scan.
	/// </summary>
	public void TryCreateHungryCats ()
	{
		foreach (CellData[] col in level.cells.matrix) {
			foreach (CellData cell in col) {
				if (cell.hasHungryCatPosition) {
					AddHungryCat (cell);
				}
			}
		}
		if (HungryCatManager.Instance != null) {
			//ф-я должна вызываться после того как рыбок подняли.иначе могут перепутаться слои дирта и рыбки
			HungryCatManager.Instance.RestoreCatsFromSave ();
		}
	}
	
	public void UpdateCat (HungryCatData data)
	{
		HungryCatView catView = data.CatView;

		// Moves the cat view under CellLayer/FrontLayer, beside the cell views' front parts.
		catView.transform.parent = transform.Find ("CellLayer").transform.Find ("FrontLayer").transform;
		catList.Add (catView);
	}

	void CheckHungryCatPlace (CellData cell)
	{
		// Each neighbour from GetNeighborsList(true) becomes a disabled, untouchable mechanics
		// cell with no gem, and its gem is also removed from the level's gem list.
		List<CellData> neighbors = cell.GetNeighborsList (true);

		for (int i = 0; i < neighbors.Count; i++) {
			CellData neighbor = neighbors [i];
			neighbor.enabled = false;
			neighbor.canHaveGem = false;
			neighbor.isUntouchable = true;
			neighbor.isMechanicsBody = true;
			level.gems.list.Remove (neighbor.gem);
			neighbor.gem = null;
		}
		//пересчитываем высоту при создании кошки
		level.cells.SetupHighestCells ();
	}
	
	/// <summary>
	/// Unlike Create, it sets no level, allocates no new map and starts only mouse mechanics.
	/// cellViews must already exist from an earlier Create.
	/// </summary>
	public void Load (CellListData cells)
	{
		Transform layer = transform.Find ("CellLayer").transform;
		
		Transform backLayer = layer.Find ("BackLayer").transform;
		Transform frontLayer = layer.Find ("FrontLayer").transform;
		Transform highFrontLayer = layer.Find ("HighFrontLayer").transform;
		
		foreach (CellData[] col in cells.matrix) {
			foreach (CellData cell in col) {
				GameObject cellViewObject = Instantiate (cellView);
				CellView cellViewScript = cellViewObject.GetComponent<CellView> ();
				cellViewScript.Load (cell, backLayer, frontLayer, highFrontLayer);
				
				cellViewObject.transform.localPosition = new Vector3 (cell.col * PlayPanel.CELL_WIDTH, -cell.row * PlayPanel.CELL_HEIGHT, -1);
				cellViewObject.transform.localScale = Vector3.one * PlayPanel.PlayPanelScale;
				
				cellViews [cell] = cellViewScript;

				if (cell.isMouse) {
					PlayPanel.instance.gameObject.AddComponent<MouseMechanics> ().Load (cell);
				}
			}
		}
	}

	public void TransformShell (CellData cell)
	{
		CellView cellView = cellViews [cell];
		cellView.TransformShell (PlayPanel.instance.ShowParts);
	}

	public void TransformBlock (CellData cell)
	{
		CellView cellView = cellViews [cell];
		cellView.TransformBlock (PlayPanel.instance.ShowParts);
	}
	
	public void TransformDirt (CellData cell)
	{
		CellView cellView = cellViews [cell];
		cellView.TransformDirt ();
	}
	
	public void TransformChest (CellData cell)
	{
		CellView cellView = cellViews [cell];
		cellView.TransformChest ();
	}
	
	public void BlowFetter (CellData cell)
	{
		CellView cellView = cellViews [cell];
		cellView.BlowFetter (PlayPanel.instance.ShowParts);
	}

	/// <summary>
	/// Removes the quicksand with no completion callback, whereas ShowQuicksand forwards its
	/// callback.
	/// </summary>
	public void BlowQuicksand (CellData cell)
	{
		CellView cellView = cellViews [cell];
		cellView.DeleteQuicksand (null);
	}

	public void ShowQuicksand (CellData cell, Action callback)
	{
		CellView cellView = cellViews [cell];
		cellView.ShowQuicksand (callback);
	}

	/// <summary>
	/// Each view's Cleanup runs before the map is emptied. The map object itself is kept, which
	/// Load relies on.
	/// </summary>
	public void Clear ()
	{
		catList.Clear ();
		
		foreach (var view in cellViews.Values) {
			view.Cleanup ();
		}
		
		cellViews.Clear ();
	}
}
