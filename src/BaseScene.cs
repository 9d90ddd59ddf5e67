/*
 * Provides empty virtual Unity lifecycle and orientation hooks, so derived scene components
 * override only what they need.
 */
using UnityEngine;

public class BaseScene : MonoBehaviour
{
    protected virtual void Awake()
    {
    }

    protected virtual void Start()
    {
    }

    protected virtual void Update()
    {
    }

    protected virtual void OnDestroy()
    {
    }

    protected virtual void UpdateOrientation(ScreenOrientation newOrientation)
    {
    }
}
