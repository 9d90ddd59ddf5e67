/*
 * Drives one orientation's video-ad panel. Each milestone slot is paired with the library entry at
 * the same position, and the panel shows the watched count, a daily countdown and a progress bar
 * for the current milestone. The scene calls Load once, then UpdateItems and SetWatchedCount after
 * each watched video. Progress is looked up in a per-orientation table of pixel segments, one per
 * slot, and the bar width is the part of the 548-pixel track not yet covered.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class VideoAdsPanelController : MonoBehaviour
{
    [SerializeField]
    public VideoAdsPanelItemController[] items;
    [SerializeField]
    private GameObject progressBar;
    [SerializeField]
    private UILabel countWatched;
    [SerializeField]
    private Button watchBtn;
    [SerializeField]
    private bool isPortrait;
    [SerializeField]
    private GameObject progressAnimObject;
    [SerializeField]
    private UILabel watchBtnLabel;
    [SerializeField]
    private UILabel timeLeft;

    /// <summary>
    /// Full track length in pixels; it equals the end of the last segment in both tables.
    /// </summary>
    private static float maxProgressWidth = 548f;

    string currentState;

    System.Collections.Generic.List<VideoAdsLibItem> libItems;

    private bool needUpdateTime;

    /// <summary>
    /// Pixel span (start, end) of each slot along the track in landscape, indexed by slot position.
    /// </summary>
    private static System.Collections.Generic.List<Vector2> LandscapeProgress = new System.Collections.Generic.List<Vector2>()
    {
        new Vector2(0, 65),
        new Vector2(65, 131),
        new Vector2(131, 242),
        new Vector2(242, 310),
        new Vector2(310, 419),
        new Vector2(419, 484),
        new Vector2(484, 548)
    };

    private static System.Collections.Generic.List<Vector2> PortraitProgress = new System.Collections.Generic.List<Vector2>()
    {
        new Vector2(0, 55),
        new Vector2(55, 129),
        new Vector2(129, 240),
        new Vector2(240, 312),
        new Vector2(312, 427),
        new Vector2(427, 512),
        new Vector2(512, 548)
    };

    /// <summary>
    /// Refreshes the countdown every frame from Load until OnDestroy.
    /// </summary>
    private void Update()
    {
        if (this.needUpdateTime)
        {
            this.UpdateTime();
        }
    }

    public void Load()
    {
        this.watchBtnLabel.text = LocaleManager.instance.GetItem("scene-video-ads-btn");

        this.libItems = VideoAdsLibrary.instance.items;
        this.LoadItems();

        this.SetWatchedCount();

        this.SetProgress(false);

        this.needUpdateTime = true;
    }

    public void SetWatchedCount()
    {
        // The total shown is the videosCount of the last library entry, e.g. "3/10" when the last
        // milestone needs 10 videos.
        this.countWatched.text = UserData.instance.userVideoAds.CountWatched + "/" + this.libItems[this.libItems.Count - 1].videosCount;
    }

    private void LoadItems()
    {
        if (this.libItems.Count < this.items.Length)
        {
            Debug.LogError("video ads in library less than necessary, needed " + this.items.Length + " items");
        }

        // Slot i is bound to libItems[i], so slot order follows library order.
        for (int i = 0; i < items.Length; i++)
        {
            this.items[i].Load(this.libItems[i], this.isPortrait);
        }
    }

    public void UpdateItems(bool isActive, bool stateChanged)
    {
        for (int i = 0; i < this.items.Length; i++)
        {
            this.items[i].UpdateItem(isActive, stateChanged);
        }

        this.SetProgress(isActive);
    }

    public void SetProgress(bool showAnim)
    {
        VideoAdsLibItem targetItem = VideoAdsManager.Instance.GetCurrentVideoAdsItem();
        // With no current milestone the bar collapses to width 0.
        if (targetItem == null)
        {
            SetProgressWidth(GetProgressWidth(null, 0), showAnim);
            return;
        }

        // If the current milestone is not bound to any slot, the bar is left unchanged.
        for (int i = 0; i < this.items.Length; i++)
        {
            if (this.items[i].GetLibItem().id == targetItem.id)
            {
                SetProgressWidth(GetProgressWidth(targetItem, i), showAnim);
                return;
            }
        }
    }

    private float GetProgressWidth(VideoAdsLibItem currentLibItem, int index = 0)
    {
        if (currentLibItem == null)
        {
            return 0;
        }

        // Progress is measured only within the current milestone's segment, counting the videos
        // watched since the previous milestone.
        VideoAdsLibItem previosLibItem = VideoAdsLibrary.instance.GetPreviosItemByVideoWatch(currentLibItem.videosCount);
        int ourCountWatched;
        int count;

        if (previosLibItem == null)
        {
            ourCountWatched = UserData.instance.userVideoAds.CountWatched;
            count = currentLibItem.videosCount;
        }
        else
        {
            count = currentLibItem.videosCount - previosLibItem.videosCount;
            // Example: the previous milestone needs 5, the current one 10, and 7 are watched, so
            // count is 5 and ourCountWatched = 5 - (10 - 7) = 2.
            ourCountWatched = count - ((currentLibItem.videosCount - UserData.instance.userVideoAds.CountWatched));
        }

        Vector2 width;
        if (this.isPortrait)
        {
            width = PortraitProgress[index];
        }
        else
        {
            width = LandscapeProgress[index];
        }
        float oneStep = (width.y - width.x) / count;

        // Landscape slot 1 spans 65..131, so with the example above oneStep = 66 / 5 = 13.2 and
        // the width is 548 - 65 - 26.4 = 456.6; with nothing watched yet it is 483.
        return maxProgressWidth - width.x - (oneStep * ourCountWatched);
    }

    private void SetProgressWidth(float neededWidth, bool showAnim)
    {
        // Before any tween, the marker is snapped to match the bar's present width, 5 pixels short
        // of 548 minus that width, so the animation starts from where the bar currently ends.
        progressAnimObject.GetComponent<RectTransform>().anchoredPosition = new Vector2(maxProgressWidth - 5f - this.progressBar.GetComponent<RectTransform>().sizeDelta.x, 0f);
        if (showAnim)
        {
            // Marker and bar both tween over 1.5 seconds toward the same target, and the Show
            // trigger plays the marker's animation.
            this.progressAnimObject.GetComponent<RectTransform>().DOAnchorPosX(maxProgressWidth - 5f - neededWidth, 1.5f, false);
            this.progressBar.GetComponent<RectTransform>().DOSizeDelta(new Vector2(neededWidth, this.progressBar.GetComponent<RectTransform>().sizeDelta.y), 1.5f, false);
            this.progressAnimObject.GetComponent<Animator>().SetTrigger("Show");
        }
        else
        {
            this.progressBar.GetComponent<RectTransform>().sizeDelta = new Vector2(neededWidth, this.progressBar.GetComponent<RectTransform>().sizeDelta.y);
            this.progressAnimObject.GetComponent<RectTransform>().anchoredPosition = new Vector2(maxProgressWidth - 5f - neededWidth, 0f);
        }

    }

    public VideoAdsPanelItemController GetCurrentStateItem()
    {
        VideoAdsPanelItemController item = null;

        for (int i = 0; i < this.items.Length; i++) {
            // Compares the state each slot last recorded, not a freshly computed one; returns the
            // first match or null.
            if(this.items[i].GetCurrentState() == VideoAdsPanelItemController.CURRENT_STATE)
            {
                item = this.items[i];      
                return item;
            }
        }

        return item;
    }
    
    private void UpdateTime()
    {
        int secondsToUpdate = VideoAdsManager.Instance.GetTimeToUpdate();

        // Displays 24 hours minus the manager's value, e.g. 3600 from GetTimeToUpdate shows 23
        // hours.
        this.timeLeft.text = PFExtensions.PFExtension.SecondsToTime((60 * 60 * 24) - secondsToUpdate, true, true, true);
    }

    private void OnDestroy()
    {
        this.needUpdateTime = false;
    }
}
