/*
 * Shows the best score stored for the level of the owning win window.
 */
using UnityEngine;

public class LevelWinRecordLabelController : MonoBehaviour {

    [SerializeField] private LevelWinWindowController windowController;
    [SerializeField] private UILabel recordLabel;


    public void LoadRecord()
    {
        var statistics = UserData.instance.levelStatistics.GetStatistics(windowController.LevelData.levelLib.id);
        // A level with no stored statistics shows 0 rather than failing.
        recordLabel.text = (statistics != null ? statistics.bestScore : 0).ToString();
    }
}
