/*
 * Shows a banner whose button opens the authorization window, plus a close button; the banner
 * opens as soon as Start runs.
 */
using UnityEngine;
using Assets.Game.Scripts.SocialNetworking.VK;

public class VKBannerWindowController : WindowController
{
    [SerializeField]
    private GameObject VKBtn;
    [SerializeField]
    private GameObject closeBtn;

    public bool dontLoadMapOnSuccess;

    protected override void Start()
    {
        base.Start();

        UIEventListener.Get(VKBtn).onClick += OnVKClick;
        // Close reacts to press-down, the VK button to clicks.
        UIEventListener.Get(closeBtn).onPress += OnCloseClick;

        Open(true);
    }

    private void OnVKClick(GameObject btn)
    {
        WindowsManager.instance.ShowAuthorize();
    }

    private void OnCloseClick(GameObject btn, bool isPressed)
    {
        if (isPressed)
        {
            Close(false, true);
        }
    }
}
