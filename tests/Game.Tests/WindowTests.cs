/*
 * Tests that drive the map's windows through the running game. Each test calls Isolate(), starts
 * on the map and changes user data, static flags or files. It then clicks the home button so the
 * map runs its entry code again with that state, and drives the UI with Do clicks, key presses and
 * waits. It asserts on the top window, the money, the saved flags and on NoErrors(). State changes
 * must come before the map is reopened, because the windows and buttons checked below are decided
 * when the map opens. Two of the tests go through the map tutorial instead: they click homeBtn
 * directly and skip ReopenMap.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class WindowTests : LevelTest
{
    /// <summary>Past the map tutorial, the map runs its entry popups: reopen it (home button) after the setup.</summary>
    private void ReopenMap()
    {
        // Marks scenario 100500 as passed before the map reopens, so the entry popups run and the
        // tutorial does not. The two tutorial tests below skip this call and click homeBtn
        // themselves.
        UserData.instance.tutorial.PassScenario(100500);
        Do("click homeBtn");
        // WaitFor reports whether the condition became true, and the text is the failure message
        // shown when it did not.
        Assert.True(WaitFor(() => MapScene.instance != null && MapUI.instance != null), "the map did not reopen");
        // Gives the entry popups time to open, so the callers' checks on Top see them.
        Wait(2);
    }

    /// <summary>
    /// The window opened last, or null when none is open. Assert.IsType fails on null, so a missing
    /// popup shows up as a failed test.
    /// </summary>
    private static WindowController Top => WindowsManager.instance.OpenedWindows.LastOrDefault();

    /// <summary>Records wins of levels 1..n with three stars, as the win window does.</summary>
    private static void WinLevels(int upTo)
    {
        // Inclusive range: WinLevels(5) records levels 1 to 5 and WinLevels(0) records nothing.
        // The tests use 5 to reach the special offer and 6 to reach the event news.
        for (int id = 1; id <= upTo; id++)
            UserData.instance.levelStatistics.AddCompletionResult(LevelLibrary.instance.GetItem(id), 5000);
    }



    [Fact]
    public void RateAppSendsFiveStarsToTheStoreAndFewerToSupport()
    {
        // When Isolate() returns true the body is skipped.
        if (Isolate()) return;
        StartToMap();
        // A static flag, set before the reopen, so that the map opens the rate window on entry.
        MapUI.NeedShowRateApp = true;
        ReopenMap();

        Assert.IsType<RateAppController>(Top);
        // Clicks the third star: star 3 turns gold and star 4 gets no gold child. Rating with
        // fewer than five stars goes to the support form and not to the store.
        Do("click WindowRateApp(Clone)/3", "wait 1");
        Assert.True(Find("WindowRateApp(Clone)/3/empty_star/gold_star").activeSelf);
        Assert.Null(Find("WindowRateApp(Clone)/4/empty_star/gold_star"));
        Do("click WindowRateApp(Clone)/rateAppBtn");
        Assert.IsType<SubmitController>(Top);
        // Postpones the support form, then rates again with the fifth star, which sends the player
        // to the store.
        Do("click WindowSubmit(Clone)/laterBtn", "wait 1", "click WindowRateApp(Clone)/5", "wait 1", "click WindowRateApp(Clone)/rateAppBtn", "wait 1");

        Assert.Empty(WindowsManager.instance.OpenedWindows);
        // Only the store URL's prefix is checked, so the test does not depend on the package id.
        Assert.Contains(Application.OpenedUrls, u => u.StartsWith("market://details?id="));
        Assert.True(UserData.instance.appRateDone);
        Assert.False(UserData.instance.showRateApp);
        NoErrors();
    }

    [Fact]
    public void RateAppLaterPostponesItAndTheNextWinWaitsOutTheDelay()
    {
        if (Isolate()) return;
        StartServer();
        StartToMap();
        MapUI.NeedShowRateApp = true;
        ReopenMap();
        // Postpones the rating. Neither done flag nor window remains, and the delay checked below
        // starts from here.
        Do("click WindowRateApp(Clone)/laterBtn", "wait 1");
        Assert.Empty(WindowsManager.instance.OpenedWindows);
        Assert.False(UserData.instance.appRateDone);

        // Right after a postponement, even the trigger level does not raise the flag, because the
        // delay has not passed.
        MapUI.CheckNeedShowRateApp(Controls.instance.rateTriggerLevel);
        Assert.False(MapUI.NeedShowRateApp);
        // Moves the last showing back by one unit more than the delay. With a delay of N,
        // lastShowRateApp drops by N + 1, so the delay counts as over.
        UserData.instance.lastShowRateApp -= Controls.instance.showRateApp + 1;
        // Once the delay is over, a level below the trigger still does not ask, and the trigger
        // level does.
        MapUI.CheckNeedShowRateApp(Controls.instance.rateTriggerLevel - 1);
        Assert.False(MapUI.NeedShowRateApp);
        MapUI.CheckNeedShowRateApp(Controls.instance.rateTriggerLevel);
        Assert.True(MapUI.NeedShowRateApp);
        NoErrors();
    }

    [Fact]
    public void BulbulyatorGivesItsRewardOnceTheThreeTasksAreDone()
    {
        if (Isolate()) return;
        StartServer();
        StartToMap();
        // Set before the reopen so that the map shows the bulbulyator button.
        UserData.instance.bulbulyatorActive = true;
        ReopenMap();
        Do("click bulbulyatorBtn", "wait 1");
        Assert.IsType<BulbulyatorWindowController>(Top);
        // The reward button takes no clicks while the tasks are unfinished.
        Assert.False(Find("rewardBtn").GetComponent<Collider>().enabled);
        Do("click rateBtn", "wait 1");
        Assert.IsType<RateAppController>(Top);
        // The auth task opens the sign-in window. Cancelling it and closing the bulbulyator leaves
        // no window open.
        Do("click WindowRateApp(Clone)/closeBtn", "wait 1", "click bulbulyatorBtn", "wait 1", "click authBtn", "wait 1");
        Assert.IsType<WindowAuthController>(Top);
        Do("click _cancelBtn", "wait 1", "click WindowBulbulyator(Clone)/closeBtn", "wait 1");
        Assert.Empty(WindowsManager.instance.OpenedWindows);

        UserData.instance.appRateDone = true;                       // one task done: its tick alone shows
        ReopenMap();
        Do("click bulbulyatorBtn", "wait 1");
        // The first active tick sits two levels under rateBtn, and there is no second one, so only
        // the rate task is shown as done.
        Assert.Equal("rateBtn", GameStart.FindActive("Tick", 1).transform.parent.parent.name);
        Assert.Null(GameStart.FindActive("Tick", 2));
        Do("click WindowBulbulyator(Clone)/closeBtn", "wait 1");

        // Together with the rate and share flags, the synchronized setting makes the third task
        // done. The counter then shows 3 of 3 inside colour markup.
        SettingsManager.SetSynchronized(true);
        UserData.instance.shareFriendsDone = true;
        int money = Money;
        ReopenMap();
        Assert.Equal("3[FEDE59]/3[-]", Find("bulbulyatorCounter").GetComponent<UILabel>().text);
        Do("click bulbulyatorBtn", "wait 1", "click rewardBtn", "wait 1");

        // The reward adds 50 to the money.
        Assert.Equal(money + 50, Money);
        Assert.False(UserData.instance.bulbulyatorActive);
        Assert.Null(Find("bulbulyatorBtn"));                        // the map hides the finished bulbulyator
        Assert.Null(Find("bulbulyatorCounter"));
        Assert.IsType<RewardInformerController>(Top);
        Do("click _continueBtn", "wait 1");
        Assert.Empty(WindowsManager.instance.OpenedWindows);
        NoErrors();
        SettingsManager.SetSynchronized(false);                     // the sign-in was only pretended: the same local player starts again
        // Schedules BulbulyatorStaysFinished as a separate run, which checks the saved state after
        // the game starts again.
        NextRun(nameof(BulbulyatorStaysFinished));
    }

    /// <summary>
    /// Starts the map again and checks that the finished bulbulyator stays inactive and its button
    /// stays hidden.
    /// </summary>
    private void BulbulyatorStaysFinished()
    {
        StartToMap();
        Assert.False(UserData.instance.bulbulyatorActive);
        Assert.Null(Find("bulbulyatorBtn"));
    }

    [Fact]
    public void SpecialOfferOpensFromItsMapButtonAndAnUnpaidPurchaseKeepsTheMoney()
    {
        if (Isolate()) return;
        StartServer();
        StartToMap();
        // Five wins make the special offer button appear once the map reopens.
        WinLevels(5);
        ReopenMap();
        int money = Money;
        Do("click specialOffer/_offerBtn", "wait 1");
        Assert.IsType<WindowSpecialOfferController>(Top);
        // No payment completes, so the purchase fails with an info window. The money stays the
        // same and the offer button stays on the map.
        Do("click _buyBtn", "wait 2");

        Assert.IsType<InfoWindowController>(Top);
        Assert.Equal("Purchase failed alert", Find("WindowInfo(Clone)/descriptionLabel").GetComponent<UILabel>().text);
        Do("click okBtn", "wait 1");
        Assert.Empty(WindowsManager.instance.OpenedWindows);
        Assert.Equal(money, Money);
        Assert.NotNull(Find("specialOffer/_offerBtn"));

        // An offer whose product the store lacks closes at once and is not opened afterwards.
        BankLibrary.instance.items.Find(i => i.targetId == TargetLibrary.instance.FindTargetId()).identifier = "com.game.special_offer_new";
        Do("click specialOffer/_offerBtn", "wait 2");
        Assert.Empty(WindowsManager.instance.OpenedWindows);
        NoErrors();
    }

    [Fact]
    public void SpecialOfferHidesWhenItsTimeRunsOutAndComesBackAfterThePause()
    {
        if (Isolate()) return;
        StartServer();
        StartToMap();
        WinLevels(5);
        ReopenMap();
        Assert.NotNull(Find("specialOffer/_offerBtn"));
        // Moves the offer's timestamp back by its show period, so the next map update finds the
        // time run out and hides the button.
        UserData.instance.lastSpecialOfferTimestamp -= Controls.instance.deltaShowSpecialOffer;
        Wait(2);

        Assert.Equal(SpecialOfferState.hide, UserData.instance.lastSpecialOfferState);
        Assert.Null(Find("specialOffer/_offerBtn"));
        // Moves it back by the hide pause as well, so the offer switches to show and the button
        // returns.
        UserData.instance.lastSpecialOfferTimestamp -= Controls.instance.deltaHideSpecialOffer;
        Wait(2);
        Assert.Equal(SpecialOfferState.show, UserData.instance.lastSpecialOfferState);
        Assert.NotNull(Find("specialOffer/_offerBtn"));
        NoErrors();
    }

    [Fact]
    public void SupersaleSendsToTheStoreThenRewardsTheInstalledPartnerApp()
    {
        if (Isolate()) return;
        StartToMap();
        // Without the country set, the map has no supersale button.
        Assert.Null(Find("_supersaleButton"));
        // Setting the country to "ru" makes the button appear on the next reopen.
        UserData.instance.country = "ru";
        ReopenMap();
        Do("click _supersaleButton", "wait 1");
        Assert.IsType<SupersaleWindowController>(Top);
        Do("click _playStoreButton", "wait 1");
        Assert.Contains("market://details?id=com.partner.game", Application.OpenedUrls);

        // Writes installed_packages.txt under persistentDataPath/native listing the partner
        // package. On the next click the supersale window finds the app installed and offers its
        // reward.
        string native = System.IO.Path.Combine(Application.persistentDataPath, "native");
        System.IO.Directory.CreateDirectory(native);
        System.IO.File.WriteAllText(System.IO.Path.Combine(native, "installed_packages.txt"), "com.partner.game\n");
        int money = Money;
        // Claiming pays 50, marks the reward as given and removes the map button.
        Do("click _supersaleButton", "wait 1", "click _rewardButton", "wait 1");

        Assert.Equal(money + 50, Money);
        Assert.True(UserData.instance.supersaleRewardGiven);
        Assert.Null(Find("_supersaleButton"));
        NoErrors();
    }

    [Fact]
    public void EventButtonsOpenTheBookAndTheEventNews()
    {
        if (Isolate()) return;
        StartToMap();
        // Each event's timer shows the days left to its end.
        int daysLeft = (int)((IntegrationLibrary.instance.GetIntegrationByTextId("event_book").dateFinish - PFExtensions.PFExtension.GetNonPluginLocalTimestamp()) / 86400);
        Assert.StartsWith(daysLeft + "d ", Find("Button event_book/timerlabel").GetComponent<UILabel>().text);
        Do("click Button event_book", "wait 1");
        Assert.IsType<BookViewController>(Top);
        // The book opens on page 1 of 3, with the current page number in colour markup.
        Assert.Equal("[1af94b]1[-]/3", Find("uiPortrait/_pagerCounter").GetComponent<UILabel>().text);
        Do("click uiPortrait/_closeBtn", "wait 1", "click Button event_map", "wait 1");
        Assert.IsType<IntegrationNewsViewController>(Top);
        Assert.Equal("event_map", IntegrationsManager.Instance.currentIntegration.integrationId);
        Do("click uiPortrait/_enterWorldBtn");
        // Entering the event's world loads a zone flagged isAdvertasing.
        Assert.True(WaitFor(() => MapScene.instance != null && MapScene.instance.currentZone.isAdvertasing), "the event's world did not open");
        NoErrors();
    }

    [Fact]
    public void EventNewsGreetsOncePerRunPastLevelSix()
    {
        if (Isolate()) return;
        StartToMap();
        // Six wins make the event news greet the player on the next reopen.
        WinLevels(6);
        ReopenMap();
        Assert.IsType<IntegrationNewsViewController>(Top);
        Do("click uiPortrait/_closeBtn", "wait 1");
        Assert.Empty(WindowsManager.instance.OpenedWindows);
        // A second reopen in the same run opens nothing.
        ReopenMap();
        Assert.Empty(WindowsManager.instance.OpenedWindows);
        NoErrors();
    }

    [Fact]
    public void WinningTheEventZonesLastLevelPaysTheEventReward()
    {
        if (Isolate()) return;
        StartToMap();
        // The event's zone comes from its integration record. Every level but the last is recorded
        // as won, so only the final level is left to play.
        ZoneLibItem zone = ZoneLibrary.instance.GetItem(IntegrationLibrary.instance.GetIntegrationByTextId("event_map").zoneId);
        int last = zone.levels[zone.levels.Count - 1];
        foreach (int id in zone.levels.Take(zone.levels.Count - 1))
            UserData.instance.levelStatistics.AddCompletionResult(LevelLibrary.instance.GetItem(id), 5000);
        // Passes the tutorial and marks the news and the daily bonus as shown, so no entry popup
        // covers the map.
        UserData.instance.tutorial.PassScenario(100500);
        Main.integrationNewsShown = Main.dailyBonusShown = true;
        // Waits for the kitten to stop running before the test clicks on the map.
        Assert.True(WaitFor(() => !CatchMeManager.Instance.IsRunning), "the kitten kept running");

        Do("click Button event_map", "wait 1", "click uiPortrait/_enterWorldBtn");
        Assert.True(WaitFor(() => MapScene.instance != null && Find("Pillow_" + last) != null), "the event's world did not open");
        Wait(1);
        Do("click Pillow_" + last);
        Assert.True(WaitFor(() => Find("WindowStartLevel(Clone)") != null, 3f), "no start-level window");
        Do("click WindowStartLevel(Clone)/buttonsController/playBtn");
        // Waits for the level scene and a loaded Panel before playing.
        Assert.True(WaitFor(() => GlobalSceneManager.instance.IsLevelScene() && Panel != null && Panel.isLoaded, 10f), "the level did not open");
        Wait(3);
        PlayToWin();
        Wait(4);
        // The money is read after the win and before the return, so the check below counts only
        // the event reward of 100.
        int money = Money;
        Do("click WindowLevelWin(Clone)/mainPartButtonsController/nextLevelBtn");

        // On failure, the message lists the logged errors.
        Assert.True(WaitFor(() => MapScene.instance != null && Top is IntegrationRewardController, 10f), "no event reward on the map\n" + string.Join("\n", Errors));
        Assert.Equal(money + 100, Money);
        // Once paid, the event is recorded in the player's integrations and its map button is
        // removed.
        Assert.Contains("event_map", UserData.instance.integrations);
        Assert.Null(Find("Button event_map"));
        Do("click _takeBtn", "wait 1");
        Assert.Empty(WindowsManager.instance.OpenedWindows);
        NoErrors();
    }

    [Fact]
    public void NewsFromTheSyncShowOneAfterAnother()
    {
        if (Isolate()) return;
        StartToMap();
        // Loads two news items. Only the first has a link, so its button opens the URL and moves
        // on to the second item.
        NewsManager.instance.Load(Newtonsoft.Json.Linq.JToken.Parse(
            "[{\"id\":1,\"title\":\"First\",\"description\":\"d\",\"link\":\"https://news.example/1\"},{\"id\":2,\"title\":\"Second\",\"description\":\"d\"}]"));
        ReopenMap();
        Assert.Equal("First", Find("WindowNews(Clone)/title").GetComponent<UILabel>().text);
        Do("click WindowNews(Clone)/doBtn", "wait 1");
        Assert.Contains("https://news.example/1", Application.OpenedUrls);
        Assert.Equal("Second", Find("WindowNews(Clone)/title").GetComponent<UILabel>().text);
        // Closing the second item leaves no news window.
        Do("click WindowNews(Clone)/closeBtn", "wait 1");
        Assert.Null(Find("WindowNews(Clone)"));
        NoErrors();
    }

    [Fact]
    public void DiaryListsTheZonesAndPlayShowsTheComicsThenTheMap()
    {
        if (Isolate()) return;
        StartToMap();
        // Nothing in the game's code opens the diary: it is placed as a window opener would place it.
        PrefabHelper.InstantiatePrefab("Windows/WindowDiary", Find("UI Root/Panel"));
        Wait(1);
        Assert.IsType<DiaryWindowController>(Top);
        var items = UnityEngine.Object.FindObjectsOfType<DiaryWindowItemController>();
        // The titles are sorted before comparing, because FindObjectsOfType returns the items in
        // no set order.
        Assert.Equal(new[] { "zone-1", "zone-2", "zone-3", "zone-4" }, items.Select(i => i.transform.Find("titleLabel").GetComponent<UILabel>().text).OrderBy(t => t));
        // Clicks the first DiaryItem found. Its comics go back to the map after nextBtn.
        Do("click DiaryItem(Clone)/playBtn");
        Assert.True(WaitFor(() => Find("ComicsScene(Clone)") != null), "the comics did not open");
        Wait(1);
        Do("click nextBtn");
        Assert.True(WaitFor(() => GlobalSceneManager.instance.IsMapScene() && MapScene.instance != null), "the comics did not return to the map");
        NoErrors();
    }

    [Fact]
    public void MapCatShowsTheNextLevelAfterTheFirstWin()
    {
        if (Isolate()) return;
        StartToMap();
        // Records one win and clicks home without passing scenario 100500, so the map tutorial
        // runs.
        WinLevels(1);
        Do("click homeBtn");
        Assert.True(WaitFor(() => MapScene.instance != null && MapUI.instance != null), "the map did not reopen");
        Wait(2);
        // Offline, the tutorial's bank step tells that the bank needs the internet; its OK goes on to the cat.
        Assert.IsType<InfoWindowController>(Top);
        Do("click okBtn", "wait 3");

        Assert.True(TutorialCatAnimationSlide.catOpened);
        Assert.Equal("Window tutorial message map 01", Find("Tutor_cat_mirror(Clone)/window/description").GetComponent<UILabel>().text);
        // The highlight mask is centred on Pillow_2 along x, which is the next level after the
        // win.
        Assert.Equal(Find("Pillow_2").transform.position.x, Find("HiderWithHighlightedArea(Clone)/mask").transform.position.x);
        // The check for scenario 100500 must return false at this point.
        Assert.False(TutorialController.instance.OnlyCheckNeedTutorial(100500));
        // While the map scenario is unfinished the back key does nothing.
        Do("key escape", "wait 1");
        Assert.Empty(WindowsManager.instance.OpenedWindows);
        NoErrors();
    }

    [Fact]
    public void MapTutorialOpensTheSpecialOfferAndThenTheCat()
    {
        if (Isolate()) return;
        StartServer();
        StartToMap();
        WinLevels(5);
        Do("click homeBtn");
        // The tutorial opens the special offer as its first window, given up to 5 seconds.
        Assert.True(WaitFor(() => WindowsManager.instance.OpenedWindows.Count > 0, 5f), "the tutorial opened no window");
        Assert.IsType<WindowSpecialOfferController>(Top);
        // Closing the offer lets the tutorial go on to the cat, and the offer's map button stays.
        Do("click _closeBtn", "wait 3");

        Assert.Empty(WindowsManager.instance.OpenedWindows);
        Assert.NotNull(Find("specialOffer/_offerBtn"));
        Assert.True(TutorialCatAnimationSlide.catOpened);
        NoErrors();
    }

    [Fact]
    public void LevelOneOpensItsTutorialWithTheCatHighlightAndArrow()
    {
        if (Isolate()) return;
        StartToMap();
        // Clicks on the map wait until the kitten stops running.
        Assert.True(WaitFor(() => !CatchMeManager.Instance.IsRunning), "the kitten kept running");
        Do("click Pillow_1");
        Assert.True(WaitFor(() => Find("WindowStartLevel(Clone)") != null, 3f), "no start-level window");
        Do("click WindowStartLevel(Clone)/buttonsController/playBtn");
        Assert.True(WaitFor(() => GlobalSceneManager.instance.IsLevelScene() && LevelScene.instance != null, 10f), "the level did not open");
        Wait(3);

        // Level 1 runs tutorial scenario 1, with the cat's message, a highlight hider and an arrow
        // on the play panel.
        Assert.Equal(1, TutorialController.currentScenario);
        Assert.Equal("Window tutorial message lvl1 01", Find("Tutor_cat(Clone)/description").GetComponent<UILabel>().text);
        Assert.NotNull(Find("PlayPanel/TutorialHider2(Clone)"));
        Assert.NotNull(Find("PlayPanel/TutorialArrow2(Clone)"));
        // No prestart window opens in front of the tutorial.
        Assert.Null(Find("WindowPrestartLevel(Clone)"));
    }

    [Fact]
    public void CatchMeShowsItsHintAndTheRewardAfterTheTargetLevel()
    {
        if (Isolate()) return;
        StartToMap();
        // The kitten shows its hint once it stops at its target.
        Assert.True(WaitFor(() => Find("CatchMeHint(Clone)") != null), "the kitten did not stop at its target");
        Assert.Equal("CatchMe hint title", Find("CatchMeHint(Clone)/_hintTitle").GetComponent<UILabel>().text);
        int target = UserData.instance.catchMe.TargetLevel;
        // Grants every dot from 1 to the target level. On the next reopen the map shows the reward
        // window, and taking it starts the cooldown.
        for (int dot = 1; dot <= target; dot++)
            CatchMeManager.Instance.TryGiveReward(dot);
        ReopenMap();
        Assert.IsType<CatchMeRewardController>(Top);
        Do("click _takeBtn", "wait 1");
        Assert.Empty(WindowsManager.instance.OpenedWindows);
        Assert.True(UserData.instance.catchMe.IsCooldown);
        NoErrors();
    }

    [Fact]
    public void BackKeyAsksToQuitOnTheMapAndClosesTheTopWindow()
    {
        if (Isolate()) return;
        StartToMap();
        // On the map with no window open, the back key opens the quit alert.
        Do("key escape", "wait 1");
        Assert.IsType<AlertWindowController>(Top);
        // A second press closes the alert without quitting.
        Do("key escape", "wait 1");
        Assert.Empty(WindowsManager.instance.OpenedWindows);
        Assert.False(FrameLoop.HasQuit);
        // A third press opens the alert again, and its OK quits.
        Do("key escape", "wait 1", "click WindowAlert(Clone)/okBtn");
        Assert.True(WaitFor(() => FrameLoop.HasQuit, 2f), "OK did not quit the game");
        NoErrors();
    }

    [Fact]
    public void BackKeyReturnsFromTheMarketAndThePresentsToTheMap()
    {
        if (Isolate()) return;
        StartToMap();
        // Each scene is opened directly, and the back key must bring the game back to the map
        // scene.
        GlobalSceneManager.instance.ShowMarket();
        Assert.True(WaitFor(() => GlobalSceneManager.instance.IsMarketScene()), "the market did not open");
        Wait(1);
        Do("key escape");
        Assert.True(WaitFor(() => GlobalSceneManager.instance.IsMapScene() && MapScene.instance != null), "back did not return to the map");
        GlobalSceneManager.instance.ShowPresents();
        Assert.True(WaitFor(() => GlobalSceneManager.instance.IsPresentsScene()), "the presents did not open");
        Wait(1);
        Do("key escape");
        Assert.True(WaitFor(() => GlobalSceneManager.instance.IsMapScene() && MapScene.instance != null), "back did not return from the presents");
        NoErrors();
    }

    [Fact]
    public void BackKeyRunsAClosedWindowsCallbackOnlyOnce()
    {
        if (Isolate()) return;
        StartToMap();
        int informed = 0, alerted = 0;
        // Opens a reward informer with no items and a callback that counts its calls.
        WindowsManager.instance.ShowRewardInformer(new System.Collections.Generic.List<BaseDropItem>(), () => informed++);
        Wait(1);
        // Continue closes the informer. The next back key meets only the map, so it opens the quit
        // alert and does not call the informer's callback again.
        Do("click _continueBtn", "wait 1", "key escape", "wait 1");
        Assert.Equal(1, informed);
        Assert.IsType<AlertWindowController>(Top);
        // Closes the quit alert, so the info window below opens on an empty stack.
        Do("key escape", "wait 1");

        // A map step waiting on an info window goes on when the back key closes it.
        WindowsManager.instance.ShowInfo("t", "d", () => alerted++);
        Wait(1);
        Do("key escape", "wait 1");
        // Closing by the back key runs the info window's callback exactly once.
        Assert.Equal(1, alerted);
        Assert.Empty(WindowsManager.instance.OpenedWindows);
        NoErrors();
    }
}
