/*
 * Models the JSON with atlases and library symbols, deserialized with Newtonsoft. AtlasData.Init
 * walks Library, AnimLayer, Frame and FrameObject, filling the lookup dictionaries and FrameObject
 * keys. Code that reads libraryDict, framesDict or objectsDict needs Init to have run first.
 * GetAtlasSettings turns one atlas's textures into parallel name, region and anchor lists.
 */
using UnityEngine;
using System.Collections.Generic;
using Newtonsoft.Json;
using System;

[System.Serializable]
public class MovieClipControllerData
{
	public AtlasData atlasData;

	public MovieClipControllerData (string data)
	{
		// Init is not called here, so the dictionaries stay empty until AtlasData.Init runs.
		atlasData = JsonConvert.DeserializeObject<AtlasData>(data);
	}

	private Atlas GetAtlas (string atlasName)
	{
		// Returns the first atlas with the name, or null.
		return atlasData.atlases.Find(i => i.name == atlasName);
	}

	public AtlasSettings GetAtlasSettings (string atlasName)
	{
		AtlasSettings settings = new AtlasSettings ();
		Atlas atlas = GetAtlas (atlasName);
		// An unknown atlas yields empty settings, not null.
		if (atlas == null)
			return settings;
		foreach (var texture in atlas.textures)
		{
			settings.names.Add(texture.name);
			// Regions come straight from x, y, w and h; the rotated and trimmed flags are not
			// read.
			settings.regions.Add (new Rect(texture.x, texture.y, texture.w, texture.h));
			// Every anchor is (0,0).
			settings.anchors.Add(new Vector2(0, 0));
		}
		return settings;
	}
}

public class AtlasSettings
{
	/// <summary>
	/// Index i in names, regions and anchors describes the same texture.
	/// </summary>
	public List<string> names;
	public List<Rect> regions;
	public List<Vector2> anchors;

	public AtlasSettings ()
	{
		names = new List<string> ();
		regions = new List<Rect> ();
		anchors = new List<Vector2> ();
	}
}

[System.Serializable]
public class AtlasData
{
	public List<Atlas> atlases = new List<Atlas>();
	public List<Library> library = new List<Library>();
	public Dictionary<string, Library> libraryDict = new Dictionary<string, Library>();

	public AtlasData ()
	{

	}

	public void Init()
	{
		foreach (var lib in library)
		{
			// Indexer assignment, so a duplicate name keeps the later entry.
			libraryDict[lib.name] = lib;
			lib.Init();
		}
	}
}

[System.Serializable]
public class Atlas
{
	public string name;
	public string file;
	public List<PFSprite> textures = new List<PFSprite>();
}

[System.Serializable]
public class PFSprite
{
	public string name;
	public float x;
	public float y;
	public float w;
	public float h;
	public bool rotated;
	public bool trimmed;
}

[System.Serializable]
public class Library
{
	public string name;
	public string type;
	public int totalFrames;
	public string atlas;
	public static string TYPE_CLIP = "clip";
	public static string TYPE_IMAGE = "image";
	public List<AnimLayer> layers = new List<AnimLayer>();

	public void Init()
	{
		foreach(var l in layers)
		{
			l.Init();
		}
	}
}

[System.Serializable]
public class AnimLayer
{
	public string name;
	public int index;
	public List<Frame> frames = new List<Frame>();
	public Dictionary<int, Frame> framesDict = new Dictionary<int, Frame>();

	public void Init()
	{
		foreach (var item in frames)
		{
			// Keyed by frame index; duplicate indices keep the later frame.
			framesDict[item.index] = item;
			item.Init();
		}
	}
}

[System.Serializable]
public class Frame
{
	public string name;
	public int index;
	public int duration;
	public TweenData tween = null;
	public List<FrameObject> objects = new List<FrameObject>();
	public Dictionary<string, FrameObject> objectsDict = new Dictionary<string, FrameObject>();

	public void Init()
	{
		foreach (var item in objects)
		{
			item.Init();
			// Init runs first so key is set; entries are keyed by reference.
			objectsDict[item.reference] = item;
		}
	}
}

[System.Serializable]
public class TweenData
{
	public string type;
}

[System.Serializable]
public class FrameObject
{
	public string reference;
	public string name;
	public float x;
	public float y;
	public float scaleX;
	public float scaleY;
	public float anchorX;
	public float anchorY;
	public bool visible;
	public float rotation;
	public ColorTransform colorTransform = null;
	public string key;

	public void Init()
	{
		// For example, name "a" and reference "b" give "a_b".
		key = name + "_" + reference;
	}
}

[System.Serializable]
public class ColorTransform
{
	/// <summary>
	/// Stays 100, meaning full opacity, when the JSON omits it.
	/// </summary>
	public float colorAlphaPercent = 100;
}
