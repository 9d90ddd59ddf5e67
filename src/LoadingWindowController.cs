/*
 * On Start, takes the "loader" movie clip from the loading prefab and places it under this object
 * at its local origin with unit scale.
 */
using UnityEngine;

public class LoadingWindowController : MonoBehaviour 
{
    void Start()
    {
        GameObject loadingPrefab = PrefabHelper.GetPrefab("Loading/loading");
        MovieClipController clipManager = loadingPrefab.GetComponent<MovieClipController>();
        MovieClip movieClip = clipManager.GetMovieClip("loader", 1, "Windows");
        // The parent is set first, so the position and scale that follow are local to this window.
        movieClip.transform.parent = transform;
        movieClip.transform.localPosition = Vector3.zero;
        movieClip.transform.localScale = Vector3.one;
    }
}
