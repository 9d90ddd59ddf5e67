/*
 * Runs the social sign-in dialog for two platforms and reports the outcome through the callbacks
 * given to Load. Each sign-in button checks the connection, shows loading and calls the platform's
 * SignIn with OnSignSuccess and OnSignFail. On success it may restore data from the cloud, then
 * fetches friends, hides loading, clears Main's saveBlock, closes and invokes the success
 * callback. On failure it hides loading, clears saveBlock and invokes the fail callback. The
 * Authorization tracking session started in Start is finished on success, failure or destroy.
 */
using UnityEngine;
using System;
using Assets.Game.Scripts.SocialNetworking.VK;
using Assets.Game.Scripts.SocialNetworking.OK;
using Garmerel.Native.Crossplatform;
using Garmerel.Native.Crossplatform.Cloud;

public class WindowAuthController : WindowController
{
  [SerializeField]
  private GameObject _vkAuthBtn;
  [SerializeField]
  private GameObject _okAuthBtn;
  [SerializeField]
  private GameObject _cancelBtn;

  /// <summary>
  /// All three callbacks are optional and stay null unless Load supplies them; each is null-checked
  /// before use.
  /// </summary>
  private Action _cancelCallback;
  private Action<bool, string> _successCallback;
  private Action<bool> _failCallback;

  protected override void Start()
  {
    base.Start();

    DebugLogger.StartTracking("Authorization");

    // Cleared here and set back to true only by OnSignSuccess.
    UserData.instance.isCloudChainInited = false;

    UIEventListener.Get(_vkAuthBtn).onClick += VkAuthClick;
    UIEventListener.Get(_okAuthBtn).onClick += OkAuthClick;
    UIEventListener.Get(_cancelBtn).onClick += CancelClick;
  }

  public void Load(Action<bool, string> successCallback = null, Action<bool> failCallback = null, Action cancelCallback = null)
  {
    _successCallback = successCallback;
    _failCallback = failCallback;
    _cancelCallback = cancelCallback;
  }

  private void VkAuthClick(GameObject btn)
  {
    NetworkChecker.CheckConnection(SocialVkLogin);
  }

  void SocialVkLogin()
  {
    WindowsManager.instance.ShowLoading();
    Assets.Game.Scripts.SocialNetworking.VK.PlatformVK.Instance.SignIn(OnSignSuccess, OnSignFail);
  }

  private void OkAuthClick(GameObject btn)
  {
    NetworkChecker.CheckConnection(SocialOkLogin);
  }

  void SocialOkLogin()
  {
    DebugLogger.StepTracking("Authorization", "WindowAuthController.ShowLoading");
    WindowsManager.instance.ShowLoading();
    // The OK platform is logged out before signing in again; the VK path skips this step.
    PlatformOK.Instance.ForceLogOut();
    PlatformOK.Instance.SignIn(OnSignSuccess, OnSignFail);
  }

  private void OnSignSuccess(bool profileChange, string platform)
  {
    DebugLogger.StepTracking("Authorization", $"WindowAuthController.OnSignSuccess: profileChange {profileChange}, platform {platform}");

    Action<CloudDelegate.ECloudStatusCode> finishSignIn = (status) =>
    {
      DebugLogger.StepTracking("Authorization", $"WindowAuthController.OnSignSuccess: finishSign, profileChange {profileChange}, platform {platform}");

      Action onFriendsGet = () =>
      {
        DebugLogger.StepTracking("Authorization", $"WindowAuthController.OnSignSuccess: onFriendsGet, profileChange {profileChange}, platform {platform}");
        
        // Loading is hidden here only outside the start scene.
        if (!GlobalSceneManager.instance.IsStartScene())
        {
            WindowsManager.instance.HideLoading();
        }

        Main.instance.saveBlock = false;
        Close(false, true);

        if (_successCallback != null)
        {
          _successCallback(profileChange, platform);
        }
      };

      FriendsManager.Get(true, onFriendsGet);
    };

    string logString = string.Format("=== OnSignInSuccess. Platform: {0}; authSynced: {1}", 
                                     SettingsManager.GetPlatform(), UserData.instance.isCloudAuthSynced);
    Debug.Log(logString);

    // Cloud data is loaded only for a non-local platform whose cloud auth is not yet synced, and
    // the rest of sign-in then waits for CloudDelegate.OnFinish. Otherwise sign-in continues at
    // once with status None.
    if (!SettingsManager.IsPlatform(PlatformLocal.name) && !UserData.instance.isCloudAuthSynced)
    {
      CloudDelegate.OnFinish += finishSignIn.Invoke;
      // The cloud key is a fixed prefix followed by the user's social id.
      FindObjectOfType<CloudDelegate>().LoadFromCloud("indikot_vk" + UserData.instance.socialID);
    }
    else
    {
      finishSignIn.Invoke(CloudDelegate.ECloudStatusCode.None);
    }

    // Set as soon as the cloud load has been started, whether or not it has finished.
    UserData.instance.isCloudChainInited = true;
    Debug.Log("=== isCloudChainInited set to " + UserData.instance.isCloudChainInited);

    DebugLogger.FinishTracking("Authorization");
  }

  private void OnSignFail(bool isSyncError)
  {
    DebugLogger.StepTracking("Authorization", $"WindowAuthController.OnSignFail: isSyncError {isSyncError}");

    Debug.Log("Failure to sign in");
    WindowsManager.instance.HideLoading();

    Main.instance.saveBlock = false;
    // The window is not closed on failure, so another platform can be chosen.
    if (_failCallback != null)
    {
      _failCallback(isSyncError);
    }

    DebugLogger.FinishTracking("Authorization");
  }

  private void CancelClick(GameObject btn)
  {
    if (_cancelCallback != null)
    {
      _cancelCallback();
    }
    // The cancel callback runs before the window closes.
    Close(false, true);
  }

  private void OnDestroy()
  {
    DebugLogger.FinishTracking("Authorization");
  }
}
