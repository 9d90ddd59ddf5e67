using System;
using System.Collections;
using UnityEngine;

public class Ballistics : MonoBehaviour
{
	public float h 					= 50f;											// Высота параболы
	public float a 					= 27f;											// Угол броска

	public float flyingAccel 		= 40f;											// На сколько ускоренно будет происходить полёт

	private float S;																// Длина отрезка 
	private float alpha;															// Угол броска
	private float t;																// Время
	public float g 					= 9.81f;										// Ускорение свободного падения
	private float V0;																// Начальная скорость тела
	private float x;																// Координата X
	private float y;																// Координата Y
	private float z;																// Координата Z
	private float curS;																// Текущая длина пути
	private float flyTime;															// Время полёта тела

	private Vector2 R;																// Вектор между точками броска и назначения
	private Vector3 startPos;														// Точка броска
	private Vector3 curPos;															// Текущая позиция
	private Vector3 destPos;														// Точка назначения

	private Action OnFlyEnded;														// Коллбэк на конец полёта

	public bool IsFlying 			{ get; private set; }							// Летит ли сейчас тело

	private bool bLocalSpace;														// Система координат: локальная или глобальная
	private Transform cachedTransform;												// Кэшированный трансформ

	public void Throw(Vector3 destinationPos, bool bInLocalSpace, Action OnFlyEndedCallback = null)
	{
		// A throw made while already flying is ignored, and the earlier flight and callback go on.
		if (!IsFlying) {
			IsFlying = true;														// Задаём состояние полёта

			// Запоминаем переданные переменные
			OnFlyEnded = OnFlyEndedCallback;
			bLocalSpace = bInLocalSpace;
			cachedTransform = transform;
			startPos = (bLocalSpace) ? cachedTransform.localPosition : cachedTransform.position;
			destPos = destinationPos;
			// Converting to Vector2 drops Z, so the distance S is measured in the XY plane only.
			R = destPos - startPos;

			// Рассчитываем начальные параметры для функции полёта
			S = R.magnitude;
			t = 0f;
			curS = 0f;
			curPos = new Vector3();

			// Рассчитываем угол по формуле: tgα = [8hL + sqrt(64h2L2 - 4(L + l)(l − L))]/2L(L+l) 
			float num = 64 * h * h - 4 * (S + 1) * (1 - S);
			alpha = Mathf.Atan((8 * h + Mathf.Sqrt(num)) / (2 * (S + 1)));			// Угол броска

			// Рассчитываем начальную скорость по формуле: V0 = sqrt(S * g / sin2α)
			V0 = Mathf.Sqrt(S * g / Mathf.Sin(2 * alpha));							// Начальная скорость

			// Рассчитываем время полёта
			flyTime = 2 * V0 * Mathf.Sin(alpha) / g;

			// Пускаем процесса с анимацией и ставим флагу, что объект полетит по кривой
			StartCoroutine(FlyCoroutine());
		}
	}

	private IEnumerator FlyCoroutine()
	{
		while (curS < S) {
			// Time runs flyingAccel times faster than real time, so a larger value shortens the
			// on-screen flight.
			t += flyingAccel * Time.deltaTime;										// Переходим дальше по времени на свой FPS

			curS = V0 * t * Mathf.Cos(alpha);										// Рассчитываем пройденную дистанцию по формуле L = V0 * t * cosα

			// Snap to the target once the horizontal distance is reached, so the body never
			// overshoots.
			if (curS >= S) {
				// На случай, если длина пути достигла конечной точки, выходим из цикла в конечную точку
				SetObjectPosition(destPos);
				break;
			}

			// Иначе рассчитываем текущие кординаты
			x = curS * R.normalized.x;												// Рассчитываем координату X
			y = curS * R.normalized.y;												// Рассчитываем координату Y
			z = V0 * t * Mathf.Sin(alpha) - g * t * t / 2;							// Рассчитываем координату Z для наклона в ULTIS вид

			curPos.x = x;															// Присваиваем Х для текущего положения
			// The height Z is folded into screen Y with fixed tilt weights, and curPos.z stays 0.
			curPos.y = 0.891f * y + 0.454f * z;										// Присваиваем Y для текущего положения (учитывая угол ULTIS)
			Vector3 newPos = startPos + curPos;										// Вычисляем позицию

			SetObjectPosition(newPos);												// Передаём позицию объекту

			yield return new WaitForEndOfFrame();									// На сл. кадр...
		} // Цикл...

		// Эта строку не обязательна но лучше подстраховаться, так как есть вероятность, что тело не долетит до конечной точки
		yield return new WaitForEndOfFrame();

		// The flag is cleared before the callback, so the callback may start a new throw.
		IsFlying = false;															// Выключаем флаг, и финальная позиция будет конечной
		SetObjectPosition(destPos);

		if (null != OnFlyEnded) {
			OnFlyEnded();															// Если не нулевой...
		}
	}

	private void SetObjectPosition(Vector3 newPos) 
	{
		if (bLocalSpace) {
			cachedTransform.localPosition = newPos;
		} else {
			cachedTransform.position = newPos;
		}
	}
}
