/*
 * Blocks a virality action for 86400 seconds, which is 24 hours, after UserData.ViralityLastSend,
 * and shows the remaining time. Load sets the texts and starts a coroutine that refreshes the
 * timer each second and closes the window once the period has passed. Start opens the window and
 * routes escape to the same forced close as the OK button.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ViralityBlockWindowController : WindowController
{
    private const int BLOCK_PERIOD_S = 86400;

    [SerializeField]
	private GameObject okBtn;
	[SerializeField]
	private UILabel titleLabel;
    [SerializeField]
    private UILabel timer;
	[SerializeField]
	private UILabel descriptionLabel;

	// Use this for initialization
	protected override void Start ()
    {
        base.Start ();
		UIEventListener.Get (okBtn).onClick += OnOKClick;
        Main.instance.onEscapeClick += Cancel;
		Open (true);
        LevelScene.shownQuitConfirm = false;
	}

    void Cancel()
    {
        OnOKClick(null);
    }

    protected override void OnDestroy()
	{
		if (Main.instance != null)
		{
			Main.instance.onEscapeClick -= Cancel;
		}
		base.OnDestroy ();
	}

	public void Load(string title, string description)
	{
		if(string.IsNullOrEmpty(title)) {
			title = LocaleManager.instance.GetItem("confirm-window-title");
		}

		titleLabel.text = title;
		descriptionLabel.text = description;

        ShowTimer();

        StartCoroutine(UpdateTimerProgress());
    }

    IEnumerator UpdateTimerProgress()
    {
        // Elapsed time is the current time minus the last send, and the loop continues up to and
        // including 86400 seconds elapsed; with 86000 elapsed, the timer shows 400 seconds left.
        while (PFExtensions.PFExtension.GetTimestamp() - UserData.instance.ViralityLastSend <= BLOCK_PERIOD_S)
        {
            yield return new WaitForSeconds(1);
            ShowTimer();
        }

        OnOKClick(null);
    }

    void ShowTimer()
    {
        timer.text = PFExtensions.PFExtension.SecondsToTimeWithChars(BLOCK_PERIOD_S - (PFExtensions.PFExtension.GetTimestamp() - UserData.instance.ViralityLastSend), false, true, true, false);
    }

    private void OnOKClick(GameObject btn)
	{
        Main.instance.onEscapeClick -= Cancel;
        Close (true, true);
	}
}
