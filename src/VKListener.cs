/*
 * Receives callback messages on a persistent GameObject created by Init, and hides the loading
 * indicator when a message equals COMPLETE.
 */
using UnityEngine;

public class VKListener : MonoBehaviour
{
	public const string RESPONSE_COMPLETE = "COMPLETE";

	public void HideLoadingBar(string callbackMsg)
	{
		if(callbackMsg == RESPONSE_COMPLETE)
		{
			WindowsManager.instance.HideLoading();
		}
	}

	public static void Init()
	{
		var go = new GameObject("VKListener");
		go.AddComponent<VKListener>();
		DontDestroyOnLoad(go);
	}
}
