/*
 * Covers sign-in through the social stubs and the friend features built on it. These include the
 * friend lists, the friends scene's tabs, invites, giving and asking for lives, the start window's
 * ranking, bringing back an away friend, Play Games and the local-or-cloud save choice. Tests seed
 * the server's store.json before signing in, drive the interface by clicks, and check UserData
 * alongside what the stub social account and the server store recorded. Two tests hand over
 * through NextRun to a private method that continues on a later start. The helpers at the end find
 * list rows by their nameLabel text and find dump lines by object name.
 */
using System.Linq;
using AndroidNative;
using Newtonsoft.Json.Linq;
using Xunit;

public class SocialTests : GameTest
{
    /// <summary>Friends 1001 and 1002 of the social player (stubs/Native/social.json) already play, with scores on levels 1 and 2;
    /// 1003 plays too but has been away for a month. Written into the server stand-in's store before it starts.</summary>
    private void SeedServerFriends(bool withStranger = false)
    {
        long now = System.DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        // Unlike the helper in the level tests, last_visit is a parameter here so one friend can
        // be dated back.
        JObject Friend(string pid, int uid, string name, long lastVisit, JObject levels) => new JObject
        {
            ["uid"] = uid.ToString(), ["platform"] = "vk", ["pid"] = pid, ["first_name"] = "Test", ["last_name"] = name, ["sex"] = "1",
            ["creation"] = 0, ["paid_sum"] = 0, ["session_count"] = 3, ["levels"] = levels, ["app_friends"] = new JArray("1000"), ["last_visit"] = lastVisit,
        };
        JObject Score(int point) => new JObject { ["point"] = point, ["prev"] = 0, ["count"] = 1, ["stamp"] = now };
        // Player One holds level 1 at 3000 and level 2 at 1500, and Player Two holds level 1 at
        // 1200. Player Three has no levels and a last visit 30 × 86400 seconds, that is 30 days,
        // before now.
        JObject store = new JObject
        {
            ["next_uid"] = 100,
            ["players"] = new JObject
            {
                ["vk_1001"] = Friend("1001", 101, "Player One", now, new JObject { ["1"] = Score(3000), ["2"] = Score(1500) }),
                ["vk_1002"] = Friend("1002", 102, "Player Two", now, new JObject { ["1"] = Score(1200) }),
                ["vk_1003"] = Friend("1003", 103, "Player Three", now - 30 * 86400, new JObject()),
            },
        };
        if (withStranger) // counts the player among their friends on the server, but is no friend on the network any more
            store["players"]["vk_2001"] = Friend("2001", 201, "Stranger", now, new JObject());
        System.IO.Directory.CreateDirectory(System.IO.Path.Combine(DataDir, "server"));
        // The store must be on disk before SignIn or StartServer runs, since the server reads it
        // from there.
        System.IO.File.WriteAllText(System.IO.Path.Combine(DataDir, "server", "store.json"), store.ToString());
    }


    [Fact]
    public void SignInWithVkLoadsProfileAndFriendsAndStoresThePlayerOnTheServer()
    {
        if (Isolate()) return;
        SeedServerFriends();
        SignIn();

        Assert.Equal("vk", SettingsManager.GetPlatform());
        Assert.Equal("1000", UserData.instance.socialID);
        Assert.Equal("Test", UserData.instance.firstName);
        // Both friend lists are sorted before comparing, so only which ids they hold matters, not
        // their order.
        Assert.Equal(new[] { "1001", "1002", "1003" }, FriendsManager.appFriendsList.Select(f => f.SocialId).OrderBy(s => s));
        Assert.Equal(new[] { "1004", "1005" }, FriendsManager.nonAppFriendsList.Select(f => f.SocialId).OrderBy(s => s));
        // The signed-in player is stored under vk_1000. Its uid must equal the uid the client
        // keeps.
        JObject player = (JObject)ServerStore()["players"]["vk_1000"];
        Assert.Equal("Player", (string)player["last_name"]);
        Assert.Equal(player["uid"].ToString(), UserData.instance.uid);

        NoErrors();
        // The uid is passed on so that SignedInAgain can check that the next start keeps the same
        // player.
        NextRun(nameof(SignedInAgain), UserData.instance.uid);
    }

