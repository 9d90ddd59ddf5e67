/*
 * Shows one integration's book: the zone's levels as a paged grid of cells, counters for finished
 * levels and stars, the boost rewards, and a countdown to the integration's end. Init must run
 * first; it selects the integration on IntegrationsManager, loads the zone's level ids, builds
 * every level cell once, then opens the page that holds the player's current level. Paging never
 * rebuilds cells; it only toggles which slice of currentLevels is active. The countdown refreshes
 * on the manager's tick while the object is enabled.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using PFExtensions;


public class CurrentBookController : MonoBehaviour {
    
    [SerializeField]
    private UILabel _rewardTitle;
    [SerializeField]
    private UILabel _pillowsCounter;
    [SerializeField]
    private GameObject _pillowsCheckmark;
    [SerializeField]
    private UILabel _starsCounter;
    [SerializeField]
    private GameObject _starsCheckmark;    
    [SerializeField]
    private UILabel _integrationLabel;
    [SerializeField]
    private UISprite _bookSprite;

    [SerializeField]
    private GameObject _integrationLevelPrefab;
    [SerializeField]
    private GameObject _integrationLevelWidePrefab;
    [SerializeField]
    private UIGrid _levelsGrid;
    [SerializeField]
    private UIButton _backButton;
    [SerializeField]
    private UIButton _forwardButton;

    [SerializeField]
    private GameObject _integrationDropPrefab;
    [SerializeField]
    private UIGrid _dropGrid;

    [SerializeField]
    public UIButton _closeBtn;

    [SerializeField]
    private UILabel _pagerCounter;

    [SerializeField]
    private UILabel _targetLabel;
    
    [SerializeField]
    private UILabel _timerLabel;
    
    /// <summary>
    /// startLevel and offsetLevel bound the visible slice as the half-open range [startLevel,
    /// offsetLevel) of indices into currentLevels. offsetLevel equals the level count only when the
    /// last page is shown.
    /// </summary>
    private int startLevel = 0;
    private int offsetLevel = 0;
    private List<int> levelsList = new List<int>();
    private List<GameObject> currentLevels = new List<GameObject>();
    private int currentPage = 1;

    private int finishedLevels = 0;
    private int collectedStars = 0;
    /// <summary>
    /// Holds ceil(levels / levelsOnPage); 10 levels at 4 per page give 3.
    /// </summary>
    private double totalPages = 0;

    private int maxLevelsOnPage = 0;

    private IntegrationLibItem libItem;

    /// <summary>
    /// NGUI markup that colors the first value and prints the second after a slash, as in 3/10.
    /// </summary>
    private const string GREEN_COLOR = "[1af94b]{0}[-]/{1}";


    private void Awake() {
        UIEventListener.Get(_backButton.gameObject).onClick += OnBackBtnClick;
        UIEventListener.Get(_forwardButton.gameObject).onClick += OnForwardBtnClick;
    }

    private void OnDestroy() {
        UIEventListener.Get(_backButton.gameObject).onClick -= OnBackBtnClick;
        UIEventListener.Get(_forwardButton.gameObject).onClick -= OnForwardBtnClick;
    }

    /// <summary>
    /// offsetLevel starts one full page in, so without GoToPage the slice would be [0,
    /// levelsOnPage). The counts must be gathered before the counter block reads them. libItem must
    /// be set before UpdateTimer, which returns early while it is null.
    /// </summary>
    public void Init(string integrationTextId, string orientation, int levelsOnPage = 4) {
        maxLevelsOnPage = levelsOnPage;
        offsetLevel = levelsOnPage;

        _bookSprite.spriteName = integrationTextId + "_book_" + orientation;
        Debug.Log(_bookSprite.spriteName);

        IntegrationsManager.Instance.SetCurrentIntegration(integrationTextId);

        levelsList = IntegrationLibrary.instance.GetZoneLevels(IntegrationsManager.Instance.currentIntegration.zoneId);
        totalPages = System.Math.Ceiling((double)levelsList.Count / maxLevelsOnPage); 

        _integrationLabel.text = LocaleManager.instance.GetItem(IntegrationsManager.Instance.currentIntegration.title);
        _rewardTitle.text = LocaleManager.instance.GetItem("integration-reward-title");
        _targetLabel.text = LocaleManager.instance.GetItem("integration-target-title");

        CountFinishedLevelsAndStars();        
                    
        FillStarsAndPillowsBlock();
        
        // Shows page 1 for now; GoToPage overwrites this with the page it opens.
        _pagerCounter.text = string.Format(GREEN_COLOR, currentPage, totalPages);        

        FillDropGrid();
        // Only "landscape" picks the standard prefab; any other value picks the wide one.
        FillLevelGrid(orientation == "landscape" ? _integrationLevelPrefab : _integrationLevelWidePrefab);
        
        libItem = IntegrationLibrary.instance.GetIntegrationByTextId(integrationTextId);
        _timerLabel.text = string.Empty;
        UpdateTimer();
        
        GoToPage();
        
        CheckButtonAvailability();
    }

    /// <summary>
    /// Cell i shows the number i + 1 and gets levelsList[i]. It is appended to currentLevels in
    /// that order, so paging can address cells by index.
    /// </summary>
    private void FillLevelGrid(GameObject prefab) {

        for (int i = 0; i < levelsList.Count; ++i) {
            GameObject _currentLevel = Instantiate(prefab, _levelsGrid.transform);
            _currentLevel.transform.localScale = Vector3.one;
            _currentLevel.transform.Find("LevelNum").GetComponent<UILabel>().text = (i + 1).ToString();
            _currentLevel.GetComponent<CurrentLevelController>().SetLevelLib(levelsList[i]);
            currentLevels.Add(_currentLevel);
        }
    }

    /// <summary>
    /// The flag goes straight to SetActive, so true shows the range [start, offset) and false hides
    /// it.
    /// </summary>
    private void UpdateLevelGrid(int start, int offset, bool disable = true) {

        for (int i = start; i < offset; ++i) {
            currentLevels[i].SetActive(disable);
        }
    }

    /// <summary>
    /// On a partial last page, offsetLevel falls to startLevel before both move back. With 10
    /// levels at 4 per page, [8, 10) becomes [4, 8); subtracting 4 from 10 would give [4, 6).
    /// </summary>
    private void OnBackBtnClick(GameObject btn) {

        if (startLevel == 0) {
            return;
        }

        UpdateLevelGrid(startLevel, offsetLevel, false);

        if (offsetLevel == levelsList.Count) {
            offsetLevel -= (offsetLevel - startLevel);
        } else {
            offsetLevel -= maxLevelsOnPage;
        }

        startLevel -= maxLevelsOnPage;
        
        UpdateLevelGrid(startLevel, offsetLevel);
        _levelsGrid.Reposition();
        
        CheckButtonAvailability();        

        _pagerCounter.text = string.Format(GREEN_COLOR, --currentPage, totalPages);
    }

    private void OnForwardBtnClick(GameObject btn) {

        if (offsetLevel == levelsList.Count) {
            return;
        }

        UpdateLevelGrid(startLevel, offsetLevel, false);

        startLevel += maxLevelsOnPage;
        offsetLevel += maxLevelsOnPage;

        // Clamps the last page; [4, 8) with 10 levels becomes [8, 10).
        if (offsetLevel >= levelsList.Count) {
            offsetLevel = levelsList.Count;
        }

        UpdateLevelGrid(startLevel, offsetLevel);
        _levelsGrid.Reposition();
        
        CheckButtonAvailability();

        _pagerCounter.text = string.Format(GREEN_COLOR, ++currentPage, totalPages);
    }
    
    /// <summary>
    /// A level counts as finished when the user has statistics for it, and its best star count adds
    /// to the total. The fields are added to and never reset here.
    /// </summary>
    private void CountFinishedLevelsAndStars() {

        foreach (int levelId in levelsList) {
            
            CompletedLevelStatisticsStruct stats = UserData.instance.levelStatistics.GetStatistics(levelId);
            if (stats != null) {
                finishedLevels++;
                collectedStars += stats.bestStarCount;
            }
        }
    }

    private void FillDropGrid() {

        foreach (BaseDropItem dropItem in IntegrationsManager.Instance.currentIntegration.drops.items) {
            
            // Only boost drops get a cell; other drop kinds are skipped.
            if (dropItem is BoostDropItem) {
                
                BoostDropItem boost = dropItem as BoostDropItem;
                BoostLibItem libItem = BoostLibrary.instance.GetItem(boost.libItem);

                GameObject itemObject = Instantiate(_integrationDropPrefab, _dropGrid.transform);
                itemObject.transform.localScale = Vector3.one;

                itemObject.GetComponentInChildren<UISprite>().spriteName = libItem.GetSpriteName();
                itemObject.GetComponentInChildren<UILabel>().text = "x" + dropItem.count;
            }
        }
    }

    /// <summary>
    /// Back is off on the first page, and forward is off once the slice reaches the level count. A
    /// disabled button gets a grey, half-transparent color.
    /// </summary>
    private void CheckButtonAvailability() {
        
        if (startLevel == 0) {
            _backButton.disabledColor = new Color32(128, 128, 128, 128);
            _backButton.isEnabled = false;
        } else {
            _backButton.disabledColor = new Color32(255, 255, 255, 255);
            _backButton.isEnabled = true;
        }

        if (offsetLevel == levelsList.Count) {
            _forwardButton.disabledColor = new Color32(128, 128, 128, 128);
            _forwardButton.isEnabled = false;
        } else {
            _forwardButton.disabledColor = new Color32(255, 255, 255, 255);
            _forwardButton.isEnabled = true;
        }
    }

    /// <summary>
    /// Takes the current level's dotID as its position in the zone, so its page is ceil(dotID /
    /// levelsOnPage); dotID 6 at 4 per page is page 2. tmp counts only full pages.
    /// </summary>
    private void GoToPage() {
        
        int currentLevelDotId = LevelLibrary.instance.GetItem(GetCurrentLevel()).dotID;        
        currentPage = (int)System.Math.Ceiling((double)currentLevelDotId / maxLevelsOnPage);
        
        int showPage = currentPage;
        int tmp = levelsList.Count / maxLevelsOnPage;

        // A page before the last: page 2 of 3 at 4 per page uses index 1 and the slice [4, 8).
        if (showPage > 1 && currentPage < totalPages) {
            
            showPage -= 1;          
            
            startLevel = showPage * maxLevelsOnPage;
            offsetLevel = showPage * maxLevelsOnPage + maxLevelsOnPage;
            
        } else if (showPage == totalPages && tmp != totalPages) {            
         
            // Partial last page: 10 levels at 4 per page give tmp 2 and 3 pages, so the slice is
            // [8, 10).
            startLevel = tmp * maxLevelsOnPage;
            offsetLevel = levelsList.Count;
            
        } else if (showPage == totalPages && tmp == totalPages) {
           
            // Even last page: 8 levels at 4 per page give tmp 2 and 2 pages, so tmp steps back to
            // 1 and the slice is [4, 8). When no branch matches, page one keeps the bounds Init
            // set.
            tmp -= 1;
                        
            startLevel = tmp * maxLevelsOnPage;
            offsetLevel = levelsList.Count;            
        }


        UpdateLevelGrid(startLevel, offsetLevel);                       
        _pagerCounter.text = string.Format(GREEN_COLOR, currentPage, totalPages);
    }

    /// <summary>
    /// Returns the first level in zone order without statistics; once all have statistics, it
    /// returns the last level.
    /// </summary>
    private int GetCurrentLevel() {
        
        foreach (int levelId in levelsList) {

            CompletedLevelStatisticsStruct stats = UserData.instance.levelStatistics.GetStatistics(levelId);
            if (stats == null) {
                return levelId;
            }
        }

        return levelsList[levelsList.Count - 1];
    }
         
    private void FillStarsAndPillowsBlock() {

        // When all levels are finished, or the stars reach the integration's requirement, the
        // counter is hidden and its checkmark shown.
        if (finishedLevels < levelsList.Count) {
            _pillowsCounter.text = string.Format(GREEN_COLOR, finishedLevels, levelsList.Count);            
        } else {
            _pillowsCheckmark.SetActive(true);
            _pillowsCounter.gameObject.SetActive(false);
        }

        if (collectedStars < IntegrationsManager.Instance.currentIntegration.stars) {
            _starsCounter.text = string.Format(GREEN_COLOR, collectedStars, IntegrationsManager.Instance.currentIntegration.stars);            
        } else {
            _starsCheckmark.SetActive(true);
            _starsCounter.gameObject.SetActive(false);
        }        
    }

    /// <summary>
    /// The tick only reaches this window while it is enabled. Instance creates the manager and
    /// starts its tick on first access.
    /// </summary>
    private void OnEnable() {
        IntegrationsManager.Instance.onIntegrationTimeUpdate += UpdateTimer;
    }

    private void OnDisable() {
        IntegrationsManager.Instance.onIntegrationTimeUpdate -= UpdateTimer;
    }

    private void UpdateTimer() {
        if (libItem == null) {
            return;
        }
        // Clamped at zero, so an ended integration shows zero.
        var secondsLeft = Mathf.Max(0, (int)(libItem.dateFinish - PFExtension.GetNonPluginLocalTimestamp()));
        // From one day (86400 seconds) on, days and hours are shown; below that, hours and
        // minutes. The positional flags follow the order of the named ones below.
        if (secondsLeft >= 1*24*3600) {
            _timerLabel.text = LocaleManager.instance.GetItem("timeLeft") + " " + PFExtension.SecondsToTimeWithChars(secondsLeft, true, true, false, false);
        } else {
            _timerLabel.text = LocaleManager.instance.GetItem("timeLeft") + " " + PFExtension.SecondsToTimeWithChars(secondsLeft, isDayShowed: false, isHourShowed: true, isMinuteShowed: true, isSecondShowed: false);
        }
    }
}
