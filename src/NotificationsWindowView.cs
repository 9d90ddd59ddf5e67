/*
 * Exposes the close button and the five notification switches of one orientation's layout. In
 * Awake it subscribes their press events straight to the shared controller, so the portrait and
 * landscape views both feed the same handlers. Awake dereferences windowController and every
 * switch, so these must be assigned in the inspector.
 */
using UnityEngine;

public class NotificationsWindowView : MonoBehaviour
{
    [SerializeField]
    private NotificationsWindowController windowController;

    [SerializeField]
    private GameObject closeButton;

    [SerializeField]
    private Switch gameNotificationsSwitch;

    [SerializeField]
    private Switch noLifesSwitch;

    [SerializeField]
    private Switch newsSwitch;

    [SerializeField]
    private Switch specialOffersSwitch;

    [SerializeField]
    private Switch wallPostsSwitch;
    
	public GameObject CloseButton { get{ return closeButton;} }

    public Switch GameNotificationsSwitch { get { return gameNotificationsSwitch; } }
    
    public Switch NoLifesSwitch { get { return noLifesSwitch; } }

    public Switch NewsSwitch { get { return newsSwitch; } }
    
    public Switch SpecialOffersSwitch { get { return specialOffersSwitch; } }
    
    public Switch WallPostsSwitch { get { return wallPostsSwitch; } }

    private void Awake()
    {
		UIEventListener.Get(closeButton).onPress += windowController.OnClosePress;

        UIEventListener.Get(this.gameNotificationsSwitch.gameObject).onPress += windowController.OnGameNotificationsSwitchClick;
        UIEventListener.Get(this.noLifesSwitch.gameObject).onPress += windowController.OnNoLifesSwitchClick;
        UIEventListener.Get(this.newsSwitch.gameObject).onPress += windowController.OnNewsSwitchClick;
        UIEventListener.Get(this.specialOffersSwitch.gameObject).onPress += windowController.OnSpecialOffersSwitchClick;
        UIEventListener.Get(this.wallPostsSwitch.gameObject).onPress += windowController.OnWallPostsSwitchClick;
    }
}
