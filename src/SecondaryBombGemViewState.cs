/*
 * Second stage of a bomb: the bomb's gem clip plays "_bomb2" and a pooled explosion clip is added,
 * which Blow and Cleanup return before the bomb handling.
 */
using UnityEngine;

public class SecondaryBombGemViewState : BombGemViewState
{
    private MovieClip explosionMC;

    public void TransformFromBomb(GemView view, GemData gem, GemContent content, MovieClip mc)
    {
        this.view = view;
        this.gem = gem;
        this.content = content;
        this.mc = mc;

        // frontMC is not set on this object, so the bomb Blow and Cleanup skip the front push.
        SwitchBombToSecondaryBomb();
    }

    private void SwitchBombToSecondaryBomb()
    {
        mc.Play("_bomb2", string.Empty);

        explosionMC = ContentHelper.instance.specialEffect.explosion.Pop();

        explosionMC.transform.parent = view.transform;
        explosionMC.transform.localScale = SCALE_VECTOR;
        // The explosion sits three quarters of a cell left and up, one unit back on z.
        explosionMC.transform.localPosition = new Vector3(-PlayPanel.CELL_WIDTH * 0.75f, PlayPanel.CELL_HEIGHT * 0.75f, 1);

        explosionMC.Play();
    }

    public override void Blow()
    {
        ContentHelper.instance.specialEffect.explosion.Push(explosionMC);

        base.Blow();
    }

    public override void Cleanup()
    {
        ContentHelper.instance.specialEffect.explosion.Push(explosionMC);

        base.Cleanup();
    }
}
