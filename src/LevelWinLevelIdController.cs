/*
 * Draws the level's dot id as a bitmap number, optionally shifted up by one.
 */
using UnityEngine;

public class LevelWinLevelIdController : MonoBehaviour {

    [SerializeField] private LevelWinWindowController windowController;
    [SerializeField] private BitmapNumber levelId;
    [SerializeField] private bool bIncreaseByOne;


    public void LoadLevelId()
    {
        // The flag adds one to the id. With a dotID of 4, the shown value is 5 when it is set and
        // 4 when it is not.
        levelId.value = windowController.LevelData.levelLib.dotID + (bIncreaseByOne?1:0);
        // The spacing must be set before Render for it to affect the drawn digits.
        levelId.spacing = -10;
        levelId.Render();
    }
}
