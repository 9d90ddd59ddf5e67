/*
 * Follow-up window shown by RateAppController when the rating is not 5. Close and later record the
 * current time as the last rate prompt and close; write opens the support web view.
 */
using Garmerel.Native.Android;
using Debug = UnityEngine.Debug;
using UnityEngine;
using UnityEngine.UI;

public class SubmitController : WindowController
{
    [SerializeField]
    private GameObject closeBtn;
    [SerializeField]
    private GameObject laterBtn;
    [SerializeField]
    private GameObject writeBtn;

    protected override void Start() {
        base.Start();
        showHider = true;
        UIEventListener.Get(closeBtn).onPress += OnCloseClick;
        UIEventListener.Get(laterBtn).onPress += OnCloseClick;
        UIEventListener.Get(writeBtn).onPress += OnWriteClick;
        Open();
    }

    void OnCloseClick(GameObject btn, bool isPressed) {
        if (isPressed) {
            UserData.instance.lastShowRateApp = PFExtensions.PFExtension.GetTimestamp();
            Close();
        }
    }

    void OnWriteClick(GameObject btn, bool isPressed) {
        if (isPressed) {
            // The window stays open after opening the support view.
            Main.OpenSupportWebView();
        }
    }
}
