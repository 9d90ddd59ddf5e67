/*
 * Drives one present list entry that owns two copies of the same view, one for landscape and one
 * for portrait, and pushes every setting to both so that a change of orientation shows the same
 * data. Start caches the two views, shows the copy that matches the current screen orientation and
 * subscribes to the parent OrientationController, whose events then toggle the copies; OnDestroy
 * unsubscribes. Each frame, Update recomputes the seconds left until expireTime and writes the
 * formatted countdown to both views. The public setters dereference the cached views, so they only
 * work once Start has run.
 */
using System;
using UnityEngine;

public class PresentsItemController : MonoBehaviour
{
	private const string ACTION_GIVE = "give";
	private const string ACTION_ASK = "ask";
	/// <summary>
	/// A giftType equal to "0" selects the boost icon and the gift labels; any other value,
	/// including an empty string, selects the life variants.
	/// </summary>
	private const string BOOST_TYPE_GIFT = "0";

	public string notificationID = string.Empty;
	public string friend_id = string.Empty;
	/// <summary>
	/// Absolute timestamp on the clock that PFExtension.GetTimestamp returns; set by
	/// SetTimeToExpire.
	/// </summary>
	public int expireTime;
	public bool timeExpired;
	public int viralityID;

	[SerializeField]
	private GameObject uiLandscape;

	[SerializeField]
	private GameObject uiPortrait;

	private PresentsItemView viewLandscape;
	private PresentsItemView viewPortrait;

	private void Start()
	{
		viewLandscape = uiLandscape.GetComponent<PresentsItemView>();
		viewPortrait = uiPortrait.GetComponent<PresentsItemView>();

		FirstCheckOrientation();

		OrientationController orientationController = gameObject.GetComponentInParent<OrientationController>();

		orientationController.ToLandscapeEvent += OnChangeOrientationToLandscape;
		orientationController.ToPortraitEvent += OnChangeOrientationToPortrait;
	}

	private void Update() 
	{
		// Example: an expireTime of 5000 and a timestamp of 4400 give 600 seconds left.
		int timeLeft = expireTime - PFExtensions.PFExtension.GetTimestamp();
		// The first frame that sees a negative value only sets the flag and skips the label
		// refresh; every other frame, later negative ones included, passes timeLeft to
		// SecondsToTime.
		if(timeLeft < 0 && !timeExpired)
		{
			timeExpired = true;
		}
		else
		{
			viewLandscape.SetLeftedGiftTime(PFExtensions.PFExtension.SecondsToTime(timeLeft));
			viewPortrait.SetLeftedGiftTime(PFExtensions.PFExtension.SecondsToTime(timeLeft));
		}
	}

	public void SetTimeToExpire(int creationTime, int serverTime, int viralityPeriod)
	{
		// The result depends only on creationTime and the global viralityLifetime: a creationTime
		// of 995 with a lifetime of 3600 gives an expireTime of 4595.
		int creation = creationTime + Controls.instance.viralityLifetime;
		expireTime = creation;
	}

	public void SetAvatar(string avatarUrl)
	{
		viewLandscape.SetUserAvatar(avatarUrl);
		viewPortrait.SetUserAvatar(avatarUrl);
	}

	public void SetSystemAvatar(Texture systemTex)
	{
		viewLandscape.SetSystemAvatar(systemTex);
		viewPortrait.SetSystemAvatar(systemTex);
	}

	public void SetSystemLabels()
	{
		viewLandscape.SetSystemLabels();
		viewPortrait.SetSystemLabels();
	}

	public void SetUserMessage()
	{
		viewLandscape.TurnOnUserMessage();
		viewPortrait.TurnOnUserMessage();
	}

	public void SetupButtonForSystem(string iconName, string giftType)
	{
		if(giftType == BOOST_TYPE_GIFT)
        {
            viewLandscape.SetIconForBoost(iconName);
            viewPortrait.SetIconForBoost(iconName);
        }
        else
        {
            viewLandscape.SetIconForLife();
            viewPortrait.SetIconForLife();
        }

	}

	public void SetDescription(string actionType, string giftType)
	{
		// An actionType other than "give" or "ask" matches no branch and leaves both description
		// labels unchanged.
		if(actionType == ACTION_GIVE && giftType == BOOST_TYPE_GIFT)
		{
			viewLandscape.SetLabelForGiveGift();
			viewPortrait.SetLabelForGiveGift();
		}
		else if(actionType == ACTION_GIVE && giftType != BOOST_TYPE_GIFT)
		{
			viewLandscape.SetLabelForGiveLife();
			viewPortrait.SetLabelForGiveLife();
		}
		else if(actionType == ACTION_ASK && giftType == BOOST_TYPE_GIFT)
		{
			viewLandscape.SetLabelForAskGift();
			viewPortrait.SetLabelForAskGift();
		}
		else if(actionType == ACTION_ASK && giftType != BOOST_TYPE_GIFT)
		{
			viewLandscape.SetLabelForAskLife();
			viewPortrait.SetLabelForAskLife();
		}
	}

	public void SetFriendNameLabel(string firstName, string lastName)
	{
		viewLandscape.SetFriendNameLabel(firstName, lastName);
		viewPortrait.SetFriendNameLabel(firstName, lastName);
	}

	private void FirstCheckOrientation()
	{
	    // Unknown and AutoRotation are treated as landscape; only the portrait orientations reach
	    // the default branch.
	    switch (Screen.orientation)
	    {
	        case ScreenOrientation.Unknown:
	        case ScreenOrientation.LandscapeLeft:
	        case ScreenOrientation.LandscapeRight:
	        case ScreenOrientation.AutoRotation:
	            OnChangeOrientationToLandscape(this, EventArgs.Empty);
	            break;
	        default:
	            OnChangeOrientationToPortrait(this, EventArgs.Empty);
	            break;
	    }
	}

	private void OnChangeOrientationToLandscape(object sender, EventArgs e)
	{
		uiLandscape.SetActive(true);
		uiPortrait.SetActive(false);
	}

	private void OnChangeOrientationToPortrait(object sender, EventArgs e)
	{
		uiLandscape.SetActive(false);
		uiPortrait.SetActive(true);
	}

	private void OnDestroy()
	{
		OrientationController orientationController = gameObject.GetComponentInParent<OrientationController>();
		// Start has no such check and needs the parent controller to exist.
		if(orientationController == null) {
			return;
		}

		orientationController.ToLandscapeEvent -= OnChangeOrientationToLandscape;
		orientationController.ToPortraitEvent -= OnChangeOrientationToPortrait;
	}
}
