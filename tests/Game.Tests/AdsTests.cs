/*
 * Plays the game's ad flows end to end: the daily video screen and its tier rewards, a skipped
 * video, the video button's daily reset, the interstitial's level and payment gates, the bank's
 * free-currency video and the market-exit promo. Each test reruns itself in a fresh game copy
 * through Isolate and reaches a level by filling level statistics with PassLevels. It then moves
 * through the screens with the OpenMap, OpenVideoScreen, WatchVideo and LeaveMarket helpers, which
 * click through Do and advance frames through WaitFor. Rewards are read through Money, the
 * player's count of currency 2, against a balance taken before the ads.
 */
using AppodealAds.Unity.Api;
using UnityEngine;
using Xunit;

public class AdsTests : GameTest
{
    [Fact]
    public void VideoScreenPaysEachTiersRewardOnceItsVideosAreWatched()
    {
        if (Isolate()) return;
        StartServer();
        StartToMenu();
        // Levels 1 to 9 are recorded as passed, so the player stands at level 10 when the map
        // opens.
        PassLevels(9);
        OpenMap();
        // Baseline balance; every later money check in this test is an offset from it.
        int money = Money;

        OpenVideoScreen();
        WatchVideo();
        // The first watch both counts and pays: count 1, five coins more, and the screen's label
        // shows 1/5.
        Assert.Equal(1, UserData.instance.userVideoAds.CountWatched);
        Assert.Equal(money + 5, Money);
        Assert.Equal("1/5", Find("countWatched").GetComponent<UILabel>().text);

        // The tier's animation ends in its prize window; closing it moves the next tier on and unlocks the screen.
        Assert.True(WaitFor(() => Find("VideoAdsPrizeWindow(Clone)") != null, 5f), "no prize window");
        Assert.Equal("+5", Find("VideoAdsPrizeWindow(Clone)/countLabel").GetComponent<UILabel>().text);
        Do("click VideoAdsPrizeWindow(Clone)/_continueBtn");
        // WatchVideo clicks watchBtn, so the screen's CanvasGroup must take input again before the
        // second watch.
        Assert.True(WaitFor(() => VideoAdsScene.instance.GetComponent<CanvasGroup>().interactable, 5f), "the screen stayed locked");
        WatchVideo();
        // The second watch pays no coins and grants no boost; the third grants one of boost 1,
        // still pays no coins and brings the count to 3.
        Assert.Equal(money + 5, Money);
        Assert.False(UserData.instance.boosts.ContainsKey(1));
        WatchVideo();
        Assert.Equal(3, UserData.instance.userVideoAds.CountWatched);
        Assert.Equal(money + 5, Money);
        Assert.Equal(1, UserData.instance.boosts[1]);
    }

    [Fact]
    public void SkippedVideoCountsNothingAndPaysNothing()
    {
        if (Isolate()) return;
        StartServer();
        StartToMenu();
        PassLevels(9);
        OpenMap();
        int money = Money;
        OpenVideoScreen();

        // With the next video marked skipped, WatchVideo still sees an ad result arrive, but the
        // watched count and the balance must not change and the not-viewed window must appear in
        // the frame dump.
        Appodeal.TestSkipNextVideo();
        WatchVideo();

        Assert.Equal(0, UserData.instance.userVideoAds.CountWatched);
        Assert.Equal(money, Money);
        Assert.Contains("Window video ads not viewed", FrameLoop.Dump());
    }

    [Fact]
    public void VideoButtonLeavesTheMapWhenTheDaysVideosAreWatchedAndANewDayBringsItBack()
    {
        if (Isolate()) return;
        StartToMenu();
        PassLevels(9);
        // Marks all of today's videos as watched, which must keep videoAdvBtn off the map; this
        // test starts no server.
        UserData.instance.userVideoAds.CurrentDay = System.DateTime.Now.Day;
        UserData.instance.userVideoAds.CountWatched = VideoAdsLibrary.instance.MaxVideosWatchCount();
        OpenMap();
        Wait(4);
        Assert.Null(Find("videoAdvBtn"));

        // Day % 28 + 1 is always a valid day that differs from today: the 5th gives 6, the 28th
        // gives 1 and the 31st gives 4. The button must come back, and the count must reset to 0.
        UserData.instance.userVideoAds.CurrentDay = System.DateTime.Now.Day % 28 + 1;
        Assert.True(WaitFor(() => Find("videoAdvBtn") != null, 3f), "no video button on the new day");
        Assert.Equal(0, UserData.instance.userVideoAds.CountWatched);
    }

    [Fact]
    public void InterstitialPlaysOnlyForUnpaidPlayersPastItsLevelAndPaysTheSyncsReward()
    {
        if (Isolate()) return;
        // The level-win window makes this call as it opens (hyperadxWin, past its cooldown, online).
        StartServer();
        StartToMenu();
        // The player stands at LevelStartADS - 1, one short of the ad level, so no interstitial is
        // recorded and lastHyperAdXShow stays 0.
        PassLevels(Controls.instance.LevelStartADS - 2);
        OpenMap();
        int money = Money;

        AdvertisementManager.Instance.ShowInterstitial();
        Assert.Equal(0, UserData.instance.lastHyperAdXShow);

        // Now the player is at LevelStartADS, but a paid player still gets no ad. Only after paid
        // is cleared does the call record a show time, open the thanks window and pay five coins.
        PassLevels(Controls.instance.LevelStartADS - 1);
        UserData.instance.paid = true;
        AdvertisementManager.Instance.ShowInterstitial();
        Assert.Equal(0, UserData.instance.lastHyperAdXShow);

        UserData.instance.paid = false;
        AdvertisementManager.Instance.ShowInterstitial();
        Assert.NotEqual(0, UserData.instance.lastHyperAdXShow);
        Assert.True(WaitFor(() => Find("WindowThanksForAdWatching(Clone)") != null, 5f), "no thanks window");
        Assert.Equal(money + 5, Money);
        Assert.Contains("Ads watching thanks desc: 5", FrameLoop.Dump());
    }

