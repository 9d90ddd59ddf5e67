/*
 * Downloads Unity asset bundles and keeps them in a static table keyed by URL plus version. Each
 * new bundle is also registered with the SWF player's root BuiltinResourceLoader, whose list
 * IsSwfAvailableInBundles searches. DownloadAssetBundle waits for the cache, reuses a stored
 * bundle or downloads one, loads the named asset and passes it to the callback. GetAssetBundle and
 * UnloadAssetBundle read and drop entries in the same table. LoadDLC only fetches a bundle into
 * the cache and records its id in a small file, which GetLastLoadedDLC reads back.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using pumpkin.display;
using pumpkin.swf;
using pumpkin.tween;
using UnityEngine;

public class DLCManager
{
    /// <summary>
    /// Pairs a loaded bundle with the URL and version that form its key; assetBundle is set after
    /// construction and cleared on unload.
    /// </summary>
    private class AssetBundleReference
    {
        public AssetBundle assetBundle = null;
        public int version = 0;
        public string url = null;

        public AssetBundleReference(string urlIn, int VersioIn)
        {
            url = urlIn;
            version = VersioIn;
        }
    }

    private static Dictionary<string, AssetBundleReference> assetBundleRefs = new Dictionary<string, AssetBundleReference>();
    /// <summary>
    /// Set only when a download fails and no stored bundle exists for the key; nothing in this
    /// class sets it back to false.
    /// </summary>
    public static bool hasErrorDownloadBundle = false;

    private static readonly List<string> excludedSpritePrefix = new List<string>()
    {
        "img",
        "ico",
        "levelBG_"
    };

   

    public static AssetBundle GetAssetBundle(string url, int version)
    {
        string key = url + version.ToString();
        AssetBundleReference assetBundleRef;

        if (assetBundleRefs.TryGetValue(key, out assetBundleRef))
            return assetBundleRef.assetBundle;
        else
            return null;
    }

    public static IEnumerator DownloadAssetBundle(string url, int version, string name, BundleLibItem libItem, Action<UnityEngine.Object, BundleLibItem> callback)
    {
        while (!Caching.ready)
        {
            Debug.Log("Caching not ready");
            yield return null;
        }

        UnityEngine.Object result = null;
        string key = url + version.ToString();
        if (assetBundleRefs.ContainsKey(key))
        {
            Debug.Log("Asset bundle already contain key");
            AssetBundleReference bundleRef = assetBundleRefs[key];
            // For a bundle already in the table, the callback fires with request.asset before the
            // request is yielded.
            AssetBundleRequest request = bundleRef.assetBundle.LoadAssetAsync(name, typeof(UnityEngine.Object));

            result = request.asset;
            callback(result, libItem);
            yield return request;
        }
        else
        {
            using (WWW www = WWW.LoadFromCacheOrDownload(url, version))
            {
                yield return www;
                if (www.error != null)
                {
                    Debug.LogWarning("LOAD CACHE WARNING: " + name + ": " + www.error);

                    // The table is checked again because other coroutines share it and may have
                    // stored this key during the download wait above.
                    if (assetBundleRefs.ContainsKey(key))
                    {
                        AssetBundleReference bundleRef = assetBundleRefs[key];
                        AssetBundleRequest request = bundleRef.assetBundle.LoadAssetAsync(name, typeof(UnityEngine.Object));
                        yield return request;
                        result = request.asset;
                    }
                    else
                    {
                        hasErrorDownloadBundle = true;
                        result = null;
                    }
                }
                else
                {
                    // Registers the new bundle with the player's loader before storing it under
                    // the key.
                    BuiltinResourceLoader loader = MovieClipPlayer.rootResourceLoader as BuiltinResourceLoader;
                    loader.addAssetBundle(www.assetBundle);

                    AssetBundleReference bundleRef = new AssetBundleReference(url, version);
                    bundleRef.assetBundle = www.assetBundle;
                    assetBundleRefs.Add(key, bundleRef);

                    AssetBundleRequest request = bundleRef.assetBundle.LoadAssetAsync(name, typeof(UnityEngine.Object));
                    yield return request;

                    Debug.Log("request.asset name: "+request.asset.name);

                    result = request.asset;
                }
            }

            // Runs after the using block for both outcomes; if the download failed and no stored
            // bundle exists, the callback receives null.
            callback(result, libItem);
        }
    }

    public static void UnloadAssetBundle(string url, int version, bool unloadAllObjects)
    {
        BuiltinResourceLoader loader = MovieClipPlayer.rootResourceLoader as BuiltinResourceLoader;

        string key = url + version.ToString();
        AssetBundleReference bundleRef;

        if (assetBundleRefs.TryGetValue(key, out bundleRef))
        {
            // Detaches the bundle from the loader and unloads it, and with unloadAllObjects also
            // destroys assets loaded from it. It then removes the entry so a later download for
            // the same key starts fresh.
            loader.removeAssetBundle(bundleRef.assetBundle);
            bundleRef.assetBundle.Unload(unloadAllObjects);
            bundleRef.assetBundle = null;
            assetBundleRefs.Remove(key);
        }
    }

    public static void UnloadAllAssets()
    {
        BuiltinResourceLoader loader = MovieClipPlayer.rootResourceLoader as BuiltinResourceLoader;

        // Walks from the end so that, if removal shrinks loader.bundles, no entry is skipped;
        // assetBundleRefs and the bundles themselves are left as they are.
        for (int i = loader.bundles.Count - 1; i >= 0; i--)
        {
            loader.removeAssetBundle(loader.bundles[i]);
        }
    }

    public static bool IsSwfAvailableInBundles(string animName)
    {
        BuiltinResourceLoader loader = MovieClipPlayer.rootResourceLoader as BuiltinResourceLoader;
        if(loader != null)
        {
            foreach (AssetBundle bundle in loader.bundles)
            {
                // Looks for the animation name with a ".bytes" suffix, e.g. "intro" matches
                // "intro.bytes".
                if(bundle.Contains(animName + ".bytes"))
                {
                    return true;
                }
            }
        }

        return false;
    }

    private static string GetFilePath()
    {
        string path = FileManager.GetPersistentDataPath() + "/UserData/BundleData";
        return path;
    }

    public static int GetLastLoadedDLC()
    {
        string path = GetFilePath();
        
        // A missing file is first written with the default 2, so the read below has content to
        // parse; Convert.ToInt32 throws FormatException on text that is not a whole number.
        if(!FileManager.GetFileExists(path))
        {
            WriteLastLoadedDLC(2);
        }
        
        string content = FileManager.GetFileContents(path);
        
        int result = Convert.ToInt32(content);
        
        return result;
    }

    public static void WriteLastLoadedDLC(int index)
    {
        string path = GetFilePath();
        
        // Any exception from CreateFile is swallowed so SetFileContents below still runs.
        try
        {
            FileManager.CreateFile(path);
        }
        catch(Exception e)
        {

        }

        FileManager.SetFileContents(path, index.ToString());
    }

    public static IEnumerator LoadDLC(BundleLibItem bundle, Action<float> OnProgress = null)
    {
        while (!Caching.ready)
        {
            yield return null;
        }

        // Uses cache version 0 with the item's CRC parsed from text, and uint.Parse throws on a
        // non-numeric crc. Progress is reported once before the wait and as 1 after success.
        using (WWW www = WWW.LoadFromCacheOrDownload(bundle.url, 0, uint.Parse(bundle.crc)))
        {
            if (OnProgress != null)
                OnProgress(www.progress);
            yield return www;
            // A download error is thrown out of the coroutine, so the final progress report and
            // the id write below are skipped.
            if (www.error != null)
                throw new Exception(www.error);
        }

        if (OnProgress != null)
            OnProgress(1);

        WriteLastLoadedDLC(bundle.id);
    }
}
