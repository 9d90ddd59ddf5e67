/*
 * Library item for a colour, with no fields beyond those of the base item.
 */
using System;
using UnityEngine;


[Serializable]
public class ColorLibItem : BaseLibItem
{

}
