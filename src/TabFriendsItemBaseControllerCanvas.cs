/*
 * Base for friend rows in a uGUI list. Awake hides the avatar and subscribes the subclass's Load
 * to the row's InfiniteItemNew load event, and subclasses call the helpers to set the avatar url,
 * name, social id and button state. The action button is shown only when
 * UserDataManager.CheckFreebieRegisterDate passes. It stays interactable only while this row's
 * social id is not in sendedSocialId.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public abstract class TabFriendsItemBaseControllerCanvas : MonoBehaviour {

	///
	/// Base tab friend item logic.
	/// 

	[SerializeField]
	private GameObject avatarIcon;
    [SerializeField]
	protected Text nameLabel;
    [SerializeField]
    protected string socialId;

    [SerializeField]
    protected bool InGame;

    [SerializeField]
    protected InfiniteItemNew itemBehavior;
    /// <summary>
    /// Kept per row instance and never cleared here, so a reused row still holds ids added earlier.
    /// </summary>
    protected List<string> sendedSocialId = new List<string>();

    private void Awake()
    {
        avatarIcon.gameObject.SetActive(false);
        itemBehavior = GetComponent<InfiniteItemNew>();
        // Every load of this row calls the subclass's Load with the row data.
        itemBehavior.loadProcess += Load;
    }
    protected abstract void Load(object data);

    protected void SetAvatar(string avatarUrl){
        avatarIcon.gameObject.SetActive(false);
        var script = avatarIcon.GetComponent<DownLoadTextureTopImage>();
		if(script != null){
            script.url = avatarUrl;
		}
		avatarIcon.gameObject.SetActive(true);
	}

	protected void SetName(string nameFriend) {
        nameLabel.text = nameFriend;
        LabelTranslator label = nameLabel.gameObject.GetComponent<LabelTranslator>();
        if (label != null) {
            // Fonts are refreshed after the text changes, but only when the label has a
            // LabelTranslator.
            label.FontChange();
        }
    }

    protected void SetSocialId(string uid)
    {
        this.socialId = uid;
    }

    protected void LoadButton(GameObject btn) {
        if (UserDataManager.CheckFreebieRegisterDate()) {
            // Must run after SetSocialId, since it checks the current socialId.
            SetButtonEnable(btn, !sendedSocialId.Contains(socialId));
        } else {
            btn.SetActive(false);
        }
   }

    protected void SetButtonEnable(GameObject btn, bool value) {
        if (btn == null) {
            return;
        }

        Button button = btn.GetComponent<Button>();
        if (button != null) {
            button.interactable = value;
        }
    }
}
