using AppodealAds.Unity.Common;

namespace AppodealAds.Unity
{
	/// <summary>
	/// The factory returns platform implementation of <see cref="IAppodealAdsClient"/>;
	/// </summary>
	internal class AppodealAdsClientFactory
	{
		/// <summary>
		/// Returns platform implementation of <see cref="IAppodealAdsClient"/>.
		/// </summary>
		internal static IAppodealAdsClient GetAppodealAdsClient()
		{
			// This Android folder always returns the Android client; no other platform is chosen
			// here.
			return new Android.AndroidAppodealClient();
		}
	}
}
