/*
 * Manages notification settings: one master switch and four category switches. Each value is
 * written to UserData and applied to both the portrait and the landscape view, so either
 * orientation shows the same state. The views pass their press events here. Turning the master off
 * turns every category off. Turning a category on turns the master on, and turning the last
 * category off turns the master off.
 */
using UnityEngine;

public class NotificationsWindowController : OrientableWindowController
{
    [SerializeField]
	private NotificationsWindowView portraitView;
	
	[SerializeField]
	private NotificationsWindowView landscapeView;

    protected override void Start()
    {
        base.Start();
        Open(true);
    }
    /// <summary>
    /// Runs on every Show before the base call, so the switches match the saved flags. When the
    /// master flag is off, all four category flags are also written as off.
    /// </summary>
    private void Init()
    {
        if (UserData.instance.mainNotification)
        {
            this.SetNoLifesState(UserData.instance.liveNotification);
            this.SetNewsState(UserData.instance.newsNotification);
            this.SetSpecialOffersState(UserData.instance.specialNotification);
            this.SetWallPostsState(UserData.instance.postsNotification);
        }
        else {
            this.SetGlobalState(false);
        }
    }

    public override void Show()
    {
        this.Init();
        base.Show();
    }

    /// <summary>
    /// Only enabling clears showNotificationWindow; disabling leaves that flag as it was.
    /// </summary>
    private void SetGlobalState(bool bState)
    {
        this.SetGameNotificationsState(bState);
        this.SetNoLifesState(bState);
        this.SetNewsState(bState);
        this.SetSpecialOffersState(bState);
        this.SetWallPostsState(bState);

        if (bState)
        {
            UserData.instance.showNotificationWindow = false;
        }
    }

    /// <summary>
    /// Each press inverts the saved master flag and applies the new value to all categories.
    /// </summary>
    public void OnGameNotificationsSwitchClick(GameObject btn, bool isPressed)
    {
        if (!isPressed) 
            return;

        this.SetGlobalState(!UserData.instance.mainNotification);
    }

    private void SetGameNotificationsState(bool bState)
    {
        UserData.instance.mainNotification = bState;
        this.portraitView.GameNotificationsSwitch.SetState(bState);
        this.landscapeView.GameNotificationsSwitch.SetState(bState);
    }

    public void OnNoLifesSwitchClick(GameObject btn, bool isPressed)
    {
        if (!isPressed)
            return;

        // The new value is the inverse of the saved flag, not of the switch graphic, so UserData
        // stays the source of truth.
        bool bState = !UserData.instance.liveNotification;

        this.SetNoLifesState(bState);
        this.SwitchGameNotificationsOn(bState);
    }

    private void SetNoLifesState(bool bState)
    {
        UserData.instance.liveNotification = bState;
        this.portraitView.NoLifesSwitch.SetState(bState);
        this.landscapeView.NoLifesSwitch.SetState(bState);
    }

    public void OnNewsSwitchClick(GameObject btn, bool isPressed)
    {
        if (!isPressed)
            return;

        bool bState = !UserData.instance.newsNotification;

        this.SetNewsState(bState);
        this.SwitchGameNotificationsOn(bState);
    }

    private void SetNewsState(bool bState)
    {
        UserData.instance.newsNotification = bState;
        this.portraitView.NewsSwitch.SetState(bState);
        this.landscapeView.NewsSwitch.SetState(bState);
    }

    public void OnSpecialOffersSwitchClick(GameObject btn, bool isPressed)
    {
        if (!isPressed)
            return;

        bool bState = !UserData.instance.specialNotification;

        this.SetSpecialOffersState(bState);
        this.SwitchGameNotificationsOn(bState);
    }

    private void SetSpecialOffersState(bool bState)
    {
        UserData.instance.specialNotification = bState;
        this.portraitView.SpecialOffersSwitch.SetState(bState);
        this.landscapeView.SpecialOffersSwitch.SetState(bState);
    }

    public void OnWallPostsSwitchClick(GameObject btn, bool isPressed)
    {
        if (!isPressed)
            return;

        bool bState = !UserData.instance.postsNotification;

        this.SetWallPostsState(bState);
        this.SwitchGameNotificationsOn(bState);
    }

    private void SetWallPostsState(bool bState)
    {
        UserData.instance.postsNotification = bState;
        this.portraitView.WallPostsSwitch.SetState(bState);
        this.landscapeView.WallPostsSwitch.SetState(bState);
    }

    /// <summary>
    /// Keeps the master flag in line with the categories and returns early when it already matches.
    /// For example, with the master on, turning news off while no-lives is still on keeps the
    /// master on. Once all four categories are off, the master goes off.
    /// </summary>
    private void SwitchGameNotificationsOn(bool bState)
    {
        if (bState == UserData.instance.mainNotification)
            return;

        if (bState)
        {
            this.SetGameNotificationsState(true);
        }
        else if(!UserData.instance.liveNotification && !UserData.instance.newsNotification && 
                !UserData.instance.specialNotification && !UserData.instance.postsNotification)
        {
            this.SetGameNotificationsState(false);
        }
    }

	/// <summary>
	/// The window closes on press-down.
	/// </summary>
	public void OnClosePress(GameObject obj, bool isPressed)
	{
		if (isPressed) {
			Close(false);
		}
    }
}
