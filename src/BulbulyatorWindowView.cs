/*
 * Holds one orientation's task buttons and goal label, and switches each button between three
 * looks: available, disabled, and done with a tick. The controller reads the buttons through the
 * properties to attach click handlers. It calls the Set methods on both orientation views so they
 * stay in step.
 */
using UnityEngine;

public class BulbulyatorWindowView : MonoBehaviour {

	[SerializeField]
	private GameObject authBtn;
	[SerializeField]
	private GameObject rateBtn;
	[SerializeField]
	private GameObject shareBtn;
	[SerializeField]
	private GameObject rewardBtn;
	[SerializeField]
	private UILabel goalLabel;

	public GameObject AuthBtn{ get { return authBtn; } }
	public GameObject RateBtn{ get { return rateBtn; } }
	public GameObject ShareBtn{ get { return shareBtn; } }
	public GameObject RewardBtn{ get { return rewardBtn; } }

	public void SetAuthAvailable(bool available)
	{
		SetTaskAvailable(authBtn, available);
	}

	public void SetRateAvailable(bool available)
	{
		SetTaskAvailable(rateBtn, available);
	}

	public void SetShareAvailable(bool available)
	{
		SetTaskAvailable(shareBtn, available);
	}

	public void SetRewardAvailable(bool available)
	{
		SetTaskAvailable(rewardBtn, available);
	}

	public void SetGoalLabel(string text)
	{
		goalLabel.text = text;
	}

	public void SetAuthDone()
	{
		SetTaskDone(authBtn);
	}

	public void SetRateDone()
	{
		SetTaskDone(rateBtn);
	}

	public void SetShareDone()
	{
		SetTaskDone(shareBtn);
	}

	/// <summary>
	/// Available means the Normal state with the collider on. Unavailable means Disabled with the
	/// collider off, so clicks no longer reach the button.
	/// </summary>
	private void SetTaskAvailable(GameObject taskButton, bool available)
	{
		taskButton.GetComponent<UIButton>().SetState((available ? UIButtonColor.State.Normal : UIButtonColor.State.Disabled), true);
		taskButton.GetComponent<Collider>().enabled = available;
	}

	/// <summary>
	/// Done means Disabled plus a visible tick. The button's first child must have a direct child
	/// named Tick, or Find returns null and the call throws.
	/// </summary>
	private void SetTaskDone(GameObject taskButton)
	{
		taskButton.GetComponent<UIButton>().SetState(UIButtonColor.State.Disabled, true);
		taskButton.transform.GetChild(0).Find("Tick").gameObject.SetActive(true);
		taskButton.GetComponent<Collider>().enabled = false;
	}
}
