/*
 * Counts collected items against a goal that only grows through IncreaseGoalCounts. Both
 * collected-count setters fire onCollectedCountChange with the new value.
 */
using UnityEngine;

public class MechanicsConditionData
{

    public System.Action<int> onCollectedCountChange;

    public virtual int GoalCount {get; private set;}
    public int CollectedCount { get; private set; }

    public void SetCollectedCounts (int value)
    {
        CollectedCount = value;

        if (onCollectedCountChange != null)
            onCollectedCountChange(CollectedCount);
    }

    public void IncreaseCollectedCounts()
    {
        CollectedCount++;

        if (onCollectedCountChange != null)
            onCollectedCountChange( CollectedCount);
    }

    public void IncreaseGoalCounts(int value = 1)
    {
        GoalCount += value;
    }

    public bool TestGoalDone()
    {
        // While the goal is still 0 this is already true.
        return CollectedCount >= GoalCount;
    }
}
