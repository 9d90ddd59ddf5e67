/*
 * Runs the start screen. Awake sets panel visibility and the localized button texts from the sync
 * state. StartScene calls ActivateLoadUI after the version check and ShowStartUi once loading
 * reaches 100%. ShowStartUi either quits when Controls reports technical works, goes straight to
 * the map for synchronized users, or plays the progress tween backward and then swaps the load
 * panel for the start panel. The buttons lead to the map, the authorize window or settings.
 */
using UnityEngine;
using System.Collections;
using Garmerel.Native.Crossplatform;
using Garmerel.Native.Crossplatform.Cloud;
using DG.Tweening;
using System;

public class StartUI : BaseUI
{
	#region Externals
	[SerializeField]
	protected UITexture orientableBackground;
	[SerializeField]
	private UITexture title;
	[SerializeField]
	private GameObject loadUI;
	[SerializeField]
	private GameObject startUI;
	[SerializeField]
	private TweenPosition progressTween;
	[SerializeField]
	private UILabel progressLabel;
	[SerializeField]
	private GameObject playBtn;
	[SerializeField]
	private UILabel playBtnLabel;
	[SerializeField]
	private GameObject socialBtn;
	[SerializeField]
	private UILabel socialBtnLabel;
	[SerializeField]
	private GameObject settingsBtn;
	[SerializeField]
	private GameObject bonusPanel;
	[SerializeField]
	private UIAnchor centerAnchor;
	[SerializeField]
	private UIAnchor rightAnchor;
	[SerializeField]
	private UITexture icon;

	#endregion

	#region Fields

	bool isAlreadyOpened = false;

	#endregion
	#region Unity messages

	protected override void Awake()
	{
		base.Awake();

		// During a load the start panel stays hidden until the tween started in ShowStartUi
		// finishes.
		startUI.SetActive(!GlobalSceneManager.instance.isLoad);

		UIEventListener.Get(playBtn).onClick += OnPlayClick;
		UIEventListener.Get(socialBtn).onClick += OnSocialClick;
		UIEventListener.Get(settingsBtn).onClick += OnSettingsClick;

		// Synchronized users see the logout and continue texts with the bonus panel hidden; others
		// see the login texts and the bonus panel.
		if (SettingsManager.IsSynchronized()) {
			socialBtnLabel.text = LocaleManager.instance.GetItem("quit-from-social-network");
			bonusPanel.SetActive(false);
			playBtnLabel.text = LocaleManager.instance.GetItem("social-play-continue");
		} else {
			socialBtnLabel.text = LocaleManager.instance.GetItem("authorize-on-social-network");
			bonusPanel.SetActive(true);
			playBtnLabel.text = LocaleManager.instance.GetItem("login-to-social-network-later");
		}

        SetLanguage();
	}

	public void ActivateLoadUI() {
		loadUI.SetActive(GlobalSceneManager.instance.isLoad);
	}

	protected virtual void OnDestroy()
	{
		base.OnDestroy();
	}

    void SetLanguage() {
        // Any system language other than "ru" gets the English logo and text.
        if (Main.GetApplicationSystemLanguage() == "ru") {
            title.mainTexture = Resources.Load<Texture>("Textures/logo_rus");
            progressLabel.text = "Подождите, идет загрузка";
        } else {
            title.mainTexture = Resources.Load<Texture>("Textures/logo_eng");
            progressLabel.text = "Loading";
        }
    }

	protected override void Start()
	{
		base.Start();

        // Checking for the "map" entry before registering it keeps a return to this screen from
        // starting a second copy of the theme.
        AudioManager.instance.RemoveMusic("level");
        
		if (!AudioManager.instance.HasMusic("map")) {
            var music = AudioManager.instance.PlayLooped("map_theme_1_1", true, AudioManager.instance.gameObject);
			AudioManager.instance.AddMusic("map", music);
		}

		GlobalSceneManager.instance.HideSplash();
		orientationController.UpdateOrientation();
	}

	protected override void OnChangeOrientationToLandscape(object sender, EventArgs e)
	{
		base.OnChangeOrientationToLandscape(sender, e);
        
		SetBackgroundForLandscape();
	}

	protected override void OnChangeOrientationToPortrait(object sender, EventArgs e)
	{
		base.OnChangeOrientationToPortrait(sender, e);

		SetBackgroundForPortrait();
	}

	#endregion

	#region Gameplay logic

	void SetBackgroundForLandscape() {
        // Landscape keeps the background's aspect ratio from its width; portrait, below, keeps it
        // from its height.
        orientableBackground.keepAspectRatio = UIWidget.AspectRatioSource.BasedOnWidth;
    }

