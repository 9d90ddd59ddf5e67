using System;
using Newtonsoft.Json;
using UnityEngine;

/// <summary>
/// Class for bonus (in player environment)
/// </summary>
[Serializable]
public class Bonus
{
    [SerializeField]
    public int bonusTime;

    [SerializeField]
    public int bonusMoves;

    [SerializeField]
    public int maxLiving;

    [SerializeField]
    public bool isInfiniteLives;
}
