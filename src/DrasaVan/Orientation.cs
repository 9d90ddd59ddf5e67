/*
 * In debug builds only, sets Main.screenOrientation to LandscapeLeft when the object wakes and
 * back to Portrait when it is destroyed. Other builds deactivate the object before Init can run.
 */
using UnityEngine;

namespace DrasaVan
{
    public class Orientation : MonoBehaviour
    {
        private HUDMenu hudMenu;

        public Orientation() { }

        private void Awake()
        {
            DontDestroyOnLoad(gameObject);
            if (!UnityEngine.Debug.isDebugBuild)
            {
                gameObject.SetActive(false);
                return;
            }

            Init();
        }

        private void Init()
        {
            Main.screenOrientation = ScreenOrientation.LandscapeLeft;
        }

        private void Update() { }

        private void OnGUI() { }

        private void OnDestroy()
        {
            Main.screenOrientation = ScreenOrientation.Portrait;
        }
    }
}
