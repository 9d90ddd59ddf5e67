/*
 * Level condition that adds only the locale name "bird"; all parsing is done by the base
 * constructor.
 */
using System;
using Newtonsoft.Json.Linq;
using UnityEngine;

[Serializable]
public class BirdLevelCondition : BaseLevelCondition
{
	public BirdLevelCondition(JToken source) : base(source)
	{
	}

	public override string localeName
	{
		get { return "bird"; }
	}
}
