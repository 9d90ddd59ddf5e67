/*
 * Shows a popup whose title, button text, description and picture URL are all looked up in the
 * locale table by keys built from a dot ID, then reports the player's choice through an optional
 * callback. Load stores the callback, fills the labels and hooks both buttons. It then subscribes
 * to the global orientation event and applies the current orientation before opening the window.
 * OnClosed removes that subscription. Orientation changes choose which of two drop panels is
 * visible and keep it in dropPanel. Either button calls the callback, true for the action button
 * and false for close, before closing.
 */
using TMPro;
using UnityEngine;

public class AdPopupWindowController : WindowController
{
	[SerializeField]
    private UILabel title;
    [SerializeField]
    private UILabel description;
    [SerializeField]
    private UILabel buttonTitle;
    [SerializeField]
    private GameObject closeBtn;
    [SerializeField]
    private GameObject doBtn;
    [SerializeField]
    private DownloadTexTop picture;
    [SerializeField]
    private GameObject dropPanelLandscape;
    [SerializeField]
    private GameObject dropPanelPortrait;
    [SerializeField]
    private GameObject boostItem;
    /// <summary>
    /// Points at whichever of the two orientation panels is currently active; it is reassigned on
    /// every orientation change.
    /// </summary>
    private GameObject dropPanel;

    private System.Action<bool> callback;

    public void Load(int dotID, System.Action<bool> callback = null)
    {
        this.callback = callback;

        // Each key is a fixed prefix plus the dot ID, so a dotID of 7 reads
        // "integration-popup-title-7".
        title.text = LocaleManager.instance.GetItem("integration-popup-title-" + dotID);
        buttonTitle.text = LocaleManager.instance.GetItem("integration-popup-button-" + dotID);
        description.text = LocaleManager.instance.GetItem("integration-popup-description-" + dotID);

        picture.gameObject.SetActive(false);
        picture.url = LocaleManager.instance.GetItem("integration-popup-picture-" + dotID);
        picture.gameObject.SetActive(true);

        UIEventListener.Get(closeBtn).onClick += OnCloseClick;
        UIEventListener.Get(doBtn).onClick += OnDoClick;

		// The subscription made here is removed in OnClosed, and the direct call applies the
		// current orientation without waiting for the first event.
		GlobalSceneManager.instance.onScreenOrientationChange += OnOrientationChange;
		OnOrientationChange(Screen.orientation);

		CreateDrops ();

        Open(true);
	}

	private void CreateDrops ()
	{
	}

	private void AddBoostPreview (BoostLibItem data, UITable table)
	{
	}

	/// <summary>
	/// The panel is chosen from Screen.orientation, not from the newOrientation argument. Both
	/// landscape values select the landscape panel, and any other orientation, including portrait
	/// upside down, selects the portrait panel.
	/// </summary>
	void OnOrientationChange(ScreenOrientation newOrientation)
    {
		bool isLandscape = false;
        
		if (Screen.orientation == ScreenOrientation.LandscapeLeft || 
		    Screen.orientation == ScreenOrientation.LandscapeRight ||
		    isLandscape)
        {
			dropPanelLandscape.SetActive(true);
			dropPanelPortrait.SetActive(false);
            dropPanel = dropPanelLandscape;
        }
        else
        {
            dropPanelLandscape.SetActive(false);
			dropPanelPortrait.SetActive(true);
            dropPanel = dropPanelPortrait;
        }
		CreateDrops();
	}

    void OnCloseClick(GameObject btn)
    {
        // The callback is optional, and the window closes either way.
        if (this.callback != null)
        {
            this.callback(false);
        }
        Close(false, true);
    }

    void OnDoClick(GameObject btn)
    {
        if (this.callback != null)
        {
            this.callback(true);
        }
        Close(false, true);
    }

    /// <summary>
    /// Unsubscribing here pairs with the subscription in Load, so the global manager stops calling
    /// into this window once it has closed.
    /// </summary>
    protected override void OnClosed()
    {
        base.OnClosed();

		GlobalSceneManager.instance.onScreenOrientationChange -= OnOrientationChange;
    }
}
