using System.Collections.Generic;
using Newtonsoft.Json.Linq;

/// <summary>
/// A statue and the set of fragment ids it is built from.
/// </summary>
public class StatueLibItem : BaseLibItem
{
	public Dictionary<int, int> fragments { get; private set; }
	public string description { get; private set; }

	public StatueLibItem() {}

	public override void Load(JToken source)
	{
		base.Load(source);

		description = (string)source["description"];
		fragments = new Dictionary<int, int>();

		// The value 1 is a placeholder; only the keys are used as a set. A repeated id in
		// fragment_list throws ArgumentException.
		foreach (JToken jToken in source["fragment_list"])
		{
			fragments.Add((int)jToken, 1);
		}
	}
}

/// <summary>
/// A statue the player collects: its id and the fragments gathered so far (fragment id, count)
/// </summary>
public class StatueItemStruct
{
    public int id;
    public Dictionary<int, int> fragments = new Dictionary<int, int>();
}
