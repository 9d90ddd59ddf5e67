// Stands in for the AppsFlyer attribution SDK (AppsFlyerSDK.AppsFlyer): it reports nothing anywhere and records what the game sends, in order.
using System.Collections.Generic;
using UnityEngine;

namespace AppsFlyerSDK
{
    public static class AppsFlyer
    {
        public class RecordedEvent
        {
            public string name;
            public Dictionary<string, string> values;
        }

        public static readonly List<RecordedEvent> events = new List<RecordedEvent>();
        public static string devKey { get; private set; }
        public static string appID { get; private set; }
        public static bool started { get; private set; }
        public static string customerUserId { get; private set; }
        public static string currencyCode { get; private set; }

        static AppsFlyer()
        {
            FrameLoop.Resetting += () =>
            {
                events.Clear();
                devKey = appID = customerUserId = currencyCode = null;
                started = false;
            };
        }

        public static void initSDK(string devKey, string appID)
        {
            AppsFlyer.devKey = devKey;
            AppsFlyer.appID = appID;
        }

        public static void startSDK()
        {
            started = devKey != null;
        }

        public static void setCustomerUserId(string id)
        {
            customerUserId = id;
        }

        public static void setCurrencyCode(string currencyCode)
        {
            AppsFlyer.currencyCode = currencyCode;
        }

        public static void sendEvent(string eventName, Dictionary<string, string> eventValues)
        {
            events.Add(new RecordedEvent { name = eventName, values = new Dictionary<string, string>(eventValues ?? new Dictionary<string, string>()) });
        }
    }
}
