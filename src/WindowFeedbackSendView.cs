/*
 * Prepares the feedback input. Its placeholder uses the same localized text that
 * WindowFeedbackSendController rejects as input, and the field gets focus without its text being
 * selected.
 */
using UnityEngine;

public class WindowFeedbackSendView : MonoBehaviour
{
    UILabel sendLabel;

    [SerializeField]
    public GameObject CloseBtn;
    [SerializeField]
    public GameObject OKBtn;
    [SerializeField]
    private UIInput uiInput;

    // Use this for initialization
    void Start ()
    {
        uiInput.defaultText = LocaleManager.instance.GetItem("window-feedback-send-sendText");
        uiInput.selectAllTextOnFocus = false;
        uiInput.isSelected = true;
    }
}
