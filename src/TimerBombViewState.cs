/*
 * Shows a timer bomb gem using a clip from its colour's timer bomb pool, and keeps its turn
 * counter label up to date. Load must run before Cleanup, since Cleanup pushes to content without
 * a null check.
 */
using System;
using UnityEngine;

/// <summary>
/// State for bomb
/// </summary>
public class TimerBombViewState : BaseGemViewState
{
    /// <summary>
    /// Refernece to content needed to store movieclip of bomb when it dissapeared
    /// </summary>
    private TimerBombContent content;

    public TimerBombViewState()
    {
    }

    public override void Load(GemData gem, GemView view)
    {
        base.Load(gem, view);

        content = ContentHelper.instance.GetColor(gem.color).timerbomb;
        mc = content.timerbomb.Pop();

        mc.transform.parent = view.transform;
        mc.transform.localScale = SCALE_VECTOR;

        float width = 30;
        float height = 30;
        // Uses a fixed offset of 30 units left and up, not one measured from the sprite bounds.
        mc.transform.localPosition = new Vector3(-width, height);
        mc.Play("_normal", string.Empty, null);
    }

    public override void ShowHint()
    {
        base.ShowHint();
    }

    public void updateTimer()
    {
        view.SetBombTimerVisibility();
        // Makes the timer visible and writes turnsTillExplosion as plain text, so 3 shows as "3".
        view.TimerBomb.GetComponent<UILabel>().text = gem.turnsTillExplosion.ToString();
    }

    public override void Blow()
    {
        base.Blow();
        
        MovieClip boomMC = ContentHelper.instance.specialEffect.boom.Pop();
        boomMC.transform.parent = view.transform.parent;
        boomMC.transform.localScale = SCALE_VECTOR;
        boomMC.transform.localPosition = view.transform.localPosition - new Vector3(PlayPanel.CELL_WIDTH * 0.7f, -PlayPanel.CELL_HEIGHT * 0.7f);

        Action action = delegate ()
        {
            ContentHelper.instance.specialEffect.boom.Push(boomMC);
        };

        boomMC.Play(action);

        if (content != null)
            content.timerbomb.Push(mc);

        // Calls base.Cleanup so the clip pushed above is not pushed again by this class's
        // override.
        base.Cleanup();
    }

    public override void Cleanup()
    {
        content.timerbomb.Push(mc);
        
        base.Cleanup();
    }
}
