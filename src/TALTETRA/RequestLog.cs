/*
 * Sends advertising statistics to the mobile server as a mobile_log request: Advertising switches
 * the server type, builds the query with the platform, the integration id and the statistics JSON,
 * and passes the callback along with it.
 */
using System;
using Garmerel.Native.Crossplatform;
using UnityEngine;

namespace TALTETRA
{
	public class RequestLog : Request
	{
		protected static string method = "mobile_log";
		
		
		public RequestLog()
		{
		}
		
		public static void Advertising(int integrationId, Action<ResponseStatus, string> callback)
		{
			Main.instance.server.SetServerType(ServerType.SERVER_TYPE_MOBILE);
			
			Query query = GetAdvertising(integrationId);
			
			Main.instance.server.SendRequest(query, callback);
		}

		protected static Query GetAdvertising(int integrationId)
		{
			Query query = new Query();
			
			query.Add("method", method);
			query.Add("action", "advertising");
			query.Add("platform", DeviceInfo.Platform);
			query.Add("id", integrationId.ToString());
			query.Add("data", UserData.instance.integrationStatistics.GetStatisticsJson());
			
			AddRequiredFieids(ref query);
			
			return query;
		}
	}
}
