/*
 * Fills the required sprite-from-texture component with an image downloaded from url. It uses
 * defaultImage instead when url is null, equals "Null", contains stub_50x50.gif, or the download
 * reports an error. In every case the sprite is rebuilt with pixels per meter set from the main
 * camera zoom times the touch-zoom scale. After a successful download the sprite is scaled to fill
 * size. The downloaded texture is destroyed along with this component.
 */
using UnityEngine;
using System.Collections;

[RequireComponent(typeof(tk2dSpriteFromTexture))]
public class TK2DDownloadTexture : MonoBehaviour
{
	public Vector2 size;
	public string url = "http://www.yourwebsite.com/logo.png";
	public Texture defaultImage;

	Texture2D mTex;
	
	IEnumerator Start ()
	{
	
		if (url == "Null" || url == null || url.Contains("stub_50x50.gif"))
		{
			var spriteFromTexture  = GetComponent<tk2dSpriteFromTexture>();
			spriteFromTexture.texture = defaultImage;
			spriteFromTexture.spriteCollectionSize.pixelsPerMeter = GlobalSceneManager.instance.mainCamera.ZoomFactor * TouchZoom.scaleFactor; 
			spriteFromTexture.Create (spriteFromTexture.spriteCollectionSize, spriteFromTexture.texture, spriteFromTexture.anchor);
			yield break;
		}
		
		// Start runs as a coroutine, so the frame continues while the request is pending.
		var www = new WWW (url);
		// Wait for download to complete
		yield return www;
	
		// assign texture
		if (!string.IsNullOrEmpty(www.error))
		{

			var spriteFromTexture  = GetComponent<tk2dSpriteFromTexture>();
			spriteFromTexture.texture = defaultImage;
			spriteFromTexture.spriteCollectionSize.pixelsPerMeter = GlobalSceneManager.instance.mainCamera.ZoomFactor * TouchZoom.scaleFactor; 
			spriteFromTexture.Create (spriteFromTexture.spriteCollectionSize, spriteFromTexture.texture, spriteFromTexture.anchor);
			www.Dispose ();
			yield break;
		}
		mTex = www.texture;
		if (mTex != null) {
			var spriteFromTexture  = GetComponent<tk2dSpriteFromTexture>();
			spriteFromTexture.texture = mTex;
			spriteFromTexture.spriteCollectionSize.pixelsPerMeter = GlobalSceneManager.instance.mainCamera.ZoomFactor * TouchZoom.scaleFactor;
			// The texture must remain on the gpu after ungluing!
			// So we just call a function on the sprite renderer before releasing the WWW reference.
			spriteFromTexture.Create (spriteFromTexture.spriteCollectionSize, spriteFromTexture.texture, spriteFromTexture.anchor);
			
			
			tk2dSprite sprite = GetComponent<tk2dSprite>();
			if(sprite != null)
			{
				// The scale maps texture pixels to size, e.g. size 100x50 over a 200x200 texture
				// gives scale (0.5, 0.25, 1).
				float width_scale = this.size.x / mTex.width;
				float height_scale = this.size.y / mTex.height;
				
				sprite.scale = new Vector3(width_scale, height_scale, 1);
			}
		}
		
		www.Dispose();
	}
	
	void OnDestroy()
	{
		if (mTex!=null)
			Destroy(mTex);
	}
}
