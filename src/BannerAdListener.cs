/*
 * Logs banner events and keeps no state; only a failed load reaches the caller's callback, which
 * receives Failed.
 */
using System;
using UnityEngine;


public class BannerAdListener
{
	readonly Action<AdResult> _callBackAction;
	
	public BannerAdListener(Action<AdResult> callBack)
	{
		_callBackAction = callBack;
	}

	public void onBannerLoaded() 
	{
		Debug.Log("onBannerLoaded");
	}

	public void onBannerFailedToLoad() 
	{

		Debug.Log("onBannerFailedToLoad");
		// A null callback throws here.
		_callBackAction(AdResult.Failed);
	}

	public void onBannerShown()
	{
		Debug.Log("onBannerShown");
	}
	
	public void onBannerClicked() 
	{
		Debug.Log("onBannerClicked");
	}
}
