/*
 * Asks whether the player wants to give feedback and reports the answer through the callback set
 * by Load, which must be set before any button is used. Both orientation views are wired: close
 * and cancel report false, OK reports true, and each then closes the window.
 */
using System;
using UnityEngine;

public class WindowFeedbackAskController : OrientableWindowController
{
    [SerializeField]
    private WindowFeedbackView viewLandscape;
    [SerializeField]
    private WindowFeedbackView viewPortrait;

    private Action<bool> callback;

    // Use this for initialization
    void Start ()
    {
        base.Start();
        SetButtons();
        Open(true);
    }

    void SetButtons()
    {
        UIEventListener.Get(viewLandscape.CloseBtn).onPress += OnCloseClick;
        UIEventListener.Get(viewPortrait.CloseBtn).onPress += OnCloseClick;
        UIEventListener.Get(viewLandscape.CancelBtn).onPress += OnCloseClick;
        UIEventListener.Get(viewPortrait.CancelBtn).onPress += OnCloseClick;
        UIEventListener.Get(viewLandscape.OKBtn).onClick += OnNextClick;
        UIEventListener.Get(viewPortrait.OKBtn).onClick += OnNextClick;
    }

    public void Load(Action<bool> callback)
    {
        this.callback = callback;
    }

    protected void OnCloseClick(GameObject btn, bool isPressed)
    {
        // Close and cancel act when the button is pressed down, not when it is released as OK
        // does.
        if (isPressed)
        {   
            callback(false);
            Close(false, true);
        }
    }

    void OnNextClick (GameObject btn)
    {
        callback(true);
        Close(false, true);
    }
}
