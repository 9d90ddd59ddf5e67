/*
 * Bundles a level-completion requirement and a total-stars requirement, both built from the same
 * token. items always returns those two, levels first. The three tests differ:
 * GetNotMetByPlayerItems checks every item and collects the failures, TestIsPlayerMeets stops at
 * the first failure, and TestIsPlayerMeetsExceptStars skips the star requirement.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using UnityEngine;

[Serializable]
public class Needs 
{
    [SerializeField]
    private LevelCompleteListNeedItem _levels;

    [SerializeField]
    private StarTotalCountNeedItem _stars;


    public Needs(JToken source)
    {
        _levels = new LevelCompleteListNeedItem(source);
        _stars = new StarTotalCountNeedItem(source);
    }

    public List<BaseNeedItem> items
    {
        get 
        {
            // A new list is built on each call, so adding to it does not change this Needs.
            return new List<BaseNeedItem> {_levels, _stars};
        }
    }

    public List<BaseNeedItem> GetNotMetByPlayerItems(UserData userData)
    {
        var list = new List<BaseNeedItem>();
        var items = this.items;

        foreach (var item in items)
        {
            if (!item.TestPlayerMeets(userData))
                list.Add(item);
        }

        return list;
    }

    public bool TestIsPlayerMeets(UserData userData)
    {
        var items = this.items;

        foreach (var item in items)
        {
            if (!item.TestPlayerMeets(userData))
                return false;
        }

        return true;
    }

    public bool TestIsPlayerMeetsExceptStars(UserData userData)
    {
        var items = this.items;

        foreach (var item in items)
        {
            // Skipping by type leaves only the level requirement to evaluate.
            if(item is StarTotalCountNeedItem)
                continue;

            if (!item.TestPlayerMeets(userData))
                return false;
        }

        return true;
    }

    public LevelCompleteListNeedItem GetLevelCompleteNeedItem()
    {
        return _levels;
    }

    public StarTotalCountNeedItem GetStarTotalCountNeedItem()
    {
        return _stars;
    }


}
