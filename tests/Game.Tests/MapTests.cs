/*
 * Drives the game through its menu and map screens, clicking UI objects by name or path and
 * waiting on conditions with timeouts. Each test returns at once when Isolate() is true. Otherwise
 * it may start a server with StartServer or seed the server's store with SeedPresents. It then
 * reaches the map through StartToMapWith, which writes level completion results into UserData
 * before pressing Play. Assertions read live state (UserData, Money, scene objects) and the
 * server's stored JSON through ServerStore. Both presents tests call SeedPresents before SignIn,
 * so the store file is written first.
 */
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

public class MapTests : GameTest
{
    /// <summary>Loads to the menu, gives the player these stars on levels 1..lastLevel, and opens the map with Play.</summary>
    private void StartToMapWith(int lastLevel, int stars)
    {
        StartToMenu();
        // Maps a star count to a score: 3 gives 4000, 2 gives 2500, and any other value, 0
        // included, gives 1000. With lastLevel 0 the loop adds nothing, so StartToMapWith(0, 0)
        // opens the map with no levels done.
        int score = stars == 3 ? 4000 : stars == 2 ? 2500 : 1000;
        for (int id = 1; id <= lastLevel; id++)
            UserData.instance.levelStatistics.AddCompletionResult(LevelLibrary.instance.GetItem(id), score);
        Do("click playBtn");
        Assert.True(WaitFor(() => GlobalSceneManager.instance.IsMapScene() && MapScene.instance != null), "the map did not open");
        Wait(1);
        // Returns only once CatchMeManager has stopped running, so every test begins its clicks on
        // a map where it is idle.
        Assert.True(WaitFor(() => !CatchMeManager.Instance.IsRunning), "the kitten kept running");
    }

    [Fact]
    public void PillowOpensTheStartLevelWindowAndPlayStartsTheLevel()
    {
        if (Isolate()) return;
        // Eight levels at one star (1000 each) leave level 9 as the one whose pillow opens a
        // start-level window, as the id check below confirms.
        StartToMapWith(8, 1);

        Do("click Pillow_9");
        Assert.True(WaitFor(() => Find("WindowStartLevel(Clone)") != null, 3f), "no start-level window\n" + string.Join("\n", Errors));
        Assert.Equal(9, Find("WindowStartLevel(Clone)").GetComponent<StartLevelWindowController>().levelLib.id);
        // The goals: the score to reach, then each of the level's conditions.
        StartLevelConditionItemController[] goals = Find("goalsContent").GetComponentsInChildren<StartLevelConditionItemController>();
        // The expected list is null followed by level 9's conditions in order. The null entry is
        // the score goal, whose label the next line checks.
        Assert.Equal(new BaseLevelCondition[] { null }.Concat(LevelLibrary.instance.GetItem(9).conditions.allConditions), goals.Select(g => g.condition));
        Assert.Equal("1000", goals[0].transform.Find("starsLabel").GetComponent<UILabel>().text);

        Do("click WindowStartLevel(Clone)/buttonsController/playBtn");
        Assert.True(WaitFor(() => GlobalSceneManager.instance.IsLevelScene(), 10f), "the level did not open");
    }

    [Fact]
    public void ZoneQuestAsksForStarsThenLetsThePlayerIntoTheNextZone()
    {
        if (Isolate()) return;
        // With levels 1 to 10 at one star each, pillow 11 opens the select-level window instead of
        // the start window, and its stars_full text reads /15.
        StartToMapWith(10, 1);

        Do("click Pillow_11");
        Assert.True(WaitFor(() => Find("SelectLevelWindow(Clone)") != null, 3f), "no select-level window\n" + string.Join("\n", Errors));
        Assert.Equal("/15", Find("SelectLevelWindow(Clone)").GetComponent<SelectLevelController>().stars_full.text);
        Do("click SelectLevelWindow(Clone)/closeBtn");
        Assert.True(WaitFor(() => Find("SelectLevelWindow(Clone)") == null, 3f), "the select-level window stayed");

        // Re-recording levels 1 to 5 at 4000 is meant to lift them to three stars. The failure
        // message below counts 20 stars, five levels at three plus five at one, which passes the
        // 15 asked for.
        for (int id = 1; id <= 5; id++)
            UserData.instance.levelStatistics.AddCompletionResult(LevelLibrary.instance.GetItem(id), 4000);
        Do("click Pillow_11");
        Assert.True(WaitFor(() => Find("WindowStartLevel(Clone)") != null, 3f), "20 stars did not open level 11");

        Do("click previousMapBtn");                                 // the change-map button goes back to the first zone's map
        Assert.True(WaitFor(() => Find("Pillow_10") != null && Find("Pillow_11") == null, 10f), "the previous map did not open");
    }

