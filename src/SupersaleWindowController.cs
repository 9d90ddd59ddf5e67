/*
 * Offers a reward tied to another app. If SupersaleManager reports the app as installed, the
 * window shows a reward button; otherwise it shows a store button that opens
 * SupersaleManager.AppUrl. Show stores the close callback, fills the labels, adds the button
 * handlers and then opens the window. Every button path goes through CloseWindow, which runs the
 * callback before Close.
 */
using UnityEngine;

public class SupersaleWindowController : WindowController
{
    /// <summary>
    /// This placeholder in the localized texts is replaced with RewardValue; with a RewardValue of
    /// 500, "Win {count}" becomes "Win 500".
    /// </summary>
    const string MONEY_TEMPLATE = "{count}";

    [SerializeField]
    private UILabel _titleLabel;
    [SerializeField]
    private UILabel _descriptionLabel;
    [SerializeField]
    private UILabel _moneyCountOnButtonLabel;

    [SerializeField]
    private GameObject _closeButton;
    [SerializeField]
    private GameObject _rewardButton;
    [SerializeField]
    private GameObject _playStoreButton;
    [SerializeField]
    private GameObject _appStoreButton;

    private System.Action _onClose;

    public void Show(System.Action onClose)
    {
        _onClose = onClose;

        ShowView();
        Open(true);
    }

    private void ShowView()
    {
        string descriptionString = LocaleManager.instance.GetItem("supersale_conditions_text");
        // The description and the default title use the same template, while the button label
        // shows the bare number.
        descriptionString = descriptionString.Replace(MONEY_TEMPLATE, SupersaleManager.Instance.RewardValue.ToString());
        _descriptionLabel.text = descriptionString;

        _moneyCountOnButtonLabel.text = SupersaleManager.Instance.RewardValue.ToString();

        SetView();

        InitializeButtonsEvents();
    }

    private void SetView()
    {
        // The installed check is read once, when the window is shown, so the view does not change
        // while the window stays open.
        if (SupersaleManager.Instance.IsAppInstalled)
        {
            ShowAppInstalledView();
        }
        else
        {
            ShowDefaultView();
        }
    }

    private void ShowDefaultView()
    {
        string titleString = LocaleManager.instance.GetItem("supersale_offer_text");
        titleString = titleString.Replace(MONEY_TEMPLATE, SupersaleManager.Instance.RewardValue.ToString());
        _titleLabel.text = titleString;

        ShowStoreButton(true);
        // The reward button appears only in the installed view.
        _rewardButton.SetActive(false);
    }

    /// <summary>
    /// Only the Play Store button is toggled here. _appStoreButton keeps the active state set in
    /// the scene but still receives a click handler.
    /// </summary>
    private void ShowStoreButton(bool isActive)
    {
        _playStoreButton.SetActive(isActive);
    }

    private void ShowAppInstalledView()
    {
        _titleLabel.text = LocaleManager.instance.GetItem("supersale_window_title");

        ShowStoreButton(false);
        _rewardButton.SetActive(true);
    }

    private void InitializeButtonsEvents()
    {
        if (_closeButton != null)
        {
            UIEventListener.Get(_closeButton).onClick += OnCloseButtonClick;
        }

        if (_rewardButton != null)
        {
            UIEventListener.Get(_rewardButton).onClick += OnRewardButtonClick;
        }

        if (_playStoreButton != null)
        {
            UIEventListener.Get(_playStoreButton).onClick += OnStoreButtonClick;
        }

        if (_appStoreButton != null)
        {
            UIEventListener.Get(_appStoreButton).onClick += OnStoreButtonClick;
        }
    }

    private void OnCloseButtonClick(GameObject btn)
    {
        CloseWindow();
    }

    private void OnRewardButtonClick(GameObject btn)
    {
        SupersaleManager.Instance.GiveReward();
        CloseWindow();
    }

    private void OnStoreButtonClick(GameObject btn)
    {
        Application.OpenURL(SupersaleManager.Instance.AppUrl);
        CloseWindow();
    }

    private void CloseWindow()
    {
        if (_onClose != null)
        {
            _onClose();
        }

        Close(false, true);
    }

}
