/*
 * Sends contact requests to the social server: a plain contact fetch, a top list for a level, and
 * a previous-score lookup for a level and score. Each public method selects the social server,
 * builds a query under the mobile_contacts method with the user's social id as pid, and passes the
 * caller's callback to SendRequest. The top and previous-score queries also carry
 * FriendsManager.pids.
 */
using System;
using Garmerel.Native.Crossplatform;


namespace TALTETRA
{
	public class RequestFriends: Request
	{
		protected static string method = "mobile_contacts";

		public RequestFriends():base() {}

		public static void Get(Action<Request.ResponseStatus, string> callback)
		{
			Main.instance.server.SetServerType(ServerType.SERVER_TYPE_SOCIAL);
			Query query = GetGetQuery(GetSocialID());
			Main.instance.server.SendRequest(query, callback);
		}

		public static void GetTop(string level, Action<Request.ResponseStatus, string> callback)
		{
			Main.instance.server.SetServerType(ServerType.SERVER_TYPE_SOCIAL);
			Query query = GetTopQuery(GetSocialID(), level);
			Main.instance.server.SendRequest(query, callback);
		}

		public static void GetOutrun(int level, int score, Action<Request.ResponseStatus, string> callback)
		{
			Main.instance.server.SetServerType(ServerType.SERVER_TYPE_SOCIAL);
			Query query = GetOutrunQuery(GetSocialID(), level, score);
			Main.instance.server.SendRequest(query, callback);
		}

		protected static Query GetGetQuery(string pid)
		{
			Query query = new Query();
			query.Add("method", method, false);
			query.Add("action", "get", false);
			query.Add("pid", pid, false);
			// Required fields are appended after all other fields in every builder here.
			AddRequiredFieids(ref query);
			return query;
		}

		protected static Query GetTopQuery(string uid, string level)
		{
			Query query = new Query();
			query.Add("method", method, false);
			query.Add("action", "top", false);
			query.Add("pid", uid, false);
			query.Add("level", level, false);
			query.Add("pids", FriendsManager.pids, false);
			AddRequiredFieids(ref query);
			return query;
		}

		protected static Query GetOutrunQuery(string uid, int level, int score)
		{
			Query query = new Query();
			query.Add("method", method, false);
			query.Add("action", "previous_score", false);
			query.Add("pid", uid, false);
			// Level and score are sent as decimal strings, with the score under the key point.
			query.Add("level", level.ToString(), false);
			query.Add("point", score.ToString(), false);
			query.Add("pids", FriendsManager.pids, false);
			AddRequiredFieids(ref query);
			return query;
		}
			
		/// <summary>
		/// The id comes from UserData's social id, unlike RequestFeedback, which sends the device's
		/// unique id.
		/// </summary>
		protected static string GetSocialID()
		{
			return UserData.instance.socialID;
		}
    }
}
