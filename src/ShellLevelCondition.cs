/*
 * Built by LevelConditions for type 2 entries. BaseLevelCondition does the parsing, and this class
 * overrides four name properties, returning "shells" for localeName and "shell" for the hint,
 * level-title pillow and pillow names.
 */
using System;
using Newtonsoft.Json.Linq;


[Serializable]
public class ShellLevelCondition : BaseLevelCondition
{
    public ShellLevelCondition(JToken source)
        : base(source)
    {

    }

    public override string localeName
    {
        get
        {
            return "shells";
        }
    }

    public override string hintName
    {
        get
        {
            return "shell";
        }
    }

    public override string levelTitlePillowName
    {
        get
        {
            return "shell";
        }
    }

    public override string pillowName
    {
        get { return "shell"; }
    }
}
