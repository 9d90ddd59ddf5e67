/*
 * Places a broom animation at the play panel's centre and loops it, mirroring the sprite
 * horizontally after each finished run so it sweeps back and forth until the object is destroyed.
 */
using UnityEngine;

public class BroomController : MonoBehaviour
{
	private tk2dSpriteAnimator animator;
	private tk2dSprite sprite;
	
	void Awake()
	{
		SetPositionToPlayPanelCenter();
		
		sprite = this.transform.GetComponentInChildren<tk2dSprite>();
		sprite.SortingOrder = 6;
		
		animator = this.transform.GetComponentInChildren<tk2dSpriteAnimator>();
		animator.AnimationCompleted = OnAnimFinish;
		animator.Play();
	}
	
	private void OnAnimFinish(tk2dSpriteAnimator anmtr, tk2dSpriteAnimationClip animation)
	{
		if(animator != null && sprite != null)
		{
			sprite.FlipX = !sprite.FlipX;
			
			animator.Play();
		}
	}
	
	private void SetPositionToPlayPanelCenter()
	{
		gameObject.transform.parent = PlayPanel.instance.transform;
		gameObject.transform.localPosition = PlayPanel.instance.GetPlayPanelLocalCenter();
	}
}
