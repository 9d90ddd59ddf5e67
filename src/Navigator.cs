using UnityEngine;

/// <summary>
/// The map's pull-out button panel: ToggleState slides it open or closed; ForceSetPosition puts it
/// where its state says, shifted left by the landscape padding of ChangeNavigatorPositionUtil.
/// </summary>
public class Navigator : MonoBehaviour
{
    [SerializeField]
    private Vector3 openedPosition;
    [SerializeField]
    private Vector3 closedPosition;
    [SerializeField]
    private float slideDuration = 0.3f;

    private bool isOpened;

    public void ToggleState()
    {
        isOpened = !isOpened;
        ForceSetPosition(true);
    }

    public void ForceSetPosition(bool animated)
    {
        ChangeNavigatorPositionUtil util = GetComponent<ChangeNavigatorPositionUtil>();
        float padding = util != null ? util.PaddingCoef() : 0f;
        Vector3 target = (isOpened ? openedPosition : closedPosition) - new Vector3(padding, 0f, 0f);

        if (animated)
            TweenPosition.Begin(gameObject, slideDuration, target);
        else
            transform.localPosition = target;
    }
}
