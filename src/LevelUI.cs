/*
 * Drives the level's NGUI overlay. Awake hooks both settings buttons and resets the watched-video
 * flag; Start plays the start sound and, at the end of that frame, opens the prestart window
 * unless a tutorial is needed. On an orientation change it swaps the landscape and portrait roots,
 * then hides the elements panel behind the splash for splashDuration before running that
 * orientation's animator and showing the panel again. LevelScene reads the two animators to set
 * where the board ends up.
 */
using System;
using System.Collections;
using UnityEngine;

public class LevelUI : BaseUI
{
    [SerializeField]
    private GameObject landscapeUI;
    [SerializeField]
    private GameObject portraitUI;
    [SerializeField]
    private GameObject settingsBtnLandscape;
    [SerializeField]
    private GameObject settingsBtnPortrait;

    private GameObject currentUI;

    public LevelAnimatorBase LandscapeLevelAnimator { get { return landscapeLevelAnimator; } }
    public LevelAnimatorBase PortraitLevelAnimator { get { return portraitLevelAnimator; } }

    [SerializeField]
    private LevelAnimatorBase landscapeLevelAnimator;
    [SerializeField]
    private LevelAnimatorBase portraitLevelAnimator;
    [SerializeField]
    protected UIPanel elementsUIPanel;

    protected override void Awake()
    {
        base.Awake();
        UIEventListener.Get(settingsBtnLandscape).onClick += OnSettingsClick;
        UIEventListener.Get(settingsBtnPortrait).onClick += OnSettingsClick;
        RestrictionPanelController.hasWatchedVideo = false;
    }
    protected override void Start()
    {
        base.Start();
        AudioManager.instance.Play("start_level", false);
        StartCoroutine(Prestart());
    }
    protected override void OnChangeOrientationToLandscape(object sender, EventArgs e)
    {
        base.OnChangeOrientationToLandscape(sender, e);
        landscapeUI.SetActive(true);
        portraitUI.SetActive(false);
        StartCoroutine(ChangeOrientationCoroutine(landscapeLevelAnimator.Animate));
    }
    protected override void OnChangeOrientationToPortrait(object sender, EventArgs e)
    {
        base.OnChangeOrientationToPortrait(sender, e);
        landscapeUI.SetActive(false);
        portraitUI.SetActive(true);
        StartCoroutine(ChangeOrientationCoroutine(portraitLevelAnimator.Animate));
    }
    IEnumerator Prestart()
    {
        yield return new WaitForEndOfFrame();

        if (TutorialController.instance.CheckNeedTutorial(LevelScene.levelData.levelLib.id) == false)
        {
            WindowsManager.instance.ShowPrestartLevel(LevelScene.levelData);
        }
    }
    /// <summary>
    /// Ignored while a tutorial scenario is running; otherwise play is paused before the settings
    /// window opens.
    /// </summary>
    void OnSettingsClick(GameObject btn)
    {
        if (TutorialController.currentScenario > 0)
            return;
        PlayPanel.instance.Pause();
        WindowsManager.instance.ShowSettings();
    }
    void Hide()
    {
        elementsUIPanel.alpha = 0;
    }
    void Show()
    {
        elementsUIPanel.alpha = 1;
    }
    /// <summary>
    /// Panel alpha goes to 0 for the whole splash, and Show waits one more frame after
    /// animateAction has run.
    /// </summary>
    IEnumerator ChangeOrientationCoroutine(Action animateAction)
    {
        GlobalSceneManager.instance.ShowSplash();
        Hide();
		yield return new WaitForSeconds(GlobalSceneManager.splashDuration);
        GlobalSceneManager.instance.HideSplash();
        animateAction();
		yield return new WaitForEndOfFrame();
        Show();
	}
    /// <summary>
    /// Returns the landscape button whichever orientation is active.
    /// </summary>
    public GameObject GetSettingsButton() {
        return settingsBtnLandscape;
    }
}
