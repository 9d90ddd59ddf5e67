using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

/// <summary>
/// Singleton registry of every content catalog; Load fills them from one server JSON object and
/// PostLoad repeats until all report done.
/// </summary>
public class LibraryList
{
	public GemLibrary gems { get; private set; }
	public LevelLibrary levels { get; private set; }
	public QuestLevelLibrary questLevels { get; private set; }
	public ColorLibrary colors { get; private set; }
	public CellElementLibrary cellElements { get; private set; }
	public ZoneLibrary zones { get; private set; }
	public MapLibrary maps { get; private set; }
	public BoostLibrary boosts { get; private set; }
	public CurrencyLibrary currency { get; private set; }
	public BundleLibrary bundles { get; private set; }
	public StatueLibrary statues { get; private set; }
	public StatueFragmentLibrary statueFragments { get; private set; }
	public MarketLibrary market { get; private set; }
	public BankLibrary bank { get; private set; }
	public GoalLibrary goals { get; private set; }
	public ViralityLibrary virality { get; private set; }
	public DailyBonusLibrary dailyBonus { get; private set; }

	private List<BaseLibrary> list = new List<BaseLibrary>();
	private Dictionary<string, BaseLibrary> dict = new Dictionary<string, BaseLibrary>();

	public bool isLoaded { get; private set; }

	/// <summary>
	/// Built once in the static initializer, so the constructor runs before any caller can reach
	/// instance.
	/// </summary>
	private static readonly LibraryList _instance = new LibraryList();
	static public LibraryList instance { get { return _instance; } }

	private int postLoadCountComplete = 0;

	public LibraryList()
	{
		isLoaded = false;

		// dict keys are the names GetLibItem accepts; they are not always the JSON keys Load
		// reads, e.g. "cellElement" here against "cell_element" there.
		currency = new CurrencyLibrary();
		dict["currency"] = currency;
		list.Add(currency);

		colors = new ColorLibrary();
		dict["color"] = colors;
		list.Add(colors);

		gems = new GemLibrary();
		dict["gem"] = gems;
		list.Add(gems);

		cellElements = new CellElementLibrary();
		dict["cellElement"] = cellElements;
		list.Add(cellElements);

		// levels goes into dict but not list, so PostLoad and Clear skip it and Load never fills
		// it.
		levels = new LevelLibrary();
		dict["level"] = levels;

		questLevels = new QuestLevelLibrary();
		dict["questLevel"] = questLevels;
		list.Add(questLevels);

		zones = new ZoneLibrary();
		dict["zone"] = zones;
		list.Add(zones);

		maps = new MapLibrary();
		dict["map"] = maps;
		list.Add(maps);

		boosts = new BoostLibrary();
		dict["boost"] = boosts;
		list.Add(boosts);

		// bundles goes into list but not dict, so GetLibItem cannot reach it by name.
		bundles = new BundleLibrary();
		list.Add(bundles);

		statues = new StatueLibrary();
		dict["statue"] = statues;
		list.Add(statues);

		statueFragments = new StatueFragmentLibrary();
		dict["statueFragment"] = statueFragments;
		list.Add(statueFragments);

		market = new MarketLibrary();
		dict["market"] = market;
		list.Add(market);

		bank = new BankLibrary();
		dict["bank"] = bank;
		list.Add(bank);

		goals = new GoalLibrary();
		dict["goal"] = goals;
		list.Add(goals);

		virality = new ViralityLibrary();
		dict["virality"] = virality;
		list.Add(virality);

		dailyBonus = new DailyBonusLibrary();
		dict["daily_bonus"] = dailyBonus;
		list.Add(dailyBonus);
	}

	public void Load (JToken source)
	{
		// Reset so a second Load counts post-load completions from zero again.
		postLoadCountComplete = 0;
		currency.Load(source["currency"]);
		colors.Load(source["color"]);
		gems.Load(source["gem"]);
		cellElements.Load(source["cell_element"]);
		zones.Load(source["zone"]);
		maps.Load(source["map"]);
		boosts.Load(source["boost"]);
		bundles.Load(source["bundle"]);
		statues.Load(source["statue"]);
		statueFragments.Load(source["fragments"]);
		market.Load(source["market"]);
		bank.Load(source["bank"]);
		// Goals load from the "prompt_referral" key, not "goal".
		goals.Load(source["prompt_referral"]);
		virality.Load(source["virality"]);
		questLevels.Load(source["level_quest"]);
		dailyBonus.Load(source["daily_bonus"]);

		PostLoad();
	}

	/// <summary>
	/// Recurses until every library in list has reported PostLoad success, then sets isLoaded. Each
	/// pass counts successes again, so the total only equals list.Count when every library finishes
	/// in the same pass; otherwise the recursion has no other exit.
	/// </summary>
	public void PostLoad()
	{
		if (postLoadCountComplete == list.Count)
		{
			isLoaded = true;
			return;
		}

		foreach (BaseLibrary library in list)
		{
			if (library.isNeedPostLoad)
			{
				if (library.PostLoad())
				{
					postLoadCountComplete++;
				}
			}
		}

		PostLoad();
	}

	/// <summary>
	/// Returns null for a null or unknown library name as well as for an unknown id.
	/// </summary>
	public BaseLibItem GetLibItem(string libraryName, int id)
	{
		BaseLibrary library;
		if (libraryName == null || !dict.TryGetValue(libraryName, out library))
			library = null;

		return library != null ? library.GetBaseItem(id) : null;
	}


	/// <summary>
	/// Only libraries in list are cleared; levels keeps its items.
	/// </summary>
	public void Clear ()
	{
		foreach (BaseLibrary library in list)
		{
			library.Clear();
		}

		isLoaded = false;
	}
}
