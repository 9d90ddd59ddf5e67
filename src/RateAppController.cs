/*
 * Rate-app window where the player taps a star to choose a rating. The stars then light one by
 * one, and the rate button either opens the store for a rating of exactly 5 or shows the submit
 * window otherwise. Load is called by the opener to record the show time, clear the map's pending
 * flag and store a callback, which OnClosed runs after the window closes.
 */
using Garmerel.Native.Android;
using System;
using System.Collections.Generic;
using Debug = UnityEngine.Debug;
using UnityEngine;

public class RateAppController : WindowController
{
    #region Serialize fields
    [SerializeField]
    private GameObject closeBtn;
    [SerializeField]
    private GameObject laterBtn;
    [SerializeField]
    private GameObject rateAppBtn;
    [SerializeField]
    private List<GameObject> stars;
    [SerializeField]
    private rateSettings rateSetting;

    [Serializable]
    private struct rateSettings
    {
        public string iOSAppLink;
        public string AndroidAppLink;
    }

    #endregion

    private Action callback;
    /// <summary>
    /// The chosen star count, parsed from the tapped star's name; it stays 0 until a star is
    /// tapped.
    /// </summary>
    int rateApp;

    protected override void Start() {
        base.Start();
        showHider = true;
        UIEventListener.Get(closeBtn).onPress += OnCloseClick;
        UIEventListener.Get(laterBtn).onPress += OnCloseClick;
        UIEventListener.Get(rateAppBtn).onPress += OnRateAppClick;
        for(int num =0; num < stars.Count; num++) {
            UIEventListener.Get(stars[num]).onPress += OnStarClick;
        }
        Open();
    }

    #region Public functions

    /// <summary>
    /// The timestamp and cleared map flag are written on Load, so the window counts as shown even
    /// if the player never answers.
    /// </summary>
    public void Load(Action callback = null) {
        MapUI.NeedShowRateApp = false;
        UserData.instance.lastShowRateApp = PFExtensions.PFExtension.GetTimestamp();
        this.callback = callback;
    }

    #endregion


    #region Private functions

    void OnCloseClick(GameObject btn, bool isPressed) {
        if (isPressed) {
            UserData.instance.lastShowRateApp = PFExtensions.PFExtension.GetTimestamp();
            Close();
        }
    }

    void OnRateAppClick(GameObject btn, bool isPressed) {
        if (isPressed) {
            // Only exactly 5 stars goes to the market. The window closes and the done flags are
            // saved before the market opens.
            if (rateApp == 5) {
                Close();
                UserData.instance.showRateApp = false;
                UserData.instance.appRateDone = true;
                LogTable.AddTransactionBulbulatorStepClick((int)LogTable.BulbulatorStepType.RATE_APP_LOW);
                Main.instance.pfevents.LogSend();
                UserData.instance.Save();
                Garmerel.Native.Android.RateApp.Instance.OpenMarket(LocaleManager.instance.GetItem("rate-market-hint"));
            } else {
                // This also covers 0, when the rate button is pressed without picking a star.
                WindowsManager.instance.ShowSubmit();
            }
        }
    }

    void OnStarClick(GameObject btn, bool isPressed) {
        if (isPressed) {
            // All gold stars and their scale tweens are switched off first, so a lower new rating
            // leaves no stale lit stars.
            for (int num = 0; num < stars.Count; num++) {
                stars[num].transform.Find("empty_star").Find("gold_star").gameObject.SetActive(false);
                stars[num].transform.Find("empty_star").Find("gold_star").GetComponent<TweenScale>().enabled = false;
            }
            // The star's GameObject name must be an integer string, otherwise Convert.ToInt32
            // throws. For example, a star named "3" sets rateApp to 3 and lights stars 0, 1 and 2.
            rateApp = Convert.ToInt32(btn.name);
            AnimStar();
        }
    }

    /// <summary>
    /// Lights one star and schedules the next 0.2 s later until rateApp stars are lit. With rateApp
    /// 3, stars light at about 0, 0.2 and 0.4 s.
    /// </summary>
    void AnimStar(int star = 0) {
        if(star < rateApp) {
            stars[star].transform.Find("empty_star").Find("gold_star").gameObject.SetActive(true);
            stars[star].transform.Find("empty_star").Find("gold_star").GetComponent<TweenScale>().enabled = true;
            star++;
            // star has already been incremented, so the lambda carries the next index.
            Action anim = () => { AnimStar(star); };
            this.Invoke(0.2f, anim);            
        }
    }
    protected override void OnClosed() {
        base.OnClosed();
        // The callback passed to Load runs only after the base close work, and is skipped when
        // none was given.
        if (callback != null) {
            callback();
        }
    }
    #endregion
}
