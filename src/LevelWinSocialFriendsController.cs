/*
 * Fills the win window's friend panels from the level's top response and decides how the win is
 * presented. If the current score is best among friends, it shows the first-place overlay with
 * gold, silver and bronze slots. Otherwise, when online, it asks the server whether a friend was
 * outrun by score, and if the list is empty, asks FriendsManager for a friend outrun by level. The
 * outcome flags and outrunFriendId are kept in fields so that a later ShareWithFriends can pick
 * the matching wall post template.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using TALTETRA;
using static TALTETRA.Request;
using Garmerel.Native.Crossplatform;
using UnityEngine;

public class LevelWinSocialFriendsController : SocialFriendsBaseController
{
    [SerializeField]
    private LevelWinFadingPartController fadingController;
    [SerializeField] Transform bestPanel;
    [SerializeField] Transform scoreOutrunPanel;
    [SerializeField] Transform levelOutrunPanel;
    [SerializeField] LevelWinLevelIdController _fadingPartLevelId;

    /// <summary>
    /// Set by ShowResult, OnScoreOutrunGet and checkOutranByLevel. ShareWithFriends tests them in
    /// declaration order, so first place wins over either outrun.
    /// </summary>
    private bool isFirstPlace;
    private bool isOutranFriendByScore;
    private bool isOutranFriendByLevel;
    private LevelData _levelData;
    private string wallPicture;

    /// <summary>
    /// Filled by GetDataForFriend(JToken) or checkOutranByLevel. Outrun posts use it both as the
    /// wall target and to look up the friend's first name.
    /// </summary>
    private string outrunFriendId = string.Empty;

    /// <summary>
    /// Caches the window's LevelData on first read. windowController must be a
    /// LevelWinWindowController, otherwise the as cast gives null and this getter throws.
    /// </summary>
    private LevelData levelData 
    {
        get 
        {
            if (_levelData == null) 
            {
                _levelData = (windowController as LevelWinWindowController).LevelData;
            }
            return _levelData;
        }
    }

    protected override int GetLevelNumber() 
    {
        return levelData.levelLib.id;
    }

    #region implemented abstract members of SocialFriendsBaseController

    /// <summary>
    /// Called by the base class once the top response has been stored in topsResponse.
    /// </summary>
    protected override void Show()
    {
        ShowTopPanel();
        ShowResult();
    }

    #endregion

    void ShowResult() 
    {
        // Parses topsResponse the same way GetPlaces does. An empty response, an error key, or
        // missing or empty data ends here with no overlay shown.
        if (string.IsNullOrEmpty(topsResponse)) 
        {
            return;
        }
        JArray data = null;
        JToken responseKey = JToken.Parse(topsResponse)["response"];
        if (responseKey != null && responseKey["error"] == null) 
        {
            data = (JArray)responseKey["data"];
        }
        if (data == null || data.Count == 0 ) 
        {
            return;
        }

        // Uses the score of the level just won, not the stored best score. A non-null token means
        // the player is first.
        JToken response = FriendsManager.CheckIfBestOnLevel(levelData.score, data);
        isFirstPlace = response != null;

        // The level id label is loaded before the branch, so it is set even if no overlay appears.
        _fadingPartLevelId.LoadLevelId();
        if (isFirstPlace) 
        {
            fadingController.ShowFirstPlace();
            // If GetPlaces returns null the medal slots keep their default state. Otherwise any
            // medal missing from the dictionary has its slot hidden.
            var places = GetPlaces();
            if (places != null) 
            {
                if (places.ContainsKey(SocialFriendsTopPlayerData.Places.Gold)) 
                {
                    LoadDataToFadingPart(bestPanel, "Gold", places[SocialFriendsTopPlayerData.Places.Gold]);
                }
                else 
                {
                    bestPanel.Find("Gold").gameObject.SetActive(false);
                }
                if (places.ContainsKey(SocialFriendsTopPlayerData.Places.Silver)) 
                {
                    LoadDataToFadingPart(bestPanel, "Silver", places[SocialFriendsTopPlayerData.Places.Silver]);
                }
                else 
                {
                    bestPanel.Find("Silver").gameObject.SetActive(false);
                }
                if (places.ContainsKey(SocialFriendsTopPlayerData.Places.Bronze)) 
                {
                    LoadDataToFadingPart(bestPanel, "Bronze", places[SocialFriendsTopPlayerData.Places.Bronze]);
                }
                else 
                {
                    bestPanel.Find("Bronze").gameObject.SetActive(false);
                }
            }
        }
        else if (DeviceInfo.IsNetworkAvailable()) 
        {
            // Reached only when not first place. The answer arrives asynchronously in
            // OnScoreOutrunGet.
            RequestFriends.GetOutrun(levelData.levelLib.id, levelData.score, OnScoreOutrunGet);
        }
    }

    /// <summary>
    /// The player's own entry uses the current level score, with an empty user id and the mobile
    /// flag false.
    /// </summary>
    private SocialFriendsTopPlayerData GetDataForYourself() 
    {
        return new SocialFriendsTopPlayerData(UserData.instance.firstName, levelData.score, LocaleManager.instance.GetItem("label-you"), UserData.instance.avatar, string.Empty, false);
    }

    /// <summary>
    /// Reads pid and point from the outrun data and records pid in outrunFriendId as a side effect.
    /// An unparsable point becomes 0 through TryParse, and GetBySocialId must find the friend or
    /// the property reads throw.
    /// </summary>
    private SocialFriendsTopPlayerData GetDataForFriend(JToken data) 
    {
        int bestScore;
        int.TryParse((string)data["point"], out bestScore);
        string pid = (string)data["pid"];
        outrunFriendId = pid;
        BaseFriendData bestFriendData = FriendsManager.GetBySocialId(pid);
        return new SocialFriendsTopPlayerData(bestFriendData.FirstName, bestScore,
            LocaleManager.instance.GetItem("label-your-friend"), bestFriendData.AvatarUrl, string.Empty, false);
    }

    private SocialFriendsTopPlayerData GetDataForFriend(BaseFriendData bestFriendData) 
    {
        // The level-outrun panel has no score to show, so the friend's score is always 0.
        int bestScore = 0;
        return new SocialFriendsTopPlayerData(bestFriendData.FirstName, bestScore,
            LocaleManager.instance.GetItem("label-your-friend"), bestFriendData.AvatarUrl, string.Empty, false);
    }

    /// <summary>
    /// Expects a child named after place that has Score and Avatar/Photo children. The Name child
    /// is optional and skipped when absent. The avatar URL is set before the photo object is
    /// activated.
    /// </summary>
    private void LoadDataToFadingPart(Transform panelTransform, string place, SocialFriendsTopPlayerData playerData) 
    {
        Transform child = panelTransform.Find(place);
        Transform lastNameLbl = child.Find("Name");
        if (lastNameLbl != null) 
        {
            UILabel nameLabel = lastNameLbl.GetComponent<UILabel>();
            nameLabel.text = playerData.name;
            LabelTranslator labelTranslator = nameLabel.gameObject.GetComponent<LabelTranslator>();
            if(labelTranslator != null)
            {
                labelTranslator.FontChange();
            }
            nameLabel.CheckTextHasNotSupportedSymbols(playerData.youOrFriendText);
        }

        UILabel scoreLbl = child.Find("Score").GetComponent<UILabel>();
        scoreLbl.text = playerData.score.ToString();

        DownloadTexTop photoDownloader = child.Find("Avatar").Find("Photo").GetComponent<DownloadTexTop>();
        photoDownloader.url = playerData.avatarURL;
        photoDownloader.gameObject.SetActive(true);
    }

    private void OnScoreOutrunGet(ResponseStatus status, string response) 
    {
        // The flag is reset first, so a non-OK status or an error key leaves both outrun flags
        // false. In that case the level-outrun fallback is not tried.
        isOutranFriendByScore = false;
        if (status == ResponseStatus.OK) 
        {
            JToken o = JToken.Parse(response);
            JToken responseKey = o["response"];
            if (responseKey["error"] == null) 
            {
                isOutranFriendByScore = true;
                JToken data = responseKey["data"];
                // An empty result array serializes as "[]", which means no friend was outrun by
                // score and sends control to the level check.
                if (data.ToString() == "[]")
                {
                    isOutranFriendByScore = false;
                }
                if (isOutranFriendByScore) 
                {
                    fadingController.ShowFriendsScoreOutrun();
                    LoadDataToFadingPart(scoreOutrunPanel, "Winner", GetDataForYourself());
                    LoadDataToFadingPart(scoreOutrunPanel, "Looser", GetDataForFriend(data));
                }
                else 
                {
                    checkOutranByLevel();
                }
            }
        }
    }

    /// <summary>
    /// The friend returned by FriendsManager is cast to FriendData. When found, it fills the
    /// level-outrun panel with you as Winner and the friend as Looser.
    /// </summary>
    private void checkOutranByLevel() 
    {
        isOutranFriendByLevel = false;
        FriendData friend = (FriendData)FriendsManager.GetOutrunnedByLevelFriend();
        if (friend != null) 
        {
            outrunFriendId = friend.SocialId;
            fadingController.ShowFriendsLevelOutrun();
            LoadDataToFadingPart(levelOutrunPanel, "Winner", GetDataForYourself());
            LoadDataToFadingPart(levelOutrunPanel, "Looser", GetDataForFriend(friend));
            isOutranFriendByLevel = true;
        }
    }

    /// <summary>
    /// Runs only if IsOnVirality invokes the delegate. Templates go by priority: type 5 for first
    /// place, 2 for outran by score, 11 for outran by level, 36 for three or more stars, and 13
    /// otherwise.
    /// </summary>
    public void ShareWithFriends() 
    {
        UserData.IsOnVirality(delegate
        {
            IntegrationLibItem item = IntegrationLibrary.instance.GetIntegrationByLevel(levelData.levelLib.id);
            string integrationTitle = LocaleManager.instance.GetItem("start-level-title");
            // For example, if the localized title were "Level {level}", dotID 12 and the
            // integration title "Forest", the result is Level 12 "Forest". Without an integration
            // item the quoted suffix is omitted.
            integrationTitle = integrationTitle.Replace("{level}", levelData.levelLib.dotID.ToString());
            if (item != null) 
            {
                integrationTitle += string.Format("{0}\"{1}\"", " ", LocaleManager.instance.GetItem(item.title));
            }
            // The link depends only on whether the platform is "vk"; every other platform gets the
            // second link.
            string appLink = SettingsManager.IsPlatform("vk") ? "http://vk-page.example/game" : "http://ok-page.example/game";

            if (isFirstPlace) 
            {
                ViralityLibItem item5 = ViralityLibrary.instance.GetByType(5);
                string message = LocaleManager.instance.ReplaceMacrosItem(item5.wallMessage, new string[] {
                    "{level.title}", integrationTitle, "{user.level}", integrationTitle, "{level.num}", levelData.levelLib.dotID.ToString()
                });
                // The vk platform uses the mobile picture id and others use wall_picture. The same
                // rule repeats in every branch.
                wallPicture = SettingsManager.IsPlatform("vk") ? item5.mobile_wall_picture_id : item5.wall_picture;
                // The first array element is the post target: your own id for first place,
                // three-star and default posts, and the friend's id for both outrun posts.
                PlatformCurrent.WallPost(new string[]{
                    SettingsManager.GetId(), message, wallPicture, appLink
                });
            } 
            else if (isOutranFriendByScore) 
            {
                ViralityLibItem item2 = ViralityLibrary.instance.GetByType(2);
                string message = LocaleManager.instance.ReplaceMacrosItem(item2.wallMessage, new string[] {
                    "{level.title}", integrationTitle, "{user.level}", integrationTitle,
                    "{friend.name}", FriendsManager.GetBySocialId(outrunFriendId).FirstName, "{user.level.num}", levelData.levelLib.dotID.ToString(),
                    "{level.num}", levelData.levelLib.dotID.ToString()
                });
                wallPicture = SettingsManager.IsPlatform("vk") ? item2.mobile_wall_picture_id : item2.wall_picture;
                PlatformCurrent.WallPost(new string[]{
                    outrunFriendId, message, wallPicture, appLink
                });
            }
            else if (isOutranFriendByLevel) 
            {
                ViralityLibItem item11 = ViralityLibrary.instance.GetByType(11);
                string message = LocaleManager.instance.ReplaceMacrosItem(item11.wallMessage, new string[] {
                    "{friend.name}", FriendsManager.GetBySocialId(outrunFriendId).FirstName, "{level.num}", levelData.levelLib.dotID.ToString()
                });
                wallPicture = SettingsManager.IsPlatform("vk") ? item11.mobile_wall_picture_id : item11.wall_picture;
                PlatformCurrent.WallPost(new string[]{
                    outrunFriendId, message, wallPicture, appLink
                });
            }
            else if (levelData.levelLib.GetCompleteStarsCount(levelData.score) >= 3)
            {            
                ViralityLibItem item36 = ViralityLibrary.instance.GetByType(36);
                string message = LocaleManager.instance.ReplaceMacrosItem(item36.wallMessage, new string[] {
                    "{level.title}", integrationTitle, "{user.level}", integrationTitle, 
                    "{user.score}", levelData.score.ToString()
                });
                wallPicture = SettingsManager.IsPlatform("vk") ? item36.mobile_wall_picture_id : item36.wall_picture;
                PlatformCurrent.WallPost(new string[]{
                    SettingsManager.GetId(), message, wallPicture, appLink
                });
            }
            else
            {
                ViralityLibItem item13 = ViralityLibrary.instance.GetByType(13);
                string message = LocaleManager.instance.ReplaceMacrosItem(item13.wallMessage, new string[] {
                    "{user.level}", integrationTitle, "{level.title}", integrationTitle, 
                    "{user.score}", levelData.score.ToString()
                });
                wallPicture = SettingsManager.IsPlatform("vk") ? item13.mobile_wall_picture_id : item13.wall_picture;
                PlatformCurrent.WallPost(new string[]{
                    SettingsManager.GetId(), message, wallPicture, appLink
                });
            }
        });
    }
}
