/*
 * Declares an ad provider's operations: setup with optional drop items, a readiness check, and two
 * ways to show ads.
 */
using UnityEngine;

public interface IAdv
{
    void ShowAd();
    bool CheckReadyFlag();
    void Init(AdvDropListItem[] drops=null);
    void ShowInterstitial();
}
