/*
 * Runs the level-win window. Load logs the completion, stores the level data and the next level,
 * starts the opening, switches music and fills in the stars, level id and record sub-controllers.
 * Once opened, an interstitial ad may be shown. On close, post-win checks and rewards run, then
 * ShowNextWindow either opens the next level's start window or returns to the map.
 */
using UnityEngine;
using PFExtensions;
using Garmerel.Native.Crossplatform;

public class LevelWinWindowController : SocialFriendsWindowController {
	private LevelLibItem _nextLevel;
	/// <summary>
	/// Set to true only by RunNextLevel, so a plain close or an escape close fails both next-level
	/// conditions and goes to the map.
	/// </summary>
	private bool _showNextLevel;
	
	[SerializeField]
	private LevelWinStarsContentController _starsController;

	[SerializeField]
	private LevelWinLevelIdController _idController;

	[SerializeField]
	private LevelWinRecordLabelController _recordController;

	public LevelData LevelData { get; protected set; }
	
	protected override void Start() {
		// Only locks the Windows and UI layers; base.Start is called from Load instead.
		WindowsManager.instance.LockForLayers(new string[] { "Windows", "UI" });
	}

	protected override void OnClosed() {
		base.OnClosed();
		// These run before ShowNextWindow, whose conditions read MapUI.NeedShowBulbulyator and
		// MapUI.NeedShowRateApp.
		MapUI.CheckNeedShowBulbulyator(LevelData.levelLib.dotID);
		MapUI.CheckNeedShowRateApp(LevelData.levelLib.dotID);
		if(LevelData.levelLib.isAdvType) {
			IntegrationsManager.Instance.TryGiveRewardForCurrentIntegration();
		}
		else {
			IntegrationsManager.Instance.SetCurrentIntegration(string.Empty);
		}
		CatchMeManager.Instance.TryGiveReward(LevelData.levelLib.dotID);
		ShowNextWindow();
	}

	private void ShowNextWindow() {
		// The adv path skips the level_design limit and the pending-prompt checks, but it needs a
		// current integration.
		if(CommonNextLevelConditions() || AdvNextLevelConditions()) {
			ShowStartLevelWindow();
		}
		else {
			GoToMap();
		}
	}

	private void GoToMap() {
		AddLevelInDesignAlert();
		// With a map-type integration and no pending integration reward, the map opens on this
		// level and the camera restore below is skipped.
		if(IntegrationsManager.Instance.currentIntegration != null && IntegrationsManager.Instance.currentIntegration.type == "map" && !MapUI.NeedShowIntegrationReward) {
			GlobalSceneManager.instance.ShowMap(LevelData.levelLib.id);
			return;
		}
		// Bonus levels, and replays of usual levels that are neither the current nor the last
		// passed level, return to the saved camera position.
		if(LevelData.levelLib.isBonusType || (LevelData.levelLib.isUsualType && LevelData.levelLib.id != UserData.instance.levelStatistics.currentLevel && LevelData.levelLib.id != UserData.instance.levelStatistics.lastPassedLevel)) {
			GlobalSceneManager.instance.ShowMap(LevelData.levelLib.id, UserData.instance.lastCamPosition);
		} 
		else {
			GlobalSceneManager.instance.ShowMap();
		}
	}

	private void AddLevelInDesignAlert() {
		if(LevelData.levelLib.isBonusType) {
			return;
		}
		// Uses the same level_design limit that blocks CommonNextLevelConditions, so the alert
		// marks levels the player can't continue to.
		if(_nextLevel != null && _nextLevel.dotID >= Controls.instance.level_design) {
			MapAlerts.instance.Add(LocaleManager.instance.GetItem("level_desing_title"), LocaleManager.instance.GetItem("level_desing"));
		}
	}
	
	private void ShowStartLevelWindow() {
		WindowsManager.instance.ShowStartLevel(_nextLevel);
		if(NeedShowAuth()) {
			// Waits 0.5 s so the authorize window comes up after the start-level window.
			GlobalSceneManager.instance.Invoke(0.5f, () => { WindowsManager.instance.ShowAuthorize(); });
		}
	}

	private bool CommonNextLevelConditions() {
		return	_showNextLevel && 
				_nextLevel != null && 
				_nextLevel.dotID < Controls.instance.level_design && 
				!MapUI.NeedShowBulbulyator && 
				!MapUI.NeedShowRateApp;
	}

	private bool AdvNextLevelConditions() {
		return	IntegrationsManager.Instance.currentIntegration != null && 
				_showNextLevel && 
				_nextLevel != null;
	}

	public void Load(LevelData levelData, LevelLibItem nextLevel) {
		// Seconds since the level started, truncated, so 125.9 becomes 125.
		int time = (int)(Time.realtimeSinceStartup - PlayPanel.levelTimeStart);
        LogTable.AddTransactionLevel(levelData.levelLib.id, levelData.useBoost, levelData.useTurns, levelData.turnsCount, LogTable.TransactionType.LEVEL_COMPLETE, levelData.levelLib.GetCompleteStarsCount(levelData.score), levelData.score, time, PlayPanel.match3Self, PlayPanel.match3All);
		Main.instance.pfevents.LogSend();
		LevelData = levelData;
		_nextLevel = nextLevel;
		StartCoroutine(OpenCoroutine());
		base.Start();
		AudioManager.instance.RemoveMusic("level");
		AudioManager.instance.PlayLooped("win_theme_1_1", true, gameObject);
		PlayPanel.canShowAvailableTurn = false;
		// This event is sent only when the level's dotID is 10.
		if(LevelData.levelLib.dotID == 10) {
			AppsFlyerHelper.SendLevelCompleted(LevelData.levelLib.dotID.ToString());
		}
		// Escape runs the close handlers; the handler is removed in OnDestroy.
		Main.instance.onEscapeClick += OnClosed;
		_starsController.AnimateStarsForMainPart(LevelData);
		_idController.LoadLevelId();
		_recordController.LoadRecord();
	}

	public void RunNextLevel() {
		_showNextLevel = true;
		Close();
	}

	private bool NeedShowAuth() {
		return	LevelScene.IsItFirstWinForCurrentLevel && 
				!SettingsManager.IsSynchronized() && 
				Controls.instance.authTriggerEnabled &&
				Controls.instance.authTriggerLevel == LevelData.levelLib.dotID;
	}

	protected override void OnDestroy() {
		Main.instance.onEscapeClick -= OnClosed;
		base.OnDestroy();
	}

	protected override void OnOpened () 
	{
		base.OnOpened ();
		// The ad needs the flag on, a delta strictly above the cooldown (cooldown 300, delta 301
		// passes) and an available network.
		int hadDeltaTime = PFExtension.GetTimestamp () - UserData.instance.lastHyperAdXShow;
		Debug.Log(string.Format("hyperads: Controls.instance.hyperadxWin = {0}, hadDeltaTime = {1}, Controls.instance.hyperadxCooldown = {2}", Controls.instance.hyperadxWin, hadDeltaTime, Controls.instance.hyperadxCooldown));
		if(Controls.instance.hyperadxWin && hadDeltaTime > Controls.instance.hyperadxCooldown && DeviceInfo.IsNetworkAvailable())
		{
			Debug.Log("appodeal: show advertisement on level win");
			AdvertisementManager.Instance.ShowInterstitial();
		}
	}
}
