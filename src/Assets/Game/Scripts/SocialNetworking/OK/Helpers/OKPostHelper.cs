/*
 * Publishes a wall post through the OK SDK and tells the caller when the attempt ends. SetParams
 * takes the post fields from a four-element array, and SendWallPost subscribes to the SDK's
 * wall-post events, builds the attachment JSON and calls WallPost. Success, error and cancel all
 * reach OnWallPostDone, which clears the state and calls the callback with no result, so the
 * caller cannot tell these outcomes apart.
 */
using Newtonsoft.Json.Linq;
using System;

namespace Assets.Game.Scripts.SocialNetworking.OK.Helpers
{
    public class OKPostHelper
    {
        private string _userId;
        private string _message;
        private string _image;
        private string _url;

        private Action _callback;

        private bool _isBusy;

        public OKPostHelper()
        {
        }

        /// <summary>
        /// param must hold at least four entries in this order: user id, message, image url and
        /// link url; a shorter array throws IndexOutOfRangeException.
        /// </summary>
        public void SetParams(string[] param, Action callback)
        {
            _callback = callback;
            _userId = param[0];
            _message = param[1];
            _image = param[2];
            _url = param[3];
            _isBusy = true;
        }

        public void CancelPost()
        {
            OnWallPostError("Canceled!");
        }

        public void SendWallPost()
        {
            OkSdk.Events.OnSuccess_WallPost += OnWallPostDone;
            OkSdk.Events.OnError_WallPost += OnWallPostError;
            var obj = CreateWallPostObject();
            OkSdk.Api.WallPost(obj);
        }

        private void OnWallPostError(string error)
        {
            UnityEngine.Debug.LogWarning("OK: Failed to wallpost - " + error);
            // Errors are only logged and then finish like a success.
            OnWallPostDone();
        }

        private void OnWallPostDone()
        {
            var onDone = _callback;
            // Clear detaches the SDK handlers and nulls the callback, so it is captured first.
            Clear();

            if (onDone != null)
                onDone();
        }

        /// <summary>
        /// Builds the JSON
        /// {"media":[{"type":"text","text":message},{"type":"app","images":[{"url":image,"mark":""}]}]}
        /// and returns it as a string.
        /// </summary>
        private string CreateWallPostObject()
        {
            var textMessage = new JObject
            {
                {"type", "text"},
                {"text", _message}
            };
            var linkObject = new JObject
            {
                {"type", "link"},
                {"url", _url}
            };
            var imageObj = new JObject
            {
                {"url", _image},
                {"mark", String.Empty}
            };
            var imageArray = new JArray
            {
                imageObj
            };

            var appObject = new JObject
            {
                {"type", "app"}
            };
            appObject.Add("images", imageArray);

            var mediaArray = new JArray
            {
                textMessage,
                appObject
            };
            var attachmentObj = new JObject
            {
                {"media", mediaArray}
            };
            JToken tok = attachmentObj;
            // JToken.ToString writes indented JSON; the SDK receives it as text.
            string result = tok.ToString();
            return result;
        }

        private void Clear()
        {
            OkSdk.Events.OnSuccess_WallPost -= OnWallPostDone;
            OkSdk.Events.OnError_WallPost -= OnWallPostError;
            _userId = null;
            _message = null;
            _image = null;
            _url = null;
            _callback = null;
            _isBusy = false;
        }

        public bool IsBusy()
        {
            return _isBusy;
        }
    }
}
