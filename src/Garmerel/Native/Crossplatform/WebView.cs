/*
 * Lazily created singleton whose first construction loads the Android Java web-view plugin class;
 * OpenUrl forwards the URL to it.
 */
using UnityEngine;

namespace Garmerel.Native.Crossplatform
{
	public class WebView
	{
		private WebView()
		{
			Init();
		}

		static WebView instance;
		public static WebView Instance
		{
			get
			{
				if (instance == null)
					instance = new WebView();

				return instance;
			}
		}

		static AndroidJavaClass javaClass;

		public void OpenUrl(string url)
		{
			javaClass.CallStatic("OpenUrl", url);
		}

		static void Init()
		{
			if (javaClass != null)
			{
				return;
			}

			javaClass = new AndroidJavaClass("unity.pfplugins.com.webview.WebViewDelegate");
		}
	}
}
