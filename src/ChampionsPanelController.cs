/*
 * Shows the top three friends on a leaderboard and offers a send-all button that asks each listed
 * friend for a life. LoadAllItems fills the slots by place and collects every non-self user id
 * into a waiting list. That list decides whether the send-all button becomes clickable and who
 * receives requests and notifications when it is pressed. UserData.instance.FriendsRequestLife is
 * the shared record of friends already asked; it is checked before each send and extended on each
 * successful response.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ChampionsPanelController : MonoBehaviour, IAnimatedSocialPanel
{
    [SerializeField]
    private UIGrid grid;

    /// <summary>
    /// Number of leaderboard slots; LoadAllItems reads places 0 to MAX_ITEMS_COUNT - 1, matching
    /// the gold, silver and bronze branches in LoadItem.
    /// </summary>
    public static readonly int MAX_ITEMS_COUNT = 3;
    public const float waitingInterval = 0.06f;

    private const int inviteViralityType = 14;

    private List<ChampionPanelItemController> currentItemsList = new List<ChampionPanelItemController>();
    /// <summary>
    /// Ids of shown friends other than the local player, in place order; SendNotification walks
    /// this list by index.
    /// </summary>
    private readonly List<string> _waitSendUserId = new List<string>();

    private const string goldCupSprite = "ico_gold";
    private const string silverCupSprite = "ico_silver";
    private const string bronzeCupSprite = "ico_bronze";

    private const string goldBorderSprite = "avatar_03";
    private const string silverBorderSprite = "avatar_04";
    private const string bronseBorderSprite = "avatar_05";

    [SerializeField]
    private GameObject sendAllBtn;

    [SerializeField]
    private TweenPosition[] animatorsList;
    [SerializeField]
    private TweenPosition[] itemsList;
    [SerializeField]
    private bool isLandscape;
#region SendAll
    private void Awake()
    {
        // Every slot starts hidden; only slots that receive data in LoadItem are shown again, so a
        // missing place leaves its slot off.
        Array.ForEach(itemsList, delegate(TweenPosition f)
            {
                f.gameObject.SetActive(false);
            });

        SetSendAllBtnEnabled(false);
    }

    /// <summary>
    /// Sets the collider, then turns the object off and on so its components go through OnDisable
    /// and OnEnable again after the change; the button always ends up active, so callers that want
    /// it hidden deactivate it afterwards.
    /// </summary>
    private void SetSendAllBtnEnabled(bool value)
    {
        sendAllBtn.GetComponent<Collider>().enabled = value;
        sendAllBtn.SetActive(false);
        sendAllBtn.SetActive(true);
    }

    private void Start()
    {
        transform.localPosition = Vector3.zero;
        UIEventListener.Get(sendAllBtn).onClick += OnSendAllClick;
    }

    private void ActivateSendButton()
    {
        SetSendAllBtnEnabled(true);
    }
#endregion

    public void Animate()
    {
        StartCoroutine(AnimateCoroutine());
    }

    private IEnumerator AnimateCoroutine()
    {
        // Waits a frame before repositioning so freshly activated items are laid out, then another
        // frame so the new positions are in place before the tweens read them.
        yield return new WaitForEndOfFrame();
        grid.Reposition();
        
        yield return new WaitForEndOfFrame();
        Array.ForEach(animatorsList, delegate(TweenPosition f)
                                       {
                                           // Pins the tween's cross axis to the current position,
                                           // so it slides only along x in landscape and only along
                                           // y in portrait.
                                           if (isLandscape)
                                           {
                                               f.from.y = f.to.y = f.gameObject.transform.localPosition.y;
                                           }
                                           else
                                           {
                                               f.from.x = f.to.x = f.gameObject.transform.localPosition.x;
                                           }
											
                                           f.Restart();
                                       });
    }

    public void TurnGameObjectOn()
    {
        gameObject.SetActive(true);
        SetSendAllBtnEnabled(false);
        // When CheckFreebieRegisterDate returns false the button is hidden outright; otherwise it
        // stays unclickable until CheckNeedSendAllButton finds someone left to ask.
        if(UserDataManager.CheckFreebieRegisterDate())
        {
            this.InvokeAfterWaitFrame(CheckNeedSendAllButton, 1);
        }
        else
        {
            sendAllBtn.SetActive(false);
        }
    }

    public void TurnGameObjectOff()
    {
        StopAllCoroutines();
        gameObject.SetActive(false);
    }

    public void LoadAllItems(Dictionary<SocialFriendsTopPlayerData.Places, SocialFriendsTopPlayerData> playerDatasDictionary)
    {
        // Example: a dictionary with only places 0 and 2 fills the gold and bronze slots, and the
        // silver slot stays hidden from Awake.
        for (int itemNum = 0; itemNum < MAX_ITEMS_COUNT; itemNum++)
        {
            var itemPlace = (SocialFriendsTopPlayerData.Places)itemNum;
            if (playerDatasDictionary.ContainsKey(itemPlace))
            {
                LoadItem(itemNum, playerDatasDictionary[itemPlace].userID, playerDatasDictionary[itemPlace].isUserMobile, playerDatasDictionary[itemPlace].name, playerDatasDictionary[itemPlace].avatarURL, playerDatasDictionary[itemPlace].score);
            }
        }
    }

    private void CheckNeedSendAllButton()
    {
        // Enables the button after half a second as soon as one waiting friend has not yet been
        // asked; break keeps it from being scheduled more than once.
        foreach (var o in _waitSendUserId)
        {
            if (!UserData.instance.FriendsRequestLife.ContainsKey(o))
            {
                this.Invoke(0.5f, ActivateSendButton);
                break;
            }
        }
    }

    private void LoadItem(int currentNum, string userID, bool isUserMobile, string userName, string avatarUrl, int points)
    {

        itemsList[currentNum].gameObject.SetActive(true);

        ChampionPanelItemController controller;
        // An exception while filling the slot is logged with the line of its first stack frame and
        // the method returns, so that slot gets no cup, border or place in the waiting list.
        try
        {
            controller = itemsList[currentNum].GetComponent<ChampionPanelItemController>();
            currentItemsList.Add(controller);
            controller.SetUserId(userID);
            controller.SetName(userName);
            controller.SetAvatar(avatarUrl);
            controller.SetPoints(points);
        }
        catch (Exception ex)
        {
            System.Diagnostics.StackTrace st = new System.Diagnostics.StackTrace(ex, true);
            System.Diagnostics.StackFrame frame = st.GetFrame(0);
            int line = frame.GetFileLineNumber();
            Debug.LogError("Exception catched " + ex.Message + " on line " + line);
            
            return;
        }

        // Index 0 is gold, 1 is silver and every other index bronze.
        if(currentNum == 0)
        {
            controller.SetCup(goldCupSprite);
            controller.SetBorder(goldBorderSprite);
        }
        else if(currentNum == 1)
        {
            controller.SetCup(silverCupSprite);
            controller.SetBorder(silverBorderSprite);
        }
        else
        {
            controller.SetCup(bronzeCupSprite);
            controller.SetBorder(bronseBorderSprite);
        }

        // The local player is shown but never asked for a life.
        if(userID != "self")
        {
            _waitSendUserId.Add(userID);
        }
    }

    private void OnSendAllClick(GameObject btn)
    {
        if( _waitSendUserId != null)
        {
            var libItem = ViralityLibrary.instance.GetByType(inviteViralityType);
            foreach (var userId in _waitSendUserId)
            {
                // Friends already in FriendsRequestLife are skipped, so a second press does not
                // give or log again for them.
                if (!UserData.instance.FriendsRequestLife.ContainsKey(userId))
                {
                    LogTable.AddTransactionPlatformAction(libItem.id, true, UserData.instance.socialID, userId, "give");
                    TALTETRA.RequestVirality.GiveLife(userId);
                }
            }
	        // Notifications start from index 0 once IsOnVirality invokes the callback; the button
	        // is disabled first so it cannot be pressed again while they go out.
	        UserData.IsOnVirality(delegate
                                    {
                                        SetSendAllBtnEnabled(false);
                                        SendNotification(libItem);
                                    });
        }
    }

    private void SendNotification(ViralityLibItem libItem, int n = 0)
    {
        Debug.Log("SendNotification: "+n +"   "+_waitSendUserId.Count);
        // Records each successful friend as asked; any failed response re-enables the button so
        // the player can retry.
        var handler = new Action<List<SocialResponse>> (response =>
        {
            foreach (var item in response)
            {
                Debug.Log("SendNotification response: "+response);
                if (item.state == SocialResponseState.Success)
                {
                    UserData.instance.AddFriendsRequestLife(item.friendId);
                }else
                {
                    SetSendAllBtnEnabled(true);
                }

                // Moves through the waiting list one friend per response and stops at the last
                // index; example: with three waiting ids n goes 0, 1, 2, and the call for n = 2
                // sends nothing further.
                if (n < _waitSendUserId.Count - 1)
                {
                    n++;
                    SendNotification(libItem, n);
                }
            }
        });

        // On the vk platform each friend gets a separate notification, chained through the
        // handler; other platforms get one notification for all unasked friends.
        if(SettingsManager.IsPlatform("vk"))
        {
            if (!UserData.instance.FriendsRequestLife.ContainsKey(_waitSendUserId[n]))
            {
                string message = LocaleManager.instance.ReplaceMacrosItem(libItem.wallMessage, new[] {"{friend.fullname}", FriendsManager.GetBySocialId(_waitSendUserId[n]).FullName, "{friend.name}", FriendsManager.GetBySocialId(_waitSendUserId[n]).FirstName, "{friend.sex:sex}", FriendsManager.GetBySocialId(_waitSendUserId[n]).PlatformSex});
                PlatformCurrent.Notification(message, new[] { _waitSendUserId[n] }, "ask_life", handler);
            }
            else
            {
                // An already-asked friend is sent nothing, but the handler still runs with a
                // failed response so the chain moves to the next index; that failure also
                // re-enables the button.
                handler.Invoke(new List<SocialResponse>() { new SocialResponse() { state = SocialResponseState.Fail, friendId = string.Empty } });
            }
        }
        else
        {
            var friendsToSend = new List<string>();
            foreach (var o in _waitSendUserId )
            {
                if (!UserData.instance.FriendsRequestLife.ContainsKey(o))
                {
                    friendsToSend.Add(o);
                }
            }
            // The macros use the friend at index n (0 when reached from OnSendAllClick), while the
            // recipients are all of friendsToSend.
            string message = LocaleManager.instance.ReplaceMacrosItem(libItem.wallMessage, new[] {"{friend.fullname}", FriendsManager.GetBySocialId(_waitSendUserId[n]).FullName, "{friend.name}", FriendsManager.GetBySocialId(_waitSendUserId[n]).FirstName, "{friend.sex:sex}", FriendsManager.GetBySocialId(_waitSendUserId[n]).PlatformSex});
            PlatformCurrent.Notification(message, friendsToSend.ToArray(), "ask_life", delegate(List<SocialResponse> response)
            {
                foreach (var item in response)
                {
                    if (item.state == SocialResponseState.Success)
                    {
                        UserData.instance.AddFriendsRequestLife(item.friendId);
                    }else
                    {
                        SetSendAllBtnEnabled(true);
                    }
                }
            });
        }
    }
    
}
