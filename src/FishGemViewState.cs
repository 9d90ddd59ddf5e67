/*
 * Shows a fish gem with a movie clip taken from the fish pool for the gem's color, and gives the
 * clip back to that pool on cleanup.
 */
using UnityEngine;

public class FishGemViewState : BaseGemViewState
{
    public tk2dSprite FishSprite { get; private set; }
    private FishContent content;

    public override void Load(GemData gem, GemView view) 
	{
		base.Load(gem, view);

        if (gem.color != null)
        {
            content = ContentHelper.instance.GetColor(gem.color).fish;
            
            mc = content.gemHelper.Pop();
            mc.GotoAndStop("_normal");
            mc.transform.parent = view.transform;
            mc.transform.localScale = SCALE_VECTOR;

            FishSprite = mc.GetComponentInChildren<tk2dSprite>();
            if (FishSprite != null)
            {
                gem.sprite = FishSprite;

                // Places the clip so the sprite's bounds are centered on the view: with bounds of
                // 100 by 80 and the sprite at the clip's origin, the clip sits at (-50, 40) times
                // SCALE.
                float w = FishSprite.GetBounds().size.x * SCALE;
                float h = FishSprite.GetBounds().size.y * SCALE;
                mc.transform.localPosition = new Vector3(-w * 0.5f, h * 0.5f) - FishSprite.transform.localPosition * SCALE;
            }
        }
        else
        {
            // A gem without a color gets a fresh clip that Cleanup does not push back, because
            // content stays null.
            mc = new MovieClip();
        }
	}
	
	public override void ShowHint() 
	{
		base.ShowHint();

        if (mc == null) 
		{
			return;
		}

		// After the hint segment ends, the clip returns to its first frame.
		System.Action onClockFinish = () => {
			mc.GotoAndStop(0);
		};

		mc.Play("_hint", "_bomb2", onClockFinish);
	}
	
	public override void Blow () 
	{
		base.Blow();
        Cleanup();
    }
	
	public override void Cleanup()
	{
        if (content != null)
        {
            content.gemHelper.Push(mc);
        }

        mc = null;

        base.Cleanup();
    }
}
