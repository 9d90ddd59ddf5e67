/*
 * Holds the no-lives window's buttons and labels and fills them from localized strings and user
 * state; the controller drives it. SetTimeLeft reschedules itself every second until the next life
 * arrives. SetButtonActivity only disables buttons and never enables one.
 */
using System;
using UnityEngine;
using UnityEngine.Serialization;

public class NoLivesWindowView : MonoBehaviour {
    [SerializeField]
    public GameObject closeBtn;

    [SerializeField]
	public GameObject buyBtn;

    [SerializeField]
	public GameObject socialBtn;
	
	[SerializeField]
	private UILabel buyLabel;

    [SerializeField]
	private UILabel buyCountLabel;

    [SerializeField]
	public GameObject 	watchBtn;

    [SerializeField]
	private UILabel	reduceTime;

    [SerializeField]
	private UILabel	timeLeftTimer;

    [SerializeField]
	private UILabel	mainTitle;

    public void SetMainTitleText() {
        mainTitle.text = LocaleManager.instance.GetItem("window-no-lives-title");
    }

    /// <summary>
    /// The text gets a plus sign in front, so "3" shows as "+3".
    /// </summary>
    public void SetBuyLabelText(String text) {
        buyLabel.text = "+" + text;
    }

    public void SetBuyCountLabelText(String text) {
		buyCountLabel.text = text;
        
    }

    public void SetReduceTimeLabel() {
        reduceTime.text = LocaleManager.instance.GetItem("nolives-speed-up-time");
    }

    /// <summary>
    /// This overload ignores the speed-up text and puts the given value into the "{value}"
    /// placeholder of a different localized template.
    /// </summary>
    public void SetReduceTimeLabel(String text) {
        reduceTime.text = LocaleManager.instance.GetItem("nolives-reduce-time");
        reduceTime.text = reduceTime.text.Replace("{value}", text);
    }

    /// <summary>
    /// The label is rebuilt from the "{time_left}" template and the method calls itself again after
    /// one second. When the remaining time reaches 0, the text changes to the full-lives string and
    /// button activity is re-checked, which stops the loop.
    /// </summary>
    public void SetTimeLeft() {

        String text = LocaleManager.instance.GetItem("nolives-time-left-timer");
        int timeLeft = UserData.instance.life.GetTimeToNextAutoIncrement();
        timeLeftTimer.text = text.Replace("{time_left}", PFExtensions.PFExtension.SecondsToTime(timeLeft, false, true));
        if (timeLeft == 0) {
            timeLeftTimer.text = LocaleManager.instance.GetItem("nolives-full");
            SetButtonActivity();
        } else {
            this.Invoke(1f, () => SetTimeLeft());
        }
    }

    /// <summary>
    /// Three separate checks can each only disable buttons. Full lives, or an active one-hour
    /// infinite-life buff, disables all three. No network disables social and watch. A paid player,
    /// level dot below 50, or a failed CanShowAdv disables watch.
    /// </summary>
    public void SetButtonActivity()
    {
        Boolean isLifeBuffActive = UserData.instance.buffs.ContainsKey(BuffLibrary.ID_INFINITY_LIFE_ONE_HOUR) && UserData.instance.IsInfinityLifeBuffActive(BuffLibrary.ID_INFINITY_LIFE_ONE_HOUR);

        if (UserData.instance.life.isFull || isLifeBuffActive) {
            buyBtn.GetComponent<UIButton>().isEnabled = false;
            socialBtn.GetComponent<UIButton>().isEnabled = false;
            watchBtn.GetComponent<UIButton>().isEnabled = false;
        }
        if (!Garmerel.Native.Crossplatform.DeviceInfo.IsNetworkAvailable())
        {
            socialBtn.GetComponent<UIButton>().isEnabled = false;
            watchBtn.GetComponent<UIButton>().isEnabled = false;
        }
        if (UserData.instance.paid || UserData.instance.CurrentUnlockedLevel.dotID < 50 || !this.CanShowAdv())
        {
            watchBtn.GetComponent<UIButton>().isEnabled = false;
        }
       
    }
    
    /// <summary>
    /// Unlike the controller's check of the same name, this one also requires the ad mediator to be
    /// ready at the moment of the call.
    /// </summary>
    Boolean CanShowAdv()
    {
        bool hasMediator = AdvertisementManager.Instance.CheckReadyFlag();
        return (UserData.instance.lastTimeLife + Controls.instance.advShowDeltaTimeForLifes) <= PFExtensions.PFExtension.GetTimestamp() && hasMediator;
    }
}
