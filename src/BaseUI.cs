/*
 * Base for UI components that react to screen orientation. Awake subscribes the two virtual
 * handlers to the serialized OrientationController, and OnDestroy stops coroutines and
 * unsubscribes them. Derived classes override the handlers and must call base Awake and OnDestroy
 * so the subscriptions stay paired.
 */
using UnityEngine;

public class BaseUI : MonoBehaviour
{
    [SerializeField]
    protected UIRoot uiRoot;
    [SerializeField]
    protected OrientationController orientationController;

    public static Transform panelRune;

    /// <summary>
    /// Scale from screen pixels to UI units; e.g. activeHeight 1280 on a 640-pixel-high screen
    /// gives 2.
    /// </summary>
    public float Ratio => uiRoot.activeHeight / (float)Screen.height;

    protected virtual void Awake()
    {
        orientationController.ToLandscapeEvent += OnChangeOrientationToLandscape;
        orientationController.ToPortraitEvent += OnChangeOrientationToPortrait;
    }

    protected virtual void Start()
    {
    }

    protected virtual void OnDestroy()
    {
        StopAllCoroutines();
        orientationController.ToLandscapeEvent -= OnChangeOrientationToLandscape;
        orientationController.ToPortraitEvent -= OnChangeOrientationToPortrait;
    }

    protected virtual void OnChangeOrientationToLandscape(object sender, System.EventArgs e)
    {
    }

    protected virtual void OnChangeOrientationToPortrait(object sender, System.EventArgs e)
    {
    }
}
