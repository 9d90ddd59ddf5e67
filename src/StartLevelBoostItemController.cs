/*
 * Shows one pre-level boost as an icon with either a buy button or a toggle showing the owned
 * count. It reports purchases and toggle changes to its container through callbacks handed in by
 * Load. Which control appears depends on whether the player meets the boost's needs and owns more
 * than zero of it.
 */
using UnityEngine;

public class StartLevelBoostItemController : MonoBehaviour 
{
    [SerializeField]
    private GameObject addBtn;

    [SerializeField]
    private UIToggle toggle;

    [SerializeField]
    private UISprite icon;

    private BoostLibItem boostLibItem;
    private LevelLibItem levelLibItem;
    private System.Action<bool, BoostLibItem> selectBoostCallback;
    private System.Action buyClickCallback;

	#region MonoBehaviour implementation
    private void Start()
    {
        UIEventListener.Get(addBtn).onClick += OnAddClick;
        EventDelegate.Add(toggle.onChange, OnToggleChange);
    }
	#endregion

    #region Loaders
    public void Load(BoostLibItem libItem, System.Action<bool, BoostLibItem> selectBoostCallback, LevelLibItem levelLib, System.Action buyClickCallback)
    {
        boostLibItem = libItem;
        levelLibItem = levelLib;
        this.selectBoostCallback = selectBoostCallback;
        this.buyClickCallback = buyClickCallback;
        icon.spriteName = libItem.GetSpriteName();
        addBtn.gameObject.SetActive(true);
        toggle.gameObject.SetActive(false);
        // Unmet needs hide both controls; an owned count above zero swaps the buy button for the
        // toggle and writes the count into its child Label; otherwise the buy button stays.
        var isNotMeetNeedsOpenTask = !boostLibItem.needs.TestIsPlayerMeets(UserData.instance);
        // A boost id missing from UserData counts as none owned.
        var isPlayerHaveBoost = UserData.instance.boosts.ContainsKey(boostLibItem.id) ? UserData.instance.boosts[boostLibItem.id] > 0 : false;
        if (isNotMeetNeedsOpenTask)
        {
            addBtn.gameObject.SetActive(false);
            toggle.gameObject.SetActive(false);
        }
        else if (isPlayerHaveBoost)
        {
            addBtn.gameObject.SetActive(false);
            toggle.gameObject.SetActive(true);
            toggle.transform.Find("Label").GetComponent<UILabel>().text = UserData.instance.boosts[boostLibItem.id].ToString();
        }
    }

    /// <summary>
    /// Applies the same checks as Load but never re-shows the buy button, so it only hides controls
    /// or switches to the toggle with a fresh count.
    /// </summary>
    public void UpdateBoost()
    {
        var isNotMeetNeedsOpenTask = !boostLibItem.needs.TestIsPlayerMeets(UserData.instance);
        var isPlayerHaveBoost = UserData.instance.boosts.ContainsKey(boostLibItem.id) ? UserData.instance.boosts[boostLibItem.id] > 0 : false;
        if(isNotMeetNeedsOpenTask)
        {
            addBtn.gameObject.SetActive(false);
            toggle.gameObject.SetActive(false);
        }
        else if(isPlayerHaveBoost)
        {
            addBtn.gameObject.SetActive(false);
            toggle.gameObject.SetActive(true);
            toggle.transform.Find("Label").GetComponent<UILabel>().text = UserData.instance.boosts[boostLibItem.id].ToString();
        }
    }

    public void PostLoad()
    {
    }
    #endregion

    #region ShowWindow

    private void AddBoostPreview(BoostLibItem data)
    {
    }
	#endregion

	#region Actions
    private void OnAddClick(GameObject btn)
    {
        // UpdateBoosts is passed as the buy window's callback and forwards to the container's
        // refresh of all items.
        WindowsManager.instance.ShowBoostBuy(levelLibItem, boostLibItem.id, UpdateBoosts);
    }

    private void UpdateBoosts()
    {
        if(buyClickCallback != null)
        {
            buyClickCallback();
        }
    }

    private void OnToggleChange()
    {
        if(selectBoostCallback != null)
        {
            // Reports the toggle's new value with this item's boost, which adds or removes its id
            // in the container's start list.
            selectBoostCallback(toggle.value, boostLibItem);
        }
    }
    #endregion
}
