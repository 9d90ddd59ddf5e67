/*
 * Handles the start-level window's close and play buttons by setting ToMap or ToPlay and closing
 * the window, whose OnClosed reads these flags.
 */
using UnityEngine;

public class StartLevelButtonsController : SocialFriendsButtonsBaseController
{
    [SerializeField]
    private StartLevelWindowController windowController;

    [SerializeField]
    private GameObject closeBtn;

    [SerializeField]
    private GameObject playBtn;

    public bool ToPlay { get; private set; }

    public bool ToMap { get; private set; }

    private void Start()
    {
        UIEventListener.Get(closeBtn).onPress += OnCloseClick;
        UIEventListener.Get(playBtn).onClick += OnPlayClick;

        // Inside a level scene ToMap starts true, so any close there leads back to the map unless
        // play was chosen.
        if(GlobalSceneManager.instance.IsLevelScene())
        {
            ToMap = true;
        }
    }

    public override void SetButtonsCollidersEnabled(bool value)
    {
        closeBtn.GetComponent<Collider>().enabled = value;
        playBtn.GetComponent<Collider>().enabled = value;
    }

    private void OnCloseClick(GameObject btn, bool isPressed)
    {
        // Close reacts to press-down, not release.
        if(isPressed)
        {
            ToMap = true;
            windowController.Close(false, true);
        }
    }

    private void OnPlayClick(GameObject btn)
    {
        ToPlay = true;
        windowController.Close(false, true);
    }
}
