/*
 * Recycles a fixed pool of item views over a longer ArrayList of data in a vertical NGUI scroll
 * view, so only poolSize views exist however long the data is. InitTableView rebuilds the pool,
 * binds views to data from startIndex, records in dataTracker which pool slot shows which data
 * index, and schedules RepositionList. As views leave sight, items call ItemIsInvisible, which
 * moves hidden views a whole pool span up or down and reloads them with data poolSize positions
 * away. Reset restores the saved mapping from backupDataTracker, and LateReset calls every bound
 * item's LateReset.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class InfiniteListPopulator : MonoBehaviour {

    public delegate void InfiniteItemIsClicked(int itemDataIndex);

    public delegate void InfiniteItemIsPressed(int itemDataIndex, bool isDown);

    /// <summary>
    /// Raised through itemIsPressed with the data index, not the pool slot, of the pressed view.
    /// </summary>
    public event InfiniteItemIsPressed InfiniteItemIsPressedEvent;

    public event InfiniteItemIsClicked InfiniteItemIsClickedEvent;

    public delegate void OnReset();

    public OnReset onReset;
    /// <summary>
    /// Filled by InitListItemWithIndex with one LateReset per bound view; RefreshPool unsubscribes
    /// the old views before destroying them.
    /// </summary>
    public OnReset onLateReset;

    [SerializeField]
    protected int poolSize = 30;
    protected List<Transform> itemsPool = new List<Transform>();
    /// <summary>
    /// Half of it (5) is how far from the triggering item ItemIsInvisible starts scanning for views
    /// to recycle.
    /// </summary>
    private int extraBuffer = 10;
    
    // the height of each item
    [SerializeField]
    protected float cellHeight;

    /// <summary>
    /// Maps data index to pool slot (itemNumber). Keys must stay unique, because Hashtable.Add
    /// throws on a duplicate key.
    /// </summary>
    public Hashtable dataTracker = new Hashtable();
    /// <summary>
    /// Snapshot of the mapping as built by InitTableViewImp; ItemIsInvisible never changes it, so
    /// Reset can copy it back.
    /// </summary>
    public Hashtable backupDataTracker = new Hashtable();
    /// <summary>
    /// Kept for RefreshTableView; replaced by SetOriginalData and by each InitTableViewImp.
    /// </summary>
    private ArrayList originalData = new ArrayList();
    /// <summary>
    /// The list views actually load from; the keys of dataTracker index into it.
    /// </summary>
    private ArrayList dataList = new ArrayList();

    [SerializeField]
    private Transform thisTransform = null;
    [SerializeField]
    private Transform itemPrefab = null;
    [SerializeField]
    private UIWidgetContainer table = null;
    public UIScrollView draggablePanel = null;

    /// <summary>
    /// Data index bound to pool slot 0 at the last init; RefreshTableView and Reset reuse it.
    /// </summary>
    private int startIndex = 0;
    private float lastFrameY = 0f;
    
    /// <summary>
    /// Found or added in Start and handed to each item in InitListItemWithIndex, so items bound
    /// before Start runs receive null.
    /// </summary>
    private SpringPanel springPanel = null;
    /// <summary>
    /// Re-entry guard so a nested ItemIsInvisible call returns at once instead of moving views
    /// mid-update.
    /// </summary>
    private bool isUpdatingList = false;

    public void Load(ArrayList dataList)
    {
        this.InitTableView(dataList, 0);
    }
    
    void Start () {
        if (itemPrefab == null)
        {
            Debug.LogError("InfiniteListPopulator:: itemPrefab is not assigned");
        }
        
        if (itemPrefab.GetComponent<InfiniteItemBehavior>() == null)
        {
            Debug.LogError("InfiniteListPopulator:: itemPrefab is not InfinityItemBehavior");
        }

        // Reuses a SpringPanel already on this object, otherwise adds one.
        springPanel = gameObject.GetComponent<SpringPanel>();
        if( springPanel == null )
        {
            springPanel = gameObject.AddComponent<SpringPanel>();
        }

    }

    private void PopulateListItemWithIndex(Transform item, int dataIndex)
    {
        // Reads dataList, so dataIndex must be below dataList.Count.
        item.GetComponent<InfiniteItemBehavior>().Load(dataList[dataIndex]);
    }

    public void SetOriginalData(ArrayList inDataList)
    {
        // The list is copied, so later changes to the caller's list do not reach RefreshTableView.
        this.originalData = new ArrayList(inDataList);
    }

    public void RefreshTableView()
    {
        // Rebuilds the whole pool from originalData, keeping the current start index.
        this.InitTableView(this.originalData, this.startIndex);
    }

    public void InitTableView(ArrayList inDataList, int inStartIndex)
    {
        this.InitTableViewImp(inDataList, inStartIndex);
    }

    private void InitTableViewImp(ArrayList inDataList, int inStartIndex)
    {
        // The pool goes first: destroying the views also drops their onLateReset handlers before
        // new ones are added below.
        this.RefreshPool();
        
        this.startIndex = inStartIndex;
        // Both maps are cleared because InitListItemWithIndex uses Add, which would throw on keys
        // left from a previous list.
        this.dataTracker.Clear();
        this.backupDataTracker.Clear();

        this.originalData = new ArrayList(inDataList);
        this.dataList = new ArrayList(inDataList);

        int itemCount = 0;

        // Binds at most poolSize views: GetItemFromPool returns null at itemCount 30, ending the
        // loop. Example: 100 items from startIndex 10 bind data 10..39 to slots 0..29; 5 items
        // bind slots 0..4 and slots 5..29 stay inactive.
        for (int i = this.startIndex; i < dataList.Count; i++)
        {
            Transform item = GetItemFromPool(itemCount);
            if (item != null)
            {
                this.InitListItemWithIndex(item, i, itemCount);
                itemCount++;
            }
            else
            {
                break;
            }
        }

        // Invoke looks up the method by its name string, so renaming RepositionList would break
        // this call without a compile error.
        Invoke("RepositionList", 0.1f);        //call reposition after 0.1 seconds
    }

    private void RepositionList()
    {

        // The table arranges its children first; the loop below then overrides each pool view with
        // the slot-based position.
        if (table is UITable)
        {
            UITable t = (UITable)this.table;
            t.Reposition();
        }
        else if (table is UIGrid)
        {
            UIGrid grid = (UIGrid)this.table;
            grid.Reposition();
        }
        else
        {
            throw new ArgumentException("table must be UITable or UIGrid");
        }

        // Resets the scroll view to drag amount 0,0 before positions are applied.
        this.draggablePanel.SetDragAmount(0, 0, false);

        // Example with cellHeight 100: slot 0 goes to y -50, slot 1 to y -150, slot 29 to y -2950.
        for (int i = 0; i < itemsPool.Count; i++)
        {
            Transform item = itemsPool[i];
            item.localPosition = CalculateItemPosition(item, i);
        }
    }

    private void InitListItemWithIndex(Transform item, int dataIndex, int poolIndex)
    {
        var utd = item.GetComponent<InfiniteItemBehavior>();
        utd.itemDataIndex = dataIndex;
        utd.listPopulator = this;
        utd.springPanel = springPanel;
        utd.panel = draggablePanel.panel;

        PopulateListItemWithIndex(item, dataIndex);

        // As called from InitTableViewImp, item and itemsPool[poolIndex] are the same view, so
        // dataIndex is recorded against that view's itemNumber, which RefreshPool set equal to its
        // slot.
        var ptd = itemsPool[poolIndex].GetComponent<InfiniteItemBehavior>();
        this.dataTracker.Add(ptd.itemDataIndex, ptd.itemNumber);
        this.backupDataTracker.Add(ptd.itemDataIndex, ptd.itemNumber);

        // One subscription per bound view; views never bound here are not reached by LateReset.
        this.onLateReset += utd.LateReset;
    }

    private void PrepareListItemWithIndex(Transform item, int newIndex, int oldIndex)
    {
        // Layout grows downward, so a smaller data index means moving up by a whole pool span.
        // With 30 views of height 100 the jump is 3000.
        if (newIndex < oldIndex)
        {
            item.localPosition += CalculatePoolBoundPosition();
        }
        else
        {
            item.localPosition -= CalculatePoolBoundPosition();

        }

        item.GetComponent<InfiniteItemBehavior>().itemDataIndex = newIndex;
        PopulateListItemWithIndex(item, newIndex);

        // Add before Remove carries the view's pool slot over to the new key; newIndex must not
        // already be tracked or Add throws.
        this.dataTracker.Add(newIndex, this.dataTracker[oldIndex]);
        this.dataTracker.Remove(oldIndex);
    }

    /// <summary>
    /// Called with the pool slot of a view that went out of sight.
    /// </summary>
    public void ItemIsInvisible(int itemNumber)
    {

        if (this.isUpdatingList)
        {
            return;
        }

        this.isUpdatingList = true;

        // With no more data than views every item is already bound, so nothing is recycled.
        if (this.dataList.Count > this.poolSize)
        {
            Transform t = this.itemsPool[itemNumber];


            int t_dataIndex = 0;

            t_dataIndex = t.GetComponent<InfiniteItemBehavior>().itemDataIndex;

            int dataIndexTest = 0;

            InfiniteItemBehavior iibTest = null;

            //assume all the item are seq order


            //if the lower one is invisible and we need to prepare another one
            if (this.dataTracker.ContainsKey(t_dataIndex + 1))
            {
                // The item after this one is still visible, so hidden views are sought before it:
                // from five below t_dataIndex downward, each hidden view is rebound to i +
                // poolSize. Example: pool 30, t_dataIndex 20: the scan starts at 15 and a hidden
                // view at 15 becomes data 45.
                iibTest = itemsPool[(int)this.dataTracker[t_dataIndex + 1]].GetComponent<InfiniteItemBehavior>();
                if (iibTest != null && iibTest.VerifyVisibility())
                {
                    dataIndexTest = t_dataIndex - extraBuffer / 2;
                    if (this.dataTracker.ContainsKey(dataIndexTest))
                    {
                        // Walks down while indices are tracked and stops at the first untracked
                        // one.
                        for (int i = dataIndexTest; i >= 0; i--)
                        {
                            if (this.dataTracker.ContainsKey(i))
                            {
                                iibTest = itemsPool[(int)this.dataTracker[i]].GetComponent<InfiniteItemBehavior>();
                                if (iibTest != null && !iibTest.VerifyVisibility())
                                {
                                    t = itemsPool[(int)this.dataTracker[i]];
                                    // Skips views whose new index would run past the end of the
                                    // data.
                                    if (i + this.poolSize < this.dataList.Count && i > -1)
                                    {
                                        this.PrepareListItemWithIndex(t, i + this.poolSize, i);
                                    }
                                }
                            }
                            else
                            {
                                break;
                            }
                        }
                    }
                }
            }


            //if the upper one is not invisible and we need to check the bottom
            if (this.dataTracker.ContainsKey(t_dataIndex - 1))
            {

                // Mirror case: the item before this one is still visible, so from five above
                // t_dataIndex upward each hidden view moves to i - poolSize. Example: t_dataIndex
                // 40, pool 30: a hidden view at 45 becomes data 15.
                iibTest = itemsPool[(int)this.dataTracker[t_dataIndex - 1]].GetComponent<InfiniteItemBehavior>();
                if (iibTest != null && iibTest.VerifyVisibility())
                {
                    dataIndexTest = t_dataIndex + extraBuffer / 2;
                    if (this.dataTracker.ContainsKey(dataIndexTest))
                    {
                        for (int i = dataIndexTest; i < this.dataList.Count; i++)
                        {
                            if (this.dataTracker.ContainsKey(i))
                            {
                                iibTest = itemsPool[(int)this.dataTracker[i]].GetComponent<InfiniteItemBehavior>();
                                if (iibTest != null && !iibTest.VerifyVisibility())
                                {
                                    t = itemsPool[(int)this.dataTracker[i]];
                                    // Skips moves that would need a negative data index.
                                    if (i - this.poolSize > -1 && i < this.dataList.Count)
                                    {
                                        this.PrepareListItemWithIndex(t, i - this.poolSize, i);
                                    }
                                }
                            }
                            else
                            {
                                break;
                            }
                        }
                    }
                }
            }
        }

        this.isUpdatingList = false;
    }

    public void itemIsPressed(int itemDataIndex, bool isDown)
    {
        if (this.InfiniteItemIsPressedEvent != null)
        {
            this.InfiniteItemIsPressedEvent(itemDataIndex, isDown);
        }
    }

    public void itemClicked(int itemDataIndex)
    {
        if (this.InfiniteItemIsClickedEvent != null)
        {
            this.InfiniteItemIsClickedEvent(itemDataIndex);
        }
    }

    /// <summary>
    /// Activates and returns slot i, or null when i is outside 0..poolSize-1; that null ends the
    /// binding loop in InitTableViewImp.
    /// </summary>
    private Transform GetItemFromPool(int i)
    {
        if (i >= 0 && i < poolSize)
        {
            itemsPool[i].gameObject.SetActive(true);
            return itemsPool[i];

        }
        return null;
    }

    private void RefreshPool()
    {
        this.poolSize = 30;
        
        
        for (int i = 0; i < itemsPool.Count; i++)
        {
            // Unsubscribed before Destroy so LateReset does not call into destroyed views.
            this.onLateReset -= itemsPool[i].GetComponent<InfiniteItemBehavior>().LateReset;
            Destroy(itemsPool[i].gameObject);
        }

        itemsPool.Clear();

        for (int i = 0; i < poolSize; i++)
        {
            Transform item = Instantiate(itemPrefab);
            // Views start inactive; only those GetItemFromPool hands out are activated.
            item.gameObject.SetActive(false);

            // itemNumber equals the slot index, which dataTracker values point back to.
            item.GetComponent<InfiniteItemBehavior>().itemNumber = i;
            item.localPosition = CalculateItemPosition(item, i);
            item.parent = this.table.transform;
            item.localScale = Vector3.one;
            itemsPool.Add(item);
        }
    }

    /// <summary>
    /// Restores the initial data-to-slot mapping and rebinds slot i to data startIndex + i, undoing
    /// any recycling. Example: startIndex 10 puts data 10..39 back on slots 0..29.
    /// </summary>
    public void Reset() {
        // A new copy, so later recycling leaves the backup unchanged.
        this.dataTracker = new Hashtable(this.backupDataTracker);

        for (int i = 0; i < itemsPool.Count; i++)
        {
            InfiniteItemBehavior iib = itemsPool[i].GetComponent<InfiniteItemBehavior>();

            iib.Reset(i);
            iib.itemDataIndex = this.startIndex + i;

            // Pool view i is given dataList[startIndex + i] only when that much data exists. Views
            // beyond the data keep only their Reset state.
            if(dataList.Count > this.startIndex + i)
                iib.Load(dataList[this.startIndex + i]);
        }
    }

    /// <summary>
    /// Calls LateReset on each view subscribed in InitListItemWithIndex since the last pool
    /// rebuild.
    /// </summary>
    public void LateReset()
    {
        if (onLateReset != null)
            onLateReset();

    }

    /// <summary>
    /// Places slot n at the centre of the n-th cell, growing downward from y 0; x and z keep their
    /// values. Virtual so a subclass can lay views out differently.
    /// </summary>
    protected virtual Vector3 CalculateItemPosition(Transform item, int poolNumber)
    {
        return new Vector3(item.localPosition.x, -(cellHeight / 2 + poolNumber * cellHeight),
                item.localPosition.z);
    }

    /// <summary>
    /// The distance a recycled view jumps: the height of the whole pool, in the direction chosen by
    /// PrepareListItemWithIndex.
    /// </summary>
    protected virtual Vector3 CalculatePoolBoundPosition()
    {
        return new Vector3(0f, poolSize * cellHeight, 0f);
    }

}
