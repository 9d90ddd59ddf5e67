using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

/// <summary>
/// Reward tiers for rewarded videos watched in a day, read from the "video_ads" JSON key.
/// </summary>
[Serializable]
public class VideoAdsLibrary : BaseLibrary
{
    public static VideoAdsLibrary instance { get; private set; }

    public List<VideoAdsLibItem> items = new List<VideoAdsLibItem>();

    public override void Load(JToken source) { Load(items, source); }

    public override void Init()
    {
        Init(items);
        instance = this;
    }

    public VideoAdsLibItem GetItem(int id)
    {
        return (VideoAdsLibItem)GetBaseItem(id);
    }

    /// <summary>
    /// Videos a day that reach the last tier; 0 with no tiers.
    /// </summary>
    public int MaxVideosWatchCount()
    {
        int max = 0;
        foreach (VideoAdsLibItem item in items)
            max = Math.Max(max, item.videosCount);
        return max;
    }

    /// <summary>
    /// The tier just below the given videos count, or null for the first tier.
    /// </summary>
    public VideoAdsLibItem GetPreviosItemByVideoWatch(int videosCount)
    {
        VideoAdsLibItem result = null;
        foreach (VideoAdsLibItem item in items)
        {
            if (item.videosCount < videosCount && (result == null || item.videosCount > result.videosCount))
                result = item;
        }
        return result;
    }
}

[Serializable]
public class VideoAdsLibItem : BaseLibItem
{
    /// <summary>
    /// Videos to watch in a day to reach this tier
    /// </summary>
    public int videosCount;
    public Drops drops;
}

/// <summary>
/// One weighted reward of an interstitial ad.
/// </summary>
[Serializable]
public class AdvDropListItem
{
    public int weight;
    public Drops drops;
}
