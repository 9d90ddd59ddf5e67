/*
 * Plays the click sound on press down only, not on release.
 */
using UnityEngine;

public class ButtonSound : MonoBehaviour
{
	void OnPress(bool pressed)
	{
		if (pressed) {
			AudioManager.instance.Play("click");
		}
	}
}
