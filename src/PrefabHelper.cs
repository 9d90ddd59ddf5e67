/*
 * Loads GameObject prefabs from Resources by name and instantiates them, throwing with the prefab
 * name when loading or instantiation yields nothing. With a parent given, the copy is attached,
 * reset to unit local scale and, by default, given the parent's layer.
 */
using System;
using UnityEngine;

using Object = UnityEngine.Object;

public class PrefabHelper
{
	public static GameObject GetPrefab(string prefabName)
	{
		GameObject prefab = (GameObject)Resources.Load(prefabName, typeof(GameObject));
		if (prefab == null)
			throw new System.Exception("Prefab \"" + prefabName + "\" not found");
		return prefab;
	}
	
	public static GameObject InstantiatePrefab(string prefabName, GameObject parent = null, bool usetParentLayer = true)
	{
		var prefab = GetPrefab(prefabName);
		var anObj = Object.Instantiate(prefab) as GameObject;
		if (anObj == null)
		{
			throw new Exception("Prefab \"" + prefabName + "\" could not be instantiated");
		}
		if (parent != null)
		{
			// SetParent keeps the world position, so only the scale is reset here.
			anObj.transform.SetParent(parent.transform);
			anObj.transform.localScale = Vector3.one;
			if (usetParentLayer)
			{
				anObj.layer = parent.layer;
			}
		}
		return anObj;
	}

	// Instantiate prefab GameObject
	public static GameObject InstantiatePrefab(GameObject prefabGameObject, GameObject parent = null, bool usetParentLayer = true)
	{
		var anObj = Object.Instantiate(prefabGameObject) as GameObject;
		if (anObj == null)
		{
			throw new Exception("Prefab \"" + prefabGameObject + "\" could not be instantiated");
		}
		if (parent != null)
		{
			anObj.transform.parent = parent.transform;
			anObj.transform.localScale = Vector3.one;
			if (usetParentLayer)
			{
				anObj.layer = parent.layer;
			}
		}
		return anObj;
	}
}
