/*
 * Drives one row of a recycled friend list: the list calls Load with each row's data, and Load
 * picks the send or invite button state from the data's runtime type, then sets the name and
 * avatar. Clicks pass through a connection check to Send or Invite. Each first tests the shared
 * request limit, and if it is exceeded, disables every button tagged AllFriendBtn in the scene.
 * Otherwise a confirm dialog opens, and on OK a platform notification is sent under the loading
 * overlay, which the done callback hides. friendData is set by Load and read by the click
 * handlers, so Load must run before any click.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class AllFriendController : MonoBehaviour
{
	[SerializeField]
	private UILabel nameLabel;

	[SerializeField]
	private UITexture avatarIcon;

	[SerializeField]
	private GameObject sendButton;

	[SerializeField]
	private GameObject inviteButton;

	private BaseFriendData friendData;

	void Awake()
	{
		// The list pushes each row's data through this callback instead of the row fetching it.
		GetComponent<InfiniteItemBehavior>().loadProcess = new Action<object>(Load);
		// Kept inactive until SetAvatar supplies a URL.
		avatarIcon.gameObject.GetComponent<DownloadTexTop>().gameObject.SetActive(false);
	}

	private void Start()
	{
		UIEventListener.Get(this.sendButton).onClick += OnSendButtonClick;
		UIEventListener.Get(this.inviteButton).onClick += onInviteButtonClick;
	}

	public void Load(object data)
	{
		friendData = data as BaseFriendData;

		// Data of any other type leaves both buttons as the previously loaded data left them.
		if (friendData is FriendData)
		{
			inviteButton.SetActive(false);
			sendButton.SetActive(true);
			NguiHelper.setButtonEnabled(sendButton.GetComponent<UIButton>(), ((FriendData)(object)friendData).CanSendLife);
		}
		else if (friendData is SocialFriendData)
		{
			// Invite is shown disabled for ids already in the invite list, and enabled only if the
			// id is also absent from notAppInvites.
			if (!FriendsManager.GetInviteFriends().Contains(friendData.SocialId))
			{
				inviteButton.SetActive(true);
				NguiHelper.setButtonEnabled(inviteButton.GetComponent<UIButton>(), (UserData.instance.notAppInvites.IndexOf(friendData.SocialId) < 0));
				sendButton.SetActive(false);
			}
			else
			{
				inviteButton.SetActive(true);
				sendButton.SetActive(false);
				NguiHelper.setButtonEnabled(inviteButton.GetComponent<UIButton>(), false);
			}
		}

		// Load expects a BaseFriendData; anything else makes friendData null, and this line then
		// throws.
		SetName(friendData.FirstName + " " + friendData.LastName);
		SetAvatar(friendData.AvatarUrl);

		// This disables matching buttons across the whole scene, not only this row's.
		if (FriendsManager.CheckRequestLimitExceeded())
		{
			GameObject[] allFriendBtns = GameObject.FindGameObjectsWithTag("AllFriendBtn");
			foreach (GameObject fb in allFriendBtns)
			{
                NguiHelper.setButtonEnabled(fb.GetComponent<UIButton>(), false);
			}
		}
	}

	private void OnSendButtonClick(GameObject btn)
	{
		NetworkChecker.CheckConnection(Send);
	}

	private void Send()
	{
		if (FriendsManager.CheckRequestLimitExceeded())
		{
			GameObject[] allFriendBtns = GameObject.FindGameObjectsWithTag("AllFriendBtn");
			foreach (GameObject fb in allFriendBtns)
			{
                NguiHelper.setButtonEnabled(fb.GetComponent<UIButton>(), false);
			}
		}
		else
		{
			// The life is requested before the confirm dialog opens; the dialog's answer decides
			// whether the friend is notified, under the loading overlay.
			TALTETRA.RequestVirality.GiveLife(friendData.SocialId);

			ViralityLibItem viralityLibItem = ViralityLibrary.instance.GetByType(ViralityType.Invite);

			// These are cleared before the dialog opens, so cancelling leaves the button disabled,
			// and later Loads keep it off via CanSendLife.
			NguiHelper.setButtonEnabled(sendButton.GetComponent<UIButton>(), false);
			((FriendData)(object)friendData).CanSendLife = false;

			Action<bool> onConfirmClose = delegate (bool isOk)
			{
				if (isOk)
				{
					WindowsManager.instance.ShowLoading();
					PlatformCurrent.Notification(viralityLibItem.wallMessage, new string[] { friendData.SocialId }, string.Empty, OnSendNotificationDone);
				}
			};

			var text = LocaleManager.instance.GetItem("request-confirm");

			WindowsManager.instance.ShowConfirm(text.Replace("{text}", viralityLibItem.wallMessage), onConfirmClose);
		}
	}

	private void OnSendNotificationDone(List<SocialResponse> response)
	{
		WindowsManager.instance.HideLoading();
	}

	private void onInviteButtonClick(GameObject btn)
	{
		NetworkChecker.CheckConnection(Invite);
	}

	private void Invite()
	{
		if (FriendsManager.CheckRequestLimitExceeded())
		{
			GameObject[] allFriendBtns = GameObject.FindGameObjectsWithTag("AllFriendBtn");
			foreach (GameObject fb in allFriendBtns)
			{
                NguiHelper.setButtonEnabled(fb.GetComponent<UIButton>(), false);
			}
		}
		else
		{
			Action<bool> onConfirmClose = delegate (bool isOk)
			{
				if (isOk)
				{
					WindowsManager.instance.ShowLoading();
					PlatformCurrent.Notification(ViralityLibrary.instance.GetByType(ViralityType.Invite).wallMessage, new string[] { friendData.SocialId }, "send_invite", OnInviteNotificationDone);
					// Recording the id keeps this row's invite button disabled on later Loads (the
					// IndexOf test in Load).
					UserData.instance.notAppInvites.Add(friendData.SocialId);
					NguiHelper.setButtonEnabled(inviteButton.GetComponent<UIButton>(), false);
				}
			};

			var text = LocaleManager.instance.GetItem("invite-confirm");

			WindowsManager.instance.ShowConfirm(text, onConfirmClose);
		}
	}


	private void OnInviteNotificationDone(List<SocialResponse> response)
	{
		WindowsManager.instance.HideLoading();
	}


	public void SetName(string name)
	{
		nameLabel.text = name;

		// The font is refreshed only on labels that carry a translator.
		LabelTranslator labelTranslator = nameLabel.gameObject.GetComponent<LabelTranslator>();
		if (labelTranslator != null)
		{
			labelTranslator.FontChange();
		}

		LabelExtentions.CheckFriendsNameHasNotSupportedSymbols(nameLabel);
	}

	public void SetAvatar(string avatarUrl)
	{
		// The downloader is deactivated, given the URL, and reactivated, so it is re-enabled with
		// the new URL already set each time a recycled row reloads.
		avatarIcon.gameObject.GetComponent<DownloadTexTop>().gameObject.SetActive(false);
		avatarIcon.gameObject.GetComponent<DownloadTexTop>().url = avatarUrl;
		avatarIcon.gameObject.GetComponent<DownloadTexTop>().gameObject.SetActive(true);
	}
}
