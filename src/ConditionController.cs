/*
 * Unity component behind each condition widget. It holds the icon, the counter label and a tick.
 * It stores current and total values and switches from the label to the tick once the goal is met.
 */
using UnityEngine;

public class ConditionController : MonoBehaviour {
    [SerializeField] private UISprite icon;
	[SerializeField] public UILabel label;
	[SerializeField] public UISprite tick;

    public int currentValue;
    public int totalValue;

    public void SetIcon(string iconName) {
        icon.spriteName = iconName;
    }

	/// <summary>
	/// With withTotalValue the label reads "current/total" and the tick replaces it once current
	/// reaches total, e.g. 5/5. Without it the value is ignored for display: the label shows the
	/// first grading threshold, and the tick appears once PlayPanel's live level score reaches that
	/// threshold.
	/// </summary>
	public void SetCurrentValue(int value, bool withTotalValue = true) {
		currentValue = value;
		if (withTotalValue)
		{
			label.text = currentValue.ToString();
			label.text += "/" + totalValue;

			if (currentValue >= totalValue)
			{
				label.gameObject.SetActive(false);
				tick.gameObject.SetActive(true);
			}
			else
			{
				label.gameObject.SetActive(true);
				tick.gameObject.SetActive(false);
			}
		}
		else
		{
			label.text = PlayPanel.instance.level.levelLib.gradingPoints[0].ToString();

			if (PlayPanel.instance.level.score >= PlayPanel.instance.level.levelLib.gradingPoints[0])
			{
				label.gameObject.SetActive(false);
				tick.gameObject.SetActive(true);
			}
			else
			{
				label.gameObject.SetActive(true);
				tick.gameObject.SetActive(false);
			}
		}
	}

    /// <summary>
    /// This only rewrites the text; it leaves label and tick visibility as they were. Calling
    /// SetCurrentValue afterwards refreshes them against the new total.
    /// </summary>
    public void SetTotalValue(int value) {
        totalValue = value;
        label.text = currentValue + "/" + totalValue;
    }

}
