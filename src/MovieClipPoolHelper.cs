/*
 * Pools movie clips of one named symbol. Pop reuses the first inactive clip in the list, or else
 * creates one, rewinds it to frame 0 and stores it, then activates it. Push deactivates a clip and
 * parks it under the content root far off-screen but keeps it in the list, so inactive means
 * available. Fill pre-creates parked clips, and Clear pushes every pooled clip.
 */
using UnityEngine;
using System.Collections.Generic;

public class MovieClipPoolHelper
{
	private List<MovieClip> list;
	private MovieClipController mcc;
	private string name;
	public MovieClipPoolHelper(GameObject prefab, string name)
	{
		list = new List<MovieClip>();
		if(prefab != null)
		{
			// A null prefab, or one without a clip controller, leaves mcc null so every clip comes
			// from Blank.
			mcc = prefab.GetComponent<MovieClipController>();
		}
		this.name = name;
	}
	
	public MovieClip Pop()
	{
		MovieClip item = null;
		foreach(MovieClip mc in list)
		{
			if(!mc.gameObject.activeSelf)
			{
				item = mc;
				break;
			}
		}
		if(item == null)
		{
			// Only new clips are rewound here; a reused clip keeps whatever frame it was left on.
			item = mcc != null ? mcc.GetMovieClip(name, 0, "Default") : Blank(name);
			item.GotoAndStop(0);
			list.Add(item);
		}
		item.gameObject.SetActive(true);
		return item;
	}
	
	public void Push(MovieClip item)
	{
		if(item == null)
		{
			return;
		}
		item.gameObject.SetActive(false);
		item.transform.parent = ContentHelper.instance.transform;
		item.transform.position = new Vector3(10000, 10000, 0);
	}
	
	public void Fill(int count)
	{
		MovieClip mc = null;
		for(int i = 0; i < count; i++)
		{
			mc = mcc != null ? mcc.GetMovieClip(name, 0, "Default") : Blank(name);
			// Stops at the first clip that cannot be created, leaving the earlier ones pooled.
			if(mc == null)
			{
				return;
			}
			mc.GotoAndStop(0);
			mc.gameObject.SetActive(false);
			mc.transform.parent = ContentHelper.instance.transform;
			mc.transform.position = new Vector3(10000, 10000, 0);
			list.Add(mc);
		}
	}
	
	/// <summary>
	/// The art prefab is missing (no clip controller): a clip with no frames and one blank sprite,
	/// where the art's clip would hold its sprites.
	/// </summary>
	private static MovieClipRoot Blank(string name)
	{
		GameObject go = new GameObject(name);
		MovieClipRoot mc = go.AddComponent<MovieClipRoot>();
		mc.data = new Library { name = name, type = Library.TYPE_CLIP };
		mc.libraryDict = new Dictionary<string, Library>();
		mc.scdDict = new Dictionary<string, tk2dSpriteCollectionData>();
		mc.root = mc;
		GameObject sprite = new GameObject("sprite");
		sprite.transform.parent = go.transform;
		sprite.AddComponent<tk2dSprite>();
		return mc;
	}

	public void Clear()
	{
		foreach(MovieClip mc in list)
		{
			this.Push(mc);
		}
	}
}
