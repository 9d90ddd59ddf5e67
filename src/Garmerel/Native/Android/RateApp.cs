/*
 * Lazily creates one shared RateApp whose constructor binds a static handle to a Java class once,
 * after which OpenMarket forwards the hint message to that class's static OpenMarket method.
 */
using System;
using UnityEngine;

namespace Garmerel.Native.Android
{
	public class RateApp
	{
		private static RateApp instance;
		private static AndroidJavaClass javaClass;

		private RateApp()
		{
			Init();
		}

		public static RateApp Instance
		{
			get
			{
				if (instance == null)
					instance = new RateApp();
				return instance;
			}
		}
		
		private static void Init()
		{
			if (javaClass != null) return;
			javaClass = new AndroidJavaClass("unity.pfplugins.com.rate.RateDelegate");
		}
		
		public void OpenMarket(String hintMsg)
		{
			javaClass.CallStatic("OpenMarket", hintMsg);
		}
	}

}
