using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Library of BuffLibItem instances
/// </summary>
[Serializable]
public class BuffLibrary : BaseLibrary
{
    /// <summary>
    /// These ids are static fields, not constants, so Init can overwrite them.
    /// </summary>
    public static int ID_MAX_LIFE = 1;
    public static int ID_TIME_ALL_LEVEL = 2;
    public static int ID_MOVES_ALL_LEVEL = 3;
    public static int ID_INFINITY_LIFE_DAY = 6;
    public static int ID_INFINITY_LIFE_3DAY = 7;
    public static int ID_INFINITY_LIFE_WEEKLY = 8;
    public static int ID_INFINITY_LIFE_ONE_HOUR = 11;
    public static int ID_INFINITY_LIFE_THREE_HOURS = 12;
        
    /// <summary>
    /// Singleton instance of library item
    /// </summary>
    public static BuffLibrary instance { get; private set; }

    [SerializeField]
    public List<BuffLibItem> items = new List<BuffLibItem>();
    
    public override void Load(Newtonsoft.Json.Linq.JToken source) { Load(items, source); }

    
    public override void Init()
    {
        Init(items);
        // SetInfiniteLivesOneHourId runs after instance is set, so it updates the id after the
        // library is published.
        instance = this;

        SetInfiniteLivesOneHourId();
    }
    
    /// <summary>
    /// Get item from library by id
    /// Don't forget to cast result to BuffLibItem
    /// </summary>
    /// <param name="id">id of item</param>
    /// <returns>library item</returns>
    public BuffLibItem GetItem(int id)
    {
        return (BuffLibItem) GetBaseItem(id);
    }

    private void SetInfiniteLivesOneHourId()
    {
        // If several items qualify, the last one in list order wins; if none does, the default 11
        // stays.
        foreach (BuffLibItem buffLibItem in items.Where(buffLibItem => buffLibItem.isInfinityLifeOneHour))
        {
            ID_INFINITY_LIFE_ONE_HOUR = buffLibItem.id;
        }
    }
}
