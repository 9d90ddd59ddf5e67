/*
 * Builds a MovieClipRoot on a new GameObject for a named clip entry in the atlas library, handing
 * it the library lookup and the tk2d sprite collections keyed by name. When no clip of that name
 * exists it logs and returns null.
 */
using UnityEngine;
using System.Collections.Generic;

public class MovieClipController : MonoBehaviour {

	public MovieClipControllerData data;
	public List<tk2dSpriteCollectionData> scdList;
	private Dictionary<string,tk2dSpriteCollectionData> scdDict = new Dictionary<string,tk2dSpriteCollectionData>();

	public MovieClipRoot GetMovieClip(string name, int sortingOrder = 0, string maskName="Default"){
		// Init runs on every request, before the lookup.
		data.atlasData.Init();

    	Library d = FindMovieClipData(name);
		if(d == null){
			Debug.Log("Movie clip '" + name + "' not found!");
			return null;
		}

		GameObject go = new GameObject();
		MovieClipRoot mc = go.AddComponent<MovieClipRoot>();
        mc.libraryDict = data.atlasData.libraryDict;
		mc.data = d;

		// scdDict is one field refilled on each call and handed to every clip, so all clips share
		// the same dictionary; indexer assignment lets a later collection with the same name
		// replace an earlier one.
		foreach(tk2dSpriteCollectionData scd in scdList){
            try
            {
                scdDict[scd.name] = scd;
            }
            catch (System.Exception)
            {
                Debug.Log("scd.name = " + scd.name);
            }
		}
		mc.scdDict = scdDict;
		
		go.name = name;
		mc.sortingOrder = sortingOrder;	
		mc.layerName = maskName;
		
		mc.root = mc;
		
		return mc;
	}
	
	private Library FindMovieClipData(string name){
		// Only library entries of clip type match, and the first match wins.
		return data.atlasData.library.Find(i => i.type == Library.TYPE_CLIP && i.name == name);
	}
	
}
