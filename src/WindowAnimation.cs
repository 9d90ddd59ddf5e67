using UnityEngine;

/// <summary>
/// Base of the window open/close animations. A window without a slide opens and closes at once, so
/// the delegate runs straight away; subclasses replace this with a tween that runs it on finish.
/// </summary>
public class WindowAnimation : MonoBehaviour
{
    public virtual void Open(EventDelegate completeDelegate)
    {
        if (completeDelegate != null)
            completeDelegate.Execute();
    }

    public virtual void Close(EventDelegate completeDelegate)
    {
        if (completeDelegate != null)
            completeDelegate.Execute();
    }
}
