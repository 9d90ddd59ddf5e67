/*
 * Shows one level goal as an icon, a number label and a check or cross for completion. Load
 * chooses the icon, label value and completion test from the condition's numeric type; a null
 * condition stands for the score goal. GetWidth and GetHeight give the label's far edge so a
 * parent can lay items out.
 */
using UnityEngine;

public class LevelFailConditionItemController : MonoBehaviour
{
	[SerializeField] UISprite	sprite;
	[SerializeField] UILabel	label;
	[SerializeField] UISprite	completeSprite;
    /// <summary>
    /// Stays null for the score goal, which lets callers tell that item apart.
    /// </summary>
    public BaseLevelCondition condition { get; private set; }

    /// <summary>
    /// Only the goal is written, so the label shows the target count and not the progress.
    /// </summary>
    void SetLabel(bool isComplete, int current, int goal)
	{
		label.text = goal.ToString();
	}
	
	public void Load(BaseLevelCondition condition, LevelData level)
	{
        this.condition = condition;
		bool isComplete = false;
        // For the score goal, the label shows the first grading-point threshold and completion
        // comes from the level's score test.
        if (condition == null)
        {
            sprite.spriteName = "ico_star_full_74x74";
            isComplete = level.TestScoreGoalDone();
            label.text = level.levelLib.gradingPoints[0].ToString();
        }
        else
        {
            sprite.spriteName = condition.SpriteName;
            // Types 2 and 17 share the shell test and count.
            if (condition.type == 2 || condition.type == 17) //shell)
            {
                isComplete = level.TestShellGoalDone();
                SetLabel(isComplete, condition.GetTotalCount() - level.GetShellRemainingCount(), condition.GetTotalCount());
            }
            else if (condition.type == 1) //guide)
            {
                isComplete = level.TestGuideGoalDone();
                SetLabel(isComplete, condition.GetTotalCount() - level.CalculateGuideRemainingCount(), condition.GetTotalCount());
            }
            else if (condition.type == 3) //color)
            {
                isComplete = level.TestColorConditionComplete();
                SetLabel(isComplete, condition.GetTotalCount() - level.CalculateColorRemainingCount(), condition.GetTotalCount());
            }
            else if (condition.type == 4) //color_bird)
            {
                isComplete = level.TestColorBirdGoalDone();
                SetLabel(isComplete, condition.GetTotalCount() - level.CalculateColorBirdRemainingCount(), condition.GetTotalCount());
            }
            else if (condition.type == 5) //bird)
            {
                isComplete = level.TestBirdGoalDone();
                SetLabel(isComplete, condition.GetTotalCount() - level.GetBirdRemainingCount(), condition.GetTotalCount());
            }
            else if (condition.type == 7) //timerBomb)
            {
                isComplete = level.TestTimerBombGoalDone();
                SetLabel(isComplete, condition.GetTotalCount() - level.CalculateTimerBombRemainingCount(), condition.GetTotalCount());
            }
            else if (condition.type == 14) //ivy)
            {
                // Ivy and combo set the label directly, from the level's ivy goal and the combo
                // condition's count.
                label.text = level.IvyGoalCount.ToString();
                isComplete = level.TestIvyGoalDone();
            }
            else if (condition.type == 8) //combo)
            {
                // The casts assume that type 8 is always a ComboLevelCondition; any other class
                // throws InvalidCastException.
                label.text = ((ComboLevelCondition) condition).comboCount.ToString();
                isComplete = level.TestComboGoalDone(((ComboLevelCondition)condition).comboType);
            }
            else if (condition.type == 12) //chestTreasure)
            {
                isComplete = level.TestChestTreasureGoalDone();
                SetLabel(isComplete,
                    level.currentChestTreasureCount, condition.GetTotalCount());
            }
            else if (condition.type == 10) //burstBubbles)
            {
                isComplete = level.TestBurstBubblesGoalDone();
                SetLabel(isComplete, 
                    level.currentBurstBubbleCount, condition.GetTotalCount());
            }
            else if (condition.type == 16) //snitch)
            {
                isComplete = level.snitchManager.TestSnitchGoalDone();
                SetLabel(isComplete, 
                    level.snitchManager.destroyed, condition.GetTotalCount());
            }
            else if (condition.type == 11) //feedCat)
            {
                isComplete = level.TestFeedCatGoalDone();
                SetLabel(isComplete,
                    condition.GetTotalCount() - level.fishCountToCollect, condition.GetTotalCount());
            }
            else if(condition.type == 13) //mouse
            {
                isComplete = level.TestMousesGoalDone();
                SetLabel(isComplete,
                    level.MousesCollectedCount, condition.GetTotalCount());
            }
		}
		// Any type not listed keeps the sprite but leaves the label untouched and isComplete
		// false, so a cross is shown.
		completeSprite.spriteName = isComplete ? "ico_check" : "ico_cross";
	}

	public float GetWidth()
	{
		// The label's right edge in its parent's space. For example, an x of 40 and a width of 60
		// give 100.
		return label.transform.localPosition.x + label.width;
	}

	public float GetHeight()
	{
		return label.transform.localPosition.y + label.height;
	}
}
