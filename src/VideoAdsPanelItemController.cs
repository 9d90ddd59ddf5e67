/*
 * Controls one milestone tile in the video-ad panel, shown in one of three states: watched,
 * current or not yet available. The state is computed from the user's watched count and the
 * manager's current milestone. Each state's setter only hides the visuals that state does not use,
 * and the current state also enlarges the tile. Tiles on a hidden panel rebuild directly, while
 * tiles on the visible panel change through Animator clips whose completion methods record the new
 * state and hand control back to the scene.
 */
using UnityEngine;
using UnityEngine.UI;

public class VideoAdsPanelItemController : MonoBehaviour
{
    [SerializeField]
    private GameObject mainBg;
    [SerializeField]
    private Image watchedBg;
    [SerializeField]
    private Image currentBg;
    [SerializeField]
    private Image notAvailableBg;
    [SerializeField]
    private GameObject completeImg;
    [SerializeField]
    private GameObject dropImg;
    [SerializeField]
    private UILabel prizeCount;
    [SerializeField]
    private GameObject play;
    [SerializeField]
    private UILabel countLeftWatch;

    /// <summary>
    /// State names compared by GetState, SetState and the panel's current-item lookup.
    /// </summary>
    public static string CURRENT_STATE = "current";
    private static string WATCHED_STATE = "watched";
    private static string NOT_AVAILABLE_STATE = "notAvailable";

    private VideoAdsLibItem videoLibItem;

    private Vector2 mainBgSize;
    private Vector3 dropImgPosition;

    private bool isPortrait;


    private Animator animator;

    /// <summary>
    /// State last applied or reached by animation; UpdateItem compares it with the computed state
    /// to decide whether to rebuild.
    /// </summary>
    private string currentState = string.Empty;
    private static float HEIGHT_PADDING = 60f;
    private static float WIDTH_PADDING = 60f;

    private void Start()
    {
        // The Animate methods need this Animator, so they work only after Start has run.
        this.animator = this.gameObject.GetComponent<Animator>();
    }

    public void Load(VideoAdsLibItem libItem, bool isPortrait)
    {
        this.isPortrait = isPortrait;
        // Sizes are saved before SetState can enlarge the tile, so ForceSetBaseState can restore
        // the unenlarged layout.
        this.SaveCurrentSizes();
        this.videoLibItem = libItem;
        this.SetDrop();
        this.SetState();

    }

    public void SetState()
    {
        this.SetWatchLeft();

        string itemState = this.GetState();

        if (itemState == WATCHED_STATE)
        {
            this.SetWatChedState();
        }
        else if (itemState == CURRENT_STATE)
        {
            this.SetCurrentState();
        }
        else
        {
            this.SenNotAvailableYetState();
        }

        this.currentState = itemState;
    }

    private void SaveCurrentSizes()
    {
        this.mainBgSize = mainBg.gameObject.GetComponent<RectTransform>().sizeDelta;
        this.dropImgPosition = dropImg.gameObject.GetComponent<RectTransform>().anchoredPosition;
    }

    /// <summary>
    /// Undoes any earlier state by restoring the saved size and drop position and showing every
    /// visual again. This is needed because the state setters only hide things and ChandeItemSize
    /// adds to the current size.
    /// </summary>
    private void ForceSetBaseState()
    {
        this.mainBg.gameObject.GetComponent<RectTransform>().sizeDelta = mainBgSize;
        this.dropImg.gameObject.GetComponent<RectTransform>().anchoredPosition = dropImgPosition;

        this.currentBg.gameObject.SetActive(true);
        this.watchedBg.gameObject.SetActive(true);
        this.notAvailableBg.gameObject.SetActive(true);
        this.completeImg.SetActive(true);
        this.play.SetActive(true);
        this.dropImg.SetActive(true);
    }

    public void UpdateItem(bool isActive, bool StateChanged)
    {
        string itemState = this.GetState();

        // The remaining count refreshes on every call, even when the visuals are left alone.
        this.SetWatchLeft();

        if (!StateChanged)
        {
            return;
        }

        if (itemState == this.currentState)
        {
            return;
        }

        // Only a hidden panel rebuilds here; tiles on the visible panel change through the Animate
        // methods driven by the scene.
        if (!isActive)
        {
            this.ForceSetBaseState();
            this.SetState();
        }
    }

    private void SenNotAvailableYetState()
    {
        this.currentBg.gameObject.SetActive(false);
        this.watchedBg.gameObject.SetActive(false);
        this.completeImg.SetActive(false);
        this.play.SetActive(false);
    }

    private void SetWatChedState()
    {
        this.currentBg.gameObject.SetActive(false);
        this.notAvailableBg.gameObject.SetActive(false);
        this.dropImg.SetActive(false);
        this.play.SetActive(false);
    }

    private void SetCurrentState()
    {
        this.watchedBg.gameObject.SetActive(false);
        this.notAvailableBg.gameObject.SetActive(false);
        this.completeImg.SetActive(false);

        this.ChandeItemSize();
    }

