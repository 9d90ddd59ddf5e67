/*
 * A help window with five section buttons and a close handler. Start attaches click handlers to
 * the five section buttons. The close handler uses the press-style signature. It acts only on the
 * press, closes the window and then asks the scene manager to show the map for the current
 * context.
 */
using UnityEngine;


public class HelpWindowController : WindowController
{
    [SerializeField]
    protected GameObject closeBtn;
    [SerializeField]
    protected GameObject mainRulesBtn;
    [SerializeField]
    protected GameObject combinations_1_Btn;
    [SerializeField]
    protected GameObject combinations_2_Btn;
    [SerializeField]
    protected GameObject levelTypes_1_Btn;
    [SerializeField]
    protected GameObject levelTypes_2_Btn;

	protected override void Start()
	{
		base.Start();

		UIEventListener.Get(mainRulesBtn).onClick += OnMainRulesClick;
		UIEventListener.Get(combinations_1_Btn).onClick += OnCombinations1Click;
		UIEventListener.Get(combinations_2_Btn).onClick += OnCombinations2Click;
		UIEventListener.Get(levelTypes_1_Btn).onClick += OnLevelTypes1Click;
		UIEventListener.Get(levelTypes_2_Btn).onClick += OnLevelTypes2Click;
	}

	/// <summary>
	/// Matches the onPress signature. Acting only when isPressed is true keeps the release from
	/// closing a second time.
	/// </summary>
	protected void OnCloseClick(GameObject btn, bool isPressed)
	{
		if (isPressed)
		{
			this.Close(false, true);
            // The map is requested straight after Close starts, not from OnClosed.
            GlobalSceneManager.instance.ShowMapAccordingToContext();
		}
	}
   

	protected void OnMainRulesClick(GameObject btn)
	{
	}

	protected void OnCombinations1Click(GameObject btn)
	{
	}

	protected void OnCombinations2Click(GameObject btn)
	{
	}

	protected void OnLevelTypes1Click(GameObject btn)
	{
	}

	protected void OnLevelTypes2Click(GameObject btn)
	{
	}
}
