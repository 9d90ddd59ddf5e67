/// <summary>
/// Appends "://" to the scheme and logs it, but returns false for every input because ios stays 0.
/// </summary>
class IosAppDetector
{
	public static bool IsAppInstalled(string urlScheme)
	{
		urlScheme += "://";
		UnityEngine.Debug.Log("IosAppDetector: url scheme: " + urlScheme);
		int ios = 0;
		UnityEngine.Debug.Log("IosAppDetector: IsAppInstalled ios: "+ (ios==1));

		return ios == 1;
	}
}
