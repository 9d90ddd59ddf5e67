/*
 * Asks the player to allow notifications. Allow switches on all five notification flags and clears
 * the flag for showing this window, then closes. Not now only closes and leaves every flag as it
 * was.
 */
using UnityEngine;

public class GameNotificationWindowController : WindowController {
	[SerializeField]
    private GameObject allowButton;
    [SerializeField]
    private GameObject notNowButton; 

    protected override void Start()
    {
        base.Start();
        // The window is opened before the button handlers are attached.
        Open(true);

        UIEventListener.Get(this.allowButton).onClick += OnAllowClick;
        UIEventListener.Get(this.notNowButton).onClick += OnNotNowClick;
    }

    public void OnAllowClick(GameObject obj)
    {
        UserData.instance.mainNotification = true;    
        UserData.instance.liveNotification = true;  
        UserData.instance.newsNotification = true;  
        UserData.instance.specialNotification = true;  
        UserData.instance.postsNotification = true;      
        UserData.instance.showNotificationWindow = false;

        this.Close(false, true);
    }

    public void OnNotNowClick(GameObject obj)
    {
        this.Close(false, true);
    }
}
