/*
 * Tracks an interstitial's lifecycle in the shared last-result field, so IsReady is true after a
 * load. Only the shown and closed events are forwarded to the caller's callback, as Started and
 * Finished.
 */
using System;
using UnityEngine;
using AppodealAds.Unity.Common;


public class InterstitialAdListener : AdListener, IInterstitialAdListener
{
	public InterstitialAdListener(Action<AdResult> callBack)
	{
		_callBackAction = callBack;
	}

	public void onInterstitialLoaded(bool isPrecache) 
	{
		lastResult = AdResult.Ready;
		Debug.Log("appodeal: onInterstitialLoaded");
	}
	
	public void onInterstitialFailedToLoad() 
	{
		// The failure is recorded but not reported, so IsReady simply turns false.
		lastResult = AdResult.Failed;
		Debug.Log("appodeal: onInterstitialFailedToLoad");
	}
	
	public void onInterstitialShown()
	{
		lastResult = AdResult.Started;
		Debug.Log("appodeal: onInterstitialShown");

		_callBackAction(AdResult.Started);
	}
	
	public void onInterstitialClosed()
	{
		lastResult = AdResult.Finished;
		Debug.Log("appodeal: onInterstitialClosed");

		_callBackAction(AdResult.Finished);
	}
	
	public void onInterstitialClicked() 
	{
		Debug.Log("appodeal: onInterstitialClicked");
	}
}
