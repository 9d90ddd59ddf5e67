/*
 * A yes/no confirmation window. Load may first swap the two buttons' positions, then sets the
 * title (falling back to a localized default when it is null or empty), the description and an
 * optional callback. Start wires both buttons and the global escape event to the handlers and
 * opens the window. Each button unsubscribes from escape, closes, and then reports true for OK or
 * false for cancel. Cancel also reapplies input restrictions when a tutorial scenario is set.
 */
using UnityEngine;

public class AlertWindowController : WindowController
{
    [SerializeField]
    private GameObject okBtn;
    [SerializeField]
    private GameObject cancelBtn;
	[SerializeField]
	private UILabel titleLabel;
	[SerializeField]
	private UILabel descriptionLabel;

    /// <summary>
    /// When set, Load swaps the OK and Cancel button positions before filling the labels.
    /// </summary>
    public bool swapButtonsOnLoad;

    protected override void Start()
    {
        base.Start();

        UIEventListener.Get(okBtn).onClick += OnOKClick;
        UIEventListener.Get(cancelBtn).onClick += OnCancelClick;

        // Escape is treated as cancel. The subscription is removed on either click and again in
        // OnDestroy.
        Main.instance.onEscapeClick += Cancel;

        Open(true);

        LevelScene.shownQuitConfirm = false;
    }

    private void Cancel()
    {
        this.OnCancelClick(null);
    }

    protected override void OnDestroy()
    {
        // Main.instance may already be gone during teardown, so it is checked before
        // unsubscribing.
        if (Main.instance != null)
        {
            Main.instance.onEscapeClick -= Cancel;
        }
        base.OnDestroy();
    }

    private System.Action<bool> callback;
    public void Load(string title, string description, System.Action<bool> callback = null)
    {
        TrySwapButtonsOnLoad();

        if (string.IsNullOrEmpty(title)) title = LocaleManager.instance.GetItem("confirm-window-title");

        this.titleLabel.text = title;

        this.descriptionLabel.text = description;
		this.callback = callback;
	}

    void OnOKClick(GameObject btn)
    {
        Main.instance.onEscapeClick -= Cancel;
        
        // The window starts closing before the callback runs, so the callback sees a window that
        // is already closing.
        Close(true, true);
        if (this.callback != null)
        {
            this.callback(true);
        }
    }

    void OnCancelClick(GameObject btn)
    {
        Main.instance.onEscapeClick -= Cancel;

        Close(true, true);
        if (this.callback != null)
        {
            this.callback(false);
        }

        // Only when GetCurrentScenario returns something other than -1 are the highlight manager's
        // input restrictions set again after the alert.
        if (TutorialController.GetCurrentScenario() != -1)
        {
            HiderWithHighlightedAreaManager.Instance.SetInputRestrictions();   
        }
    }

    private void TrySwapButtonsOnLoad()
    {
        if (this.swapButtonsOnLoad)
        {
            this.SwapButtons();
        }
    }

    /// <summary>
    /// Exchanges world positions, so a second call restores the original layout.
    /// </summary>
    public void SwapButtons()
    {
        var t = okBtn.transform.position;
        okBtn.transform.position = cancelBtn.transform.position;
        cancelBtn.transform.position = t;
    }
}
