using System;
using UnityEngine;

/// <summary>
/// Item of library of bundles
/// </summary>
[Serializable]
public class BundleLibItem : BaseLibItem
{
    /// <summary>
    /// URL for loading from server
    /// </summary>
    [SerializeField] public string url;

    /// <summary>
    /// CRC for checking actual loaded version
    /// </summary>
    [SerializeField] public string crc;

    /// <summary>
    /// Id level ob global map (there is linking for save loaded items)
    /// </summary>
    [SerializeField] public int globalMapID;

    /// <summary>
    /// Map id of the update this bundle brings, its order in the trophy list and the statue it holds
    /// </summary>
    [SerializeField] public int map;
    [SerializeField] public int order;
    [SerializeField] public int statue;
}
