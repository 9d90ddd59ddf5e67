using System;
using Newtonsoft.Json.Linq;
using PFExtensions;
using TALTETRA;

/// <summary>
/// Keeps the server clock as an offset from the device clock. Every server answer carries the
/// server time in response.system.time (unix seconds); a sync hands it over through
/// ProcessResponse, and Get asks the server for it.
/// </summary>
public static class ServerTimestampHandler
{
    /// <summary>
    /// Server time minus device time in seconds; 0 until a server time has arrived.
    /// </summary>
    public static int Delta { get; private set; }

    /// <summary>
    /// The current server time as a unix timestamp (device time while Delta is unknown).
    /// </summary>
    public static int Timestamp
    {
        get { return PFExtension.GetTimestamp() + Delta; }
    }

    public static DateTime ServerTime
    {
        get { return PFExtension.TimestampToDateTime(Timestamp); }
    }

    /// <summary>
    /// Asks the server's time; the callback gets READY once it is taken, otherwise ERROR.
    /// </summary>
    public static void Get(Action<Request.ResponseStatus> callback)
    {
        RequestTimestamp.Get(delegate (Request.ResponseStatus status, string response)
        {
            bool taken = ProcessResponse(status, response);
            if (callback != null)
                callback(taken ? Request.ResponseStatus.READY : Request.ResponseStatus.ERROR);
        });
    }

    /// <summary>
    /// Takes the server time from a server answer. Returns false for an error status, a body that
    /// is not JSON, an error answer or an answer without the time.
    /// </summary>
    public static bool ProcessResponse(Request.ResponseStatus status, string response)
    {
        if (status == Request.ResponseStatus.ERROR || string.IsNullOrEmpty(response))
            return false;

        int serverTime;
        try
        {
            JToken json = JToken.Parse(response);
            if (json.SelectToken("response.error") != null
                || !int.TryParse((string)json.SelectToken("response.system.time"), out serverTime))
                return false;
        }
        catch (Exception e)
        {
            UnityEngine.Debug.Log("ServerTimestampHandler: " + e.Message);
            return false;
        }

        Delta = serverTime - PFExtension.GetTimestamp();
        return true;
    }
}
