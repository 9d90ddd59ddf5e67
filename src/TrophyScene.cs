/*
 * Trophy scene that adds its orientation handler in Start and removes it in OnDestroy, so the
 * global event lets go of it along with the scene.
 */
using UnityEngine;

public class TrophyScene : BaseScene {
	
	protected override void Awake ()
	{
		base.Awake ();
	}
	
	protected override void Start ()
	{
		GlobalSceneManager.instance.onScreenOrientationChange += UpdateOrientation;
	}
	
	protected override void OnDestroy ()
	{
		GlobalSceneManager.instance.onScreenOrientationChange -= UpdateOrientation;
	}
}
