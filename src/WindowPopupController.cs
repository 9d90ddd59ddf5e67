/*
 * A text popup that skips the curtain and the open-window list, and closes itself after two
 * seconds or on click.
 */
using System.Collections;
using UnityEngine;

public class WindowPopupController : WindowController
{
	[SerializeField]
	private UILabel text;

	public void Awake()
	{
		showHider = false;
	}

	public void Load(string text)
	{
		this.text.text = text;
		Open(false);
		StartCoroutine(BlockWait());
	}

	private IEnumerator BlockWait()
	{
		yield return new WaitForSeconds(2f);
		Close(false);
	}

	private void OnClick()
	{
		Close(false);
	}
}
