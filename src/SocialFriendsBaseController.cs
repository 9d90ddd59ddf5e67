/*
 * Base for the friend-leaderboard controllers. On Start it shows the auth panel when the player is
 * not synchronized but online; otherwise it asks the server for the level's top players. An OK
 * reply is stored in topsResponse and the subclass's Show runs, unless the object was destroyed
 * first. GetPlaces turns that reply into at most the gold, silver and bronze slots, mixing friends
 * with the player's own best score, and ShowTopPanel hands them to the window controller.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using TALTETRA;
using static TALTETRA.Request;
using Garmerel.Native.Crossplatform;
using UnityEngine;

public abstract class SocialFriendsBaseController : MonoBehaviour
{
    [SerializeField]
    protected SocialFriendsWindowController windowController;

    /// <summary>
    /// Set in OnDestroy so that a late server reply does not drive UI on a destroyed object.
    /// </summary>
    private bool onDestroyed;

    protected string topsResponse = string.Empty;

    protected abstract void Show();
    protected abstract int GetLevelNumber();

    public virtual void Start() 
    {
        onDestroyed = false;
        // When not synchronized and offline this takes the else branch, but LoadTopPlayers does
        // nothing offline.
        if (SettingsManager.IsSynchronized() == false && DeviceInfo.IsNetworkAvailable()) 
        {
            windowController.SetAuthPanel();
        }
        else {
            LoadTopPlayers();
        }
    }

    private void LoadTopPlayers() 
    {
        if (DeviceInfo.IsNetworkAvailable()) 
        {
            RequestFriends.GetTop(GetLevelNumber().ToString(), OnTopGet);
        }
    }

    void OnTopGet(ResponseStatus status, string response) 
    {
        // A non-OK status is ignored, so topsResponse stays empty and Show is never called.
        if (status == ResponseStatus.OK && !onDestroyed) 
        {
            topsResponse = response;
            Show();
        }
    }

    protected void ShowTopPanel()
    {
        UserData.instance.InitializeViralityFriends(FriendsManager.nonAppFriendsList, FriendsManager.appFriendsList);
        Dictionary<SocialFriendsTopPlayerData.Places, SocialFriendsTopPlayerData> places = GetPlaces();
        // With no places the window is left on its current panel.
        if (places == null) 
        {
            return;
        }
        windowController.SetTopPanel();
        windowController.LoadAllItemsToTopPanel(places);
    }

    protected Dictionary<SocialFriendsTopPlayerData.Places, SocialFriendsTopPlayerData> GetPlaces() 
    {
        if (string.IsNullOrEmpty(topsResponse)) 
        {
            return null;
        }

        JArray data = null;
        JToken responseKey = JToken.Parse(topsResponse)["response"];
        if (responseKey != null && responseKey["error"] == null) 
        {
            data = (JArray)responseKey["data"];
        }
        if (data == null || data.Count == 0 ) 
        {
            return null;
        }

        // True when data has at least ChampionsPanelController.MAX_ITEMS_COUNT entries. Inside the
        // loop both branches place the player alike, so the flag only matters after the loop.
        bool lessThen5Players = data.Count >= ChampionsPanelController.MAX_ITEMS_COUNT;

        var stats = UserData.instance.levelStatistics.GetStatistics(GetLevelNumber());
        // The player's stored best score for this level, or 0 without statistics.
        int result = stats != null ? stats.bestScore : 0;

        SocialFriendsTopPlayerData.Places place = SocialFriendsTopPlayerData.Places.Gold;
        bool isSelfPlaced = false;
        Dictionary<SocialFriendsTopPlayerData.Places, SocialFriendsTopPlayerData> places = new Dictionary<SocialFriendsTopPlayerData.Places, SocialFriendsTopPlayerData>();
        foreach (JToken item in data) 
        {
            JObject jitem = (JObject)item; 
            string pid = (string)jitem.GetValue("pid");
            int point;
            int.TryParse((string)jitem.GetValue("point"), out point);
            // The player takes the slot before the first entry whose point is at most result, so
            // ties go to the player. Example: points 900, 500, 300 with result 600 and all friends
            // found gives a friend at 900 for Gold, you at 600 for Silver and a friend at 500 for
            // Bronze; 300 is dropped.
            if (result >= point && !isSelfPlaced && !lessThen5Players) 
            {
                places.Add(place, new SocialFriendsTopPlayerData(UserData.instance.firstName, result, LocaleManager.instance.GetItem("label-you"), UserData.instance.avatar, "self", true));
                isSelfPlaced = true;
                place++;
            }
            if (result >= point && lessThen5Players && !isSelfPlaced) 
            {
                places.Add(place, new SocialFriendsTopPlayerData(UserData.instance.firstName, result, LocaleManager.instance.GetItem("label-you"), UserData.instance.avatar, "self", true));
                isSelfPlaced = true;
                place++;
            }
            // Friends are added only while a medal slot is free. A pid that FriendsManager does
            // not know is skipped without using a slot.
            if (place <= SocialFriendsTopPlayerData.Places.Bronze) 
            {
                BaseFriendData friendData = FriendsManager.GetBySocialId(pid);
                if (friendData != null) 
                {
					// Entries must be FriendData; any other BaseFriendData makes fr null and the
					// next line throws.
					FriendData fr = friendData as FriendData;
                    places.Add(place, new SocialFriendsTopPlayerData(fr.FirstName, point, LocaleManager.instance.GetItem("label-your-friend"), fr.AvatarUrl, pid, fr.HasMobile));
                    place++;
                }
            }
        }
        // Appends the player after the listed friends if the player beat none of them, the flag is
        // false and the best score is positive.
        if (isSelfPlaced == false && lessThen5Players == false && result > 0) 
        {
            places.Add(place, new SocialFriendsTopPlayerData(UserData.instance.firstName, result, LocaleManager.instance.GetItem("label-you"), UserData.instance.avatar, "self", true));
        }
        // place still Gold means nothing was added, so callers get null instead of an empty
        // dictionary.
        if (place == SocialFriendsTopPlayerData.Places.Gold) 
        {
            return null;
        }
        return places;
    }

    private void OnDestroy() 
    {
        onDestroyed = true;
    }
}
