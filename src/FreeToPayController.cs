using System.Collections;
using UnityEngine;

public class FreeToPayController : MonoBehaviour, IAdv
{
    public void ShowAd()
    {
        LogTable.AddFreetopay("start");
        FreeToPay.Instance.ShowAd();
    }

    /// <summary>
    /// The SDK answers later, through ReadyFlagListener, so this always returns false.
    /// </summary>
    public bool CheckReadyFlag()
    {
        StartCoroutine(CheckReadyEnumerator());
        return false;
    }

    /// <summary>
    /// Passes the player's data to the SDK and asks whether an ad is available; the reward for a
    /// watched video is paid by AdvertisementManager.GiveReward.
    /// </summary>
    public void Init(AdvDropListItem[] drops = null)
    {
        CheckReadyFlag();
    }

    /// <summary>
    /// The SDK has no interstitials, so its video is shown instead.
    /// </summary>
    public void ShowInterstitial()
    {
        ShowAd();
    }

    IEnumerator CheckReadyEnumerator()
    {
        _isCheckComplete = false;
        FreeToPay.Instance.CheckReadyFlag();
        // If the SDK has not answered within two seconds, availability is reported as false.
        yield return new WaitForSeconds(2f);
        ReadyFlagListener("false");
    }

    private bool _isCheckComplete = false;
    private string _nativeCallback = string.Empty;

    public void ShowAdListiner(string result)
    {
        Debug.Log("Show ad listiner : " + result);
        // Messages accumulate until one contains Close; the reward is given only if PlayComplete
        // arrived in the same sequence, and the buffer is then reset.
        _nativeCallback += result;
        if (_nativeCallback.Contains("Close"))
        {
            if (_nativeCallback.Contains("PlayComplete"))
            {
                Debug.Log("Call onShowAdEvent FreeToPay");
                LogTable.AddFreetopay("complete");
                AdvertisementManager.Instance.OnShowAdEventInvoke(AdResult.Finished);
				AdvertisementManager.Instance.GiveReward();
            }
            _nativeCallback = string.Empty;
            AudioListener.volume = 1f;
            WindowsManager.instance.HideLoading();                  
        }
    }

    public void ReadyFlagListener(string result)
    {
        // Only the first answer per check counts; whichever of the SDK reply and the timeout
        // arrives second is ignored.
        if (_isCheckComplete)
            return;
        _isCheckComplete = true;
        Debug.Log("Availability Listener : " + result);
        // bool.Parse accepts only "true" or "false", in any letter case, and throws on anything
        // else.
        var isAvailable = bool.Parse(result);
        Debug.Log("Is free to pay video available : " + isAvailable);
        AdvertisementManager.Instance.OnReadyAdEventInvoke(isAvailable);
    }
}
