/*
 * Wraps a window that has landscape and portrait versions of the integration news panel. Load
 * finds both views, hooks both close buttons, initializes each view for the same integration,
 * stores the close callback and opens the window. Clicking close runs Close, then OnClosed, then
 * the optional callback.
 */
using System;
using UnityEngine;

public class IntegrationNewsViewController : OrientableWindowController
{

    private IntegrationNewsController viewLandscape;
    private IntegrationNewsController viewPortrait;
    private Action _onCloseDelegate;

    protected override void Start()
    {
        base.Start();
    }
    
    public void Load(string integrationTextId, Action onCloseDelegate = null)
    {
        SetView();
        SetButtons();

        // Each view's Init sets the manager's current integration again to the same id.
        viewLandscape.Init(integrationTextId, "landscape");
        viewPortrait.Init(integrationTextId, "portrait");

        _onCloseDelegate = onCloseDelegate;
        
        Open(true);
    }

    private void SetView()
    {
        viewLandscape = uiLandscape.GetComponent<IntegrationNewsController>();
        viewPortrait = uiPortrait.GetComponent<IntegrationNewsController>();
    }
    
    private void SetButtons()
    {
        UIEventListener.Get(viewLandscape._closeBtn.gameObject).onClick += OnCloseBtnClick;
        UIEventListener.Get(viewPortrait._closeBtn.gameObject).onClick += OnCloseBtnClick;
    }

    protected override void OnDestroy()
    {
        // Relies on Load having run, because the view references are only set there.
        UIEventListener.Get(viewLandscape._closeBtn.gameObject).onClick -= OnCloseBtnClick;
        UIEventListener.Get(viewPortrait._closeBtn.gameObject).onClick -= OnCloseBtnClick;
    }

    private void OnCloseBtnClick(GameObject btn)
    {
        Close(false, true);
        OnClosed();
        
        if (_onCloseDelegate != null)
        {
            _onCloseDelegate();
        }
    }
}
