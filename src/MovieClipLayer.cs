using System.Collections.Generic;

/// <summary>
/// One timeline layer of a MovieClip: on each frame it shows the objects of the keyframe that
/// covers the frame, moved along the tween to the next keyframe, and hides the others.
/// </summary>
public class MovieClipLayer
{
	public AnimLayer data { get; private set; }
	public MovieClip parent { get; private set; }
	public PFTween tween { get; private set; }
	public List<LayerObject> objects { get; private set; }

	private readonly Dictionary<string, LayerObject> objectsByKey = new Dictionary<string, LayerObject>();

	public MovieClipLayer(MovieClip parent, AnimLayer data)
	{
		this.parent = parent;
		this.data = data;
		objects = new List<LayerObject>();
	}

	public void GotoFrame(int frameIndex)
	{
		Frame frame = FindFrame(frameIndex);
		tween = null;
		if (frame != null && frame.tween != null && frame.objects.Count > 0)
		{
			Frame next = FindNextFrame(frame);
			if (next != null && next.objects.Count > 0)
			{
				PFTween frameTween = new PFTween(frame, next, parent.data);
				// The keyframe itself is drawn as it is; only the frames between are tweened.
				if (frameTween.InTween(frameIndex))
				{
					tween = frameTween;
				}
			}
		}

		HashSet<LayerObject> shown = new HashSet<LayerObject>();
		if (frame != null)
		{
			foreach (FrameObject source in frame.objects)
			{
				FrameObject obj = tween != null ? tween.GetObjectOnFrame(frameIndex) : source;
				string key = source.name + "_" + source.reference;
				LayerObject layerObject;
				if (objectsByKey.TryGetValue(key, out layerObject))
				{
					layerObject.Update(frame, obj, frameIndex);
					if (tween != null)
					{
						layerObject.SetTransform(layerObject.go, obj, layerObject.FindLibraryData(obj.reference));
					}
				}
				else
				{
					layerObject = new LayerObject(this, frame, obj, frameIndex);
					objectsByKey[key] = layerObject;
					objects.Add(layerObject);
				}
				shown.Add(layerObject);
			}
		}

		foreach (LayerObject layerObject in objects)
		{
			if (layerObject.go != null)
			{
				layerObject.go.SetActive(shown.Contains(layerObject));
			}
		}
	}

	private Frame FindFrame(int frameIndex)
	{
		foreach (Frame frame in data.frames)
		{
			if (frame.index <= frameIndex && frameIndex < frame.index + System.Math.Max(1, frame.duration))
				return frame;
		}
		return null;
	}

	private Frame FindNextFrame(Frame frame)
	{
		Frame next = null;
		foreach (Frame candidate in data.frames)
		{
			if (candidate.index > frame.index && (next == null || candidate.index < next.index))
				next = candidate;
		}
		return next;
	}
}
