/*
 * Window with two friends tabs: in-game (app) friends and the remaining (non-app) friends. On open
 * it shows loading and fetches friends through FriendsManager if they are not loaded yet. It then
 * copies both lists, loads both tabs and shows the tab chosen by Load. SwitchTab flips
 * IsInGameFriendTab, turns one tab on and the other off, and disables the collider of the tab just
 * turned off for half the splash duration.
 */
using System.Collections.Generic;
using UnityEngine;

public class TabFriendsWindowController : WindowController
{
    [SerializeField] private TabFriendsButtonsController buttonsController;
    [SerializeField] private TabFriendsTabController allFriendsScrollViewController;
    [SerializeField] private BoxCollider inGameFriendsCollider;
    [SerializeField] private BoxCollider allFriendsCollider;
    [SerializeField] private TabFriendsTabController inGameFriendsScrollViewController;
    [SerializeField] private UIToggle allFriendsTabToggle;

    private List<BaseFriendData> allFriendsDataList = new List<BaseFriendData>();
    private List<BaseFriendData> inGameFriendsDataList = new List<BaseFriendData>();
    /// <summary>
    /// Set by Load before opening; the callback in OnOpened flips it twice, so its value at that
    /// point picks the tab shown first.
    /// </summary>
    public bool IsInGameFriendTab { get; set; }
    public TabFriendsButtonsController ButtonsController { get { return buttonsController; } }

    protected override void Start()
    {
        DebugLogger.StartTracking("Friends");
        base.Start();
        GlobalSceneManager.AllFriendWinActive = true;
        Open(true);
    }

    public void Load(bool IsInGameFriendTabOn)
    {
        IsInGameFriendTab = IsInGameFriendTabOn;
        // The all-friends toggle starts active exactly when the in-game tab is not requested.
        allFriendsTabToggle.startsActive = !IsInGameFriendTabOn;
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        // Hides the loading indicator on destroy, so it does not stay up if the window goes away
        // before a tab reset finishes.
        WindowsManager.instance.HideLoading();
        DebugLogger.FinishTracking("Friends");
    }

    protected override void OnOpened()
    {
        DebugLogger.StepTracking("Friends", "OnOpened");
        base.OnOpened();
        WindowsManager.instance.ShowLoading();

        // Runs once the friend lists are available. It refills both local lists from
        // FriendsManager instead of keeping references, and loads each tab with its own list.
        System.Action onFriendsGet = () =>
        {
            DebugLogger.StepTracking("Friends", "OnFriendsGet");
            UserData.instance.InitializeViralityFriends(FriendsManager.nonAppFriendsList, FriendsManager.appFriendsList);

            inGameFriendsDataList.Clear();
            inGameFriendsDataList.AddRange(FriendsManager.appFriendsList);
            allFriendsDataList.Clear();
            allFriendsDataList.AddRange(FriendsManager.nonAppFriendsList);

            allFriendsScrollViewController.LoadItems(allFriendsDataList);
            inGameFriendsScrollViewController.LoadItems(inGameFriendsDataList);

            // SwitchTab flips the flag again, so this pre-flip keeps the tab set by Load: true
            // stays true and shows the in-game tab.
            IsInGameFriendTab = !IsInGameFriendTab;
            SwitchTab();
        };

        // When friends are already loaded, the callback runs at once; otherwise FriendsManager.Get
        // calls it later, while the loading indicator stays up.
        if (!FriendsManager.AreFriendsLoaded)
        {
            FriendsManager.Get(true, onFriendsGet);
        }
        else
        {
            onFriendsGet();
        }
    }

    /// <summary>
    /// Empty on purpose, so the base class's repositioning does nothing for this window.
    /// </summary>
    protected override void Reposition()
    {
    }

    public void SwitchTab()
    {
        IsInGameFriendTab = !IsInGameFriendTab;

        if (IsInGameFriendTab)
        {
            allFriendsScrollViewController.TurnOffTab();
            inGameFriendsScrollViewController.TurnOnTab(inGameFriendsDataList);

            allFriendsCollider.enabled = false;
            // The collider comes back after half of splashDuration, the same time as the first
            // wait of the tab's reset coroutine.
            this.Invoke(GlobalSceneManager.splashDuration / 2, () => { allFriendsCollider.enabled = true; });
        }
        else
        {
            allFriendsScrollViewController.TurnOnTab(allFriendsDataList);
            inGameFriendsScrollViewController.TurnOffTab();
            
            inGameFriendsCollider.enabled = false;
            this.Invoke(GlobalSceneManager.splashDuration / 2, () => { inGameFriendsCollider.enabled = true; });
        }

    }

}
