/*
 * Sends queries as WWW posts and reports results through a status callback. SendRequest checks the
 * network, numbers the request and starts WWWCoroutine on Main, turning setup exceptions into
 * ERROR callbacks. The coroutine enforces responseTimeout and returns the body or error text. On
 * success it may first store a device id from the reply. The address depends only on try mode and
 * platform; serverType and socialType are stored but not read here.
 */
using System;
using System.Collections;
using System.Net;
using System.Text;
using Garmerel.Native.Crossplatform;
using UnityEngine;

namespace TALTETRA 
{
    public class Server : IServer
    {
        protected ServerType  serverType = ServerType.SERVER_TYPE_SOCIAL;
        protected SocialType  socialType = SocialType.VK;
        protected int responseTimeout = 200; // set 200 seconds for offline

        public ServerType GetServerType()
        {
            return serverType;
        }

        public void SetServerType(ServerType type)
        {
            serverType = type;
        }

        public SocialType GetSocialType()
        {
            return socialType;
        }

        public void SetSocialType(SocialType type)
        {
            socialType = type;
        }

        public string GetServerAddress()
        {
            return GetSocialAddress();
        }

        protected string GetSocialAddress()
        {
            // Try mode inserts "try-" before the host name; the platform part comes from
            // Request.CurrentPlatform.
            string address = "https://";
            if(PFEvents.MakeTryRequests)
                address += "try-";
            address += "api-" + Request.CurrentPlatform + ".game.example/game.php";
            return address;
        }

        /// <summary>
        /// Shared by all Server instances. It numbers requests for log lines only and counts only
        /// requests that pass the network check.
        /// </summary>
        private static int requestCounter = 0;

        public void SendRequest(Query query, Action<Request.ResponseStatus, string> callback)
        {
            // Offline, the callback gets ERROR at once and no coroutine starts.
            if (!DeviceInfo.IsNetworkAvailable())
            {
                if (callback != null)
                    callback(Request.ResponseStatus.ERROR, "Ping failed, internet is not available");
                return;
            }

            requestCounter++;
            try {
                string address = GetServerAddress();
                RequestState requestState = new RequestState() { 
                    query    = query, 
                    callback = callback, 
                    counter = requestCounter 
                };
                Debug.Log("<color=green>>>>>> [#" + requestState.counter + "] " + address + query.GetString() + "</color>");
                WWW webRequest = new WWW(address, query.GetForm());
                // Needs Main.instance to run the coroutine. RequestState travels as args[0], which
                // WWWCoroutine casts back.
                Main.instance.StartCoroutine(WWWCoroutine(webRequest, requestState));
            } catch (WebException e) {
                if (callback != null) {
                    callback(Request.ResponseStatus.ERROR, e.Message + "\n" + e.Status);
                }
            } catch (Exception e) {
                if (callback != null) {
                    callback(Request.ResponseStatus.ERROR, e.Message);
                }
            }
        }

        /// <summary>
        /// Polls every frame. Once elapsed GetTimestamp time exceeds responseTimeout, the request
        /// is disposed and the callback gets ERROR with null text. Example: started at 1000, a poll
        /// at 1201 gives 201 &gt; 200.
        /// </summary>
        private IEnumerator WWWCoroutine(WWW www, params object[] args)
        {
            int t = PFExtensions.PFExtension.GetTimestamp();
            while (!www.isDone) {
                int time = PFExtensions.PFExtension.GetTimestamp() - t;
                if (time > responseTimeout)
                {
                    www.Dispose();
                    Debug.Log("<color=red>===== [#" + ((RequestState)args[0]).counter + "] Request timeout! Response longer then " + time + " s.</color>");
                    if (((RequestState)args[0]).callback != null)
                    {
                        ((RequestState)args[0]).callback(Request.ResponseStatus.ERROR, null);
                    }
                    yield break;
                }
                yield return null;
            }

            // The body is checked for a device id before the callback runs. While no id is stored,
            // a non-JSON body makes JToken.Parse throw and ends the coroutine with no callback.
            yield return www;

            if (www.error == null)
            {
                Debug.Log("<color=green>===== [#" + ((RequestState)args[0]).counter + "] " + www.text + "</color>");
                TryParseUniqueId(www.text);
                if (((RequestState)args[0]).callback != null) {
                    ((RequestState)args[0]).callback(Request.ResponseStatus.READY, www.text);
                }
            }
            else
            {
                Debug.Log("<color=red>===== [#" + ((RequestState)args[0]).counter + "] " + www.error + "</color>");
                Debug.Log("www.url: " + www.url);
                if (((RequestState)args[0]).callback != null)
                {
                    ((RequestState)args[0]).callback(Request.ResponseStatus.ERROR, www.error);
                }
            }
        }

        /// <summary>
        /// Stores response.data.user.device_id only when SharedPrefs is not invoked and has no id
        /// yet, so the first reply carrying one wins. The id is written to prefs and to a file.
        /// </summary>
        private void TryParseUniqueId(string response)
        {
            if (SharedPrefs.isInvoked || !string.IsNullOrEmpty(SharedPrefs.UniqueId))
                return;
            
            var data = Newtonsoft.Json.Linq.JToken.Parse(response);
            var token = data.SelectToken("response.data.user.device_id");
            if (token == null)
                return;
            string uniqueId = token.ToString();
            if(string.IsNullOrEmpty(uniqueId))
                return;
            Debug.Log("------- save deviceId: " + uniqueId);
            SharedPrefs.UniqueId = uniqueId;
            SharedPrefs.Save("/Garmerel", "IndikotVk_100.id", SharedPrefs.UniqueId);
        }
    };
}
