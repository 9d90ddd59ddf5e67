/*
 * A friend-picker window that shows app friends followed by non-app friends in an infinite list.
 * The list is filled once OnOpened fires. Load stores a close callback and a public click callback
 * that takes a string and this window. Start hooks the close button to the press event and opens
 * the window. OnClosed runs the stored close callback before the base close handling.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class FriendsWindowController : WindowController
{
    [SerializeField]
    private GameObject closeBtn;
    [SerializeField]
    private GameObject itemPrefab;
    [SerializeField]
    private InfiniteListPopulator infiniteList;

    private Action onCloseCallback;
    /// <summary>
    /// Stored by Load; nothing in this class invokes it.
    /// </summary>
    public Action<string, FriendsWindowController> onClickCallback;

    protected override void Start()
    {
        base.Start();

        UIEventListener.Get(closeBtn).onPress += OnCloseClick;



        Open(true);
    }

    protected override void OnOpened()
    {
        base.OnOpened();

        LoadItems();
    }

	public void Load(Action onCloseCallback, System.Action<string, FriendsWindowController> onClickCallback)
	{
        this.onCloseCallback = onCloseCallback;
        this.onClickCallback = onClickCallback;
    }

    private void LoadItems()
    {
        WindowsManager.instance.ShowLoading();

        List<BaseFriendData> appFriends= FriendsManager.appFriendsList;
        List<BaseFriendData> nonAppFriends = FriendsManager.nonAppFriendsList;
        List<BaseFriendData> allFriends = new List<BaseFriendData>();
        // AddRange copies the entries into a new list, so the manager's own lists are left
        // unchanged.
        allFriends.AddRange(appFriends);
        allFriends.AddRange(nonAppFriends);
        infiniteList.Load(new ArrayList(allFriends));

        WindowsManager.instance.HideLoading();
    }

    protected override void OnClosed()
    {
        // Runs before base.OnClosed, and stays null when Load was never called.
        if (onCloseCallback != null)
        {
            onCloseCallback();
        }

        base.OnClosed();
    }

    private void OnCloseClick(GameObject btn, bool isPressed)
    {
        // Only the press closes the window, not the release.
        if (isPressed)
        {
            Close(false, true);
        }
    }
}
