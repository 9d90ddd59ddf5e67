/*
 * Adds a pooled line front clip over a simple gem, turned to the gem's direction, either at Load
 * or from a simple state's content and clip; Blow and Cleanup return the front before the
 * inherited handling.
 */
using UnityEngine;

public class LineGemViewState : SimpleGemViewState
{
    private MovieClip frontMC;

    public override void Load(GemData gem, GemView view)
    {
        base.Load(gem, view);

        SwitchSimpleToLine();
    }

    public void TransformInFromSimple(GemView view, GemData gem, GemContent content, MovieClip mc)
    {
        this.view = view;
        this.gem = gem;
        this.content = content;
        this.mc = mc;

        SwitchSimpleToLine();
    }

    private void SwitchSimpleToLine()
    {
        frontMC = ContentHelper.instance.specialEffect.lineFront.Pop();

        frontMC.transform.parent = view.transform;
        frontMC.transform.localPosition = new Vector3(0, 0, -1);
        int rot = gem.isVertical ? 0 : 90;
        // Rotation is reset first because the pooled clip may keep an earlier turn; then it turns
        // 0 degrees for vertical and 90 for horizontal.
        frontMC.transform.rotation = Quaternion.identity;
        frontMC.transform.Rotate(0, 0, rot);

        frontMC.Play();
    }

    public override void ShowHint()
    {
        base.ShowHint();
    }

    public override void Blow()
    {
        ContentHelper.instance.specialEffect.lineFront.Push(frontMC);

        base.Blow();
    }

    public override void Cleanup()
    {
        ContentHelper.instance.specialEffect.lineFront.Push(frontMC);

        base.Cleanup();
    }
}
