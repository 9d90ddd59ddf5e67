/*
 * Builds the pre-level boost list from the level's boostBeforeStarts ids and keeps startBoosts,
 * the ids the player toggled on, which the window passes to ShowLevel. Each item gets SelectBoost
 * to report toggles and UpdateBoosts so that a purchase from any item refreshes all of them.
 */
using System.Collections.Generic;
using UnityEngine;

public class StartLevelBoostContentController : MonoBehaviour 
{
    [SerializeField]
    private GameObject boostsContent;

    [SerializeField]
    private GameObject pictureContent;

    [SerializeField]
    private StartLevelWindowController windowController;

    [SerializeField]
    private GameObject boostItemPrefab;

    private List<int> startBoosts = new List<int>();
    public List<int> StartBoosts { get { return startBoosts; } private set { } }

    private List<StartLevelBoostItemController> boostItems = new List<StartLevelBoostItemController>();

	#region MonoBehaviour implementation
	private void Start ()
    {
        LoadBoosts();
        AddBoosts();
	}
	#endregion

        #region Loaders
    private void LoadBoosts()
    {
        // A level with no pre-start boosts hides the list's parent and shows the picture instead.
        if (windowController.levelLib.boostBeforeStarts.Count == 0)
        {
            boostsContent.transform.parent.gameObject.SetActive(false);
            pictureContent.SetActive(true);
            return;
        }
        
        foreach (var boost in windowController.levelLib.boostBeforeStarts)
        {
            var goldItem = NGUITools.AddChild(boostsContent, boostItemPrefab).GetComponent<StartLevelBoostItemController>();
            var boostLib = BoostLibrary.instance.GetItem(boost);
            goldItem.Load(boostLib, SelectBoost, windowController.levelLib, UpdateBoosts);
            boostItems.Add(goldItem);
        }
    }

    /// <summary>
    /// Runs only after every item has been created and loaded.
    /// </summary>
    private void AddBoosts()
    {
        foreach (var boostItem in boostItems)
        {
            boostItem.PostLoad();
        }
    }
    #endregion

	#region actions
    /// <summary>
    /// Remove drops one matching id, so toggling on then off leaves the list as it was.
    /// </summary>
    private void SelectBoost(bool isSelect, BoostLibItem data)
    {
        if (isSelect)
        {
            startBoosts.Add(data.id);
        }
        else
        {
            startBoosts.Remove(data.id);
        }
    }

    private void UpdateBoosts()
    {
        foreach (var boostItem in boostItems)
        {
            boostItem.UpdateBoost();
        }
    }
	#endregion
}