    [Fact]
    public void BankVideoPaysFreeCurrencyOnceAndThenWaitsItsCooldown()
    {
        if (Isolate()) return;
        StartServer();
        StartToMenu();
        OpenMap();
        int money = Money;

        Do("click moneyBtn");
        // Opens the bank from the map's money button; the first free-video click pays freeBows.
        Assert.True(WaitFor(() => UnityEngine.Object.FindObjectOfType<WindowBankController>() != null), "the bank did not open");
        Do("click viewPortraitNormal/freeBtn");
        Wait(4);
        Assert.Equal(money + Controls.instance.freeBows, Money);

        // A second click during the cooldown pays nothing more, and the button's label turns into
        // a countdown of minutes and two-digit seconds.
        Do("click viewPortraitNormal/freeBtn");
        Wait(4);
        Assert.Equal(money + Controls.instance.freeBows, Money);
        Assert.Matches(@"^\d+:\d\d", Find("viewPortraitNormal/label").GetComponent<UILabel>().text);
    }

    [Fact]
    public void LeavingTheMarketPlaysTheUnityAdsPromoAndStartsItsCooldown()
    {
        if (Isolate()) return;
        StartServer();
        StartToMenu();
        // Passing levels 1 to 11 puts the player at level 12, the level from which the promo
        // plays.
        PassLevels(11);
        OpenMap();

        LeaveMarket();

        // Leaving the market must set showPromotionTime to the cooldown added to a timestamp at
        // most five seconds older than now.
        int now = PFExtensions.PFExtension.GetTimestamp();
        Assert.InRange(UserData.instance.showPromotionTime, now + Controls.instance.promoSkipCooldown - 5, now + Controls.instance.promoSkipCooldown);
    }

    [Fact]
    public void PromoWaitsForLevelTwelveAndForItsCooldown()
    {
        if (Isolate()) return;
        StartServer();
        StartToMenu();
        // At level 11 the promo does not play, so showPromotionTime stays 0.
        PassLevels(10);
        OpenMap();

        LeaveMarket();
        Assert.Equal(0, UserData.instance.showPromotionTime);

        // At level 12, with the show time set a minute ahead, leaving the market must leave that
        // value untouched.
        PassLevels(11);
        int later = PFExtensions.PFExtension.GetTimestamp() + 60;
        UserData.instance.showPromotionTime = later;
        LeaveMarket();
        Assert.Equal(later, UserData.instance.showPromotionTime);
    }

    private void OpenMap()
    {
        Do("click playBtn");
        // Waits until the scene manager reports the map and MapScene has an instance.
        Assert.True(WaitFor(() => GlobalSceneManager.instance.IsMapScene() && MapScene.instance != null), "the map did not open");
    }

    private void OpenVideoScreen()
    {
        // Up to ten seconds of game time are allowed for videoAdvBtn to appear; once it is
        // clicked, the video screen replaces the map, so MapScene.instance must be null.
        Assert.True(WaitFor(() => Find("videoAdvBtn") != null, 10f), "no video button on the map");
        Do("click videoAdvBtn");
        Assert.True(WaitFor(() => VideoAdsScene.instance != null && MapScene.instance == null), "the video screen did not open");
    }

    /// <summary>Clicks the screen's watch button; the ad plays and reports back.</summary>
    private void WatchVideo()
    {
        // The handler is attached before the click so that an ad ending during the click is not
        // missed. It is removed afterwards so that handlers from earlier calls do not stay on the
        // singleton manager.
        bool ended = false;
        System.Action<AdResult> onEnd = result => ended = true;
        AdvertisementManager.Instance.OnAdShownEventReceived += onEnd;
        Do("click watchBtn");
        Assert.True(WaitFor(() => ended, 10f), "the video did not end");
        AdvertisementManager.Instance.OnAdShownEventReceived -= onEnd;
    }

    /// <summary>Opens the market from the map and goes back with the back key; the promo ad, if shown, plays out.</summary>
    private void LeaveMarket()
    {
        // The back key returns to the map; the four seconds after it give a promo shown on the way
        // out time to play and record its show time.
        Do("click marketBtn");
        Assert.True(WaitFor(() => UnityEngine.Object.FindObjectOfType<MarketScene>() != null && MapScene.instance == null), "the market did not open");
        Do("key escape");
        Assert.True(WaitFor(() => MapScene.instance != null), "the map did not open");
        Wait(4);
    }


    /// <summary>Passes the first levels of the map as the win records them, so the player stands at the next.</summary>
    private static void PassLevels(int count)
    {
        // Ids run from 1 to count, and each level is recorded with a score of 1000; a count below
        // 1 passes nothing.
        for (int id = 1; id <= count; id++)
            UserData.instance.levelStatistics.AddCompletionResult(LevelLibrary.instance.GetItem(id), 1000);
    }
}
