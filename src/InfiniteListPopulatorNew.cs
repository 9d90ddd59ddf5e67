/*
 * Fills a GridLayoutGroup from a fixed pool of prefab instances, binding one instance per data
 * entry until the pool runs out. InitTableView rebuilds the pool, copies the data, binds entries
 * from startIndex onward to consecutive slots and records each data-index-to-slot pair in
 * dataTracker, with a copy in backupDataTracker. Reset restores the tracker from that copy and
 * rebinds every slot to startIndex plus its slot number. When there are more entries than slots,
 * ItemIsInvisible rebinds rows to the data index one pool length away and updates dataTracker.
 * Press and click calls from items are forwarded to the two events.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;

public class InfiniteListPopulatorNew : MonoBehaviour
{
    /// <summary>
    /// onLateReset collects the LateReset of every bound item, and LateReset invokes them all.
    /// </summary>
    public delegate void OnReset();
    public OnReset onReset;
    public OnReset onLateReset;

    [SerializeField]
    private Transform itemPrefab = null;
    [SerializeField]
    private GridLayoutGroup table;
    [SerializeField]
    protected float cellHeight;

    List<Transform> itemsPool = new List<Transform>();
    [SerializeField]
    protected int poolSize = 500;
    /// <summary>
    /// Half of this value (5) is how far from the reported item ItemIsInvisible starts scanning.
    /// </summary>
    private int extraBuffer = 10;

    public ScrollRect draggablePanel;
    private SpringPanel springPanel;

    /// <summary>
    /// Keys are data indexes and values are pool slots (boxed ints, read back with int casts).
    /// backupDataTracker is the snapshot taken at init and restored by Reset.
    /// </summary>
    public Hashtable dataTracker = new Hashtable();
    public Hashtable backupDataTracker = new Hashtable(); 

    /// <summary>
    /// startIndex is the data index bound to slot 0. It is kept for RefreshTableView and Reset.
    /// </summary>
    private int startIndex = 0;
    private ArrayList originalData = new ArrayList();
    private ArrayList dataList = new ArrayList();
    /// <summary>
    /// This flag makes a nested ItemIsInvisible call return at once while an update is running.
    /// </summary>
    private bool isUpdatingList = false;

    public void Load(ArrayList dataList)
    {
        // Load always starts the list at the first entry.
        InitTableView(dataList,0);
    }

    public delegate void InfiniteItemIsPressed(int itemDataIndex, bool isDown);
    public event InfiniteItemIsPressed InfiniteItemIsPressedEvent;
    public delegate void InfiniteItemIsClicked(int itemDataIndex);
    public event InfiniteItemIsClicked InfiniteItemIsClickedEvent;

    void Start()
    {
        if (itemPrefab == null)
        {
            Debug.LogError("InfiniteListPopulator:: itemPrefab is not assigned");
        }
        if (itemPrefab.GetComponent<InfiniteItemNew>() == null)
        {
            Debug.LogError("InfiniteListPopulator:: itemPrefab is not InfinityItemBehavior");
        }

        // The existing SpringPanel is reused, or one is added; InitListItemWithIndex hands it to
        // every bound item.
        springPanel = gameObject.GetComponent<SpringPanel>();
        if (springPanel == null)
            springPanel = gameObject.AddComponent<SpringPanel>();
    }

    void PopulateListItemWithIndex(Transform item, int dataIndex)
    {    
        item.GetComponent<InfiniteItemNew>().Load(dataList[dataIndex]);
    }

    public void SetOriginalData(ArrayList inDataList)
    {
        originalData = new ArrayList(inDataList);
    }

    /// <summary>
    /// This rebuilds from originalData at the current startIndex. Calling SetOriginalData first
    /// makes the rebuild show the new data.
    /// </summary>
    public void RefreshTableView()
    {
        InitTableView(originalData, startIndex);
    }

    public void InitTableView(ArrayList inDataList, int inStartIndex)
    {
        InitTableViewImp(inDataList, inStartIndex);
    }

    void InitTableViewImp(ArrayList inDataList, int inStartIndex)
    {
        // Every rebuild destroys and re-creates all pooled items before any binding.
        RefreshPool();
        startIndex = inStartIndex;
        dataTracker.Clear();
        backupDataTracker.Clear();
        originalData = new ArrayList(inDataList);
        // dataList is what items read from; originalData is only used again by RefreshTableView.
        dataList = new ArrayList(inDataList);

        int poolIndex = 0;
        // Worked example: with 3 entries and startIndex 0, slots 0 to 2 are bound and the other
        // 497 stay inactive. With 600 entries, slot 499 gets index 499, GetItemFromPool(500)
        // returns null and the loop stops.
        for (int i = startIndex; i < dataList.Count; i++)
        {
            Transform item = GetItemFromPool(poolIndex);
            if (item != null)
            {
                InitListItemWithIndex(item, i, poolIndex);
                poolIndex++;
            }
            else break;
        }
        // Invoke finds the method by name, so renaming RepositionList breaks this call without a
        // compile error.
        Invoke("RepositionList", 0.1f);
    }

    void RepositionList()
    {
        for (int i = 0; i < itemsPool.Count; ++i)
        {
            Transform item = itemsPool[i];
        }
    }

    /// <summary>
    /// item is itemsPool[poolIndex], so listItemFromPool below is the same component. Hashtable.Add
    /// throws on a duplicate key; the trackers are cleared in InitTableViewImp, so each data index
    /// is added once.
    /// </summary>
    void InitListItemWithIndex(Transform item, int dataIndex, int poolIndex)
    {
        InfiniteItemNew listItem = item.GetComponent<InfiniteItemNew>();
        if (dataIndex == 0)
            Debug.Log("data index 0");
        listItem.itemDataIndex = dataIndex;
        listItem.listPopulator = this;
        listItem.springPanel = springPanel;
        PopulateListItemWithIndex(item, dataIndex);


        InfiniteItemNew listItemFromPool = itemsPool[poolIndex].GetComponent<InfiniteItemNew>();
        dataTracker.Add(listItemFromPool.itemDataIndex, listItemFromPool.itemNumber);
        backupDataTracker.Add(listItemFromPool.itemDataIndex, listItemFromPool.itemNumber);
        // RefreshPool removes this subscription before destroying the item.
        onLateReset += listItem.LateReset;
    }

    /// <summary>
    /// Moves a slot's binding from oldIndex to newIndex and keeps the same slot number under the
    /// new key. Add throws if newIndex is already tracked.
    /// </summary>
    void PrepareListItemWithIndex(Transform item, int newIndex, int oldIndex)
    {
        item.GetComponent<InfiniteItemNew>().itemDataIndex = newIndex;
        PopulateListItemWithIndex(item, newIndex);
        dataTracker.Add(newIndex, dataTracker[oldIndex]);
        dataTracker.Remove(oldIndex);
    }

    /// <summary>
    /// itemNumber is a pool slot, not a data index.
    /// </summary>
    public void ItemIsInvisible(int itemNumber)
    {
        if (isUpdatingList)
            return;
        isUpdatingList = true;
        // With no more entries than slots, every entry has its own row and nothing is rebound.
        if (dataList.Count > poolSize)
        {
            Transform invisibleItem = itemsPool[itemNumber];
            int itemIndex = 0;
            itemIndex = invisibleItem.GetComponent<InfiniteItemNew>().itemDataIndex;
            int indexPointer = 0;
            InfiniteItemNew itemInPoolView = null;
            // If the next data index is tracked and visible, the scan starts 5 indexes behind the
            // item and walks toward 0, stopping at the first untracked index. Each tracked row
            // that is not visible moves forward one pool length. Worked example: itemIndex 100 and
            // 700 entries give a scan from 95, and row 95 becomes 595; a target at or past the
            // data count is skipped.
            if (dataTracker.ContainsKey(itemIndex + 1))
            {
                itemInPoolView = itemsPool[(int)dataTracker[itemIndex + 1]].GetComponent<InfiniteItemNew>();
                if (itemInPoolView != null && itemInPoolView.VerifyVisibility())
                {
                    indexPointer = itemIndex - (extraBuffer / 2);
                    if (dataTracker.ContainsKey(indexPointer))
                    {
                        for (int i = indexPointer; i >= 0; i--)
                        {
                            if (dataTracker.ContainsKey(i))
                            {
                                itemInPoolView = (itemsPool[(int)dataTracker[i]].GetComponent<InfiniteItemNew>());
                                if (itemInPoolView != null && !itemInPoolView.VerifyVisibility())
                                {

                                    invisibleItem = itemsPool[(int)dataTracker[i]];
                                    if (i + poolSize < dataList.Count && i > -1)
                                    {
                                        PrepareListItemWithIndex(invisibleItem, i + poolSize, i);
                                    }
                                }
                            }
                            else
                                break;
                        }
                    }
                }
            }
            // Mirror of the block above: the scan starts 5 indexes ahead and walks upward. Each
            // tracked row that is not visible moves back one pool length (for example 600 becomes
            // 100), and a target below 0 is skipped.
            if (dataTracker.ContainsKey(itemIndex - 1))
            {
                itemInPoolView = itemsPool[(int)dataTracker[itemIndex - 1]].GetComponent<InfiniteItemNew>();
                if (itemInPoolView != null && itemInPoolView.VerifyVisibility())
                {
                    indexPointer = itemIndex + (extraBuffer / 2);
                    if (dataTracker.ContainsKey(indexPointer))
                    {
                        for (int i = indexPointer; i < dataList.Count; i++)
                        {
                            if (dataTracker.ContainsKey(i))
                            {
                                itemInPoolView = (itemsPool[(int)dataTracker[i]].GetComponent<InfiniteItemNew>());
                                if (itemInPoolView != null && !itemInPoolView.VerifyVisibility())
                                {

                                    invisibleItem = itemsPool[(int)dataTracker[i]];
                                    if (i - poolSize > -1 && i < dataList.Count)
                                    {
                                        PrepareListItemWithIndex(invisibleItem, i - poolSize, i);
                                    }
                                }
                            }
                            else
                                break;
                        }
                    }
                }
            }
        }
        isUpdatingList = false;
    }

    /// <summary>
    /// Nothing happens when no handler is subscribed; itemClicked below works the same way.
    /// </summary>
    public void itemIsPressed(int itemDataIndex, bool isDown)
    {
        if (InfiniteItemIsPressedEvent != null)
            InfiniteItemIsPressedEvent(itemDataIndex, isDown);
    }

    public void itemClicked(int itemDataIndex)
    {
        if (InfiniteItemIsClickedEvent != null)
            InfiniteItemIsClickedEvent(itemDataIndex);
    }

    /// <summary>
    /// This returns null for any index outside 0 to poolSize − 1, which is what ends the binding
    /// loop in InitTableViewImp. A returned slot is activated first.
    /// </summary>
    Transform GetItemFromPool(int i)
    {
        if (i >= 0 && i < poolSize)
        {
            itemsPool[i].gameObject.SetActive(true);
            return itemsPool[i];
        }
        return null;
    }

    /// <summary>
    /// New items start inactive and take their slot number as itemNumber. They are parented to the
    /// grid so that GridLayoutGroup arranges them, and their z is zeroed.
    /// </summary>
    void RefreshPool()
    {
        poolSize = 500;
        for (int i = 0; i < itemsPool.Count; ++i)
        {
            onLateReset -= itemsPool[i].GetComponent<InfiniteItemNew>().LateReset;
            Destroy(itemsPool[i].gameObject);
        }
        itemsPool.Clear();

        for (int i = 0; i < poolSize; ++i)
        {
            Transform item = Instantiate(itemPrefab);
            item.gameObject.SetActive(false);
            item.GetComponent<InfiniteItemNew>().itemNumber = i;
            item.transform.SetParent(table.transform);
            item.localScale = Vector3.one;
            item.localPosition = new Vector3(item.localPosition.x, item.localPosition.y, 0);
            itemsPool.Add(item);
        }
    }

    public void Reset()
    {
        // Restoring the snapshot undoes every rebinding that ItemIsInvisible made since init. The
        // loop rebinds each slot to startIndex plus its slot number, matching that snapshot, and
        // slots past the data keep their numbers without loading data.
        dataTracker = new Hashtable(backupDataTracker);
        for (int i = 0; i < itemsPool.Count; ++i)
        {
            InfiniteItemNew item = itemsPool[i].GetComponent<InfiniteItemNew>();
            item.Reset(i);
            if (dataList.Count > startIndex + i)
            {
                item.itemDataIndex = startIndex + i;
                item.Load(dataList[startIndex + i]);
            }
        }
    }

    public void LateReset()
    {
        if (onLateReset != null)
            onLateReset();
    }

    //Override funcs
    //Override this method to count how big the item should be arranged.
    protected virtual Vector3 CalculateItemPosition(Transform item, int poolNumber)
    {
        // The y value is the centre of the cell, measured downward. Worked example: with
        // cellHeight 100 and poolNumber 2, y = −(50 + 200) = −250.
        return new Vector3(item.localPosition.x, -((cellHeight / 2) + (poolNumber * cellHeight)),
            item.localPosition.z);
    }

    //This is to calculate the bound for reset
    protected virtual Vector3 CalculatePoolBoundPosition()
    {
        // Worked example: 500 slots with cellHeight 100 give a bound of 50000.
        return new Vector3(0, poolSize * cellHeight, 0);
    }
}
