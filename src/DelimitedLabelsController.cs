/*
 * Lays out three child labels in a row (left, delimiter and right) so that each starts a fixed
 * margin after the printed width of the one before it. Every text or margin change runs
 * UpdateLabelsPositions. That method moves the delimiter first and then places the right label
 * from the delimiter's new position. The left label is never moved and anchors the row.
 */
using UnityEngine;

public class DelimitedLabelsController : MonoBehaviour
{
	public static string labelLeftName = "LabelLeft";
	public static string labelDelimiterName = "LabelDelimiter";
	public static string labelRightName = "LabelRight";

	protected float delimiterMargin;

	public void SetLeftValue(string value)
	{
		SetLabelValue(labelLeftName, value);
	}

	public void SetRightValue(string value)
	{
		SetLabelValue(labelRightName, value);
	}

	public void SetDelimiterMargin(float margin)
	{
		delimiterMargin = margin;
		UpdateLabelsPositions();
	}

	public void SetLabelActive(string labelName, bool active)
	{
		var label = GetLabelByName(labelName);
		label.gameObject.SetActive(active);
	}

	protected void SetLabelValue(string labelName, string labelValue)
	{
		UILabel label = GetLabelByName(labelName);
		label.text = labelValue;

		UpdateLabelsPositions();
	}

	protected UILabel GetLabelByName(string labelName)
	{
		// The child must exist under this exact name; Find returns null otherwise and GetComponent
		// then throws.
		return gameObject.transform.Find(labelName).GetComponent <UILabel>();
	}

	protected void UpdateLabelsPositions()
	{
		UpdateDelimiterLabelPosition();
		UpdateRightLabelPosition();
	}

	protected void UpdateDelimiterLabelPosition()
	{
		float leftPositionX = GetLabelPositionX(labelLeftName);
		float leftWidth = GetLabelWidth(labelLeftName);

		// With the left label at x 0, its text 20 wide and a margin of 5, the delimiter goes to
		// 25; a delimiter 6 wide then puts the right label at 36.
		float delimiterPositionX = leftPositionX + leftWidth + delimiterMargin;

		SetLabelPositionX(labelDelimiterName, delimiterPositionX);
	}

	protected void UpdateRightLabelPosition()
	{
        float centerPositionX = GetLabelPositionX(labelDelimiterName);
        float centerWidth = GetLabelWidth(labelDelimiterName);

        float rightPositionX = centerPositionX + centerWidth + delimiterMargin;

		SetLabelPositionX(labelRightName, rightPositionX);
	}

	protected float GetLabelPositionX(string labelName)
	{
		UILabel label = GetLabelByName(labelName);
		var labelPosition = label.transform.localPosition;
		float labelPositionX = labelPosition.x;

		return labelPositionX;
	}

	protected float GetLabelWidth(string labelName)
	{
		UILabel label = GetLabelByName(labelName);
		// Loads this label's font settings into NGUIText's shared state, so the measurement below
		// uses them rather than those of the last label measured.
		label.UpdateNGUIText();
		float labelWidth = NGUIText.CalculatePrintedSize(label.text).x;

		return labelWidth;
	}

	protected void SetLabelPositionX(string labelName, float labelPositionX)
	{
		UILabel label = GetLabelByName(labelName);
		var labelPosition = label.transform.localPosition;
		labelPosition.x = labelPositionX;
		label.transform.localPosition = labelPosition;
	}

	protected void Awake()
	{
		// Each of these three calls lays out the row again, so the initial margin of 5 takes
		// effect last.
		SetLeftValue("0");
		SetRightValue("0");
		SetDelimiterMargin(5f);
	}
}
