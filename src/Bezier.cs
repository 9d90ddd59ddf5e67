/*
 * Moves the object along a cubic Bezier curve in the z = 0 plane. Initialize fixes the control
 * points and the callback, then StartMovement runs a coroutine that steps the curve each frame.
 */
using System;
using System.Collections;
using UnityEngine;

public class Bezier : MonoBehaviour {

	private float speed = 1f;
	private Transform cachedTransform;
	private Vector3 P0, P1, P2, P3;
	private bool isInited;
	private Action OnMovementFinish;

	private Vector3 Evaluate(float t) {
		// Cubic Bernstein blend: t = 0 gives P0, t = 1 gives P3.
		return P0 * Mathf.Pow(1 - t, 3) + 3 * P1 * t * Mathf.Pow((1 - t), 2) + 3 * P2 * t * t * (1 - t) + P3 * t * t * t;
	}

	public void Initialize(Vector3 destPos, Action callback = null) {
		Initialize(destPos, 1, callback);
	}

	public void Initialize(Vector3 destPos, float movSpeed, Action callback = null) {
		cachedTransform = transform;
		speed = movSpeed;
		P0 = cachedTransform.position;
		P0.z = 0f;
		P3 = destPos;
		P3.z = 0f;
		CalcP1P2();
		OnMovementFinish = callback;
		isInited = true;
	}

	public void StartMovement(float delay = 0) {
		if (isInited) {
			StartCoroutine(MoveCrtn(delay));
		}
	}

	private IEnumerator MoveCrtn(float delay) {
		if (delay > 0) {
			yield return new WaitForSeconds(delay);
		}
		float t = 0f;
		// t grows by speed per second, so speed 2 takes about half a second; the last position set
		// is for the final t not above 1, which can stop slightly short of P3.
		while (t <= 1f) {
			cachedTransform.position = Evaluate(t);
			t += speed * Time.deltaTime;
			yield return null;
		}
		if (null != OnMovementFinish) {
			OnMovementFinish();
		}
	}

	/// <summary>
	/// The inner points sit at a quarter and three quarters of the horizontal span, each two
	/// CELL_HEIGHT below its own end, so the path dips between the ends.
	/// </summary>
	private void CalcP1P2() {
		P1.x = P0.x + (P3.x - P0.x) / 4;
		P1.y = P0.y - PlayPanel.CELL_HEIGHT * 2;
		P1.z = 0f;
		P2.x = P0.x + (P3.x - P0.x) * 0.75f;
		P2.y = P3.y - PlayPanel.CELL_HEIGHT * 2;
		P2.z = 0f;
	}
}
