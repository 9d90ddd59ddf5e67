/*
 * Drops an object from the top centre of the play panel to its centre each time it is enabled,
 * then runs the callback. After a 0.8 delay it hides itself, saves the level state and releases an
 * interaction lock.
 */
using UnityEngine;
using System.Collections;
using System;

public class FlugerController : MonoBehaviour
{
	public float movSpeed = 1f;
	
	private Vector3 startPos;
	private Vector3 finPos;
	
	private Transform cachedTransform;
	
	private Action OnMovementFinish;
	
	void Awake()
	{
		cachedTransform = this.transform;
		
		startPos = PlayPanel.instance.GetPlayPanelGlobalTopCenter();
		finPos = PlayPanel.instance.GetPlayPanelGlobalCenter();
		
		// Keeps the object's own depth so only x and y follow the panel positions.
		startPos.z = finPos.z = cachedTransform.position.z;
		
		Init();
	}
	
	private void Init()
	{
		cachedTransform.position = startPos;
	}
	
	public void SetOnMovementFinishCallback(Action callback)
	{
		OnMovementFinish = callback;
	}
	
	private IEnumerator MoveDown()
	{
		while(cachedTransform.position.y > finPos.y)
		{
			cachedTransform.Translate(0f, -movSpeed * Time.deltaTime, 0f);
			
			yield return null;
		}
		
		if(OnMovementFinish != null)
		{
			OnMovementFinish();
		}
		
		this.Invoke(0.8f, SuspendFinish);
	}
	
	private void SuspendFinish()
	{
		Kill();
		
		PlayPanel.instance.SaveLevelState();
		PlayPanel.instance.RemoveInteractionLock();
	}
	
	public void Kill()
	{
		// Deactivating stops the running coroutine, and Init resets the position so the next Run
		// starts again from the top.
		gameObject.SetActive(false);
		
		Init();
	}
	
	void OnEnable()
	{
		StartCoroutine(MoveDown());
	}
	
	public void Run()
	{
		gameObject.SetActive(true);
	}
}
