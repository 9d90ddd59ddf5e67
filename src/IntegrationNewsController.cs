/*
 * Fills one orientation's news panel for an integration. Init makes it the manager's current
 * integration, loads its texts and an image named from the id and orientation, then totals the
 * user's finished levels and stars for the integration's zone, lists the boost rewards and sets
 * the progress counters. Each counter shows "done/total" with the done part in green, or a
 * checkmark once the total is reached. The enter-world button is subscribed in Awake and removed
 * in OnDestroy; it releases an active input lock and opens the map at the user's current level for
 * that zone.
 */
using UnityEngine;

public class IntegrationNewsController : MonoBehaviour
{
    [SerializeField] private UISprite _mainImage;
    [SerializeField] private UIButton _enterWorldBtn;
    [SerializeField] private UILabel _title;
    [SerializeField] private UILabel _congratulationsText;

    [SerializeField] private UILabel _pillowsCounter;
    [SerializeField] private GameObject _pillowsCheckmark;

    [SerializeField] private UILabel _starsCounter;
    [SerializeField] private GameObject _starsCheckmark;

    [SerializeField] private GameObject _integrationDropPrefab;
    [SerializeField] private UIGrid _dropGrid;

    [SerializeField] private UILabel _timerLabel;
    public UIButton _closeBtn;

    private IntegrationLibItem _currentIntegration;
    private ZoneLibItem _currentZone;

    /// <summary>
    /// These counts start at zero only once per instance; CountFinishedLevelsAndStars adds to them
    /// without resetting.
    /// </summary>
    private int finishedLevels = 0;
    private int collectedStars = 0;
    /// <summary>
    /// NGUI color markup: the first argument is wrapped in a color tag and the second follows the
    /// slash, so 3 and 10 give "[1af94b]3[-]/10".
    /// </summary>
    private const string GREEN_COLOR = "[1af94b]{0}[-]/{1}";

    private void Awake()
    {
        UIEventListener.Get(_enterWorldBtn.gameObject).onClick += OnEnterWorldBtnClick;
    }

    /// <summary>
    /// Level ids of the integration's zone, replaced on each Init.
    /// </summary>
    System.Collections.Generic.List<int> levelsList = new System.Collections.Generic.List<int>();

    public void Init(string integrationTextId, string orientation)
    {
        IntegrationsManager.Instance.SetCurrentIntegration(integrationTextId);
        _currentIntegration = IntegrationsManager.Instance.currentIntegration;
        _currentZone = ZoneLibrary.instance.GetItem(_currentIntegration.zoneId);

        // The sprite name joins id, "_news_" and orientation, so id "abc" in portrait gives
        // "abc_news_portrait".
        _mainImage.spriteName = integrationTextId + "_news_" + orientation;
        _timerLabel.text = string.Empty;
        _title.text = LocaleManager.instance.GetItem(_currentIntegration.title);
        _congratulationsText.text = LocaleManager.instance.GetItem(_currentIntegration.startTitle);
        // The timer label ends up holding the integration's localized text, which replaces the
        // empty string set above.
        _timerLabel.text = LocaleManager.instance.GetItem(_currentIntegration.text);

        levelsList = IntegrationLibrary.instance.GetZoneLevels(_currentIntegration.zoneId);

        // Must run before FillStarsAndPillowsBlock, which reads the totals.
        CountFinishedLevelsAndStars();

        FillDropGrid();
        FillStarsAndPillowsBlock();
    }

    private void OnEnterWorldBtnClick(GameObject btn)
    {
        // The input lock is released before leaving for the map, but only when one is held.
        if (HiderWithHighlightedAreaManager.Instance.IsLock)
        {
            HiderWithHighlightedAreaManager.Instance.IsLock = false;
            HiderWithHighlightedAreaManager.Instance.RemoveInputRestrictions();
        }
        GlobalSceneManager.instance.ShowMap(UserData.instance.levelStatistics.GetCurrentLevelForZone(_currentZone).id);
    }

    private void OnDestroy()
    {
        UIEventListener.Get(_enterWorldBtn.gameObject).onClick -= OnEnterWorldBtnClick;
    }

    private void FillDropGrid()
    {
        // Only boost drops get an entry; other drop types are skipped.
        foreach (BaseDropItem integrationDropReward in _currentIntegration.drops.items)
        {
            if (integrationDropReward is BoostDropItem)
            {
                BoostDropItem boostDropItem = integrationDropReward as BoostDropItem;
                BoostLibItem boostLibItem = BoostLibrary.instance.GetItem(boostDropItem.libItem);

                GameObject go = Instantiate(_integrationDropPrefab, _dropGrid.transform);
                go.transform.localScale = Vector3.one;
                go.GetComponentInChildren<UISprite>().spriteName = boostLibItem.GetSpriteName();
                // Shows "x" followed by the count, for example "x3".
                go.GetComponentInChildren<UILabel>().text = "x" + integrationDropReward.count;
            }
        }
    }
   
    private void FillStarsAndPillowsBlock()
    {
        // Below the level total, the progress is shown; at or above it, the counter is hidden and
        // the checkmark is shown.
        if (finishedLevels < levelsList.Count)
        {
            _pillowsCounter.text = string.Format(GREEN_COLOR, finishedLevels, levelsList.Count);
        }
        else
        {
            _pillowsCheckmark.SetActive(true);
            _pillowsCounter.gameObject.SetActive(false);
        }

        // The star total is read from the manager's current integration, which Init set to this
        // same integration.
        if (collectedStars < IntegrationsManager.Instance.currentIntegration.stars)
        {
            _starsCounter.text = string.Format(GREEN_COLOR, collectedStars, IntegrationsManager.Instance.currentIntegration.stars);
        }
        else
        {
            _starsCheckmark.SetActive(true);
            _starsCounter.gameObject.SetActive(false);
        }
    }

    void CountFinishedLevelsAndStars()
    {
        foreach(var levelID in levelsList)
        {
            CompletedLevelStatisticsStruct levelStats = UserData.instance.levelStatistics.GetStatistics(levelID);
            // Levels without stats count as unfinished. Each level with stats adds one level and
            // its best star count, so two finished levels with 3 and 2 stars give 2 levels and 5
            // stars.
            if (levelStats != null)
            {
                finishedLevels++;
                collectedStars += levelStats.bestStarCount;
            }
        }
    }

    void UpdateTimer()
    {
        if (_currentIntegration == null) { return; }

        // Seconds until the finish time, clamped to zero once that time has passed.
        int timeLeft = Mathf.Max(0, (int)(_currentIntegration.dateFinish - PFExtensions.PFExtension.GetNonPluginLocalTimestamp()));

        // From 86400 seconds (one day) upward, one set of format flags is passed to
        // SecondsToTimeWithChars; below that, a different set is used.
        if (timeLeft >= 24 * 60 * 60)
            _timerLabel.text = LocaleManager.instance.GetItem("timeLeft") + " " + PFExtensions.PFExtension.SecondsToTimeWithChars(timeLeft, true, true, false, false);
        else
            _timerLabel.text = LocaleManager.instance.GetItem("timeLeft") + " " + PFExtensions.PFExtension.SecondsToTimeWithChars(timeLeft, false, true, true, false);
    }

}
