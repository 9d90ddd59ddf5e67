/*
 * Quest level data item: after the base fields, it reads the market and virality ids and builds a
 * Needs object from the needs entry.
 */
using Newtonsoft.Json.Linq;

public class QuestLevelLibItem : BaseLibItem
{
	public int marketID { get; private set; }
	public int viralityID { get; private set; }

	public Needs needs { get; private set; }


	public QuestLevelLibItem() {}

	public override void Load(JToken source)
	{
		base.Load(source);
		marketID = (int)source["market_id"];
		viralityID = (int)source["virality_id"];
		needs = new Needs(source["needs"]);
	}

}
