/*
 * Reward items parsed from JSON tokens, each holding a count. LifeDropItem reads the count from
 * the "living" key, and MoneyDropItem reads it from the key named by its currency. TargetedDrops
 * turns an array into one entry per targeting_id, each holding a list of weighted Drops parsed
 * from its "drops" token.
 */
using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

[System.Serializable]
public abstract class BaseDropItem
{
    public BaseDropItem(JToken source)
    {
    }

    public int count;

    public abstract bool isEmpty { get; }
}

[System.Serializable]
public class LifeDropItem : BaseDropItem
{
    public LifeDropItem(JToken source) : base(source)
    {
        count = (int) source["living"];
    }

    public override bool isEmpty
    {
        // Any count below 1, negatives included, counts as empty.
        get { return count < 1; }
    }
}

[System.Serializable]
public class MoneyDropItem : BaseDropItem
{
    public MoneyDropItem(JToken source, string currency) : base(source)
    {
        this.currency = currency;
        count = (int) source[currency];
    }

    [SerializeField]
    public string currency;

    public override bool isEmpty
    {
        // Only exactly zero is empty, so a negative amount still counts as a drop.
        get { return count == 0; }
    }
}

[System.Serializable]
public class TargetedDrops
{
    [System.Serializable]
    public class TDrops
    {
        [System.Serializable]
        public class DropsList
        {
            public int weight;
            public Drops drops;
        }

        public int targeting_id;
        public List<DropsList> list = new List<DropsList>();
    }

    public List<TDrops> tDrops = new List<TDrops>();

    public TargetedDrops(JToken source)
    {
        // Source order is kept for both levels; weight is stored as read and not used here.
        foreach (var token in source)
        {
            TDrops drop = new TDrops();
            drop.targeting_id = (int) token["targeting_id"];

            foreach (var token1 in token["list"])
            {
                TDrops.DropsList list = new TDrops.DropsList();
                list.weight = (int) token1["weight"];
                list.drops = new Drops(token1["drops"]);
                drop.list.Add(list);
            }
            
            tDrops.Add(drop);
        }
    }
}
