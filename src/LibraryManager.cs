using System;
using System.Collections;
using System.IO;
using Newtonsoft.Json.Linq;
using UnityEngine;

/// <summary>
/// Fills LibraryList from the content catalogue: the one cached from the last update, else the one
/// shipped in Resources; UpdateLibrary downloads a newer one from the server and caches it.
/// </summary>
public class LibraryManager : MonoBehaviour
{
    private const string RESOURCE_PATH = "catalogue";
    private const string CACHE_FILE = "catalogue.json";

    private static LibraryManager _instance;

    public static LibraryManager instance
    {
        get
        {
            if (_instance == null)
            {
                GameObject go = new GameObject("LibraryManager");
                DontDestroyOnLoad(go);
                _instance = go.AddComponent<LibraryManager>();
            }
            return _instance;
        }
    }

    private static string cachePath
    {
        get { return Path.Combine(Application.persistentDataPath, CACHE_FILE); }
    }

    public void CreateLibrary(Action callback)
    {
        LoadLocal();
        if (callback != null)
            callback();
    }

    /// <summary>
    /// Without an address the current catalogue stays; a failed download or a broken catalogue
    /// leaves the local one loaded. The callback runs in every case.
    /// </summary>
    public void UpdateLibrary(string url, Action callback)
    {
        if (string.IsNullOrEmpty(url))
        {
            if (callback != null)
                callback();
            return;
        }
        StartCoroutine(Download(url, callback));
    }

    private IEnumerator Download(string url, Action callback)
    {
        WWW www = new WWW(url);
        yield return www;

        if (string.IsNullOrEmpty(www.error) && TryLoad(www.text))
        {
            Directory.CreateDirectory(Path.GetDirectoryName(cachePath));
            File.WriteAllText(cachePath, www.text);
        }
        else
        {
            Debug.Log("LibraryManager: library update failed: " + www.error);
            LoadLocal();
        }

        if (callback != null)
            callback();
    }

    private void LoadLocal()
    {
        if (File.Exists(cachePath) && TryLoad(File.ReadAllText(cachePath)))
            return;

        TextAsset asset = Resources.Load<TextAsset>(RESOURCE_PATH);
        if (asset == null || !TryLoad(asset.text))
            Debug.LogError("LibraryManager: no catalogue in Resources/" + RESOURCE_PATH);
    }

    private bool TryLoad(string text)
    {
        if (string.IsNullOrEmpty(text))
            return false;
        try
        {
            LibraryList.instance.Load(JToken.Parse(text));
            return true;
        }
        catch (Exception e)
        {
            Debug.LogError("LibraryManager: catalogue not loaded: " + e.Message);
            return false;
        }
    }
}
