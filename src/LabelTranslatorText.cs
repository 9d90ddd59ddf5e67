using UnityEngine;
using UnityEngine.UI;

using System.Collections.Generic;

public class LabelTranslatorText : MonoBehaviour
{
    [SerializeField]
    protected List<string> textIds;//TextID in the locale

    private bool isSmall = false;

    protected void Start()
    {
        // Translations are joined with no separator, so ids translating to "A" and "B" give "AB".
        if (textIds.Count > 0)
        {
            Text text = GetLabel();
            string combainTranslatedText = string.Empty;
            foreach (string tId in textIds) {
                string translatedText = LocaleManager.instance.GetItem(tId);
                    combainTranslatedText += translatedText ;
            }
                text.text = combainTranslatedText;
        }

        FontChange();
    }

    public void FontChange()
    {
        string appLang = Main.GetApplicationSystemLanguage();
        // For these language codes, the UILabel or Text switches to the font at Resources
        // "Fonts/ARIALUNI". isSmall makes the 10-point shrink happen only once per component, even
        // if FontChange is called again.
        if (appLang == "ko" || appLang == "zh_s" || appLang == "zh_tr" || appLang == "jp")
        {
            // This uses the UILabel on the same object, or the UI Text when there is no
            // UILabel.
            UILabel comp = gameObject.GetComponent<UILabel>();
            if (comp == null)
            {
                Text uiText = GetComponent<Text>();
                if (uiText != null)
                {
                    uiText.font = (Font)Resources.Load("Fonts/ARIALUNI");
                    if (!isSmall)
                    {
                        uiText.fontSize = uiText.fontSize - 10;
                        isSmall = true;
                    }
                }
                return;
            }
            comp.trueTypeFont = (Font)Resources.Load("Fonts/ARIALUNI");
            if (!isSmall)
            {
                comp.spacingY = 0;
                comp.fontSize = comp.fontSize - 10;
                isSmall = true;
            }
        }

    }

    protected Text GetLabel()
    {
        var component = GetComponent<Text>();
        if (component == null)
        {
            // Throws instead of returning null, so a missing Text fails here.
            throw new System.NullReferenceException("Game object does not have an Text component");
        }

        return component;
    }
}
