/*
 * Unity component that forwards cloud save requests to the platform ICloud chosen by CloudFactory
 * in Awake, and relays results through the static OnFinish event. Each request except
 * HandleReceivedSave and SetLocalData first checks network availability and sign-in. Exceptions
 * thrown by the platform code are caught and logged here.
 */
using UnityEngine;

namespace Garmerel.Native.Crossplatform.Cloud
{
	public class CloudDelegate : MonoBehaviour
	{
		private ICloud _cloudBehaviour;

		public enum ECloudStatusCode
		{
			None,
			Success,
			Same,
			Error
		}

		public delegate void Finish(ECloudStatusCode statusCode);


		/// <summary>
		/// Static, so listeners are shared across instances. It is cleared by InvokeOnFinish, by
		/// RemoveAllListiners and by this component's OnDestroy.
		/// </summary>
		public static event Finish OnFinish;

		/// <summary>
		/// Counts the current subscribers and logs each handler's method name. It returns zero when
		/// nothing is subscribed.
		/// </summary>
		public static int FinishEventLength
		{
			get
			{
				int i = 0;
				if (OnFinish != null)
				{
					i = OnFinish.GetInvocationList().Length;
					foreach (var d in OnFinish.GetInvocationList())
					{
						Debug.Log("On finish event name : " + d.Method.Name);
					}
				}
				return i;
			}
		}

		private void Awake()
		{
			_cloudBehaviour = CloudFactory.GetBehaviour();
		}

		private void OnDestroy()
		{
			OnFinish = null;
		}

		/// <summary>
		/// Without network or sign-in the save is skipped with only a log message, and no finish
		/// status is sent.
		/// </summary>
		public void SaveToCloud(string gameName)
		{
			if (!DeviceInfo.IsNetworkAvailable() || !Social.localUser.authenticated)
			{
				Debug.Log("Save failed");
				return;
			}

			try 
			{
				_cloudBehaviour.SaveToCloud(gameName);
			}
			catch(System.Exception exceptionText)
			{
				Debug.LogError("SaveToCloud: " + exceptionText.Message);
			}
		}
		
		/// <summary>
		/// Load is the one request here whose failed precondition or thrown exception sends Error
		/// to listeners.
		/// </summary>
		public void LoadFromCloud(string gameName)
		{
			if (!DeviceInfo.IsNetworkAvailable() || !Social.localUser.authenticated)
			{
				InvokeOnFinish(CloudDelegate.ECloudStatusCode.Error);
				return;
			}

			try
			{
				// Exceptions here are logged and reported to listeners as Error.
				_cloudBehaviour.LoadFromCloud(gameName, name);
			}
			catch(System.Exception exceptionText)
			{
				Debug.LogError("LoadFromCloud: " + exceptionText.Message);
				InvokeOnFinish(CloudDelegate.ECloudStatusCode.Error);
			}
		}

		public void DeleteSave(string gameName)
		{
			if (!DeviceInfo.IsNetworkAvailable() || !Social.localUser.authenticated)
			{
				return;
			}

			try
			{
				_cloudBehaviour.DeleteSaveFromCloud(gameName);
			}
			catch(System.Exception exceptionText)
			{
				Debug.LogError("DeleteSave: " + exceptionText.Message);
			}
		}

		public void DisplaySavedGames()
		{
			if (!DeviceInfo.IsNetworkAvailable() || !Social.localUser.authenticated)
			{
				return;
			}

			try
			{
				_cloudBehaviour.DisplaySavedGames();
			}
			catch(System.Exception exceptionText)
			{
				Debug.LogError("DisplaySavedGames: " + exceptionText.Message);
			}
		}

		public void HandleReceivedSave(string byteString)
		{
			try
			{
				_cloudBehaviour.HandleReceivedSave(byteString);
			}
			catch(System.Exception exceptionText)
			{
				Debug.LogError("HandleReceivedSave: " + exceptionText.Message);
			}
		}
		
		public void SetLocalData()
		{
			try
			{
				_cloudBehaviour.SetLocalData();
			}
			catch(System.Exception exceptionText)
			{
				Debug.LogError("SetLocalData: " + exceptionText.Message);
			}
		}

		/// <summary>
		/// One-shot: every subscriber is called once and then all are removed, so a listener has to
		/// subscribe again before the next request. With no subscribers, the status is dropped.
		/// </summary>
		public static void InvokeOnFinish(ECloudStatusCode statusCode)
		{
			if (OnFinish != null)
			{
				OnFinish(statusCode);
				OnFinish = null;
			}
			
		}

		public static void RemoveAllListiners()
		{
			OnFinish = null;
		}
	}
}
