/*
 * Shows a chest cell with chains, lock and ear overlays, animates them as its state advances, and
 * opens the chest when it is killed. Opening plays the chest animation and then a boom animation.
 * At the same time it throws treasures from the cell toward the chest condition icon and reports
 * when all of them have finished.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Collections;

public class ChestViewController : MonoBehaviour
{
	public int treasureCount = 1;

	private ChestTreasure treasurePrefab;

	private tk2dSpriteAnimator tk2dAnimator;
	private Animator unityAnimator;

	private CellData cellData;

	private int stateNum;
	private int stateIndex;

	/// <summary>
	/// Item ids are offset by this value to get the state number.
	/// </summary>
	private int ID = 26;
	private bool bInited;

	public bool playanim;

	public GameObject chainsGO;
	public GameObject lockGO;
	public GameObject earGO;

	void Start()
	{
		// The prefab is loaded in Start, so it is null if treasures are thrown before Start runs.
		treasurePrefab = Resources.Load<ChestTreasure>("specialTiles/сhest_treasure");
	}

	void Update()
	{
		// Setting playanim to true plays the lock drop once on the next frame and clears the flag.
		if (playanim)
		{
			playanim = false;
			DropLock();
		}
	}

	public void SetInitialState(int itemId, CellData cellData)
	{
		if (tk2dAnimator == null)
		{
			tk2dAnimator = GetComponentInChildren<tk2dSpriteAnimator>();
		}

		if (unityAnimator == null)
		{
			unityAnimator = GetComponentInChildren<Animator>();
		}

		this.cellData = cellData;

		// bInited is still false during this first SetState, so overlays are shown or hidden
		// without tweening. For example, itemId 27 gives state 1, which hides the chains and shows
		// the lock and ear. itemId 26 gives state 0, which hides all three.
		stateNum = itemId - ID;
		SetState(stateNum);

		bInited = true;
	}

	private void SetState(int stateNum)
	{
		stateIndex = stateNum;

		// A negative state changes no overlays. State 0 drops the lock, state 1 fades the chains,
		// and higher states do nothing.
		if (stateIndex >= 0)
		{
			switch (stateIndex + 1)
			{
				case 0:
					break;
				case 1:
					DropLock();
					break;
				case 2:
					FadeChains();
					break;
			}
		}
	}

	/// <summary>
	/// After SetInitialState, moving between states plays the tweens instead of just toggling
	/// visibility.
	/// </summary>
	public void SetPrevState()
	{
		SetState(stateIndex - 1);
	}

	public void SetNextState()
	{
		SetState(stateIndex + 1);
	}

		public GameObject boomGO;

	public void Kill(Action OnChestOpen = null, Action OnTreasuresDestroy = null)
	{
		// The chest object is destroyed before OnChestOpen runs, so the callback must not rely on
		// this component.
		Action callback = () =>
		{
			Destroy(gameObject);

			if (OnChestOpen != null)
			{
				OnChestOpen();
			}
		};

		OpenChest(callback, OnTreasuresDestroy);
	}

	IEnumerator WaitAnimDone(tk2dSpriteAnimator anmtr, Action callback = null)
	{
		if (anmtr != null)
		{
			// This finishes when the animator stops playing. A null animator calls back at once.
			while (anmtr.Playing)
			{
				yield return null;
			}
		}

		if (callback != null)
		{
			callback();
		}
	}

	private void FadeChains()
	{
		// The fade needs the chains visible, so all three overlays are activated before the color
		// tween plays.
		if (bInited)
		{
			chainsGO.SetActive(true);
			lockGO.SetActive(true);
			earGO.SetActive(true);

			tk2dPFColorTweener kct = chainsGO.GetComponent<tk2dPFColorTweener>();
			if (kct != null)
			{
				kct.Play(true);
			}
		}
		else
		{
			chainsGO.SetActive(false);
			lockGO.SetActive(true);
			earGO.SetActive(true);
		}
	}

	private void DropLock()
	{
		if (bInited)
		{
			chainsGO.SetActive(false);
			lockGO.SetActive(true);
			earGO.SetActive(true);
			//lock

			TweenPosition posScr = lockGO.GetComponent<TweenPosition>();
			if (posScr != null)
			{
				// Each tween is reset before it plays forward, so repeated drops start from the
				// beginning.
				posScr.ResetToBeginning();
				posScr.PlayForward();
			}

			TweenRotation rotScr = lockGO.GetComponent<TweenRotation>();
			if (rotScr != null)
			{
				rotScr.ResetToBeginning();
				rotScr.PlayForward();
			}

			tk2dPFColorTweener tkc = lockGO.GetComponent<tk2dPFColorTweener>();
			if (tkc != null)
			{
				tkc.Play(true);
			}

			//earGO
			TweenPosition posScrEar = earGO.GetComponent<TweenPosition>();
			if (posScrEar != null)
			{
				posScrEar.ResetToBeginning();
				posScrEar.PlayForward();
			}

			TweenRotation rotScrEar = earGO.GetComponent<TweenRotation>();
			if (rotScrEar != null)
			{
				rotScrEar.ResetToBeginning();
				rotScrEar.PlayForward();
			}

			tk2dPFColorTweener tkcEar = earGO.GetComponent<tk2dPFColorTweener>();
			if (tkcEar != null)
			{
				tkcEar.Play(true);
			}
		}
		else
		{
			chainsGO.SetActive(false);
			lockGO.SetActive(false);
			earGO.SetActive(false);
		}
	}

	private void OpenChest(Action onChestOpen = null, Action OnAllTreasuresDestroyed = null)
	{
		chainsGO.SetActive(false);
		lockGO.SetActive(false);
		earGO.SetActive(false);

		Action callback = () =>
		{
			// The boom step runs only after the chest animation ends. The chest is destroyed only
			// after the boom animation ends, which needs a tk2dSpriteAnimator on boomGO.
			boomGO.SetActive(true);
			

			tk2dSpriteAnimator tkc = boomGO.GetComponent<tk2dSpriteAnimator>();
			if (tkc != null)
			{
				tkc.Play();
				 StartCoroutine(WaitAnimDone(tkc, onChestOpen));	
			}
			
		};

		tk2dAnimator.Play();

		StartCoroutine(WaitAnimDone(tk2dAnimator, callback));

		// The level's chest count drops as soon as opening starts, not when the animations end.
		PlayPanel.instance.level.cells.currentChestCount--;
		
		// Treasures fly while the chest animations play.
		ThrowTreasures(OnAllTreasuresDestroyed);
	}

	private void ThrowTreasures(Action OnAllTreasuresDestroyed = null)
	{
		if (treasurePrefab != null)
		{
			// All treasures share this counter through the closure.
			int destroyedTreasureCount = 0;

			Vector3 firstPoint = transform.position;
			firstPoint.z = 0f;

			Action OnTreasureDestroy = () =>
			{
				destroyedTreasureCount++;

				// With treasureCount 3, the third finished treasure fires OnAllTreasuresDestroyed.
				// If no treasures are spawned, it never fires.
				if (destroyedTreasureCount >= treasureCount)
				{
					if (OnAllTreasuresDestroyed != null)
					{
						OnAllTreasuresDestroyed();
					}
				}
			};

			if (PlayPanel.instance.level.treasureCountStack != null)
			{
				// A level-supplied stack overrides the inspector count, one value per opened
				// chest.
				treasureCount = PlayPanel.instance.level.treasureCountStack.Pop();
			}
			
			for (int i = 0; i < treasureCount; i++)
			{
				ChestTreasure ct = (ChestTreasure)Instantiate(treasurePrefab, firstPoint, Quaternion.identity);
				ct.Go(
					CalcFirstTreasurePoint(),
					CalcSecondTreasurePoint(),
					OnTreasureDestroy);
			}
		}
	}

	private Vector3 CalcFirstTreasurePoint()
	{
		float minY = PlayPanel.instance.GetPlayPanelGlobalBottomCenter().y;
		float minX = PlayPanel.instance.GetPlayPanelGlobalTopLeftCorner().x;
		float maxX = PlayPanel.instance.GetPlayPanelGlobalTopRightCorner().x;

		Vector3 firstPoint = PlayPanel.instance.GetCellViewGlobalPosition(cellData);
		// The horizontal offset is 1 to 2.5 cell widths to a random side, and the vertical offset
		// is the same range downward. For example, a cell at (0, 0) with offsets 1.8 and -2.0
		// lands at (±1.8, -2.0). If the panel bottom is -1.5, y is raised to -1.5.
		float cellWidthOffset = UnityEngine.Random.Range((float) PlayPanel.CELL_WIDTH, 2.5f * PlayPanel.CELL_WIDTH);
		float cellHeightOffset = -UnityEngine.Random.Range((float) PlayPanel.CELL_WIDTH, 2.5f * PlayPanel.CELL_WIDTH);
		// Random.Range(0, 2) returns 0 or 1, so the side is left or right with equal odds.
		cellWidthOffset *= UnityEngine.Random.Range(0, 2) == 0 ? -1 : 1;
		firstPoint.x += cellWidthOffset;
		firstPoint.y += cellHeightOffset;
		firstPoint.z = 0f;

		// The point is clamped to the panel's bottom and its left and right edges. It is not
		// clamped at the top.
		if (firstPoint.y < minY)
		{
			firstPoint.y = minY;
		}

		if (firstPoint.x < minX)
		{
			firstPoint.x = minX;
		}

		if (firstPoint.x > maxX)
		{
			firstPoint.x = maxX;
		}

		return firstPoint;
	}

	private Vector3 CalcSecondTreasurePoint()
	{
		Vector3 secondPoint = Vector3.zero;

		// The target is the chest condition icon in the NGUI layer, converted to tk2d world space.
		// If the icon is missing, treasures fly to the world origin.
		GameObject treasure = GameObject.Find("ico_condition_chest");
		if (treasure != null)
		{
			secondPoint = treasure.transform.position;
			secondPoint.z = 0f;
			secondPoint = NguiHelper.NGUIToTk2dWorldPoint(secondPoint);
		}

		return secondPoint;
	}
}
