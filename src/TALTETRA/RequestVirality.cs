/*
 * Sends virality requests to the social server under the mobile_virality method: asking for and
 * giving lives, fetching, accepting and cancelling entries, and setting and reading friend
 * filters. Each public method selects the social server, builds a query with the user's social id
 * as uid, and passes the caller's callback to SendRequest. On the ok platform AskLife and GiveLife
 * first swap the friend's social id for that friend's platform uid. On vk the friend id goes under
 * fid instead of uids.
 */
using System;
using Newtonsoft.Json.Linq;
using TALTETRA;
using UnityEngine;

namespace TALTETRA
{
	/// <summary>
	/// String values used as the type of filter requests; they are static fields, not constants.
	/// </summary>
	public struct FilterType
	{
		public static string INVITE = "invite";
		public static string RETANTION = "retantion";
	}

	public class RequestVirality : Request
	{
		protected static string method = "mobile_virality";

		private const string ACTION_GET = "get";
		private const string ACTION_ACCEPT = "accept";
		private const string ACTION_CANCEL = "cancel";
		private const string ACTION_ASK_LIFE = "ask_life";
		private const string ACTION_GIVE_LIFE = "give_life";
		private const string ACTION_SET_FILTER = "set_filter";
		private const string ACTION_GET_FILTER = "get_filter";


		public RequestVirality():base() {}

		public static void AskLife(string pids, Action<Request.ResponseStatus, string> callback)
		{
			if (SettingsManager.IsPlatform("ok")) {
				// pids must equal one friend's SocialId in friendsList, since the whole string is
				// compared and the match's PlatformUid is read.
				var user = FriendsManager.friendsList.Find(fr => fr.SocialId == pids);
				pids = user.PlatformUid;
			}
			Main.instance.server.SetServerType(ServerType.SERVER_TYPE_SOCIAL);
			Query query = GetAskLifeQuery(GetId(), pids);
			Main.instance.server.SendRequest(query, callback);
		}

		protected static Query GetAskLifeQuery(string userId, string pids)
		{
			Query query = new Query();
			query.Add("method", method, false);
			query.Add("action", ACTION_ASK_LIFE, false);
			// Ask requests carry virality id 1, the id ClickProcess treats as a life request and
			// answers with GiveLife.
			query.Add("virality_id", "1", false);
			query.Add("uid", userId, false);
			query.Add(SettingsManager.IsPlatform("vk") ? "fid" : "uids", pids, false);
			AddRequiredFieids(ref query);
			return query;
		}

		/// <summary>
		/// The callback is optional; ClickProcess sends with null.
		/// </summary>
		public static void GiveLife(string pids, Action<Request.ResponseStatus, string> callback = null)
		{
			if (SettingsManager.IsPlatform("ok")) {
				var user = FriendsManager.friendsList.Find(fr => fr.SocialId == pids);
				pids = user.PlatformUid;
			}
			Main.instance.server.SetServerType(ServerType.SERVER_TYPE_SOCIAL);
			Query query = GetGiveLifeQuery(GetId(), pids);
			Main.instance.server.SendRequest(query, callback);
		}

		protected static Query GetGiveLifeQuery(string userId, string pids)
		{
			Query query = new Query();
			query.Add("method", method, false);
			query.Add("action", ACTION_GIVE_LIFE, false);
			// Give requests carry virality id 20.
			query.Add("virality_id", "20", false);
			query.Add("uid", userId, false);
			query.Add(SettingsManager.IsPlatform("vk") ? "fid" : "uids", pids, false);
			AddRequiredFieids(ref query);
			return query;
		}

		public static void Get(Action<Request.ResponseStatus, string> callback)
		{
			Main.instance.server.SetServerType(ServerType.SERVER_TYPE_SOCIAL);
			Query query = GetQuery(GetId());
			Main.instance.server.SendRequest(query, callback);
		}

		protected static Query GetQuery(string uid)
		{
			Query query = new Query();
			query.Add("method", method, false);
			query.Add("action", ACTION_GET, false);
			query.Add("uid", uid, false);
			AddRequiredFieids(ref query);
			return query;
		}

		protected static string GetId()
		{
			return UserData.instance.socialID;
		}

		public static void Accept(string ids, Action<ResponseStatus, string> callback = null)
		{
			Main.instance.server.SetServerType(ServerType.SERVER_TYPE_SOCIAL);
			Query query = PostQuery(GetId(), ACTION_ACCEPT, ids);
			Main.instance.server.SendRequest(query, callback);
		}

		public static void Cancel(string ids, Action<ResponseStatus, string> callback = null)
		{
			Main.instance.server.SetServerType(ServerType.SERVER_TYPE_SOCIAL);
			Query query = PostQuery(GetId(), ACTION_CANCEL, ids);
			Main.instance.server.SendRequest(query, callback);
		}

		/// <summary>
		/// Accept and Cancel share this builder and differ only in action; ids are sent exactly as
		/// passed.
		/// </summary>
		protected static Query PostQuery(string uid, string action, string ids)
		{
			Query query = new Query();
			query.Add("method", method, false);
			query.Add("action", action, false);
			query.Add("uid", uid, false);
			query.Add("ids", ids, false);
			AddRequiredFieids(ref query);
			return query;
		}

		public static void SetFilter (string type, string ids, Action<ResponseStatus, string> callback)
		{
			Main.instance.server.SetServerType (ServerType.SERVER_TYPE_SOCIAL);
			Query query = SetFilterQuery (GetId (), ACTION_SET_FILTER, type, ids);
			Main.instance.server.SendRequest (query, callback);
		}

		protected static Query SetFilterQuery (string uid, string action, string type, string ids)
		{
			Query query = new Query ();
			query.Add ("method", method, false);
			query.Add ("action", action, false);
			query.Add ("uid", uid, false);
			query.Add ("type", type, false);
			// The filter ids are sent under pids, not ids.
			query.Add ("pids", ids, false);
			AddRequiredFieids (ref query);
			return query;
		}

		public static void GetFilter (string type, int count, Action<ResponseStatus, string> callback)
		{
			Main.instance.server.SetServerType (ServerType.SERVER_TYPE_SOCIAL);

			string ids = string.Empty;

			// Joins every friend's social id with commas and trims the trailing one; e.g. friends
			// a and b give a,b, and an empty list gives an empty string.
			foreach(BaseFriendData friend in FriendsManager.friendsList){
				ids += friend.SocialId + ",";
			}
			ids = ids.TrimEnd(',');

			Query query = GetFilterQuery (GetId (), ACTION_GET_FILTER, type, ids, count);
			Main.instance.server.SendRequest (query, callback);
		}

		protected static Query GetFilterQuery(string uid, string action, string type, string ids, int count)
		{
			Query query = new Query ();
			query.Add ("method", method, false);
			query.Add ("action", action, false);
			query.Add ("uid", uid, false);
			query.Add ("pids", ids, false);
			query.Add ("type", type, false);
			// The count is sent as a decimal string.
			query.Add ("count", count.ToString (), false);
			AddRequiredFieids (ref query);
			return query;
		}
	}
}
