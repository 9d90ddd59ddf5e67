/*
 * Builds the settings window. Start wires the buttons, hides the account buttons and then
 * re-enables only those that fit the current scene and sync state. It also sets the sound, music
 * and orientation switches from their stored values, fills the version and uid labels, and opens.
 * Toggle handlers flip a setting and then read it back into the switch. Account actions (exit
 * level, change profile, sync, login) close this window and hand off to confirm, info or authorize
 * windows or to scene changes.
 */
using UnityEngine;
using System;

public class SettingsWindowController : WindowController
{
    [SerializeField]
    private Switch soundBtn;
    [SerializeField]
    private UISprite soundIcon;
    [SerializeField]
    private Switch musicBtn;
    [SerializeField]
    private Switch lockOrientationBtn;
    [SerializeField]
    private UISprite musicIcon;
    [SerializeField]
    private GameObject changeProfileBtn;
    [SerializeField]
    private GameObject notificationsBtn;
    [SerializeField]
    private GameObject appErrorBtn;
    [SerializeField]
    private GameObject syncBtn;
    [SerializeField]
    private GameObject loginBtn;
    [SerializeField]
    private GameObject exitBtn;
    [SerializeField]
    private GameObject closeBtn;
    [SerializeField]
    private DownloadTexTop userAvatar;
    [SerializeField]
    private GameObject googleTopBtn;
    [SerializeField]
    private GameObject googleAchievementsBtn;
    [SerializeField]
    private UILabel version;
    [SerializeField]
    private UILabel uid;

    protected override void Start()
    {
        base.Start();

        // The switches and close react to press-down; the remaining buttons react to clicks.
        UIEventListener.Get(soundBtn.gameObject).onPress += OnSoundClick;
        UIEventListener.Get(musicBtn.gameObject).onPress += OnMusicClick;
        UIEventListener.Get(lockOrientationBtn.gameObject).onPress += OnLockOrientationClick;
        UIEventListener.Get(loginBtn).onClick += OnLoginClick;
        UIEventListener.Get(exitBtn).onClick += OnExitClick;
        UIEventListener.Get(changeProfileBtn).onClick += OnChangeProfileClick;
        UIEventListener.Get(notificationsBtn).onClick += OnNotificationsClick;
        UIEventListener.Get(appErrorBtn).onClick += OnAppErrorPress;
        UIEventListener.Get(syncBtn).onClick += OnSyncClick;
        UIEventListener.Get(closeBtn).onPress += OnCloseClick;
        UIEventListener.Get(googleTopBtn).onClick += OnGoogleTopClick;
        UIEventListener.Get(googleAchievementsBtn).onClick += OnGoogleAchievementsClick;

        // This must run before UpdateUserPanel, which turns back on only the buttons that apply.
        TurnOffAllSwitchableButtons();
        UpdateMusicStatus();
        UpdateSoundStatus();
        UpdateUserPanel();
        UpdateOrientationStatus();
        version.text = "v " + Garmerel.Native.Crossplatform.DeviceInfo.BundleVersion;
        uid.text = LocaleManager.instance.GetItem("uid-user").Replace("{uid}", UserData.instance.uid);
        Open(true);
    }

    private void OnExitClick(GameObject btn)
    {          
        // Confirming runs the level's fail-confirm path; declining resumes the level.
        Action<bool> exitConfirmCallback = (bool isOk) =>
        {
            if (isOk)
            {
                LevelScene.instance.onFailConfirm();
            }
            else
            {
                PlayPanel.instance.Resume();
            }
        };

        // The settings window closes before the confirm dialog is shown.
        Close(false, true);
        WindowsManager.instance.ShowConfirm(
            LocaleManager.instance.GetItem("window-quit-the-game-title"),
            LocaleManager.instance.GetItem("exit-confirm"),
            exitConfirmCallback);
    }

