/*
 * Records which tutorial scenarios the player has passed and saves them as one comma-separated
 * string. For example, the list [3, 7] is saved as "3,7" and loaded back into the same list.
 */
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

public class PlayerTutorialData
{
    public PlayerTutorialData()
    {
        passedScenarios = new List<int>();
    }

    public List<int> passedScenarios { get; private set; }

    public bool TestScenarioPassed(int scenario)
    {
        return passedScenarios.IndexOf(scenario) >= 0;
    }

    public void PassScenario(int scenario)
    {
        // Nothing prevents duplicates, so passing the same scenario twice stores it twice.
        passedScenarios.Add(scenario);
    }

    public void LoadFromSave(JToken source)
    {
        passedScenarios.Clear();

        // An empty string means no scenarios have been passed, and the list is left empty.
        if (((string) source).Length == 0) return;

        string[] segments = ((string) source).Split(',');

        foreach (var num in segments)
        {
            passedScenarios.Add(System.Convert.ToInt32(num));
        }
    }

    public string ToJson()
    {
        string result = string.Empty;

        foreach (var scenario in passedScenarios)
        {
            result += scenario + ",";
        }

        // Removes the trailing comma left by the loop; an empty list gives an empty string.
        result = result.TrimEnd(',');

        return result;
    }
}