    private void SignedInAgain(string uid)
    {
        // No sign-in happens here; the session kept from the first run must lead straight to the
        // map.
        StartToMenu();
        Assert.True(WaitFor(() => GlobalSceneManager.instance.IsMapScene()), "a signed-in player goes straight to the map");
        Assert.Equal(uid, UserData.instance.uid);
    }

    [Fact]
    public void SignInWithOk()
    {
        if (Isolate()) return;
        SignIn("_okAuthBtn");

        Assert.Equal("ok", SettingsManager.GetPlatform());
        Assert.Equal("1000", UserData.instance.socialID);
        Assert.Equal(2, FriendsManager.nonAppFriendsList.Count);
        // With the ok button the store key takes the ok prefix instead of vk.
        Assert.NotNull(ServerStore()["players"]["ok_1000"]);
        NoErrors();
    }

    [Fact]
    public void FriendsSceneListsInvitableAndPlayingFriendsInItsTabs()
    {
        if (Isolate()) return;
        SeedServerFriends();
        SignIn();

        Assert.NotNull(Find("Pillow_3/mapFriendPrefab(Clone)")); // 1001 passed level 2, so stands on level 3
        OpenFriendsScene();
        // The all-friends tab lists only the non-app friends 1004 and 1005, by display name,
        // sorted.
        Assert.Equal(new[] { "Test Player Five", "Test Player Four" }, ItemNames("allFriendsScrollViewController"));
        Assert.Null(Find("allFriendsScrollViewController/itemPrefab")); // the template shows no blank row

        // Each tab switch removes the other tab's list object, so the two lists never exist
        // together.
        Do("click InGameFriendsTabToggle");
        Wait(2);
        Assert.Equal(new[] { "Test Player One", "Test Player Three", "Test Player Two" }, ItemNames("inGameFriendsScrollViewController"));
        Assert.Null(Find("allFriendsScrollViewController"));

        Do("click AllFriendsTabToggle");
        Wait(2);
        Assert.Equal(new[] { "Test Player Five", "Test Player Four" }, ItemNames("allFriendsScrollViewController"));
        Assert.Null(Find("inGameFriendsScrollViewController"));

        // Left by the back key, the scene opens again with its lists.
        Do("key escape");
        Assert.True(WaitFor(() => MapScene.instance != null), "the back key did not return to the map");
        OpenFriendsScene();
        NoErrors();
    }

    [Fact]
    public void InviteAFriendFromTheFriendsSceneAndNotOfferThemAgainTheSameDay()
    {
        if (Isolate()) return;
        SeedServerFriends();
        SignIn();
        OpenFriendsScene();

        // Inviting Player Four records 1004 and notifies it on the vk platform. After the scene is
        // reopened, only Player Five remains to invite.
        Click(Item<TabFriendsItemAllFriendsControllerCanvas>("Test Player Four"), "inviteBtn");
        Assert.True(WaitFor(() => UserData.instance.FriendsRequestLife.ContainsKey("1004"), 5f), "the invite was not recorded");
        Assert.Contains(SocialAccount.Notifications, n => n[0] == "vk" && n[1] == "1004");

        Do("click FriendsScene(Clone)/closeBtn");
        Assert.True(WaitFor(() => GlobalSceneManager.instance.IsMapScene() && MapScene.instance != null), "back to the map");
        OpenFriendsScene();
        Assert.Equal(new[] { "Test Player Five" }, ItemNames("allFriendsScrollViewController"));
        NoErrors();
    }

