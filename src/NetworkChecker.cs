/*
 * Polls network availability every frame and raises the static OnUp event on each change from
 * unavailable to available. CheckConnection runs the given action when the network is up;
 * otherwise it shows a localized alert and calls the error callback.
 */
using UnityEngine;

public class NetworkChecker : MonoBehaviour
{
	public delegate void NewtworkReachabilityAction ();
	public static event NewtworkReachabilityAction OnUp;

	private bool isConnected;

	void Start ()
	{

	}

	void Update ()
	{
		if (Garmerel.Native.Crossplatform.DeviceInfo.IsNetworkAvailable ()) {
			// isConnected starts false, so OnUp also fires on the first frame the network is
			// available.
			if(!isConnected){
				isConnected = true;
				if(OnUp != null)
					OnUp();
			}
		} else {
			isConnected = false;
		}
	}

	public static void CheckConnection (System.Action networkLiveMethod, System.Action errorCallback = null)
	{
		if (!Garmerel.Native.Crossplatform.DeviceInfo.IsNetworkAvailable ()) {
			WindowsManager.instance.ShowInfo (LocaleManager.instance.GetItem ("window-alert-title"), LocaleManager.instance.GetItem ("internet-alert"));
			if (errorCallback != null)
				errorCallback ();
		} else {
			networkLiveMethod ();
		}
	}
}
