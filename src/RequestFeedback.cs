/*
 * Builds and sends feedback requests to the social server: Check asks by the device's unique id,
 * and Set sends the player's text together with the current unlocked level id. Each public method
 * selects the social server before sending, and each builder adds the method, action and id, with
 * the required fields added last.
 */
using UnityEngine;
using System;
using TALTETRA;
using Newtonsoft.Json.Linq;
using Garmerel.Native.Crossplatform;

public class RequestFeedback: Request
{
	protected static string method = "mobile_feedback";

	public static void Check(Action<Request.ResponseStatus, string> callback)
	{
		Main.instance.server.SetServerType(ServerType.SERVER_TYPE_SOCIAL);
		Query query = GetCheckQuery(GetSocialID());
		Main.instance.server.SendRequest(query, callback);
	}

	protected static Query GetCheckQuery(string pid)
	{
		Query query = new Query();
		query.Add("method", method, false);
		query.Add("action", "check", false);
		query.Add("id", pid, false);
		AddRequiredFieids(ref query);
		return query;
	}

	public static void Set(string text, Action<Request.ResponseStatus, string> callback)
	{
		Main.instance.server.SetServerType(ServerType.SERVER_TYPE_SOCIAL);
		Query query = GetSetQuery(GetSocialID(), text, GetCurrentLvlID());
		Main.instance.server.SendRequest(query, callback);

	}

	protected static Query GetSetQuery(string pid, string text, string levelID)
	{
		Query query = new Query();
		query.Add("method", method, false);
		query.Add("action", "set", false);
		query.Add("id", pid, false);
		query.Add("level", levelID, false);
		// The free-form text is the only field added with the last flag set to true.
		query.Add("text", text, true);
		AddRequiredFieids(ref query);
		return query;
	}

	protected static string GetSocialID()
	{
		return SharedPrefs.UniqueId;
	}

	protected static string GetCurrentLvlID()
	{
		return UserData.instance.CurrentUnlockedLevel.id.ToString();
	}

}
