/*
 * Swaps a simple gem's clip for a pooled color bomb token that loops "_normal"; Blow and Cleanup
 * return the token and clear mc, and TransformOut hands the token to
 * SecondaryColorBombGemViewState.
 */
using UnityEngine;

public class ColorBombGemViewState : SimpleGemViewState
{
    public override void Load(GemData gem, GemView view)
    {
        base.Load(gem, view);

        SwitchSimpleToColorBomb();
    }

    public void TransformInFromSimple(GemView view, GemData gem, GemContent content, MovieClip mc)
    {
        this.view = view;
        this.gem = gem;
        this.content = content;
        this.mc = mc;

        SwitchSimpleToColorBomb();
    }

    protected void SwitchSimpleToColorBomb()
    {
        // The inherited simple-gem cleanup runs while mc still holds the simple clip, before mc is
        // replaced by the token.
        base.Cleanup();

        // We have done some black magic below and swapped simple gem with color bomb.
        // We set up color bomb MC, so "mc" variable contains color bomb
        mc = ContentHelper.instance.specialEffect.colorBombToken.Pop();

        mc.GotoAndStop(0);

        mc.transform.parent = view.transform;
        mc.transform.localScale = SCALE_VECTOR;


        float width = 32f;
        float height = 32f;
        // A fixed offset of 32 units left and 32 up is used, with no sprite measuring.
        mc.transform.localPosition = new Vector3((-width), height);

        mc.Play("_normal", "_over");
    }

    public override void ShowHint()
    {
        System.Action onPlayFinish = delegate ()
        {
            mc.Play("_normal", "_over");
        };

        mc.Play("_hint", string.Empty, onPlayFinish);
    }

    public override void Blow()
    {
        ContentHelper.instance.specialEffect.colorBombToken.Push(mc);
        // mc is cleared before the inherited Blow runs, so that code gets a null mc instead of the
        // pooled token.
        mc = null;

        base.Blow();
    }

    public override void Cleanup()
    {
        ContentHelper.instance.specialEffect.colorBombToken.Push(mc);
        mc = null;

        base.Cleanup();
    }

    public override BaseGemViewState TransformOut()
    {
        var state = new SecondaryColorBombGemViewState();
        state.TransformInFromColorBomb(view, gem, mc);
        return state;
    }
}
