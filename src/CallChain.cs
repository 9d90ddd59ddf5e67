/*
 * Runs added actions one at a time. Each step must call ChainComplete exactly once to start the
 * next. After the last step the list is cleared, the counter is reset and the optional callback
 * runs.
 */
using System;
using System.Collections.Generic;

public class CallChain
{
	public CallChain(Action complete = null)
	{
		completeCallback = complete;
	}

	private int completeChains = 0;
	private Action completeCallback;
	private bool _stopTrigger = false;

	private List<Action> list = new List<Action>();

	public void AddChain(Action action)
	{
		list.Add(action);
	}

	public void Start()
	{
		StartNextChain();
	}

	public void ChainComplete()
	{
		completeChains++;
		StartNextChain();
	}

	public void Stop()
	{
		_stopTrigger = true;
	}

	private void StartNextChain()
	{
		// Nothing here clears the flag, so after Stop any later ChainComplete or Start call does
		// nothing.
		if (_stopTrigger) { return; }

		if (list.Count > completeChains) {
			list[completeChains].Invoke();
		} else {
			list.Clear();
			completeChains = 0;
			if (completeCallback != null) { completeCallback();	}
		}
	}
}
