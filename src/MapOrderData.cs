/*
 * Two plain data holders: one pairs a GameObject with two flags, the other pairs a Vector3
 * position with a ScreenOrientation.
 */
using System;

using UnityEngine;

public class MapOrderData
{
    public MapOrderData(GameObject ob, bool ex)
    {
        Object = ob;
        Exist = ex;
    }

    public GameObject Object
    {
        get;
        set;
    }

    public bool Exist
    {
        get;
        set;
    }

    /// <summary>
    /// The constructor leaves this unset, so every new instance starts with Loaded false until a
    /// caller assigns it.
    /// </summary>
    public bool Loaded
    {
        get;
        set;
    }
}

public class MapLastPosition
{
    public MapLastPosition(Vector3 position, ScreenOrientation orientation)
    {
        mapPosition = position;
        mapOrientation = orientation;
    }

    public Vector3 mapPosition
    {
        get;
        set;
    }

    public ScreenOrientation mapOrientation
    {
        get;
        set;
    }
}
