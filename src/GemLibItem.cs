/*
 * One gem type's data: a point value and coloured, fixed and guidable flags; GemLibrary reads the
 * last two.
 */
using System;
using UnityEngine;


[Serializable]
public class GemLibItem : BaseLibItem
{
    [SerializeField]
    public int points;
    [SerializeField]
    public bool isColored;
    [SerializeField]
    public bool isFixed;
    [SerializeField]
    public bool isGuidable;
}
