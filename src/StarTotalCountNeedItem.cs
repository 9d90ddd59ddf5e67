/*
 * A requirement that is met when the player's total star count reaches a threshold read from
 * "total_stars".
 */
using Newtonsoft.Json.Linq;
using UnityEngine;

[System.Serializable]
public class StarTotalCountNeedItem : BaseNeedItem
{
    [SerializeField]
    public int starCount;

    public override bool isEmpty
    {
        get
        {
            return starCount == 0;
        }
    }

    public StarTotalCountNeedItem(JToken source):base(source)
    {
        // A missing key gives a threshold of 0, which also makes isEmpty true.
        starCount = source["total_stars"] != null ? (int)source["total_stars"] : 0;
    }

    public override bool TestPlayerMeets(UserData userData)
    {
        // The comparison includes equality: with 12 stars needed, a total of 12 or more passes.
        if (userData.levelStatistics.GetTotalStarCount() >= starCount)
        {
            return true;
        }

        return false;
    }
}