    [Fact]
    public void GiveLivesToTheTopPlayersThenAskAnotherFriendForALife()
    {
        if (Isolate()) return;
        SeedServerFriends();
        SignIn();
        // Pillow_1 opens level 1's start window. Its top friends are 1001 and 1002, the only
        // friends with a level 1 score.
        Do("click Pillow_1");
        // The wait lasts until the button's collider is enabled, not only until the button exists.
        Assert.True(WaitFor(() => Find("topPanel/sendAllBtn")?.GetComponent<UnityEngine.Collider>().enabled == true, 5f), "no send-all button");
        Do("click topPanel/sendAllBtn");
        // Both gifts are recorded three ways: in FriendsRequestLife, as give notes in the server
        // store and as network notifications.
        Assert.True(WaitFor(() => UserData.instance.FriendsRequestLife.Count == 2, 5f), "the gifts were not recorded");
        Assert.Equal(new[] { "vk_1001", "vk_1002" }, Notes().Where(n => (string)n["action"] == "give").Select(n => (string)n["to"]).OrderBy(s => s));
        Assert.Equal(new[] { "1001", "1002" }, SocialAccount.Notifications.Select(n => n[1]).OrderBy(s => s));

        Do("click WindowStartLevel(Clone)/buttonsController/closeBtn");
        Assert.True(WaitFor(() => Find("WindowStartLevel(Clone)") == null, 5f), "the start-level window stayed");
        OpenFriendsScene();
        Do("click InGameFriendsTabToggle");
        Assert.True(WaitFor(() => ItemNames("inGameFriendsScrollViewController").Length > 0, 5f), "no in-game tab");
        Assert.Equal(new[] { "Test Player Three" }, ItemNames("inGameFriendsScrollViewController")); // the others had a life today

        // Player Three is the only friend left, and is asked for a life. The ask is recorded and
        // stored as an ask note to vk_1003.
        Click(Item<TabFriendsItemInGameFriendsControllerCanvas>("Test Player Three"), "askLifeBtn");
        Assert.True(WaitFor(() => UserData.instance.FriendsRequestLife.ContainsKey("1003"), 5f), "the ask was not recorded");
        Assert.Contains(Notes(), n => (string)n["to"] == "vk_1003" && (string)n["action"] == "ask");
        NoErrors();
    }

    [Fact]
    public void ATopPlayersRowGivesThatFriendALife()
    {
        if (Isolate()) return;
        SeedServerFriends();
        SignIn();
        Do("click Pillow_1");
        // Row 0 holds the top score, Player One's 3000, so its send button gives a life to vk_1001
        // alone.
        Assert.True(WaitFor(() => Find("topPanel/item0/points")?.GetComponent<UILabel>().text == "3000", 5f), "no top players");

        Do("click topPanel/item0/sendLifeBtn");
        Assert.True(WaitFor(() => Notes().Any(n => (string)n["action"] == "give"), 5f), "no life given");
        Assert.Equal(new[] { "vk_1001" }, Notes().Where(n => (string)n["action"] == "give").Select(n => (string)n["to"]));
        Assert.True(WaitFor(() => SocialAccount.Notifications.Count > 0, 5f), "the friend was not notified");
        Assert.Equal(new[] { "1001" }, SocialAccount.Notifications.Select(n => n[1]));
        NoErrors();
    }

    [Fact]
    public void TheStartWindowRanksThePlayerAmongTheTopFriendsOfTheLevel()
    {
        if (Isolate()) return;
        SeedServerFriends();
        SignIn();
        // The player's 2000 on level 1 falls between 3000 and 1200. The rows then read 3000 with
        // gold, 2000 as the player named Test, and 1200 with bronze.
        UserData.instance.levelStatistics.AddCompletionResult(LevelLibrary.instance.GetItem(1), 2000);

        Do("click Pillow_1");
        Assert.True(WaitFor(() => Find("topPanel/item2") != null, 5f), "no top players");
        // Line checks the text that the frame dump shows for each object, such as the label value
        // or the sprite name.
        Assert.Contains("[label \"3000\"]", Line("topPanel/item0/points"));
        Assert.Contains("[sprite ico_gold]", Line("topPanel/item0/cup"));
        Assert.Contains("[label \"2000\"]", Line("topPanel/item1/points")); // the player, between the friends
        Assert.Contains("[label \"Test\"]", Line("topPanel/item1/userName"));
        Assert.Contains("[label \"1200\"]", Line("topPanel/item2/points"));
        Assert.Contains("[sprite ico_bronze]", Line("topPanel/item2/cup"));
        NoErrors();
    }

