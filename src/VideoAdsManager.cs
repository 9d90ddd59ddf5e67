/*
 * Tracks rewarded video views against a daily cap from VideoAdsLibrary, with the count and the day
 * stored in UserData. Each view increments the count and grants the library item whose threshold
 * equals it. A one-second coroutine on Main resets the count when the day of month changes.
 * CanShowVideoAds combines mediator readiness, a build-specific level gate and the cap.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;



public class VideoAdsManager
{
    private static VideoAdsManager _instance;
    public Action onDayChanged;

    private int maxShowVideosCount;
    private bool loaded = false;

    bool updateTime = false;
    private WaitForSeconds wait = new WaitForSeconds(1f);

    private int timeToUpdate;


    public VideoAdsManager()
    {
        // loaded stays false when the library is missing or empty, which makes CanShowVideoAds
        // return false and StartTimer do nothing.
        if (VideoAdsLibrary.instance != null && VideoAdsLibrary.instance.items.Count > 0)
        {
            loaded = true;
            this.maxShowVideosCount = VideoAdsLibrary.instance.MaxVideosWatchCount();
            // No onDayChanged handler can be attached before construction finishes, so a reset
            // here raises no event.
            TryUpdateDay();
        }
      
    }

    public static VideoAdsManager Instance
    {
        get
        {
            if(_instance == null)
            {
                _instance = new VideoAdsManager();
            }
            return _instance;
        }
    }

    public void VideoWatched()
    {
        UserData.instance.userVideoAds.CountWatched++;
        VideoAdsLibItem itemReward = TryGetRewardItem();

        if (itemReward != null)
        {
            UserData.instance.ApplyDrops(itemReward.drops);
            LogTable.AddTransactionVideoAdsStepDone(itemReward.id);

            Main.instance.pfevents.LogSend();
        }

        UserData.instance.Save(true);
    }

    public VideoAdsLibItem TryGetRewardItem()
    {
        foreach (VideoAdsLibItem item in VideoAdsLibrary.instance.items)
        {
            // Exact match only: with thresholds 3 and 5, the 3rd and 5th views give a reward and
            // the 4th gives none.
            if (item.videosCount == UserData.instance.userVideoAds.CountWatched)
            {
                return item;
            }
        }
        return null;
    }

    public bool CanShowVideoAds()
    {
        bool mediatorVideoReady = true;
        if(Main.instance.pfevents.BuildName() == PFEvents.VK_AND || Main.instance.pfevents.BuildName() == PFEvents.FB_AND)
        {
            // VK_AND and FB_AND builds use CheckReady and need level dot 10 or more. Other builds
            // use CheckReadyFlag and need an unpaid user at dot 50 or more.
            mediatorVideoReady = AdvertisementManager.Instance.CheckReady();
        }
        else
        {
            mediatorVideoReady = AdvertisementManager.Instance.CheckReadyFlag();
        }

        bool levelTarget;
        if(Main.instance.pfevents.BuildName() == PFEvents.VK_AND || Main.instance.pfevents.BuildName() == PFEvents.FB_AND)
        {
            levelTarget = UserData.instance.CurrentUnlockedLevel.dotID >= 10;
        }
        else
        {
            levelTarget = !UserData.instance.paid && !(UserData.instance.CurrentUnlockedLevel.dotID < 50);
        }


        // doNotShowVideo is only logged and does not affect the result.
        Debug.Log("can show video, target = " + levelTarget + " loaded= " + loaded + " mediator = " + mediatorVideoReady + " all watched = " + AllWatched() + "not show video" + Controls.instance.doNotShowVideo);
        return loaded && mediatorVideoReady  && levelTarget && !AllWatched();
    }

    public bool AllWatched()
    {
        // E.g. a cap of 5 with 5 watched gives true.
        return maxShowVideosCount - UserData.instance.userVideoAds.CountWatched <= 0;
    }

    public VideoAdsLibItem GetCurrentVideoAdsItem()
    {
        int minCount = maxShowVideosCount;
        VideoAdsLibItem currentVideoAdsItem = null;
        List<VideoAdsLibItem> list = VideoAdsLibrary.instance.items;

        for (int i = 0; i < list.Count; i++)
        {
            // Picks the smallest threshold above the watched count and within the cap; because of
            // <=, a later item wins ties. E.g. 2 watched with thresholds 3 and 5 gives 3, and null
            // comes back once none remain.
            if (list[i].videosCount > UserData.instance.userVideoAds.CountWatched && list[i].videosCount <= minCount)
            {
                currentVideoAdsItem = list[i];
                minCount = list[i].videosCount;
            }
        }
        return currentVideoAdsItem;
    }

    private void TryUpdateDay()
    {
        int onDay = UserData.instance.userVideoAds.CurrentDay;

        // Compares only the day of month; timeToUpdate becomes seconds since local midnight, e.g.
        // 13:00 gives 46800.
        int currentDay = DateTime.Now.Day;

        timeToUpdate = (int)DateTime.Now.TimeOfDay.TotalSeconds;

        if(onDay != currentDay)
        {
            UserData.instance.userVideoAds.CurrentDay = currentDay;
            UserData.instance.userVideoAds.CountWatched = 0;
            UserData.instance.Save(true);

            if(onDayChanged != null)
            {
                onDayChanged();
            }
        }
    }

    public void StartTimer()
    {
        if (!loaded)
        {
            return;
        }

        updateTime = true;
        Main.instance.StartCoroutine(CheckTime());
    }

    public void StopTimer()
    {
        updateTime = false;
    }

    IEnumerator CheckTime()
    {
        // After StopTimer, the wait in progress finishes and one more day check runs before the
        // loop exits.
        while (updateTime)
        {
            yield return wait;
            TryUpdateDay();
        }
    }

    public int GetTimeToUpdate()
    {
        return timeToUpdate;
    }
}
