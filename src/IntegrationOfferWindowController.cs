/*
 * Shows an integration offer popup described by IntegrationWindowData. Load stores the data, fills
 * the labels, decides which buttons to show, hooks the clicks, opens the window and records a show
 * statistic. A button appears only when its callback exists. The right button is replaced by a
 * social invite panel when the offer is social, the scene is a level, settings are synchronized
 * and a friend to invite is found. Start builds the reward panel, starts a coroutine that rechecks
 * the buttons after sign-in and subscribes to Escape, while Update follows screen orientation
 * changes.
 */
using UnityEngine;

public class IntegrationOfferWindowController : WindowController
{
    [SerializeField]
    private UILabel _title;
    [SerializeField]
    private UILabel _description;
    [SerializeField]
    private UILabel _leftButtonTitle;
    [SerializeField]
    private UILabel _rightButtonTitle;

    [SerializeField]
    private GameObject _closeBtn;
    [SerializeField]
    private GameObject _leftBtn;
    [SerializeField]
    private GameObject _rightBtn;

    [SerializeField]
    private UITexture _image;

    [SerializeField]
    private RewardPanelController _rewardPanelController;

    [SerializeField]
    private WindowSocialPanelView _socialPanel;

    [SerializeField]
    private UIGrid _buttonsGrid;

    private IntegrationWindowData _data;

    /// <summary>
    /// Orientation last applied to the reward panel; Update compares it against the screen each
    /// frame.
    /// </summary>
    private ScreenOrientation _windowOrientation;
    /// <summary>
    /// Set when a social offer finds no friend to invite; it ends ChangeButtonAfterAuth.
    /// </summary>
    private bool isNoFriend;

    public void Load(IntegrationWindowData data)
    {
        _windowOrientation = CurrentScreenOrientation;
        _data = data;

        ImportData();

        AssignButtonClickEvents();

        Open(true);

        UserData.instance.integrationStatistics.AddPopupStatistic(_data.id, true, false);
    }

    private void ImportData()
    {
        _title.text = _data.title;
        _description.text = _data.description;
        _leftButtonTitle.text = _data.leftButtonTitle;
        _rightButtonTitle.text = _data.rightButtonTitle;

        SetButtonsActivity();
    }

    private void SetButtonsActivity()
    {
        // Everything is hidden first so that each call, including repeat calls from the coroutine,
        // starts with no buttons shown.
        _closeBtn.SetActive(false);
        _leftBtn.SetActive(false);
        _socialPanel.TurnOff();
        _rightBtn.SetActive(false);

        _closeBtn.SetActive(_data.closeButtonCallback != null);
        _leftBtn.SetActive(_data.leftButtonCallback != null);

        bool isSocial = _data.isSocial && GlobalSceneManager.instance.IsLevelScene()
                                       && SettingsManager.IsSynchronized();
        if (isSocial)
        {
            // Friends are loaded only when no invite friend is already picked; the result is
            // checked again just below.
            if (LevelScene.levelData.friendForInvite == null)
            {
                LevelScene.levelData.LoadFrendsForInvite();
                LevelScene.levelData.TryLoadRandomFriendForInvite();
            }

            // If no friend was found, the offer falls back to the plain right button.
            isSocial = LevelScene.levelData.friendForInvite != null;
            isNoFriend = LevelScene.levelData.friendForInvite == null;
        }


        if (isSocial)
        {
            _socialPanel.Load();
        }
        else
        {
            _rightBtn.SetActive(_data.rightButtonCallback != null);
        }
        
        _buttonsGrid.Reposition();
    }
    
    private void AssignButtonClickEvents()
    {
        UIEventListener.Get(_closeBtn).onClick += OnCloseButtonClick;
        UIEventListener.Get(_rightBtn).onClick += OnRightButtonClick;
        // The social panel's button runs the same handler as the right button.
        UIEventListener.Get(_socialPanel.ButtonObject).onClick += OnRightButtonClick;
        UIEventListener.Get(_leftBtn).onClick += OnLeftButtonClick;
    }

    protected override void Start()
    {
        base.Start();

        ShowRewardPanel();
        Reposition();
        StartCoroutine(ChangeButtonAfterAuth());

        Main.instance.onEscapeClick += OnEscClose;
    }

    private void Update()
    {
        if (_windowOrientation != CurrentScreenOrientation) //Orientation Does Changed
        {
            _windowOrientation = CurrentScreenOrientation;
            UpdateOrientation();
        }
    }

    System.Collections.IEnumerator ChangeButtonAfterAuth()
    {
        while (true)
        {
            if (isNoFriend)
            {
                yield break;
            }
            // Checks every 0.1 s: when a social offer still shows the plain right button and
            // settings have become synchronized, the buttons are rebuilt so the social panel can
            // replace it. The loop stops only when isNoFriend becomes true or the object goes
            // away.
            if (_data.isSocial && _rightBtn.activeSelf && SettingsManager.IsSynchronized())
            {
                SetButtonsActivity();  
            }
            yield return new WaitForSeconds(0.1f);
        }        
        
    } 
    private void ShowRewardPanel()
    {
        _rewardPanelController.Initialize(_windowOrientation, _data.reward);
    }

    private void OnCloseButtonClick(GameObject btn)
    {
        Close(false, true);
        if (_data.closeButtonCallback != null)
            _data.closeButtonCallback();
    }
    /// <summary>
    /// Escape runs the close callback but does not call Close itself.
    /// </summary>
    void OnEscClose()
    {
        if (_data.closeButtonCallback != null)
            _data.closeButtonCallback();
    }

    protected override void OnDestroy()
    {
        Main.instance.onEscapeClick -= OnEscClose;
        base.OnDestroy();
    }
    
    private void OnRightButtonClick(GameObject btn)
    {
        // The window closes unless dontCloseOnSuccess is set; a null _data also closes it.
        if (_data == null || !_data.dontCloseOnSuccess)
        {
            Close(false, true);
        }
        if (_data != null && _data.rightButtonCallback != null)
            _data.rightButtonCallback();
        UserData.instance.integrationStatistics.AddPopupStatistic(_data.id, false, true);
    }
    
    private void OnLeftButtonClick(GameObject btn)
    {
        if (_data == null || !_data.dontCloseOnSuccess)
        {
            Close(false, true);
        }
        if (_data != null && _data.leftButtonCallback != null)
            _data.leftButtonCallback();
        UserData.instance.integrationStatistics.AddPopupStatistic(_data.id, false, true);
    }

    /// <summary>
    /// Called from Update after an orientation change; the reward panel is updated first, then the
    /// layout.
    /// </summary>
    private void UpdateOrientation()
    {
        _rewardPanelController.UpdateOrientation(_windowOrientation);
        Reposition();
    }

    private ScreenOrientation CurrentScreenOrientation { get { return Screen.orientation; } }
}

/// <summary>
/// Settings and callbacks for one offer popup. A null callback hides the matching button,
/// dontCloseOnSuccess keeps the window open after left or right clicks, and reward feeds the reward
/// panel.
/// </summary>
public class IntegrationWindowData
{
    public int id;
    public string title;
    public string description;
    public string leftButtonTitle;
    public string rightButtonTitle;
    public string imageName;

    public System.Collections.Generic.List<BoostDropItem> reward;
    public bool dontCloseOnSuccess;
    public bool isSocial;

    public System.Action leftButtonCallback;
    public System.Action rightButtonCallback;
    public System.Action closeButtonCallback;
}
