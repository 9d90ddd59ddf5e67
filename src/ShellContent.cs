/*
 * Holds the two movie-clip pools for one shell id, the shell and its front parts, both taken from
 * the same prefab and emptied together by Clear.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PFExtensions;
using UnityEngine;

public class ShellContent
{
    public ShellContent(GameObject prefab, string id)
    {
        shell = new MovieClipPoolHelper(prefab, "shell_" + id);
        partsFront = new MovieClipPoolHelper(prefab, "parts_front_" + id);
    }

    public MovieClipPoolHelper  shell{ get; private set; }
    public MovieClipPoolHelper  partsFront{ get; private set; }

    public void Clear()
    {
        shell.Clear();
        partsFront.Clear();
    }
}
