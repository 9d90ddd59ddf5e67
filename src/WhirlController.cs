/*
 * Animates a whirl sprite that spins while enabled. MoveTo slides it to another cell view, hands
 * the whirl to that cell through the whirls manager and destroys this object. PlayDeathAnimation
 * either destroys it at once or spins, grows and fades it over deathAnimDuration. The idle spin
 * reads rotationSpeed, which the move and the death animation raise while they run.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class WhirlController : MonoBehaviour
{
    public float movSpeed = 500f;
    public float minRotationSpeed = 150f;
    public float maxRotationSpeed = 300f;

    public float deathScaleFactor = 1.2f;
    public float deathAnimDuration = 1f;

    public CellView originalCellView;

    private Transform cachedTransform;

    private System.Action OnFinishCallback;

    private CellView destCellView;

    private float rotationSpeed;

    private tk2dSprite sprite;

    private void Awake()
    {
        rotationSpeed = minRotationSpeed;
        cachedTransform = transform;
        cachedTransform.position = new Vector3(cachedTransform.position.x, cachedTransform.position.y, -5f);
        sprite = GetComponentInChildren<tk2dSprite>();
    }

    public void MoveTo(CellView destCellView, System.Action Callback)
    {
        // Coroutines cannot start on an inactive object, so the callback runs at once and nothing
        // moves.
        if (gameObject.activeInHierarchy)
        {
            originalCellView.DetachWhirl();

            this.destCellView = destCellView;
            Vector3 dest = destCellView.transform.position;
            OnFinishCallback = Callback;

            StartCoroutine(MoveToCrtn(dest));
        }
        else
        {
            if (Callback != null)
                Callback();
        }
    }

    public void PlayDeathAnimation(bool isSilently)
    {
        if (isSilently)
        {
            Destroy(gameObject);
        }
        else if (gameObject.activeInHierarchy)
        {
            StartCoroutine(DeathAnimationCrtn());
        }
    }

    private IEnumerator MoveToCrtn(Vector3 dest)
    {
        dest.z = cachedTransform.position.z;
        Vector3 delta = dest - cachedTransform.position;
        Vector3 dir = delta.normalized;
        float dist = delta.magnitude;
        float passedDist = 0f;
        float step = 0f;

        rotationSpeed = maxRotationSpeed;

        while (passedDist < dist)
        {
            step = movSpeed * Time.deltaTime;
            // Full step for the first half of the path, because Lerp clamps a negative t. After
            // that the step shrinks linearly to half at the destination; at 75% of the path it is
            // 0.75 of the full step.
            step = Mathf.Lerp(step, 0f, passedDist / dist - 0.5f);
            passedDist += step;
            cachedTransform.position += dir * step;
            yield return null;
        }

        MovementFinished();
    }

    private void MovementFinished()
    {
        // The destination cell gets a whirl through the manager and is activated, then this object
        // is destroyed silently, so a different object holds the whirl afterwards.
        PlayPanel.instance.whirlsManager.AddWhirl(destCellView, true);
        destCellView.whirlController.gameObject.SetActive(true);

        PlayDeathAnimation(true);

        rotationSpeed = minRotationSpeed;

        if (OnFinishCallback != null)
        {
            OnFinishCallback();
            OnFinishCallback = null;
        }
    }

    void OnEnable()
    {
        StartCoroutine(IdleAnimationCrtn());
    }

    IEnumerator IdleAnimationCrtn()
    {
        while (true)
        {
            cachedTransform.Rotate(Vector3.forward, rotationSpeed * Time.deltaTime);

            yield return null;
        }
    }

    IEnumerator DeathAnimationCrtn()
    {
        Color color = sprite.color;
        color.a = 1;

        // Every rate is divided by deathAnimDuration. With 1 second and factor 1.2, scale grows
        // 20% of its current value per second, compounding, while alpha falls from 1 to 0.
        rotationSpeed = maxRotationSpeed / deathAnimDuration;
        var scaleSpeed = (deathScaleFactor - 1) / deathAnimDuration;
        var fadeSpeed = 1 / deathAnimDuration;

        for (float t = 0; t < deathAnimDuration; t += Time.deltaTime)
        {
            cachedTransform.localScale = cachedTransform.localScale + cachedTransform.localScale * scaleSpeed * Time.deltaTime;

            color.a -= fadeSpeed * Time.deltaTime;
            sprite.color = color;

            yield return null;
        }

        Destroy(gameObject);
    }
}
