/*
 * A scene with two tabs of friends: all friends come from the non-app list and in-game friends
 * from the app list, both supplied by FriendsManager. Awake wires the escape, orientation and
 * toggle handlers and puts the MainUI canvas on the UICamera. Start fetches the lists if needed
 * and fills both tab controllers in one callback. Tab changes go through SwitchTab, which leaves
 * the visible switch to a coroutine that runs at the end of the frame. The static
 * AllFriendWinActive flag guards setup in Start and is cleared whenever the scene heads back to
 * the map.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class FriendsScene : BaseScene
{
    [SerializeField] private FriendsTabController allFriendsScrollViewController;
    [SerializeField] private FriendsTabController inGameFriendsScrollViewController;
    
    [SerializeField] private OrientationController orientationController;

    [SerializeField] private Toggle AllFriendsTabToggle;
    [SerializeField] private Toggle InGameFriendsTabToggle;
    
    List<BaseFriendData> allFriendsDataList = new List<BaseFriendData>();
    List<BaseFriendData> inGameFriendsDataList = new List<BaseFriendData>();

    
    public static FriendsScene instance { get; private set; }
    
    public bool IsInGameFriendTab { get; set; } = false;

    protected override void Awake()
    {
        instance = this;
        base.Awake();
        // Escape sends the player to the map; OnDestroy removes this handler so that Main does not
        // call into a destroyed scene.
        Main.instance.onEscapeClick += GoToMap;

        // Objects with both tags must exist; otherwise the lookup returns null and Awake throws at
        // GetComponent.
        Canvas canvas = GameObject.FindGameObjectWithTag("MainUI").GetComponent<Canvas>();
        canvas.renderMode = RenderMode.ScreenSpaceCamera;
        Camera cam = GameObject.FindGameObjectWithTag("UICamera").GetComponent<Camera>();
        canvas.worldCamera = cam;

        // Either orientation change only covers the relayout with the splash for splashDuration
        // seconds.
        orientationController.ToLandscapeEvent += OnOrientationChange;
        orientationController.ToPortraitEvent += OnOrientationChange;
        
        // Only the in-game toggle drives switching: on selects the in-game tab and off selects all
        // friends.
        InGameFriendsTabToggle.onValueChanged.AddListener(InGameFriendsTabToggleChange);
    }
    
    private void InGameFriendsTabToggleChange(bool val)
    {
        Debug.Log("InGameFriendsTabToggleChange  " + val);
        
        SwitchTab(val);
    }

    private void OnOrientationChange(object sender, EventArgs e)
    {
        StartCoroutine(ChangeOrientationCoroutine());
    }
    
    private IEnumerator ChangeOrientationCoroutine()
    {
        GlobalSceneManager.instance.ShowSplash();
        yield return new WaitForSeconds(GlobalSceneManager.splashDuration);
        GlobalSceneManager.instance.HideSplash();
        yield return new WaitForEndOfFrame();
    }
    
    /// <summary>
    /// Hides any loading window left open by Start or SwitchTab and ends the tracking that Start
    /// began.
    /// </summary>
    protected override void OnDestroy()
    {
        Main.instance.onEscapeClick -= GoToMap;

        base.OnDestroy();

        WindowsManager.instance.HideLoading();
        DebugLogger.FinishTracking("Friends");
    }

    public void OnCloseClick()
    {
        GlobalSceneManager.AllFriendWinActive = false;
        
        GoToMap();
    }

    private void GoToMap()
    {
        GlobalSceneManager.AllFriendWinActive = false;
        // The map is opened with MAIN as the previous-scene context.
        GlobalSceneManager.instance.ShowMapAccordingToContext(GlobalSceneManager.LastScene.MAIN);
    }

    protected override void Start()
    {
        Debug.Log("friends scene start");

        // If the flag is still set, setup is skipped entirely and both lists stay empty.
        if (GlobalSceneManager.AllFriendWinActive)
        { 
            return;
        }

        GlobalSceneManager.AllFriendWinActive = true;
        // Both tabs stay hidden until the friend lists are ready.
        allFriendsScrollViewController.TurnOffTab();
        inGameFriendsScrollViewController.TurnOffTab();

        IsInGameFriendTab = !GlobalSceneManager.IsInGameFriendTabOn;
        
        DebugLogger.StepTracking("Friends", "OnOpened");
        
        WindowsManager.instance.ShowLoading();

        
        // The same local callback runs whether the lists must be fetched or are already loaded, so
        // both paths fill the tabs the same way.
        void FriendListGetCallback()
        {
            DebugLogger.StepTracking("Friends", "OnFriendsGet");

            // Both lists go to UserData before they are copied into the scene's own lists.
            UserData.instance.InitializeViralityFriends(FriendsManager.nonAppFriendsList, FriendsManager.appFriendsList);

            
            // The lists are cleared before they are refilled, so a repeated callback does not
            // double the entries.
            inGameFriendsDataList.Clear();
            inGameFriendsDataList.AddRange(FriendsManager.appFriendsList);

            allFriendsDataList.Clear();
            allFriendsDataList.AddRange(FriendsManager.nonAppFriendsList);
            
            allFriendsScrollViewController.LoadItems(allFriendsDataList);
            inGameFriendsScrollViewController.LoadItems(inGameFriendsDataList);

            // Opening always lands on the all-friends tab with the in-game toggle off.
            InGameFriendsTabToggle.isOn = false;
            SwitchTab(false);
            
            GlobalSceneManager.instance.HideSplash();
            WindowsManager.instance.HideLoading();
        }

        if (!FriendsManager.AreFriendsLoaded)
        {
            // The loading window stays up until FriendsManager calls back.
            FriendsManager.Get(true, FriendListGetCallback);
        }
        else 
        {
            FriendListGetCallback();
        }
    }

    public void SwitchTab(bool inGame)
    {
        WindowsManager.instance.ShowLoading();
        
        Debug.Log("SwitchTab IsInGameFriendTab = " + inGame);
        StartCoroutine(loadTab(inGame));
    }

    private IEnumerator loadTab(bool inGame)
    {
        // Waiting for the end of the frame lets the loading window shown by SwitchTab be drawn
        // before the tabs are rebuilt.
        yield return new WaitForEndOfFrame();

        // interactableToggle holds the selected tab's toggle and disabledToggle holds the other
        // one.
        Toggle interactableToggle = inGame ? InGameFriendsTabToggle : AllFriendsTabToggle;
        Toggle disabledToggle = !inGame ? InGameFriendsTabToggle : AllFriendsTabToggle;

        if (inGame)
        {
            PlayBtnCLickSound();
            allFriendsScrollViewController.TurnOffTab();
            inGameFriendsScrollViewController.TurnOnTab(inGameFriendsDataList);
        }
        else
        {
            PlayBtnCLickSound();
            allFriendsScrollViewController.TurnOnTab(allFriendsDataList);
            inGameFriendsScrollViewController.TurnOffTab();
        }
        

        // The selected tab's toggle is locked so it cannot be clicked again, and the other toggle
        // is enabled for switching back.
        interactableToggle.interactable = false;
        disabledToggle.interactable = true;
        
        Debug.Log("loadTab " + IsInGameFriendTab);
        
        // The child named GameObject grows to 112 high on the selected tab and shrinks to 75 on
        // the other, which marks the active tab.
        interactableToggle.transform.Find("GameObject").GetComponent<RectTransform>().sizeDelta = new Vector2(100, 112);
        disabledToggle.transform.Find("GameObject").GetComponent<RectTransform>().sizeDelta = new Vector2(100, 75);
    }

    public void PlayBtnCLickSound()
    {
        AudioManager.instance.Play("click", false, null, 1f);
    }
    
}