    [Fact]
    public void OnAMiddleMapEachArrowOpensItsOwnMap()
    {
        if (Isolate()) return;
        // Map 2 offers map 3 once map 3's bundle is cached, as a level's background download caches it.
        StartServer(null, c => ((JArray)c["bundle"]).Add(JObject.Parse("{id: 3, url: 'https://cdn.game.example/bundles/map_3', crc: '1', globalMapID: 3, map: 3, order: 3}")));
        // Sixteen levels at three stars put the map on level 17's zone. previousMapBtn therefore
        // leads to map 2, which holds pillow 16.
        StartToMapWith(16, 3);
        BundleLibItem bundle = BundleLibrary.instance.GetItemByMap(3);
        // Downloads map 3's bundle with an empty callback only to cache it. Map 2 shows nextMapBtn
        // for map 3 only when that bundle is cached, so without this step the wait below times
        // out.
        Main.instance.StartCoroutine(DLCManager.DownloadAssetBundle(bundle.url, 0, "map", bundle, (asset, item) => { }));
        Wait(1);
        Do("click previousMapBtn");
        Assert.True(WaitFor(() => Find("Pillow_16") != null && Find("nextMapBtn") != null, 10f), "map 2 did not open with both arrows");
        Wait(1);
        Do("click nextMapBtn");
        Assert.True(WaitFor(() => Find("Pillow_17") != null && Find("Pillow_16") == null, 10f), "the next map did not open");
    }


    [Fact]
    public void BankPurchaseIsUnpaidAndTheVideoGivesFreeCurrency()
    {
        if (Isolate()) return;
        StartServer();
        StartToMapWith(0, 0);
        int before = Money;

        Do("click moneyBtn");
        Assert.True(WaitFor(() => Find("WindowBank(Clone)") != null, 3f), "no bank\n" + string.Join("\n", Errors));
        Wait(1);
        // Checks the price text in the frame dump rather than reading one label object.
        Assert.Contains("[label \"0.99 USD\"]", FrameLoop.Dump());
        Assert.Equal(3, Find("viewPortraitNormal/itemsGrid").transform.childCount); // the coin packs, not the infinite lives
        Do("click WindowBankItem(Clone)/buyButton");
        Wait(1);
        // The buy click alone credits nothing: Money is still the value read before the bank
        // opened.
        Assert.Equal(before, Money);

        Do("click viewPortraitNormal/freeBtn");
        // The free button's video credits exactly Controls.instance.freeBows on top of the
        // starting money.
        Assert.True(WaitFor(() => Money == before + Controls.instance.freeBows, 10f), "no free currency\n" + string.Join("\n", Errors));
    }

    [Fact]
    public void MarketSellsForSoftCurrencyAndSendsAShortPlayerToTheBank()
    {
        if (Isolate()) return;
        StartServer();
        StartToMapWith(8, 1);
        // Sets currency 2, the balance the Money checks follow, to 40, so two buys priced 20 drain
        // it: 40-20=20, then 20-20=0.
        UserData.instance.money.SetCount(CurrencyLibrary.instance.GetItem(2).name, 40);

        Do("click marketBtn");
        Assert.True(WaitFor(() => UnityEngine.Object.FindObjectOfType<MarketWindowItemController>() != null, 10f), "no market\n" + string.Join("\n", Errors));

        Do("click buyBtn 2");                                       // the second row, "Market 21": a whip for 20
        Assert.Equal(20, Money);
        Assert.Equal(1, Boosts(1));
        Do("click buyBtn 3");                                       // "Market 26": a line transformer for 20
        Assert.Equal(0, Money);
        Assert.Equal(1, Boosts(6));

        // A third buy at a balance of 0 opens the bank instead. Boosts(1) stays at 1, so nothing
        // was granted.
        Do("click buyBtn 2");
        Assert.True(WaitFor(() => Find("WindowBank(Clone)") != null, 3f), "short of money, the bank did not open");
        Assert.Equal(1, Boosts(1));
    }

