using UnityEngine;

/// <summary>
/// On/off toggle in the settings and notification windows: shows the child for its state.
/// </summary>
public class Switch : MonoBehaviour
{
    [SerializeField]
    private GameObject onState;
    [SerializeField]
    private GameObject offState;

    public void SetState(bool isOn)
    {
        onState.SetActive(isOn);
        offState.SetActive(!isOn);
    }
}
