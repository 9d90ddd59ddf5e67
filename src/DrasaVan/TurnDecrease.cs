/*
 * In debug builds, takes one turn off the current PlayPanel level once, during Awake, and then
 * disables itself. Other builds deactivate the object instead.
 */
using UnityEngine;

namespace DrasaVan
{
    public class TurnDecrease : MonoBehaviour
    {
        private HUDMenu hudMenu;

        public TurnDecrease() { }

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
            // A level with 1 turn left is skipped, so this never brings the count to 0.
            if (PlayPanel.instance.level.turnLeftCount > 1)
            {
                PlayPanel.instance.level.DecrementTurnCount(1);
            }
            this.enabled = false;
            Fiches.ShowFich = false;
        }
    }
}
