/*
 * Runs one match-three level scene. Awake resets the shared camera and creates fresh LevelData.
 * Start fills that data from the static levelLib and startBoosts, spends the start boosts, loads
 * the background and hands the board to PlayPanel. PlayPanel reports the end of play through
 * OnPlayDone, which leads to ShowPlayResults and then either the win window or a fail or
 * extra-moves offer; the escape key goes through ShowExitLevel to onFailConfirm. FixedUpdate polls
 * two queues, gem processes and gem particles, until each entry reports done, and orientation
 * events rezoom the camera, rescale the background and move the board.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Garmerel;
using UnityEngine;

public class LevelScene : BaseScene
{
    /// <summary>
    /// Must be set from outside before Start. Start, LoadBackground, WasLevelSaved and the result
    /// code all read it, so a null here throws.
    /// </summary>
    public static LevelLibItem levelLib;
    /// <summary>
    /// Recreated in Awake and filled in Start by Load; because the setter is private, only this
    /// class replaces it.
    /// </summary>
    public static LevelData levelData { get; private set; }
    /// <summary>
    /// Boost ids picked before the level. Start passes them to levelData.Load, then logs and
    /// removes one of each from the user's stock, so it must not be null.
    /// </summary>
    public static List<int> startBoosts;
    /// <summary>
    /// Set in ShowPlayResults before the completion result is stored, so it still reflects whether
    /// statistics existed for the level before this win.
    /// </summary>
    public static bool IsItFirstWinForCurrentLevel = false;

    /// <summary>
    /// Set in Awake to the scene being built.
    /// </summary>
    public static LevelScene instance { get; private set; }

    [SerializeField]
    private GameObject background;
    /// <summary>
    /// Found among the scene's children in Awake. It receives the level data in LoadPlayPanel, and
    /// its width and height drive RepositionPlayPanel.
    /// </summary>
    private PlayPanel playPanel;
    
    //
    // Refactored UI controllers
    //

    [SerializeField]
    private UISprite conditionsPanelBgLandscape;
    [SerializeField]
    private UISprite boostsPanelBgLandscape;
    [SerializeField]
    private UISprite progressPanelBgLandscape;
    [SerializeField]
    private UISprite conditionsPanelBgPortrait;
    [SerializeField]
    private UISprite boostsPanelBgPortrait;
    [SerializeField]
    private UISprite progressPanelBgPortrait;
    [SerializeField]
    private SmartBoostPanelController smartBoostPortrait;
    [SerializeField]
    private GameObject _levelWinWindowPrefab;
    [SerializeField]
    private Transform _panelTransform;
    /// <summary>
    /// Created one frame after Start by CreateWindowLevelWin and kept inactive. ShowPlayResults
    /// activates it on a win, so it is null until that frame has passed.
    /// </summary>
    private LevelWinWindowController _levelWinWIndowController;
    [SerializeField]
    protected LevelUI levelUI;
    [SerializeField]
    protected OrientationController orientationController;
    //
    // End
    //

    public static bool additionalMovesShowed = false;

    //Effects
    private List<GemParticleData> particles = new List<GemParticleData>();


    //Processes
    private List<Func<bool>> gemProcesses = new List<Func<bool>>();
    /// <summary>
    /// Number of gemProcesses entries already finished and nulled. FixedUpdate clears the list once
    /// this equals the list's length.
    /// </summary>
    private int doneProcessesCount = 0;

    /// <summary>
    /// Counts finished particles across ticks, not only the current one, and is reset to zero
    /// together with the particles list.
    /// </summary>
    private int doneParticleCount = 0;

    /// <summary>
    /// False from LoadPlayPanel until PlayPanel reports the end of play. While it is true,
    /// ShowExitLevel skips onFailConfirm and the pause and quit handlers leave the quit timestamp
    /// alone.
    /// </summary>
    public static bool playDone;

    /// <summary>
    /// Urls of bundles opened by this scene, unloaded in OnDestroy.
    /// </summary>
    private List<string> bundleURLs = new List<string>();

    /// <summary>
    /// Invoked at the end of each Resize with the main camera and the background object.
    /// </summary>
    public Action<tk2dCamera, GameObject> OnResizeDone;

    public LevelUI GetLevelUI()
    {
        return levelUI;
    }

    /// <summary>
    /// Resets per-level static state and the shared camera before base.Awake runs. The escape
    /// handler added here is removed in OnDestroy.
    /// </summary>
    protected override void Awake ()
	{
        instance = this;
        additionalMovesShowed = false;
        SpriteLibrary.ClearAll();

	    GameObject loadBar = GameObject.Find("LevelLoadBar(Clone)");
	    Destroy(loadBar);

        base.Awake();
        levelData = new LevelData();
        playPanel = this.GetComponentInChildren<PlayPanel>();

        // Puts the camera back at the origin with zoom 1. Resize multiplies by the current zoom
        // factor, so it starts from a known value.
        GlobalSceneManager.instance.mainCamera.transform.localPosition = Vector3.zero;
        GlobalSceneManager.instance.mainCamera.ZoomFactor = 1f;
        GlobalSceneManager.instance.mainCamera.UpdateCameraMatrix();

        Main.instance.onEscapeClick += ShowExitLevel;
    }

    public static bool shownQuitConfirm = true;

    /// <summary>
    /// Opens the quit-to-menu confirm and pauses play. The handler is unsubscribed while the dialog
    /// is up, so a second escape press cannot stack another confirm, and the callback subscribes it
    /// again after either answer.
    /// </summary>
    private void ShowExitLevel(){
        if (shownQuitConfirm)
        {
            Main.instance.onEscapeClick -= ShowExitLevel;
            System.Action<bool> action = delegate (bool isOk) {
                shownQuitConfirm = false;
                if (isOk)
                {
                    if (!playDone)
                    {
                        // Only an unfinished level counts as abandoned. After a finished one,
                        // confirming does nothing further here.
                        onFailConfirm();
                    }
                }
                else
                {
                    // Cancel resumes play only if no other window is still open over the board.
                    if (WindowsManager.instance.HasNoOpenWindows())
                    {
                        PlayPanel.instance.Resume();
                    }

                }

                shownQuitConfirm = true;
                Main.instance.onEscapeClick += ShowExitLevel;
            };
            PlayPanel.instance.Pause();
            WindowsManager.instance.ShowConfirm(LocaleManager.instance.GetItem("window-quit-to-menu-title"),LocaleManager.instance.GetItem("exit-confirm"), action);
        }
        shownQuitConfirm = true;
    }

    /// <summary>
    /// Charges an abandoned attempt: one life, or none while the one-hour infinite-life buff is
    /// active. It then logs a losing transaction with the seconds since the level started, sends
    /// the progress log and saves. The map navigation below runs only when play is not done.
    /// </summary>
    public void onFailConfirm()
    {
        //вычитаем жизнь при покидании сцены
        var weight = -1;
        if (UserData.instance.buffs.ContainsKey(BuffLibrary.ID_INFINITY_LIFE_ONE_HOUR))
        {
            weight = 0;
        }
        UserData.instance.life.ChangeCount(weight);

        // Whole seconds of real time. For example, a start at 100.4 and a current time of 163.9
        // give 63.
        int timer = (int)(Time.realtimeSinceStartup - PlayPanel.levelTimeStart);
        LogTable.AddTransactionLevel(levelData.levelLib.id, levelData.useBoost, levelData.useTurns, levelData.turnsCount, LogTable.TransactionType.LEVEL_LOSING, levelData.levelLib.GetCompleteStarsCount(levelData.score), levelData.score, timer, PlayPanel.match3Self, PlayPanel.match3All);
        
        //отправляем лог для прогресса по игре
        Main.instance.pfevents.LogSend();

        UserData.instance.Save(true);
        if (!playDone) //этот метод еще вызывается при прохождении уровня
        {
            // Bonus levels, and usual levels that are neither the current level nor the last
            // passed one, return to the map at this level's id and the saved camera position.
            if (levelData.levelLib.isBonusType
                || levelData.levelLib.isUsualType && levelData.levelLib.id != UserData.instance.levelStatistics.currentLevel && levelData.levelLib.id != UserData.instance.levelStatistics.lastPassedLevel)
            {
                GlobalSceneManager.instance.ShowMap(levelData.levelLib.id, UserData.instance.lastCamPosition);
            }
            else //показываем карту родительского уровня при провале до закрытия, при прогрессе не провале закрытия
            {
                GlobalSceneManager.instance.ShowMapAccordingToContext();
            }

            if (Main.instance.pfevents.BuildName() == PFEvents.VK_AND)
            {
                UnityAdsPromotion.Instance.ShowPromo();
            }
            TutorialController.instance.availableCells.Clear();
        }
    }

    /// <summary>
    /// Waits until the end of the frame, then instantiates the win window under the panel transform
    /// without keeping its world position, and hides it until a win.
    /// </summary>
    IEnumerator CreateWindowLevelWin()
    {
        yield return new WaitForEndOfFrame();
        _levelWinWIndowController = Instantiate(_levelWinWindowPrefab, _panelTransform, false)
            .GetComponent<LevelWinWindowController>();
        _levelWinWIndowController.gameObject.SetActive(false);
    }

    /// <summary>
    /// Wires orientation events for both this scene and PlayPanel and starts the level music once.
    /// It loads levelData and spends the start boosts before LoadPlayPanel passes that data to the
    /// board.
    /// </summary>
    protected override void Start()
    {
        DebugLogger.StartTracking("Level");

        orientationController.ToLandscapeEvent += OnChangeOrientationToLandscape;
        orientationController.ToPortraitEvent += OnChangeOrientationToPortrait;
        orientationController.ToLandscapeEvent += PlayPanel.instance.OnChangeOrientationToLandscape;
        orientationController.ToPortraitEvent += PlayPanel.instance.OnChangeOrientationToPartrait;

        FriendsManager.LoadFriends();
        AudioManager.instance.RemoveMusic("map");
        // Keeps the level theme running across consecutive levels: the music is registered under
        // the key level and started only when that key is absent.
        if (!AudioManager.instance.HasMusic("level"))
        {
            GameObject obj = AudioManager.instance.PlayLooped("levels_theme_1_1", true, AudioManager.instance.gameObject);
            AudioManager.instance.AddMusic("level", obj);
        }

        levelData.Load(levelLib, startBoosts);

        foreach (int boost in startBoosts)
        {
            LogTable.AddTransactionSpend(levelData.levelLib.id, boost);
            UserData.instance.DecrementBoost(boost);
        }

        LoadBackground();
        LoadPlayPanel();

        StartCoroutine(CreateWindowLevelWin());

        base.Start();

        // Level starts are recorded in integration statistics only while an integration is active.
        if (IntegrationsManager.Instance.currentIntegration != null)
        {
            UserData.instance.integrationStatistics.AddStartLevel(LevelScene.levelLib.id);
        }

        DebugLogger.StepTracking("Level", $"LoadLevel {levelData.levelLib.id}");
    }

    /// <summary>
    /// Advances particles, then polls every unfinished gem process once per physics tick. A process
    /// that returns true is nulled and counted, and the list is cleared on the first tick after the
    /// finished count reaches its length. Example: with three processes, two finish on tick one
    /// (done 2), the last finishes on tick two (done 3), and tick three clears the list.
    /// </summary>
    private void FixedUpdate()
    {
        ProcessParticles();

        int gemProccessCount = gemProcesses.Count;
        if (gemProccessCount == 0)
        {
            return;
        }
        if (gemProccessCount == doneProcessesCount)
        {
            doneProcessesCount = 0;
            gemProcesses.Clear();
            return;
        }
        int doneCount = 0;

        // Only the entries present at the start of the tick are polled, so processes added by a
        // running process wait until the next tick.
        for(int i = 0; i < gemProccessCount; i++)
        {
            Func<bool> process = gemProcesses[i];
            if (process == null)
            {
                continue;
            }
            if (!process())
            {
                continue;
            }
            // Nulling instead of removing keeps indices stable during the loop.
            gemProcesses[i] = null;
            doneCount++;
        }
        doneProcessesCount += doneCount;
    }

    /// <summary>
    /// Queues a callback that returns true once it is finished; FixedUpdate polls it on every later
    /// tick until then.
    /// </summary>
    public void AddGemProcess(Func<bool> process)
    {
        gemProcesses.Add(process);
    }

    /// <summary>
    /// Both coroutines wait half a second before measuring the screen.
    /// </summary>
    private void OnChangeOrientationToLandscape(object sender, EventArgs e)
    {
        StartCoroutine(ChangePanelToLandscape());
        StartCoroutine(ResizeBack());
    }

    private void OnChangeOrientationToPortrait(object sender, EventArgs e)
    {
        StartCoroutine(ChangePanelToPortrait());
        StartCoroutine(ResizeBack());
    }

    /// <summary>
    /// Rezooms the camera for portrait, moves the board, and slides the tutorial cat if one is
    /// present.
    /// </summary>
    IEnumerator ChangePanelToPortrait()
    {
        yield return new WaitForSeconds(0.5f);

        Resize(true);
        RepositionPlayPanel(true);

        GameObject gOCat = GameObject.Find("Tutor_cat(Clone)");
        if(gOCat != null)
        {
            gOCat.transform.GetComponent<TutorialCatAnimationSlide>().SlideCatOnLevel(false);
        }
    }

    IEnumerator ChangePanelToLandscape()
    {
        yield return new WaitForSeconds(0.5f);

        Resize(false);
        RepositionPlayPanel(false);

        var gOCat = GameObject.Find("Tutor_cat(Clone)");
        if (gOCat != null)
        {
            gOCat.transform.GetComponent<TutorialCatAnimationSlide>().SlideCatOnLevel(true);
        }
    }

    /// <summary>
    /// Chooses a zoom that fits a board nine cells wide. Each axis gives the screen extent times
    /// the current zoom, divided by nine cell widths; portrait keeps 70 percent of the height for
    /// the board and landscape keeps 65 percent of the width, and the smaller axis wins. Example in
    /// portrait: extents of 2 boards wide and 3 boards tall give 2 and 3 × 0.7 = 2.1, so the zoom
    /// is 2.
    /// </summary>
    private void Resize(bool isPortrait)
    {
        var ext = GlobalSceneManager.instance.mainCamera.ScreenExtents;
        float cameraZoom;
        float width;
        float height;
        float zoomFactor = GlobalSceneManager.instance.mainCamera.ZoomFactor;
        if (isPortrait)
        {
            width = Mathf.Abs(ext.width * zoomFactor / (PlayPanel.CELL_WIDTH * 9));
            height = Mathf.Abs(ext.height * zoomFactor / (PlayPanel.CELL_WIDTH * 9) * 0.7f);
            cameraZoom = Math.Min(width, height);
            ZoomCamera(cameraZoom);
        }
        else
        {
            width = Mathf.Abs(ext.width * zoomFactor / (PlayPanel.CELL_WIDTH * 9) * 0.65f);
            height = Mathf.Abs(ext.height * zoomFactor / (PlayPanel.CELL_WIDTH * 9));
            cameraZoom = Math.Min(width, height);
            ZoomCamera(cameraZoom);
        }
        // Listeners receive the camera and background after the new zoom has been applied.
        if (OnResizeDone != null)
        {
            OnResizeDone(GlobalSceneManager.instance.mainCamera, background);
        }
    }

    /// <summary>
    /// Applies the zoom and rebuilds the camera matrix in the same call, the same pair of steps
    /// Awake performs.
    /// </summary>
    public void ZoomCamera(float koef)
    {
        GlobalSceneManager.instance.mainCamera.ZoomFactor = koef;
        GlobalSceneManager.instance.mainCamera.UpdateCameraMatrix();
    }

    /// <summary>
    /// Scales the background to cover the screen. The scale is reset to 1 to measure the native
    /// bounds, then the larger of the height and width ratios is used so neither side leaves a gap.
    /// Example: bounds of 1000 × 500 on a 1920 × 1080 screen give 1.92 and 2.16, so both axes scale
    /// by 2.16, and z is set to 0.
    /// </summary>
    IEnumerator ResizeBack()
    {
        yield return new WaitForSeconds(0.5f);

        var sprite = background.GetComponent<tk2dSprite>();
        sprite.scale = Vector3.one;
        Bounds backBounds = sprite.GetBounds();
        Rect screenExtents = GlobalSceneManager.instance.mainCamera.ScreenExtents;

        float heightKoef = Mathf.Abs(screenExtents.height / backBounds.size.y);
        float widthKoef = Mathf.Abs(screenExtents.width / backBounds.size.x);
        float zoomKoef = Mathf.Max(heightKoef, widthKoef);

        sprite.scale = new Vector3(zoomKoef, zoomKoef, 0.0f);
    }
    /// <summary>
    /// Computes the board's final local position for the current orientation, stores it on the
    /// matching LevelUI animator and moves the board there. Portrait centres the board vertically
    /// between the top story panels and the bottom boosts panel; landscape centres it horizontally
    /// between the left story panels and the right boosts panel. Both count only 87 percent of each
    /// panel's size.
    /// </summary>
    void RepositionPlayPanel(bool isPortrait)
    {
        float xValue = 0;
        float yValue = 0;
        if(isPortrait)
        {
            float ratio = (float)Screen.height / (float)Screen.width;
            // On screens less than 1.35 times taller than wide, with a board at least nine cells
            // wide, the conditions and boosts panels and the smart boost tween are set to fixed
            // offsets.
            if(ratio < 1.35f && playPanel.width >= PlayPanel.CELL_WIDTH * 9)
            {
                conditionsPanelBgPortrait.bottomAnchor.absolute = -84;
                boostsPanelBgPortrait.topAnchor.absolute = 112;
                smartBoostPortrait._positionTweener.to.y = 112f;
            }

            float wHeight = GlobalSceneManager.instance.mainCamera.ScreenExtents.height;

            float storyPanelsBottomPos = wHeight / 2 - ((progressPanelBgPortrait.height + conditionsPanelBgPortrait.height) * 0.87f);
            float boostsPanelTopPos = -wHeight / 2 + boostsPanelBgPortrait.height * 0.87f;

            // Example: with a screen height of 1000, top panels totalling 200 and a boosts panel
            // of 100, the bounds are 500 - 174 = 326 and -500 + 87 = -413, so the centre is -43.5.
            float extentsY = (boostsPanelTopPos + storyPanelsBottomPos) / 2; // center of the panel

            //x - 0.5(36)*width
            xValue = (PlayPanel.CELL_WIDTH - playPanel.width) * 0.5f;
            //y - center of panel + 0.5*height - 36*0.5 + 4
            yValue = extentsY + playPanel.height * 0.5f - PlayPanel.CELL_HEIGHT * 0.5f + 4f;  
            levelUI.PortraitLevelAnimator.PanelFinalPosition = new Vector3(xValue, yValue, 0);
        }
        else {
            // Unlike the portrait position, the landscape position is multiplied by the board's
            // local scale on each axis.
            float wWidth = GlobalSceneManager.instance.mainCamera.ScreenExtents.width;
            
            float storyPanelsLeftPos = -wWidth / 2 + (progressPanelBgLandscape.width + conditionsPanelBgLandscape.width) * 0.87f;
            float boostsPanelRightPos = wWidth / 2 - boostsPanelBgLandscape.width * 0.87f;

            float extentsX = (boostsPanelRightPos + storyPanelsLeftPos) / 2; //  center of the panel

            //x - center of panel - 0.5(36 - width)*localScale
            xValue = (extentsX + (PlayPanel.CELL_WIDTH - playPanel.width) * 0.5f)  * PlayPanel.instance.gameObject.transform.localScale.x;
            //y - -0.5(36 - height)
            yValue = -((PlayPanel.CELL_HEIGHT - playPanel.height) * 0.5f) * PlayPanel.instance.gameObject.transform.localScale.y;
            levelUI.LandscapeLevelAnimator.PanelFinalPosition = new Vector3(xValue, yValue, 0);
        }
        // Both branches reach here, so the board moves immediately and the same point is kept as
        // the animator's target.
        playPanel.SetupPosition(xValue, yValue);
    }

    /// <summary>
    /// Sets a built-in placeholder sprite first, then picks a texture from the level's zone,
    /// falling back to the zone of level 1. Zones 1 to 5 and advertising zones load from Resources,
    /// with a zero added for the low ids: zone 3 becomes levelBG_03, and an advertising zone 12
    /// becomes levelBG_12. Other zones are downloaded from the bundle of the level's global map.
    /// </summary>
    private void LoadBackground()
    {
        DebugLogger.StepTracking("Level", "LoadBackground");

        tk2dSprite backSprite = background.GetComponent<tk2dSprite>();
        GameObject splash = (GameObject)Resources.Load("Levels/Level1", typeof(GameObject));
        tk2dSpriteCollectionData collectionData = splash.GetComponent<tk2dSpriteCollectionData>();
        backSprite.SetSprite(collectionData, "bg_01");


        BundleLibItem bItem = BundleLibrary.instance.GetItemByMap(levelLib.globalMapID);

        ZoneLibItem zLibItem = ZoneLibrary.instance.GetByLevel(levelLib.id) ?? ZoneLibrary.instance.GetByLevel(1); //map dependend

        if (zLibItem.id <= 5 || zLibItem.isAdvertasing)
        {
            System.Text.StringBuilder backResId = new System.Text.StringBuilder();

            if(zLibItem.id <= 5)
                backResId.Append("levelBG_0");
            else
                backResId.Append("levelBG_");

            backResId.Append(zLibItem.id);
            Texture2D backTexture = (Texture2D)Resources.Load("Levels/" + backResId.ToString(), typeof(Texture2D));
            background.GetComponent<Renderer>().material.mainTexture = backTexture;
            return;
        }

        // The url is recorded before the download starts, so OnDestroy unloads the bundle whatever
        // the outcome. A null bundle item throws on bItem.url and lands in the catch.
        try
        {
            bundleURLs.Add(bItem.url);

            System.Text.StringBuilder backgroundName = new System.Text.StringBuilder();
            backgroundName.Append("levelBG_" + zLibItem.id);
            StartCoroutine(DownloadBundle(bItem.url, backgroundName.ToString(), bItem, LoadBGFromLib));
        }
        catch
        {
            Debug.LogError("Can't load background, zone.id = "+ zLibItem.id);
        }
    }

    /// <summary>
    /// Bundle callback. A null asset leaves the placeholder sprite; otherwise the texture gets
    /// bilinear filtering and clamped edges before it replaces the material texture.
    /// </summary>
    private void LoadBGFromLib(UnityEngine.Object tex, BundleLibItem bundle)
    {
        if (tex == null)
        {
            Debug.Log("Can't load level background");
            return;
        }

        var texture = (Texture2D)tex;
        SetBackgroundTextureOptions(ref texture);
        background.GetComponent<Renderer>().material.mainTexture = texture;
    }

    void SetBackgroundTextureOptions(ref Texture2D tex)
    {
        if (tex == null)
            return;

        tex.filterMode = FilterMode.Bilinear;
        tex.wrapMode = TextureWrapMode.Clamp;      
    }

    /// <summary>
    /// Runs the DLCManager download as a nested coroutine on this scene. The 0 passed here matches
    /// the value OnDestroy passes to UnloadAssetBundle.
    /// </summary>
    IEnumerator DownloadBundle(string url, string name, BundleLibItem libItem, System.Action<UnityEngine.Object, BundleLibItem> callback)
    {
        yield return StartCoroutine(DLCManager.DownloadAssetBundle(url, 0, name, libItem, callback));
    }
    
    /// <summary>
    /// Removes the escape handler and releases every bundle this scene downloaded.
    /// </summary>
    protected override void OnDestroy()
    {
        Main.instance.onEscapeClick -= ShowExitLevel;

        TutorialController.instance.Clear();
        GlobalSceneManager.instance.onScreenOrientationChange -= UpdateOrientation;

        if (bundleURLs.Count > 0)
            foreach (string url in bundleURLs)
            {
                DLCManager.UnloadAssetBundle(url, 0, true);
            }

        DebugLogger.FinishTracking("Level");
    }

    /// <summary>
    /// Resets playDone and gives PlayPanel the callbacks it calls at the end of play and when gem
    /// parts must animate.
    /// </summary>
    private void LoadPlayPanel()
    {
        playDone = false;
        playPanel.Load(this, LevelScene.levelData, OnPlayDone, ShowParts);
    }

    void OnPlayDone()
    {
        playDone = true;
        ShowPlayResults();
    }
    /// <summary>
    /// Decides win or loss once play ends; hackedVictory forces a win. A win records the result,
    /// saves to the cloud, syncs when online, reports first completions to Google Play Games and
    /// opens the win window. A loss offers a fail window or an extra-moves boost and saves without
    /// the cloud.
    /// </summary>
    public void ShowPlayResults(bool hackedVictory = false)
    {
        DebugLogger.StepTracking("Level", "ShowPlayResults");

        // Read before AddCompletionResult updates the level statistics, so it reflects the state
        // from before this win.
        LevelScene.IsItFirstWinForCurrentLevel = !LevelScene.WasLevelSaved;
        Debug.Log("IsItFirstWinForCurrentLevel = " + IsItFirstWinForCurrentLevel);
        
        bool victory = LevelScene.levelData.TestVictory(PFExtensions.PFExtension.GetTimestamp());
        if(hackedVictory)
        {
            victory = true;
        }

        //Проверка на Общего дружка
        if (victory)
        {
            if (LevelScene.IsItFirstWinForCurrentLevel && LevelScene.levelData.levelLib.dotID == 20)
            {//при первом проходе для сбора метрик события, считаем этот уровень как пройденный программно, и не отображаем прорисовку GF
                FacebookEventManager.LogTutorialCompleted(true, LevelScene.levelData.levelLib.id);
            }

            UserData.instance.levelStatistics.AddCompletionResult(levelLib, levelData.score);

            // The save runs on GlobalSceneManager, so the coroutine is not stopped when this scene
            // object is destroyed.
            GlobalSceneManager.instance.StartCoroutine(PlayResultsSave(true));

            if (IntegrationsManager.Instance.currentIntegration != null)
            {
                UserData.instance.integrationStatistics.AddCompleteLevel(LevelScene.levelLib.id);
            }

            if (Garmerel.Native.Crossplatform.DeviceInfo.IsNetworkAvailable())
            {              
                string platform = SettingsManager.GetPlatform();
                string id = SettingsManager.GetId();

                // The levels-for-sync list is cleared only after the server answers Ok.
                TALTETRA.RequestSync.Default(platform, id, (status, callback) =>
                {
                    if (status == TALTETRA.Request.ResponseStatus.Ok)
                    {
                        UserData.instance.levelStatistics.ClearLevelsForSync();
                    }
                }, true, true);

                CompletedLevelStatisticsStruct levelStats = UserData.instance.levelStatistics.GetStatistics(LevelScene.levelLib.id);
                // Leaderboard and achievement reports happen only on the first completion, when
                // the stored count is exactly 1.
                if (levelStats != null && levelStats.count == 1)
                {
                    if (LevelScene.levelLib.isUsualType)
                    {
                        GooglePlayGames.PlayGamesPlatform.Instance.ReportScore(
                            LevelScene.levelLib.dotID,
                            Main.googleLeaderbordID,
                            (bool success) =>
                            {
                                if (success)
                                {
                                    Debug.LogFormat("GPGL score: {0} ({1})", LevelScene.levelLib.dotID, Main.googleLeaderbordID);
                                }
                                else if (!success)
                                {
                                    Debug.LogFormat("Fail GPGL score: {0} ({1}) auth {2}", LevelScene.levelLib.dotID, Main.googleLeaderbordID, Social.localUser.authenticated);
                                }
                            });
                    }

                    ZoneLibItem curZoneLibItem = ZoneLibrary.instance.GetByLevel(LevelScene.levelLib.id);
                    ZoneLibItem nextZoneLibItem = null;
                    // The zone achievement is reported at 100 percent when the next usual level,
                    // found by dotID plus one, lies in a zone with a higher id.
                    LevelLibItem nextLevelItem = LevelLibrary.instance.FindLevel(LevelLibItem.TYPE_USUAL, LevelScene.levelLib.dotID + 1);

                    if (nextLevelItem != null)
                    {
                        nextZoneLibItem = ZoneLibrary.instance.GetByLevel(nextLevelItem.id);
                    }
                    if (nextZoneLibItem != null && curZoneLibItem.id < nextZoneLibItem.id)
                    {
                        GooglePlayGames.PlayGamesPlatform.Instance.ReportProgress(curZoneLibItem.googleAchievement, 100.0, (bool success) =>
                        {
                            Debug.Log("Report progress: " + success);
                        });
                    }
                }
            }

            

            // When the next level lies on another global map and this level is not isAdvType,
            // nextLib is set to null, so the win window gets no next level. On a first win, a
            // zone-passed alert is also queued.
            LevelLibItem nextLib = LevelLibrary.instance.GetNextAvailableLevel(LevelScene.levelLib);

            if (nextLib != null)
            {
                if (LevelScene.levelLib.globalMapID != nextLib.globalMapID)
                {
                    if (!levelLib.isAdvType)
                    {
                        // This is the zone of the level just won; its localized title fills the
                        // alert.
                        ZoneLibItem nextZone = ZoneLibrary.instance.GetByLevel(LevelScene.levelLib.id);
                        if (nextZone != null && LevelScene.IsItFirstWinForCurrentLevel)
                        {
                            string zoneTitle = LocaleManager.instance.GetItem(nextZone.title);

                            string name = zoneTitle;
                            string description = LocaleManager.instance.GetItem("info-zone-passed", "{zone.title}", zoneTitle);
                            MapAlerts.instance.Add(name, description);
                        }
                        nextLib = null;
                    }
                }
            }

            _levelWinWIndowController.gameObject.SetActive(true);
            _levelWinWIndowController.Load(LevelScene.levelData, nextLib);

            if (Main.instance.pfevents.BuildName() == PFEvents.VK_AND)
            {
                UnityAdsPromotion.Instance.ShowPromo();
            }
        }
        else
        {
            // With no moves left on the board the level fails outright; otherwise an after-losing
            // boost can be offered.
            if (!levelData.gems.CheckHasMoves())
            {
                WindowsManager.instance.ShowLevelFail(levelData);
            }
            else
            {
                // Takes the last listed after-losing boost that is not one of the two special
                // ones. A special boost overrides it when its loss cause is flagged; the timer
                // bomb is checked last, so it wins if both apply. Only the snitch flag is reset
                // here.
                BoostLibItem boost = null;
                foreach (int boostId in levelData.levelLib.boostAfterLosing)
                {
                    if (boostId != BoostLibrary.ID_RELOAD_TIME_ON_BOMB
                        && boostId != BoostLibrary.ID_RESTORE_SNITCHES_AFTER_LOSE)
                    {
                        boost = BoostLibrary.instance.GetItem(boostId);
                    }
                }

                if (PlayPanel.instance.loseBySnitch && levelData.levelLib.boostAfterLosing.Contains(BoostLibrary.ID_RESTORE_SNITCHES_AFTER_LOSE))
                {
                    boost = BoostLibrary.instance.GetItem(BoostLibrary.ID_RESTORE_SNITCHES_AFTER_LOSE);
                    PlayPanel.instance.loseBySnitch = false;
                }
                if (PlayPanel.instance.loseByTimerBomb && levelData.levelLib.boostAfterLosing.Contains(BoostLibrary.ID_RELOAD_TIME_ON_BOMB))
                {
                    boost = BoostLibrary.instance.GetItem(BoostLibrary.ID_RELOAD_TIME_ON_BOMB);
                }

                // Once additionalMovesShowed is set, no window is opened from this branch.
                if (!additionalMovesShowed)
                {
                    // With no boost to offer the extra-moves window has nothing to sell: the level fails.
                    if (boost == null) WindowsManager.instance.ShowLevelFail(levelData); else
                    WindowsManager.instance.ShowAdditionalMoves(levelData, boost);
                }
            }

            GlobalSceneManager.instance.StartCoroutine(PlayResultsSave(false));
        }
    }
    /// <summary>
    /// Moves each front and back layer of parts under the scene, offset by the board position, and
    /// wraps every sprite in a GemParticleData queued for ProcessParticles. When a particle
    /// finishes, its sprite is put back at the coordinates passed to the callback.
    /// </summary>
    private void ShowParts(MovieClip partsFront, MovieClip partsBack, Action onDone)
    {
        DebugLogger.StepTracking("Level", "ShowParts");

        int partCount = 0;
        int doneCount = 0;

        Action<tk2dSprite, int, int, GemParticleData> OnPartDone = (part, partOrigX, partOrigY, particle) =>
        {
            doneCount++;
            part.transform.localPosition = new Vector3(partOrigX, partOrigY);
            // onDone fires when the finished count catches up with the registered parts, for
            // example 5 of 5. With no parts, the callback never runs, so onDone is not called from
            // here.
            if (doneCount >= partCount)
            {
                onDone();
            }
        };

        Action<MovieClip> ProcessLayer = (layerParts) =>
        {
            layerParts.transform.parent = transform;
            layerParts.transform.localPosition += playPanel.transform.localPosition;
            tk2dSprite[] items = layerParts.transform.GetComponentsInChildren<tk2dSprite>();
            int count = items.Length;
            for (int i = 0; i < count; i++)
            {
                tk2dSprite part = items[i];
                GemParticleData particle = new GemParticleData();
                particle.Load(part, OnPartDone);

                particles.Add(particle);
                partCount++;
            }

        };

        if (partsFront != null)
        {
            ProcessLayer(partsFront);
        }

        if (partsBack != null)
        {
            ProcessLayer(partsBack);
        }
    }

    /// <summary>
    /// Uses the same polling scheme as the gem processes. The difference is that the done count
    /// carries over ticks, and the list is cleared in the same tick that the count reaches the
    /// current length.
    /// </summary>
    void ProcessParticles()
    {
        int count = particles.Count;
        if (count == 0)
            return;

        for (int i = 0; i < count; i++)
        {
            GemParticleData particle = particles[i];
            if (particle == null)
                continue;

            if (!particle.Process())
                continue;

            particles[i] = null;
            doneParticleCount++;
        }

        if (doneParticleCount >= count)
        {//Очищаем только если нет других процессов на время обработки
         //  (дополнительных частиц, появляющихся после взрыва лучевого)
         //  Если очищать при каждом прохождении happyAnimation не работает хинтер
         //  В целом как оптимизацией это не считаю полезным, но оставляем
            particles.Clear();
            doneParticleCount = 0;
        }
    }

    /// <summary>
    /// The life quit timestamp is set when the app pauses before the level is won, and reset to 0
    /// on resume.
    /// </summary>
    void OnApplicationPause(bool pause)
    {
        if (pause)
        {
            if (playDone == false)
            { //когда на уровне не вызывалась победа на уровне
                UserData.instance.life.quitTimestamp = PFExtensions.PFExtension.GetTimestamp();
            }
        }
        else
        {
            UserData.instance.life.quitTimestamp = 0;
        }
    }

    /// <summary>
    /// A quit before the level is won stores the same timestamp as a pause.
    /// </summary>
    private void OnApplicationQuit()
    {
        if (playDone == false)
        { //когда на уровне не вызывалась победа на уровне
            UserData.instance.life.quitTimestamp = PFExtensions.PFExtension.GetTimestamp();
        }
    }

    /// <summary>
    /// True once level statistics exist for the current levelLib id.
    /// </summary>
    public static bool WasLevelSaved { 
        get {
            return UserData.instance.levelStatistics.GetStatistics(LevelScene.levelLib.id) != null;
        }
    }

    /// <summary>
    /// Waits until the end of the frame before saving. saveInCloud is true after wins and false
    /// after losses.
    /// </summary>
    IEnumerator PlayResultsSave(bool saveInCloud)
    {
        yield return new WaitForEndOfFrame();

        UserData.instance.Save(saveInCloud);
    }
}
