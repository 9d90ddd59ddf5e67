/*
 * Checks the game's data paths end to end: the shipped catalogue and a server update of it, saving
 * and restoring progress, level scoring, the update and technical-works gates, lives and their
 * refill, settings and reminders, offline event and error logs, the device id and bundle-loaded
 * backgrounds. Several tests span two app runs: the public test drives the first run, then NextRun
 * quits and calls a private method of this class in a fresh game copy. That copy keeps the
 * environment's data folder and server address. The second-run instance gets a new DataDir of its
 * own, so tests that read files pass the first run's folder in as an argument.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Runtime.Loader;
using Garmerel.Native.Crossplatform;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

public class DataTests : GameTest
{
    [Fact]
    public void ShippedCatalogueFillsEveryLibrary()
    {
        if (Isolate()) return;
        StartToMenu();

        // The catalogue must load at start without a server; level 11 sits in zone 2, and currency
        // 2 is named currency2.
        Assert.True(LibraryList.instance.isLoaded);
        Assert.NotEmpty(LevelLibrary.instance.items);
        Assert.All(LevelLibrary.instance.items, level => Assert.True(level.isWinningActionLine)); // the win bonus divides by its rate
        Assert.Equal(2, ZoneLibrary.instance.GetByLevel(LevelLibrary.instance.GetItem(11).id).id);
        Assert.Equal("currency2", CurrencyLibrary.instance.GetItem(2).name);
        Assert.NotNull(LibraryList.instance.GetLibItem("boost", 1));
        // An unknown boost id yields null.
        Assert.Null(LibraryList.instance.GetLibItem("boost", 999));
    }

    [Fact]
    public void ProgressIsRestoredOnTheNextStart()
    {
        if (Isolate()) return;
        StartToMap();
        UserData data = UserData.instance;
        // A score of 2600 on level 1 must come back as two stars and move the current level to 2;
        // the lives drop from 5 to 3, as the next run's asserts expect.
        data.levelStatistics.AddCompletionResult(LevelLibrary.instance.GetItem(1), 2600);
        data.money.AddCount("currency2", 55);
        data.AddBoost(1, 3);
        data.life.ChangeCount(-2);
        data.tutorial.PassScenario(1);

        // The balance is read after the add, so the next run compares against the total, including
        // any starting amount, not just the 55 added.
        NextRun(nameof(ProgressRestored), data.money.GetCount("currency2"));
    }

    private void ProgressRestored(int money)
    {
        // This runs as the next launch with no server, so everything it asserts is read back from
        // what the first run saved.
        StartToMenu();
        UserData data = UserData.instance;
        Assert.Equal(money, data.money.GetCount("currency2"));
        Assert.Equal(3, data.boosts[1]);
        Assert.Equal(3, data.life.count);
        Assert.True(data.tutorial.TestScenarioPassed(1));
        Assert.Equal(2, data.levelStatistics.GetStatistics(1).bestStarCount);
        Assert.Equal(2, data.levelStatistics.currentLevel);
    }

    [Fact]
    public void CatalogueUpdateFromTheServerIsUsedAndKept()
    {
        if (Isolate()) return;
        // The server's catalogue gives the first market item a price of 77 in currency2, in place
        // of the shipped 10 that FailedCatalogueDownloadKeepsTheShippedOne sees.
        StartServer(null, c => c["market"][0]["price"]["currency2"] = 77);
        StartToMenu();

        Assert.Equal(77, MarketLibrary.instance.GetItem(1).price.count);

        // Stopping the server first makes the next run start offline, so its 77 can only come from
        // the catalogue kept on disk.
        StopServer();
        NextRun(nameof(CachedCatalogueLoaded));
    }

    private void CachedCatalogueLoaded()
    {
        StartToMenu();
        Assert.Equal(77, MarketLibrary.instance.GetItem(1).price.count);
    }

    [Fact]
    public void FailedCatalogueDownloadKeepsTheShippedOne()
    {
        if (Isolate()) return;
        // The catalogue location points where nothing is served, so the changed price never
        // arrives: the shipped 10 stays, loading still completes and no catalogue.json is written
        // to the data folder.
        StartServer(s => s["lib_base"] = "https://cdn.game.example/missing/", c => c["market"][0]["price"]["currency2"] = 77);
        StartToMenu();

        Assert.Equal(10, MarketLibrary.instance.GetItem(1).price.count);
        Assert.True(LibraryList.instance.isLoaded);
        Assert.False(File.Exists(Path.Combine(DataDir, "catalogue.json")));
    }

    [Fact]
    public void LevelResultKeepsTheBestScoreAndItsStars()
    {
        if (Isolate()) return;
        StartToMenu();
        LevelStatisticsData statistics = UserData.instance.levelStatistics;

        // Worked case: level 1 scored 4000 and then 1500 keeps 4000 with three stars over two
        // completions. Level 2 at 2499 earns one star, for a total of 3 + 1 = 4. The last passed
        // level is 2, the current one is 3, and the unplayed level 3 has no entry.
        statistics.AddCompletionResult(LevelLibrary.instance.GetItem(1), 4000);
        statistics.AddCompletionResult(LevelLibrary.instance.GetItem(1), 1500);
        statistics.AddCompletionResult(LevelLibrary.instance.GetItem(2), 2499);

        CompletedLevelStatisticsStruct first = statistics.GetStatistics(1);
        Assert.Equal(4000, first.bestScore);
        Assert.Equal(3, first.bestStarCount);
        Assert.Equal(2, first.count);
        Assert.Equal(1, statistics.GetStatistics(2).bestStarCount);
        Assert.Equal(4, statistics.GetTotalStarCount());
        Assert.Equal(2, statistics.lastPassedLevel);
        Assert.Equal(3, statistics.currentLevel);
        Assert.Null(statistics.GetStatistics(3));
    }

    [Fact]
    public void OlderBuildIsHeldAtTheUpdateWindow()
    {
        if (Isolate()) return;
        // A server app version above the build's makes the start hold at the info window.
        StartServer(s => s["app_version"] = "9.0.0");
        Start();
        Assert.True(WaitFor(() => Find("WindowInfo(Clone)") != null));
        Assert.Contains("Update is available!", FrameLoop.Dump());
        Wait(1);

        // The OK button does not dismiss the window: it stays open, loading never finishes and the
        // menu's play button never shows.
        Do("click okBtn");
        Wait(3);
        Assert.NotNull(Find("WindowInfo(Clone)"));
        Assert.True(GlobalSceneManager.instance.isLoad);
        Assert.True(AppVersionChecker.IsAppNeedUpdate);
        Assert.Null(Find("playBtn"));

        // The next run starts offline and must still hold at the window, so the need to update is
        // known without the server.
        StopServer();
        NextRun(nameof(HeldAtTheUpdateWindowOffline));
    }

    private void HeldAtTheUpdateWindowOffline()
    {
        Start();
        Assert.True(WaitFor(() => Find("WindowInfo(Clone)") != null));
        Assert.Contains("Update is available!", FrameLoop.Dump());
        Wait(3);
        Assert.True(GlobalSceneManager.instance.isLoad);
    }

    [Fact]
    public void TechnicalWorksShowTheAlertAndQuit()
    {
        if (Isolate()) return;
        // With technicalWorks on in the server's controls, the alert takes the place of the menu;
        // its OK quits the app and leaves the time scale at 0.
        StartServer(null, c => c["controls"]["technicalWorks"] = true);
        Start();
        Assert.True(WaitFor(() => Find("WindowAlert(Clone)") != null, 60));
        Wait(1);
        Assert.Null(Find("playBtn"));

        Do("click okBtn");
        Assert.True(WaitFor(() => FrameLoop.HasQuit, 5));
        Assert.Equal(0f, Time.timeScale);
    }

    [Fact]
    public void OutOfLivesTheNoLivesWindowSellsLivesForSoftCurrency()
    {
        if (Isolate()) return;
        StartToMap();
        Assert.True(WaitFor(() => !CatchMeManager.Instance.IsRunning), "the kitten kept running");
        // The player goes from a full 5 lives down to 0. The buy must then leave 50 of the 100
        // added, so the fresh player holds no currency2 before it.
        UserData.instance.life.ChangeCount(-5);
        UserData.instance.money.AddCount("currency2", 100);

        Do("click Pillow_1");
        Assert.True(WaitFor(() => Find("WindowNoLives(Clone)") != null));
        Assert.Null(Find("WindowStartLevel(Clone)"));
        Wait(1);
        // The window offers five lives for 50; one click both fills the lives and takes the price.
        Assert.Equal("+5", Find("buyLabel").GetComponent<UILabel>().text);
        Assert.Equal("50", Find("buyCountLabel").GetComponent<UILabel>().text);

        Do("click buyBtn");
        Assert.Equal(5, UserData.instance.life.count);
        Assert.Equal(50, UserData.instance.money.GetCount("currency2"));
        Assert.True(WaitFor(() => Find("WindowNoLives(Clone)") == null, 3));
    }

    [Fact]
    public void LivesRefillForEachPeriodPassedWhileAwayUpToTheCap()
    {
        if (Isolate()) return;
        StartToMap();
        Assert.Null(Find("lifeTimeLabel"));
        PlayerLifeData life = UserData.instance.life;
        life.ChangeCount(-3);

        // Away from the app for two refill periods and a bit (the refill counts wall-clock time).
        FrameLoop.Pause(true);
        // Worked case: 2 lives plus two full periods gives 4, and the extra 100 s already count
        // toward the next life. That leaves about period - 100 s, with 5 s of slack either way.
        life.lastAutoIncrementTime -= 2 * life.autoIncrementPeriod + 100;
        FrameLoop.Pause(false);
        Wait(0.5f);
        Assert.Equal(4, life.count);
        Assert.InRange(life.GetTimeToNextAutoIncrement(), life.autoIncrementPeriod - 105, life.autoIncrementPeriod - 95);
        // The label shows the count before its markup and the maximum of 5 after it.
        Assert.StartsWith("4[FEDE59]/5", Find("lifeCountLabel").GetComponent<UILabel>().text);

        FrameLoop.Pause(true);
        // Ten more periods would give 14 lives, but the count stops at 5 and the time to the next
        // refill reads 0. Both are read right after resuming, with no frame run in between.
        life.lastAutoIncrementTime -= 10 * life.autoIncrementPeriod;
        FrameLoop.Pause(false);
        Assert.Equal(5, life.count);
        Assert.Equal(0, life.GetTimeToNextAutoIncrement());
    }

    [Fact]
    public void WhenInfiniteLivesRunOutTheMapShowsTheRefillCountdownAgain()
    {
        if (Isolate()) return;
        StartToMap();
        UserData.instance.life.ChangeCount(-3);
        // A one-hour infinite-lives buff starting now hides the refill countdown even with lives
        // missing. Setting its duration to 0 must bring the label back within 1.5 s and log no
        // exception.
        UserData.instance.buffs[BuffLibrary.ID_INFINITY_LIFE_ONE_HOUR] = new UserBuffData(PFExtensions.PFExtension.GetTimestamp(), 3600);
        Wait(1.5f);
        Assert.Null(Find("lifeTimeLabel"));

        UserData.instance.buffs[BuffLibrary.ID_INFINITY_LIFE_ONE_HOUR].BuffDuration = 0; // the hour is over
        Wait(1.5f);
        Assert.NotNull(Find("lifeTimeLabel"));
        NoErrors();
    }

    [Fact]
    public void NoLivesVideoShortensTheRefillOnceAndThenCoolsDown()
    {
        if (Isolate()) return;
        // The player stands on level 50, the first where the video is offered.
        StartServer();
        StartToMenu();
        // Passing levels 1 to 49 puts the player at level 50.
        for (int id = 1; id <= 49; id++)
            UserData.instance.levelStatistics.AddCompletionResult(LevelLibrary.instance.GetItem(id), 1000);
        Do("click playBtn");
        Assert.True(WaitFor(() => MapScene.instance != null && !CatchMeManager.Instance.IsRunning));
        UserData.instance.life.ChangeCount(-5);
        // The time to the next life before the video, the base of the range checked below.
        int before = UserData.instance.life.GetTimeToNextAutoIncrement();

        Do("click Pillow_50");
        Assert.True(WaitFor(() => Find("WindowNoLives(Clone)") != null));
        Wait(1);
        Do("click watchBtn");
        // lastTimeLife turning non-zero marks the video's reward as given.
        Assert.True(WaitFor(() => UserData.instance.lastTimeLife != 0, 60));
        Wait(1);

        // The wait must shrink by decrementTime minutes, with up to 5 s of slack for time passed.
        // The button then turns off and shows a countdown of minutes and two-digit seconds.
        Assert.InRange(UserData.instance.life.GetTimeToNextAutoIncrement(), before - Controls.instance.decrementTime * 60 - 5, before - Controls.instance.decrementTime * 60);
        Assert.False(Find("watchBtn").GetComponent<UIButton>().isEnabled);
        Assert.Matches(@"^\d+:\d\d$", Find("watchBtn/label").GetComponent<UILabel>().text);
    }

    [Fact]
    public void InfiniteLivesPurchaseIsUnpaidAndAskingFriendsNeedsSignIn()
    {
        if (Isolate()) return;
        StartServer();
        StartToMap();
        Assert.True(WaitFor(() => !CatchMeManager.Instance.IsRunning));
        UserData.instance.life.ChangeCount(-5);

        Do("click livesBtn");
        Assert.True(WaitFor(() => Find("WindowNoLives(Clone)") != null));
        Wait(1);
        // The infinite-lives button gives no buff and no lives, and it leaves the window open.
        Do("click infiniteLivesPortraitView/button");
        Wait(2);
        Assert.False(UserData.instance.buffs.ContainsKey(BuffLibrary.ID_INFINITY_LIFE_ONE_HOUR));
        Assert.Equal(0, UserData.instance.life.count);
        Assert.NotNull(Find("WindowNoLives(Clone)"));

        // Asking friends from the window while not signed in opens the sign-in window.
        Do("click socialBtn");
        Assert.True(WaitFor(() => Find("WindowAuth(Clone)") != null, 5));
    }

    [Fact]
    public void SettingsWindowSwitchesSoundMusicOrientationAndRemindersAndOpensSupport()
    {
        if (Isolate()) return;
        StartServer();
        StartToMenu();
        // Captures the states before the clicks, so the toggles are checked as inversions whatever
        // the saved settings were.
        bool sound = AudioManager.instance.GetSoundEnabled(), music = AudioManager.instance.GetMusicEnabled();

        Do("click settingsBtn");
        Assert.True(WaitFor(() => Find("WindowSettings(Clone)") != null));
        Wait(1);
        // Three clicks in one Do, each run as its own command in order.
        Do("click soundBtn", "click musicBtn", "click lockOrientationBtn");
        Assert.True(SettingsManager.IsOrientationLocked());
        Assert.Equal(!sound, AudioManager.instance.GetSoundEnabled());
        Assert.Equal(!music, AudioManager.instance.GetMusicEnabled());
        // The sound button's onState child is active exactly when sound is on.
        Assert.Equal(!sound, Find("soundBtn/onState") != null);
        Assert.Equal("v " + DeviceInfo.BundleVersion, Find("WindowSettings(Clone)/version").GetComponent<UILabel>().text);
        Assert.Contains(UserData.instance.uid, Find("WindowSettings(Clone)/uid").GetComponent<UILabel>().text);
        Assert.NotNull(Find("loginBtn"));
        // The support link must carry the device id as its platformId parameter, followed by
        // another parameter.
        Do("click appErrorBtn");
        Assert.Contains(Application.OpenedUrls, url => url.StartsWith("http://support.example/") && url.Contains("platformId=" + SharedPrefs.UniqueId + "&"));

        Do("click notificationsBtn");
        Assert.True(WaitFor(() => Find("WindowNotifications(Clone)") != null));
        Wait(1);
        // Switching off the no-lives reminder must leave the main reminder on.
        Do("click portraitView/noLifesSwitch");
        Assert.False(UserData.instance.liveNotification);
        Assert.True(UserData.instance.mainNotification);
    }

    [Fact]
    public void SignedInSettingsSyncAndChangeTheProfile()
    {
        if (Isolate()) return;
        StartServer();
        StartToMenu();
        Do("click socialBtn");
        Assert.True(WaitFor(() => Find("_vkAuthBtn") != null, 5));
        // Signing in leads straight to the map and marks the settings as synchronized.
        Do("click _vkAuthBtn");
        Assert.True(WaitFor(() => MapScene.instance != null && !CatchMeManager.Instance.IsRunning));
        Assert.True(SettingsManager.IsSynchronized());

        Do("click settingsBtn");
        Assert.True(WaitFor(() => Find("WindowSettings(Clone)") != null));
        Wait(1);
        // Once signed in, the settings window has no login button; sync reports success in an info
        // window, which is closed with its OK.
        Assert.Null(Find("loginBtn"));
        Do("click syncBtn");
        Assert.True(WaitFor(() => FrameLoop.Dump().Contains("Sync success title"), 10));
        Do("click WindowInfo(Clone)/okBtn");
        Wait(2);

        Do("click settingsBtn");
        Assert.True(WaitFor(() => Find("WindowSettings(Clone)") != null));
        Wait(1);
        // Changing the profile asks through an alert; confirming sends the game back to the start
        // scene and ends the synchronized state.
        Do("click changeProfileBtn");
        Assert.True(WaitFor(() => Find("WindowAlert(Clone)") != null, 3));
        Wait(1);
        Do("click WindowAlert(Clone)/okBtn");
        Assert.True(WaitFor(() => GlobalSceneManager.instance.IsStartScene(), 10));
        Assert.False(SettingsManager.IsSynchronized());
    }

    [Fact]
    public void RemindersAreScheduledOnPauseAndCancelledOnResume()
    {
        if (Isolate()) return;
        StartToMap();
        UserData.instance.life.ChangeCount(-2);

        // Pausing with two lives missing schedules four reminders. 43355 is the one tied to lives,
        // and it is due in 3590 to 3600 s.
        Do("pause");
        var scheduled = AndroidNative.LocalDelegate.All();
        Assert.Equal(new[] { 43355, 43360, 43361, 43362 }, scheduled.Select(n => n.id).OrderBy(id => id));
        TimeSpan full = scheduled.Single(n => n.id == 43355).fireTimeUtc - DateTime.UtcNow;
        Assert.InRange(full.TotalSeconds, 2 * 1800 - 10, 2 * 1800);

        // Resuming cancels them all; with lives full, pausing again schedules only the other
        // three.
        Do("resume");
        Assert.Empty(AndroidNative.LocalDelegate.All());

        UserData.instance.life.RestoreFully();
        Do("pause");
        Assert.Equal(new[] { 43360, 43361, 43362 }, AndroidNative.LocalDelegate.All().Select(n => n.id).OrderBy(id => id));
    }

    [Fact]
    public void LabelsShowTheTextsOfTheSystemLanguage()
    {
        if (Isolate()) return;
        List<string> missing = new List<string>();
        // Collects every missing-text message logged while the menu, the map and the settings are
        // shown; any one of them fails the test.
        Application.logMessageReceived += (text, stack, type) => { if (text.StartsWith("No text for key")) missing.Add(text); };
        StartToMenu();

        // The system language is English, so the play label must read its English text.
        Assert.Equal("en", Main.GetApplicationSystemLanguage());
        Assert.Equal("Login to social network later", Find("playBtnLabel").GetComponent<UILabel>().text);
        Do("click playBtn");
        Assert.True(WaitFor(() => MapScene.instance != null));
        Wait(2);
        Do("click settingsBtn");
        Wait(2);
        Assert.Empty(missing);
    }

    [Fact]
    public void EventsKeptOfflineReachTheServerOnceOnline()
    {
        if (Isolate()) return;
        StartToMap();
        Assert.True(WaitFor(() => !CatchMeManager.Instance.IsRunning));
        // Worked case: one life is missing and 1234 coins are held; buying the life leaves 1224,
        // so this buy cost 10.
        UserData.instance.life.ChangeCount(-1);
        UserData.instance.money.AddCount("currency2", 1234);
        Do("click livesBtn");
        Assert.True(WaitFor(() => Find("WindowNoLives(Clone)") != null));
        Wait(1);
        Do("click buyBtn");
        // Offline, the buy event is kept in the local action table, and the session log read while
        // paused holds the new balance.
        string kept = Path.Combine(DataDir, "ActionLogsTable.bin");
        Assert.Contains("market_buy", File.ReadAllText(kept));
        FrameLoop.Pause(true);
        Assert.Contains("\"soft\": \"1224\"", File.ReadAllText(Path.Combine(DataDir, "LogTable.bin")));
        FrameLoop.Pause(false);

        // The server starts only now, so the next run is the first online one and sends what was
        // kept.
        StartServer();
        NextRun(nameof(KeptEventsSent), DataDir);
    }

    private void KeptEventsSent(string dataDir)
    {
        StartToMap();
        // The app is paused before the wait; the server log must then hold both the buy and a
        // sessions record.
        FrameLoop.Pause(true);

        string log = Path.Combine(dataDir, "server", "log.jsonl");
        Assert.True(WaitFor(() => File.Exists(log) && File.ReadAllText(log).Contains("market_buy") && File.ReadAllText(log).Contains("sessions"), 10));
        // Each server log line is a JSON object, and mobile_log lines carry their records as a
        // JSON array inside a string, so that string is parsed again.
        IEnumerable<JToken> sent = File.ReadLines(log).Select(JObject.Parse).Where(l => (string)l["kind"] == "mobile_log").SelectMany(l => JArray.Parse((string)l["params"]["data"]));
        // The sent action must have the 1224 balance and no shop_id, and the local table must no
        // longer hold the buy.
        Assert.Contains(sent, r => (string)r["table"] == "actions" && (string)r["soft"] == "1224" && r["shop_id"] == null);
        Assert.DoesNotContain("market_buy", File.ReadAllText(Path.Combine(dataDir, "ActionLogsTable.bin")));
    }

    [Fact]
    public void ErrorsAreKeptAndSentOnTheNextOnlineStart()
    {
        if (Isolate()) return;
        StartToMenu();
        // A logged error is kept under the error.log key right away.
        UnityEngine.Debug.LogError("Broken thing 42");
        Assert.Contains("Broken thing 42", PlayerPrefs.GetString("error.log"));

        StartServer();
        NextRun(nameof(KeptErrorsSent), DataDir);
    }

    private void KeptErrorsSent(string dataDir)
    {
        StartToMenu();
        string log = Path.Combine(dataDir, "server", "log.jsonl");
        // On the online start, the error reaches the server log with an elastic marker and also
        // appears under server.log.
        Assert.True(WaitFor(() => File.Exists(log) && File.ReadAllText(log).Contains("Broken thing 42"), 10));
        Assert.Contains("\"elastic\"", File.ReadAllText(log));
        Assert.Contains("Broken thing 42", PlayerPrefs.GetString("server.log"));
    }

    [Fact]
    public void DeviceIdFromTheServerOutlivesAReinstall()
    {
        if (Isolate()) return;
        StartServer();
        StartToMenu();
        // The id comes from the server and is also written to a file in the device's shared
        // storage.
        string id = SharedPrefs.UniqueId, uid = UserData.instance.uid;
        Assert.NotEmpty(id);
        Assert.Equal(id, File.ReadAllText(Path.Combine(DataDir, "sdcard", "Garmerel", SharedPrefs.FILE_NAME)).Trim());

        // A reinstall: the app's own data goes, the device's shared storage stays.
        FrameLoop.Quit();
        File.Delete(Path.Combine(DataDir, "PlayerPrefs.json"));
        NextRun(nameof(SameDevice), id, uid);
    }

    private void SameDevice(string id, string uid)
    {
        StartToMenu();
        // With the prefs gone, both the device id and the user id must be recovered unchanged.
        Assert.Equal(id, SharedPrefs.UniqueId);
        Assert.Equal(uid, UserData.instance.uid);
    }

    [Fact]
    public void LevelBackgroundComesFromTheServersBundleAndIsCached()
    {
        if (Isolate()) return;
        // Zones past the fifth take their level backgrounds from the map's bundle.
        StartServer(null, c => c["zone"][0]["id"] = c["map"][0]["zones"][0] = 6);
        StartToMap();
        Assert.True(WaitFor(() => !CatchMeManager.Instance.IsRunning));

        Do("click Pillow_1");
        Assert.True(WaitFor(() => Find("WindowStartLevel(Clone)") != null, 3));
        Wait(1);
        Do("click WindowStartLevel(Clone)/buttonsController/playBtn");
        Assert.True(WaitFor(() => GlobalSceneManager.instance.IsLevelScene() && LevelScene.instance != null, 10));
        // A renderer must show a texture named levelBG_6, and the bundle must leave exactly one
        // file in the engine's cache folder.
        Assert.True(WaitFor(() => UnityEngine.Object.FindObjectsOfType<Renderer>().Any(r => r.material.mainTexture?.name == "levelBG_6"), 5));
        Assert.Single(Directory.GetFiles(Path.Combine(DataDir, "UnityCache"), "*", SearchOption.AllDirectories));
    }

    /// <summary>
    /// Quits this run and plays the given method of this class as the next run of the app on this
    /// device: in a new copy of the game and engine, as a new process has, with the same data folder
    /// and server.
    /// </summary>
}
