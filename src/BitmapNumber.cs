/*
 * Builds a number from one BitmapDigit prefab per decimal character, laid left to right in the
 * container. The container is then shifted left by half its measured width so the row is centered.
 */
using UnityEngine;
using System;

public class BitmapNumber: MonoBehaviour
{
	[SerializeField] private GameObject container;
	[SerializeField] private GameObject digit;
	public int value;
	public int spacing;
	public bool colored = true;

	public void Render() {
		string valueString = value.ToString();
		int numbersLength = valueString.Length;
		float curStep = 0;
		for (int i = 0; i < numbersLength; i++) {
			GameObject curDigitObj = PrefabHelper.InstantiatePrefab("Sprites/BitmapDigit", container, true);
			// Each step adds the measured digit width plus spacing: with 20-wide digits and
			// spacing 2, digits land at x = 0, 22 and 44.
			float digitWidth = NGUIMath.CalculateRelativeWidgetBounds(curDigitObj.transform).size.x;
			Vector3 digitLocalPosition =  new Vector3(curStep, 0, 0);
			curStep += digitWidth + spacing;
			curDigitObj.transform.localPosition = digitLocalPosition;
			BitmapDigit curDigit = curDigitObj.GetComponent<BitmapDigit>();
			// Int32.Parse throws on the '-' of a negative value.
			curDigit.value = Int32.Parse(valueString[i].ToString());
			curDigit.colored = this.colored;
			curDigit.Render();
		}
		float containerWidth = NGUIMath.CalculateRelativeWidgetBounds(container.transform).size.x;
		Vector3 containerPos =  new Vector3(-containerWidth / 2, 0, 0);
		container.transform.localPosition = containerPos;
	}
}
