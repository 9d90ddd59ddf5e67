// Stands in for the native side of the store, ads and sign-in plugins: their answers arrive later, over game time (frame loop).
using System;
using System.Collections;
using UnityEngine;

internal class StandInTimer : MonoBehaviour
{
    static StandInTimer runner;

    // Runs the action after the given game seconds (0 = next frame).
    public static void After(float seconds, Action action)
    {
        if (runner == null)
        {
            GameObject go = new GameObject("StandInTimer");
            DontDestroyOnLoad(go);
            runner = go.AddComponent<StandInTimer>();
        }
        runner.StartCoroutine(Run(seconds, action));
    }

    static IEnumerator Run(float seconds, Action action)
    {
        if (seconds > 0f)
            yield return new WaitForSeconds(seconds);
        else
            yield return null;
        action();
    }
}
