/*
 * Cycles a sprite's color through the full hue range, starting from startColor's saturation and
 * brightness, then restores the sprite's original color. Registered callbacks fire after each
 * completed run and whenever the object is disabled.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ColorRunner : MonoBehaviour
{
    public tk2dSprite sprite;
    public float speed = 2f;
    public Color startColor;

    private Color originalColor;
    private HSBColor hsbColor;
    private Action OnRunFinish;
    private Coroutine runCoroutine;

    public bool run;

    void Start()
    {
        originalColor = sprite.color;
        // The hue is reset to 0, so each run sweeps the whole range.
        hsbColor = HSBColor.FromColor(startColor);
        hsbColor.h = 0f;
    }

    public void AddFinishCallback(Action callback)
    {
        // Callbacks accumulate, and a callback added twice is invoked twice.
        OnRunFinish += callback;
    }

    void Update()
    {
        if (run)
        {
            run = false;
            Run();
        }
    }

    IEnumerator RunColorCrtn()
    {
        while (hsbColor.h < 1f)
        {
            // The hue rises by speed per second, so speed 2 completes the sweep in about half a
            // second.
            hsbColor.h += speed * Time.deltaTime;
            sprite.color = hsbColor.ToColor();

            yield return null;
        }

        sprite.color = originalColor;
        hsbColor.h = 0f;

        DoFinishCallback();
    }

    public void Run()
    {
        // Coroutines cannot start on an inactive object, so Run does nothing while the object is
        // inactive.
        if (gameObject.activeInHierarchy == true)
        {
            if (runCoroutine != null)
            {
                // Run restarts the coroutine without resetting the hue, so a restart mid-run
                // continues from the current hue.
                StopCoroutine(runCoroutine);
            }
            runCoroutine = StartCoroutine(RunColorCrtn());
        }
    }

    void OnDisable()
    {
        sprite.color = originalColor;
        // Disabling restores the color and fires the callbacks even if no run was in progress.
        DoFinishCallback();
    }

    private void DoFinishCallback()
    {
        if (OnRunFinish != null)
        {
            OnRunFinish();
        }
    }
}
