/*
 * Moves a treasure sprite in two legs: a ballistic throw to a first point, then a Bezier flight to
 * a second point. When the flight ends, the object is disabled, or the screen orientation changes,
 * it invokes the finish callback once and destroys itself.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ChestTreasure : MonoBehaviour
{
	tk2dSprite sprite;
	Ballistics bal;
	Bezier bezier;

	bool IsMovFin;
	Action OnFinishCallBack;

	ScreenOrientation startOrient;

	Vector3 firstPoint;
	Vector3 secondPoint;

	void Init()
	{
		if (sprite == null)
		{
			sprite = GetComponent<tk2dSprite>();
		}

		if (bal == null)
		{
			bal = GetComponent<Ballistics>();
		}

		if (bezier == null)
		{
			bezier = GetComponent<Bezier>();
		}

		SetRandomTreasureSprite();
	}

	void FixedUpdate()
	{
		// An orientation change since Go ends the flight at once.
		if (startOrient != Screen.orientation)
		{
			OnMovementFinish();
		}
	}

	void OnDisable()
	{
		OnMovementFinish();
	}

	private void OnMovementFinish()
	{
		// IsMovFin makes sure the callback and Destroy run only once, even when the flight
		// finishes and OnDisable then fires.
		if (IsMovFin == false)
		{
			IsMovFin = true;

			if (OnFinishCallBack != null)
			{
				OnFinishCallBack();
			}

			Destroy(gameObject);
		}
	}

	public void Go(Vector3 firstPoint, Vector3 secondPoint, Action OnFinish = null)
	{
		startOrient = Screen.orientation;
		this.firstPoint = firstPoint;
		this.secondPoint = secondPoint;

		OnFinishCallBack = OnFinish;

		Init();

		StartCoroutine(StartMovementCrtn());
	}

	void SetRandomTreasureSprite()
	{
		if (sprite != null)
		{
			// Random.Range with int bounds excludes the upper one, so the sprite is one of tr1,
			// tr2 or tr3.
			int rnd = UnityEngine.Random.Range(1, 4);
			string rndSprt = "tr" + rnd.ToString();
			sprite.SetSprite(rndSprt);
		}
	}

	private void StartMovement()
	{
		Action OnBallisticsMoveFinish = () =>
		{
			bezier.Initialize(secondPoint, 3f, OnMovementFinish);
			bezier.StartMovement(0.6f);
		};

		bal.Throw(firstPoint, false, OnBallisticsMoveFinish);
	}

	IEnumerator StartMovementCrtn()
	{
		// Movement starts two frames after Go.
		yield return null;
		yield return null;

		StartMovement();
	}
}
