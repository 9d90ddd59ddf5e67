/*
 * Tracks the whirls on the board, spawns new ones by a per-turn probability, moves them, and
 * removes them when hit or when the fluger sweeps the field. whirlCells, keyed by cell, is the
 * registry, and TryFillCellViewList rebuilds it from the cells' hasWhirl flags. Each spawn or move
 * first calls FillCellCandidatesLists to build a ranked, shuffled target list, then takes cells
 * from it with GetNewCellForWhirl. Movement holds a PlayPanel interaction lock until every moving
 * whirl reports back. Cells are then unlock-checked, the registry is rebuilt and matches are
 * checked.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class WhirlsManager
{
	private static GameObject whirlPrefab;
	
	//vis
	private GameObject flugerPrefab;
	private FlugerController flugerController;
	
	//model
	private LevelData level;
	/// <summary>
	/// The registry of live whirls; whirls added stealthily are not put here.
	/// </summary>
	private Dictionary<CellData, CellView> whirlCells;
	public List<CellView> buffedFreeCells;
	public List<CellView> buffedOccupiedCells;
	public List<CellView> otherCells;
	public List<CellView> cellCandidates;
	/// <summary>
	/// Both flags are set from outside, and each is reset here after one use.
	/// </summary>
	public bool isMovementNeeded;
	public bool isPlayerTurnEnded;
	
	/// <summary>
	/// Once set, no new whirls are created, and the next TryFillCellViewList clears every cell's
	/// hasWhirl flag.
	/// </summary>
	private bool isFlugerUsed;

	public float creationPeriod{ get; private set;}
	public int createdWhirlsTotalCount {get; private set;}

	public WhirlsManager ()
	{
		flugerPrefab = Resources.Load<GameObject> ("SpecialTiles/fluger");
		
		level = PlayPanel.instance.level;
		whirlCells = new Dictionary<CellData, CellView> ();
		
		buffedFreeCells = new List<CellView> ();
		buffedOccupiedCells = new List<CellView> ();
		otherCells = new List<CellView> ();
		cellCandidates = new List<CellView> ();

		// Whirls placed by the level count toward whirlMaxCount as well.
		createdWhirlsTotalCount = TryFillCellViewList ();
		FillPlayPanel ();
	}
	
	public int TryFillCellViewList ()
	{
		whirlCells.Clear ();
		foreach (var cellPair in PlayPanel.instance.cellsLayer.cellViews) {
			// After the fluger, the loop clears the flags instead of collecting them, so the
			// registry stays empty and 0 is returned.
			if (isFlugerUsed) {
				cellPair.Key.hasWhirl = false;// remove whirl after flunge
			} else {	
				if (cellPair.Key.hasWhirl) {
					whirlCells.Add (cellPair.Key, cellPair.Value);
				}
			}
		}
		return whirlCells.Count;
	}
	
	public void FillPlayPanel ()
	{
		foreach (var whirlCell in whirlCells) {
			AddWhirl (whirlCell.Value);
		}
	}
	
	public bool IsWhirlModeOn ()
	{
		return (level.levelLib.whirlProbability > 0 || whirlCells.Count > 0);
	}
	
	/// <summary>
	/// The cell data and view get the whirl whenever the view is non-null. Only a non-stealthy
	/// whirl on a view not yet registered is added and returns true. The first call also builds the
	/// fluger controller that KillEmAll uses.
	/// </summary>
	public bool AddWhirl (CellView cellView, bool isStealthy = false)
	{
		CreateFlugerController ();
		if (cellView != null) {
			cellView.cell.AddWhirl ();
			
			if (isStealthy) { // при пролете через портал не должно происходить никаких вращений новый спрайтов
				cellView.AddWhirlStealthy ();
			} else {
				cellView.AddWhirl ();
			}
			
			if (!isStealthy && !whirlCells.ContainsValue (cellView)) {
				whirlCells.Add (cellView.cell, cellView);
				return true;
			}
		}
		
		return false;
	}
	
	public bool AddNewWhirlToRandomCell ()
	{
		FillCellCandidatesLists ();
		CellView cellView = GetNewCellForWhirl (null);
		if (cellView != null) {
			return AddWhirl (cellView);
		}
		
		return false;
	}
	
	/// <summary>
	/// Runs once for each ended player turn. The probability is added before the checks, so credit
	/// builds up even on turns with no room for a whirl. With 0.4 the credit reads 0.4, 0.8, then
	/// 1.2, a whirl is made and 0.2 carries over.
	/// </summary>
	public bool CreateNewWhirlInRandomCell ()
	{
		if (!isPlayerTurnEnded) {
			return false;
		}
		
		creationPeriod += level.levelLib.whirlProbability;
		isPlayerTurnEnded = false;
		if (!CanCreateNewWhirl ()) {
			return false;
		}
		creationPeriod--;
		
		if (AddNewWhirlToRandomCell ()) {
			createdWhirlsTotalCount++;
			return true;
		}
		
		return false;
	}	
	
	private bool CanCreateNewWhirl ()
	{
		return 
			!isFlugerUsed &&
			level.levelLib.whirlProbability > 0 &&
			creationPeriod >= 1 &&
			whirlCells.Count < level.levelLib.whirlOnFieldCount &&
			createdWhirlsTotalCount < level.levelLib.whirlMaxCount;
	}
	
	public void RemoveWhirl (CellView cellView, bool isSilently = true)
	{
		if (cellView != null) {
			// The registry and data are cleared first, then the view, then the cell-unlock check
			// runs.
			RemoveWhirlWithoutView (cellView);
			
			cellView.RemoveWhirl (isSilently);
			PlayPanel.instance.CheckCellUnlock (cellView.cell);
		}
	}
	
	/// <summary>
	/// Drops the registry entry and the data flag but leaves the view as it is.
	/// </summary>
	public void RemoveWhirlWithoutView (CellView cellView)
	{
		if (cellView != null) {
			whirlCells.Remove (cellView.cell);
			cellView.cell.RemoveWhirl ();
		}
	}
	
	public bool MoveWhirls ()
	{
		int whirlCount = whirlCells.Count;
		if (!isMovementNeeded || whirlCount == 0) {
			return false;
		}
		
		PlayPanel.instance.AddInteractionLock ("unknown");
		isMovementNeeded = false;
		FillCellCandidatesLists ();
		
		// The delegate captures whirlCount itself, so the reassignment below sets how many
		// finishes it waits for.
		Action whirlMovementFinishCallback = delegate {
			whirlCount--;
			if (whirlCount <= 0) {
				OnWhirlsMovementFinish ();
			}
		};

		// Whirls under dirt stay in place and are not counted.
		Dictionary<CellData, CellView> whirlCellsWithoutDirt = new Dictionary<CellData, CellView> ();
		foreach (var pair in whirlCells) {
			if (pair.Key.HasDirt) {
				continue;
			}
			whirlCellsWithoutDirt.Add (pair.Key, pair.Value);
		}
		whirlCount = whirlCellsWithoutDirt.Count;
		// With nothing to move, the finish runs at once, which also releases the lock.
		if (whirlCount <= 0) {
			OnWhirlsMovementFinish ();
		}
		
		foreach (var whirlCell in whirlCellsWithoutDirt) {
			CellView cell = GetNewCellForWhirl (whirlCell.Value);
			// A swirl that finds no target counts as finished at once.
			if (cell != null) {
				whirlCell.Value.whirlController.MoveTo (cell, whirlMovementFinishCallback);
			} else {
				whirlMovementFinishCallback ();
			}
		}
		return true;
	}

	void OnWhirlsMovementFinish ()
	{
		CheckCellsUnlock ();
		TryFillCellViewList (); 
		PlayPanel.instance.CheckMatches ();
		PlayPanel.instance.RemoveInteractionLock ("unknown");
	}

	private void CheckCellsUnlock ()
	{
		foreach (var pair in whirlCells) {
			PlayPanel.instance.CheckCellUnlock (pair.Key);
		}
	}
	
	public void FillCellCandidatesLists ()
	{
		buffedFreeCells.Clear ();
		buffedOccupiedCells.Clear ();
		otherCells.Clear ();
		cellCandidates.Clear ();
		
		CellView cellWithoutGem = null;
		bool isCellBuffed = false;
		
		foreach (var cellPair in PlayPanel.instance.cellsLayer.cellViews) {
			if (CanCellCarryWhirl (cellPair.Key)) {
				isCellBuffed = IsCellBuffed (cellPair.Key);
				if (isCellBuffed && !cellPair.Key.hasWhirl) {
					buffedFreeCells.Add (cellPair.Value);
					
				} else if (isCellBuffed) {
					buffedOccupiedCells.Add (cellPair.Value);
				} else {
					otherCells.Add (cellPair.Value);
				}
			}
		}
		
		ArrayHelper.Shuffle (buffedFreeCells);
		ArrayHelper.Shuffle (buffedOccupiedCells);
		ArrayHelper.Shuffle (otherCells);
		
		// When the buffed cells are exactly as many as the whirls, one random plain cell is put
		// first. For example, with 3 whirls, 2 buffed free cells, 1 buffed occupied cell and any
		// plain cell, the first taker gets the plain cell.
		if (buffedFreeCells.Count + buffedOccupiedCells.Count == whirlCells.Count && otherCells.Count > 0) {
			cellWithoutGem = otherCells [0];
			otherCells.RemoveAt (0);
		}
		
		if (cellWithoutGem != null) {
			cellCandidates.Add (cellWithoutGem);
		}
		
		// The priority order is that plain cell, then buffed cells without a whirl, then buffed
		// cells with one, then the rest, each group shuffled.
		cellCandidates.AddRange (buffedFreeCells);
		cellCandidates.AddRange (buffedOccupiedCells);
		cellCandidates.AddRange (otherCells);
	}
		
	/// <summary>
	/// Takes the first candidate other than the whirl's own cell and removes it from the list, so
	/// no two whirls share a target in one pass. Returns null when none is left.
	/// </summary>
	public CellView GetNewCellForWhirl (CellView curCellView)
	{
		CellView selectedCell = null;
		int i = 0;
		for (; i < cellCandidates.Count; i++) {
			if (cellCandidates [i] != curCellView) {
				selectedCell = cellCandidates [i];
				break;
			}
		}

		if (selectedCell != null) {
			cellCandidates.RemoveAt (i);
		}
		return selectedCell;
	}

	/// <summary>
	/// A cell qualifies only with a gem and none of these blockers, and only if the gem is simple,
	/// a timer bomb or buffed.
	/// </summary>
	private bool CanCellCarryWhirl (CellData cellData)
	{
		return (
			cellData != null && cellData.gem != null && !cellData.HasDirt && cellData.chest == null && cellData.ivyMechanics == null 
			&& !cellData.hasTornado
			&& !cellData.hasQuicksand && !cellData.hasIvy && !cellData.isMechanicsBody
			&& (cellData.gem.libItem.id == GemLibrary.ID_SIMPLE || cellData.gem.libItem.id == GemLibrary.ID_TIMER_BOMB || IsCellBuffed (cellData))
		);
	}
		
	private bool IsCellBuffed (CellData cellData)
	{
		return (
			cellData != null && cellData.gem != null &&
			(cellData.gem.libItem.id == GemLibrary.ID_BOMB || cellData.gem.libItem.id == GemLibrary.ID_COLOR_BOMB || cellData.gem.libItem.id == GemLibrary.ID_LINE)
		);
	}
	
	private void HitWhirl (CellData cellData)
	{
		if (cellData != null && cellData.hasWhirl) {
			RemoveWhirl (PlayPanel.instance.cellsLayer.cellViews [cellData], false);
		}
	}
	
	/// <summary>
	/// Loaded from Resources on first read and shared by every manager; setting a value replaces
	/// the cached one.
	/// </summary>
	public static GameObject WhirlPrefab{
		get {
			if (whirlPrefab == null) {
				whirlPrefab = Resources.Load<GameObject> ("SpecialTiles/whirl");
			}
			return whirlPrefab;
		}
		set {
			whirlPrefab = value;
		}
	}
	
	/// <summary>
	/// Only the spawn counters come from the save; the registry is rebuilt from the cell flags.
	/// </summary>
	public void RestoreFromSave (LevelDataSaver data)
	{
		creationPeriod = data.whirlsCreationPeriod;
		createdWhirlsTotalCount = data.createdWhirlsTotalCount;
	}
	
	public void RemoveAllWhirls (bool isSilently = false)
	{
		foreach (var pair in whirlCells) {
			pair.Value.RemoveWhirl (isSilently);
		}
		whirlCells.Clear ();
	}

	#region fluger logic
	
	/// <summary>
	/// flugerController exists only after AddWhirl has run; its finish callback removes all whirls.
	/// </summary>
	public void KillEmAll ()
	{
		PlayPanel.instance.AddInteractionLock ("unknown");
		flugerController.Run ();
		isFlugerUsed = true;
	}
	
	public bool IsAnyWhirlPresentingOnLevel ()
	{
		return whirlCells.Count > 0;
	}
	
	private void CreateFlugerController ()
	{
		if (flugerController == null) {
			Action flugerMovementFinishCallback = delegate {
				RemoveAllWhirls ();
			};
			
			GameObject flugerContainer = (GameObject)GameObject.Instantiate (flugerPrefab);
			flugerController = flugerContainer.GetComponent<FlugerController> ();
			flugerController.SetOnMovementFinishCallback (flugerMovementFinishCallback);
		}
	}
	
	#endregion

	/// <summary>
	/// Whirls under dirt ignore hits; a hit removes the whirl with its non-silent view removal.
	/// </summary>
	public bool TryToHitWhirl (CellData cellData)
	{
		if (cellData.hasWhirl && !cellData.HasDirt) {
			HitWhirl (cellData);
			return true;
		}
		return false;
	}
}
