/*
 * Loads the market's movie clips once from a prefab and hands them out by library id, for both
 * market items and boosts. All clips are created hidden and parented under ContentHelper. The Get
 * methods activate and return a shared clip, and Clear hides the clips and reparents them under
 * ContentHelper again.
 */
using UnityEngine;

public class MarketContent
{
	private MovieClip item3;
	private MovieClip item4;
	private MovieClip item5;
	private MovieClip item6;
	private MovieClip item7;
	private MovieClip item8;
	private MovieClip item9;
	private MovieClip item10;
	private MovieClip item11;
	private MovieClip item12;
	private MovieClip item13;
	private MovieClip item14;
	private MovieClip item15;
	private MovieClip item17;
	private MovieClip item19;

	private GameObject prefab;
	private MovieClipController mcc;

	public MarketContent()
	{
		// The prefab must exist in Resources, because the next line reads a component from it.
		prefab = Resources.Load<GameObject>("Market/marketContent");
		mcc = prefab.GetComponent<MovieClipController>();
	}

	/// <summary>
	/// Init must run before the Get methods, since the item fields are null until it does.
	/// </summary>
	public void Init()
	{
		LoadItem(out item3, "item_3");
		LoadItem(out item4, "item_4");
		LoadItem(out item5, "item_5");
		LoadItem(out item6, "item_6");
		LoadItem(out item7, "item_7");
		LoadItem(out item8, "item_8");
		LoadItem(out item9, "item_9");
		LoadItem(out item10, "item_10");
		LoadItem(out item11, "item_11");
		LoadItem(out item12, "item_12");
		LoadItem(out item13, "item_13");
		LoadItem(out item14, "item_14");
		LoadItem(out item15, "item_15");
		LoadItem(out item17, "item_17");
		LoadItem(out item19, "item_19");
	}

	private void LoadItem(out MovieClip mc, string name)
	{
		// Clip names do not match library ids. For example, market id 9 returns the clip named
		// item_11.
		mc = mcc.GetMovieClip(name, 0, "Windows");
		// Each clip starts hidden under ContentHelper until a Get method activates it.
		mc.gameObject.SetActive(false);
		mc.transform.parent = ContentHelper.instance.transform;
	}

	public MovieClip GetMarketItem(MarketLibItem lib)
	{
		// Unknown ids return null, and the caller receives no clip.
		switch (lib.id)
		{
			case 9:
				// Market items use sorting order 0 and boosts use 1. Some clips serve both: item4
				// is returned for market id 19 and boost id 1. The same instance comes back each
				// time, so the later call sets its sorting order.
				item11.sortingOrder = 0;
				item11.gameObject.SetActive(true);
				return item11;
			case 10:
				item13.sortingOrder = 0;
				item13.gameObject.SetActive(true);
				return item13;
			case 11:
				item12.sortingOrder = 0;
				item12.gameObject.SetActive(true);
				return item12;
			case 12:
				item14.sortingOrder = 0;
				item14.gameObject.SetActive(true);
				return item14;
			case 13:
				item15.sortingOrder = 0;
				item15.gameObject.SetActive(true);
				return item15;
			case 15:
				item17.sortingOrder = 0;
				item17.gameObject.SetActive(true);
				return item17;
			case 18:
				item9.sortingOrder = 0;
				item9.gameObject.SetActive(true);
				return item9;
			case 19:
				item4.sortingOrder = 0;
				item4.gameObject.SetActive(true);
				return item4;
			case 20:
				item8.sortingOrder = 0;
				item8.gameObject.SetActive(true);
				return item8;
			case 21:
				item10.sortingOrder = 0;
				item10.gameObject.SetActive(true);
				return item10;
			case 22:
				item7.sortingOrder = 0;
				item7.gameObject.SetActive(true);
				return item7;
			case 23:
				item6.sortingOrder = 0;
				item6.gameObject.SetActive(true);
				return item6;
			case 24:
				item5.sortingOrder = 0;
				item5.gameObject.SetActive(true);
				return item5;
			case 32:
				item19.sortingOrder = 0;
				item19.gameObject.SetActive(true);
				return item19;
			default:
				return null;
		}
	}

	public MovieClip GetBoostItem(BoostLibItem lib)
	{
		switch (lib.id)
		{
			case 1:
				item4.sortingOrder = 1;
				item4.gameObject.SetActive(true);
				return item4;
			case 7:
				item9.sortingOrder = 1;
				item9.gameObject.SetActive(true);
				return item9;
			case 8:
				item8.sortingOrder = 1;
				item8.gameObject.SetActive(true);
				return item8;
			case 9:
				item3.sortingOrder = 1;
				item3.gameObject.SetActive(true);
				return item3;
			case 10:
				item6.sortingOrder = 1;
				item6.gameObject.SetActive(true);
				return item6;
			case 11:
				item10.sortingOrder = 1;
				item10.gameObject.SetActive(true);
				return item10;
			default:
				return null;
		}
	}

	private void UnloadItem(MovieClip mc)
	{
		// Null clips are skipped, so Clear is harmless before Init.
		if (mc != null)
		{
			mc.gameObject.SetActive(false);
			// Reparenting takes back clips that callers moved under their own UI.
			mc.transform.parent = ContentHelper.instance.transform;
		}
	}

	public void Clear()
	{
		UnloadItem(item3);
		UnloadItem(item4);
		UnloadItem(item5);
		UnloadItem(item6);
		UnloadItem(item7);
		UnloadItem(item8);
		UnloadItem(item9);
		UnloadItem(item10);
		UnloadItem(item11);
		UnloadItem(item12);
		UnloadItem(item13);
		UnloadItem(item14);
		UnloadItem(item15);
		UnloadItem(item17);
		UnloadItem(item19);
	}
}
