/*
 * Debug-only window that toggles PlayPanel's isALTPressed, isSHIFTPressed and isCTRLPressed flags
 * plus the static isVertical flag. Each OnGUI pass redraws the toggles and then clears any
 * conflicting flags, so at most one of the three PlayPanel flags stays set after the pass. Close
 * clears every flag and disables the component.
 */
using UnityEngine;

namespace DrasaVan
{
    public class transformGems : MonoBehaviour
    {
        private HUDMenu hudMenu;

        private const int windowID = 1730;
        private Rect bonusWindow;

        public GUISkin bonusSkin;
        public static bool isVertical = false;

        public transformGems() { }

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
            UnityEngine.Debug.Log("Win/Lose ACTIVE");
            hudMenu = FindObjectOfType<HUDMenu>();

            // The rect is centred in targetResolution units; a 1920x1080 target gives (860, 465).
            bonusWindow = new Rect(
                hudMenu.targetResolution.x / 2f - 100f,
                hudMenu.targetResolution.y / 2f - 75,
                200,
                150);
        }

        private void Update() { }

        private void OnGUI()
        {
            GUI.matrix = Matrix4x4.TRS(
                new Vector3(0, 0, 0),
                Quaternion.identity,
                new Vector3(HUDMenu.ratioX, HUDMenu.ratioY, 1));


            bonusWindow = GUI.Window(
                windowID,
                bonusWindow,
                DoMyWindow,
                string.Empty,
                bonusSkin.window);

        }

        private void DoMyWindow(int windowID)
        {
            GUILayout.BeginHorizontal();

            PlayPanel.instance.isALTPressed = GUILayout.Toggle(
                PlayPanel.instance.isALTPressed,
                "Polosatik",
                bonusSkin.toggle);
            // Checked right after the toggle, so turning Polosatik on clears the other two flags
            // in the same frame. Vertical is left alone and can stay on alongside it.
            if (PlayPanel.instance.isALTPressed)
            {
                PlayPanel.instance.isSHIFTPressed = false;
                PlayPanel.instance.isCTRLPressed = false;
            }

            isVertical = GUILayout.Toggle(
                isVertical,
                "Vertical",
                bonusSkin.toggle);

            GUILayout.EndHorizontal();

            PlayPanel.instance.isSHIFTPressed = GUILayout.Toggle(
                PlayPanel.instance.isSHIFTPressed,
                "Bomb",
                bonusSkin.toggle);
            // Bomb and Color Bomb both reset isVertical, so ticking Vertical while either one is
            // on is undone within the same pass.
            if (PlayPanel.instance.isSHIFTPressed)
            {
                PlayPanel.instance.isALTPressed = false;
                PlayPanel.instance.isCTRLPressed = false;
                isVertical = false;
            }

            PlayPanel.instance.isCTRLPressed = GUILayout.Toggle(
                PlayPanel.instance.isCTRLPressed,
                "Color Bomb",
                bonusSkin.toggle);
            if (PlayPanel.instance.isCTRLPressed)
            {
                PlayPanel.instance.isALTPressed = false;
                PlayPanel.instance.isSHIFTPressed = false;
                isVertical = false;
            }

            // Resets every flag before disabling, so no selection stays active once the window is
            // gone. Disabling the component stops OnGUI from drawing the window.
            if (GUILayout.Button("Close", bonusSkin.button))
            {
                PlayPanel.instance.isALTPressed = false;
                PlayPanel.instance.isSHIFTPressed = false;
                PlayPanel.instance.isCTRLPressed = false;
                isVertical = false;
                this.enabled = false;
                Fiches.ShowFich = false;
            }

            // Called last, so the whole window area acts as a drag handle.
            GUI.DragWindow();
        }
    }
}
