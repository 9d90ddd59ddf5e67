using System;
using System.Diagnostics;
using UnityEngine;
using Debug = UnityEngine.Debug;

using Object = UnityEngine.Object;

//Вспомагательный класс при работе с Ngui.
public class NguiHelper
{
	/// <summary>
	/// Enables or greys out a button. It does nothing unless the button has a child named "Label"
	/// with a UILabel on it.
	/// </summary>
	public static void setButtonEnabled(UIButton button, bool enabled = true)
	{
		if(button == null)
			return;
		UnityEngine.Transform labelTransform = button.transform.Find("Label");
		if(labelTransform == null)
			return;
		UILabel label = labelTransform.GetComponent<UILabel>();
		if(label == null)
			return;
		
		button.isEnabled = enabled;
		// The disabled label colour is RGB 126, 132, 140 out of 255.
		label.color = enabled ? Color.white : new Color(126f/255.0f, 132f/255.0f, 140f/255.0f);
	}
	
	/// <summary>
	///  Метод переводит координату в мировом пространстве NGUI в мировую систему координат с учетом зума
	/// </summary>
	public static Vector3 NGUIToTk2dWorldPoint(Vector3 nguiWorldPoint)
	{
		// Goes NGUI world to screen pixels to tk2d world, so the tk2d camera's zoom is applied on
		// the way back.
		Vector3 screenPoint = GlobalSceneManager.instance.nguiCamera.cachedCamera.WorldToScreenPoint(nguiWorldPoint);
		Vector3 tk2dPoint = GlobalSceneManager.instance.mainCamera.ScreenCamera.ScreenToWorldPoint(screenPoint);
		return tk2dPoint;
	}
}
