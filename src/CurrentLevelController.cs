/*
 * Drives one level cell in the book grid. It receives its level id from SetLevelLib, fills in
 * stars from the user's best result in Start, and on a click opens the level or explains why it is
 * locked. A level counts as locked when the level with the previous id is on the same global map
 * and has no statistics. The play button is then tinted grey.
 */
using System;
using System.Text.RegularExpressions;
using UnityEngine;


public class CurrentLevelController : MonoBehaviour {

    [SerializeField]
    private UISprite _starOne;
    [SerializeField]
    private UISprite _starTwo;
    [SerializeField]
    private UISprite _starThree;

    [SerializeField]
    private UIButton _playBtn;

    [SerializeField]
    private UISprite _playBtnBg;
    
    private LevelLibItem _levelLib;
    private int _currentLevelId;
    
    private const string STAR_SPRITE_NAME = "ico_star_full_70x70";

    private Color32 offColor = new Color32(128, 128, 128, 128);

    private void Start() {
        CheckStars();
    }
    
    private void Awake() {
        UIEventListener.Get(_playBtn.gameObject).onClick += OnPlayBtnClick;
    }

    private void OnDestroy() {
        UIEventListener.Get(_playBtn.gameObject).onClick -= OnPlayBtnClick;
    }

    /// <summary>
    /// Called right after instantiation and before Start, so CheckStars can rely on _levelLib being
    /// set. The lock check here tints the button at creation.
    /// </summary>
    public void SetLevelLib(int levelId) {
        _currentLevelId = levelId;
        _levelLib = LevelLibrary.instance.GetItem(levelId);
        CheckIfPreviousLevelIsFinished();
    }

    private void OnPlayBtnClick(GameObject btn) {
                        
        // With no lives left, the no-lives window and sound take priority over the lock check.
        if (UserData.instance.life.count == 0) {
            WindowsManager.instance.ShowNoLives();
            AudioManager.instance.Play("end_energy", false, this.gameObject);
            return;
        }
        
        if (CheckIfPreviousLevelIsFinished()) {
            WindowsManager.instance.ShowStartLevel(_levelLib);
        } else {            
            string msg = LocaleManager.instance.GetItem("zone-lock-levels-alert");
            // The placeholder is replaced by the previous level's number; for dotID 5 the text
            // reads 4.
            msg = Regex.Replace(msg, "{level.title}", (_levelLib.dotID - 1).ToString());
            WindowsManager.instance.ShowInfo(
                LocaleManager.instance.GetItem("zone-lock-levels-title"),
                msg,
                null
                );
        }
    }

    /// <summary>
    /// Stars fill cumulatively: a best of 2 turns the first two sprites full and leaves the third
    /// as it was.
    /// </summary>
    private void CheckStars() {

        CompletedLevelStatisticsStruct stats = UserData.instance.levelStatistics.GetStatistics(_levelLib.id);
        if (stats != null) {
            if (stats.bestStarCount >= 1) {
                _starOne.spriteName = STAR_SPRITE_NAME;
                if (stats.bestStarCount >= 2) {
                    _starTwo.spriteName = STAR_SPRITE_NAME;
                    if (stats.bestStarCount >= 3) {
                        _starThree.spriteName = STAR_SPRITE_NAME;
                    }
                }
            }
        }
    }
    
    private bool CheckIfPreviousLevelIsFinished() {
        
        if (_levelLib.dotID == 1) {
            return true;
        }

        // The previous level is looked up by this level's id minus one.
        LevelLibItem prevLevelLibItem = LevelLibrary.instance.GetItem(_currentLevelId - 1);

        // A previous level on a different global map does not lock this one.
        if (_levelLib.globalMapID == prevLevelLibItem.globalMapID) {
            
            CompletedLevelStatisticsStruct stats = UserData.instance.levelStatistics.GetStatistics(prevLevelLibItem.id);
            if (stats == null) {
                _playBtnBg.color = offColor;
                _playBtn.hover = offColor;
                _playBtn.pressed = offColor;
                return false;
            }           
        }

        return true;
    }
}
