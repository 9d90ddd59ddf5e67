using System;
using UnityEngine;

/// <summary>
/// Base library item
/// </summary>
[Serializable]
public abstract class BaseLibItem
{
    /// <summary>
    /// Title of library item
    /// </summary>
    [SerializeField] public string title;
    /// <summary>
    /// Key in the library dictionary; must be unique within one library.
    /// </summary>
    [SerializeField] public int id;
}
