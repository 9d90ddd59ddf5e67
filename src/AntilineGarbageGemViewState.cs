/*
 * Shows an antiline garbage gem with a clip popped from the shared antiline garbage pool, fitted
 * under the gem view, and pushes that clip back to the pool on Blow or Cleanup.
 */
using UnityEngine;

public class AntilineGarbageGemViewState : BaseGemViewState
{
    private AntilineGarbageContent content;

    public override void Load(GemData gem, GemView view)
    {
        base.Load(gem, view);

        content = ContentHelper.instance.antilineGarbageContent;

        mc = content.antilineGarbageHelper.Pop();

        mc.GotoAndStop("_normal");
        mc.transform.parent = view.transform;
        mc.transform.localScale = SCALE_VECTOR;

        tk2dSprite sprite = mc.GetComponentInChildren<tk2dSprite>();
        gem.sprite = sprite;

        float width = sprite.GetBounds().size.x * SCALE;
        float height = sprite.GetBounds().size.y * SCALE;
        // The clip moves half its scaled width left and half its scaled height up, less the
        // sprite's scaled local offset; a sprite 100 units wide at SCALE 0.4 gives width 40, so x
        // starts at -20.
        mc.transform.localPosition = new Vector3((-width * 0.5f), (height * 0.5f)) - sprite.transform.localPosition * SCALE;
    }

    public override void Blow()
    {
        base.Blow();

        if (content != null)
        {
			content.antilineGarbageHelper.Push(mc);
        }

        base.Cleanup();
    }

    public override void Cleanup()
    {
        content.antilineGarbageHelper.Push(mc);

        base.Cleanup();
    }
}
