// Stand-in for UnityEngine.Input and Screen: the start sets the pointer and keys a frame at a time; the screen has a fixed size.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode { None = 0, Escape = 27, LeftShift = 304, RightControl = 305, LeftControl = 306, LeftAlt = 308 }
    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public struct Touch
    {
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
        public TouchPhase phase { get; set; }
    }

    public static class Input
    {
        static Vector3 nextMouse, prevMouse;
        static bool nextDown, down, wasDown;
        static readonly HashSet<KeyCode> nextKeys = new HashSet<KeyCode>(), keysDown = new HashSet<KeyCode>(), keysUp = new HashSet<KeyCode>();
        static Touch[] current = new Touch[0];

        /// <summary>Sets the pointer (mouse button 0 and the first touch, as on a device) from the next frame on.</summary>
        public static void SetMouse(Vector3 position, bool pressed) { nextMouse = position; nextDown = pressed; }
        /// <summary>Presses a key during the next frame (it is released in the frame after).</summary>
        public static void PressKey(KeyCode key) => nextKeys.Add(key);

        internal static void BeginFrame()
        {
            prevMouse = mousePosition; wasDown = down;
            mousePosition = nextMouse; down = nextDown;
            keysUp.Clear(); keysUp.UnionWith(keysDown);
            keysDown.Clear(); keysDown.UnionWith(nextKeys); nextKeys.Clear();
            if (down || wasDown)
            {
                Vector2 delta = mousePosition - prevMouse;
                TouchPhase phase = !wasDown ? TouchPhase.Began : !down ? TouchPhase.Ended : delta == Vector2.zero ? TouchPhase.Stationary : TouchPhase.Moved;
                current = new[] { new Touch { position = mousePosition, deltaPosition = wasDown ? delta : Vector2.zero, phase = phase } };
            }
            else current = new Touch[0];
        }
        internal static void Reset()
        {
            nextMouse = prevMouse = mousePosition = Vector3.zero; nextDown = down = wasDown = false;
            nextKeys.Clear(); keysDown.Clear(); keysUp.Clear(); current = new Touch[0];
        }

        public static Vector3 mousePosition { get; private set; }
        /// <summary>
        /// Only button 0 can read as pressed in this stub, while Unity also reports button 1
        /// (right) and button 2 (middle).
        /// </summary>
        public static bool GetMouseButton(int button) => button == 0 && down;
        public static bool GetMouseButtonDown(int button) => button == 0 && down && !wasDown;
        public static bool GetMouseButtonUp(int button) => button == 0 && !down && wasDown;
        public static bool GetKeyDown(KeyCode key) => keysDown.Contains(key);
        public static bool GetKeyUp(KeyCode key) => keysUp.Contains(key);
        public static int touchCount => current.Length;
        public static Touch GetTouch(int index) => current[index];
    }

    public enum ScreenOrientation { Unknown = 0, Portrait = 1, PortraitUpsideDown = 2, LandscapeLeft = 3, Landscape = 3, LandscapeRight = 4, AutoRotation = 5 }

    public static class SleepTimeout { public const int NeverSleep = -1, SystemSetting = -2; }

    public struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
    }

    public static class Screen
    {
        const int ShortSide = 720, LongSide = 1280;
        static bool Landscape => orientation == ScreenOrientation.LandscapeLeft || orientation == ScreenOrientation.LandscapeRight;
        static ScreenOrientation requested = ScreenOrientation.Portrait;
        /// <summary>AutoRotation follows the device, which is held upright here.</summary>
        public static ScreenOrientation orientation
        {
            get => requested == ScreenOrientation.AutoRotation ? ScreenOrientation.Portrait : requested;
            set => requested = value;
        }
        public static int width => Landscape ? LongSide : ShortSide;
        public static int height => Landscape ? ShortSide : LongSide;
        /// <summary>
        /// Always equals the fixed screen size here, whereas Unity gives the display's resolution,
        /// which in a windowed player can differ from Screen.width and Screen.height.
        /// </summary>
        public static Resolution currentResolution => new Resolution { width = width, height = height };
        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
        internal static void Reset() { requested = ScreenOrientation.Portrait; sleepTimeout = SleepTimeout.SystemSetting; }
    }
}
