/*
 * Wraps the movie-clip pool named "bomb_" plus the numeric id within the given prefab; Clear
 * empties it.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PFExtensions;
using UnityEngine;

public class TimerBombContent
{
    public TimerBombContent(GameObject prefab, int id)
    {
        timerbomb = new MovieClipPoolHelper(prefab, "bomb_" + id);
    }

    public MovieClipPoolHelper   timerbomb{ get; private set; }

    public void Clear()
    {
        timerbomb.Clear();
    }
}
