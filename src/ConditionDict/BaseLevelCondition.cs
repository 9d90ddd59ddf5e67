/*
 * One goal of a level, parsed from a JSON token: a type code, an optional value and count, and
 * per-id counts from its collection array. The constructor reads the scalar keys and then calls
 * the virtual Load, so subclasses can parse more keys. Display getters return per-type names, and
 * GetTotalCount sums every amount.
 */
using System;
using ConditionDict;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

[Serializable]
public class BaseLevelCondition
{
    [SerializeField] protected string collectionLibraryName;
    [SerializeField] public int type;
    [SerializeField] public int value;
    [SerializeField] public int count;
    [SerializeField] public IntIntDict counts = new IntIntDict();

    public BaseLevelCondition(JToken source)
    {
        // type is required, since the explicit int cast throws when the key is absent. value and
        // count fall back to 0 through TryParse.
        type = (int) source["type"];
        int.TryParse((string) source["value"], out value);
        int.TryParse((string) source["count"], out count);

        // This is a virtual call from the constructor, so an override runs after the subclass's
        // field initializers but before its constructor body.
        Load(source);
    }

    public virtual void Load(JToken source)
    {
        // source["collection"] must be present; an empty array leaves counts untouched.
        foreach (JToken collection in source["collection"])
        {
            int id = -1;
            int.TryParse((string) collection["id"], out id);

            int count;
            int.TryParse((string) collection["count"], out count);

            counts.Set(id, count);
        }
    }

    public virtual string localeName
    {
        get { return string.Empty; }
    }

    public virtual string hintName
    {
        get { return "turn"; }
    }

    public virtual string levelTitlePillowName
    {
        get { return "usual"; }
    }

    public virtual string pillowName
    {
        get { return string.Empty; }
    }

    /// <summary>
    /// load lib params that are not loaded on server side
    /// </summary>
    public virtual void loadLibDependentParams(LevelLibItem libItem)
    {
    }

    /// <summary>
    /// Sums value and count when positive, plus every entry in counts. For example, value 3, count
    /// -1 and counts {5: 2, 7: 4} give 3 + 0 + 2 + 4 = 9.
    /// </summary>
    public int GetTotalCount()
    {
        int result = 0;

        if (value > 0)
            result += value;

        if (count > 0)
            result += count;
        
        foreach (int v in counts.Values)
        {
            result += v;
        }
        
        return result;
    }
    
    public string SpriteName
    {
        get
        {
            // Types 2 and 17 share an icon, as do types 4 and 5; any type not listed returns
            // string.Empty.
            switch (type)
            {
                case 1:
                    return "ico_condition_4_50x50";
                
                case 3:
                    return "ico_condition_5_50x50";

                case 2:
                case 17:
                    return "ico_condition_1_50x50";
                
                case 4:
                    return "bird_00_42x42";
                
                case 5:
                    return "bird_00_42x42";

                case 7:
                    return "timer_bomb_50x50";
                
                case 14:
                    return "ico_condition_mummy_34x70";
                
                case 12:
                    return "ico_condition_chest_70x70";
                
                case 10:
                    return "ico_condition_bubble_70x70";
                
                case 16:
                    return "ico_condition_snitch_70x70";
                
                case 11:
                    return "ico_condition_feed_cat_70x70";
                
                case 13:
                    return "ico_condition_mouse_70x70";

                // Type 8 leaves the switch and picks an icon by comboType, so a type-8 condition
                // must be a ComboLevelCondition or the cast below throws InvalidCastException.
                case 8:
                    break;

                default:
                    return string.Empty;
            }

            switch (((ComboLevelCondition) this).comboType)
            {
                case 0:
                    return "ico_condition_figure_of_five";
                
                case 1:
                    return "ico_condition_four_ver";
                case 2:
                    return "ico_condition_four_hor";
                case 3:
                    return "ico_condition_line_of_five";

                default:
                    return string.Empty;
            }
        }
    }
}

namespace ConditionDict
{
    [Serializable]
    public class IntIntDict : SerializeDictionary<int, int, IntIntPair>
    {
        public void Set(int key, int value)
        {
            // Wraps key and value in a pair so callers can pass them directly.
            Set(new IntIntPair(key, value));
        }
    }
    
    [Serializable]
    public class IntIntPair : SerializeKeyAndValue<int, int>
    {
        public IntIntPair(int key, int value) : base(key, value)
        {
        }
    }
}
