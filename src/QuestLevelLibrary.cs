/*
 * Library of quest level items. Init publishes this object as the static instance and CreateItem
 * makes QuestLevelLibItem objects. GetItem returns null for an unknown id or for an item of
 * another type.
 */
using Newtonsoft.Json.Linq;

public class QuestLevelLibrary : BaseLibrary
{
	public QuestLevelLibrary() {}

	public static QuestLevelLibrary instance { get; private set; }

	public override void Init()
	{
		instance = this;
	}
	
	public override BaseLibItem CreateItem()
	{
		return new QuestLevelLibItem();
	}
	
	public QuestLevelLibItem GetItem(int id)
	{
		return GetBaseItem(id) as QuestLevelLibItem;
	}
	
	protected override void PostLoadDone()
	{
		base.PostLoadDone();
	}
	
	
	public override void Clear ()
	{
		base.Clear();
	}
}
