/*
 * Lets the player choose between local progress and cloud progress, shown side by side in
 * landscape and portrait views. Start wires both views' click callbacks to the same handlers and
 * opens the window; Load fills the text and subscribes the buttons. Each choice runs inside a
 * try/catch so that CloseWindow still runs after a failure, which in turn finishes the cloud flow
 * with status None and drops its listeners.
 */
using UnityEngine;
using System;
using Garmerel;
using Garmerel.Native.Crossplatform;
using Garmerel.Native.Crossplatform.Cloud;

public class CloudWindowController : OrientableWindowController {

    [SerializeField] CloudWindowView landscapeView;
    [SerializeField] CloudWindowView portraitView;

    protected override void Start ()
    {
        base.Start();
        landscapeView.OnLocalSaveClick = OnLocalSaveClick;
        portraitView.OnLocalSaveClick = OnLocalSaveClick;

        landscapeView.OnCloudSaveClick = OnCloudSaveClick;
        portraitView.OnCloudSaveClick = OnCloudSaveClick;

        Open(true);
    }

    void OnLocalSaveClick()
    {
        try
        {
            // On the local platform, this button pushes local data to the cloud through the
            // scene's CloudDelegate. On other platforms it only resets the session id, which is
            // also reset when an exception occurs.
            if(SettingsManager.IsPlatform(PlatformLocal.name))
            {
                FindObjectOfType<CloudDelegate>().SaveToCloud("indikot_vk");
            }
            else
            {
                Main.instance.pfevents.sessionID = 0;
            }
        }
        catch(Exception ex)
        {
            Main.instance.pfevents.sessionID = 0;
            Debug.Log("Caught exception! Local save click failed: " + ex);
        }
        CloseWindow();
    }

    void OnCloudSaveClick()
    {
        try
        {
            FindObjectOfType<CloudDelegate>().SetLocalData();
            // Outside the local platform, choosing cloud data marks auth as synced and clears the
            // cloud money held by Load.
            if (!SettingsManager.IsPlatform(PlatformLocal.name))
	        {
		        UserData.instance.isCloudAuthSynced = true;
		        UserData.instance.cloudMoneyTmp = 0;
	        }
        }
        catch(Exception ex)
        {
            Debug.Log("Caught exception! Cloud save click failed: " + ex);
        }
        CloseWindow();
    }

    void CloseWindow()
    {
        Close(false, true);
        // The finish event is raised before the listeners are removed, so current subscribers
        // still receive the None status.
        CloudDelegate.InvokeOnFinish(CloudDelegate.ECloudStatusCode.None);
        CloudDelegate.RemoveAllListiners();
        
        if(GlobalSceneManager.instance.IsStartScene())
            WindowsManager.instance.ShowLoading();
    }

    /// <summary>
    /// Each array is indexed as [0] level and [1] money. cloudArgs[1] must parse as an int on
    /// non-local platforms, or int.Parse throws before any text is set.
    /// </summary>
    public void Load(string[] localArgs, string[] cloudArgs)
    {
        if(!SettingsManager.IsPlatform(PlatformLocal.name))
        {
            UserData.instance.cloudMoneyTmp = int.Parse(cloudArgs[1]);
        }

        landscapeView.InitConstText();
        landscapeView.SetText(localArgs[0], localArgs[1], cloudArgs[0], cloudArgs[1]);
        landscapeView.SetButtons();

        portraitView.InitConstText();
        portraitView.SetText(localArgs[0], localArgs[1], cloudArgs[0], cloudArgs[1]);
        portraitView.SetButtons();
    }
}
