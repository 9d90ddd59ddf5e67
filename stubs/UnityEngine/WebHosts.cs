// Stand-in for the device's network reach: the game's own server hosts (*.example) go to GAME_SERVER on this machine; nothing else leaves it.
using System;
using System.Net;
using System.Net.Http;

namespace UnityEngine
{
    public static class WebHosts
    {
        public const string OfflineError = "Cannot connect to destination host";
        public static readonly HttpClient Client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };

        // Returns the address to call, or null (with the error) when the request may not leave the device.
        public static Uri Resolve(string url, out string error)
        {
            error = null;
            if (!Uri.TryCreate(url, UriKind.Absolute, out Uri uri) || (uri.Scheme != "http" && uri.Scheme != "https"))
            {
                error = "Malformed URL: " + url;
                return null;
            }
            if (uri.IsLoopback) return uri;
            if (uri.Host.EndsWith(".example", StringComparison.OrdinalIgnoreCase))
            {
                string server = Environment.GetEnvironmentVariable("GAME_SERVER");
                if (!string.IsNullOrEmpty(server) && Uri.TryCreate(server, UriKind.Absolute, out Uri baseUri) && baseUri.IsLoopback)
                    return new Uri(baseUri.AbsoluteUri.TrimEnd('/') + uri.PathAndQuery);
            }
            error = OfflineError;
            return null;
        }

        // Unity's wording for an HTTP failure status, e.g. "404 Not Found".
        public static string StatusError(HttpStatusCode code, string reason) =>
            (int)code + " " + (string.IsNullOrEmpty(reason) ? code.ToString() : reason);
    }
}
