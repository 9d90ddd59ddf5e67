/*
 * Holds the scene references for the post-loss window and gives the controller access to them.
 * AdditionalMovesWindowView sets the title and description and relays out the grid.
 * WindowPanelView is a label-and-button panel that can be filled and switched on.
 * WindowSocialPanelView shows the friend to ask, by name and avatar, or a no-friends message with
 * the default avatar.
 */
using UnityEngine;
using System;

[Serializable]
public class AdditionalMovesWindowView : MonoBehaviour
{
	[SerializeField]
	private UILabel titleLabel;
	[SerializeField]
	private UILabel descriptionLabel;
	[SerializeField]
	private UIGrid grid;
	[SerializeField]
	private GameObject closeBtn;
	[SerializeField]
	private WindowPanelView buyPanel;
	[SerializeField]
	private WindowPanelView glovePanel;
	[SerializeField]
	private WindowPanelView authPanel;
	[SerializeField]
	private WindowSocialPanelView askPanel;
	[SerializeField]
	private WindowPanelView adsPanel;
	[SerializeField]
	private WindowPanelView catbombPanel;
	[SerializeField]
	private WindowPanelView timerBombPanel;

	#region Properties
	public GameObject CloseBtn { get { return closeBtn; } }

	public WindowPanelView BuyPanel { get { return buyPanel; } }
	public WindowPanelView GlovePanel { get { return glovePanel; } }
	public WindowPanelView AuthPanel { get { return authPanel; } }
	public WindowSocialPanelView AskPanel { get { return askPanel; } }
	public WindowPanelView AdsPanel { get { return adsPanel; } }
	public WindowPanelView CatbombPanel { get { return catbombPanel; } }
	public WindowPanelView TimerBombPanel { get { return timerBombPanel; } }
	#endregion

	/// <summary>
	/// Defers through InvokeAfterWaitFrame, then repositions the grid and sets its background
	/// sprite height to the grid's widget bounds height, cut to an int. For example, bounds of
	/// 412.7 give 412.
	/// </summary>
	public void RepositionAndResize()
	{
        this.InvokeAfterWaitFrame((() => {
          grid.Reposition();
          grid.GetComponent<UISprite>().height =
            (int) NGUIMath.CalculateRelativeWidgetBounds(grid.transform).size.y;
        }));
	}

	public void SetTitleLabelText(string text)
	{
		titleLabel.text = text;
	}

	public void SetDescriptionLabelText(string text)
	{
		descriptionLabel.text = text;
	}

	public void SetDescriptionLabelSpacing(int space)
	{
		// Sets the vertical spacing between the description's lines.
		descriptionLabel.spacingY = space;
	}
}

[Serializable]
public class WindowPanelView
{
	[SerializeField]
	private GameObject panelObject;
	[SerializeField]
	private UILabel panelLabel;
	[SerializeField]
	private UILabel buttonLabel;
	[SerializeField]
	private GameObject buttonObject;

	#region Properties
	public GameObject ButtonObject { get { return buttonObject; } }
	public UILabel PanelLabel { get { return panelLabel; } }
	#endregion

	/// <summary>
	/// Sets the panel label and the button label; it does not show the panel.
	/// </summary>
	public void Load(string panelText, string buttonText)
	{
		panelLabel.text = panelText;
		buttonLabel.text = buttonText;
	}

	/// <summary>
	/// Shows the panel only; WindowPanelView has no matching hide.
	/// </summary>
	public void TurnOn()
	{
		panelObject.SetActive(true);
	}
}

[Serializable]
public class WindowSocialPanelView
{
	[SerializeField]
	private GameObject panelObject;
	[SerializeField]
	private GameObject buttonObject;
	[SerializeField]
	private UILabel FriendName;
	[SerializeField]
	private DownloadTexTop Avatar;

	#region Properties
	public GameObject ButtonObject { get { return buttonObject; } }
	#endregion

	/// <summary>
	/// Reads the friend chosen for invite from LevelScene.levelData. With none, it shows the
	/// no-friends text and the default avatar. The panel is shown in both cases.
	/// </summary>
	public void Load()
	{
		var friendForInvite = LevelScene.levelData.friendForInvite;
		if (friendForInvite != null)
		{
			FriendName.text = friendForInvite.FirstName + " " + friendForInvite.LastName;
			SetupFriendNameLabel();
			LoadAvatar(friendForInvite.AvatarUrl);
		}
		else
		{
			FriendName.text = LocaleManager.instance.GetItem("no-friends-panel-description");
			Avatar.GetComponent<UITexture>().mainTexture = Avatar.defaultAvatar;
			Avatar.gameObject.SetActive(true);
		}
		panelObject.SetActive(true);
	}

	private void SetupFriendNameLabel()
	{
		// LabelTranslator is optional on the name label; the unsupported-symbol check runs whether
		// or not it is present.
		var labelTranslator = FriendName.gameObject.GetComponent<LabelTranslator>();
		if (labelTranslator != null)
		{
			labelTranslator.FontChange();
		}
		FriendName.CheckFriendsNameHasNotSupportedSymbols();
	}

	private void LoadAvatar(string avatarUrl)
	{
		// Sets the avatar url while the object is inactive, then shows it.
		Avatar.gameObject.SetActive(false);
		Avatar.url = avatarUrl;
		Avatar.gameObject.SetActive(true);
	}

	public void TurnOff()
	{
		panelObject.SetActive(false);
	}
}
