/*
 * Shows a rune gem from the rune content chosen by the gem's item id, centered by its sprite
 * bounds at z 0.1, and pushes the clip back to that rune pool on Blow or Cleanup.
 */
using UnityEngine;

public class GuidableGemViewState : BaseGemViewState
{
    private RuneContent content;

    public override void Load(GemData gem, GemView view)
    {
        base.Load(gem, view);

        content = ContentHelper.instance.GetRune(gem.libItem.id);

        mc = content.runeHelper.Pop();

        mc.transform.parent = this.view.transform;
        mc.GotoAndStop("_normal");
        mc.transform.localScale = SCALE_VECTOR;

        tk2dSprite sprite = mc.GetComponentInChildren<tk2dSprite>();
        gem.sprite = sprite;

        float width = sprite.GetBounds().size.x * SCALE;
        float height = sprite.GetBounds().size.y * SCALE;
        mc.transform.localPosition = new Vector3((-width * 0.5f) - sprite.transform.localPosition.x * SCALE, (height * 0.5f) - sprite.transform.localPosition.y * SCALE, 0.1f);
    }

    public override void Blow()
    {
        base.Blow();

        content.runeHelper.Push(mc);

        base.Cleanup();
    }

    public override void Cleanup()
    {
        content.runeHelper.Push(mc);
        // Cleanup also clears content and mc, so this state needs another Load before it can be
        // used again.
        content = null;
        mc = null;

        base.Cleanup();
    }
}
