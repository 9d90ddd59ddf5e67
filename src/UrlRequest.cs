using UnityEngine;
using System.Net;
using System.IO;


/// <summary>
/// Url request.
/// </summary>
public class UrlRequest : MonoBehaviour
{

	/// <summary>
	/// Timeout in milliseconds applied to every request made here.
	/// </summary>
	public static int responseTimeout = 5000;

	#region Synchronious

	/// <summary>
	/// Gets the response as sinchronious script call. Waits for response from
	/// request and blocks script thread while waiting for response
	/// </summary>
	/// <returns>The response.</returns>
	/// <param name="url">URL.</param>
	public static string GetResponse(string url)
	{
		WebRequest request = WebRequest.Create(url);
		request.Timeout = responseTimeout;
		WebResponse response = request.GetResponse();
		// Runs on the calling thread and does not return until the body is read; exceptions from
		// the request reach the caller.
		string result = ReadWebResponseStream(response);
		response.Close();
		return result;
	}

	#endregion


	#region Asynchroinous

	/// <summary>
	/// Gets the response. Runs GetResponse in another thread
	/// </summary>
	/// <param name="url">URL.</param>
	/// <param name="successCallback">Success callback.</param>
	/// <param name="failCallback">Fail callback.</param>
	public static void GetResponse(string url, System.Action<string> successCallback, System.Action<string> failCallback = null)
	{

		// A missing failCallback is replaced by a no-op, because the catch blocks here and in the
		// completion handler call failCallback without a null check.
		if (failCallback == null) failCallback = delegate { };
		ValidateRequestCallbacks(successCallback, failCallback);
		try
		{
			WebRequest request = WebRequest.Create(url);
			request.Timeout = responseTimeout;
			UrlRequestState state = new UrlRequestState();
			state.successCallback = successCallback;
			state.failCallback = failCallback;
			state.request = request;
			// The state object carries the request and both callbacks into the completion handler.
			request.BeginGetResponse(new System.AsyncCallback(OnGetAsynchronousResponseCallback), state);
		}
		catch (WebException ex)
		{
			failCallback(ex.Message + "\n" + ex.Status);
		}
		catch (System.Exception ex)
		{
			failCallback(ex.Message + "\n" + ex.Source);
		}
	}

	#endregion


	#region Utils

	protected static string ReadWebResponseStream(WebResponse webResponse)
	{
		Stream responseStream = webResponse.GetResponseStream();
		StreamReader streamReader = new StreamReader(responseStream);
		string result = streamReader.ReadToEnd();
		return result;
	}
	/// <summary>
	/// Runs on a thread-pool thread, not Unity's main thread, so callbacks must not call the Unity
	/// API directly.
	/// </summary>
	protected static void OnGetAsynchronousResponseCallback(System.IAsyncResult asynchronousResult)
	{
		UrlRequestState state = (UrlRequestState)asynchronousResult.AsyncState;
		try
		{
			WebResponse webResponse = state.request.EndGetResponse(asynchronousResult);
			string result = ReadWebResponseStream(webResponse);
			// If successCallback throws, the catch below reports it through failCallback and Close
			// is skipped.
			state.successCallback(result);
			webResponse.Close();
		}
		catch (WebException ex)
		{
			state.failCallback(ex.Message + "\n" + ex.Status);
		}
		catch (System.Exception ex)
		{
			state.failCallback(ex.Message + "\n" + ex.Source);
		}
	}

	protected static void ValidateRequestCallbacks(System.Action<string> successCallback, System.Action<string> failCallback)
	{
		// Thrown before any request is created, so neither callback runs.
		if (successCallback == null || failCallback == null)
		{
			throw new System.NullReferenceException();
		}
	}

	#endregion
}

public class UrlRequestState
{
	public WebRequest request;
	public WebResponse response;
	public System.Action<string> successCallback;
	public System.Action<string> failCallback;
}
