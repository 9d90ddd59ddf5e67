using UnityEngine;
using DG.Tweening;

public class Sequences : MonoBehaviour {

    public Transform target;

    void Start()
    {
        // Move and rotate share the first second and scale takes the next, so Duration is 2; the
        // inserted X move spans both, and four yoyo loops last 8 seconds.
        Sequence mySequence = DOTween.Sequence();

        // Add a movement tween at the beginning
        mySequence.Append(target.DOMoveY(2, 1));
        // Add a rotation tween at the same time as the previous one
        mySequence.Join(target.DORotate(new Vector3(0, 135, 0), 1));
        // Add a scale tween as soon as the previous one is finished
        mySequence.Append(target.DOScaleY(0.2f, 1));

        // Also insert a movement tween that is relative to the current position
        mySequence.Insert(0, target.DOMoveX(4, mySequence.Duration())
            .SetRelative());

        // Loop the entire sequence 4 times (yoyo style)
        mySequence.SetLoops(4, LoopType.Yoyo);
    }

}
