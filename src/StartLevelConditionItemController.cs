/*
 * Fills one start-of-level goal with an icon and a count, either from a level condition or, when
 * there is none, from the level's first grading score.
 */
using UnityEngine;

public class StartLevelConditionItemController : MonoBehaviour
{
    [SerializeField]
    private UISprite sprite;
    [SerializeField]
    private UILabel label;
    [SerializeField]
    private UILabel starsLabel;

    // Use this for initialization
    void Start ()
    {
	
    }

    public BaseLevelCondition condition 
    {
        get;
        private set;
    }

    public void Load(BaseLevelCondition condition, LevelLibItem level)
    {
        this.condition = condition;

        // A null condition means a score goal: the icon is fixed, the first gradingPoints entry is
        // shown in starsLabel, and the count label is hidden.
        if(condition == null)
        {
            sprite.spriteName = "ico_score_104x104";
            starsLabel.text = level.gradingPoints[0].ToString();

            starsLabel.gameObject.SetActive(true);
            label.gameObject.SetActive(false);
        }
        else
        {
            sprite.spriteName = condition.SpriteName;
        
            // For type 17, level data must be loaded into the condition before its total count is
            // read below.
            if(condition.type == 17)
            {
                condition.loadLibDependentParams(level);
            }

            if (condition.type == 8)
            {
                label.text = ((ComboLevelCondition)condition).comboCount.ToString();
            }
            else
            {
                label.text = condition.GetTotalCount().ToString();
            }
        }
    }

    public float GetWidth()
    {
        Bounds bounds = NGUIMath.CalculateRelativeWidgetBounds(transform);
        return bounds.size.x;
    }
}
