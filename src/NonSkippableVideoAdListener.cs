/*
 * Mirrors each non-skippable video event into the shared last-result field. Every event except the
 * load is also reported through the caller's callback.
 */
using System;
using UnityEngine;
using AppodealAds.Unity.Common;

public class NonSkippableVideoAdListener : AdListener, INonSkippableVideoAdListener
{
	public NonSkippableVideoAdListener(Action<AdResult> callBack)
	{
		_callBackAction = callBack;
	}

	public void onNonSkippableVideoLoaded(bool isPrecache)
	{
		// Loading sets only the state, which callers see through IsReady.
		lastResult = AdResult.Ready;
		Debug.Log("appodeal: onNonSkippableVideoLoaded");
	}
	
	public void onNonSkippableVideoFailedToLoad()
	{
		lastResult = AdResult.Failed;
		Debug.Log("appodeal: onNonSkippableVideoFailedToLoad");

		_callBackAction(AdResult.Failed);
	}

	public void onNonSkippableVideoShown()
	{
		lastResult = AdResult.Started;
		Debug.Log("appodeal: onNonSkippableVideoShown");

		_callBackAction(AdResult.Started);
	}

	public void onNonSkippableVideoFinished()
	{
		lastResult = AdResult.Finished;
		Debug.Log("appodeal: onNonSkippableVideoFinished");

		_callBackAction(AdResult.Finished);
	}

	public void onNonSkippableVideoClosed(bool finished)
	{
		// Closing always reports Skipped, whatever the finished flag says. A fully watched video
		// therefore yields Finished and then Skipped.
		lastResult = AdResult.Skipped;
		Debug.Log("appodeal: onNonSkippableVideoClosed");

		_callBackAction(AdResult.Skipped);
	}
}
