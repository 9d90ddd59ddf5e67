/*
 * Holds touch zoom and move flags plus a camera layer mask.
 */
using UnityEngine;

public class InputRestrictions  {

    public bool TouchZoomAvailable;
    public bool TouchMoveAvailable;
    public LayerMask cameraLayerMask;
}
