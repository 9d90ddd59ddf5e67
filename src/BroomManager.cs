/*
 * Clears quicksand from the board one cell per call, in a random order, while a broom animation
 * plays. The first call gathers every quicksand cell that has no sand generator, and
 * candidateForRemovingIndex then walks that list; each removal locks interaction until its view
 * animation reports back. When the index passes the end, every gathered cell is checked for
 * unlock, matches are rechecked and the broom object is destroyed.
 */
using UnityEngine;
using System.Collections.Generic;

public class BroomManager
{
	private const string RESOURCE_PATH = "SpecialTiles/broom";

	private GameObject broomPref;
	private GameObject broomGO;
	
	private List<CellView> cellsWithQuicksand = new List<CellView>();
	/// <summary>
	/// -1 means no pass is in progress; otherwise it is the index in cellsWithQuicksand of the next
	/// cell to clear.
	/// </summary>
	private int candidateForRemovingIndex = -1;
	
	public BroomManager()
	{
		LoadBroomPrefab();
	}
	
	public bool CreateBroomAnim()
	{
		LoadBroomPrefab();
		
		if(broomPref != null)
		{
			broomGO = GameObject.Instantiate(broomPref) as GameObject;
			
			return true;
		}
		else
		{
			Debug.LogWarning("broomPref not loaded!");
			
			return false;
		}
	}
	
	public void LoadBroomPrefab()
	{
		if(broomPref == null)
		{
			broomPref = Resources.Load<GameObject>(RESOURCE_PATH);
		}
	}
	
	public void RemoveAllQuicksand()
	{
		RemoveQuicksandFromOneCell();
		
		// Spawns a broom only when a pass is still running after this removal was started.
		if(candidateForRemovingIndex >= 0)
		{
			CreateBroomAnim();
		}
	}

	public void RemoveQuicksandFromOneCell()
	{
		if(candidateForRemovingIndex < 0)
		{
			CreateQuicksandCellsList();
			
			if(cellsWithQuicksand.Count > 0)
			{
				candidateForRemovingIndex = 0;
			}
		}
		
		if(candidateForRemovingIndex >= 0)
		{
			PlayPanel.instance.AddInteractionLock();
			
			cellsWithQuicksand[candidateForRemovingIndex].cell.RemoveQuicksand();
			cellsWithQuicksand[candidateForRemovingIndex].DeleteQuicksand(OnOneQuicksandRemove);
		}
	}
	
	private void OnOneQuicksandRemove()
	{
		// Advances to the next cell; with three cells, indexes 0, 1 and 2 are cleared, and
		// reaching 3 ends the pass.
		candidateForRemovingIndex++;
		
		if(candidateForRemovingIndex >= cellsWithQuicksand.Count)
		{
			OnAllQuicksandRemove();
		}
		
		PlayPanel.instance.RemoveInteractionLock();
	}
	
	private void OnAllQuicksandRemove()
	{
		candidateForRemovingIndex = -1;
		
		foreach(CellView cv in cellsWithQuicksand)
		{
            PlayPanel.instance.CheckCellUnlock(cv.cell);
		}
		
		cellsWithQuicksand.Clear();

        PlayPanel.instance.CheckMatches();

        GameObject.Destroy(broomGO);
    }

	private void CreateQuicksandCellsList()
	{
		Dictionary<CellData, CellView> cells = PlayPanel.instance.cellsLayer.cellViews;
		
		foreach (KeyValuePair<CellData, CellView> element in cells)
		{
			if(element.Key.hasQuicksand && (element.Key.hasSandGenerator == false))
			{
				cellsWithQuicksand.Add(element.Value);
			}
		}
		
		cellsWithQuicksand.Shuffle();
	}
	
	public bool IsBroomActionNeeded()
	{
		return (candidateForRemovingIndex >= 0);
	}
}
