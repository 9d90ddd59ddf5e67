using UnityEngine;

/// <summary>
/// Keeps its object alive across scene loads.
/// </summary>
public class DontDestroyOnLoad : MonoBehaviour
{
    void Awake()
    {
        UnityEngine.Object.DontDestroyOnLoad(gameObject);
    }
}
