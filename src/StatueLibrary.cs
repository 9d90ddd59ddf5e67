/*
 * Library of statues: Init publishes the static instance, CreateItem makes StatueLibItem objects,
 * and GetItem returns them typed, or null when absent.
 */
using Newtonsoft.Json.Linq;

public class StatueLibrary : BaseLibrary
{
	public StatueLibrary() {}

	public static StatueLibrary instance { get; private set; }

	public override void Init()
	{
		instance = this;
	}

	public override BaseLibItem CreateItem()
	{
		return new StatueLibItem();
	}

	public StatueLibItem GetItem(int id)
	{
		return GetBaseItem(id) as StatueLibItem;
	}
}
