/*
 * Shows the prize of one video ad reward, as an icon and a "+N" count, and reports dismissal
 * through an optional callback. Load subscribes the close, continue and escape handlers, and
 * OnDestroy removes them. A button closes the window and then runs the callback, while escape only
 * runs the callback.
 */
using System;
using UnityEngine;

public class VideoAdsRewardWindowController : WindowController
{
    [SerializeField]
    private GameObject _closeButton;
    [SerializeField]
    private GameObject _continueBtn;
    [SerializeField]
    private UISprite prizeImg;
    [SerializeField]
    private UILabel countLabel;

    private Action _closeCallback;

    private VideoAdsLibItem videoItem;


    public void Load(VideoAdsLibItem videoItem, Action closeCallback = null)
    {
        this.videoItem = videoItem;
        _closeCallback = closeCallback;

        UIEventListener.Get(_closeButton).onClick += OnCloseButtonClick;
        UIEventListener.Get(_continueBtn).onClick += OnCloseButtonClick;

        LoadDrop();

        Open(true);

        Main.instance.onEscapeClick += OnEscClose;
    }

    private void OnCloseButtonClick(GameObject btn)
    {
        Close(false, true);
        OnEscClose();
    }

    void OnEscClose()
    {
        if (_closeCallback != null)
        {
            _closeCallback();
        }
    }

    void LoadDrop()
    {
        countLabel.text = "+";
        string spriteName = string.Empty;

        // Only the first drop is shown, so the items list must not be empty.
        var dropItem = videoItem.drops.items[0];

        // Boost drops take their icon from BoostLibrary, and money drops use a fixed icon; a money
        // drop of 50 makes the label "+50". Any other drop type leaves the icon name empty and the
        // label as "+".
        if(dropItem is BoostDropItem)
        {
            var boostDrop = dropItem as BoostDropItem;
            var boost = BoostLibrary.instance.GetItem(boostDrop.libItem);

            spriteName = boost.GetSpriteName();
            countLabel.text += boostDrop.count.ToString();
        }

        if(dropItem is MoneyDropItem)
        {
            var moneyDrop = dropItem as MoneyDropItem;
            spriteName = "bank_ico_03_03";
            countLabel.text += moneyDrop.count.ToString();
        }

        prizeImg.spriteName = spriteName;

    }

    protected override void OnDestroy()
    {
        UIEventListener.Get(_closeButton).onClick -= OnCloseButtonClick;
        UIEventListener.Get(_continueBtn).onClick -= OnCloseButtonClick;

        Main.instance.onEscapeClick -= OnEscClose;

        base.OnDestroy();
    }

}
