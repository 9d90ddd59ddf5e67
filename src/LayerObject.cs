/*
 * Places one instance of a library symbol on a movie-clip layer and keeps it in step with the
 * timeline. Each Update refreshes alpha and sorting order. The GameObject content and the
 * transform are rebuilt only when the frame index changes. Image symbols get a tk2dSprite, which
 * is swapped in place on later frames. Any other symbol type gets a nested MovieClip component.
 * Alpha is multiplied down the parent chain, so nested clips fade along with the objects that own
 * them.
 */
using UnityEngine;

[System.Serializable]
public class LayerObject
{
	/// <summary>
	/// The owning layer; its parent clip supplies the transform parent, sorting order, layer name
	/// and root dictionaries.
	/// </summary>
	private MovieClipLayer layer;
	public GameObject go { get; private set; }
	public MovieClip mc { get; private set; }
	public tk2dSprite sprite;
	public FrameObject frameObject { get; private set; }
	/// <summary>
	/// With lastIndex, this is the frame span of the current keyframe; index 4 with duration 3
	/// gives 4 and 7.
	/// </summary>
	public int firstIndex;
	public int lastIndex;
	/// <summary>
	/// The name of the image symbol last shown, so that CreateImage can skip rebuilding when it has
	/// not changed.
	/// </summary>
	private string lastLibName;
	public LayerObject parent { get; set; }
	/// <summary>
	/// This object's own alpha (0–1); objects nested under it multiply it into their sprite alpha
	/// in SetColor.
	/// </summary>
	public float alpha;
	/// <summary>
	/// Starts at -1 so that the first Update never matches a real frame index and always builds
	/// content.
	/// </summary>
	public int currentFrame = -1;

	public LayerObject (MovieClipLayer layer, Frame frame, FrameObject obj, int frameIndex)
	{
		this.layer = layer;
		// The object that owns the clip holding this layer; it is null for top-level clips, which
		// ends the alpha chain.
		parent = layer.parent.parentObj;
		alpha = 1;
		Update (frame, obj, frameIndex);
	}

	public void Update (Frame frame, FrameObject obj, int frameIndex)
	{
		
		// Alpha, color and sorting are refreshed before the frame check, so they still apply when
		// the frame is unchanged.
		alpha = obj.colorTransform.colorAlphaPercent / 100f;
		SetColor (obj.colorTransform);
		SetSortingOrder (layer.parent.sortingOrder);
		if (this.currentFrame == frame.index)
		{
			return;
		}
		this.currentFrame = frame.index;
		this.frameObject = obj;
		// The dictionary indexer throws KeyNotFoundException when the reference is not in the root
		// library.
		Library lib = FindLibraryData (obj.reference);
		firstIndex = frame.index;
		lastIndex = frame.index + frame.duration; 
		if (lib.type == Library.TYPE_IMAGE)
			CreateImage (lib);
		else
		{
			CreateMovieClip (lib);
		}
		// Runs after content creation, because go is created there on first use.
		SetTransform (go, obj, lib);
	}

	public Library FindLibraryData (string name)
	{
		return layer.parent.root.libraryDict [name];
	}

	private void CreateMovieClip (Library lib)
	{
		// The GameObject is created once and then reused across frames.
		if (go == null)
		{
			go = new GameObject ();
			go.name = frameObject.name;
			go.transform.parent = layer.parent.transform;
		}
		if (mc == null)
		{
			mc = go.AddComponent<MovieClip> ();
		}
		mc.data = lib;
		mc.name = frameObject.name;
		mc.reference = frameObject.reference;
		mc.sortingOrder = layer.parent.sortingOrder;
		mc.layerName = layer.parent.layerName;
		mc.root = layer.parent.root;
		// Links the nested clip's objects to this one, so their alpha chain includes this object.
		mc.parentObj = this;
	}

	private void CreateImage(Library lib)
	{
		// The same image as last time needs no sprite work.
		if (lib.name == lastLibName)
			return;
		// This is null when the root has no collection registered under the atlas name.
		tk2dSpriteCollectionData scd = GetSpriteCollectionData(lib.atlas);
		if (go == null)
		{
			go = new GameObject();
			go.name = frameObject.name;
			go.transform.parent = layer.parent.transform;
			sprite = tk2dSprite.AddComponent(go, scd, lib.name);
			sprite.MakePixelPerfect();
			// NameToLayer returns -1 for an unknown layer name.
			sprite.gameObject.layer = LayerMask.NameToLayer(layer.parent.layerName);
		}
		else {
			if (sprite == null)
			{
				sprite = tk2dSprite.AddComponent(go, scd, lib.name);
				sprite.MakePixelPerfect();
				sprite.gameObject.layer = LayerMask.NameToLayer(layer.parent.layerName);
			}
			else
				sprite.SetSprite(scd, lib.name);
		}
		
		sprite.SortingOrder = layer.parent.sortingOrder;
		SetColor(frameObject.colorTransform);
		// Flags the root to re-sort after the sprite changed.
		layer.parent.root.needSort = true;
		lastLibName = lib.name;
	}

