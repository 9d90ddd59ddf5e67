/*
 * Sorts a level entry's "condition_list" into one typed list per goal kind, keyed by each entry's
 * integer "type", and allConditions flattens those lists back into a single BaseLevelCondition
 * list. Each entry becomes one condition object, except type 8, which becomes one
 * ComboLevelCondition per element of its "combo" array. Type values with no case, such as 6, 9 or
 * 15, are dropped without error. LevelLibItem.Load builds this object, and FindCondition searches
 * the flattened list.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using UnityEngine;



[System.Serializable]
public class LevelConditions
{
    /// <summary>
    /// Each list keeps its conditions in the order they appear in "condition_list"; an empty list
    /// means the level has no condition of that type.
    /// </summary>
    [SerializeField]
    public List<GuideLevelCondition> guide = new List<GuideLevelCondition>();

    [SerializeField]
    public List<ShellLevelCondition> shell = new List<ShellLevelCondition>();

    [SerializeField]
    public List<ColorLevelCondition> color = new List<ColorLevelCondition>();

    [SerializeField]
    public List<ColorBirdLevelCondition> colorBird = new List<ColorBirdLevelCondition>();

    [SerializeField]
    public List<BirdLevelCondition> bird = new List<BirdLevelCondition>();

    [SerializeField]
    public List<TimerBombLevelCondition> timerBomb = new List<TimerBombLevelCondition>();

    /// <summary>
    /// Can hold several entries per source condition, since each type 8 entry adds one item per
    /// element of its "combo" array.
    /// </summary>
    [SerializeField]
    public List<ComboLevelCondition> combo = new List<ComboLevelCondition>();

    [SerializeField]
    public List<ChestLevelCondition> chest = new List<ChestLevelCondition>();

    [SerializeField]
    public List<BubbleLevelCondition> bubble = new List<BubbleLevelCondition>();

    [SerializeField]
    public List<IvyMechanicsLevelCondition> ivies = new List<IvyMechanicsLevelCondition>();

    [SerializeField]
    public List<SnitchesLevelCondition> snitches = new List<SnitchesLevelCondition>();

    [SerializeField]
    public List<FeedCatLevelCondition> feedCats = new List<FeedCatLevelCondition>();

    [SerializeField]
    public List<MouseMechanicsLevelCondition> mouses = new List<MouseMechanicsLevelCondition>();

    [SerializeField]
    public List<DestroyAllShellLevelCondition> destroyAllShell = new List<DestroyAllShellLevelCondition>();

    public LevelConditions(JToken source)
    {
        // Without a "condition_list" key every list stays empty and no error is raised.
        if (source["condition_list"] != null)
        {
            foreach (var itemToken in source["condition_list"])
            {
                switch ((int)itemToken["type"])
                {
                    // The cases are not in numeric order; type 17 sits beside type 2 here, but
                    // allConditions appends its list last.
                    case 1:
                        guide.Add(new GuideLevelCondition(itemToken));
                        break;

                    case 2:
                        shell.Add(new ShellLevelCondition(itemToken));
                        break;

                    case 17:
                        destroyAllShell.Add(new DestroyAllShellLevelCondition(itemToken));
                        break;

                    case 3:
                        color.Add(new ColorLevelCondition(itemToken));
                        break;

                    case 4:
                        colorBird.Add(new ColorBirdLevelCondition(itemToken));
                        break;

                    case 5:
                        bird.Add(new BirdLevelCondition(itemToken));
                        break;

                    case 7:
                        timerBomb.Add(new TimerBombLevelCondition(itemToken));
                        break;

                    case 8:
                        // Type 8 needs a "combo" array, since a foreach over a missing key would
                        // throw. Each element is passed along with its parent entry, so a combo
                        // array of three items adds three conditions that share the same parent
                        // token.
                        foreach (var comboToken in itemToken["combo"])
                        {
                            combo.Add(new ComboLevelCondition(comboToken, itemToken));
                        }
                        break;

                    case 12:
                        chest.Add(new ChestLevelCondition(itemToken));
                        break;

                    case 10:
                        bubble.Add(new BubbleLevelCondition(itemToken));
                        break;

                    case 14:
                        ivies.Add(new IvyMechanicsLevelCondition(itemToken));
                        break;

                    case 16:
                        snitches.Add(new SnitchesLevelCondition(itemToken));
                        break;

                    case 11:
                        feedCats.Add(new FeedCatLevelCondition(itemToken));
                        break;

                    case 13:
                        mouses.Add(new MouseMechanicsLevelCondition(itemToken));
                        break;
                }
            }
        }
    }

    public List<BaseLevelCondition> allConditions
    {
        get
        {
            // Builds a fresh list on every read, so adding to or removing from the result leaves
            // the typed lists unchanged, though the condition objects are shared. The order is
            // fixed by list, not by source order: guide comes first and destroyAllShell last, and
            // this decides which match FindCondition returns first.
            var allConditionList = new List<BaseLevelCondition>();
            allConditionList.AddRange(this.guide.ToArray());
            allConditionList.AddRange(this.shell.ToArray());
            allConditionList.AddRange(this.color.ToArray());
            allConditionList.AddRange(this.colorBird.ToArray());
            allConditionList.AddRange(this.bird.ToArray());
            allConditionList.AddRange(this.timerBomb.ToArray());
            allConditionList.AddRange(this.combo.ToArray());
            allConditionList.AddRange(this.chest.ToArray());
            allConditionList.AddRange(this.bubble.ToArray());
            allConditionList.AddRange(this.ivies.ToArray());
            allConditionList.AddRange(this.snitches.ToArray());
            allConditionList.AddRange(this.feedCats.ToArray());
            allConditionList.AddRange(this.mouses.ToArray());
            allConditionList.AddRange(this.destroyAllShell.ToArray());
            return allConditionList;
        }
    }
}
