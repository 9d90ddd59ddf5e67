using UnityEngine;

/// <summary>
/// Shows what the level is limited by: the moves left, or the time left on a timed level.
/// </summary>
public class RestrictionPanelController : MonoBehaviour
{
    /// <summary>
    /// Set once a video has been watched for this level; reset on each level load.
    /// </summary>
    public static bool hasWatchedVideo;

    [SerializeField]
    private UILabel valueLabel;

    private LevelData level;

    void Start()
    {
        level = LevelScene.levelData;
        level.OnMoveCountChange += OnMoveCountChange;
        ForcedUpdateTime();
    }

    void Update()
    {
        if (level != null && level.levelLib != null && !level.levelLib.restriction.isTurnType)
        {
            ForcedUpdateTime();
        }
    }

    void OnDestroy()
    {
        if (level != null)
        {
            level.OnMoveCountChange -= OnMoveCountChange;
        }
    }

    private void OnMoveCountChange(int count)
    {
        valueLabel.text = count.ToString();
    }

    public void ForcedUpdateTime()
    {
        if (level == null)
        {
            level = LevelScene.levelData;
        }
        if (level.levelLib.restriction.isTurnType)
        {
            valueLabel.text = level.turnLeftCount.ToString();
        }
        else
        {
            valueLabel.text = PFExtensions.PFExtension.SecondsToTime(level.GetLeftTime(PFExtensions.PFExtension.GetTimestamp()));
        }
    }
}
