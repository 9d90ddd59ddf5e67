/*
 * Shows a movable garbage gem with a clip from the shared movable garbage pool and returns the
 * clip to that pool on Blow or Cleanup.
 */
using UnityEngine;

public class MovableGarbageGemViewState : BaseGemViewState
{
    private MovableGarbageContent content;

    public override void Load(GemData gem, GemView view)
    {
        base.Load(gem, view);

        content = ContentHelper.instance.movableGarbageContent;

        mc = content.movableGarbageHelper.Pop();

        mc.GotoAndStop("_normal");
        mc.transform.parent = view.transform;
        mc.transform.localScale = SCALE_VECTOR;

        tk2dSprite sprite = mc.GetComponentInChildren<tk2dSprite>();
        gem.sprite = sprite;

        float width = sprite.GetBounds().size.x * SCALE;
        float height = sprite.GetBounds().size.y * SCALE;
        // The offset is half the scaled bounds left and up, minus the sprite's scaled local
        // position including z; bounds 60 by 60 give width 24, so x starts at -12.
        mc.transform.localPosition = new Vector3((-width * 0.5f), (height * 0.5f)) - sprite.transform.localPosition * SCALE;
    }

    public override void Blow()
    {
        base.Blow();

        if (content != null)
        {
            content.movableGarbageHelper.Push(mc);
        }

        base.Cleanup();
    }

    public override void Cleanup()
    {
        content.movableGarbageHelper.Push(mc);

        base.Cleanup();
    }
}
