using System;
using UnityEngine;

/// <summary>
/// Message box with a single OK button and an optional callback.
/// </summary>
public class InfoWindowController : WindowController
{
    [SerializeField]
    private UILabel titleLabel;
    [SerializeField]
    private UILabel descriptionLabel;
    [SerializeField]
    private UILabel okButtonLabel;
    [SerializeField]
    private GameObject okBtn;

	protected override void Start()
	{
        base.Start();
		UIEventListener.Get(okBtn).onClick += OnOkClick;
        Open(true);
	}

    public void Load(string title, string description, Action callback)
    {
        // An empty title keeps whatever title the prefab already has.
        if (!string.IsNullOrEmpty(title)) titleLabel.text = title;

        descriptionLabel.text = description;
        this.callback = callback;
    }

    public void Load(string title, string description, string buttonTitle, Action callback)
    {
        // The translator is turned off first, otherwise it would replace the custom button text
        // with its own key.
        okButtonLabel.GetComponent<LabelTranslator>().enabled = false;
        okButtonLabel.text = buttonTitle;
        this.Load(title, description, callback);
    }

    private Action callback;

    private void OnOkClick(GameObject btn)
    {
        this.Close(true, true);
    }

    /// <summary>
    /// The callback runs once the window closes, by OK or by the back key, after Close has started
    /// (the same order the alert window uses).
    /// </summary>
    protected override void OnClosed()
    {
        Action done = this.callback;
        this.callback = null;
        if (done != null)
        {
            done();
        }
    }
}
