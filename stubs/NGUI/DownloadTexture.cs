// Stand-in for NGUI's example script DownloadTexture: downloads the image at `url` and shows it on the UITexture of its object.
using System.Collections;
using UnityEngine;

[RequireComponent(typeof(UITexture))]
public class DownloadTexture : MonoBehaviour
{
    public string url = "";
    public bool pixelPerfect = true;

    IEnumerator Start()
    {
        if (string.IsNullOrEmpty(url)) yield break;
        WWW www = new WWW(url);
        yield return www;
        Texture2D tex = string.IsNullOrEmpty(www.error) ? www.texture : null;
        www.Dispose();
        if (tex == null) yield break;
        UITexture ut = GetComponent<UITexture>();
        ut.mainTexture = tex;
        if (pixelPerfect) ut.MakePixelPerfect();
    }
}
