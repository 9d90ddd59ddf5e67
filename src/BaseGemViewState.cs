/*
 * Base for gem view states: Load records the gem and its view, and the other hooks do nothing
 * until a subclass overrides them to build, hint, blow, release or swap the clip in mc.
 */
using UnityEngine;

public class BaseGemViewState
{
    public static float SCALE = 0.4f;
    public static Vector3 SCALE_VECTOR = new Vector3(SCALE, SCALE);

    protected GemData gem;
    protected GemView view;

    public MovieClip mc { get; protected set; }

    public virtual void Load(GemData gem, GemView view)
    {
        this.gem = gem;
        this.view = view;
    }

    public virtual void TryForceTransformIn() { }

    public virtual void ShowHint() { }

    public virtual void Blow() { }

    public virtual void Blow(System.Action showPartsFunc) { }

    public virtual void Cleanup() { }

    /// <summary>
    /// Returning this means the owning GemView keeps the same state object.
    /// </summary>
    public virtual BaseGemViewState TransformOut() { return this; }
}
