/*
 * Shows a plain coloured gem as a pooled movie clip and hands it on when the gem turns special.
 * Load takes a clip from the gem colour's pool and places it under the view, and Blow and Cleanup
 * return it to that pool. TransformOut builds the next state, passing some clips along and
 * returning others to the pool first. After a transformation, this state drops its gem and view.
 */
using System;
using UnityEngine;

/// <summary>
/// State for gem without any special functions (simple gem)
/// </summary>
public class SimpleGemViewState : BaseGemViewState
{
    /// <summary>
    /// Reference on content needed to store movieclip back in io after gem won't be shown anymore
    /// </summary>
    protected GemContent content;

    public SimpleGemViewState()
    {
    }

    public override void Load(GemData gem, GemView view)
    {
        base.Load(gem, view);

        // A colourless gem gets a bare MovieClip and content stays null, so Blow and Cleanup skip
        // the pool push for it.
        if (gem.color == null)
        {
            mc = new MovieClip();
            return;
        }

        content = ContentHelper.instance.GetColor(gem.color).gem;
        mc = content.gemHelper.Pop();
        mc.GotoAndStop("_normal");

        mc.transform.parent = view.transform;
        mc.transform.localScale = SCALE_VECTOR;

        // fix the position of movieclip according to texture offset
        tk2dSprite movieclipFace = mc.GetComponentInChildren<tk2dSprite>();
        if (movieclipFace != null)
        {
            gem.sprite = movieclipFace;

            float width = movieclipFace.GetBounds().size.x * SCALE;
            float height = movieclipFace.GetBounds().size.y * SCALE;
            // Shifts the clip left by half the scaled sprite width and up by half its scaled
            // height, then subtracts the face's scaled local offset.
            mc.transform.localPosition = new Vector3(-width / 2.0f, height / 2.0f) - movieclipFace.transform.localPosition * SCALE;
        }
    }

    public override void ShowHint()
    {
        base.ShowHint();

        // mc is null after Cleanup, so a hint that arrives late does nothing.
        if (mc == null)
            return;

        Action action = delegate ()
        {
            mc.GotoAndStop(0);
        };

        // Plays from "_hint" to "_bomb2", then the callback stops the clip on frame 0.
        mc.Play("_hint", "_bomb2", action);
    }

    public override void Blow()
    {
        base.Blow();
        
        MovieClip boomMC = ContentHelper.instance.specialEffect.boom.Pop();
        // Parented to the view's parent rather than the view and offset by 0.7 of a cell; the
        // callback returns it to the boom pool when it finishes.
        boomMC.transform.parent = view.transform.parent;
        boomMC.transform.localScale = SCALE_VECTOR;
        boomMC.transform.localPosition = view.transform.localPosition - new Vector3(PlayPanel.CELL_WIDTH * 0.7f, -PlayPanel.CELL_HEIGHT * 0.7f);

        Action action = delegate()
        {
            ContentHelper.instance.specialEffect.boom.Push(boomMC);
        };

        boomMC.Play(action);

        if (content != null)
            content.gemHelper.Push(mc);

        // Calls base.Cleanup rather than this class's override, because the gem clip was already
        // pushed above.
        base.Cleanup();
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

    public override BaseGemViewState TransformOut()
    {
        GemLibrary gl = GemLibrary.instance;
        // Checks run in this order and the first match wins; a gem of none of these kinds keeps
        // this state.
        if (gl.IsLineItem(gem.libItem))
            return TransformOutToLine();
        else if (gl.IsBombItem(gem.libItem))
            return TransformOutToBomb();
        else if (gl.IsColorBombItem(gem.libItem))
            return TransformOutToColorBomb();
        else if (gl.IsCatBombItem(gem.libItem))
            return TransformOutToCatbomb();
        else if (gl.IsBubbleItem(gem.libItem))
            return TransformOutToBubble();

        return this;
    }

    private BaseGemViewState TransformOutToLine()
    {
        LineGemViewState state = new LineGemViewState();
        // Line and bomb states receive content and mc, so the clip is handed over rather than
        // pushed back here.
        state.TransformInFromSimple(view, gem, content, mc);

        CleanupAfterTransformation();

        return state;
    }

    private BaseGemViewState TransformOutToBomb()
    {
        BombGemViewState state = new BombGemViewState();
        state.TransformInFromSimple(view, gem, content, mc);

        CleanupAfterTransformation();

        return state;
    }

    private BaseGemViewState TransformOutToCatbomb()
    {
        CatbombGemViewState state = new CatbombGemViewState();
        // The catbomb state gets no clip, so the clip goes back to the colour pool first.
        content.gemHelper.Push(mc);
        state.TransformInFromSimple(view, gem);

        CleanupAfterTransformation();

        return state;
    }

    private BaseGemViewState TransformOutToBubble()
    {
        BubbleGemViewState state = new BubbleGemViewState();
        content.gemHelper.Push(mc);
        state.TransformInFromSimple(view, gem);

        CleanupAfterTransformation();

        return state;
    }

    private BaseGemViewState TransformOutToColorBomb()
    {
        ColorBombGemViewState state = new ColorBombGemViewState();
        content.gemHelper.Push(mc);
        state.TransformInFromSimple(view, gem, content, mc);

        CleanupAfterTransformation();

        return state;
    }

    private void CleanupAfterTransformation()
    {
        // Only gem and view are cleared; content and mc stay referenced.
        gem = null;
        view = null;
    }
}
