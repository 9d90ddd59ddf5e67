/*
 * Requirement that a set of level ids be completed, read from the "levels_completed" array. items
 * stays null when the key is missing or the array is empty. isEmpty tests exactly that, so every
 * check then passes.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using UnityEngine;

[Serializable]
public class LevelCompleteListNeedItem : BaseNeedItem
{
    public LevelCompleteListNeedItem(JToken source) : base(source)
    {
        if (source["levels_completed"] != null)
        {
            foreach (var item in source["levels_completed"])
            {
                if (items == null)
                    items = new List<int>();
                items.Add((int) item["id"]);
            }
        }
    }

    [SerializeField]
    public List<int> items;

    public override bool TestPlayerMeets(UserData userData)
    {
        if (isEmpty)
            return true;

        foreach (var level in items)
        {
            // A level counts as completed when the player's statistics hold an entry for it.
            if (userData.levelStatistics.GetStatistics(level) == null)
                return false;
        }

        return true;
    }
    
    public bool TestPlayerMeetsAndLevelNotInDevelopment(UserData userData)
    {
        if (isEmpty)
            return true;
        
        foreach (var level in items)
        {
            // Fails if any required id is higher than the id of the usual-type level found at
            // Controls.instance.level_design - 1.
            if (LevelLibrary.instance.FindLevel(LevelLibItem.TYPE_USUAL, Controls.instance.level_design - 1).id < level)
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Взять уровень который не отписан в уровнемере
    /// </summary>
    public LevelLibItem GetLoсkLevel()
    {
        if (isEmpty)
            return null;

        // int.MaxValue marks that nothing was found. When every required level has statistics, the
        // library search below returns null unless a library item has that id.
        int unlockLevelId = int.MaxValue;

        foreach (var it in items)
        {
            // Keeps the smallest uncompleted id. For items 3, 7 and 5 with only 3 completed, the
            // result is 5.
            if (it < unlockLevelId)
            {
                var statItem = UserData.instance.levelStatistics.GetStatistics(it);

                if (statItem == null)
                {
                    unlockLevelId = it;
                }
            }
        }

        foreach (var item in LevelLibrary.instance.items)
        {
            if(item.id == unlockLevelId)
                return item;
        }

        return null;
    }

    public override bool isEmpty
    {
        get
        {
            return items == null;
        }
    }
}
