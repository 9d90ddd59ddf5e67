/*
 * Holds one orientation's feedback-ask buttons and shows the prize as "+N" from
 * Controls.feedbackPrizeCount, which is the amount WindowFeedbackSendController grants.
 */
using UnityEngine;

public class WindowFeedbackView : MonoBehaviour
{
    [SerializeField]
    private UILabel prizeLabel;
    [SerializeField]
    public GameObject CloseBtn;
    [SerializeField]
    public GameObject CancelBtn;
    [SerializeField]
    public GameObject OKBtn;

    // Use this for initialization
    void Start ()
    {
        prizeLabel.text = "+" + Controls.instance.feedbackPrizeCount;
    }
}
