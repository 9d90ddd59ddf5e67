/*
 * Polls Screen.orientation every frame and raises ToLandscapeEvent or ToPortraitEvent only when it
 * changes; Start resets the stored value to Unknown before the first check.
 */
using System;
using UnityEngine;

public class OrientationController : MonoBehaviour
{
    public delegate void Orientation(object sender, EventArgs e);

    ScreenOrientation orientationCurrent;

    public event Orientation ToLandscapeEvent;

    public event Orientation ToPortraitEvent;

    void Start()
    {
        orientationCurrent = ScreenOrientation.Unknown;

        UpdateOrientation();
    }

    void Update()
    {
        UpdateOrientation();
    }

    public bool IsLandscape()
    {
        // Only the two portrait values count as portrait; Unknown, face up or down and
        // auto-rotation count as landscape.
        if (orientationCurrent == ScreenOrientation.Portrait || orientationCurrent == ScreenOrientation.PortraitUpsideDown)
            return false;
        else
            return true;
    }

    public void UpdateOrientation()
    {
        ScreenOrientation orientationNewCandidate = Screen.orientation;

        // An unchanged orientation raises nothing, so subscribers fire once per change.
        if (orientationCurrent == orientationNewCandidate)
            return;

        orientationCurrent = orientationNewCandidate;

        if (IsLandscape())
            ToLandscape();
        else
            ToPortrait();
    }

    void ToLandscape()
    {
        if (ToLandscapeEvent != null)
            ToLandscapeEvent(this, EventArgs.Empty);
    }

    void ToPortrait()
    {
        if (ToPortraitEvent != null)
            ToPortraitEvent(this, EventArgs.Empty);
    }
}
