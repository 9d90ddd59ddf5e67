/*
 * Lists every friend in an infinite scrolling list, with app friends first and non-app friends
 * after them. Start marks the window as active in a global flag, hooks the close button and opens
 * the window. The list is filled only once OnOpened fires. Closing clears the flag and writes the
 * invite-limit dictionary to a file under the persistent data path before the window closes.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class AllFriendsWindowController : WindowController
{
    [SerializeField]
    private GameObject closeBtn;
    [SerializeField]
    private AllFriendController itemPrefab;
    [SerializeField]
    private InfiniteListPopulator infiniteList;
    [SerializeField]
    private UILabel title;

    /// <summary>
    /// The title is set in Awake, before Start opens the window.
    /// </summary>
    void Awake()
    {
        title.text = LocaleManager.instance.GetItem("allfriend-title");
    }

    protected override void Start()
    {
        base.Start();

        GlobalSceneManager.AllFriendWinActive = true;

        // onPress fires on both press and release, so the handler checks isPressed to act only
        // once.
        UIEventListener.Get(closeBtn).onPress += OnCloseClick;

        Open(true);
    }

    protected override void OnOpened()
    {
        base.OnOpened();

        LoadItems();
    }
        
    private void LoadItems()
    {
        WindowsManager.instance.ShowLoading();

        List<BaseFriendData> _all = new List<BaseFriendData> ();
        List<BaseFriendData> _fromApp = new List<BaseFriendData> (FriendsManager.appFriendsList);
        List<BaseFriendData> _nonApp = new List<BaseFriendData> (FriendsManager.nonAppFriendsList);

        // Order matters here: all app friends are placed before all non-app friends.
        _all.AddRange (_fromApp);
        _all.AddRange (_nonApp);

        // The loading indicator is shown and hidden within this same call, around a load that runs
        // synchronously.
        infiniteList.Load(new ArrayList(_all));

        WindowsManager.instance.HideLoading();
    }

    protected override void OnClosed()
    {
        base.OnClosed();
    }

    private void OnCloseClick(GameObject btn, bool isPressed)
    {
        if (isPressed)
        {
            GlobalSceneManager.AllFriendWinActive = false;

			// Saves the invite limits on close, to invite.dat in the VK_NOTIFICATION folder of the
			// persistent data path.
			FriendsManager.WriteDicToFile(FriendsManager.GetFriendsInviteLim(), FileManager.GetPersistentDataPath() + "/VK_NOTIFICATION/invite.dat");

            Close(false, true);
        }
    }
}
