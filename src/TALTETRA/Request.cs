/*
 * Base for signed server requests. Subclasses add their own fields to a Query, then call
 * AddRequiredFieids last, which appends the common fields and a sig covering everything added so
 * far. Helpers expose platform values from SettingsManager.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using Garmerel.Native.Crossplatform;

namespace TALTETRA
{
    
    public class Request
    {
        #region INTERFACES

        #endregion

        /// <summary>
        /// Общие поля для каждого запроса к серверу
        /// </summary>
        protected static void AddRequiredFieids(ref Query query)
        {
            // session is sent only when nonzero. sig must stay the last field: it signs only
            // fields already in the query, so anything added later goes unsigned.
            query.Add("mobile", "1");
            query.Add("format", "json");
            if (UserData.instance.session != 0) 
                query.Add("session", UserData.instance.session.ToString());
            query.Add("v", "4");
            query.Add("time", PFExtensions.PFExtension.GetTimestamp().ToString());
            query.Add("sig", GetSignature(query.GetDict()));
        }

        /// <summary>
        /// Joins key=value pairs in ordinal order with no separator, appends SERVER_SIGNATURE and
        /// returns the MD5 as 32 lowercase hex digits. Example: {v=4, mobile=1} hashes
        /// "mobile=1v=4" followed by that string. Values are signed after Query's cleaning, exactly
        /// as sent.
        /// </summary>
        private static string GetSignature(Dictionary<string, string> queryDict)
        {
            string signature = string.Empty;

            string[] buffer = new string[queryDict.Count];
            int i = 0;
            foreach (KeyValuePair<string, string> pair in queryDict) {
                buffer[i] = pair.Key + "=" + pair.Value;
                i++;
            }

            Array.Sort(buffer, StringComparer.Ordinal);
            foreach (string pair in buffer) signature += pair;

            signature += SERVER_SIGNATURE;

            MD5 md5 = MD5.Create();
            byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes(signature));
 
            StringBuilder sb = new StringBuilder();
            for (i = 0; i < hash.Length; i++){
                sb.Append(hash[i].ToString("x2"));
            }

            signature = sb.ToString();
            return signature;
        }

        protected static string GetPlatformId()
        {
            string platformId = SettingsManager.GetId();
            return platformId;
        }
        
        protected static string GetPlatform()
        {
            string platform = SettingsManager.GetPlatform();
            return platform;
        }

        /// <summary>
        /// Any platform other than "ok" reports "vk".
        /// </summary>
        public static string CurrentPlatform { get { return SettingsManager.IsPlatform("ok")?"ok":"vk"; } }

        private static string SERVER_SIGNATURE {
            get {
                return (SettingsManager.IsPlatform("ok")) ? "OK_SERVER_SIGNATURE_PLACEHOLDER" : "VK_SERVER_SIGNATURE_PLACEHOLDER";
            }
        } 

        /// <summary>
        /// Server callbacks get READY with the body on success, and ERROR with a message or null
        /// otherwise.
        /// </summary>
        public enum ResponseStatus
        {
            READY  = 0,
            ERROR  = 1,
            // Callers spell success in several ways; each names READY.
            OK = READY, Ok = READY, SUCCESS = READY, Success = READY, COMPLETE = READY,
        }
    }
}
