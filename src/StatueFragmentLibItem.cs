/*
 * Statue fragment item read from a two-element array: position 0 holds its id and position 1 its
 * part number.
 */
using Newtonsoft.Json.Linq;

public class StatueFragmentLibItem : BaseLibItem
{
	public string description { get; private set; }
	public int num { get; private set; }

	public StatueFragmentLibItem() {}

	public override void Load(JToken source)
	{
		base.Load(source);
		
		num = (int)source[1];
		// Read after base.Load, so the array's first element becomes the final id.
		id = (int)source[0];
	}
}
