/*
 * On start, downloads url and shows it as a centered sprite on the SpriteRenderer. It falls back
 * to defaultImage when url is null or "Null" or when the request fails.
 */
using System.Collections;
using UnityEngine;

[RequireComponent(typeof(SpriteRenderer))]
public class DownloadSpriteFromTexture : MonoBehaviour
{
    public string url = "http://www.yourwebsite.com/logo.png";
    public Vector2 size;
    public Sprite defaultImage;

    private Texture2D _tex;

    private IEnumerator Start()
    {
        var sr = GetComponent<SpriteRenderer>();

        if (url == "Null" || url == null)
        {
            sr.sprite = defaultImage;
            yield break;
        }

        var www = new WWW(url);
        yield return www;

        if (!string.IsNullOrEmpty(www.error))
        {
            sr.sprite = defaultImage;
            // Only the failed-download fallback is shrunk, e.g. a scale of 1 becomes 0.7.
            sr.transform.localScale *= 0.7f;
            www.Dispose();
            yield break;
        }

        var src = www.texture;
        _tex = new Texture2D(src.width, src.height, src.format, false);
        Destroy(src);
        www.LoadImageIntoTexture(_tex);
        if (_tex != null)
        {
            // Pixels per unit is 1, so a 64-pixel-wide image spans 64 world units.
            sr.sprite = Sprite.Create(_tex, new Rect(0, 0, _tex.width, _tex.height), new Vector2(0.5f, 0.5f), 1f);
        }
        www.Dispose();
    }

   

    private void OnDestroy()
    {
        if (_tex != null)
        {
            Destroy(_tex);
        }
    }
}
