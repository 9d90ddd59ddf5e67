/*
 * Holds the integration state shared by the integration screens: the currently selected
 * integration, a once-per-second tick event for countdown labels, and the reward check and award.
 * The instance is created lazily on first access to Instance, and its constructor starts the tick
 * as a coroutine on Main.instance.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


// Class for common logic for integration
public class IntegrationsManager {
    public const int UPDATE_INTERVAL = 1;
    
    public event EventTemplates.VoidDelegate onIntegrationTimeUpdate;
    
    public IntegrationLibItem currentIntegration { get; private set; }

    private static IntegrationsManager _instance;
    
    /// <summary>
    /// Private, so only Instance creates the object. A second construction leaves the existing
    /// instance in place and starts no second tick.
    /// </summary>
    private IntegrationsManager() {
        if (_instance != null) {
            return;
        }

        _instance = this;

        Main.instance.StartCoroutine(UpdateIntegrationProgress());
    }

    public static IntegrationsManager Instance {
        get {
            if (_instance == null) {
                new IntegrationsManager();
            }

            return _instance;
        }
    }

    /// <summary>
    /// Loops for the life of the coroutine, raising the event every UPDATE_INTERVAL seconds when
    /// anyone is subscribed.
    /// </summary>
    private IEnumerator UpdateIntegrationProgress()
    {
        while (true)
        {
            yield return new WaitForSeconds(UPDATE_INTERVAL);
            
            if(onIntegrationTimeUpdate != null)
                onIntegrationTimeUpdate();
        }
    }

    public void SetCurrentIntegration(string textId) {
        currentIntegration = IntegrationLibrary.instance.GetIntegrationByTextId(textId);
    }

    /// <summary>
    /// Awards the reward once: records the integration id as rewarded, applies its drops, saves,
    /// marks the final drop in statistics and flags the map UI to show the reward.
    /// </summary>
    public void TryGiveRewardForCurrentIntegration() {
        if (!CanGiveReward()) {
            return;
        }

        UserData.instance.integrations.Add(currentIntegration.integrationId);
        UserData.instance.ApplyDrops(currentIntegration.drops);

        UserData.instance.Save(true);

        UserData.instance.integrationStatistics.isTakenFinalDrop = true;
        
        MapUI.NeedShowIntegrationReward = true;
    }

    /// <summary>
    /// Requires a selected integration, statistics for every level in its zone, a best-star total
    /// of at least the required stars, and no earlier award. A zone with no levels passes the level
    /// check.
    /// </summary>
    public bool CanGiveReward() {

        if (currentIntegration == null) {
            return false;
        }

        int finishedLevels = 0;
        int totalStars = 0;
        List<int> levelIds = IntegrationLibrary.instance.GetZoneLevels(currentIntegration.zoneId);

        foreach (int levelId in levelIds) {
            CompletedLevelStatisticsStruct stats = UserData.instance.levelStatistics.GetStatistics(levelId);

            if (stats != null) {
                finishedLevels++;
                totalStars += stats.bestStarCount;
            }
        }

        return finishedLevels >= levelIds.Count && totalStars >= currentIntegration.stars && !HasRewardAlreadyGiven();
    }

    public bool HasRewardAlreadyGiven(string integrationTextId = null) {

        // With neither an argument nor a selected integration, the reward is treated as already
        // given, which blocks awarding.
        if (currentIntegration == null && integrationTextId == null) {
            return true;
        }

        return UserData.instance.integrations.Contains(integrationTextId ?? currentIntegration.integrationId);
    }
}
