/*
 * Holds the widgets of one orientation of the boost-ask window and exposes its three panels and
 * close button to the controller, which drives a landscape and a portrait instance in parallel. It
 * fills the boost description and icon from a boost library item and can re-layout its grid one
 * frame later.
 */
using UnityEngine;
using PFExtensions;

public class AskBoostWindowView : MonoBehaviour
{

	[SerializeField] UIGrid 			    grid;
	[SerializeField] UILabel 			    boostDescription;
	[SerializeField] UISprite			    boostIcon;

	[SerializeField] GameObject			    closeBtn;

	[SerializeField] WindowPanelView 	    buyPanelView;
	[SerializeField] WindowPanelView 	    authPanelView;
	[SerializeField] WindowSocialPanelView 	askPanelView;

	public WindowPanelView BuyPanelView { get { return buyPanelView; }}
	public WindowPanelView AuthPanelView { get { return authPanelView; }}
	public WindowSocialPanelView AskPanelView { get { return askPanelView; }}

	public UILabel BoostDescription{ get{ return boostDescription; }}
	public GameObject CloseBtn{  get{ return closeBtn; }}

	//In some situations grid isn't updating in single frame after load, so
	public void RepositionAndResize()
	{
		// After waiting one frame, the grid is repositioned and its background sprite is sized to
		// the measured height of the grid's contents, with the fraction cut off by the int cast.
		this.InvokeAfterWaitFrame(delegate 
		{
			grid.Reposition();
			grid.GetComponent<UISprite>().height = (int)NGUIMath.CalculateRelativeWidgetBounds(grid.transform).size.y;
		}, 1);
	}

	//Public API
	public void LoadBoostInfo(BoostLibItem boostLibItem)
	{
		// The item's description is a locale key and is translated here, not shown raw.
		boostDescription.text = LocaleManager.instance.GetItem(boostLibItem.description);
		boostIcon.spriteName = boostLibItem.GetSpriteName();
	}
}
