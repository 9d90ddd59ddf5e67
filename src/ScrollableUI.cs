/*
 * Base for scrollable grid windows that restyle their grid and background when the orientation
 * changes. Each orientation handler runs the base handler, sets the background's aspect source,
 * applies that orientation's column count and cell size to itemsGrid, and then starts the
 * subclass's ChangeOrientationCoroutine. RebuildGrid fades the scroll view out, repositions it,
 * runs the RebuildGridChangeablePart hook and fades it back in.
 */
using System;
using System.Collections;
using UnityEngine;

public abstract class ScrollableUI : BaseUI 
{
	[SerializeField]
	private Vector2 cellSizesLandscape;
	[SerializeField]
	private Vector2 cellSizesPortrait;

	[SerializeField]
	private int columnCountLandscape;
	[SerializeField]
	private int columnCountPortrait;

	[SerializeField]
	UITexture background;

	[SerializeField]
	private UIPanel scrollViewPanel;
	[SerializeField]
	protected UIScrollView scrollView;
	[SerializeField]
	protected TweenPosition scrollViewAnimator;
	[SerializeField]
	protected UIGrid itemsGrid;
	[SerializeField]
	protected TweenPosition[] animatorsList;
	
	[SerializeField]
	private UIPanel animatorsPanel;

	protected override void OnChangeOrientationToLandscape(object sender, EventArgs e)
	{
		base.OnChangeOrientationToLandscape(sender, e);
		SetBackgroundForLandscape();
		ChangeGridProperties(columnCountLandscape, cellSizesLandscape);
		StartCoroutine(ChangeOrientationCoroutine());
	}

	protected override void OnChangeOrientationToPortrait(object sender, EventArgs e)
	{
		base.OnChangeOrientationToPortrait(sender, e);
		SetBackgroundForPortrait();
		ChangeGridProperties(columnCountPortrait, cellSizesPortrait);
		StartCoroutine(ChangeOrientationCoroutine());
	}

	protected abstract IEnumerator ChangeOrientationCoroutine();

	public void ResetScrollView()
	{
		// The grid is repositioned before the scroll view resets, so the reset uses the new
		// content bounds.
		itemsGrid.Reposition();
		scrollView.ResetPosition();
	}

	private void SetBackgroundForLandscape()
	{
		background.keepAspectRatio = UIWidget.AspectRatioSource.BasedOnWidth;
	}

	private void SetBackgroundForPortrait()
	{
		background.keepAspectRatio = UIWidget.AspectRatioSource.BasedOnHeight;
	}

	protected void HideAnimatedElements()
	{
		scrollViewPanel.alpha = 0;
		animatorsPanel.alpha = 0;
	}

	protected void ShowAnimatedElements()
	{
		scrollViewPanel.alpha = 1;
		animatorsPanel.alpha = 1;
	}
	
	private void ChangeGridProperties(int columnCount, Vector2 cellsSize)
	{
		itemsGrid.maxPerLine = columnCount;
		itemsGrid.cellWidth = cellsSize.x;
		itemsGrid.cellHeight = cellsSize.y;
		itemsGrid.Reposition();
	}

	public void AnimateForExit()
	{
		// Only the first animator's finish opens the map, so animatorsList must hold at least one
		// element.
		animatorsList[0].SetOnFinished(() =>
		{
			GlobalSceneManager.instance.ShowMapAccordingToContext ();
		});
		Array.ForEach(animatorsList, (f) => f.PlayReverse());
		scrollViewAnimator.AnimateFromCurrentPosition(new Vector2(0, -Screen.height * Ratio));
	}

	public void RebuildGrid() 
	{
		// StartCoroutine cannot run on an inactive object, so the rebuild is skipped in that case.
		if (gameObject.activeInHierarchy) {
		    StartCoroutine(RebuildGridCrtn());
		}
	}

	protected IEnumerator RebuildGridCrtn() {
		// At 2 alpha per second each fade takes about half a second; at 60 frames per second each
		// step is about 0.033.
		float fadeSpeed = 2;
		while (scrollView.panel.alpha > 0)
		{
			scrollView.panel.alpha -= Time.deltaTime * fadeSpeed;
			yield return new WaitForEndOfFrame();
		}
		
		// The loop can overshoot below 0, so alpha is set to exactly 0; the same applies to 1
		// after the fade-in.
		scrollView.panel.alpha = 0;
        ResetScrollView();

		RebuildGridChangeablePart();
		
		yield return new WaitForEndOfFrame();

		while (scrollView.panel.alpha < 1)
		{
			scrollView.panel.alpha += Time.deltaTime * fadeSpeed;
			yield return new WaitForEndOfFrame();
		}

		scrollView.panel.alpha = 1;
	}

	protected virtual void RebuildGridChangeablePart()
	{

	}

}
