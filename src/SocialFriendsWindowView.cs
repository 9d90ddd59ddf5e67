/*
 * Holds one orientation's pair of side panels and exposes whichever was activated last as Panel;
 * both start hidden, and Panel stays null until SetTopPanel or SetAuthPanel runs.
 */
using System.Collections.Generic;
using UnityEngine;

public class SocialFriendsWindowView : MonoBehaviour
{
    [SerializeField]
    private ChampionsPanelController topPanel;

    [SerializeField]
    private AuthPanelController authPanel;

    private IAnimatedSocialPanel currentPanel;

    public IAnimatedSocialPanel Panel { get { return currentPanel; } }
    
    private void Start()
    {
        topPanel.gameObject.SetActive(false);
        authPanel.gameObject.SetActive(false);
    }

    public void SetTopPanel()
    {
        // Unity's overloaded equality makes this true once the component has been destroyed, so a
        // late call on a torn-down view does nothing.
        if(this == null)
        {
            return;
        }

        if(topPanel == null)
        {
            return;
        }

        if(topPanel.gameObject == null)
        {
            return;
        }

        topPanel.gameObject.SetActive(true);
        currentPanel = topPanel;
    }

    public void SetAuthPanel()
    {
        authPanel.gameObject.SetActive(true);
        currentPanel = authPanel;
    }

    public void LoadAllItemsToPanel(Dictionary<SocialFriendsTopPlayerData.Places, SocialFriendsTopPlayerData> playerDatasDictionary)
    {
        topPanel.LoadAllItems(playerDatasDictionary);
    }
}
