/*
 * Creates one item per level condition plus a leading item loaded with no condition, and lays them
 * out in a row centred on the goals container.
 */
using System.Collections.Generic;
using UnityEngine;

public class StartLevelConditionsController : MonoBehaviour 
{
    [SerializeField]
    private StartLevelWindowController windowController;

    [SerializeField]
    private GameObject goalsContent;

    [SerializeField]
    private GameObject conditionItemPrefab;

	#region MonoBehaviour implementation
	private void Start()
    {
        LoadConditions();
	}

    #endregion

    #region Loaders
    private void LoadConditions()
    {
        var items = CreateItems();
        var width = 0f;
        foreach (var item in items)
        {
            // Items sit side by side with a 10-unit gap; example: widths 100 and 60 give x = 0 and
            // 110 and a final width of 180, so the container shifts left by 90.
            item.transform.localPosition = new Vector3(width, 0);
            width += item.GetWidth() + 10f;
        }
        goalsContent.transform.localPosition += new Vector3(-width * 0.5f, 0);
    }

    private List<StartLevelConditionItemController> CreateItems()
    {
        List<StartLevelConditionItemController> items = new List<StartLevelConditionItemController>();
        // Added first, so the condition-less item is leftmost.
        items.Add(CreateCondition());
        foreach (var condition in windowController.levelLib.conditions.allConditions)
        {
            items.Add(CreateCondition(condition));
        }
        return items;
    }

    private StartLevelConditionItemController CreateCondition(BaseLevelCondition condition = null)
    {
        var goldItem = NGUITools.AddChild(goalsContent, conditionItemPrefab).GetComponent<StartLevelConditionItemController>();
        goldItem.Load(condition, windowController.levelLib);
        goalsContent.GetComponent<UIGrid>().Reposition();
        return goldItem;
    }
    #endregion
}
