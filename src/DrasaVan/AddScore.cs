using UnityEngine;

namespace DrasaVan
{
    /// <summary>
    /// Persists across scene loads and grants the current level a 5000 point bonus once, on Awake.
    /// </summary>
    public class AddScore : MonoBehaviour
    {

        private HUDMenu hudMenu;
        
        void Awake()
        {
            DontDestroyOnLoad(gameObject);
            if(!Debug.isDebugBuild)
            {
                gameObject.SetActive(false);
                return;
            }
            Init();

        }
        /// <summary>
        /// Runs only in debug builds; in release builds Awake deactivates the object and returns
        /// before calling it.
        /// </summary>
        void Init()
        {
            PlayPanel.instance.level.AddScore(5000);
            enabled = false;
            Fiches.ShowFich = false;
        }
    }
}
