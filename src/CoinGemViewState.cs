/*
 * Shows the boost coin gem from the shared special-effect pool, stopped on frame 0, and pushes it
 * back on Blow or Cleanup; ShowHint plays the hint and returns to frame 0.
 */
using UnityEngine;

public class CoinGemViewState : BaseGemViewState
{
    public override void Load(GemData gem, GemView view)
    {
        base.Load(gem, view);

        mc = ContentHelper.instance.specialEffect.boostCoinGem.Pop();
        mc.GotoAndStop(0);

        mc.transform.parent = this.view.transform;
        mc.transform.localScale = SCALE_VECTOR;

        tk2dSprite sprite = mc.GetComponentInChildren<tk2dSprite>();
        gem.sprite = sprite;

        float width = sprite.GetBounds().size.x * SCALE;
        float height = sprite.GetBounds().size.y * SCALE;
        // Unlike the clew and rune states, the sprite's own local offset is not subtracted here; z
        // is -0.2.
        mc.transform.localPosition = new Vector3((-width * 0.5f), (height * 0.5f), -0.2f);
    }

    public override void ShowHint()
    {
        base.ShowHint();

        System.Action onFinish = delegate()
        {
            mc.GotoAndStop(0);
        };

        mc.Play("_hint", "_boom", onFinish);
    }

    public override void Blow()
    {
        ContentHelper.instance.specialEffect.boostCoinGem.Push(mc);

        base.Blow();
    }

    public override void Cleanup()
    {
        ContentHelper.instance.specialEffect.boostCoinGem.Push(mc);

        base.Cleanup();
    }
}
