/*
 * Shows one present entry: avatar, friend name, description, countdown, life or boost icon, and
 * the give or ask button caption. Each part is driven by a setter that activates, deactivates or
 * relabels child objects and reads its text from LocaleManager. The icon setters hide both button
 * captions, so the controller must call them before the label setters, which turn the matching
 * caption back on.
 */
using UnityEngine;

public class PresentsItemView : MonoBehaviour 
{
	[SerializeField]
	private GameObject avatarGameObject;
	[SerializeField]
	private UILabel descriptionLabel;
	[SerializeField]
	private UILabel timeLabel;
	[SerializeField]
	private UILabel nameLabel;
	[SerializeField]
	private GameObject systemMessageLabel;
	[SerializeField]
	private GameObject userMessageGameObject;
	[SerializeField]
	private GameObject lifeIconGameObject;
	[SerializeField]
	private GameObject boostIconGameObject;
	[SerializeField]
	private GameObject userMassegGiveButtonLabel;
	[SerializeField]
	private GameObject userMassegAskButtonLabel;

	public void SetUserAvatar(string avatarUrl)
	{
		// Deactivating and then reactivating fires OnDisable and OnEnable on the avatar's
		// components, so any work DownloadTexTop does on enable sees the new url.
		avatarGameObject.SetActive(false);
		avatarGameObject.GetComponent<DownloadTexTop>().url = avatarUrl;
		avatarGameObject.SetActive(true);
	}

	public void SetSystemAvatar(Texture systemTex)
	{
		// The downloader is disabled so that it cannot replace the fixed texture assigned below.
		avatarGameObject.GetComponent<DownloadTexTop>().enabled = false;
		avatarGameObject.GetComponent<UITexture>().mainTexture = systemTex;
	}

	public void TurnOnUserMessage()
	{
		systemMessageLabel.SetActive(false);
		userMessageGameObject.SetActive(true);
	}

	public void SetSystemLabels()
	{
		userMessageGameObject.SetActive(false);
		systemMessageLabel.SetActive(true);

		systemMessageLabel.GetComponent<UILabel>().text = LocaleManager.instance.GetItem("present-window-description-give-gift-web");
		userMassegGiveButtonLabel.SetActive(true);
        // For system presents the name label carries a localized title instead of a person's name.
        nameLabel.text = LocaleManager.instance.GetItem("present-window-title-give-gift-web");
        userMassegGiveButtonLabel.GetComponent<UILabel>().text = LocaleManager.instance.GetItem("present-window-button-give-gift-web");
	}

	public void SetIconForLife()
	{
		boostIconGameObject.SetActive(false);
		lifeIconGameObject.SetActive(true);

		userMassegGiveButtonLabel.SetActive(false);
		userMassegAskButtonLabel.SetActive(false);
	}

	public void SetIconForBoost(string iconName)
	{
        userMassegGiveButtonLabel.SetActive(false);
        userMassegAskButtonLabel.SetActive(false);

        lifeIconGameObject.SetActive(false);
		boostIconGameObject.SetActive(true);
		boostIconGameObject.GetComponent<UISprite>().spriteName = iconName;		
	}

	public void SetLabelForGiveGift()
	{
		userMassegGiveButtonLabel.SetActive(true);
		descriptionLabel.text = LocaleManager.instance.GetItem("present-window-description-give-gift");
		// Only this label setter hides the ask caption; the other three leave the opposite caption
		// as it was.
		userMassegAskButtonLabel.SetActive(false);
	}

	public void SetLabelForGiveLife()
	{
		userMassegGiveButtonLabel.SetActive(true);
		descriptionLabel.text = LocaleManager.instance.GetItem("present-window-description-give-life");
	}

	public void SetLabelForAskGift()
	{
		userMassegAskButtonLabel.SetActive(true);
		descriptionLabel.text = LocaleManager.instance.GetItem("present-window-description-ask-gift");
	}

	public void SetLabelForAskLife()
	{
		userMassegAskButtonLabel.SetActive(true);
		descriptionLabel.text = LocaleManager.instance.GetItem("present-window-description-ask-life");
	}

	public void SetLeftedGiftTime(string time)
	{
		timeLabel.text = time;
	}

	public void SetFriendNameLabel(string firstName, string lastName)
	{
		// A missing last name still leaves the joining space, so "X" and "" give "X ".
		nameLabel.text = firstName + " " + lastName;
	}
}