    [Fact]
    public void BuyBoostWindowSellsTheMarketBoost()
    {
        if (Isolate()) return;
        StartToMapWith(8, 1);
        UserData.instance.money.SetCount(CurrencyLibrary.instance.GetItem(2).name, 50);
        Do("click marketBtn");
        Assert.True(WaitFor(() => UnityEngine.Object.FindObjectOfType<MarketWindowItemController>() != null, 10f), "no market");

        Do("click infoBtn 2");                                      // "Market 21"
        Assert.True(WaitFor(() => Find("WindowBoostBuy(Clone)") != null, 3f), "no buy-boost window\n" + string.Join("\n", Errors));
        Wait(1);
        Do("click WindowBoostBuy(Clone)/portraitView/buyBtn");
        // 50 minus the row-2 price of 20 leaves 30. The boost lands in boosts[1], the same slot
        // the market buy fills.
        Assert.Equal(30, Money);
        Assert.Equal(1, UserData.instance.boosts[1]);
        Assert.True(WaitFor(() => Find("WindowBoostBuy(Clone)") == null, 3f), "the buy-boost window stayed");
    }

    [Fact]
    public void DailyBonusGivesTheDaysGiftAndMovesTheStreakOn()
    {
        if (Isolate()) return;
        StartServer();
        StartToMapWith(8, 1);
        // Zeroing currency 2 makes the day-1 gift the whole balance, so Money == 20 identifies it.
        UserData.instance.money.SetCount(CurrencyLibrary.instance.GetItem(2).name, 0);

        Do("click dailyBtn");
        Assert.True(WaitFor(() => Find("WindowDailyBonus(Clone)") != null, 3f), "no daily bonus\n" + string.Join("\n", Errors));
        Wait(1);
        Do("click WindowDailyBonus(Clone)/continueBtn");
        Assert.True(WaitFor(() => Money == 20, 5f), "no day-1 gift\n" + string.Join("\n", Errors));
        // Claiming day 1 moves dailyBonusGrade on to 2.
        Assert.Equal(2, UserData.instance.dailyBonusGrade);
    }

    [Fact]
    public void DailyBonusStreakGoesOnNextDayRestartsAfterAGapAndIsRefusedTheSameDay()
    {
        if (Isolate()) return;
        StartServer();
        StartToMapWith(8, 1);
        // 86400 seconds is one day. Each ClaimDailyBonus call below backdates dailyBonusLastTaken
        // from this timestamp.
        int now = PFExtensions.PFExtension.GetTimestamp();

        Assert.Equal(40, ClaimDailyBonus(now - 86400, 3));       // yesterday, day 3 of the streak: day 3's gift
        Assert.Equal(4, UserData.instance.dailyBonusGrade);
        Assert.Equal(20, ClaimDailyBonus(now - 2 * 86400, 3));   // a day missed: back to day 1
        Assert.Equal(2, UserData.instance.dailyBonusGrade);
        // Taken at now, the claim pays 0, shows a WindowInfo and leaves the grade at 2.
        Assert.Equal(0, ClaimDailyBonus(now, 2));                // taken today already
        Assert.NotNull(Find("WindowInfo(Clone)"));
        Assert.Equal(2, UserData.instance.dailyBonusGrade);
    }

    /// <summary>Opens the daily bonus as last taken at that time on that streak day, claims it, and gives the soft currency it brought.</summary>
    private int ClaimDailyBonus(int lastTaken, int grade)
    {
        // Overwrites both streak fields directly, so each call is independent of earlier claims.
        UserData.instance.dailyBonusLastTaken = lastTaken;
        UserData.instance.dailyBonusGrade = grade;
        int before = Money;
        WindowsManager.instance.ShowDailyBonus();
        Assert.True(WaitFor(() => Find("WindowDailyBonus(Clone)") != null, 3f), "no daily bonus");
        Wait(1);
        Do("click WindowDailyBonus(Clone)/continueBtn");
        Assert.True(WaitFor(() => Find("WindowDailyBonus(Clone)") == null, 5f), "the daily bonus stayed\n" + string.Join("\n", Errors));
        // Returns the change in Money, which is 0 when the window closes without a gift.
        return Money - before;
    }

