/*
 * Interpolates linearly between the first objects of two keyframes. The constructor precomputes
 * the position delta, rotating around the anchor the same way LayerObject.SetPosition does.
 * GetObjectOnFrame returns a new FrameObject whose x and y are offsets, which SetPosition then
 * adds to the start position.
 */
using UnityEngine;

public class PFTween
{
	public Frame from;
	public Frame to;
	public Library lib;
	public FrameObject fromObj;
	public FrameObject toObj;
	private float positionXLength;
	private float positionYLength;

	public PFTween(Frame from, Frame to, Library lib)
	{
		this.from = from;
		this.to = to;
		this.lib = lib;
		// Only the first object of each frame is used; an empty frame throws.
		fromObj = from.objects[0];
		toObj = to.objects[0];


		Vector3 pivot = new Vector3(fromObj.anchorX, -fromObj.anchorY, 0);
		Vector3 pos = new Vector3(fromObj.x, -fromObj.y, 0);

		if (fromObj.rotation != toObj.rotation)
		{
			pivot.Scale(new Vector3(toObj.scaleX, toObj.scaleY, 1));
			
			pivot = LayerObject.RotateAroundPivot(pivot + pos, pos, -fromObj.rotation);

			pos = LayerObject.RotateAroundPivot(pos, pivot, fromObj.rotation - toObj.rotation);
		}
		// The delta runs from the possibly rotated start point to the end point, in Y-up space.
		positionXLength = toObj.x - (pos.x);
		positionYLength = (- toObj.y) - pos.y;
	}

	public bool InTween(int frameIndex)
	{
		// Both keyframes are excluded.
		return frameIndex > from.index && frameIndex < to.index;
	}

	public FrameObject GetObjectOnFrame(int frameIndex)
	{
		FrameObject obj = new FrameObject();

		obj.name = fromObj.name;
		obj.reference = fromObj.reference;
		obj.anchorX = fromObj.anchorX;
		obj.anchorY = fromObj.anchorY;
		obj.visible = fromObj.visible;

		// From index 10 to 20, frame 15 gives a time of 0.5.
		float time = (float)(frameIndex - from.index) / (to.index - from.index);

		obj.scaleX = fromObj.scaleX + (toObj.scaleX - fromObj.scaleX) * time;
		obj.scaleY = fromObj.scaleY + (toObj.scaleY - fromObj.scaleY) * time;
		obj.rotation = fromObj.rotation + (toObj.rotation - fromObj.rotation) * time;
		obj.x = positionXLength * time;
		// Y is negated back to the source's downward convention.
		obj.y = -positionYLength * time;

		obj.colorTransform = new ColorTransform();
		float fromAlpha = fromObj.colorTransform.colorAlphaPercent;
		float toAlpha = toObj.colorTransform.colorAlphaPercent;
		obj.colorTransform.colorAlphaPercent = fromAlpha + (toAlpha - fromAlpha) * time;
		return obj;
	}
}
