/*
 * One entry in a list of gifts and requests between players. It shows the sender's avatar, an
 * action label, a system or user icon and message, and a countdown to the entry's expiry. Callers
 * fill it through the Set methods, and Update then redraws the remaining time every frame from
 * expireTime.
 */
using PFExtensions;
using UnityEngine;

public class PresentsController : MonoBehaviour {

	[SerializeField] private
		GameObject avatarIconGO;
	
	[SerializeField] private
		UILabel actionLabel;

	[SerializeField] private
		UISprite presentSprite;

	[SerializeField] private
		UILabel presentTime;

	[SerializeField] private
		UILabel systemMessage;

	[SerializeField] private
		GameObject userMessageGO;

	[SerializeField] private
		GameObject iconFromUser;

	[SerializeField] private
		GameObject iconFromSystem;

	/// <summary>
	/// Expiry moment on the same clock as PFExtension.GetTimestamp; it is set by SetTimeToExpire.
	/// </summary>
	public int expireTime;
	/// <summary>
	/// Becomes true on the first frame that finds the entry past its expiry.
	/// </summary>
	public bool timeExpired = false;
	public int viralityID;

	public string notificationID = string.Empty;
	public string friend_id = string.Empty;

	private const string ACTION_GIVE = "give";
	private const string ACTION_ASK = "ask";
	/// <summary>
	/// Sender type value that marks a message from the game itself rather than from a player.
	/// </summary>
	private const string SYSTEM_USER = "0";

	public void SetAvatar(string avatarUrl)
	{
		// Switching the object off and on around the url change makes its components go through
		// OnDisable and OnEnable with the new url.
		avatarIconGO.SetActive (false);
		avatarIconGO.GetComponent<DownloadTexture>().url = avatarUrl;
		avatarIconGO.SetActive (true);
	}
	
	public void SetSystemAvatar(Texture systemTex)
	{
		// Acts only while downloading is still enabled; once it is disabled and the texture is
		// set, later calls do nothing.
		if (avatarIconGO.GetComponent<DownloadTexture> ().enabled == true) 
		{
			avatarIconGO.GetComponent<DownloadTexture>().enabled = false;
			avatarIconGO.GetComponent<UITexture>().mainTexture = systemTex;
		}
	}

	public void SetSystemMessage(string message)
	{
		// Shows the system text in place of the user message block, and CheckSystemMessage undoes
		// this. A second call while the text is shown keeps the first text.
		if (systemMessage.enabled == false) 
		{
			userMessageGO.SetActive(false);

			systemMessage.text = message;
			systemMessage.enabled = true;
		}
	}

	public void CheckSystemMessage()
	{
		if (systemMessage.enabled == true) 
		{
			systemMessage.enabled = false;
			userMessageGO.SetActive(true);
		}
	}

	public void SetPresentSprite(UISprite sprite)
	{
		this.presentSprite = sprite;
	}

	public void SetPresentLabel(string label)
	{
		// Any value other than give or ask leaves the label unchanged.
		if (label == ACTION_GIVE)
		{
			actionLabel.text = LocaleManager.instance.GetItem("sent-by");
		}
		else if (label == ACTION_ASK)
		{
			actionLabel.text = LocaleManager.instance.GetItem("requested-by");
		}
	}

	public void SetPresentIcon(string iconName, string type)
	{
		// For the system sender, the icon sprite is set by name. For a player, the user icon is
		// shown and iconName is not used.
		if (type == SYSTEM_USER)
		{
			iconFromUser.SetActive(false);
			iconFromSystem.SetActive(true);
			iconFromSystem.GetComponent<UISprite>().spriteName = iconName;
		}
		else
		{
			iconFromSystem.SetActive(false);
			iconFromUser.SetActive(true);
		}
	}

	private void SetPresentTime(string time)
	{
		presentTime.text = time;
	}

	void Update()
	{
		// Seconds left: for example, expireTime 1000 and timestamp 940 give 60, which
		// SecondsToTime formats for the label.
		int timespan = this.expireTime - PFExtension.GetTimestamp();

		// The first frame that finds the time past expiry sets the flag instead of updating the
		// label.
		if (timespan < 0 && timeExpired == false)
		{
			timeExpired = true;
		}
		else
		{
			SetPresentTime(PFExtension.SecondsToTime(timespan, true, true, true));
		}
	}

	public void SetTimeToExpire(int creationTime, int serverTime, int viralityPeriod)
	{
		// Expiry is the creation time plus the global virality lifetime: for example, 5000 + 86400
		// = 91400.
		int t =creationTime + Controls.instance.viralityLifetime;
		expireTime = t;
	}
}
