// Stand-in for UnityEngine.AssetBundle, AssetBundleRequest and Caching (downloaded bundles kept in the data folder).
// A bundle's data here is JSON: {"assets":[{"name":"statue","type":"GameObject","view":"MovieClipController"},
//   {"name":"levelBG_1","type":"Texture2D","width":1024,"height":768},{"name":"anim.bytes","type":"TextAsset","text":"..."}]}
// "view" is a view file's text (see Resources); a Texture2D is a blank of that size.
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    public class AssetBundle : Object
    {
        readonly Dictionary<string, JObject> entries = new Dictionary<string, JObject>(StringComparer.OrdinalIgnoreCase);
        readonly Dictionary<string, Object> loaded = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);
        bool unloaded;

        internal static AssetBundle FromBytes(string url, byte[] data)
        {
            AssetBundle b = new AssetBundle { name = Path.GetFileNameWithoutExtension(new Uri(url).AbsolutePath) };
            JObject root;
            try { root = JObject.Parse(Encoding.UTF8.GetString(data)); }
            catch (Exception e) { Debug.LogError("Failed to decompress data for the AssetBundle '" + url + "': " + e.Message); return null; }
            if (root["assets"] is JArray list)
                foreach (JObject a in list) b.entries[(string)a["name"]] = a;
            return b;
        }

        public bool Contains(string name) => !unloaded && name != null && entries.ContainsKey(name);

        Object LoadAsset(string name, Type type)
        {
            if (!Contains(name)) return null;
            if (!loaded.TryGetValue(name, out Object asset) || asset == null)
                loaded[name] = asset = Make(entries[name]);
            return asset != null && type.IsInstanceOfType(asset) ? asset : null;
        }

        public AssetBundleRequest LoadAssetAsync(string name, Type type)
        {
            AssetBundleRequest r = new AssetBundleRequest { asset = LoadAsset(name, type) };
            // Already complete when it is returned, whereas Unity finishes an asynchronous load on
            // a later frame.
            r.Finish();
            return r;
        }

        static Object Make(JObject a)
        {
            string n = (string)a["name"];
            switch ((string)a["type"])
            {
                case "GameObject":
                    return Resources.BuildView(n, (string)a["view"] ?? "");
                case "Texture2D":
                    return new Texture2D((int?)a["width"] ?? 2, (int?)a["height"] ?? 2) { name = n };
                case "TextAsset":
                    return new TextAsset((string)a["text"] ?? "") { name = n };
                default:
                    Debug.LogError("AssetBundle: unknown asset type " + a["type"] + " for " + n);
                    return null;
            }
        }

        // unloadAllLoadedObjects also destroys what was loaded from the bundle.
        public void Unload(bool unloadAllLoadedObjects)
        {
            if (unloadAllLoadedObjects)
                foreach (Object o in loaded.Values) if (o != null) DestroyImmediate(o);
            loaded.Clear();
            unloaded = true;
        }
    }

    public class AssetBundleRequest : AsyncOperation
    {
        public Object asset { get; internal set; }
    }

    public static class Caching
    {
        static string Folder => Path.Combine(Application.persistentDataPath, "UnityCache");

        /// <summary>
        /// Always true here, whereas Unity gives false until its cache system is ready.
        /// </summary>
        public static bool ready => true;

        internal static string VersionKey(int version) => Hash128.Parse(((uint)version).ToString("x")).ToString();
        internal static string PathOf(string url, string version)
        {
            byte[] h = SHA1.HashData(Encoding.UTF8.GetBytes(url));
            return Path.Combine(Folder, Convert.ToHexString(h).ToLowerInvariant(), version);
        }

        public static bool IsVersionCached(string url, Hash128 hash) => File.Exists(PathOf(url, hash.ToString()));

        public static bool ClearCache()
        {
            try { if (Directory.Exists(Folder)) Directory.Delete(Folder, true); return true; }
            catch (IOException) { return false; }
        }

        internal static uint Crc32(byte[] data)
        {
            uint crc = 0xFFFFFFFF;
            foreach (byte b in data)
            {
                crc ^= b;
                for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1;
            }
            return ~crc;
        }
    }
}
