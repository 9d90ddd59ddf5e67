/*
 * Builds one movie-clip pool per cat phase from the prefabs Gems/pet_1 onward, so the pool at
 * index i serves phase i plus one. Clear empties each pool and then the list.
 */
using System.Collections.Generic;
using UnityEngine;
using PFExtensions;

public class HungryCatContent
{
    private List<MovieClipPoolHelper> cats = new List<MovieClipPoolHelper>();
    public List<MovieClipPoolHelper> Cats
    {
		get{ return cats; }
	}

	public HungryCatContent (int statesCount)
	{
		for(int i = 0; i < statesCount; i++)
		{
			int catID = i + 1;
			cats.Add(new MovieClipPoolHelper(Resources.Load<GameObject>("Gems/pet_"+catID), "cat_"+catID));
		}
    }

    public void Clear()
	{
		for(int i=0; i<cats.Count; i++)
		{
			cats[i].Clear();
		}
		cats.Clear();
	}
}
