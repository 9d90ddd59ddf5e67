/*
 * Fills the UILabel on this object at Start with the locale strings for its text ids joined in
 * order, then for four listed language codes switches the label to a font loaded from Resources
 * and shrinks it once.
 */
using System.Collections.Generic;
using UnityEngine;

public class LabelTranslator : MonoBehaviour {
	
	[SerializeField]
	protected List<string> textIds; //text ids
	
	private bool isSmall = false;

	protected void Start()
	{
		// With no ids the label keeps its authored text; the font change still runs.
		if (textIds.Count > 0)
		{
			UILabel lbl = GetLabel();
			string text = string.Empty;
			foreach ( string id in textIds )
			{
				string val = LocaleManager.instance.GetItem(id, null);
				text += val;
			}
			lbl.text = text;
		}
        FontChange();
	}

    public void FontChange()
    {
        string language = Main.GetApplicationSystemLanguage();

        if (language == "ko" || language == "zh_s" || language == "zh_tr" || language == "jp") {
            var lbl = this.gameObject.GetComponent<UILabel>();
            lbl.trueTypeFont = Resources.Load( "Fonts/ARIALUNI") as Font;
            // isSmall makes the size drop happen once per component, so repeated FontChange calls
            // do not keep shrinking it; a size of 40 becomes 30.
            if (!this.isSmall)
            {
                lbl.spacingY = 0;
                lbl.fontSize = lbl.fontSize - 10;
                this.isSmall = true;
            }
        }
    }

	protected UILabel GetLabel()
	{
		UILabel lbl = GetComponent<UILabel>();
		if ( lbl == null )
		{
			throw new System.NullReferenceException("Game object does not have an UILable component");
		}
		return lbl;
	}
}
