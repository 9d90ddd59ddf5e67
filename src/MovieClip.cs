/*
 * Plays a library clip one frame per FixedUpdate step. Setting currentFrame renders that frame
 * through GotoFrame. GotoFrame creates one MovieClipLayer per distinct data layer name on first
 * visit, then forwards the frame index to it. Play, Stop and Pause recurse into nested clips found
 * on each layer's objects. The label overload of Play loops between two label indices.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using tk2dRuntime.TileMap;

public class MovieClip : MonoBehaviour {
	public Library data;
	/// <summary>
	/// The end frame for normal playback; Start sets it to totalFrames-1 for clip symbols.
	/// </summary>
	private int lastFrame;
	[SerializeField]
	private int _currentFrame=-1;
	public string reference;
	public int sortingOrder;
	public string layerName;
	public LayerObject parentObj { get; set; }
	public Dictionary<string, MovieClipLayer> layers = new Dictionary<string, MovieClipLayer>();
	[SerializeField]		
	private bool _isPlaying=true;
	private Action onCompleteCallback;
	/// <summary>
	/// True while looping between fromFrame and toFrame.
	/// </summary>
	private bool playCircle;
	private int fromFrame;
	private int toFrame;
	public MovieClipRoot root;

	public void Play()
	{
		playCircle = false;
		_isPlaying = true;
		// Re-assigning through the property re-renders the current frame.
		currentFrame = _currentFrame;
		foreach(var l in layers.Values)
		{
			foreach(LayerObject obj in l.objects)
			{
				if(obj.mc!=null)
				{
					obj.mc.Play();
				}
			}
		}
	}

	public void Play(Action onComplete)
	{
		onCompleteCallback = onComplete;
		Play();
	}

	public void Stop()
	{
		_isPlaying = false;
		currentFrame = 0;
		foreach (var l in layers.Values)
		{
			foreach (LayerObject obj in l.objects)
			{
				if (obj.mc != null)
				{
					obj.mc.Stop();
				}
			}
		}
	}

	public void Pause()
	{
		_isPlaying = false;
		foreach (var l in layers.Values)
		{
			foreach (LayerObject obj in l.objects)
			{
				if (obj.mc != null)
				{
					obj.mc.Pause();
				}
			}
		}
	}

	public void GotoAndPlay(int frameIndex)
	{
		Pause();
		// Writes the field directly; Play then renders it through the property.
		_currentFrame = frameIndex;
		Play();
	}

	public void Play(string from, string to="", Action onComplete = null)
	{
		onCompleteCallback = onComplete;
		fromFrame = GetFrameIndexByLabel(from);
		if(to == string.Empty)
		{
			// An empty end label plays to the last frame.
			toFrame = data.totalFrames - 1;
		}
		else
		{
			// The end label is exclusive: a label at index 10 gives toFrame 9.
			toFrame = GetFrameIndexByLabel(to) - 1;
		}
		if (fromFrame > -2)
			GotoAndPlay(fromFrame);
		// Set after GotoAndPlay because Play clears it.
		playCircle = true;
	}

	public void GotoAndStop(int frameIndex)
	{
		Pause();
		currentFrame = frameIndex;
	}

	public void GotoAndStop(string frameLabel)
	{
		int index = GetFrameIndexByLabel(frameLabel);
		// A missing label leaves the clip where it is.
		if (index > -1)
		{
			GotoAndStop(index);
		}
	}

	/// <summary>
	/// Searches only the first layer; it returns -1 when that layer has no frame with the label, or
	/// when there are no layers.
	/// </summary>
	private int GetFrameIndexByLabel(string label)
	{
		foreach(var l in data.layers)
		{
			var frame = l.frames.Find(i=>i.name == label);
			return frame != null ? frame.index : -1;
		}
		return(-1) ;
	}

	private MovieClipLayer FindLayerByName(string name)
	{
		MovieClipLayer layer;
		if (layers.TryGetValue(name, out layer))
		{
			return layer;
		}
		return null;
	}

	protected virtual void GotoFrame(int frameIndex)
	{
		_currentFrame = frameIndex;
		foreach (var layer in data.layers)
		{
			MovieClipLayer movieClipLayer = FindLayerByName(layer.name);
			if(movieClipLayer == null)
			{
				// Layers are keyed by name, so each name gets one MovieClipLayer.
				movieClipLayer = new MovieClipLayer(this, layer);
				layers.Add(movieClipLayer.data.name, movieClipLayer);
			}
			movieClipLayer.GotoFrame(frameIndex);
		}
	}
	
	void Awake()
	{
		_currentFrame = -1;
	}

	void Start()
	{
		if (data.type == Library.TYPE_CLIP && (data.totalFrames - 1) > lastFrame)
		{
			lastFrame = data.totalFrames - 1;
		}
		// Frame 0 is rendered only if nothing set a frame before Start ran.
		if(_currentFrame == -1)
		{
			GotoFrame(0);
		}
	}

	void OnEnable(){
	  // Reapplies color and sorting to objects built before the clip was disabled.
	  _currentFrame = -1;
		foreach(var l in layers.Values)
		{
			foreach(LayerObject obj in l.objects)
			{
				obj.SetColor(obj.frameObject.colorTransform);
				obj.SetSortingOrder(sortingOrder);
			}
		}
	}

	void OnDisable(){}

	void FixedUpdate()
	{
		if(!(this.gameObject.activeSelf)){
      return;
    }
    if (_isPlaying)
		{
			if (playCircle)
			{
				// On reaching toFrame, playback wraps to fromFrame and the callback fires once,
				// then is cleared.
				if (_currentFrame >= toFrame)
				{
					currentFrame = fromFrame;
					if (onCompleteCallback != null)
					{
						onCompleteCallback();
						onCompleteCallback = null;
					}
				}
				else currentFrame++;
				return;
			}
			// With a callback, the last frame holds while it runs; with no callback, playback
			// wraps to frame 0 on that step or the next.
			if (_currentFrame >= lastFrame)
			{
				if (onCompleteCallback != null)
				{
					onCompleteCallback();
					onCompleteCallback = null;
				}
				else currentFrame = 0;
			}
			else currentFrame++;
		}
	}

	public int currentFrame
	{
		get
		{
			return this._currentFrame;
		}
		set
		{
			this._currentFrame = value;
			// GotoFrame runs even for an unchanged value; LayerObject.Update then skips the
			// rebuild.
			GotoFrame(value);
		}
	}

	public bool isPlaying
	{
		get
		{
			return this._isPlaying;
		}
	}
}
