using System;
using Newtonsoft.Json.Linq;
using UnityEngine;

/// <summary>
/// Class that contains info about bubble LevelCondition
/// </summary>
[Serializable]
public class BubbleLevelCondition : BaseLevelCondition
{
	public BubbleLevelCondition(JToken source) : base(source)
	{
	}

	public override string localeName
	{
		get { return "bubble"; }
	}
}
