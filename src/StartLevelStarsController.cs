/*
 * Marks the best star result for the window's level by switching that many star sprites to the
 * full one; a level without statistics keeps its sprites unchanged.
 */
using System.Collections.Generic;
using UnityEngine;

public class StartLevelStarsController : MonoBehaviour
{
    [SerializeField]
    private StartLevelWindowController windowController;

    [SerializeField]
    private List<UISprite> stars;

    #region MonoBehaviour implementation
    private void Start()
    {
        LoadStars();
    }
    #endregion

	#region LoadStars
    private void LoadStars()
    {
        var levelStatistics = UserData.instance.levelStatistics.GetStatistics(windowController.levelLib.id);
        if(levelStatistics == null)
        {
            return;
        }
        var bestStarCount = levelStatistics.bestStarCount;
        // Example: bestStarCount 2 fills stars 0 and 1 and leaves the rest as set up.
        for (int i = 0; i < bestStarCount; i++)
        {
            stars[i].spriteName = "ico_star_full_70x70";
        }
    }
    #endregion
}
