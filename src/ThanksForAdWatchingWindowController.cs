/*
 * A thank-you popup shown after an ad is watched. Load shows the bow count row only when the count
 * is positive, opens the window with a sound, and schedules an automatic Close through the Invoke
 * extension with 3; the button also closes the window. Closing plays the close animation, whose
 * one-shot delegate calls OnFadeOutComplete to destroy the object.
 */
using UnityEngine;
using System;

public class ThanksForAdWatchingWindowController : MonoBehaviour
{
    [SerializeField]
    private GameObject btnWindow;
    [SerializeField]
    private UILabel _bowLable;
    [SerializeField]
    private UIGrid _grid;
    [SerializeField]
    private GameObject _bowsRoot;

    private EventDelegate openDelegate;
    private EventDelegate closeDelegate;

    public void Awake()
    {
        InstantiateCloseDelegate();

        UIEventListener.Get(btnWindow).onClick += (GameObject btn) =>
        {
            Close();
        };
    }

    public void Load(int bowCount)
    {
        bool hasBows = bowCount > 0;
        _bowsRoot.SetActive(hasBows);
        if(hasBows)
            _bowLable.text = LocaleManager.instance.GetItem("ads-watching-thanks-desc").Replace("{count}", bowCount.ToString());

        Open();
        this.Invoke(3, Close);
    }

    void Open()
    {
        if (GetComponent<WindowAnimation>())
            GetComponent<WindowAnimation>().Open(openDelegate);
        AudioManager.instance.Play("window_open");
        // Disabling and then re-enabling the grid re-runs its enable handling, so it lays out its
        // children again after _bowsRoot was shown or hidden.
        _grid.enabled = false;
        _grid.enabled = true;
    }

    void Close()
    {
        // Without a close delegate there is no animation callback, so the object is destroyed at
        // once.
        if (closeDelegate == null)
            OnFadeOutComplete();
        if (GetComponent<WindowAnimation>())
            GetComponent<WindowAnimation>().Close(closeDelegate);
        AudioManager.instance.Play("window_close");
    }

    protected void OnFadeOutComplete()
    {
        if (gameObject != null)
            Destroy(gameObject);
    }

    protected void InstantiateOpenDelegate()
    {
        openDelegate = new EventDelegate(this, "OnOpened") { oneShot = true };
    }

    protected void InstantiateCloseDelegate()
    {
        closeDelegate = new EventDelegate(this, "OnFadeOutComplete") { oneShot = true };
    }
}
