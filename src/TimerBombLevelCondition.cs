using System;
using Newtonsoft.Json.Linq;

/// <summary>
/// Timer bomb goal: value is the number of timer bombs to destroy.
/// </summary>
[Serializable]
public class TimerBombLevelCondition : BaseLevelCondition
{
    public TimerBombLevelCondition(JToken source) : base(source)
    {
    }

    public override string localeName
    {
        get { return "timerBomb"; }
    }
}
