/*
 * Drives whole level scenes to check the boost-ask window, the level tutorials and the friend
 * panels of the win window. Each test first calls Isolate and returns at once if it answers true.
 * It then sets up the state that the windows read when they open: coins, passed levels, a seeded
 * server store or a sign-in. SignInAndOpen fixes the order: sign in, re-pass the earlier levels
 * through Prepare, rebuild the map, then open the level. SeedFriendScores writes the server store
 * file, so the tests call it before SignInAndOpen.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// Derives from LevelTest, whose Level, Panel, Cell, Swap, ClickBoost and PlayToWin give the tests
/// their hold on the board.
/// </summary>
public class LevelWindowTests : LevelTest
{
    /// <summary>Passes the map's tutorial and the levels before id, so the map offers level id.</summary>
    private static void Prepare(int id)
    {
        UserData.instance.tutorial.PassScenario(100500);
        // The loop runs from 1 to id - 1 and gives each level the same result, 5000. Prepare(1)
        // records nothing, and Prepare(9) records levels 1 through 8.
        for (int i = 1; i < id; i++)
            UserData.instance.levelStatistics.AddCompletionResult(LevelLibrary.instance.GetItem(i), 5000);
    }

    /// <summary>Signs in; signing in took the server's progress, so the levels before id are won again and the map is built anew.</summary>
    private void SignInAndOpen(int id)
    {
        SignIn();
        Prepare(id);
        GlobalSceneManager.instance.ShowMap();
        // OpenFromMap relies on the map that ShowMap has just built.
        OpenFromMap(id);
    }

    /// <summary>
    /// The ?. gives null when the path finds no object, so asserts on a missing label compare with
    /// null. A found object with no UILabel would still throw.
    /// </summary>
    private static string Text(string path) => Find(path)?.GetComponent<UILabel>().text;

    [Fact]
    public void AWhipWithNoneLeftOpensTheAskWindowWhereCoinsBuyOne()
    {
        if (Isolate()) return;
        EnterLevel(9);
        // Sets currency item 2 to 500 coins, enough for the whip's price. Later checks subtract
        // that price from 500.
        UserData.instance.money.SetCount(CurrencyLibrary.instance.GetItem(2).name, 500);
        Wait(2);
        // No whip is owned, so the click opens the ask window instead of arming the boost.
        ClickBoost(b => b.isWhip);
        Assert.True(WaitFor(() => Find("WindowBoostAsk(Clone)") != null, 3f), "no ask-boost window\n" + string.Join("\n", Errors));
        // The board waits while the window is open.
        int moves = Level.turnLeftCount;
        // A valid move is taken from the board now so the same swap can be replayed after the
        // window closes. While the window is open the swap must leave the turn count unchanged.
        List<GemData> hint = Level.gems.GetRandomTurnVariant();
        Swap(hint[0].cell, hint[1].cell);
        Assert.Equal(moves, Level.turnLeftCount);
        MarketLibItem market = MarketLibrary.instance.GetItemByBoost(BoostLibrary.ID_WHIP);
        // The buy button's label is the whip's market price as a plain number.
        Assert.Equal(market.price.count.ToString(), Text("WindowBoostAsk(Clone)/viewLandscape/buyPanelView/buttonLabel"));
        // Not signed in: no friend is offered to ask.
        Assert.Equal("", Text("WindowBoostAsk(Clone)/viewLandscape/askPanelView/FriendName"));
        // The friend panel is absent altogether, not just empty.
        Assert.Null(Find("WindowBoostAsk(Clone)/viewLandscape/askPanelView/panelObject"));

        // Buying closes the window and adds one whip. The same swap then costs one turn, and the
        // coins fall to 500 minus the price: a price of 100 would leave 400.
        Do("click WindowBoostAsk(Clone)/viewLandscape/buyPanelView/buttonObject");
        Assert.True(WaitFor(() => Find("WindowBoostAsk(Clone)") == null, 5f), "the window stayed");
        Assert.Equal(1, Boosts(BoostLibrary.ID_WHIP));
        Swap(hint[0].cell, hint[1].cell);
        Assert.Equal(moves - 1, Level.turnLeftCount);
        Assert.Equal(500 - market.price.count, Money);
        Assert.Empty(Errors);
    }

    [Fact]
    public void TooFewCoinsForTheBoostOpenTheBankInstead()
    {
        if (Isolate()) return;
        StartServer();
        EnterLevel(9);
        // Five coins are below the whip's price, so the buy button opens the bank. The ask window
        // closes, no whip is added and the five coins stay.
        UserData.instance.money.SetCount(CurrencyLibrary.instance.GetItem(2).name, 5);
        Wait(2);
        ClickBoost(b => b.isWhip);
        Assert.True(WaitFor(() => Find("WindowBoostAsk(Clone)") != null, 3f), "no ask-boost window");
        Do("click WindowBoostAsk(Clone)/viewLandscape/buyPanelView/buttonObject");
        Assert.True(WaitFor(() => Find("WindowBank(Clone)") != null && Find("WindowBoostAsk(Clone)") == null, 5f), "no bank\n" + string.Join("\n", Errors));
        Assert.Equal(0, Boosts(BoostLibrary.ID_WHIP));
        Assert.Equal(5, Money);
        Assert.Empty(Errors);
    }

    [Fact]
    public void ASignedInPlayerAsksAFriendForTheBoostOnceALevel()
    {
        if (Isolate()) return;
        SignInAndOpen(9);
        Wait(2);
        ClickBoost(b => b.isWhip);
        Assert.True(WaitFor(() => Find("WindowBoostAsk(Clone)") != null, 3f), "no ask-boost window\n" + string.Join("\n", Errors));
        // The offered friend's social id is read before the click so the notification that is sent
        // can be matched against it.
        string friend = Level.friendForInvite.SocialId;
        Assert.StartsWith("Test ", Text("WindowBoostAsk(Clone)/viewLandscape/askPanelView/FriendName"));

        Do("click WindowBoostAsk(Clone)/viewLandscape/askPanelView/buttonObject");
        Assert.True(WaitFor(() => Find("WindowBoostAsk(Clone)") == null, 5f), "the ask did not go through\n" + string.Join("\n", Errors));
        // A single ask both notifies that friend through the social account and adds one whip at
        // once.
        Assert.Contains(AndroidNative.SocialAccount.Notifications, n => n.Contains(friend));
        Assert.Equal(1, Boosts(BoostLibrary.ID_WHIP));

        // Once spent, the whip is offered again, but for coins only: this level's ask is used up.
        UserData.instance.AddBoost(BoostLibrary.ID_WHIP, -1);
        ClickBoost(b => b.isWhip);
        Assert.True(WaitFor(() => Find("WindowBoostAsk(Clone)") != null, 3f), "no ask-boost window");
        Assert.Equal("", Text("WindowBoostAsk(Clone)/viewLandscape/askPanelView/FriendName"));
        Assert.Empty(Errors);
    }

    [Fact]
    public void TheFirstLevelTutorialTakesOnlyTheSwapItShows()
    {
        if (Isolate()) return;
        // With tutorialPassed false, level 1's scenario stays active, so the cat window appears
        // and only the shown cells take swaps.
        EnterLevel(1, tutorialPassed: false);
        Assert.True(WaitFor(() => Find("Tutor_cat(Clone)") != null, 3f), "no tutorial cat");
        Assert.Equal(LocaleManager.instance.GetItem("window-tutorial-message-lvl1-01"), Text("Tutor_cat(Clone)/description"));
        // Swaps are tried only once the board accepts input; otherwise a refused swap could not be
        // told from an ignored one.
        Assert.True(WaitFor(() => Panel.interactionAllowed, 10f));
        int moves = Level.turnLeftCount;

        // A swap off the shown cells is refused.
        Swap(Cell(4, 1), Cell(4, 2));
        Assert.Equal(moves, Level.turnLeftCount);
        Assert.False(UserData.instance.tutorial.TestScenarioPassed(1));

        // Cells (2,1) and (2,2) are the pair the tutorial shows. Swapping them costs a move,
        // passes scenario 1 and leaves no cells allowed.
        Swap(Cell(2, 1), Cell(2, 2));
        Assert.Equal(moves - 1, Level.turnLeftCount);
        Assert.True(UserData.instance.tutorial.TestScenarioPassed(1));
        Assert.Empty(TutorialController.instance.availableCells);
        Assert.Empty(Errors);
    }

    [Fact]
    public void EachLevelTutorialLeadsThroughItsShownSwapsAndIsPassed()
    {
        if (Isolate()) return;
        // Scenario (= level) and the swaps its steps show, in order (row, column of both cells).
        var scenarios = new Dictionary<int, int[][]>
        {
            [2] = new[] { new[] { 3, 4, 3, 5 }, new[] { 4, 4, 4, 5 } },
            [3] = new[] { new[] { 3, 4, 3, 5 }, new[] { 4, 5, 5, 5 } },
            [4] = new[] { new[] { 4, 4, 5, 4 }, new[] { 4, 4, 5, 4 } },
            [5] = new[] { new[] { 6, 5, 6, 6 } },
            [6] = new[] { new[] { 2, 3, 3, 3 } },
            [8] = new[] { new[] { 3, 5, 4, 5 }, new[] { 7, 4, 8, 4 } },
        };
        // The map is reached once through the menu's play button; every level is then opened from
        // the map.
        StartToMenu();
        UserData.instance.tutorial.PassScenario(100500);
        Do("click playBtn");
        // Select turns each dictionary pair into a tuple so that it can be deconstructed into
        // level and swaps.
        foreach (var (level, swaps) in scenarios.Select(p => (p.Key, p.Value)))
        {
            OpenFromMap(level, tutorialPassed: false);
            Assert.True(WaitFor(() => Find("Tutor_cat(Clone)") != null && Panel.interactionAllowed, 10f), "no tutorial cat on level " + level);
            Assert.Equal(LocaleManager.instance.GetItem($"window-tutorial-message-lvl{level}-01"), Text("Tutor_cat(Clone)/description"));
            foreach (int[] swap in swaps)
            {
                // Checked before every swap, so a scenario that passes before its last shown swap
                // fails the test.
                Assert.False(UserData.instance.tutorial.TestScenarioPassed(level), $"level {level} passed early");
                Swap(Cell(swap[0], swap[1]), Cell(swap[2], swap[3]));
            }
            Assert.True(UserData.instance.tutorial.TestScenarioPassed(level), $"level {level}: the tutorial was not passed\n" + string.Join("\n", Errors));
            Assert.Empty(TutorialController.instance.availableCells);
            // Lives are set back to 5 before each quit, so every level starts from the same count
            // whatever the earlier ones took.
            UserData.instance.life.count = 5;
            // The back key raises a confirm window; its ok button leaves the level so the next
            // iteration can open another one from the map.
            Do("key escape");
            Assert.True(WaitFor(() => Find("WindowAlert(Clone)") != null, 3f), "no quit confirm");
            Do("click WindowAlert(Clone)/okBtn");
        }
        Assert.Empty(Errors);
    }

    [Fact]
    public void TheWhipTutorialGivesFourWhipsFreeAndLeadsToTheShownCell()
    {
        if (Isolate()) return;
        // With its tutorial active, level 7 offers the whip through the tutorial version of the
        // ask window.
        EnterLevel(7, tutorialPassed: false);
        Assert.True(WaitFor(() => Find("Tutor_cat(Clone)") != null && Panel.interactionAllowed, 10f), "no tutorial cat");
        Do("click Boost(Clone)/buttonObject 1");                    // the whip, first on the bar
        Assert.True(WaitFor(() => Find("WindowTutorialBoostAsk(Clone)") != null, 3f), "no tutorial-boost window\n" + string.Join("\n", Errors));
        // The buy button shows the localized free label instead of a price.
        Assert.Equal(LocaleManager.instance.GetItem("windows.askBostTutorial.getFreeLabel"), Text("WindowTutorialBoostAsk(Clone)/viewLandscape/buyPanelView/buttonLabel"));
        // Money is read before the click and must not change: the four whips cost nothing.
        int money = Money;
        Do("click WindowTutorialBoostAsk(Clone)/viewLandscape/buyPanelView/buttonObject");
        Assert.True(WaitFor(() => Find("WindowTutorialBoostAsk(Clone)") == null, 3f), "the window stayed");
        Assert.Equal(4, Boosts(BoostLibrary.ID_WHIP));
        Assert.Equal(money, Money);

        Do("click Boost(Clone)/buttonObject 1");
        Wait(0.5f);
        // Cell (6,4) is the cell the tutorial shows. Its gem is kept so the wait can tell when a
        // different gem has taken its place.
        CellData shown = Cell(6, 4);
        GemData gem = shown.gem;
        // A press and release on the cell's screen point fires the armed whip there.
        Do("press " + Point(shown), "release");
        Assert.True(WaitFor(() => Panel.interactionAllowed && shown.gem != gem, 10f), "the whip did not break the shown gem");
        // One of the four free whips is spent, leaving three.
        Assert.Equal(3, Boosts(BoostLibrary.ID_WHIP));
        Assert.True(UserData.instance.tutorial.TestScenarioPassed(7));
        Assert.False(Panel.isTutorialBustBuy);
        Assert.Empty(Errors);
    }

    /// <summary>The player's app friends 1001 and 1002 on the server, with these best scores on level 3 (friend two's on the level given).</summary>
    private void SeedFriendScores(int one, int two, int twoLevel = 3)
    {
        // Every seeded stamp and last_visit uses the current Unix time in seconds.
        long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        // Each friend lists 1000, the player's social id, as an app friend. Each also holds a
        // single level entry with its best point.
        JObject Friend(string pid, int uid, int point, int level) => new JObject
        {
            ["uid"] = uid.ToString(), ["platform"] = "vk", ["pid"] = pid, ["first_name"] = "Test", ["last_name"] = "Player", ["sex"] = "1", ["creation"] = 0,
            ["paid_sum"] = 0, ["session_count"] = 3, ["app_friends"] = new JArray("1000"), ["last_visit"] = now,
            ["levels"] = new JObject { [level.ToString()] = new JObject { ["point"] = point, ["prev"] = 0, ["count"] = 1, ["stamp"] = now } },
        };
        // Players are keyed by platform and social id joined by an underscore, such as vk_1001.
        JObject store = new JObject { ["next_uid"] = 100, ["players"] = new JObject { ["vk_1001"] = Friend("1001", 101, one, 3), ["vk_1002"] = Friend("1002", 102, two, twoLevel) } };
        System.IO.Directory.CreateDirectory(System.IO.Path.Combine(DataDir, "server"));
        System.IO.File.WriteAllText(System.IO.Path.Combine(DataDir, "server", "store.json"), store.ToString());
    }

    /// <summary>
    /// Reads a label under the win window's social controller.
    /// </summary>
    private string Win(string path) => Text("WindowLevelWin(Clone)/socialController/" + path);

    [Fact]
    public void AWinAboveEveryFriendShowsTheTopThreeAndSharesFirstPlaceOnTheOwnWall()
    {
        if (Isolate()) return;
        // Both friend scores sit below the player's win. The gold slot takes the player's score,
        // silver takes 100 and bronze takes 50, in the landscape and portrait panels alike.
        SeedFriendScores(100, 50);
        SignInAndOpen(3);
        PlayToWin();
        Assert.True(WaitFor(() => !string.IsNullOrEmpty(Win("bestPanel/Gold/Score")), 5f), "no first place\n" + string.Join("\n", Errors));
        Assert.Null(Find("socialController/scoreOutrunPanel"));
        Assert.Null(Find("socialController/levelOutrunPanel"));
        Assert.Equal(Level.score.ToString(), Win("bestPanel/Gold/Score"));
        Assert.Equal("100", Win("bestPanel/Silver/Score"));
        Assert.Equal("50", Win("bestPanel/Bronze/Score"));
        Assert.Equal("https://avatars.example/u1001/50.jpg", Find("WindowLevelWin(Clone)/socialController/bestPanel/Silver/Avatar/Photo").GetComponent<DownloadTexTop>().url);
        Assert.Equal(new[] { Level.score.ToString(), "100", "50" }, Enumerable.Range(0, 3).Select(i => Text($"WindowLevelWin(Clone)/viewPortrait/topPanel/item{i}/points")));

        Wait(4);
        Do("click WindowLevelWin(Clone)/mainPartButtonsController/shareBtn");
        Assert.True(WaitFor(() => AndroidNative.SocialAccount.Posts.Count > 0, 3f), "nothing was posted\n" + string.Join("\n", Errors));
        // The first two fields of the first post are the platform and the owner of the wall; 1000
        // is the player's own wall.
        Assert.Equal(new[] { "vk", "1000" }, AndroidNative.SocialAccount.Posts[0].Take(2));
        Assert.Empty(Errors);
    }

    [Fact]
    public void AWinPastAFriendsScoreShowsTheOutrunAndPostsOnTheFriendsWall()
    {
        if (Isolate()) return;
        // Friend one's 1000000 stays above the win, so only friend two's 100 is passed, and the
        // post goes to wall 1002.
        SeedFriendScores(1000000, 100);
        SignInAndOpen(3);
        PlayToWin();
        Assert.True(WaitFor(() => !string.IsNullOrEmpty(Win("scoreOutrunPanel/Looser/Score")), 5f), "no outrun\n" + string.Join("\n", Errors));
        Assert.Null(Find("socialController/bestPanel"));
        Assert.Equal(Level.score.ToString(), Win("scoreOutrunPanel/Winner/Score"));
        Assert.Equal("100", Win("scoreOutrunPanel/Looser/Score"));

        Wait(4);
        Do("click WindowLevelWin(Clone)/mainPartButtonsController/shareBtn");
        Assert.True(WaitFor(() => AndroidNative.SocialAccount.Posts.Count > 0, 3f), "nothing was posted\n" + string.Join("\n", Errors));
        Assert.Equal(new[] { "vk", "1002" }, AndroidNative.SocialAccount.Posts[0].Take(2));
        Assert.Empty(Errors);
    }

    [Fact]
    public void WithNoScorePassedAFriendOneLevelBehindIsOutrunByLevel()
    {
        if (Isolate()) return;
        // Friend two has won up to level 2, so stands on level 3, which the player passes; friend one's score on level 3 stays out of reach.
        SeedFriendScores(1000000, 100, 2);
        SignInAndOpen(3);
        PlayToWin();
        Assert.True(WaitFor(() => !string.IsNullOrEmpty(Win("levelOutrunPanel/Looser/Score")), 5f), "no outrun by level\n" + string.Join("\n", Errors));
        Assert.Equal(Level.score.ToString(), Win("levelOutrunPanel/Winner/Score"));
        // The friend who is passed has no score on level 3, so the loser's score reads 0.
        Assert.Equal("0", Win("levelOutrunPanel/Looser/Score"));
        Assert.Null(Find("socialController/scoreOutrunPanel"));

        Wait(4);
        Do("click WindowLevelWin(Clone)/mainPartButtonsController/shareBtn");
        Assert.True(WaitFor(() => AndroidNative.SocialAccount.Posts.Count > 0, 3f), "nothing was posted");
        Assert.Equal(new[] { "vk", "1002" }, AndroidNative.SocialAccount.Posts[0].Take(2));
        Assert.Empty(Errors);
    }
}
