/*
 * Shows the level-failed screen. It replaces the level music with the lose theme and shows the
 * level's goals, best score and level number, and it may show an interstitial ad once opened. Load
 * stores the level data, notifies the level scene, builds the content and opens the window. Each
 * button only sets one of three flags and closes. OnClosed then checks replay first, then close,
 * then market, to replay the level, return to the map or open the market. Escape takes the same
 * close path and is unsubscribed in OnDestroy.
 */
using UnityEngine;
using PFExtensions;

public class LevelFailWindowController : WindowController
{
    private LevelData levelData;

	[SerializeField]
	private GameObject closeBtn;
	[SerializeField]
	private GameObject replayBtn;
	[SerializeField]
	private GameObject askBtn;
    [SerializeField]
    private GameObject goalsContent;
    [SerializeField]
    private GameObject conditionItemPrefab;
    [SerializeField]
    private UILabel recordLabel;
    [SerializeField]
    private BitmapNumber levelIdTitle;

	/// <summary>
	/// These flags are set by the buttons before Close. Because OnClosed checks isReplay, then
	/// isClose, then isMarket, the first one set wins.
	/// </summary>
	private bool isReplay = false;
    private bool isClose = false;
    private bool isMarket = false;

	protected override void Start()
	{
        AudioManager.instance.RemoveMusic("level");
        AudioManager.instance.PlayLooped("lose_theme_1_1", true, gameObject);
		base.Start();

		UIEventListener.Get(closeBtn).onPress += OnCloseClick;
		UIEventListener.Get(replayBtn).onClick += OnReplayClick;
		UIEventListener.Get(askBtn).onClick += OnAskClick;

        // Uses the parameterless OnCloseClick overload, which matches the escape event.
        Main.instance.onEscapeClick += this.OnCloseClick;
	}

	public void Load(LevelData levelData)
	{
        this.levelData = levelData;

		LevelScene.instance.onFailConfirm();

        LoadConditions();
        LoadRecord();
        LoadLivelIdTitle();

        Open(true);
	}

    protected override void OnOpened()
    {
        // An interstitial is shown only when all of these hold: the lose-ad control is on, and
        // more than the cooldown has passed since the last show. The network must be available,
        // the freebie register check must pass and an interstitial must be ready. The user must
        // not have paid, and the current unlocked level's dot ID must be above 50.
        int timeDif = PFExtension.GetTimestamp() - UserData.instance.lastHyperAdXShow;
        bool readyInter = AdvertisementManager.Instance.CheckReadyFlag();

        if (Controls.instance.hyperadxLose && (timeDif > Controls.instance.hyperadxCooldown) 
            && Garmerel.Native.Crossplatform.DeviceInfo.IsNetworkAvailable() && UserDataManager.CheckFreebieRegisterDate() && readyInter && !UserData.instance.paid && UserData.instance.CurrentUnlockedLevel.dotID > 50) {
            Debug.Log ("appodeal: show advertisement on level fail");
            AdvertisementManager.Instance.ShowInterstitial();
        }
    }

    void OnCloseClick()
	{
        Close(false, true);
        this.isClose = true;
	}

    private void LoadLivelIdTitle()
    {
        levelIdTitle.value = levelData.levelLib.dotID;
        levelIdTitle.spacing = -10;
        levelIdTitle.Render();
    }
    private void LoadConditions()
    {
        // Items are laid out left to right, each starting 5 units before the previous one ends.
        // For three items 100 wide, they sit at 0, 95 and 190, and width ends at 285. The
        // container then moves by -285 × 0.5 + 20 = -122.5 from its current x.
        var items = CreateItems();

        float width = 0;
        
        foreach (LevelFailConditionItemController item in items)
        {
            item.transform.localPosition = new Vector3(width, 0, 0);
            width += item.GetWidth() - 5;
        }
        
        this.goalsContent.transform.localPosition += new Vector3(-width * 0.5f + 20, 0, 0);
    }

    private System.Collections.Generic.List<LevelFailConditionItemController> CreateItems()
    {
        var items = new System.Collections.Generic.List<LevelFailConditionItemController>();
        // The first item is created with a null condition, so the row always has one more item
        // than the level has conditions.
        items.Add(this.CreateCondition());
        foreach (BaseLevelCondition condition in levelData.levelLib.conditions.allConditions)
        {
            items.Add(this.CreateCondition(condition));
        }

        return items;
    }

    private LevelFailConditionItemController CreateCondition(BaseLevelCondition condition = null)
    {
        var itemGO = NGUITools.AddChild(this.goalsContent, conditionItemPrefab);
        var item = itemGO.GetComponent<LevelFailConditionItemController>();
        item.Load(condition, this.levelData);

        return item;
    }


    private void LoadRecord()
    {
        CompletedLevelStatisticsStruct statistics = UserData.instance.levelStatistics.GetStatistics(levelData.levelLib.id);
        // A level with no statistics shows a record of 0.
        int bestScore = statistics == null ? 0 : statistics.bestScore;         
        recordLabel.text = bestScore.ToString();
    }

	private void OnCloseClick(GameObject btn, bool isPressed)
	{
        if (isPressed)
        {
            Close(false, true);
            this.isClose = true;
        }
	}

	private void OnReplayClick(GameObject btn)
	{
        // With no lives the no-lives window is shown, and this window stays open.
        if (UserData.instance.life.count == 0)
        {
            WindowsManager.instance.ShowNoLives();
        }
        else
        {
            Close(false, true);
            // isReplay is true only for a positive life count; otherwise isClose is set instead.
            this.isReplay = UserData.instance.life.count > 0;
            this.isClose = !this.isReplay;
        }
    }

    private void OnAskClick(GameObject btn)
    {
        isMarket = true;

        Close(false, true);
    }

	protected override void OnClosed()
	{
      	base.OnClosed();

        // Reset on every close, whatever the outcome.
        LevelScene.additionalMovesShowed = false;

        if (this.isReplay)
		{
			PlayPanel.instance.Replay();
		}
        else if (isClose)
        {
            // Bonus levels, and usual levels that are neither the current nor the last passed
            // level, reopen the map at this level with the saved camera position. Every other case
            // shows the default map.
            if (this.levelData.levelLib.isBonusType || 
                (this.levelData.levelLib.isUsualType && 
                this.levelData.levelLib.id != UserData.instance.levelStatistics.currentLevel && 
                this.levelData.levelLib.id != UserData.instance.levelStatistics.lastPassedLevel))
            {
                GlobalSceneManager.instance.ShowMap(this.levelData.levelLib.id, UserData.instance.lastCamPosition);

            }
            else
            {
                GlobalSceneManager.instance.ShowMap();
            }
            // On the VK_AND build, a promo is shown after returning to the map.
            if (Main.instance.pfevents.BuildName () == PFEvents.VK_AND)
            {
                UnityAdsPromotion.Instance.ShowPromo ();
            }
        }
        else if(isMarket)
        {
            GlobalSceneManager.instance.ShowMarket();
        }
    }

    protected override void OnDestroy()
    {
        Main.instance.onEscapeClick -= this.OnCloseClick;
        
        base.OnDestroy();
    }
}
