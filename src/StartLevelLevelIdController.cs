/*
 * Shows the window's level dotID through the BitmapNumber, setting value and spacing before Render
 * draws it.
 */
using UnityEngine;

public class StartLevelLevelIdController : MonoBehaviour
{
    [SerializeField]
    private StartLevelWindowController windowController;

    [SerializeField]
    private BitmapNumber levelId;

    #region MonoBehaviour implementation
    private void Start()
    {
        LoadLevelId();
    }
    #endregion
	
    #region LoadLevelId
    private void LoadLevelId()
    {
        levelId.value = windowController.levelLib.dotID;
        levelId.spacing = -10;
        levelId.Render();
    }

    #endregion
}
