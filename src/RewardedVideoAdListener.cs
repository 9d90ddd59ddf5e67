/*
 * Records rewarded video events in the shared last-result field and reports the shown, finished
 * and closed events through the caller's callback. The reward amount and name are ignored.
 */
using System;
using UnityEngine;
using AppodealAds.Unity.Common;

public class RewardedVideoAdListener : AdListener, IRewardedVideoAdListener
{
	public RewardedVideoAdListener(Action<AdResult> callBack)
	{
		_callBackAction = callBack;
	}

	public void onRewardedVideoLoaded(bool precache)
	{
		lastResult = AdResult.Ready;
		Debug.Log("appodeal: onRewardedVideoLoaded");
	}
	
	public void onRewardedVideoFailedToLoad()
	{
		// The failure updates the state only, and no callback fires.
		lastResult = AdResult.Failed;
		Debug.Log("appodeal: onRewardedVideoFailedToLoad");
	}
	
	public void onRewardedVideoShown()
	{
		lastResult = AdResult.Started;
		Debug.Log("appodeal: onRewardedVideoShown");

		_callBackAction(AdResult.Started);
	}
	
	public void onRewardedVideoFinished(double amount, string name)
	{
		lastResult = AdResult.Finished;
		Debug.Log("appodeal: onRewardedVideoFinished");

		_callBackAction(AdResult.Finished);
	}
	
	/// <summary>
	/// The finished flag picks the result: false reports Skipped, true reports Finished unless it was already reported.
	/// </summary>
	public void onRewardedVideoClosed(bool finished)
	{
		// This must be read before the next line overwrites the field. For example, after
		// onRewardedVideoFinished it is true, so a close with finished set to true sends nothing
		// more.
		bool finishedReported = lastResult == AdResult.Finished;
		lastResult = AdResult.Skipped;
		Debug.Log("appodeal: onRewardedVideoClosed, finished = " + finished);
		if (finished == false)
			_callBackAction(AdResult.Skipped);
		else if (!finishedReported)
			_callBackAction(AdResult.Finished);
	}
}
