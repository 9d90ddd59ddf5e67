/*
 * Fills one orientation of the boost tutorial. Start sets the cat label from a localised key, and
 * LoadBoostInfo sets the boost's localised description and icon sprite. The buy panel is exposed
 * so the controller can fill it.
 */
using UnityEngine;

public class AskBoostTutorialWindowView : MonoBehaviour
{
	[SerializeField]
	private UILabel boostDescription;
	[SerializeField]
	private UISprite boostIcon;
	[SerializeField]
	private WindowPanelView buyPanelView;
    [SerializeField]
    private UILabel catLabel;

	#region Properties
	public WindowPanelView BuyPanelView { get { return buyPanelView; } }
	public UILabel BoostDescription { get { return boostDescription; } }
	#endregion

    void Start()
    {
        catLabel.text= LocaleManager.instance.GetItem("window-tutorial-message-lvl7-window");
    }


    public void LoadBoostInfo(BoostLibItem boostLibItem)
	{
		boostDescription.text = LocaleManager.instance.GetItem(boostLibItem.description);
		boostIcon.spriteName = boostLibItem.GetSpriteName();
	}
}
