/*
 * Drives one boost button in the level's boost bar. It shows the icon for the boost's type and the
 * player's owned count. When the player owns none, it can show a plus marker that offers the
 * boost. Load wires the button click to a callback from the owner, which BoostsPanelController
 * uses to select the boost. When the VK_AND send-time check holds the offer back, Update polls
 * until that check passes and then reruns UpdateCount.
 */
using UnityEngine;
using System;
using PFExtensions;

public class BoostItemController : MonoBehaviour
{
    public BoostLibItem boostData { get; private set; }

    [SerializeField]
    private UILabel countLabel;
    [SerializeField]
    private UISprite icon;
    [SerializeField]
    private UISprite background;
    [SerializeField]
    private GameObject plus;
    [SerializeField]
    private GameObject countBg;
    [SerializeField]
    private GameObject buttonObject;

    /// <summary>
    /// Owned count cached by UpdateCount; it is 0 when the player's boosts dictionary has no entry
    /// for this id.
    /// </summary>
    int playerCount = 0;
    public int PlayerCount
    {
        get
        {
            return playerCount;
        }
    }
    Action<BoostItemController> clickCallback;

    /// <summary>
    /// True only while UpdateCount has hidden the offer for the VK_AND timing check; every
    /// UpdateCount call clears it first.
    /// </summary>
    bool needCheckViralityBlock = false;

    public void Load(BoostLibItem data, Action<BoostItemController> callback)
    {
        needCheckViralityBlock = false;

        this.boostData = data;
        this.clickCallback = callback;

        UIEventListener.Get(buttonObject).onClick += new UIEventListener.VoidDelegate(OnClickBoost);

        LoadIcon();
        UpdateCount();
    }

    void Update()
    {
        // Uses the same 86400 threshold as UpdateCount, so the recheck fires as soon as that
        // branch would no longer be taken.
        if (needCheckViralityBlock && PFExtension.GetTimestamp() - UserData.instance.ViralityLastSend >= 86400)
        {
            UpdateCount();
        }
    }

    public void RepositionDownByHalfHeight()
    {
        buttonObject.transform.localPosition = new Vector3(0f, (-background.height / 2));
    }

    void LoadIcon()
    {
        icon.spriteName = GetSpriteNameForBoost();
    }

    string GetSpriteNameForBoost()
    {
        // The first matching flag wins; an unmatched type is logged and gets string.Empty as its
        // sprite name.
        if (boostData.isWhip) return "item_04_256x256";
        if (boostData.isPaw) return "item_10_256x256";
        if (boostData.isCoin) return "item_09_256x256";
        if (boostData.isLineTransformer) return "item_07_256x256";
        if (boostData.isAddTurnBoost) return "item_02_256x256";
        if (boostData.isFreezeTimeBoost) return "item_05_256x256";
        if (boostData.isCancelTurn) return "item_19_256x256";
        if (boostData.isFluger) return "item_27_256x256";
        if (boostData.isShovel) return "item_28_256x256";
        if (boostData.isBroom) return "item_31_256x256";
        Debug.Log("Boost type not found: id = " + boostData.id + "; title = " + boostData.title);
        return string.Empty;
    }

    public void UpdateCount()
    {
        needCheckViralityBlock = false;

        playerCount = UserData.instance.boosts.ContainsKey(boostData.id) ? UserData.instance.boosts[boostData.id] : 0;
        plus.SetActive(false);

        if (playerCount == 0)
        {
			countLabel.gameObject.SetActive(false);
			// The offer shows only if the level has friends to invite, no boost has been asked for
			// yet, and the registration-date check passes.
			if (LevelScene.levelData.HasFriendsForInvite && !LevelScene.levelData.boostAsked && UserDataManager.CheckFreebieRegisterDate())
			{
				if (Main.instance.pfevents.BuildName() == PFEvents.VK_AND && PFExtension.GetTimestamp() - UserData.instance.ViralityLastSend < 86400)
				{	
					countBg.SetActive(false);
					// Hides the offer and lets Update poll until the threshold is reached.
					needCheckViralityBlock = true;
				}
				else
				{
					countBg.SetActive(true);
					plus.SetActive(true);
				}
			}
			else
			{
				countBg.SetActive(false);
			}
        }
        else
        {
            countLabel.text = playerCount.ToString();
			countLabel.gameObject.SetActive(true);
            countBg.SetActive(true);
        }
    }

    public void TurnOffPresentIcon()
    {
        plus.SetActive(false);
    }

    void OnClickBoost(GameObject btn)
    {
        // While a smart boost is shown but not flashing, clicks are ignored.
        if (PlayPanel.instance.isSmartBoostShowing && !PlayPanel.instance.isSmartBoostFlashing) return;
        if (clickCallback != null)
        {
            clickCallback.Invoke(this);
        }
    }

    public void SetActive(bool isActive)
    {
        // Selection is shown through the button's color state: true sets Disabled and false sets
        // Normal.
        if (isActive)
            buttonObject.GetComponent<PFUIButtonColor>().SetState(UIButtonColor.State.Disabled, true);
        else
            buttonObject.GetComponent<PFUIButtonColor>().SetState(UIButtonColor.State.Normal, true); 
    }
}
