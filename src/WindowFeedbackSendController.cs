/*
 * Collects feedback text, sends it with RequestFeedback and rewards the player on success. Start
 * locks the screen to its current orientation, hooks escape and both views' buttons, and opens the
 * window. Close restores auto-rotation unless the settings lock orientation, and it removes the
 * escape hook. The text arrives through OnSubmit and OnChange. The callback given to Load receives
 * true after a rewarded send, and false on close or back.
 */
using System;
using UnityEngine;

public class WindowFeedbackSendController : OrientableWindowController
{
    [SerializeField]
    private WindowFeedbackSendView viewLandscape;
    [SerializeField]
    private WindowFeedbackSendView viewPortrait;

    private Action<bool> callback;

    private string sendingText = string.Empty;

    // Use this for initialization
    void Start ()
    {
        base.Start();
        // Assigning the current value fixes the screen to that orientation instead of letting it
        // auto-rotate.
        Screen.orientation = Screen.orientation;
        Main.instance.onEscapeClick += OnBackBtnClick;
        SetButtons();
        Open(true);
    }

    public void Load(Action<bool> callback)
    {
        this.callback = callback;
    }

    public void OnSubmit()
    {
        // UIInput.current is set only while an input is raising its event, so these two methods
        // must be called from the input's submit and change callbacks.
        sendingText = UIInput.current.value;
    }

    public void OnChange()
    {
        sendingText = UIInput.current.value;
    }

    void SetButtons()
    {
        UIEventListener.Get(viewLandscape.CloseBtn).onPress += OnCloseClick;
        UIEventListener.Get(viewPortrait.CloseBtn).onPress += OnCloseClick;
        UIEventListener.Get(viewLandscape.OKBtn).onClick += OnSendClick;
        UIEventListener.Get(viewPortrait.OKBtn).onClick += OnSendClick;
    }

    protected void OnCloseClick(GameObject btn, bool isPressed)
    {
        if (isPressed)
        {   
            callback(false);
            Close(false, true);
        }
    }

    void OnSendClick (GameObject btn)
    {
        // Empty text, or text equal to the localized placeholder that WindowFeedbackSendView
        // shows, is refused with an alert.
        if(!string.IsNullOrEmpty(sendingText) && sendingText != LocaleManager.instance.GetItem("window-feedback-send-sendText"))
        {
            RequestFeedback.Set(sendingText, OnCheckDone);

            WindowsManager.instance.ShowLoading();
        }
        else
        {
            WindowsManager.instance.ShowInfo(LocaleManager.instance.GetItem("window-feedback-alertTitle"),
                                             LocaleManager.instance.GetItem("window-feedback-send-textAlert"));
        }
    }

    private void OnCheckDone(TALTETRA.Request.ResponseStatus status, string result)
    {
        WindowsManager.instance.HideLoading();

        // Any status other than ERROR counts as success: it grants feedbackPrizeCount of currency
        // item 2 and marks feedback as sent before saving.
        if(status != TALTETRA.Request.ResponseStatus.ERROR)
        {
            UserData.instance.money.AddCount(CurrencyLibrary.instance.GetItem(2).name, Controls.instance.feedbackPrizeCount);
            UserData.instance.feedbackSended = true;

            UserData.instance.Save(true);
            callback(true);
            Close(false, true);
        }
        else
        {
            WindowsManager.instance.ShowInfo(LocaleManager.instance.GetItem("window-feedback-alertTitle"),
                                             LocaleManager.instance.GetItem("window-feedback-send-requestAlert"));
        }
    }

    private void OnBackBtnClick()
    {
        callback(false);
        Close (false, true);
    }

    public override void Close(bool forced = false, bool needHide = true)
    {
        if(!SettingsManager.IsOrientationLocked())
        {
            Screen.orientation = ScreenOrientation.AutoRotation;
        }

        Main.instance.onEscapeClick -= OnBackBtnClick;
        
        // The arguments passed in are not forwarded, and the base always receives (false, true).
        base.Close(false, true);
    }
}
