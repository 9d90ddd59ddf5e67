/*
 * Holds one level quest entry as plain serialized data: a list of level ids, needs, a time value,
 * a virality counter and several linked ids, with no behaviour of its own.
 */
using System.Collections.Generic;


// Level quest library item
[System.Serializable]
public class LevelQuestLibItem : BaseLibItem
{
    [UnityEngine.SerializeField]
    public List<int> levelList;

    [UnityEngine.SerializeField]
    public Needs needs;

    [UnityEngine.SerializeField]
    public int time;

    // Virality counter
    [UnityEngine.SerializeField]
    public int viralityCounter;

    [UnityEngine.SerializeField]
    public int viralityID;

    [UnityEngine.SerializeField]
    public int pointID;

    [UnityEngine.SerializeField]
    public int marketID;


    public LevelQuestLibItem()
    {
    }

}
