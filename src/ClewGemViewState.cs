/*
 * Shows a clew gem from the clew pool of the gem's color, centered by its sprite bounds at z -0.1,
 * and pushes the clip back on Blow or Cleanup.
 */
using UnityEngine;

public class ClewGemViewState : BaseGemViewState
{
    private ClewContent content;

    public override void Load(GemData gem, GemView view)
    {
        base.Load(gem, view);

        content = ContentHelper.instance.GetColor(gem.color).clew;

        mc = ContentHelper.instance.GetColor(gem.color).clew.gemHelper.Pop();

        mc.transform.parent = this.view.transform;
        mc.GotoAndStop("_normal");
        mc.transform.localScale = SCALE_VECTOR;

        tk2dSprite sprite = mc.GetComponentInChildren<tk2dSprite>();
        gem.sprite = sprite;

        float width = sprite.GetBounds().size.x * SCALE;
        float height = sprite.GetBounds().size.y * SCALE;
        // For a sprite 80 units wide with zero local offset, width is 32 and x is -16; the
        // sprite's x and y offsets are subtracted after scaling.
        mc.transform.localPosition = new Vector3((-width * 0.5f) - sprite.transform.localPosition.x * SCALE, (height * 0.5f) - sprite.transform.localPosition.y * SCALE, -0.1f);
    }

    public override void ShowHint()
    {
        base.ShowHint();

        // After the hint the clip stays stopped on "_normal" rather than looping.
        System.Action onFinish = delegate()
        {
            mc.GotoAndStop("_normal");
        };

        mc.Play("_hint", string.Empty, onFinish);
    }

    public override void Blow()
    {
        base.Blow();

        if (content != null)
        {
            content.gemHelper.Push(mc);
        }
    }

    public override void Cleanup()
    {
        content.gemHelper.Push(mc);

        base.Cleanup();
    }
}
