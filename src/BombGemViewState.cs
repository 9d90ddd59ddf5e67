/*
 * Adds a pooled bomb front clip over a simple gem, either at Load or when a simple state's content
 * and clip are handed over; TransformOut releases the front and moves to SecondaryBombGemViewState
 * with the same gem clip.
 */
using UnityEngine;

public class BombGemViewState : SimpleGemViewState
{
    private MovieClip frontMC;

    public override void Load(GemData gem, GemView view)
    {
        base.Load(gem, view);

        SwitchSimpleToBomb();
    }

    /// <summary>
    /// Takes the simple state's content and clip as they are, so no second gem clip is popped.
    /// </summary>
    public void TransformInFromSimple(GemView view, GemData gem, GemContent content, MovieClip mc)
    {
        this.view = view;
        this.gem = gem;
        this.content = content;
        this.mc = mc;

        SwitchSimpleToBomb();
    }

    protected void SwitchSimpleToBomb()
    {
        frontMC = ContentHelper.instance.specialEffect.bombFront.Pop();

        frontMC.transform.parent = view.transform;
        frontMC.GotoAndStop(0);
        frontMC.transform.localScale = SCALE_VECTOR;

        // make sure bomb gem is at (0, 0)
        tk2dSprite sprite = frontMC.GetComponentInChildren<tk2dSprite>();
        sprite.transform.localPosition = Vector3.zero;

        // The front is placed at the gem clip's position, one unit lower on z, so mc must already
        // be set and positioned before this runs.
        frontMC.transform.localPosition = mc.transform.localPosition + new Vector3(0, 0, -1);

        frontMC.Play();
    }

    public override void ShowHint()
    {
        base.ShowHint();
    }

    public override void Blow()
    {
        if (frontMC != null)
        {
            ContentHelper.instance.specialEffect.bombFront.Push(frontMC);
        }

        base.Blow();
    }

    public override void Cleanup()
    {
        if (frontMC != null)
        {
            ContentHelper.instance.specialEffect.bombFront.Push(frontMC);
        }

        base.Cleanup();
    }

    public override BaseGemViewState TransformOut()
    {
        if (frontMC != null)
        {
            ContentHelper.instance.specialEffect.bombFront.Push(frontMC);
        }

        var state = new SecondaryBombGemViewState();
        state.TransformFromBomb(view, gem, content, mc);       
        return state;
    }
}
