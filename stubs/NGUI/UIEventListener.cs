// Stand-in for NGUI's UIEventListener: a component that turns the UICamera messages on its object into delegate calls.
using UnityEngine;

public class UIEventListener : MonoBehaviour
{
    public delegate void VoidDelegate(GameObject go);
    public delegate void BoolDelegate(GameObject go, bool state);
    public VoidDelegate onClick;
    public BoolDelegate onPress;

    void OnClick() { onClick?.Invoke(gameObject); }
    void OnPress(bool isPressed) { onPress?.Invoke(gameObject, isPressed); }

    public static UIEventListener Get(GameObject go)
    {
        UIEventListener listener = go.GetComponent<UIEventListener>();
        if (listener == null) listener = go.AddComponent<UIEventListener>();
        return listener;
    }
}
