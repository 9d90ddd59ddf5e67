/*
 * Collects request fields once into three forms: a WWWForm for posting, a dictionary for signing
 * and a query string for logging. Each value is cleaned the same way for all three.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace TALTETRA {
    public class Query
    {
        private WWWForm form;
        private Dictionary<string, string> dict;
        private string query;

        public Query()
        {
            form     = new WWWForm();
            dict     = new Dictionary<string, string>();
            query    = string.Empty;
        }

        /// <summary>
        /// The first value for a name wins, and later ones are ignored with a warning. Null becomes
        /// empty. Normal values lose spaces, \n and \r, while feedback values turn \n into " ." and
        /// keep spaces and \r.
        /// </summary>
        public void Add(string name, string value, bool forFeedback = false)
        {
            if (dict.ContainsKey(name))
            {
                Debug.LogWarning(string.Format("Duplicated query item: {0}={1}", name, value));
                return;
            }

            if (value == null)
                value = string.Empty;

            // Жесткий костыль №1
            value = value.Replace("&", "%26");

            if (forFeedback == false)
            {
                value = value.Replace(" ", string.Empty);
                value = value.Replace("\n", string.Empty);
                value = value.Replace("\r", string.Empty);
            } else
            {
                value = value.Replace("\n", " .");
            }

            form.AddField(name, value);
            dict.Add(name, value);
            query += name + "=" + value + "&";
        }

        public WWWForm GetForm()
        {
            return form;
        }

        public Dictionary<string, string> GetDict()
        {
            return dict;
        }

        /// <summary>
        /// Example: a=1 and b="x y" give "?a=1&amp;b=xy". Needs at least one Add first, because on
        /// an empty query Remove(-1, 1) throws.
        /// </summary>
        public string GetString()
        {
            return "?" + query.Remove(query.Length - 1, 1);
        }
    }
}
