/*
 * Lazily creates one LibraryLoader on a new GameObject named "LibraryLoader" the first time
 * Instance is read, and returns that same one afterwards.
 */
using UnityEngine;


// Library loader
public class LibraryLoader : MonoBehaviour
{
    private static LibraryLoader _instance;

    public LibraryLoader()
    {

    }

    public static LibraryLoader Instance
    {
        get
        {
            if (_instance == null)
                _instance = new GameObject("LibraryLoader").AddComponent<LibraryLoader>();
            return _instance;
        }
    }


    public int LibrariesCount { get; set; }

}