    [Fact]
    public void PresentsInboxAcceptsAndDeclinesGiftsAndCountsThem()
    {
        if (Isolate()) return;
        // Seeds notifications 1 and 2 with virality 14 and notification 3 with virality 2. The
        // badge count waits for all three.
        SeedPresents(14, 14, 2);
        SignIn();
        Assert.True(WaitFor(() => UserData.instance.viralityCount == 3, 5f), "the badge does not count the presents");
        int before = Money;

        Do("click mailBtn");
        Assert.True(WaitFor(() => UnityEngine.Object.FindObjectsOfType<PresentsItemController>().Length == 3, 10f), "no presents\n" + string.Join("\n", Errors));
        Wait(1);

        Do("click acceptButton 2");                                 // the second gift of three
        Assert.True(WaitFor(() => Present("2") == null, 2f), "the accepted present stayed");
        // Accepting notification 2 pays 10. Declining notification 1 below pays nothing, so Money
        // stays at before + 10.
        Assert.Equal(before + 10, Money);
        Do("key escape");                                           // the reward window
        Do("click cancelButton 1");
        Assert.True(WaitFor(() => Present("1") == null, 2f), "the declined present stayed");
        Assert.Equal(before + 10, Money);

        Do("key escape");
        Assert.True(WaitFor(() => GlobalSceneManager.instance.IsMapScene() && MapScene.instance != null, 10f), "back did not return to the map");
        Wait(1);
        // After returning to the map, the server store keeps only notification 3, the one neither
        // accepted nor declined.
        Assert.Equal(new[] { "3" }, ((JObject)ServerStore()["notifications"]).Properties().Select(p => p.Name));

        // Get-all on a gift of two lives, with a life missing, leaves the shared gift at two lives.
        BaseDropItem life = ViralityLibrary.instance.GetItem(2).drops.items[0];
        // The life gift's drop item comes from ViralityLibrary and is shared by every gift of that
        // id. Setting its count to 2 and then removing one life checks that get-all leaves the
        // library item at 2, even though only one life was missing.
        life.count = 2;
        UserData.instance.life.ChangeCount(-1);
        Do("click mailBtn");
        Assert.True(WaitFor(() => Present("3") != null, 10f), "no present");
        Wait(1);
        Do("click getAllButton");
        Assert.True(WaitFor(() => Present("3") == null, 3f), "get all left the present");
        Assert.Equal(2, life.count);
    }

    [Fact]
    public void PresentsGetAllWithFullLivesAsksOnceThenAcceptsEveryGift()
    {
        if (Isolate()) return;
        // Notification 1 is virality 2, a life gift, and notification 2 is virality 14, which the
        // first presents test shows pays 10.
        SeedPresents(2, 14);
        SignIn();
        int before = Money;
        Do("click mailBtn");
        Assert.True(WaitFor(() => UnityEngine.Object.FindObjectsOfType<PresentsItemController>().Length == 2, 10f), "no presents");
        Wait(1);

        Do("click getAllButton");
        // With lives still full, get-all first raises one WindowAlert. Confirming it accepts both
        // gifts.
        Assert.True(WaitFor(() => Find("WindowAlert(Clone)") != null, 3f), "no warning that full lives lose the gifts");
        Do("click WindowAlert(Clone)/okBtn");
        Assert.True(WaitFor(() => UnityEngine.Object.FindObjectsOfType<PresentsItemController>().Length == 0, 3f), "get all left presents");
        Assert.Equal(0, UserData.instance.viralityCount);
        // Only the coin gift changes Money here, so the balance rises by 10.
        Assert.Equal(before + 10, Money);                           // the coin gift pays its coins, not a life count
        Do("key escape", "key escape");
        Assert.True(WaitFor(() => GlobalSceneManager.instance.IsMapScene() && MapScene.instance != null, 10f), "back did not return to the map");
        Wait(1);
        // Both notifications are gone from the server store.
        Assert.Empty(((JObject)ServerStore()["notifications"]).Properties());
    }

