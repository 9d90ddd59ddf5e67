/*
 * Holds the state shared by ad listeners: the latest ad result and the caller's callback.
 */
using System;


public class AdListener
{
	protected AdResult lastResult;
	protected Action<AdResult> _callBackAction;

	public bool IsReady { get { return lastResult == AdResult.Ready; } }
}
