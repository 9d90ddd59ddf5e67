/*
 * Fills one leaderboard slot with a player's name, avatar, score, cup and border sprites, and can
 * send that player a life with a wall notification. The stored user id decides behaviour: the
 * value "self" marks the local player, who gets a different name-symbol check and is never sent a
 * life.
 */
using UnityEngine;

public class ChampionPanelItemController : MonoBehaviour
{
    private const int inviteViralityType = 14;

    [SerializeField]
    private UILabel userName;

    [SerializeField]
    private DownloadTexTop userPhoto;

    [SerializeField]
    private UILabel points;

    [SerializeField]
    private UISprite cup;

    [SerializeField]
    private UISprite border;

    [SerializeField]
    private UIWidget userTexture;

    /// <summary>
    /// Must be set through SetUserId before SetName, because SetName picks its symbol check from
    /// this value.
    /// </summary>
    [SerializeField]
    private string _userId = string.Empty;

#region  SendLife
    private void OnSendLife(GameObject btn, bool isPressed)
    {
        // Acts only on press-down, and only while FriendsManager reports the request limit as not
        // exceeded.
        if(isPressed && !FriendsManager.CheckRequestLimitExceeded())
        {
            if( _userId == "self")
            {
                return;
            }
            TALTETRA.RequestVirality.GiveLife(_userId);
            // The same virality entry supplies the logged id and the wall message; the sex macro
            // is filled from the friend's platform data.
            var viralityLibItem = ViralityLibrary.instance.GetByType(inviteViralityType);
            LogTable.AddTransactionPlatformAction(viralityLibItem.id, true, UserData.instance.socialID, _userId, "send");
            string message = LocaleManager.instance.ReplaceMacrosItem(viralityLibItem.wallMessage, new[] { "{friend.sex:sex}", FriendsManager.GetBySocialId(_userId).PlatformSex });
	        UserData.IsOnVirality(delegate
                {
                PlatformCurrent.Notification(message, new[] { _userId }, "send_invite", null);
                });
        }
    }
#endregion
#region Set
    public void SetUserId(string userId)
    {
        _userId = userId;
    }

    public void SetName(string userName)
    {
        this.userName.text = userName;
        // The font refresh runs only when a LabelTranslator sits on the same object as the label.
        LabelTranslator namelabel = this.userName.gameObject.GetComponent<LabelTranslator>();
        if(namelabel != null) 
        {
            namelabel.FontChange();
        }
        if( _userId == "self")
        {
            this.userName.CheckYourNameHasNotSupportedSymbols();
        }
        else
        {
            this.userName.CheckFriendsNameHasNotSupportedSymbols();
        }
    }

    public void SetAvatar(string avatarUrl)
    {
        userPhoto.url = avatarUrl;
        userPhoto.gameObject.SetActive(true);
    }

    public void SetPoints(int userPoints)
    {
        points.text = userPoints.ToString();
    }

    public void SetCup(string spriteName)
    {
        cup.spriteName = spriteName;
    }

    public void SetBorder(string spriteName)
    {
        border.spriteName = spriteName;
    }
    #endregion
}
