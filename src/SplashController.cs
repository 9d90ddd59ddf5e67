/*
 * Keeps the loading splash alive across scene loads, sets its localized caption once, and switches
 * its background between width-based and height-based aspect when its own OrientationController
 * fires.
 */
using System;
using UnityEngine;

public class SplashController : MonoBehaviour
{
	public static SplashController instance { get; private set; }
	
	[SerializeField]
	private UILabel label;

	[SerializeField]
	private OrientationController orientationController;
	
	[SerializeField]
	protected UITexture orientableBackground;

	private void Awake() 
	{
		// Each Awake overwrites instance, so the latest splash becomes the one that other code
		// reaches.
		instance = this;
		DontDestroyOnLoad(gameObject);
		label.text = LocaleManager.instance.GetItem("splash-label");

		orientationController.ToLandscapeEvent += OnChangeOrientationToLandscape;
		orientationController.ToPortraitEvent += OnChangeOrientationToPortrait;
	}
	
	private void OnChangeOrientationToLandscape(object sender, EventArgs e)
	{
        SetBackgroundForLandscape();
    }

    private void OnChangeOrientationToPortrait(object sender, EventArgs e)
    {
        SetBackgroundForPortrait();
    }

    private void SetBackgroundForLandscape()
	{
		orientableBackground.keepAspectRatio = UIWidget.AspectRatioSource.BasedOnWidth;
	}

	private void SetBackgroundForPortrait()
	{
		orientableBackground.keepAspectRatio = UIWidget.AspectRatioSource.BasedOnHeight;
	}
}
