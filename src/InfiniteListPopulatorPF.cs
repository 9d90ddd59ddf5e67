/*
 * A fixed pool of 30 views laid out left to right under a UIGrid, recycled over a longer ArrayList
 * as the list scrolls. InitTableView rebuilds the pool, binds views from startIndex and fills
 * dataTracker with data index to pool slot, then schedules RepositionList. ItemIsInvisible moves
 * hidden views a pool span left or right and reloads them with data poolSize positions away.
 * Because ItemIsInvisible is an IEnumerator, its body runs only when a caller iterates it, for
 * example through StartCoroutine.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;



public class InfiniteListPopulatorPF : MonoBehaviour
{
	public delegate void InfiniteItemIsClicked (int itemDataIndex);

	public delegate void InfiniteItemIsPressed (int itemDataIndex, bool isDown);

	public event InfiniteItemIsPressed InfiniteItemIsPressedEvent;

	public event InfiniteItemIsClicked InfiniteItemIsClickedEvent;

	[SerializeField]
	private Transform itemPrefab;
	[SerializeField]
	private UIGrid grid;
	public UIScrollView draggablePanel;

	[SerializeField]
	private float cellWidth = 300.0f;
	[SerializeField]
	private int poolSize = 30;
	private List<Transform>	itemsPool = new List<Transform> ();
	private int extraBuffer = 10;
	
	private int startIndex = 0;
	/// <summary>
	/// Data index to pool slot; no backup copy is kept here.
	/// </summary>
	private Hashtable dataTracker = new Hashtable();
	private ArrayList originalData = new ArrayList();
	private ArrayList dataList = new ArrayList();

	private bool isUpdatingList = false;
	
	public void Load (ArrayList dataList)
	{
		InitTableView(dataList, 0);
	}
	
	void Start ()
	{
		
		if (itemPrefab == null) {
			Debug.LogError ("InfiniteListPopulatorPF:: itemPrefab is not assigned");
		}
		if( itemPrefab.GetComponent<InfiniteItemBehaviorPF>() == null)
		{
			Debug.LogError ("InfiniteListPopulatorPF:: itemPrefab is not InfinityItemBehavior");
		}
	}

	public void SetItemPrefab(Transform item) {
		// Takes effect at the next RefreshPool; existing views keep the old prefab until then.
		itemPrefab = item;
	}

	private void PopulateListItemWithIndex (Transform item, int dataIndex)
	{
		item.GetComponent<InfiniteItemBehaviorPF>().Load( dataList[dataIndex]);
	}
	
	public void SetOriginalData(ArrayList inDataList)
	{
		this.originalData = new ArrayList( inDataList);
	}
	
	public void RefreshTableView()
	{
		this.InitTableView(this.originalData, this.startIndex);
	}
	
	public void InitTableView (ArrayList inDataList, int inStartIndex)
	{
		InitTableViewImp (inDataList, inStartIndex);
	}

	private void InitTableViewImp (ArrayList inDataList, int inStartIndex)
	{
		RefreshPool ();
		
		startIndex = inStartIndex;
		// Cleared because InitListItemWithIndex uses Add, which throws on a key left from a
		// previous list.
		dataTracker.Clear();

        originalData = new ArrayList(inDataList);
        
		dataList = new ArrayList(inDataList);
		
		int itemCount = 0;
		
		// Binds up to poolSize consecutive data items from startIndex; GetItemFromPool returning
		// null ends the loop.
		for (int i=startIndex; i<dataList.Count; i++) {
			Transform item = GetItemFromPool (itemCount);
			if (item != null) {
				InitListItemWithIndex (item, i, itemCount);
				itemCount ++;
			} else {
				break;
			}
		}
		
		// Invoke finds RepositionList by its name string.
		Invoke("RepositionList", 0.1f);		//call reposition after 0.1 seconds
	}

	private void RepositionList()
	{
		// The grid lays out first, centring is switched on, then each slot is forced back to its
		// slot position.
		grid.Reposition ();
		if ( !grid.GetComponent<UICenterOnChild>().enabled) {
			grid.GetComponent<UICenterOnChild>().enabled =true;
		}
		draggablePanel.SetDragAmount (0, 0, false);
		
		
		for (int i=0; i<itemsPool.Count; i ++) {
			Transform item = itemsPool [i];
			item.localPosition = new Vector3 (cellWidth / 2 + i * cellWidth, item.localPosition.y, item.localPosition.z);
		}
	}
	
	private void InitListItemWithIndex (Transform item, int dataIndex, int poolIndex)
	{

		var utd = item.GetComponent<InfiniteItemBehaviorPF> ();
		utd.itemDataIndex = dataIndex;
		utd.listPopulator = this;
		utd.panel = draggablePanel.panel;
		PopulateListItemWithIndex (item, dataIndex);

		// Here the same view as item, so the tracker pairs dataIndex with that view's slot number.
		var ptd = itemsPool [poolIndex].GetComponent<InfiniteItemBehaviorPF> ();
		dataTracker.Add (ptd.itemDataIndex, ptd.itemNumber);
	}
	
	private void PrepareListItemWithIndex (Transform item, int newIndex, int oldIndex)
	{
		if (newIndex < oldIndex) {

			// The view jumps a whole pool span to the left, where earlier data sits. With 30 views
			// of width 300, that is 9000.
			item.localPosition -= new Vector3(poolSize* cellWidth, 0f, 0f);
			
		} else {
			// Moving to a larger data index shifts right by one pool span.
			item.localPosition += new Vector3(poolSize* cellWidth, 0f, 0f);
			
		}

        item.GetComponent<InfiniteItemBehaviorPF> ().itemDataIndex = newIndex;
        PopulateListItemWithIndex (item, newIndex);
		
		// Add before Remove keeps the view's slot; newIndex must not already be a key.
		dataTracker.Add (newIndex, dataTracker [oldIndex]);
		dataTracker.Remove (oldIndex);
	}
	
	/// <summary>
	/// Called with the pool slot of a view that went out of sight; only does work when data
	/// outnumbers the pool.
	/// </summary>
	public IEnumerator ItemIsInvisible (int itemNumber)
	{
		if (isUpdatingList) {
			yield return null;
		}
		isUpdatingList = true;

		if (dataList.Count > poolSize) {
			Transform t = itemsPool [itemNumber];

			int t_dataIndex = 0;
			
			
			t_dataIndex = t.GetComponent<InfiniteItemBehaviorPF> ().itemDataIndex;

			int dataIndexTest = 0;

			InfiniteItemBehaviorPF iibTest = null;


			//assume all the item are seq order


			//if the left one is invisible and we need to prepare another one
			if (dataTracker.ContainsKey (t_dataIndex + 1)) {
				// The next item is still visible, so from five before this one downward each
				// hidden view moves to i + poolSize, a pool span to the right. Example:
				// t_dataIndex 20 starts the scan at 15, which becomes 45.
				iibTest = itemsPool [(int)dataTracker [t_dataIndex + 1]].GetComponent<InfiniteItemBehaviorPF> ();
				if (iibTest!= null && iibTest.verifyVisibility ()) {
					dataIndexTest = t_dataIndex - extraBuffer / 2;
					if (dataTracker.ContainsKey (dataIndexTest)) {
						for (int i = dataIndexTest; i>=0; i--) {
							if (dataTracker.ContainsKey (i)) {
								iibTest = itemsPool [(int)dataTracker [i]].GetComponent<InfiniteItemBehaviorPF> ();
								if (iibTest != null && !iibTest.verifyVisibility ()) {
									t = itemsPool [(int)dataTracker [i]];
									if (i + poolSize < dataList.Count && i > -1) {
										PrepareListItemWithIndex (t, i + poolSize, i);
									}
								}
							} else {
								break;
							}
						}
					}
				}
			}


			//if the right one is not invisible and we need to check the left
			if (dataTracker.ContainsKey (t_dataIndex - 1)) {
			
				// Mirror case toward the left: from five after this one upward each hidden view
				// moves to i - poolSize.
				iibTest = itemsPool [(int)dataTracker [t_dataIndex - 1]].GetComponent<InfiniteItemBehaviorPF> ();
				if (iibTest != null && iibTest.verifyVisibility ()) {
					dataIndexTest = t_dataIndex + extraBuffer / 2;
					if (dataTracker.ContainsKey (dataIndexTest)) {
						for (int i = dataIndexTest; i<dataList.Count; i++) {
							if (dataTracker.ContainsKey (i)) {
								iibTest = itemsPool [(int)dataTracker [i]].GetComponent<InfiniteItemBehaviorPF> ();
								if (iibTest != null && !iibTest.verifyVisibility ()) {
									t = itemsPool [(int)dataTracker [i]];
									// Skips moves that would need a negative data index.
									if (i - poolSize > -1 && i< dataList.Count) {
										PrepareListItemWithIndex (t, i - poolSize, i);
									}
								}
							} else {
								break;
							}
						}
					}
				}
			}
		}
		isUpdatingList = false;
	}

	public void itemIsPressed(int itemDataIndex, bool isDown)
	{
		if ( InfiniteItemIsPressedEvent != null) {
			InfiniteItemIsPressedEvent( itemDataIndex, isDown);
		}
	}

	public void itemClicked(int itemDataIndex)
	{
		if ( InfiniteItemIsClickedEvent != null) {
			InfiniteItemIsClickedEvent( itemDataIndex);
		}
	}

	/// <summary>
	/// Returns null outside 0..poolSize-1, which ends the binding loop in InitTableViewImp.
	/// </summary>
	private Transform GetItemFromPool (int i)	// get the item from the pool
	{
		if (i >= 0 && i < poolSize) {
			itemsPool [i].gameObject.SetActive (true);
			return itemsPool [i];
			
		}
		return null;
	}
	
	private void RefreshPool ()
	{
		poolSize = 30;
		
		
		for (int i=0; i<itemsPool.Count; i ++) {
			GameObject.Destroy (itemsPool [i].gameObject);
		}
		
		itemsPool.Clear ();
		
		for (int i=0; i<poolSize; i ++) {
			Transform item = Instantiate (itemPrefab);
			item.gameObject.SetActive (false);
			// itemNumber equals the slot index, which dataTracker values point back to.
			item.GetComponent<InfiniteItemBehaviorPF> ().itemNumber = i;
			item.localPosition = new Vector3 (cellWidth / 2 + i * cellWidth, item.localPosition.y, item.localPosition.z);	//assign the position for the item
			item.parent = grid.transform;
			item.localScale = Vector3.one;
			itemsPool.Add (item);
		}
	}
}
