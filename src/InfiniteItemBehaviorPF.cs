/*
 * List item that rechecks its visibility only while the populator's drag momentum is nonzero, and
 * does nothing at all when no populator is assigned. On becoming hidden it runs the populator's
 * ItemIsInvisible routine as a coroutine on this item. Clicks forward the data index.
 */
using UnityEngine;
using System;

public class InfiniteItemBehaviorPF : MonoBehaviour 
{
	public UIWidget widget;
	public UIPanel panel;
	public InfiniteListPopulatorPF listPopulator;
	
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
		if(listPopulator != null)
		{
			if(Mathf.Abs(listPopulator.draggablePanel.currentMomentum.y) > 0)
			{
				CheckVisibilty();	
			}
		}
	}
	
	public void Load(System.Object data)
	{
		if(loadProcess != null)
		{
			loadProcess(data);
		}
	}
	
	public bool verifyVisibility()
	{
		return panel.IsVisible(widget);
	}
	
	private void OnClick()
	{
		if(listPopulator != null)
		{
			listPopulator.itemClicked(itemDataIndex);
		}
	}
	
	private void CheckVisibilty()
	{
		
		// This local shadows the field, and comparing it with this.isVisible means only a change
		// of state acts.
		bool isVisible = panel.IsVisible(widget);
		if(isVisible != this.isVisible)
		{
			this.isVisible = isVisible;
			thisCollider.enabled = this.isVisible;
			if(!this.isVisible)
			{
				StartCoroutine(listPopulator.ItemIsInvisible(itemNumber));
			}					
		}
	}
}
