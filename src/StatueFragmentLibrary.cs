/*
 * Library of statue fragments: Init publishes the static instance, CreateItem makes fragment
 * items, and GetItem returns them typed, or null when absent.
 */
using Newtonsoft.Json.Linq;

public class StatueFragmentLibrary : BaseLibrary
{
	public StatueFragmentLibrary() {}

	public static StatueFragmentLibrary instance { get; private set; }

	public override void Init()
	{
		instance = this;
	}

	public override BaseLibItem CreateItem()
	{
		return new StatueFragmentLibItem();
	}

	public StatueFragmentLibItem GetItem(int id)
	{
		return GetBaseItem(id) as StatueFragmentLibItem;
	}
}
