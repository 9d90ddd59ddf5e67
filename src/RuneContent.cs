/*
 * Wraps the single movie-clip pool named "rune_" plus the id within the given prefab; Clear
 * empties it.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PFExtensions;
using UnityEngine;

public class RuneContent
{
    public RuneContent(GameObject prefab, string id)
    {
        runeHelper = new MovieClipPoolHelper(prefab, "rune_" + id);
    }

    public MovieClipPoolHelper   runeHelper{ get; private set; }

    public void Clear()
    {
        runeHelper.Clear();
    }
}