	void SetBackgroundForPortrait() {
        orientableBackground.keepAspectRatio = UIWidget.AspectRatioSource.BasedOnHeight;
    }

    IEnumerator ShowSplashCoroutine()
	{
		// The first call only sets the flag, so the splash is shown again only from the second
		// call on. Every call hides it after splashDuration seconds.
		if (isAlreadyOpened) {
			GlobalSceneManager.instance.ShowSplash();
		} else {
			isAlreadyOpened = true;
		}
      
        yield return new WaitForSeconds(GlobalSceneManager.splashDuration);

		GlobalSceneManager.instance.HideSplash();
	}

	private void SetOrientationLock() {
		if (SettingsManager.IsOrientationLocked()) {
			Screen.orientation = SettingsManager.GetScreenOrientationFromSave();
		} else {
			Screen.orientation = ScreenOrientation.AutoRotation;
		}
	}

	#endregion

	void OnPlayClick(GameObject btn)
	{
		// On the "local" platform, Play first loads from the cloud behind a loading window, and
		// OnCloudFinishLoadStartUi opens the map whatever the status. On other platforms the map
		// opens at once.
		if (SettingsManager.GetPlatform() == "local") {
			WindowsManager.instance.ShowLoading();
			CloudDelegate.OnFinish += OnCloudFinishLoadStartUi;
			UserData.instance.isCloudChainInited = true;
			Debug.Log("=== isCloudChainInited set to " + UserData.instance.isCloudChainInited);
			FindObjectOfType<CloudDelegate>().LoadFromCloud("indikot_vk");
		} else {
			GlobalSceneManager.instance.ShowMap();
		}
	}

	void OnSocialClick(GameObject btn)
	{
		// The authorize result and platform are ignored; the map opens whenever the window reports
		// back.
		var callback = new Action<bool, string>((profileChange, platform) => {
			GlobalSceneManager.instance.ShowMap();
		});
		WindowsManager.instance.ShowAuthorize(callback, null, null);
	}

	void OnSettingsClick(GameObject btn)
	{
		WindowsManager.instance.ShowSettings();
	}

	public void ShowStartUi()
	{
		if (Controls.instance.technicalWorks) {
			// Any answer to this alert stops time and quits.
			WindowsManager.instance.ShowAlert(LocaleManager.instance.GetItem("technical-works"), (isOk) => {
				Time.timeScale = 0;
				Application.Quit();
			});
			return;
		}

		if(Garmerel.Native.Crossplatform.DeviceInfo.IsNetworkAvailable()) {
			var currentLevel = UserData.instance.CurrentUnlockedLevel;
			ZoneLibItem zone = ZoneLibrary.instance.GetByLevel(currentLevel.id);
            if (zone == null) {
                Debug.Log("Level " + currentLevel.id + " not found zone!");
            }
			// По-очереди открываем все достижения
			for (ZoneLibItem i = ZoneLibrary.instance.GetPrevZone(zone); i != null; i = ZoneLibrary.instance.GetPrevZone(i)) {
				GooglePlayGames.PlayGamesPlatform.Instance.ReportProgress(i.googleAchievement, 100, success => {});
			}
		}
	
		SetOrientationLock();

		// Applies Awake's text choice again so it matches the sync state after loading.
		if (SettingsManager.IsSynchronized()) {
			socialBtnLabel.text = LocaleManager.instance.GetItem("quit-from-social-network");
			bonusPanel.SetActive(false);
			playBtnLabel.text = LocaleManager.instance.GetItem("social-play-continue");
		} else {
			socialBtnLabel.text = LocaleManager.instance.GetItem("authorize-on-social-network");
			bonusPanel.SetActive(true);
			playBtnLabel.text = LocaleManager.instance.GetItem("login-to-social-network-later");
		}

		icon.gameObject.SetActive(false);

		// Synchronized users skip the start panel entirely.
		if (SettingsManager.IsSynchronized()) {
			GlobalSceneManager.instance.ShowMap();
			return;
		}

		progressTween.eventReceiver = gameObject;
		EventDelegate.Add(progressTween.onFinished, () =>
			{
				loadUI.SetActive(false);
				startUI.SetActive(true);
			});
		// Playing in reverse runs the tween back to its start, after which onFinished swaps the
		// load panel for the start panel.
		progressTween.PlayReverse();
	}

	void OnCloudFinishLoadStartUi(CloudDelegate.ECloudStatusCode statusCode) {

		// The status code is not checked.
		WindowsManager.instance.HideLoading();
		GlobalSceneManager.instance.ShowMap();
	}
}
