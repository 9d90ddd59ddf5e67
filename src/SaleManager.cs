using System.Collections;
using PFExtensions;
using UnityEngine;

/// <summary>
/// Drives the timed special offer: it shows for Controls.deltaShowSpecialOffer seconds, then hides
/// for deltaHideSpecialOffer (deltaHideAfterCancelSpecialOffer after a purchase) and comes back.
/// The state and its start time live in UserData.
/// </summary>
public class SaleManager
{
    public const int UPDATE_INTERVAL = 1;

    public event EventTemplates.VoidDelegate onOfferTimeUpdate;
    public event EventTemplates.VoidDelegate onOfferStateChange;

    public SaleManager OfferController { get { return this; } }

    private static SaleManager _instance;

    private SaleManager()
    {
        _instance = this;
        Main.instance.StartCoroutine(UpdateOfferProgress());
    }

    public static SaleManager Instance
    {
        get
        {
            if (_instance == null)
            {
                new SaleManager();
            }
            return _instance;
        }
    }

    private IEnumerator UpdateOfferProgress()
    {
        while (true)
        {
            yield return new WaitForSeconds(UPDATE_INTERVAL);

            if (CalculateTimeLeft() <= 0)
            {
                ChangeOfferState(UserData.instance.lastSpecialOfferState == SpecialOfferState.show ? SpecialOfferState.hide : SpecialOfferState.show, true);
            }
            else if (onOfferTimeUpdate != null)
            {
                onOfferTimeUpdate();
            }
        }
    }

    private int StateDuration(SpecialOfferState state)
    {
        switch (state)
        {
            case SpecialOfferState.show:
                return Controls.instance.deltaShowSpecialOffer;
            case SpecialOfferState.hideAfterAccept:
                return Controls.instance.deltaHideAfterCancelSpecialOffer;
            default:
                return Controls.instance.deltaHideSpecialOffer;
        }
    }

    /// <summary>
    /// Seconds left in the current state, never below zero.
    /// </summary>
    public int CalculateTimeLeft()
    {
        int end = UserData.instance.lastSpecialOfferTimestamp + StateDuration(UserData.instance.lastSpecialOfferState);
        return Mathf.Max(0, end - PFExtension.GetTimestamp());
    }

    public bool NeedShow()
    {
        return UserData.instance.lastSpecialOfferState == SpecialOfferState.show
            && CalculateTimeLeft() > 0
            && TargetLibrary.instance.IsAnySaleAvailable();
    }

    /// <summary>
    /// Starts the new state now and saves it; notify raises onOfferStateChange.
    /// </summary>
    public void ChangeOfferState(SpecialOfferState state, bool notify)
    {
        UserData.instance.lastSpecialOfferState = state;
        UserData.instance.lastSpecialOfferTimestamp = PFExtension.GetTimestamp();
        UserData.instance.Save(false);

        if (notify && onOfferStateChange != null)
        {
            onOfferStateChange();
        }
    }
}
