/*
 * Requests the server's stamp method for the current social id. Get switches the shared server to
 * mobile type and passes the status and body to the callback.
 */
using System;

namespace TALTETRA
{
    public class RequestTimestamp : Request
    {
        #region PUBLIC_METHODS

        public static void Get(Action<ResponseStatus, string> callback)
        {
            Main.instance.server.SetServerType(ServerType.SERVER_TYPE_MOBILE);
            Query      query      = GetQuery();
            Main.instance.server.SendRequest(query, callback);
        }

        #endregion

        #region PROTECTED_METHODS

        /// <summary>
        /// flashvars and uid come before AddRequiredFieids so they are signed.
        /// </summary>
        protected static Query GetQuery()
        {
            Query query = new Query();
            query.Add("method", method);
            query.Add("flashvars", "0");
            query.Add("uid", UserData.instance.socialID);
            AddRequiredFieids(ref query);
            return query;
        }

        #endregion

        #region VARIABLES

        protected static string            method = "stamp";

        #endregion
    }
}
