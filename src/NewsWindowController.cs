/*
 * Shows a news item with a title, a description, a downloaded picture and an action button, then
 * runs an optional callback when the window closes. Load fills the content, subscribes both
 * buttons and opens the window; either button closes it, and the action button first opens the
 * item's link.
 */
using System;
using UnityEngine;

public class NewsWindowController : WindowController
{
	[SerializeField] UILabel		title;
	[SerializeField] UILabel		description;
	[SerializeField] UILabel		buttonTitle;
	[SerializeField] GameObject		closeBtn;
	[SerializeField] GameObject		doBtn;
	[SerializeField] DownloadTexTop	picture;

	private NewsData data;
	private Action callback;

	//Public API
	public void Load(NewsData data, Action callback = null)
	{

		this.data = data;
		this.callback = callback;

		title.text = data.title;
		description.text = data.description;
		// The picture object is turned off before the new url is set and on afterwards, so any
		// OnEnable it defines runs again with the new url.
		picture.gameObject.SetActive(false);
		picture.url = data.pictureURL;
		picture.gameObject.SetActive(true);

		UIEventListener.Get(closeBtn).onClick += OnCloseClick;
		UIEventListener.Get(doBtn).onClick += OnDoClick;

		Open(true);
	}

	//Events
	void OnCloseClick(GameObject btn)
	{
		Close(false, true);
	}

	void OnDoClick(GameObject btn)
	{
        Application.OpenURL(data.link);
		Close(false, true);
	}

	protected override void OnClosed ()
	{
		base.OnClosed ();

		// The callback runs after base closing and is skipped when Load was given no callback.
		if (callback != null)
			callback();
	}
}
