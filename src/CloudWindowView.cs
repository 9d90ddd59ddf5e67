/*
 * Provides one orientation of the cloud-save choice window: static localized captions, four value
 * labels for level and money on each side, and two buttons. Button clicks are forwarded to the
 * Action fields that the controller assigns; OnDestroy clears those listeners.
 */
using System;
using UnityEngine;

public class CloudWindowView : MonoBehaviour
{
    // constant text labels
    [SerializeField] UILabel _localLevelHeader;
    /// <summary>
    /// The four labels above the values, filled from locale keys by InitConstText.
    /// </summary>
    [SerializeField] UILabel _localMoneyHeader;
    [SerializeField] UILabel _cloudLevelHeader;
    [SerializeField] UILabel _cloudMoneyHeader;

    // text labels
	[SerializeField] UILabel _localCurrentLevelText;
	/// <summary>
	/// Values supplied by the controller through SetText, shown as given without formatting.
	/// </summary>
	[SerializeField] UILabel _localMoneyCountText;
	[SerializeField] UILabel _cloudCurrenLevelText;
	[SerializeField] UILabel _cloudMoneyCountText;

    // buttons
	[SerializeField] GameObject _localSaveButton;
	[SerializeField] GameObject _cloudSaveButton;

    // constant text labels
    [SerializeField] UILabel _headerTitle;
    [SerializeField] UILabel _localTitle;
    [SerializeField] UILabel _cloudTitle;
    [SerializeField] UILabel _localBtnTitle;
    [SerializeField] UILabel _cloudBtnTitle;


	/// <summary>
	/// These must be assigned before either button is clicked; invoking a null Action throws
	/// NullReferenceException.
	/// </summary>
	public Action OnLocalSaveClick;
	public Action OnCloudSaveClick;

    /// <summary>
    /// initializing text labels text.
    /// </summary>
    public void InitConstText()
    {
        _headerTitle.text = LocaleManager.instance.GetItem("cloud-header-title");
        _localTitle.text = LocaleManager.instance.GetItem("cloud-localBtn-desc");
        _cloudTitle.text = LocaleManager.instance.GetItem("cloud-cloudBtn-desc");
        _localBtnTitle.text = LocaleManager.instance.GetItem("cloud-localBtn-title");
        _cloudBtnTitle.text = LocaleManager.instance.GetItem("cloud-cloutBtn-title");
        _localLevelHeader.text = LocaleManager.instance.GetItem("cloud-locallevel-header");
        _localMoneyHeader.text = LocaleManager.instance.GetItem("cloud-localmoney-header");
        _cloudLevelHeader.text = LocaleManager.instance.GetItem("cloud-cloudlevel-header");
        _cloudMoneyHeader.text = LocaleManager.instance.GetItem("cloud-cloudmoney-header");
    }

    /// <summary>
    /// Sets players current value
    /// </summary>
    public void SetText(string localLevelLabel, string localMoneyLabel, string cloudLevelLabel, string cloudMoneyLabel)
    {
        _localCurrentLevelText.text = localLevelLabel;
        _localMoneyCountText.text = localMoneyLabel;
		_cloudCurrenLevelText.text = cloudLevelLabel;
		_cloudMoneyCountText.text = cloudMoneyLabel;
    }

    /// <summary>
    /// Sets buttons to localsave and cloudsave
    /// </summary>
    public void SetButtons()
    {
        // The handlers are added with +=, so calling SetButtons more than once makes each click
        // fire more than once.
        UIEventListener.Get(_localSaveButton).onClick += LocalSaveClick;
        UIEventListener.Get(_cloudSaveButton).onClick += CloudSaveClick;
    }

    void LocalSaveClick(GameObject btn)
    {
		OnLocalSaveClick();
    }

    void CloudSaveClick(GameObject btn)
    {
		OnCloudSaveClick();
    }

	void OnDestroy()
	{
		// Assigning null removes every handler on these listeners, not just the two added by
		// SetButtons.
		UIEventListener.Get(_localSaveButton).onClick = null;
		UIEventListener.Get(_cloudSaveButton).onClick = null;
	}
}
