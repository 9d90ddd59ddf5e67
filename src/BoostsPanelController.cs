/*
 * Builds and manages the level's boost bar: one BoostItemController per boost id, laid out in a
 * UIGrid and sized to fit its background. Start creates the items from the level's list,
 * subscribes to count, purchase, interaction-lock, smart-boost and ask events, and schedules a
 * delayed resize. Clicks come back through OnBoostClick, which passes owned boosts to PlayPanel
 * and opens the ask window for unowned ones. Each item also gets a TweenPosition collected in
 * AnimatorsList, which the level animators slide in along with the other level UI.
 * StartBoostFlashing and StopBoostFlashing pulse one item and set PlayPanel's smart-boost flashing
 * flag.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Linq;

public class BoostsPanelController : MonoBehaviour
{

    [SerializeField]
    private UIGrid itemsGrid;
    [SerializeField]
    private bool isPortrait;
    [SerializeField]
    private Transform centerAnchorTr;

    private List<int> boostsData;
    private List<BoostItemController> boostsObjects;

    private BoostItemController currentBoost;

	public static BoostsPanelController instance { get; private set; }

    /// <summary>
    /// The grid is sized for at least this many slots; UpdatePanel also stops adding bought boosts
    /// once the bar holds this many.
    /// </summary>
    private int MAX_ITEMS_COUNT = 5;
    /// <summary>
    /// Items beyond MAX_ITEMS_COUNT at Start, never negative; it raises the slot count so extra
    /// items shrink instead of overflowing.
    /// </summary>
    private int additionalItemsCount;
    /// <summary>
    /// Side length of the boost prefab, used to turn a slot size into a scale factor.
    /// </summary>
    private float PREFAB_ITEM_SIDE_SIZE = 105f;

    /// <summary>
    /// One TweenPosition per created item, in creation order.
    /// </summary>
    private List<TweenPosition> animatorsList = new List<TweenPosition>();
    public List<TweenPosition> AnimatorsList
    {
        get
        {
            return animatorsList;
        }
    }


	void Awake()
	{
		
	}

	void Start()
	{
		// The instance is assigned in Start rather than Awake, so it is null until this object's
		// Start runs.
		instance = this;
		Initialize(LevelScene.levelData.levelLib.boostAfterStarts);

		UserData.instance.onBoostCountChange += UpdateItems;
		UserData.instance.onBoostBuy += UpdatePanel;
		PlayPanel.instance.OnTwoTurnsPassed += StopBoostFlashing;

		UpdateItems();

		PlayPanel.instance.interationLockCountChange += (int count) =>
		{
			// Items accept input only while no interaction locks are held.
			SetEnabled(count <= 0);
		};

		LevelScene.levelData.onBoostAsk += TurnOffPresentIcons;
        
        // For example, 7 boosts give 2 extra, so the background is divided into 7 slots; 3 boosts
        // give 0 and keep 5 slots.
        additionalItemsCount = boostsData.Count - MAX_ITEMS_COUNT;
        if (additionalItemsCount < 0)
        {
            additionalItemsCount = 0;   
        }

		StartCoroutine(ResizeItemsCoroutine());
	}

	void OnEnable()
	{
		SetActiveBoost();
	}

	void OnDisable ()
	{
		// Stops any pending resize or selection coroutine; OnEnable restarts the selection but not
		// the resize.
		StopAllCoroutines();
	}

	void OnDestroy()
	{
		UserData.instance.onBoostCountChange -= UpdateItems;
		UserData.instance.onBoostBuy -= UpdatePanel;
		PlayPanel.instance.OnTwoTurnsPassed -= StopBoostFlashing;
	}

    IEnumerator ResizeItemsCoroutine()
    {
        // Resize runs 0.35 s after the start and Reposition runs 0.1 s later, so the grid lays
        // items out with the new cell size.
        yield return new WaitForSeconds(0.35f);
        ResizeItems();
        yield return new WaitForSeconds(0.1f);
        itemsGrid.Reposition();
    }

    private void ResizeItems()
    {
        if (isPortrait)
        {
            UIWidget itemsGridBackground = itemsGrid.gameObject.GetComponent<UISprite>();
            // In portrait, a slot is the background width divided by the slot count, capped at
            // 110. A width of 500 with 5 slots gives 100 and a scale of 100/105, about 0.95. The
            // background height is then set to one slot.
            float gridItemWidth = itemsGridBackground.width / (MAX_ITEMS_COUNT + additionalItemsCount);
            gridItemWidth = Math.Min(gridItemWidth, 110);

            float scaleCoef = gridItemWidth / PREFAB_ITEM_SIDE_SIZE;
            foreach (var item in boostsObjects)
            {
                item.transform.localScale = (Vector3.one * scaleCoef);
            }

            itemsGrid.cellHeight = itemsGrid.cellWidth = gridItemWidth;            
            itemsGridBackground.height = (int)gridItemWidth;
        }
        else
        {
            UIWidget itemsGridBackground = itemsGrid.gameObject.GetComponent<UISprite>();
            // Landscape divides the background height instead, caps the slot at the background
            // width, and then narrows the background to one slot.
            float gridItemWidth = itemsGridBackground.height / (MAX_ITEMS_COUNT + additionalItemsCount);

            if(gridItemWidth > itemsGridBackground.width)
            {
                gridItemWidth = itemsGridBackground.width;
            }

            float scaleCoef = gridItemWidth / PREFAB_ITEM_SIDE_SIZE;
            foreach (var item in boostsObjects)
            {
                item.transform.localScale = (Vector3.one * scaleCoef);
            }

            itemsGrid.cellHeight = itemsGrid.cellWidth = gridItemWidth;            
            itemsGridBackground.width = (int)gridItemWidth;
        }
    }

    public void TurnOffPresentIcons()
    {
        foreach (var item in boostsObjects)
        {
            item.TurnOffPresentIcon();
        }
    }

    public void SetActiveBoost()
    {
        if (gameObject.activeInHierarchy)
            StartCoroutine(SetActivatingBoost());
    }

    IEnumerator SetActivatingBoost()
    {
        //Wait for some frames to ensure that methods are initialized
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();

        UnactiveAll();
        if (PlayPanel.instance.activeBoost != null)
        {
            var item = FindBoostItem(PlayPanel.instance.activeBoost.id);
            // FindBoostItem returns null if the active boost is not in this bar; then none is marked.
            if (item != null) item.SetActive(true);
            currentBoost = item;
        }
    }

	void Initialize(List<int> boostsData)
	{
        // On early levels (unlocked dot below 7, usual level type, level id below 7), the bar
        // starts empty.
        if (UserData.instance.CurrentUnlockedLevel.dotID < 7 && 
            LevelScene.levelData.levelLib.isUsualType &&
            LevelScene.levelData.levelLib.id < 7)
        {
            this.boostsData = new List<int>();
		}
		else 
		{
            // Copies the list so the bar's own data is separate from the level's list.
            this.boostsData = new List<int>(boostsData);
		}

		// Appends to any existing items, so UpdatePanel can pass a one-id list to add a single
		// boost.
		InstantiateBoosts();
	}

	public BoostItemController FindBoostItem(int boostId)
	{
		var item = boostsObjects.Find(i => i.boostData.id == boostId);
		return item;
	}

	void InstantiateBoosts()
	{
		if (boostsObjects == null) boostsObjects = new List<BoostItemController>();
		foreach (var data in boostsData)
		{
			InstantiateBoost(data);
		}
		PlayPanel.instance.OnSmartBoostShowChanged += onSmartBoostShowChanged;
	}

    void onSmartBoostShowChanged(bool value)
    {
        SetEnabled(!value);
    }

	void InstantiateBoost(int boostData)
    {
        var data = BoostLibrary.instance.GetItem(boostData);
        // Unknown ids are skipped with a warning and get no item or tween.
        if (data == null)
        {
            Debug.LogWarning("Can't find boost library item! Boost id = " + boostData);
            return;
        }

        // Local position and scale are reset after instantiation; ResizeItems rescales the item
        // later.
        var newObject = PrefabHelper.InstantiatePrefab("Boost", itemsGrid.gameObject, true);
        var script = newObject.GetComponentInChildren<BoostItemController>();
        script.Load(data, OnBoostClick);
        newObject.transform.localPosition = Vector3.zero;
        newObject.transform.localScale = Vector3.one;

        boostsObjects.Add(script);

		// The tween lives on the item's root object and joins AnimatorsList for the level
		// animators.
		animatorsList.Add(newObject.AddComponent<TweenPosition>().SetupForLevelAnimation());
    }

	void setTweenPositions()
	{
		foreach (TweenPosition tweener in animatorsList)
		{
			if(itemsGrid.arrangement == UIGrid.Arrangement.Horizontal){
				tweener.GetComponent<TweenPosition>().to.y = tweener.transform.localPosition.y;
			}else{
				tweener.GetComponent<TweenPosition>().to.x = tweener.transform.localPosition.x;
			}
		}
	}

    void OnBoostClick(BoostItemController item)
    {
        // Clicking the selected item deselects it and clears PlayPanel's active boost.
        if (currentBoost && currentBoost == item)
        {
            PlayPanel.instance.ResetActiveBoost();
            UnactiveAll();
            currentBoost = null;
        }
		else
		{
	        PlayPanel.instance.ResetActiveBoost();
	        UnactiveAll();
	        item.SetActive(true);
	        currentBoost = item;

	        // An owned boost becomes PlayPanel's active boost. For an unowned one, the selection
	        // is undone and either the tutorial advances or the game pauses to show the ask window
	        // for this id.
	        if (item.PlayerCount > 0)
	        {
	            PlayPanel.instance.OnBoostClick(item.boostData);
	        }
	        else
	        {
	            UnactiveAll();
	            currentBoost = null;
                if (PlayPanel.instance.isTutorialBustBuy)
                {
                    TutorialController.instance.BoostWhipScenarioStep2();
                }
                else
                {
                    PlayPanel.instance.Pause();
                    WindowsManager.instance.ShowAskBoost(item.boostData.id);
                }
	        }
		}
    }

    public void UnactiveAll()
    {
        foreach (var boost in boostsObjects)
        {
            boost.SetActive(false);
        }
        currentBoost = null;
    }

    public void SetEnabled(bool enabled)
    {
        // A smart boost that is shown but not flashing forces the bar off, whatever the caller
        // asks.
        if (PlayPanel.instance.isSmartBoostShowing && !PlayPanel.instance.isSmartBoostFlashing) enabled = false;

        foreach (var boost in boostsObjects)
        {
            if (boost != null && boost.transform != null)
            {
                // Input is toggled through the collider on each item's first child, found by
                // index.
                var child = boost.transform.GetChild(0);
                if (child != null && child.GetComponent<Collider>() != null)
                {
                    boost.transform.GetChild(0).GetComponent<Collider>().enabled = enabled;
                }
            }
        }
    }

    public void UpdateItems()
    {
		foreach (var item in boostsObjects)
        {
			item.UpdateCount();
        }
    }

    public void UpdatePanel(int boostId)
    {
        // Adds a bought boost only if neither the level nor the bar already holds it and fewer than
        // 5 items are present.
        if (!LevelScene.levelData.levelLib.boostAfterStarts.Contains(boostId) && FindBoostItem(boostId) == null && boostsObjects.Count < MAX_ITEMS_COUNT)
        {
            // Initialize reapplies the early-level check, so nothing is added on those levels;
            // otherwise the single item is appended and resized after the usual delays.
            Initialize(new List<int>() { boostId });
            StartCoroutine(ResizeItemsCoroutine());
        }
    }

    public void StartBoostFlashing(BoostItemController boost)
    {
        _currentFlashingBoost = boost;
        var tween = boost.gameObject.AddComponent<TweenScale>();
        tween.from = boost.gameObject.transform.localScale;
        // Pulses between the current scale and 1.11 times it, ping-pong style, with a 0.7 s
        // duration.
        tween.to = new Vector3(boost.gameObject.transform.localScale.x * 1.11f, boost.gameObject.transform.localScale.y * 1.11f, boost.gameObject.transform.localScale.z * 1.11f);
        tween.style = UITweener.Style.PingPong;
        tween.duration = 0.7f;
        PlayPanel.instance.isSmartBoostFlashing = true;
    }

    BoostItemController _currentFlashingBoost = null;
    public void StopBoostFlashing()
    {
        // Restores the tween's starting scale before destroying it, so the item does not keep a
        // mid-pulse size; only then is the flashing flag cleared.
        if (_currentFlashingBoost != null && _currentFlashingBoost.gameObject.GetComponent<TweenScale>() != null)
        {
            var tween = _currentFlashingBoost.gameObject.GetComponent<TweenScale>();
            Vector3 size = tween.from;
            Destroy(tween);
            _currentFlashingBoost.transform.localScale = size;
            _currentFlashingBoost = null;
            PlayPanel.instance.isSmartBoostFlashing = false;
        }
    }

}
