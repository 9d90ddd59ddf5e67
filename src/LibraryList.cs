/*
 * Holds every game data library in one shared instance and loads them all from a single JSON tree.
 * The constructor creates each library, adds it to the list that Load, PostLoad and Clear walk,
 * and registers most of them under a lookup name for GetLibItem. Load fills each library from its
 * own JSON key, then PostLoad repeats passes until all libraries have finished, and only then is
 * isLoaded set. Clear empties them again so another Load can follow.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

public class LibraryList
{
	public GemLibrary gems { get; private set; }
	public LevelLibrary levels { get; private set; }
	public LevelQuestLibrary questLevels { get; private set; }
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
	public VideoAdsLibrary videoAds { get; private set; }
	public TargetLibrary targets { get; private set; }
	public CatchMeLibrary catchMe { get; private set; }
	public SmartBoostLibrary smartBoosts { get; private set; }
	public IntegrationLibrary integrations { get; private set; }
	public BuffLibrary buffs { get; private set; }

	/// <summary>
	/// Every library in creation order. Its Count is the target that PostLoad counts up to, which
	/// is 23 here.
	/// </summary>
	private List<BaseLibrary> list = new List<BaseLibrary>();
	/// <summary>
	/// Lookup names for GetLibItem. These are not the JSON keys that Load reads: for example,
	/// cellElement here matches cell_element in the data.
	/// </summary>
	private Dictionary<string, BaseLibrary> dict = new Dictionary<string, BaseLibrary>();

	public bool isLoaded { get; private set; }

	/// <summary>
	/// Created once, when the type is first used; all libraries are built by the constructor at
	/// that point.
	/// </summary>
	private static readonly LibraryList _instance = new LibraryList();
	static public LibraryList instance { get { return _instance; } }

	/// <summary>
	/// Number of libraries that have reported PostLoad success since the last Load reset it to
	/// zero.
	/// </summary>
	private int postLoadCountComplete = 0;

	public LibraryList()
	{
		isLoaded = false;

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

		levels = new LevelLibrary();
		dict["level"] = levels;
		list.Add(levels);

		questLevels = new LevelQuestLibrary();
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

		// Bundles join the list but get no lookup name, so GetLibItem cannot return bundle items.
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

		videoAds = new VideoAdsLibrary();
		dict["video_ads"] = videoAds;
		list.Add(videoAds);

		targets = new TargetLibrary();
		dict["target"] = targets;
		list.Add(targets);

		catchMe = new CatchMeLibrary();
		dict["catch_me"] = catchMe;
		list.Add(catchMe);

		smartBoosts = new SmartBoostLibrary();
		dict["smart_boost"] = smartBoosts;
		list.Add(smartBoosts);

		integrations = new IntegrationLibrary();
		dict["integration"] = integrations;
		list.Add(integrations);

		buffs = new BuffLibrary();
		dict["buff"] = buffs;
		list.Add(buffs);
	}

	public void Load (JToken source)
	{
		postLoadCountComplete = 0;
		// Controls (the tuning values) come first: the cell element and gem checks read them.
		source["controls"].ToObject<Controls>().Init();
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
		goals.Load(source["prompt_referral"]);
		virality.Load(source["virality"]);
		// Load runs in this call order, not in list order, so quest levels and levels load after
		// most other libraries.
		questLevels.Load(source["level_quest"]);
		dailyBonus.Load(source["daily_bonus"]);
		levels.Load(source["level"]);
		videoAds.Load(source["video_ads"]);
		targets.Load(source["target"]);
		catchMe.Load(source["catch_me"]);
		smartBoosts.Load(source["smart_boost"]);
		integrations.Load(source["integration"]);
		buffs.Load(source["buff"]);

		// Post-load starts only after every library has loaded its own data.
		PostLoad();
	}

	/// <summary>
	/// Recurses until every library in list has reported PostLoad success, then sets isLoaded. A
	/// library reports success once: it then no longer needs post-load and later passes skip it.
	/// </summary>
	public void PostLoad()
	{
		// Example: if 20 of the 23 libraries succeed on the first pass and the other 3 on the
		// second, the count goes to 20 and then 23, and the third call ends here.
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

	public BaseLibItem GetLibItem(string libraryName, int id)
	{
		BaseLibrary library;
		// A null or unknown name gives null instead of throwing. Otherwise the library resolves
		// the id: for example, ("zone", 5) asks the zone library for item 5.
		if (libraryName == null || !dict.TryGetValue(libraryName, out library))
			library = null;

		return library != null ? library.GetBaseItem(id) : null;
	}


	/// <summary>
	/// Clears every library; Load fills them again.
	/// </summary>
	public void Clear ()
	{
		foreach (BaseLibrary library in list)
		{
			library.Clear();
		}

		// The post-load counter is reset by the next Load, not here.
		isLoaded = false;
	}
}
