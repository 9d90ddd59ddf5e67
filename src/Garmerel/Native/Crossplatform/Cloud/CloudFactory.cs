using UnityEngine;

namespace Garmerel.Native.Crossplatform.Cloud
{
	public class CloudFactory : MonoBehaviour
	{
		public static ICloud GetBehaviour()
		{
			ICloud behaviour = null;

#if UNITY_EDITOR
			behaviour = new EditorCloud();
#elif PLATFORM_ANDROID
			behaviour = new AndroidCloud();
#elif PLATFORM_IOS
			behaviour = new iOSCloud();
#endif

			return behaviour;
		}
	}
}
