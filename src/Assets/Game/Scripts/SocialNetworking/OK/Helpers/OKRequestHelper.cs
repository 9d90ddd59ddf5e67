/*
 * Wraps one generic OK API call at a time. SetParams stores the method name, a flat parameter list
 * and two callbacks and marks the helper busy; SendRequest then subscribes to the SDK request
 * events and sends. The first success or error reply clears the state and detaches the handlers
 * before calling its callback, so that callback can start the next request on the same helper, as
 * the friend batching does.
 */
using System;

namespace Assets.Game.Scripts.SocialNetworking.OK.Helpers
{
    public class OKRequestHelper
    {
        private bool _isBusy;

        private string _methodName;
        private string[] _params;

        private Action<string> _successCallback;
        private Action<string> _errorCallback;

        public OKRequestHelper()
        {
        }

        public void SetParams(string requestMethodName, Action<string> successCallback, Action<string> errorCallback,
            params string[] requestParams)
        {
            _methodName = requestMethodName;
            _params = requestParams;
            _successCallback = successCallback;
            _errorCallback = errorCallback;
            _isBusy = true;
        }

        public void CancelRequest()
        {
            // A cancel is reported through the error callback with the text "Canceled".
            OnRequestError("Canceled");
        }

        public void SendRequest()
        {
            // The SDK request events are shared, so a reply goes to whichever helper is subscribed
            // when it arrives.
            OkSdk.Events.OnError_SendRequest += OnRequestError;
            OkSdk.Events.OnSuccess_SendRequest += OnRequestSuccess;
            OkSdk.Api.SendRequest(_methodName, _params);
        }

        private void OnRequestSuccess(string response)
        {
            // The callback is captured first, because Clear nulls both callbacks and resets the
            // busy flag.
            var onDone = _successCallback;
            Clear();

            if (onDone != null)
                onDone(response);
        }

        private void OnRequestError(string error)
        {
            var onDone = _errorCallback;
            Clear();

            if (onDone != null)
                onDone(error);
        }

        private void Clear()
        {
            OkSdk.Events.OnError_SendRequest -= OnRequestError;
            OkSdk.Events.OnSuccess_SendRequest -= OnRequestSuccess;
            _methodName = null;
            _params = null;
            _successCallback = null;
            _errorCallback = null;
            _isBusy = false;
        }

        public bool IsBusy()
        {
            return _isBusy;
        }
    }
}