    [Fact]
    public void BringBackAFriendWhoHasBeenAwayForAMonth()
    {
        if (Isolate()) return;
        SeedServerFriends();
        SignIn(beforeSignIn: () => UserData.instance.bulbulyatorActive = false); // its tasks are done: the button may offer the friend
        Assert.True(WaitFor(() => Find("bulbulyatorBtn") != null, 5f), "no bring-back button");
        int money = UserData.instance.money.GetCount("currency2");

        Do("click bulbulyatorBtn");
        Assert.True(WaitFor(() => Find("WindowReturnFriend(Clone)") != null && Find("WindowLoading(Clone)") == null, 5f), "no bring-back window");
        // The friend offered is Player Three, the only one whose last visit lies a month back.
        Assert.Contains("Player Three", Line("text"));
        Do("click WindowReturnFriend(Clone)/sendBtn");
        Assert.True(WaitFor(() => Find("WindowReturnFriend(Clone)") == null, 5f), "the window stayed");
        Assert.Contains(SocialAccount.Notifications, n => n[1] == "1003");
        // The reward is checked against currency2's count read before the click.
        Assert.Equal(money + Controls.instance.window_return_friend_reward_count, UserData.instance.money.GetCount("currency2"));
        // Null-propagating lookups let the wait poll until the server has added the filters entry
        // for 1003.
        Assert.True(WaitFor(() => ServerStore()["players"]["vk_1000"]["filters"]?["retantion"]?["1003"] != null, 5f), "the server did not filter the friend out");
        NoErrors();
    }

    [Fact]
    public void PlayGamesSignsInAndShowsTheZoneAchievementAndTheLeaderboard()
    {
        if (Isolate()) return;
        StartServer();
        StartToMenu();
        // Levels 1 to 10 are each recorded with 4000 and then saved, so the next run starts with
        // them.
        for (int id = 1; id <= 10; id++)
            UserData.instance.levelStatistics.AddCompletionResult(LevelLibrary.instance.GetItem(id), 4000);
        UserData.instance.Save(false);

        NoErrors();
        NextRun(nameof(ZoneAchievementOnTheNextStart)); // zone 1 is closed: the start reports its achievement
    }

    private void ZoneAchievementOnTheNextStart()
    {
        var log = new System.Collections.Generic.List<string>();
        // The handler is added before StartToMenu so that lines logged during the start are
        // caught; only the message text is kept.
        UnityEngine.Application.logMessageReceived += (c, st, t) => log.Add(c);
        StartToMenu();
        Assert.True(UnityEngine.Social.localUser.authenticated);
        Do("click settingsBtn");
        Assert.True(WaitFor(() => Find("WindowSettings(Clone)") != null, 5f), "no settings window");
        // One Do clicks both buttons; each one logs a line that the asserts below look for.
        Do("click googleAchievementsBtn", "click googleTopBtn");
        Assert.Contains("Play Games achievements: achievement achievement_zone_1 100%", log);
        Assert.Contains(log, l => l.StartsWith("Play Games leaderboards:"));
    }

