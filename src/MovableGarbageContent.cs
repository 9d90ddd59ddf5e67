/*
 * Loads the special-tiles prefab from Resources and wraps it in a clip pool helper that Clear
 * empties.
 */
using UnityEngine;

public class MovableGarbageContent
{
	public MovieClipPoolHelper movableGarbageHelper {get; private set;}
	
	public MovableGarbageContent ()
	{
		GameObject prefab = Resources.Load ("SpecialTiles/specialTiles")as GameObject;
		movableGarbageHelper = new MovieClipPoolHelper (prefab, "shell_11");
	}
	
	public void Clear ()
	{
		movableGarbageHelper.Clear ();
	}
}
