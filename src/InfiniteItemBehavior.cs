/*
 * Tracks whether this list item lies inside its panel's visible area. It rechecks each frame only
 * while the populator's drag momentum is nonzero or the spring panel is enabled. A change toggles
 * the collider and, on becoming hidden, reports the item number to the populator. Clicks pass the
 * data index back, and Reset followed by LateReset reassigns the index and rechecks.
 */
using UnityEngine;
using System;

public class InfiniteItemBehavior : MonoBehaviour {

	public UIWidget visabiltyChekingObject;
	public UIPanel panel;
	public InfiniteListPopulator listPopulator;
	public SpringPanel springPanel;
	
	public int itemNumber;
	public int itemDataIndex;
	
	public Action<System.Object> loadProcess;

	private BoxCollider thisCollider;

	private bool isVisible = true;
	
	private void Awake()
	{
		this.transform.localScale = Vector3.one;
	}
	
	private void Start()
	{
		thisCollider = this.GetComponent<BoxCollider>();
	}

	private void Update()
	{
		if(Mathf.Abs(listPopulator.draggablePanel.currentMomentum.y) > 0 || springPanel.enabled)
		{
			CheckVisibilty();	
		}
	}
	
	private void OnClick()
	{
		listPopulator.itemClicked(itemDataIndex);
	}
	
	public void Load(System.Object data)
	{
		if(loadProcess != null)
		{
			loadProcess(data);
		}
	}
	
	public bool VerifyVisibility()
	{
		return panel.IsVisible(visabiltyChekingObject);
	}

	public void Reset(int indexInPool)
	{
		this.itemNumber = indexInPool;
		this.itemDataIndex = indexInPool;
		isVisible = true;
	}

	public void LateReset()
	{
		// Before Start has run the collider is still null, so this call does nothing.
		if(this.thisCollider != null)
		{
			thisCollider.enabled = true;
			CheckVisibilty();
		}
	}

	public void CheckVisibilty()
	{
		bool nowIsVisible = VerifyVisibility();
		// Acts only on a transition, so the populator hears once each time the item becomes hidden
		// rather than every frame.
		if(nowIsVisible != isVisible)
		{
			isVisible = nowIsVisible;
			if(this.thisCollider != null)
			{
				thisCollider.enabled = isVisible;
			}
			if(!isVisible)
			{
				listPopulator.ItemIsInvisible(itemNumber);
			}					
		}
	}
}