    private void OnSoundClick(GameObject btn, bool isPressed)
    {
        if (isPressed)
        {
            AudioManager.instance.ToggleSound();

            // The switch is redrawn from AudioManager's state after the toggle rather than flipped
            // locally.
            UpdateSoundStatus();
        }
    }

    private void OnMusicClick(GameObject btn, bool isPressed)
    {
        if (isPressed)
        {
            AudioManager.instance.ToggleMusic();

            UpdateMusicStatus();
        }
    }

    private void OnLockOrientationClick(GameObject btn, bool isPressed)
    {
        if (isPressed)
        {
            Debug.Log("orientation: OnLockOrientationClick");
            // A locked orientation is released to AutoRotation. Otherwise the current orientation
            // is written back to Screen.orientation and stored, which pins the screen to it.
            if (SettingsManager.IsOrientationLocked())
            {
                Screen.orientation = ScreenOrientation.AutoRotation;
                SettingsManager.SetScreenOrientation(ScreenOrientation.AutoRotation);
            }
            else
            {
                Screen.orientation = Screen.orientation;
                SettingsManager.SetScreenOrientation(Screen.orientation);
            }

            UpdateOrientationStatus();
        }
    }

    private void OnChangeProfileClick(GameObject btn)
    {
         Action<bool> exitConfirmCallback = (bool isOk) =>
         {
            if (isOk)
            {
                // On confirm, the first-run, cloud-chain and cloud-auth flags are cleared and
                // saved before friends are cleared, the platform logs out and the start scene is
                // shown.
                UserData.instance.isFirstRunVK = false;
                UserData.instance.isCloudChainInited = false;
                UserData.instance.isCloudAuthSynced = false;
                Debug.Log("=== isCloudChainInited set to " + UserData.instance.isCloudChainInited);
                UserData.instance.Save();
                FriendsManager.Clear();
                PlatformCurrent.LogOut();
                GlobalSceneManager.instance.ShowStart();
            }
         };

         // Only a synchronized profile asks for confirmation, and declining does nothing. An
         // unsynchronized profile goes straight to the start scene without clearing any data.
         if (SettingsManager.IsSynchronized())
         {
            WindowsManager.instance.ShowConfirm(LocaleManager.instance.GetItem("change-profile-confirm"), exitConfirmCallback);

            Close(true);
         }
         else
         {
            Close(true);
            GlobalSceneManager.instance.ShowStart();
         }
    }

    private void OnNotificationsClick(GameObject btn)
    {
        WindowsManager.instance.ShowNotifications();
    }

    private void OnSyncClick(GameObject btn)
    {
        // Without a network connection the sync stops here and this window stays open.
        if (!Garmerel.Native.Crossplatform.DeviceInfo.IsNetworkAvailable())
        {
            WindowsManager.instance.ShowInfo(LocaleManager.instance.GetItem("window-alert-title"), LocaleManager.instance.GetItem("internet-alert"), null);
            return;
        }
        Action<TALTETRA.Request.ResponseStatus, string> syncCallback = (status, response) =>
        {
          WindowsManager.instance.HideLoading();

          // Failure is reported when the status is ERROR, when the body has no response object, or
          // when that object carries an error field; user data is left untouched in each case.
          if (status == TALTETRA.Request.ResponseStatus.ERROR)
          {
            WindowsManager.instance.ShowInfo(LocaleManager.instance.GetItem("window-error-title"), LocaleManager.instance.GetItem("sync-error"), null);
            return;
          }

          Newtonsoft.Json.Linq.JToken data = Newtonsoft.Json.Linq.JToken.Parse(response)["response"];
          if (data == null || data["error"] != null)
          {
            WindowsManager.instance.ShowInfo(LocaleManager.instance.GetItem("window-error-title"), LocaleManager.instance.GetItem("sync-error"), null);
            return;
          }

          // Server time is processed before the synced data is loaded and saved.
          ServerTimestampHandler.ProcessResponse(status, response);

            UserData.instance.Load(data["data"]);
            UserData.instance.Save();
            // The map is reloaded only after this info dialog closes, and only if the map scene is
            // current.
            WindowsManager.instance.ShowInfo(LocaleManager.instance.GetItem("sync-success-title"), LocaleManager.instance.GetItem("sync-success"), () =>
            {
             //updating energy
             if (GlobalSceneManager.instance.IsMapScene())
             {
               GlobalSceneManager.instance.ShowMapAccordingToContext(0);
             }
           });
        };
        
        // Loading is shown and this window closed before the request is sent; the callback hides
        // loading first on every path.
        WindowsManager.instance.ShowLoading();
        Close(false, true);
        TALTETRA.RequestSync.Default(SettingsManager.GetPlatform(), SettingsManager.GetId(), syncCallback);
    }

