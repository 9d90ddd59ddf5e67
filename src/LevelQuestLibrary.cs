/*
 * Stores the level quest entries. Load fills items from JSON through the base helper, and Init
 * registers them with the base lookup before publishing instance, so instance and GetItem only
 * work after Init.
 */
using System.Collections.Generic;


[System.Serializable]
public class LevelQuestLibrary : BaseLibrary
{
    [UnityEngine.SerializeField]
    public List<LevelQuestLibItem> items = new List<LevelQuestLibItem>();


    public LevelQuestLibrary()
    {
    }

    public static LevelQuestLibrary instance { get; private set; }

    public override void Load(Newtonsoft.Json.Linq.JToken source) { Load(items, source); }

    public override void Init()
    {
        this.Init<LevelQuestLibItem>(this.items);
        instance = this;
    }

    public LevelQuestLibItem GetItem(int id)
    {
        return (LevelQuestLibItem)this.GetBaseItem(id);
    }


}
