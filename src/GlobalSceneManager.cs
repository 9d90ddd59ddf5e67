/*
 * Keeps one persistent manager object that swaps full-screen prefabs: the current instance is
 * destroyed and a new one is instantiated while a splash is shown. Awake publishes the static
 * instance, survives scene loads and adds MainScene additively when no object named "Main" exists.
 * Start then applies the orientation setting and instantiates the start prefab directly. Each Show
 * method stores its arguments in static fields of the target scene class and runs the ShowScene
 * coroutine, which drops requests while one is running and raises OnSceneLoaded afterwards. Update
 * reacts to unlocked orientation changes by hiding hints and windows, then restores them and
 * notifies listeners ten frames later.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;
using UnityEngine.SceneManagement;

public class GlobalSceneManager : MonoBehaviour {

    public static readonly float splashDuration = 1.0f;
    /// <summary>
    /// Used twice: as the wait between destroying the old scene and unloading assets in ShowScene,
    /// and as the fade time before the splash is destroyed in RemoveSplash.
    /// </summary>
    public static readonly float splashFadeDuration = 0.2f;
    /// <summary>
    /// Extra wait at the end of RemoveSplash after the splash is destroyed; nothing in the
    /// coroutine runs after it.
    /// </summary>
    public static readonly float maxTimeForAnimation = 0.60f;

    /// <summary>
    /// Signature of onScreenOrientationChange, which receives the orientation that was stored when
    /// the change was detected.
    /// </summary>
    public delegate void ScreenOrientationChangeDelegate(ScreenOrientation newOrientation);

    /// <summary>
    /// Raised at the end of ShowScene after the new prefab exists and inProcess is cleared, so
    /// handlers may start another transition.
    /// </summary>
    public static event Action OnSceneLoaded;

    /// <summary>
    /// Scenes the map is returned to, passed as the map's target level (0: the current level).
    /// </summary>
    public static class LastScene {
        /// <summary>
        /// Matches ShowMap's default toLevel of 0.
        /// </summary>
        public const int MAIN = 0;
    }

    /// <summary>
    /// Assigned in Awake without checking for an earlier instance, so the most recently woken
    /// manager is the one returned.
    /// </summary>
    public static GlobalSceneManager instance { get; private set; }

    /// <summary>
    /// Instantiated directly by ShowLoad at Start, and through ShowScene by ShowStart.
    /// </summary>
    public GameObject startScene;
    public GameObject mapScene;
    public GameObject marketScene;
    public GameObject videoAdvScene;
    public GameObject friendsScene;
	public GameObject presentsScene;
    public GameObject levelScene;
	public GameObject adMapScene;
    public GameObject trophyScene;
    public GameObject comicsScene;

    /// <summary>
    /// Set by ShowLoad and ShowScene. The Is*Scene checks match its name by prefix, so they depend
    /// on the name the instance receives.
    /// </summary>
    [NonSerialized]
	public GameObject currentScene;

    public tk2dCamera mainCamera;
    public UICamera nguiCamera;

    /// <summary>
    /// Created at most once while it exists; splashCount counts ShowSplash calls minus HideSplash
    /// calls, floored at zero, but removal does not wait for the count to reach zero.
    /// </summary>
    private GameObject splash;
    public int splashCount;

    [NonSerialized]
    public bool isLoad = true;

    /// <summary>
    /// Last orientation seen; Update compares Screen.orientation with it to detect a change.
    /// </summary>
    public ScreenOrientation screenOrientation;
    public ScreenOrientationChangeDelegate onScreenOrientationChange;

    /// <summary>
    /// Kept so ProcessSceneLoad can poll isDone every frame.
    /// </summary>
    private AsyncOperation mainLoadingProcess;
    /// <summary>
    /// Guards ShowScene: set before its first yield and cleared after the new prefab is
    /// instantiated.
    /// </summary>
    private bool inProcess;

    public static bool PresentWinActive = false;
    public static bool AllFriendWinActive = false;
    public static bool IsInGameFriendTabOn = false;

    void Awake() {
        // The file autologger runs only in debug builds.
        if (Debug.isDebugBuild) {
            FileAutologger.Instance.Start();
        }
        instance = this;
        // Keeps the manager alive across scene loads, including the additive MainScene load that
        // starts next.
        DontDestroyOnLoad(gameObject);
       
        // Started in Awake, so the MainScene load is under way before Start shows the first
        // prefab.
        TryLoadMainScene();
    }

    void Start() {
        InitOrientation();
        ShowLoad();
    }

    private void InitOrientation() {
        // When locked, the saved orientation is forced on the screen; otherwise the current screen
        // orientation is adopted as the baseline.
        if(SettingsManager.IsOrientationLocked()) {
            screenOrientation = SettingsManager.GetScreenOrientationFromSave();
            Screen.orientation = screenOrientation;
        }
        else {
            screenOrientation = Screen.orientation;
        }
    }

    void Update() {
        // With a locked orientation, changes are never handled here.
        if(!SettingsManager.IsOrientationLocked() && Screen.orientation != screenOrientation) {
            var catTrigger = GameObject.FindGameObjectWithTag("CatTutorial");
            if(catTrigger != null) {
                // Only the first child of the tagged cat tutorial object is hidden; the object
                // itself stays active.
                catTrigger.transform.GetChild(0).gameObject.SetActive(false);
            }

            if(TutorialCatAnimationSlide.catOpened) {
                MapUI.instance.TryHideCatOnAWhile();
            }

            var hintBlock = GameObject.FindGameObjectsWithTag("BoostTutorial");
            foreach(var tag in hintBlock){
                tag.SetActive(false);
            }
            // The coroutine runs on Main.instance rather than on this object.
            Main.instance.StartCoroutine(TutorialController.instance.UpdateTutorialBoost());

            // Windows hidden here are reopened by ShowLastOpened in DispatchChangeOrientation.
            WindowsManager.instance.HideAllOpened();

            // Stored before the coroutine starts, so the following frames do not detect the same
            // change again.
            screenOrientation = Screen.orientation;
            StartCoroutine(DispatchChangeOrientation());
        }
    }

    private void TryLoadMainScene() {
        // If a "Main" object already exists, MainScene is not loaded a second time.
        if(GameObject.Find("Main") == null) {
            StartCoroutine(ProcessSceneLoad("MainScene"));
        }
    }

    IEnumerator ProcessSceneLoad(string sceneName) {
        // Additive mode keeps the scene that holds this manager loaded.
        mainLoadingProcess = SceneManager.LoadSceneAsync(sceneName, LoadSceneMode.Additive);
        while(!mainLoadingProcess.isDone) {
            yield return null;
        }
    }

    IEnumerator DispatchChangeOrientation() {
        // Ten end-of-frame waits in a row, so windows reopen and listeners run about ten rendered
        // frames after the change was seen.
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();

        WindowsManager.instance.ShowLastOpened();

        // Invoking an empty delegate would throw, so listeners are called only when at least one
        // is attached.
        if(onScreenOrientationChange != null) {
            Debug.LogWarning("update orientation " + screenOrientation.ToString());
            onScreenOrientationChange.Invoke(screenOrientation);
        }
    }

    public void ShowLoad() {
        // Unlike ShowScene, this shows no splash, closes no windows and does not destroy the
        // previous scene.
        GameObject loadLevel = PrefabHelper.InstantiatePrefab(startScene, null);
        currentScene = loadLevel;
    }

    public void ShowStart() {
        StartCoroutine(ShowScene(startScene));
    }

    public void ShowMap(int toLevel = 0, MapLastPosition lastPosition = null) {
        // The static fields are written even if ShowScene then drops the request because another
        // transition is running.
        MapScene.toLevelId = toLevel;
        MapScene.lastPosition = lastPosition;
        StartCoroutine(ShowScene(mapScene));
    }

    public void ShowMapAccordingToContext(int toLevel = 0) {
        // Forwards only toLevel; lastPosition stays null.
        ShowMap(toLevel);
    }

    public void ShowMarket() {
        StartCoroutine(ShowScene(marketScene));
    }

    public void ShowVideoAdv() {
        StartCoroutine(ShowScene(videoAdvScene));
    }

    public void ShowFriends(bool IsInGameFriendTabOn = false) {
        String platformName = PlatformCurrent.GetName();
        String platformFBName = PlatformFB.Instance.GetName();
        // On the platform whose name matches the Facebook platform, a friends window opens instead
        // of the friends scene.
        if(platformName == platformFBName) {
            WindowsManager.instance.ShowInGameFriends();
        }
        else {
            // The class name is required because the parameter of the same name hides the static
            // field.
            GlobalSceneManager.IsInGameFriendTabOn = true;
            StartCoroutine(ShowScene(friendsScene));
        }
    }

    public void ShowTrophy() {
        StartCoroutine(ShowScene(trophyScene));
    }

    public void ShowComics() {
        StartCoroutine(ShowScene(comicsScene));
    }

    public void ShowPresents() {
        StartCoroutine(ShowScene(presentsScene));
    }

    public void ShowLevel(LevelLibItem level, List<int> startBoosts = null) {
        if(startBoosts == null)
            startBoosts = new List<int>();

        if(level != null) {
            LevelScene.levelLib = level;
            LevelScene.startBoosts = startBoosts;
            StartCoroutine(ShowScene(levelScene));
        }
        else {
            // A null level throws before any static field or scene is touched.
            throw new Exception("Level not found!");
        }
    }

    IEnumerator ShowScene(GameObject prefab) {
        // A request made while another transition runs is dropped, not queued.
        if(inProcess)
            yield break;

		DebugLogger.StartTracking("Home");
		inProcess = true;

        // The ad timer stops and the splash appears before windows close and the old scene goes.
        VideoAdsManager.Instance.StopTimer();
        ShowSplash();
        
		DebugLogger.StepTracking("Home", "CloseAllOpened");
		WindowsManager.instance.CloseAllOpened();

        // Waiting for the end of the frame lets the splash and the closed windows render before
        // the old scene is destroyed.
        yield return new WaitForEndOfFrame();

        DebugLogger.StepTracking("Home", "HidePrevScene");
        HidePrevScene();
        // With splashFadeDuration at 0.2, asset unloading starts 0.2 seconds after the old scene
        // is destroyed.
        yield return new WaitForSeconds(splashFadeDuration);

        DebugLogger.StepTracking("Home", "UnloadAllAssets");
        // Runs after Destroy has taken effect at the end of the earlier frame, so the old scene's
        // objects are gone.
        DLCManager.UnloadAllAssets();

        DebugLogger.StepTracking("Home", "InstantiatePrefab");
        var scene = PrefabHelper.InstantiatePrefab(prefab, null);
        currentScene = scene;

        DebugLogger.StepTracking("Home", "GC.Collect");
        System.GC.Collect();
        
        // Cleared before OnSceneLoaded fires, so a handler can start another Show call without it
        // being dropped.
        inProcess = false;

        if(GlobalSceneManager.OnSceneLoaded != null) {
            GlobalSceneManager.OnSceneLoaded();
        }
        
		DebugLogger.FinishTracking("Home");
    }

    void HidePrevScene() {
        if(currentScene != null) {
            // Level scenes get ContentHelper cleared before they are destroyed.
            if (currentScene.name.StartsWith("LevelScene"))
                ContentHelper.instance.Clear();

            Destroy(currentScene);
            // Until ShowScene assigns the new instance, every Is*Scene check returns false.
            currentScene = null;
        }
    }

    //======================= Splash ======================
    public void ShowSplash() {
        // The count goes up on every call, even when the splash already exists.
        splashCount++;
        if(splash == null) {
            splash = PrefabHelper.InstantiatePrefab("Splash");
        }
    }

    public void HideSplash() {
        // The count never goes below zero.
        if(splashCount > 0) {
            splashCount--;
        }
        // Removal starts whenever a splash exists, whatever the count, so one HideSplash removes a
        // splash shown by several ShowSplash calls.
        if(splash != null) {
            StartCoroutine(RemoveSplash());
        }
    }

    IEnumerator RemoveSplash() {
        // Requires a TweenAlpha on the splash; playing it in reverse fades the splash out before
        // it is destroyed.
        splash.GetComponent<TweenAlpha>().PlayReverse();
        yield return new WaitForSeconds(splashFadeDuration);
        // After Destroy, the Unity null check on splash succeeds, so the next ShowSplash creates a
        // new instance.
        Destroy(splash);
        yield return new WaitForSeconds(maxTimeForAnimation);
    }

    //======================= UTILS =======================
    public float ratio {
        get {
            // Scale factor never below 1: a target height of 1536 with a native height of 768
            // gives 2, and any target at or below native height gives 1.
            if(mainCamera.TargetResolution.y > mainCamera.NativeResolution.y) {
                return mainCamera.TargetResolution.y / mainCamera.NativeResolution.y;
            }
            else {
                return 1;
            }
        }
    }

    public bool IsStartScene() {
        return currentScene != null && currentScene.name.StartsWith("StartScene");
    }

    public bool IsLevelScene() {
        return currentScene != null && currentScene.name.StartsWith("LevelScene");
    }

    public bool IsMarketScene() {
        return currentScene != null && currentScene.name.StartsWith("MarketScene");
    }

    public bool IsFriendsScene() {
        return currentScene != null && currentScene.name.StartsWith("FriendsScene");
    }

    public bool IsMapScene() {
        return currentScene != null && currentScene.name.StartsWith("MapScene");
    }

    public bool IsPresentsScene() {
        return currentScene != null && currentScene.name.StartsWith("PresentsScene");
    }

    public void TouchControlsSetActive(bool active) {
        // Zoom and move are always switched together, and nothing happens without a main camera.
        if(mainCamera) {
            if(active == true) {
                mainCamera.GetComponent<TouchZoom>().enabled = true;
                mainCamera.GetComponent<TouchMove>().enabled = true;
            }
            else {
                mainCamera.GetComponent<TouchZoom>().enabled = false;
                mainCamera.GetComponent<TouchMove>().enabled = false;
            }
        }
    }

    public bool GetTouchControlStatus() {
        // Only TouchZoom is read, relying on TouchControlsSetActive keeping it in step with
        // TouchMove.
        if (mainCamera.GetComponent<TouchZoom>().enabled)return true;
        else return false;
    }
}
