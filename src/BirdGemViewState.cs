/*
 * Shows a bird gem from the bird pool of its color and loops its idle animation; on Blow it puts a
 * pooled boom clip at the same spot, which then flies upward and returns to its own pool.
 */
using UnityEngine;

public class BirdGemViewState : BaseGemViewState
{
    private BirdContent content;

    public override void Load(GemData gem, GemView view)
    {
        base.Load(gem, view);

        content = ContentHelper.instance.GetColor(gem.color).bird;
        
        mc = content.bird.Pop();

        mc.transform.parent = view.transform;
        mc.transform.localScale = SCALE_VECTOR;
        // Fixed offsets are used instead of measured sprite bounds, so the clip sits 31 units left
        // and 32 up of the view origin.
        float birdWidth = 31f;
        float birdHeight = 32f;
        mc.transform.localPosition = new Vector3(-birdWidth, birdHeight);

        mc.Play("_normal", "_hint");
    }

    public override void ShowHint()
    {
        base.ShowHint();

        System.Action onPlayFinish = delegate()
        {
            mc.Play("_normal", "_hint");
        };

        mc.Play("_hint", string.Empty, onPlayFinish);
    }

    public override void Blow()
    {
        base.Blow();

        MovieClip boomMC = content.boom.Pop();

        // The boom is parented to the view's parent, not the view, so it stays visible after
        // GemView deactivates the blown view; copying the view's localPosition puts it on the same
        // spot in that shared parent space.
        boomMC.transform.parent = view.transform.parent;
        boomMC.transform.localScale = SCALE_VECTOR;
        boomMC.transform.localPosition = view.transform.localPosition;

        System.Action onPlayFinish = delegate()
        {
            boomMC.Pause();

            // After the boom animation, it rises 800 units over one second and is pushed back to
            // the boom pool when the tween finishes.
            TweenPosition tween = boomMC.gameObject.AddComponent<TweenPosition>();
            tween.duration = 1f;
            tween.from = boomMC.transform.localPosition;
            tween.to = boomMC.transform.localPosition + new Vector3(0, 800f, 0);
            tween.eventReceiver = boomMC.gameObject;
            EventDelegate.Add(tween.onFinished, delegate()
                { content.boom.Push(boomMC); });
        };

        boomMC.Play(onPlayFinish);

        if (content != null)
        {
            content.bird.Push(mc);
        }

        base.Cleanup();
    }

    public override void Cleanup()
    {
        content.bird.Push(mc);

        base.Cleanup();
    }
}
