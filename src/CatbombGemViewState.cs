/*
 * Replaces a simple gem's visuals with a "Catbomb" prefab loaded from Resources and set at the
 * view origin; TransformOut destroys it and keeps this state.
 */
using UnityEngine;

public class CatbombGemViewState : SimpleGemViewState
{
	private GameObject catbomb;

	public override void Load(GemData gem, GemView view)
	{
		base.Load(gem, view);

		SwitchSimpleToBomb();
	}

	public void TransformInFromSimple(GemView view, GemData gem)
	{
		this.view = view;
		this.gem = gem;

		SwitchSimpleToBomb();
	}
	
	protected void SwitchSimpleToBomb()
	{
		// The inherited Cleanup runs before the prefab is made; GemView.Load also removes any
		// "Catbomb" child left on a reused view.
		Cleanup();

		catbomb = Object.Instantiate(Resources.Load("Catbomb")) as GameObject;
		catbomb.name = "Catbomb";
		catbomb.transform.parent = view.transform;
		catbomb.transform.localPosition = Vector3.zero;
		catbomb.transform.localScale = Vector3.one;
	}

	public override BaseGemViewState TransformOut()
	{
		Object.Destroy(catbomb);
		return this;
	}
}
