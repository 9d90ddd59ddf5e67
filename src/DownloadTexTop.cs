/*
 * On each enable, shows a spinner and downloads url into an NGUI UITexture, using a fresh copy of
 * the downloaded texture. It shows defaultAvatar instead when url is empty, null, "Null" or the
 * stub avatar, or when the request fails.
 */
using System.Collections;
using UnityEngine;

[RequireComponent(typeof(UITexture))]
public class DownloadTexTop : MonoBehaviour
{
    public string url = string.Empty;
    public Texture defaultAvatar;

    private Texture2D mTex;
    private GameObject loader;

    private void OnEnable()
    {
        StartCoroutine (Load());
    }

    private IEnumerator Load()
    {
        if (loader == null)
        {
            loader = PrefabHelper.InstantiatePrefab("Loader/LoaderPrefab", gameObject);
            loader.transform.localPosition = Vector3.zero;
        }
        
        // Both the skipped case here and the failed case below assign defaultAvatar before
        // removing the spinner.
        if (string.IsNullOrEmpty(url) || url == "Null" || url == null || url.Contains("stub_50x50.gif"))
        {
            UITexture texture = GetComponent<UITexture>();
            texture.mainTexture = defaultAvatar;
            Destroy(loader);
            loader = null;
            yield break;
        }
        
        WWW www = new WWW(url);
        yield return www;

        if (!string.IsNullOrEmpty(www.error))
        {
            UITexture texture = GetComponent<UITexture>();
            texture.mainTexture = defaultAvatar;
            Destroy(loader);
            loader = null;
            yield break;
        }
        
        // The previous download's texture is destroyed first; the new one is owned by this
        // component and freed in OnDestroy.
        if (mTex != null)
        {
            Destroy(mTex);
        }
        var src = www.texture;
        // Created without mipmaps; LoadImageIntoTexture fills it after WWW's temporary texture is
        // destroyed.
        mTex = new Texture2D(src.width, src.height, src.format, false);
        Destroy(src);
        www.LoadImageIntoTexture(mTex);
        if (mTex != null)
        {
            UITexture texture = GetComponent<UITexture>();
            texture.mainTexture = mTex;
        }
        Destroy(loader);
        loader = null;
        www.Dispose();
    }

    private void OnDestroy()
    {
        if (mTex != null)
        {
            Destroy(mTex);
        }
    }
}
