/*
 * Shows a grid of reward drops and runs a callback supplied by the caller when the player
 * dismisses it. Load wires the close and continue buttons and the escape key. A button closes the
 * window and then runs the callback, while escape only runs the callback and leaves closing to the
 * caller.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class RewardInformerController : WindowController
{
    [SerializeField]
    private GameObject _closeButton;
    [SerializeField]
    private GameObject _continueBtn;
    [SerializeField]
    private BoostGridController _gridController;

    private Action _closeCallback;

    public void Load(List<BaseDropItem> dropsItems, Action closeCallback, int moneyCount = 0)
    {
        _closeCallback = closeCallback;
        _gridController.Initialize(dropsItems, moneyCount);

        if(_closeButton != null)
        {
            UIEventListener.Get(_closeButton).onClick += OnCloseButtonClick;
        }

        if(_continueBtn !=  null)
        {
            UIEventListener.Get(_continueBtn).onClick += OnCloseButtonClick;
        }

        Open(true);

        // Removing the handler before adding it keeps a single escape subscription if Load is
        // called again.
        Main.instance.onEscapeClick -= OnEscClose;
        Main.instance.onEscapeClick += OnEscClose;
    }

    private void OnCloseButtonClick(GameObject btn)
    {
        Main.instance.onEscapeClick -= OnEscClose;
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

    protected override void OnDestroy()
    {
        Main.instance.onEscapeClick -= OnEscClose;
        base.OnDestroy();
    }

}
