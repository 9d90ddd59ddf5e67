/// <summary>
/// Tests whether a label's text draws almost nothing. The label is switched to free resizing, and
/// if the z component of its drawing dimensions is 8 or less, its text becomes the replacement. It
/// is then set back to shrinking content at its earlier width and height. The two name helpers pass
/// localized replacements.
/// </summary>
public static class LabelExtentions
{
    private const int MAX_EMPTY_LABEL_Z_SIZE = 8;

    public static void CheckFriendsNameHasNotSupportedSymbols(this UILabel nameLabel)
    {
        CheckTextHasNotSupportedSymbols(nameLabel, LocaleManager.instance.GetItem("label-your-friend"));
    }

    public static void CheckYourNameHasNotSupportedSymbols(this UILabel nameLabel)
    {
        CheckTextHasNotSupportedSymbols(nameLabel, LocaleManager.instance.GetItem("label-you"));
    }

    public static void CheckTextHasNotSupportedSymbols(this UILabel label, string replacementText)
    {
        UnityEngine.Vector2 sizeBeforeCalculation = new UnityEngine.Vector2(label.width, label.height);

        label.overflowMethod = UILabel.Overflow.ResizeFreely;

        if (label.drawingDimensions.z <= MAX_EMPTY_LABEL_Z_SIZE)
        {
            label.text = replacementText;
        }

        label.overflowMethod = UILabel.Overflow.ShrinkContent;
        label.width = (int)sizeBeforeCalculation.x;
        label.height = (int)sizeBeforeCalculation.y;
    }
}