    private void OnLoginClick(GameObject btn)
    {
    // Both callback arguments are ignored; any success calls ShowMap(0, null).
    Action<bool, string> ok = (a, b) =>
    {
      GlobalSceneManager.instance.ShowMap(0, null);
    };

    WindowsManager.instance.ShowAuthorize(ok);
    }

    private void OnCloseClick(GameObject btn, bool isPressed)
    {
        if (isPressed)
        {
            Close(false, true);
        }
    }

    protected override void OnClosed()
    {
        // Play is resumed only inside a level scene; elsewhere closing has no extra effect here.
        if (GlobalSceneManager.instance.IsLevelScene())
        {
            PlayPanel.instance.Resume();
        }
    }

    private void UpdateMusicStatus()
    {
        bool isEnabled = AudioManager.instance.GetMusicEnabled();
        musicBtn.SetState(isEnabled);
    }

    private void UpdateSoundStatus()
    {
        bool isEnabled = AudioManager.instance.GetSoundEnabled();
        soundBtn.SetState(isEnabled);
    }

    private void UpdateOrientationStatus()
    {
        bool isEnabled = SettingsManager.IsOrientationLocked();
        Debug.Log("orientation: state is " + !isEnabled);
        // The switch shows the inverse of the lock: on means AutoRotation, off means locked.
        lockOrientationBtn.SetState(!isEnabled);
    }

    private void TurnOffAllSwitchableButtons()
    {
        changeProfileBtn.SetActive(false);
        syncBtn.SetActive(false);
        exitBtn.SetActive(false);
        loginBtn.SetActive(false);
    }

    private void UpdateUserPanel()
    {
        // In a level only the exit button shows. Outside a level, a synchronized profile gets
        // change-profile, sync and the avatar; otherwise only login shows.
        if (GlobalSceneManager.instance.IsLevelScene())
        {
            exitBtn.SetActive(true);
        }
        else
        {
            if (SettingsManager.IsSynchronized())
            {
                changeProfileBtn.SetActive(true);
                syncBtn.SetActive(true);

                userAvatar.url = UserData.instance.avatar;
                userAvatar.gameObject.SetActive(true);
            }
            else
            {
                loginBtn.SetActive(true);
            }
        }
    }

    private void OnGoogleTopClick (GameObject btn)
    {
        // Authenticates first if needed; on failure only a log line is written and no UI opens.
        if (!Social.localUser.authenticated)
        {
            Social.localUser.Authenticate((bool success) =>
            {
                if (success)
                {
                    Social.ShowLeaderboardUI();
                }
                else
                {
                    Debug.Log("Social error");
                }
            });       
        }
        else
        {
            Social.ShowLeaderboardUI();
        }
    }

    private void OnGoogleAchievementsClick(GameObject btn)
    {
        // Same flow as the leaderboard button, but it opens the achievements UI instead.
        if (!Social.localUser.authenticated)
        {
            Social.localUser.Authenticate((bool success) =>
            {
                if (success)
                {
                    Social.ShowAchievementsUI();
                }
                else
                {
                    Debug.Log("Social error");
                }
            });
        }
        else
        {
            Social.ShowAchievementsUI();
        }


    }

    private void OnAppErrorPress(GameObject btn)
    {
        Main.OpenSupportWebView();
    }

}
