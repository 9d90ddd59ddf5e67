/*
 * Holds one movie clip pool for a single shell clip from the special tiles prefab; Clear empties
 * it.
 */
using UnityEngine;

public class AntilineGarbageContent
{
	public MovieClipPoolHelper antilineGarbageHelper { get; private set; }

	public AntilineGarbageContent()
	{
		GameObject prefab = Resources.Load<GameObject>("SpecialTiles/specialTiles");
		antilineGarbageHelper = new MovieClipPoolHelper(prefab, "shell_17");
	}

	public void Clear()
	{
		antilineGarbageHelper.Clear();
	}
}