	private tk2dSpriteCollectionData GetSpriteCollectionData (string name)
	{
		tk2dSpriteCollectionData scd;
		if (layer.parent.root.scdDict.TryGetValue (name, out scd))
			return scd;
		return null;
	}

	public void SetTransform (GameObject go, FrameObject obj, Library lib)
	{
		Transform goTransform = go.transform;
		Vector3 scale = new Vector3 (obj.scaleX, obj.scaleY, 1);
		goTransform.localScale = scale;

		// The anchor in Unity's Y-up space, with the source Y negated.
		Vector3 pivot = new Vector3 (obj.anchorX, -obj.anchorY, 0);

		// The localPosition this call leaves is replaced below, so only its rotation carries over.
		RotateAroundPivot (goTransform, pivot, -obj.rotation);
		Vector3 pos = SetPosition (layer.tween, pivot, obj);
		goTransform.localPosition = pos;
	}

	public void SetColor (ColorTransform colorTransform)
	{
		if (sprite != null)
		{
			// The alpha is multiplied up the parents: 50% here with a parent alpha of 0.5 gives
			// 0.25.
			float alpha = colorTransform.colorAlphaPercent / 100f;
				for(LayerObject obj = parent;obj!=null;obj = obj.parent){
					alpha*=obj.alpha;
				}
				Color clr = sprite.color;
				// Assigns only on change and keeps RGB.
				if(clr.a!=alpha){
			sprite.color = new Color(clr.r, clr.g, clr.b,alpha);
				}
		}
	}

	public void SetSortingOrder (int order)
	{
		// A nested clip takes precedence; the sprite is touched only when there is no clip.
		if (mc != null)
		{
			if (mc.sortingOrder != order)
				mc.sortingOrder = order;
		}
		else {
			if (sprite != null)
			{
				if(sprite.SortingOrder!=order)
				sprite.SortingOrder = order;
			}
		}
	}

	private Vector3 SetPosition(PFTween tween, Vector3 pivot, FrameObject obj)
	{
		Vector3 pos = Vector3.zero;
		if (tween != null)
		{
			FrameObject from = tween.fromObj;
			FrameObject to = tween.toObj;
			if (from.rotation != to.rotation)
			{
				// When rotation changes across the tween, the scaled anchor is rotated about the
				// start position, and the start is then rotated about that point by the rotation
				// delta.
				pos = new Vector3(from.x, -from.y, 0);
				pivot.Scale(new Vector3(obj.scaleX, obj.scaleY, 1));
				pivot = RotateAroundPivot(pivot + pos, pos, -from.rotation);
				pos = RotateAroundPivot(pos, pivot, from.rotation - obj.rotation) + new Vector3(obj.x, -obj.y, 0);
			}
			else
				pos = new Vector3(from.x + obj.x, -from.y - obj.y, 0); 
		}
		else
		{
			pos += new Vector3(obj.x, -obj.y, 0);
		}
		return pos;
	}

	public static void RotateAroundPivot(Transform transform, Vector3 pivot, float angle)
	{
		// Sets an absolute rotation rather than adding one, while keeping the pivot fixed in
		// place.
		transform.localPosition += transform.localRotation * pivot;
		Quaternion addMyAngle = Quaternion.AngleAxis(angle, Vector3.forward);
		transform.localRotation = addMyAngle;
		transform.localPosition -= addMyAngle * pivot;
	}

	public static Vector3 RotateAroundPivot(Vector3 point, Vector3 pivot, float angle)
	{
		// Degrees to radians, then a standard 2D rotation; point (1,0) about (0,0) by 90 gives
		// about (0,1).
		double ang = angle * (System.Math.PI / 180);
		double cos = System.Math.Cos(ang);
		double sin = System.Math.Sin(ang);
		float deltaX = (point.x - pivot.x);
		float deltaY = (point.y - pivot.y);
		float rotatedX = (float)(cos * deltaX - sin * deltaY + pivot.x);
		float rotatedY = (float)(sin * deltaX + cos * deltaY + pivot.y);
		// The two-argument constructor leaves Z at 0.
		return new Vector3(rotatedX , rotatedY);
	}
}
