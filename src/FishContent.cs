/*
 * Holds the movie-clip pool for one fish prefab, named "fish_" followed by the given id.
 */
using UnityEngine;

public class FishContent
{
    public MovieClipPoolHelper gemHelper { get; private set; }

    public FishContent(GameObject prefab, int id) 
    {
        gemHelper = new MovieClipPoolHelper(prefab, "fish_" + id);
    }

    public void Clear()
    {
        gemHelper.Clear();
    }
}