    /// <summary>Starts online with a cloud save that the player's other device left in Play Games' saved games (the auth save's
    /// fields: money, boosts, buffs, ...), then signs in with VK up to the local-or-cloud choice; answers the local money.</summary>
    private int SignInUpToTheCloudChoice()
    {
        StartServer();
        StartToMenu();
        // The cloud save is written after the start and before the vk button is pressed, so the
        // sign-in finds it. The value 777 that the tests check is its currency2.
        string save = System.IO.Path.Combine(DataDir, "PlayGamesSaves", "indikot_vk1000");
        System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(save));
        System.IO.File.WriteAllBytes(save, Garmerel.Extension.IO.ToByteArray("auth_save@{\"currency2\":\"777\"}@{}@{}@False@False@0@3@0@False@@5"));
        Do("click socialBtn");
        Assert.True(WaitFor(() => Find("_vkAuthBtn") != null, 5f), "the sign-in window did not open");
        Do("click _vkAuthBtn");
        Assert.True(WaitFor(() => Find("WindowCloud(Clone)") != null, 10f), "no local or cloud choice");
        // Local money is read while the choice window is still open, before either button can
        // change it.
        return UserData.instance.money.GetCount("currency2");
    }

    [Fact]
    public void SignInComparesLocalAndCloudProgressAndRestoresTheCloudOnChoice()
    {
        if (Isolate()) return;
        int localMoney = SignInUpToTheCloudChoice();
        Assert.Contains("[label \"" + localMoney + "\"]", Line("_localMoneyCountText"));
        Assert.Contains("[label \"777\"]", Line("_cloudMoneyCountText"));

        Do("click _cloudSaveButton");
        Assert.True(WaitFor(() => GlobalSceneManager.instance.IsMapScene() && MapScene.instance != null), "the map did not open");
        // The cloud choice takes the saved money and daily bonus grade 3, and marks the cloud auth
        // as synced.
        Assert.Equal(777, UserData.instance.money.GetCount("currency2"));
        Assert.Equal(3, UserData.instance.dailyBonusGrade);
        Assert.True(UserData.instance.isCloudAuthSynced);
        NoErrors();
    }

    [Fact]
    public void ChoosingTheLocalProgressKeepsIt()
    {
        if (Isolate()) return;
        int localMoney = SignInUpToTheCloudChoice();

        Do("click _localSaveButton");
        Assert.True(WaitFor(() => GlobalSceneManager.instance.IsMapScene() && MapScene.instance != null), "the map did not open");
        // The local choice keeps the money read earlier and leaves the cloud auth unsynced.
        Assert.Equal(localMoney, UserData.instance.money.GetCount("currency2"));
        Assert.False(UserData.instance.isCloudAuthSynced);
        NoErrors();
    }

    [Fact]
    public void AFriendTheNetworkRefusesToNotifyTakesTheErrorPath()
    {
        if (Isolate()) return;
        // Adds vk_2001, a friend known to the server but not to the network.
        SeedServerFriends(withStranger: true);
        SignIn();
        OpenFriendsScene();
        Do("click InGameFriendsTabToggle");
        Assert.True(WaitFor(() => ItemNames("inGameFriendsScrollViewController").Contains("Test Stranger"), 5f), "no server-only friend");

        Click(Item<TabFriendsItemInGameFriendsControllerCanvas>("Test Stranger"), "askLifeBtn");
        // Asking the stranger shows the info window with the failure text and sends no
        // notification.
        Assert.True(WaitFor(() => Find("WindowInfo(Clone)") != null, 5f), "no error shown");
        Assert.Contains("Friend disabled notifications description: Test", Line("descriptionLabel"));
        Assert.DoesNotContain(SocialAccount.Notifications, n => n[1] == "2001");
        Assert.True(UserData.instance.FriendsRequestLife.ContainsKey("2001")); // not offered again today
        // No loading window may stay open after the error.
        Assert.Null(Find("WindowLoading(Clone)"));
        NoErrors();
    }

    /// <summary>
    /// Takes the last dump line containing "/name " with the trailing space, so a name that is a
    /// prefix of another does not match. Last throws when no line matches.
    /// </summary>
    private static string Line(string name) => UnityEngine.FrameLoop.Dump().Split('\n').Last(l => l.Contains("/" + name + " "));

    /// <summary>
    /// Returns every value under the store's notifications object and drops their keys.
    /// </summary>
    private JObject[] Notes() => ((JObject)ServerStore()["notifications"]).Properties().Select(p => (JObject)p.Value).ToArray();

    private void OpenFriendsScene()
    {
        Do("click friendsBtn");
        // Waits both for rows in the all-friends tab and for the loading window to close.
        Assert.True(WaitFor(() => ItemNames("allFriendsScrollViewController").Length > 0 && Find("WindowLoading(Clone)") == null, 10f), "the friends scene did not load");
    }

    /// <summary>A click on this list item's button, as the start's click gives it (the items' buttons share their names).</summary>
    private static void Click(UnityEngine.Component item, string button) =>
        Assert.True(UICamera.SimulateClick(item.transform.Find(button).gameObject), button + " takes no input");

    /// <summary>The list item that shows this friend.</summary>
    private static T Item<T>(string name) where T : UnityEngine.Component =>
        UnityEngine.Object.FindObjectsOfType<T>().First(i => i.gameObject.activeInHierarchy && i.transform.Find("nameLabel").GetComponent<UnityEngine.UI.Text>().text == name);

    /// <summary>
    /// Keeps active nameLabel texts that are not empty, which drops the template row, and whose
    /// great-grandparent has the tab's name. It returns them sorted.
    /// </summary>
    private static string[] ItemNames(string tab) =>
        UnityEngine.Object.FindObjectsOfType<UnityEngine.UI.Text>()
            .Where(t => t.gameObject.activeInHierarchy && t.name == "nameLabel" && t.text != "" && t.transform.parent.parent.parent.name == tab)
            .Select(t => t.text).OrderBy(s => s).ToArray();
}
