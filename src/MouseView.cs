/*
 * Mouse sprite whose leg rotation tweens run while it moves and stop when it is idle; it starts
 * idle, and Remove destroys its object.
 */
using UnityEngine;

public class MouseView : MonoBehaviour
{
    [SerializeField]
    private TweenRotation leftLegAnimator;
    [SerializeField]
    private TweenRotation rightLegAnimator;
    
	private void Start()
    {
        SetIdle();
	}

	public void SetIdle()
    {
        leftLegAnimator.enabled = false;
        rightLegAnimator.enabled = false;
	}

	public void SetRun()
    {
        leftLegAnimator.enabled = true;
        rightLegAnimator.enabled = true;
    }

    public void Remove()
    {
        Destroy(gameObject);
    }
}
