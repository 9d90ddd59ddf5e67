/*
 * Builds the advertising "drop" query for an integration ID. It switches the shared server to the
 * social type, then sends the query, and the callback receives the status and response string.
 */
using System;
using UnityEngine;


namespace TALTETRA
{
	public class RequestAdvertising : Request
	{
		#region Variables

		protected static string method = "advertising";
		#endregion Variables


		#region Methods

		public static void GetDrop (int integrationID, Action<ResponseStatus, string> callback)
		{
			// The server type is set before the query is built and sent.
			Main.instance.server.SetServerType (ServerType.SERVER_TYPE_SOCIAL);

			Query query = GetDropQuery(integrationID);

			Main.instance.server.SendRequest(query, callback);
		}
		#endregion Methods

		#region Query Methods
		protected static Query GetDropQuery (int integrationID)
		{
			Query query = new Query ();
			query.Add ("method", method, false);
			query.Add ("action", "drop", false);
			query.Add ("integration_id", integrationID.ToString(), false);
			query.Add ("platform", SettingsManager.GetPlatform (), false);
			query.Add ("social_id", UserData.instance.socialID,false);
			// The shared required fields are appended to the same query through ref.
			AddRequiredFieids (ref query);

			return query;
		}
		#endregion	Query Methods

	}
}
