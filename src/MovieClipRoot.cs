/*
 * Root of a movie clip tree that, when needSort is set, restacks all leaf objects by depth after
 * the next frame change.
 */
using UnityEngine;
using System.Collections.Generic;

public class MovieClipRoot : MovieClip {
	
	public Dictionary<string, Library> libraryDict;
	public Dictionary<string, tk2dSpriteCollectionData> scdDict;
	
	public bool needSort;

	/// <summary>
	/// Depth-first over layers and their objects: each leaf gets z = -counter and the counter
	/// grows, while nested clips continue the same count. Example: three leaves get z 0, -1, -2 and
	/// 3 is returned.
	/// </summary>
	public int SortByZ (MovieClip mc, int z)
	{
		int z2 = z;

		foreach(MovieClipLayer layer in mc.layers.Values) {
			foreach(LayerObject layerObj in layer.objects) {
				if(layerObj.mc == null) {
					Vector3 p = layerObj.go.transform.localPosition;
					p.z = -z2;
					layerObj.go.transform.localPosition = p;
					z2++;
				} else {
					z2 = SortByZ(layerObj.mc, z2);
				}
			}
		}

		return z2;
	}
	
	protected override void GotoFrame(int frameIndex)
	{
		base.GotoFrame(frameIndex);
		
		// Runs once and clears the flag; set needSort again after the tree changes.
		if(needSort) {
			SortByZ(this, 0);
			needSort = false;
		}
	}
}