    /// <summary>
    /// Grows the tile by 60 pixels across the track and moves the drop image by 60 pixels. In
    /// landscape the height grows and the image moves up for odd ids and down for even ones; in
    /// portrait the width grows and the image moves left for odd ids and right for even ones. A
    /// 200x300 landscape tile becomes 200x360.
    /// </summary>
    private void ChandeItemSize()
    {
        Vector2 currentSize = this.mainBg.gameObject.GetComponent<RectTransform>().sizeDelta;
        Vector2 dropImgPosition = this.dropImg.gameObject.GetComponent<RectTransform>().anchoredPosition;

        Vector2 dropImgNewPosition = new Vector2();

        if (!this.isPortrait)
        {
            this.mainBg.GetComponent<RectTransform>().sizeDelta = new Vector2(currentSize.x, currentSize.y + HEIGHT_PADDING);

            if (!IsEven())
            {
                dropImgNewPosition = new Vector2(dropImgPosition.x, dropImgPosition.y + HEIGHT_PADDING);
            }
            else
            {
                dropImgNewPosition = new Vector2(dropImgPosition.x, dropImgPosition.y - HEIGHT_PADDING);
            }

            this.dropImg.gameObject.GetComponent<RectTransform>().anchoredPosition = dropImgNewPosition;
        }
        else
        {
            this.mainBg.GetComponent<RectTransform>().sizeDelta = new Vector2(currentSize.x + WIDTH_PADDING, currentSize.y);

            if (!IsEven())
            {
                dropImgNewPosition = new Vector2(dropImgPosition.x - WIDTH_PADDING, dropImgPosition.y);
            }
            else
            {
                dropImgNewPosition = new Vector2(dropImgPosition.x + WIDTH_PADDING, dropImgPosition.y);
            }

            this.dropImg.gameObject.GetComponent<RectTransform>().anchoredPosition = dropImgNewPosition;
        }
    }


    private bool IsEven()
    {
        // The parity of the milestone id picks the side the tile extends toward, matching the
        // Top/Bottom and Left/Right animation clips.
        return this.videoLibItem.id % 2 == 0;
    }

    private void SetWatchLeft()
    {
        this.countLeftWatch.text = (this.videoLibItem.videosCount - UserData.instance.userVideoAds.CountWatched).ToString();
    }

    private string GetState()
    {
        // Watched takes priority: a milestone already reached counts as watched even if it is
        // still the manager's current one.
        int ourWatched = UserData.instance.userVideoAds.CountWatched;

        if (ourWatched >= this.videoLibItem.videosCount)
        {
            return WATCHED_STATE;
        }

        if (VideoAdsManager.Instance.GetCurrentVideoAdsItem().id == this.videoLibItem.id)
        {
            return CURRENT_STATE;
        }

        return NOT_AVAILABLE_STATE;
    }

    private void SetDrop()
    {
        // Loads every sprite in Resources/VideoAds/icons on each call and picks the first whose
        // name matches; without a match the image gets a null sprite.
        Sprite[] sprites = Resources.LoadAll<Sprite>("VideoAds/icons");
        Sprite targetSprite = null;
        string spriteName = string.Empty;

        // Only the first drop is shown.
        BaseDropItem dropItem = this.videoLibItem.drops.items[0];

        if (dropItem is BoostDropItem)
        {
            BoostDropItem boostDropItem = dropItem as BoostDropItem;

            BoostLibItem boostDrop = BoostLibrary.instance.GetItem(boostDropItem.libItem);
            spriteName = boostDrop.GetSpriteName();
            this.prizeCount.text = boostDropItem.count.ToString();
        }

        if (dropItem is MoneyDropItem)
        {
            MoneyDropItem moneyDropItem = dropItem as MoneyDropItem;

            spriteName = "bank_ico_03_03";
            this.prizeCount.text = moneyDropItem.count.ToString();
        }

        foreach (Sprite sprite in sprites)
        {
            if (sprite.name == spriteName)
            {
                targetSprite = sprite;
                break;
            }
        }

        this.dropImg.GetComponent<Image>().sprite = targetSprite;
    }

    public void AnimateCurrentToWatched()
    {
        if (!this.isPortrait)
        {
            // Clip choice follows ChandeItemSize: even landscape ids use Bottom and odd ones use
            // Top; in portrait odd ids use Left and even ones use Right.
            if (IsEven())
            {
                this.animator.Play("LandscapeBottomFromCurrenToWatchedAnim");
            }
            else
            {
                this.animator.Play("LandscapeTopFromCurrenToWatchedAnim");
            }
        }
        else
        {
            if (!IsEven())
            {
                this.animator.Play("PortraitLeftFromCurrenToWatchedAnim");
            }
            else
            {
                this.animator.Play("PortraitRigthFromCurrenToWatchedAnim");
            }
        }
    }

    public void AnimateNotAvailableToCurrent()
    {
        if (!this.isPortrait)
        {
            if (IsEven())
            {
                this.animator.Play("LandscapeBottomFromNotAvailableToCurrentAnim");
            }
            else
            {
                this.animator.Play("LandscapeTopFromNotAvailableToCurrentAnim");
            }
        }
        else
        {
            if (!IsEven())
            {
                this.animator.Play("PortraitLeftFromNotAvailableToCurrentAnim");
            }
            else
            {
                this.animator.Play("PortraitRigthFromNotAvailableToCurrentAnim");
            }
        }
    }

    public void FromCurrentToAWatchedAnimComplete()
    {
        // Records the watched state and starts the prize window, continuing the sequence the scene
        // began after a finished ad.
        this.currentState = WATCHED_STATE;
        VideoAdsScene.instance.ShowDropWindow(this.videoLibItem);
    }

    public void FromNotAvailableToCurrentAnimComplete()
    {
        // Records the current state and unlocks the scene, ending the locked reward sequence.
        this.currentState = CURRENT_STATE;
        VideoAdsScene.instance.Unlock();
    }

    public VideoAdsLibItem GetLibItem()
    {
        return this.videoLibItem;
    }

    public string GetCurrentState()
    {
        return this.currentState;
    }
}
