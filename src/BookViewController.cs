/*
 * Load hooks one close handler to the close button of both orientation views, then opens the
 * window; OnDestroy unhooks it, and its null checks cover a window destroyed before Load ran.
 */
using UnityEngine;

/// <summary>
/// The event book window: one CurrentBookController page set per orientation, both filled on Load.
/// </summary>
public class BookViewController : OrientableWindowController
{
    private CurrentBookController viewLandscape;
    private CurrentBookController viewPortrait;

    public void Load(string integrationTextId)
    {
        viewLandscape = uiLandscape.GetComponent<CurrentBookController>();
        viewPortrait = uiPortrait.GetComponent<CurrentBookController>();

        // Both orientations share one handler, so closing from either view closes the whole
        // window.
        UIEventListener.Get(viewLandscape._closeBtn.gameObject).onClick += OnCloseBtnClick;
        UIEventListener.Get(viewPortrait._closeBtn.gameObject).onClick += OnCloseBtnClick;

        viewLandscape.Init(integrationTextId, "landscape");
        viewPortrait.Init(integrationTextId, "portrait");

        Open(true);
    }

    protected override void OnDestroy()
    {
        if (viewLandscape != null)
            UIEventListener.Get(viewLandscape._closeBtn.gameObject).onClick -= OnCloseBtnClick;
        if (viewPortrait != null)
            UIEventListener.Get(viewPortrait._closeBtn.gameObject).onClick -= OnCloseBtnClick;
        base.OnDestroy();
    }

    private void OnCloseBtnClick(GameObject btn)
    {
        // As in CatchMeRewardController, Close is followed by OnClosed.
        Close(false, true);
        OnClosed();
    }
}