    /// <summary>
    /// Returns null when no present row carries that notification id, which the waits use to detect
    /// a removed gift.
    /// </summary>
    private static PresentsItemController Present(string notificationId) =>
        UnityEngine.Object.FindObjectsOfType<PresentsItemController>().FirstOrDefault(p => p.notificationID == notificationId);

    [Fact]
    public void PayingPlayerIsAskedForFeedbackAndRewardedForIt()
    {
        if (Isolate()) return;
        StartServer();
        StartToMenu();
        // Marks the player as paying and pre-sets the daily-bonus and tutorial flags. Entering the
        // map then leads to the integration news window, and closing it leads to the feedback
        // question.
        UserData.instance.paid = true;
        Main.dailyBonusShown = true;
        UserData.instance.tutorial.PassScenario(100500);
        for (int id = 1; id <= 8; id++)
            UserData.instance.levelStatistics.AddCompletionResult(LevelLibrary.instance.GetItem(id), 1000);
        int before = Money;
        Do("click playBtn");
        Assert.True(WaitFor(() => Find("WindowIntegrationNews(Clone)") != null, 10f), "no map entry windows");
        Wait(1);
        Do("click WindowIntegrationNews(Clone)/uiPortrait/_closeBtn");
        Assert.True(WaitFor(() => Find("WindowFeedbackAsk(Clone)") != null, 10f), "no feedback question\n" + string.Join("\n", Errors));
        Wait(1);
        Do("click WindowFeedbackAsk(Clone)/viewPortrait/OKBtn");
        Assert.True(WaitFor(() => Find("WindowFeedbackSend(Clone)") != null, 3f), "no feedback form");
        Wait(1);
        Do("click WindowFeedbackSend(Clone)/viewPortrait/uiInput", "type Nice cats");
        Do("click WindowFeedbackSend(Clone)/viewPortrait/OKBtn");
        Assert.True(WaitFor(() => Money == before + Controls.instance.feedbackPrizeCount, 5f), "no feedback reward\n" + string.Join("\n", Errors));
        Assert.True(WaitFor(() => Find("WindowRewardInformer(Clone)") != null, 3f), "the reward is not shown");
        // The server store holds exactly one feedback entry, and its text is what was typed.
        Assert.Equal("Nice cats", (string)((JObject)ServerStore()["feedback"]).Properties().Single().Value["text"]);
        Wait(2);
        // Waiting two more and checking Money again confirms the feedback reward is not paid a
        // second time.
        Assert.Equal(before + Controls.instance.feedbackPrizeCount, Money);
    }

    /// <summary>The server stand-in's store before it starts: the signed-in player's friend 1001 plays, and has sent them these gifts (virality ids).</summary>
    private void SeedPresents(params int[] viralityIds)
    {
        // The creation and last_visit fields use the current Unix time in seconds.
        long now = System.DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        JObject notifications = new JObject();
        for (int i = 0; i < viralityIds.Length; i++)
            notifications[(i + 1).ToString()] = new JObject { ["id"] = (i + 1).ToString(), ["to"] = "vk_1000", ["from"] = "vk_1001", ["virality_id"] = viralityIds[i], ["action"] = "give", ["creation"] = now };
        JObject store = new JObject
        {
            ["next_uid"] = 100, ["next_notification"] = viralityIds.Length, ["notifications"] = notifications,
            ["players"] = new JObject
            {
                ["vk_1001"] = new JObject { ["uid"] = "101", ["platform"] = "vk", ["pid"] = "1001", ["first_name"] = "Test", ["last_name"] = "Player One", ["levels"] = new JObject(), ["app_friends"] = new JArray("1000"), ["last_visit"] = now },
            },
        };
        // Creates DataDir/server if it is absent, then overwrites store.json with the seeded
        // store.
        System.IO.Directory.CreateDirectory(System.IO.Path.Combine(DataDir, "server"));
        System.IO.File.WriteAllText(System.IO.Path.Combine(DataDir, "server", "store.json"), store.ToString());
    }
}
