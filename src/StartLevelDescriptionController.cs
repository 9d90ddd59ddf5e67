/*
 * Builds the level description from a turns or time template, highlights the restriction count in
 * it, and nudges the label for chosen languages.
 */
using System;
using UnityEngine;

public class StartLevelDescriptionController : MonoBehaviour
{
    [SerializeField]
    private StartLevelWindowController windowController;

    [SerializeField]
    private UILabel descriptionLabel;

    [SerializeField]
    private string[] languagesForReposition;

    #region MonobBehaviour implementation
    private void Start()
    {
        string text;
        ConcatTextForDescription(out text);
        AddBBCodeToCount(ref text);
        descriptionLabel.text = text;
        TryRepositionLabel();
    }
    #endregion

    #region ConcatTextForDescription
    private void ConcatTextForDescription(out string text)
    {
        // isTurnType picks the turns template, otherwise the time one; both replace
        // {restriction_count} with the restriction value.
        text = windowController.levelLib.restriction.isTurnType
                   ? LocaleManager.instance.GetItem("window-start-level-description-turns", "{restriction_count}", windowController.levelLib.restriction.value)
                   : LocaleManager.instance.GetItem("window-start-level-description-time", "{restriction_count}", windowController.levelLib.restriction.value);
    }

    private void AddBBCodeToCount(ref string text)
    {
        // Splits on the count's text and rejoins the first two pieces around a green bold copy;
        // example: value 25 and "Make it in 25 moves" give "Make it in [00FF00][b]25[/b][-]
        // moves".
        var parts = text.Split(new string[] { windowController.levelLib.restriction.value.ToString() }, StringSplitOptions.None);
        var bottomText = "[00FF00][b]" + windowController.levelLib.restriction.value + "[/b][-]";
        text = parts[0] + bottomText + parts[1];
    }
    #endregion

    #region TryRepositionLabel
    private void TryRepositionLabel()
    {
        Array.ForEach(languagesForReposition, delegate(string language)
	        {
                // Each listed entry equal to the system language raises the label by 10 units.
                if(language == Main.GetApplicationSystemLanguage())
                {
                    descriptionLabel.transform.localPosition = new Vector2(descriptionLabel.transform.localPosition.x, descriptionLabel.transform.localPosition.y + 10);
                }
            });
    }
    #endregion

}
