/*
 * Map marker for one level. Load records the level and bundle, reads the player's statistics for
 * it, picks the pillow sprite and fills the stars; Start then builds the label, so Load must run
 * before the first frame. InitType chooses the sprite suffix "disabled", "shell", "drop" or "time"
 * from zone and level requirements, availability and the first win condition, and sets isDisabled,
 * which OnClick reads for non-bonus levels. OnClick opens the start-level, quest, no-lives or
 * locked-info window. Animators added through AddMapFriendLabelAnimator are triggered together by
 * PlayFriendLabelAnim during the map hop animation.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Collections;
using UnityEngine;

public class Pillow : MonoBehaviour {

    [SerializeField]
    private SpriteRenderer pillowSpriteRenderer;
    [SerializeField]
    private SpriteRenderer starSpriteRenderer1;
    [SerializeField]
    private SpriteRenderer starSpriteRenderer2;
    [SerializeField]
    private SpriteRenderer starSpriteRenderer3;
    [SerializeField]
    private SpriteRenderer icon;
    [SerializeField]
    private SpriteDigit digit;

    /// <summary>
    /// URLs of bundles this pillow has requested for its bonus icon.
    /// </summary>
    private List<string> bundleURLs = new List<string>();

    public LevelLibItem level;

    /// <summary>
    /// Set by InitStars; zero when the level is not available in mobile.
    /// </summary>
    public int BestStarLevel;
    private CompletedLevelStatisticsStruct levelStatistic;
    private bool isDisabled;
    BundleLibItem bundle;

    private List<Animator> mapFriendLabelAnimators;

    private void Start() {
        InitLabel();
    }

    public void Load(LevelLibItem level, BundleLibItem bundle = null) {
        // The atlas is added before InitType and InitStars look up sprites in it.
        SpriteLibrary.AddAtlas("Atlases/MapAtlas");

        this.bundle = bundle;
        this.level = level;
        // Null when there is no statistics record for this level id; the checks below treat that
        // as not yet played.
        levelStatistic = UserData.instance.levelStatistics.GetStatistics(this.level.id);

        InitType();
        InitStars();
    }

    void InitType() {
        string levelType = string.Empty;

        // Zone requirements are checked before the level's own; failing either gives the disabled
        // sprite and sets isDisabled.
        ZoneLibItem prevZone  = ZoneLibrary.instance.GetByLevel(level.id);
        if(!prevZone.needs.TestIsPlayerMeets(UserData.instance)) {
            levelType = "disabled";
            isDisabled = true;
        }
        else if(!level.needs.TestIsPlayerMeets(UserData.instance)) {
            levelType = "disabled";
            isDisabled = true;
        }
        else if(!CheckIfLevelAvailibleInMobile()) {
            // The sprite turns disabled but isDisabled is left as it was, so clicks are still
            // handled.
            levelType = "disabled";
        }
        else if(level.isAdvType) {
            // An unplayed adv level is disabled unless it is its zone's current level or has dot
            // 1.
            if(levelStatistic == null && UserData.instance.levelStatistics.GetCurrentLevelForZone(ZoneLibrary.instance.GetByLevel(level.id)).id != level.id && level.dotID != 1) {
                levelType = "disabled";
                isDisabled = true;
            }
            else {
                // Turn-limited levels whose first condition is a shell condition get "shell", a
                // guide condition gets "drop", and anything else, including no conditions or no
                // turn limit, gets "time"; the two branches below repeat this.
                if(level.restriction.isTurnType) {
                    if(level.conditions.allConditions.Count > 0) {
                        if(level.conditions.allConditions[0] is ShellLevelCondition || level.conditions.allConditions[0] is DestroyAllShellLevelCondition) {
                            levelType = "shell";
                        }
                        else if(level.conditions.allConditions[0] is GuideLevelCondition) {
                            levelType = "drop";
                        }
                        else {
                            levelType = "time";
                        }
                    }
                    else {
                        levelType = "time";
                    }
                }
                else {
                    levelType = "time";
                }
                isDisabled = false;
            }
        }
        else if(!level.isBonusType) {
            // An unplayed usual level is disabled unless it is the current level.
            if(levelStatistic == null && UserData.instance.levelStatistics.currentLevel != level.id) {
                levelType = "disabled";
                isDisabled = true;
            }
            else {
                if(level.restriction.isTurnType) {
                    if(level.conditions.allConditions.Count > 0) {
                        if(level.conditions.allConditions[0] is ShellLevelCondition || level.conditions.allConditions[0] is DestroyAllShellLevelCondition) {
                            levelType = "shell";
                        }
                        else if(level.conditions.allConditions[0] is GuideLevelCondition) {
                            levelType = "drop";
                        }
                        else {
                            levelType = "time";
                        }
                    }
                    else {
                        levelType = "time";
                    }
                }
                else {
                    levelType = "time";
                }
                isDisabled = false;
            }
        }
        else {
            // Bonus levels are never disabled here; their locks are checked in OnClick.
            if(level.restriction.isTurnType) {
                if(level.conditions.allConditions.Count > 0) {
                    if(level.conditions.allConditions[0] is ShellLevelCondition || level.conditions.allConditions[0] is DestroyAllShellLevelCondition) {
                        levelType = "shell";
                    }
                    else if(level.conditions.allConditions[0] is GuideLevelCondition) {
                        levelType = "drop";
                    }
                    else {
                        levelType = "time";
                    }
                }
                else {
                    levelType = "time";
                }
            }
            else {
                levelType = "time";
            }
            isDisabled = false;
        }
        // For example a shell level gets the sprite "pillow_shell".
        pillowSpriteRenderer.sprite = SpriteLibrary.TryGetSprite("pillow_" + levelType);
    }

    private void InitLabel() {
        // Available means the dot is below level_design and the level has a record or is current;
        // for bonus dot 3 that gives "ico_bonus_3_color", otherwise "ico_bonus_3_bw".
        var levelAvailible = level.dotID < Controls.instance.level_design && (levelStatistic != null || UserData.instance.levelStatistics.currentLevel == level.id);
        
        if(level.isBonusType) {
            digit.gameObject.SetActive(false);
            icon.gameObject.SetActive((true));
            var bonusIcon = "ico_bonus_" + level.dotID + (levelAvailible ? "_color" : "_bw");

            // Without a bundle the icon object is active but no sprite is set.
            if(bundle == null)
                return;

            // For a map with order 2 the path is "Maps/map_2/" followed by the icon name.
            Texture bonusTexture = Resources.Load("Maps/map_" + MapLibrary.instance.GetItem(bundle.globalMapID).order + "/" + bonusIcon) as Texture;
            if(bonusTexture != null) {
                CreateIcon(bonusTexture, bundle);
            }
            else {
                // When the texture is not in Resources, the bundle is downloaded and CreateIcon
                // receives the result.
                bundleURLs.Add(bundle.url);
                this.StartCoroutine(DownloadBundle(bundle.url, bonusIcon, bundle, CreateIcon));
            }
        }
        else {
            digit.Load(level.dotID, levelAvailible);
        }
    }

    IEnumerator DownloadBundle(string url, string name, BundleLibItem libItem, System.Action <UnityEngine.Object, BundleLibItem> callback) {
        // Runs the download as a nested coroutine, so this one finishes when the download does.
        yield return this.StartCoroutine(DLCManager.DownloadAssetBundle(url, 0, name, libItem, callback));
    }


    private void OnDestroy() {
    }

    private void CreateIcon(UnityEngine.Object iconTexture, BundleLibItem bundle) {
        // A null result is logged and the icon keeps its current sprite.
        if(iconTexture == null) {
            Debug.Log("BONUS ICON IS NULL");
            return;
        }
        Texture2D texture = (Texture2D) iconTexture;
        // The sprite covers the whole texture with a centred pivot at one pixel per unit, so its
        // size in units equals its size in pixels.
        icon.sprite = Sprite.Create(texture, new Rect(0.0f, 0.0f, texture.width, texture.height), new Vector2(0.5f, 0.5f), 1f);

    }

    private void InitStars() {
        if(levelStatistic != null) {
            Sprite starFillSprite = SpriteLibrary.TryGetSprite("ico_star_full");
            // Stars show as zero when the level is not available in mobile, whatever the record
            // says.
            BestStarLevel = CheckIfLevelAvailibleInMobile() ? levelStatistic.bestStarCount : 0;


            // Fills stars from the first up: a best of 2 fills the first two; nothing here sets a
            // star back to empty.
            if(BestStarLevel >= 1) {
                starSpriteRenderer1.sprite = starFillSprite;
                if(BestStarLevel >= 2) {
                    starSpriteRenderer2.sprite = starFillSprite;
                    if(BestStarLevel >= 3) {
                        starSpriteRenderer3.sprite = starFillSprite;
					}
                }
            }
        }
    }

    public void OnClick() {
        // Clicks are ignored while CatchMeManager is running.
        if (CatchMeManager.Instance.IsRunning)
            return;

        if(level.isBonusType) {
            // Lives are checked first, then stars, development state and the unlocking level, in
            // that order; only the first failure is shown.
            if(UserData.instance.life.count > 0) {
                var starTotalCountNeed = level.needs.GetStarTotalCountNeedItem().starCount;
                var starCollectedCount = UserData.instance.levelStatistics.GetTotalStarCount();

                var isLevelUnlock = level.needs.GetLevelCompleteNeedItem().TestPlayerMeets(UserData.instance);
                var isLevelNotInDev = level.needs.GetLevelCompleteNeedItem().TestPlayerMeetsAndLevelNotInDevelopment(UserData.instance);

                if(starTotalCountNeed > starCollectedCount) {
					// The message ends with progress, such as "12/30".
					WindowsManager.instance.ShowInfo(LocaleManager.instance.GetItem("zone-lock-stars-title"), LocaleManager.instance.GetItem("zone-lock-stars-alert") + " " + starCollectedCount + "/" + starTotalCountNeed);
                }
                else if(!isLevelNotInDev) {
                    WindowsManager.instance.ShowInfo(LocaleManager.instance.GetItem("level_desing_title"), LocaleManager.instance.GetItem("level_desing"));
                }
                else if(!isLevelUnlock) {
					var lvlNotation = string.Empty;
                    var loсkLevel = level.needs.GetLevelCompleteNeedItem().GetLoсkLevel();
                    if(loсkLevel != null) {
                        lvlNotation = " " + loсkLevel.dotID;
                    }
                    var msg = LocaleManager.instance.GetItem("zone-lock-levels-alert");

                    // Replaces the {level.title} placeholder with a space and the locking level's
                    // dot, or with nothing when no locking level is found.
                    msg = Regex.Replace(msg, "{level.title}", lvlNotation);
                    Debug.Log(string.Format("zone-lock-level: title {0} msg {1} + {2}", LocaleManager.instance.GetItem("zone-lock-levels-title"), LocaleManager.instance.GetItem("zone-lock-levels-alert"), lvlNotation));
                    WindowsManager.instance.ShowInfo(LocaleManager.instance.GetItem("zone-lock-levels-title"), msg);
                }
                else {
                    WindowsManager.instance.ShowStartLevel(level);
                }
            }
            else {
                WindowsManager.instance.ShowNoLives();
                AudioManager.instance.Play("end_energy", false, gameObject);
            }
        }
        else {
            // Clicks on disabled non-bonus pillows do nothing.
            if(!isDisabled) {
                var zone = ZoneLibrary.instance.GetByLevel(level.id);
                // The previous zone's quest levels are checked; the first one whose needs are
                // unmet opens instead and stops the click.
                zone = ZoneLibrary.instance.GetPrevZone(zone);
                // Dots at or above level_design show the in-design message instead.
                if(level.dotID < Controls.instance.level_design) {
                    if(zone != null) {
                        
                        foreach(var id in zone.questLevels)
                        {
                            var questLevel = LevelQuestLibrary.instance.GetItem(id);

                            if(questLevel != null && !questLevel.needs.TestIsPlayerMeets(UserData.instance))
                            {
                                WindowsManager.instance.ShowSelectLevel(questLevel);
                                return;
                            }
                        }
                    }

                    if(UserData.instance.life.count > 0) {
                        WindowsManager.instance.ShowStartLevel(level);
                    }
                    else {
                        WindowsManager.instance.ShowNoLives();
                        AudioManager.instance.Play("end_energy", false, gameObject);
                    }

                }
                else {
                    WindowsManager.instance.ShowInfo(LocaleManager.instance.GetItem("level_desing_title"), LocaleManager.instance.GetItem("level_desing"));
                }
            }
        }
    }

    public void PlayFriendLabelAnim() {
        if(mapFriendLabelAnimators != null) {
            foreach(var anmtr in mapFriendLabelAnimators) {
                anmtr.SetTrigger("happy_anim");
            }
        }
    }

    public void AddMapFriendLabelAnimator(Animator anmtr) {
        if(mapFriendLabelAnimators == null)
            mapFriendLabelAnimators = new List<Animator>();

        if(anmtr != null) {
            mapFriendLabelAnimators.Add(anmtr);
        }
    }

    /// <summary>
    /// Usual levels count as available below level_design; bonus and adv levels need both unlock
    /// checks; every other case is unavailable.
    /// </summary>
    bool CheckIfLevelAvailibleInMobile() {
        var levelUnlock = level.needs.GetLevelCompleteNeedItem().TestPlayerMeets(UserData.instance);
        var levelNotInDev = level.needs.GetLevelCompleteNeedItem().TestPlayerMeetsAndLevelNotInDevelopment(UserData.instance);

        if(level.isUsualType && level.dotID < Controls.instance.level_design) {
            return true;
        }
        else if(level.isBonusType && levelUnlock && levelNotInDev) {
            return true;
        }
        else if(level.isAdvType && levelUnlock && levelNotInDev) {
            return true;
        }
        return false;
    }
}
