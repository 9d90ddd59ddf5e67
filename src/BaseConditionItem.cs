/*
 * Base type for one goal widget in the level's conditions panel. Load spawns the shared condition
 * prefab and keeps its controller and the level for subclasses, which override Load and Clear.
 */
using UnityEngine;

public class BaseConditionItem
{
	public ConditionController item;
    protected LevelData level;

	public BaseConditionItem(BaseLevelCondition condition = null) {

	}

	public virtual void Load(LevelData level) {
		this.level = level;
        GameObject newItem = PrefabHelper.InstantiatePrefab("Sprites/Condition");
        item = newItem.GetComponent<ConditionController>();

    }

    public virtual void Clear() {

    }
}
