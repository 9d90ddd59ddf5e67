/*
 * Asks the mobile server for the app version. CheckVersion switches the shared server to mobile
 * type, sends a signed get_app_version query and hands the status and body to the callback.
 */
using System;
using Garmerel.Native.Crossplatform;
using UnityEngine;

namespace TALTETRA
{
    public class RequestSettings : Request
    {
        #region PUBLIC_METHODS

        public static void CheckVersion(Action<ResponseStatus, string> callback)
        {
            Main.instance.server.SetServerType(ServerType.SERVER_TYPE_MOBILE);
            Query      query      = GetVersion();
            Main.instance.server.SendRequest(query, callback);
        }

        #endregion

        #region PROTECTED_METHODS

        /// <summary>
        /// Fields are added before AddRequiredFieids so the signature covers them.
        /// </summary>
        protected static Query GetVersion()
        {
            Query query = new Query();
            query.Add("method", method);
			query.Add("action", "get_app_version");
			query.Add("platform", DeviceInfo.Platform);
            AddRequiredFieids(ref query);
            return query;
        }

        #endregion

        #region VARIABLES

        protected static string            method  = "mobile_settings";

        #endregion
    }
}
