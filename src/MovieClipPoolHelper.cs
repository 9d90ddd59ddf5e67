using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Pool of MovieClips made from one prefab's MovieClipController. An inactive GameObject marks a
/// clip as free, and clips are never removed from the list.
/// </summary>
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
			// No free clip was found, so a new one is made and kept in the pool for later reuse.
			item = mcc.GetMovieClip(name, 0, "Default");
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
		// Parks the clip far off screen under ContentHelper so a hidden clip stays out of view.
		item.transform.position = new Vector3(10000, 10000, 0);
	}
	
	public void Fill(int count)
	{
		MovieClip mc = null;
		for(int i = 0; i < count; i++)
		{
			mc = mcc.GetMovieClip(name, 0, "Default");
			if(mc == null)
			{
				// Stops filling early if the controller cannot make a clip.
				return;
			}
			mc.GotoAndStop(0);
			mc.gameObject.SetActive(false);
			mc.transform.parent = ContentHelper.instance.transform;
			mc.transform.position = new Vector3(10000, 10000, 0);
			list.Add(mc);
		}
	}
	
	public void Clear()
	{
		foreach(MovieClip mc in list)
		{
			this.Push(mc);
		}
	}
}
