/*
 * Destroys this burst effect object once its sprite animation stops playing.
 */
using UnityEngine;

public class BubbleBurst : MonoBehaviour
{
    [SerializeField]
    private tk2dSpriteAnimator _animator;

    void Update()
    {
        if (false == _animator.Playing)
        {
            Destroy(gameObject);
        }
    }
}
