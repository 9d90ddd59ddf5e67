/*
 * Each time the object is enabled, shows a spinner prefab, downloads an image from url and
 * displays it through the Image's overrideSprite. The spinner is removed on every exit path.
 */
using System.Collections;
using UnityEngine;

[RequireComponent(typeof(UnityEngine.UI.Image))]
public class DownLoadTextureTopImage : MonoBehaviour
{
    public string url = string.Empty;
    public UnityEngine.UI.Image defaultAvatar;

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
            loader = PrefabHelper.InstantiatePrefab("Friends/LoaderPrefab", gameObject);
            loader.transform.localPosition = Vector3.zero;
            loader.transform.localScale = new Vector3(100, 100, 1f);
        }
        
        // A url of "Null", null or the stub avatar skips the download and leaves the Image
        // unchanged.
        if (url == "Null" || url == null || url.Contains("stub_50x50.gif"))
        {
            Destroy(loader);
            loader = null;
            yield break;
        }
        
        WWW www = new WWW(url);
        yield return www;

        if (!string.IsNullOrEmpty(www.error))
        {
            Destroy(loader);
            loader = null;
            yield break;
        }

        // A texture from an earlier enable is destroyed before the new one replaces it.
        if (mTex != null)
        {
            Destroy(mTex);
        }
        var src = www.texture;
        // Copies the download into a new texture of the same size and format without mipmaps, then
        // destroys WWW's own copy; mTex is kept so OnDestroy can free it.
        mTex = new Texture2D(src.width, src.height, src.format, false);
        Destroy(src);
        www.LoadImageIntoTexture(mTex);
        if (mTex != null)
        {
            UnityEngine.UI.Image avatar = GetComponent<UnityEngine.UI.Image>();
            avatar.overrideSprite = Sprite.Create(mTex, new Rect (0, 0, mTex.width, mTex.height), new Vector2(.5f, .5f));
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
