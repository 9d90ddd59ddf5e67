/*
 * Runs the in-level tutorial scenarios as a singleton state machine. A level ID is looked up in a
 * fixed table. If the user data says that scenario is not yet passed, CheckNeedTutorial records it
 * in currentScenario and starts it, usually by opening a help window whose callback runs step 1.
 * Each step fills availableCells, masks the board around some cells and points an arrow at one. It
 * then unsubscribes its own PlayPanel handlers and subscribes the next step. The last step slides
 * the tutor cat, unlocks orientation and calls FinishScenario, which saves the pass and resets
 * currentScenario to -1.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TutorialController {
    /// <summary>
    /// Created by the static field initializer, so the constructor and its GlobalSceneManager
    /// subscription run during type initialization; GlobalSceneManager.instance must already exist
    /// at that moment.
    /// </summary>
    private static readonly TutorialController _instance = new TutorialController();

    /// <summary>
    /// Scenario kinds. For 0 to 8 the dictionary key equals the enum value, but MAP (value 9) is
    /// stored under level ID 100500.
    /// </summary>
    public enum Scenarios {
        INTRODUCE = 0,
        MATCH3 = 1,
        POLOSATIK = 2,
        BOMB = 3,
        C_BOMB = 4,
        SPECIAL_UNION = 5,
        SHELL = 6,
        BOOST_WHIP = 7,
        RUNE = 8,
        MAP = 9
    };

    /// <summary>
    /// Level ID to scenario kind, filled once by InitScenarios; a level has a tutorial only if its
    /// ID is a key here.
    /// </summary>
    private Dictionary<int, Scenarios> scenarios = new Dictionary<int, Scenarios>();
    private TutorialCatAnimationSlide tutorCatSlide;
    /// <summary>
    /// Step index inside the running scenario, shared statically. Each step 1 resets it to 0 and
    /// SetAndSlideCat sets it; it is sent with the help text change to pick the step's message.
    /// </summary>
    private static int stepOfScenario = 0;
    /// <summary>
    /// Set while the whip boost arrow should be visible; UpdateTutorialBoost reads it once, when
    /// the coroutine starts.
    /// </summary>
    private bool needShowArrowForBoost;
    /// <summary>
    /// Tutor cat cached by BoostWhipScenarioStep2 before deactivating it, because GameObject.Find
    /// only finds active objects and step 3 must reactivate it.
    /// </summary>
    private GameObject cat;

    /// <summary>
    /// Level ID of the running scenario, or -1 when none; used as the scenario key for step
    /// logging, help text changes and PassScenario.
    /// </summary>
    public static int currentScenario { get; private set; }
    public static bool CanToShowCat { get; set; }
    /// <summary>
    /// True only between BoostWhipScenarioStep4 and BoostWhipScenarioStep5, while the player has to
    /// apply the chosen whip.
    /// </summary>
    public static bool waitingForBoostUse { get; private set; }
    /// <summary>
    /// Set to the map scenario's ID by MapScenarioStep1 and kept after FinishScenario resets
    /// currentScenario; -1 until then.
    /// </summary>
    public int NotEndedScenario { get; set; }
    /// <summary>
    /// Cells the current step allows; each step replaces the contents and FinishScenario empties
    /// it, so it is empty after a scenario ends.
    /// </summary>
    public List<Vector2> availableCells = new List<Vector2>();
    /// <summary>
    /// Boost buttons moved to the Tutorial layer, kept so SetDefaultLayerToBoosts can put each one
    /// back on the UI layer.
    /// </summary>
    private List<GameObject> boostsTutorial = new List<GameObject>();


    /// <summary>
    /// Starts with no running scenario (-1 for both IDs) and subscribes to orientation changes;
    /// Clear removes that subscription.
    /// </summary>
    public TutorialController() {
        waitingForBoostUse = false;
        currentScenario = -1;
        NotEndedScenario = -1;

        InitScenarios();

        GlobalSceneManager.instance.onScreenOrientationChange += UpdateOrientation;
    }

    public static int GetCurrentScenario()
    {
        return currentScenario;
    }

    public static int GetCurrentStepOfScenario()
    {
        return stepOfScenario;
    }

    public void UpdateOrientation(ScreenOrientation newOrientation)
    {
        Debug.Log("orient: " + Screen.orientation);
        if (needShowArrowForBoost)
        {
        }
    }

    public static TutorialController instance {
        get {
            return _instance;
        }
    }

    private void InitScenarios() {
        scenarios.Add(0, Scenarios.INTRODUCE);
        scenarios.Add(1, Scenarios.MATCH3);
        scenarios.Add(2, Scenarios.POLOSATIK);
        scenarios.Add(3, Scenarios.BOMB);
        scenarios.Add(4, Scenarios.C_BOMB);
        scenarios.Add(5, Scenarios.SPECIAL_UNION);
        scenarios.Add(6, Scenarios.SHELL);
        scenarios.Add(7, Scenarios.BOOST_WHIP);
        scenarios.Add(8, Scenarios.RUNE);
        scenarios.Add(100500, Scenarios.MAP);
    }

    /// <summary>
    /// Starts the scenario immediately when the level has one and it is not yet passed, and returns
    /// whether that was the case. Example: an unpassed level 3 returns true and opens the BOMB
    /// help; level 42 returns false at the key check.
    /// </summary>
    public bool CheckNeedTutorial(int levelID) {
        if (!scenarios.ContainsKey(levelID)) {
            return false;
        }

        bool needTut = !TestScenatioPassed(levelID);
        if (needTut) {
            ShowScenario(levelID);
        }
        return needTut;
    }

    /// <summary>
    /// Same test as CheckNeedTutorial, but it never starts the scenario.
    /// </summary>
    public bool OnlyCheckNeedTutorial(int levelID) {
        if (!scenarios.ContainsKey(levelID)) {
            return false;
        }

        bool needTut = !TestScenatioPassed(levelID);

        return needTut;
    }

    /// <summary>
    /// Returns the live dictionary, not a copy, so changes made by callers alter which levels have
    /// tutorials.
    /// </summary>
    public Dictionary<int, Scenarios> GetScenariosDict()
    {
        return scenarios;
    }

    public bool TestScenatioPassed(int levelID) {
        return UserData.instance.tutorial.TestScenarioPassed(levelID);
    }

    /// <summary>
    /// On a missing key TryGetValue leaves result at default(Scenarios), which is INTRODUCE (0), so
    /// callers get INTRODUCE plus a warning instead of an exception.
    /// </summary>
    public Scenarios GetScenarioByLevelID(int levelID) {
        Scenarios result;
        if (!scenarios.TryGetValue(levelID, out result)) {
            Debug.LogWarning(string.Format("Scenerio dict key ({0}) not found!", levelID));
        }
        return result;
    }

    /// <summary>
    /// Every case sets currentScenario before calling the start method, because later steps log and
    /// change the help text using currentScenario.
    /// </summary>
    private void ShowScenario(int levelID) {
        if (!scenarios.ContainsKey(levelID)) {
            return;
        }

        switch (scenarios[levelID]) {
            case Scenarios.INTRODUCE:
                currentScenario = levelID;
                ShowIntroduceScenario(levelID);
                break;
            case Scenarios.MATCH3:
                currentScenario = levelID;
                ShowMatch3Scenario(levelID);
                break;
            case Scenarios.POLOSATIK:
                currentScenario = levelID;
                ShowPolosatikScenario(levelID);
                break;
            case Scenarios.BOMB:
                currentScenario = levelID;
                ShowBombScenario(levelID);
                break;
            case Scenarios.C_BOMB:
                currentScenario = levelID;
                ShowBombAndLineScenario(levelID);
                break;
            case Scenarios.SPECIAL_UNION:
                currentScenario = levelID;
                ShowSpecialUnionScenario(levelID);
                break;
            case Scenarios.SHELL:
                currentScenario = levelID;
                ShowShellScenario(levelID);
                break;
            case Scenarios.BOOST_WHIP:
                currentScenario = levelID;
                ShowBoostWhipScenario(levelID);
                break;
            case Scenarios.RUNE:
                currentScenario = levelID;
                ShowRuneScenario(levelID);
                break;

            case Scenarios.MAP:
                currentScenario = levelID;
                ShowMapScenario(levelID);
                break;
        }
    }

    /// <summary>
    /// Shows nothing: the scenario is saved as passed at once.
    /// </summary>
    private void ShowIntroduceScenario(int scenarioID) {
        FinishScenario();
    }

    /// <summary>
    /// Moves to step i. It optionally logs the step for currentScenario, finds the cat (it must be
    /// active in the scene), stores i in stepOfScenario and slides the cat again, treating every
    /// orientation except the two portrait ones as landscape. With needChangeText it switches the
    /// help text to the new step, passing a null callback.
    /// </summary>
    private void SetAndSlideCat(int i, float time = 0.5f, bool needChangeText = true, bool sendLog = true)
    {
        if (sendLog)
        {
            LogTable.AddTransactionTutorialStep(currentScenario, i);
            Main.instance.pfevents.LogSend();
        }

        tutorCatSlide = GameObject.Find("Tutor_cat(Clone)").GetComponent<TutorialCatAnimationSlide>();

        stepOfScenario = i;
        tutorCatSlide.OpenAgain(Screen.orientation != ScreenOrientation.Portrait &&
            Screen.orientation != ScreenOrientation.PortraitUpsideDown,
            time, true);

        if (needChangeText) {
            WindowsManager.instance.ChangeTutorialHelp(currentScenario, null, stepOfScenario);
        }
    }

    /// <summary>
    /// Subscribed to onHitCell next to each waiting step, so the mask and arrow disappear on the
    /// hit itself, while most steps only advance on onHitCellEnded.
    /// </summary>
    private void HideHintOnCellHit()
    {
        Screen.orientation = Screen.orientation;
        TutorialHider.instance.Hide();
        TutorialArrow.instance.Hide();
    }

    private void ShowMatch3Scenario(int scenarioID) {
        WindowsManager.instance.ShowTutorialHelp(scenarioID, Match3ScenarioStep1);
    }

    /// <summary>
    /// Allows two cells, masks a one-row, four-column strip starting at row 2, column 1, points at
    /// (2,1) and waits for the move to end.
    /// </summary>
    private void Match3ScenarioStep1() {
        stepOfScenario = 0;
        availableCells.Clear();
        availableCells.Add(new Vector2(2, 1));
        availableCells.Add(new Vector2(2, 2));

        ShowHiderForCells(2, 1, 4, 1);
        ShowArrowForCells(2, 1);

        PlayPanel.instance.onHitCell += HideHintOnCellHit;
        PlayPanel.instance.onHitCellEnded += Match3ScenarioStep2;
    }

    /// <summary>
    /// The handlers are removed before finishing, so later moves no longer drive this scenario.
    /// </summary>
    private void Match3ScenarioStep2() {
        SetAndSlideCat(1, 2.0f);

        availableCells.Clear();
        PlayPanel.instance.onHitCell -= HideHintOnCellHit;
        PlayPanel.instance.onHitCellEnded -= Match3ScenarioStep2;
        SettingsManager.UnlockOrientation();
        // FinishScenario comes last because it resets currentScenario to -1, which SetAndSlideCat
        // above still needs for its log and text.
        FinishScenario();
    }

    private void ShowPolosatikScenario(int scenarioID) {
        WindowsManager.instance.ShowTutorialHelp(scenarioID, PolosatikScenarioStep1);
    }

    private void PolosatikScenarioStep1() {
        stepOfScenario = 0;
        availableCells.Clear();
        availableCells.Add(new Vector2(3, 4));
        availableCells.Add(new Vector2(3, 5));
        ShowHiderForCells(1, 4, 2, 4);
        ShowArrowForCells(3, 4);

        PlayPanel.instance.onHitCell += HideHintOnCellHit;
        PlayPanel.instance.onHitCellEnded += PolosatikScenarioStep2;
    }

    /// <summary>
    /// Moves the allowed cells to (4,4)-(4,5) with the arrow rotated -180. Step 3 is tied to
    /// onHitCell, so it runs on the hit itself, after HideHintOnCellHit, because a multicast
    /// delegate calls handlers in subscription order.
    /// </summary>
    private void PolosatikScenarioStep2() {
        availableCells.Clear();
        availableCells.Add(new Vector2(4, 4));
        availableCells.Add(new Vector2(4, 5));
        PlayPanel.instance.onHitCell -= HideHintOnCellHit;
        PlayPanel.instance.onHitCellEnded -= PolosatikScenarioStep2;
        ShowHiderForCells(4, 2, 4, 1);
        ShowArrowForCells(4, 5, -180);
        SetAndSlideCat(1);
        SettingsManager.UnlockOrientation();
        PlayPanel.instance.onHitCell += HideHintOnCellHit;
        PlayPanel.instance.onHitCell += PolosatikScenarioStep3;
    }

    private void PolosatikScenarioStep3() {
        availableCells.Clear();
        PlayPanel.instance.onHitCell -= HideHintOnCellHit;
        PlayPanel.instance.onHitCell -= PolosatikScenarioStep3;
        // Hides the mask and arrow directly as well, since this step is the last one and no
        // further hit will trigger HideHintOnCellHit.
        TutorialHider.instance.Hide();
        TutorialArrow.instance.Hide();
        SetAndSlideCat(2, 3.0f);
        SettingsManager.UnlockOrientation();
        FinishScenario();
    }

    private void ShowBombScenario(int scenarioID) {
        WindowsManager.instance.ShowTutorialHelp(scenarioID, BombScenarioStep1);
    }

    /// <summary>
    /// Three steps in the same pattern as match-3; step 1 masks four columns by three rows from row
    /// 2, column 4.
    /// </summary>
    private void BombScenarioStep1() {
        stepOfScenario = 0;
        availableCells.Clear();
        availableCells.Add(new Vector2(3, 4));
        availableCells.Add(new Vector2(3, 5));
        ShowHiderForCells(2, 4, 4, 3);
        ShowArrowForCells(3, 4);

        PlayPanel.instance.onHitCell += HideHintOnCellHit;
        PlayPanel.instance.onHitCellEnded += BombScenarioStep2;
    }

    private void BombScenarioStep2() {
        availableCells.Clear();
        availableCells.Add(new Vector2(4, 5));
        availableCells.Add(new Vector2(5, 5));
        PlayPanel.instance.onHitCell -= HideHintOnCellHit;
        PlayPanel.instance.onHitCellEnded -= BombScenarioStep2;
        // Masks one column, four rows tall, starting at row 4, column 5, with the arrow turned
        // -90.
        ShowHiderForCells(4, 5, 1, 4);
        ShowArrowForCells(4, 5, -90);
        SetAndSlideCat(1);
        SettingsManager.UnlockOrientation();
        PlayPanel.instance.onHitCell += HideHintOnCellHit;
        PlayPanel.instance.onHitCellEnded += BombScenarioStep3;
    }

    private void BombScenarioStep3() {
        availableCells.Clear();
        PlayPanel.instance.onHitCell -= HideHintOnCellHit;
        PlayPanel.instance.onHitCellEnded -= BombScenarioStep3;
        SetAndSlideCat(2, 3.0f);
        SettingsManager.UnlockOrientation();
        FinishScenario();
    }

    private void ShowBombAndLineScenario(int scenarioID) {
        WindowsManager.instance.ShowTutorialHelp(scenarioID, ColorBombScenarioStep1);
    }

    private void ColorBombScenarioStep1() {
        stepOfScenario = 0;
        availableCells.Clear();
        availableCells.Add(new Vector2(4, 4));
        availableCells.Add(new Vector2(5, 4));
        ShowHiderForCells(4, 2, 5, 2);
        ShowArrowForCells(4, 4, -90);

        PlayPanel.instance.onHitCell += HideHintOnCellHit;
        PlayPanel.instance.onHitCellEnded += ColorBombScenarioStep2;
    }

    /// <summary>
    /// Keeps the same two allowed cells but moves the arrow to (5,4) rotated 90, and masks one
    /// column two rows tall from (4,4).
    /// </summary>
    private void ColorBombScenarioStep2() {
        availableCells.Clear();
        availableCells.Add(new Vector2(4, 4));
        availableCells.Add(new Vector2(5, 4));
        PlayPanel.instance.onHitCell -= HideHintOnCellHit;
        PlayPanel.instance.onHitCellEnded -= ColorBombScenarioStep2;
        ShowHiderForCells(4, 4, 1, 2);
        ShowArrowForCells(5, 4, 90);
        SettingsManager.UnlockOrientation();
        PlayPanel.instance.onHitCell += HideHintOnCellHit;
        PlayPanel.instance.onHitCellEnded += ColorBombScenarioStep3;
        SetAndSlideCat(1, 0.5f);
    }

    private void ColorBombScenarioStep3() {
        availableCells.Clear();
        
        PlayPanel.instance.onHitCell -= HideHintOnCellHit;
        PlayPanel.instance.onHitCellEnded -= ColorBombScenarioStep3;

        TutorialHider.instance.Hide();
        TutorialArrow.instance.Hide();

        SetAndSlideCat(2, 2.5f);
        SettingsManager.UnlockOrientation();
        FinishScenario();
    }

    private void ShowSpecialUnionScenario(int scenarioID) {
        WindowsManager.instance.ShowTutorialHelp(scenarioID, SpecialUnionScenarioStep1);
    }

    /// <summary>
    /// Called with three arguments: colCount is 2 and rowCount defaults to 1, so the mask covers
    /// row 6, columns 5 and 6.
    /// </summary>
    private void SpecialUnionScenarioStep1() {
        stepOfScenario = 0;
        availableCells.Clear();
        availableCells.Add(new Vector2(6, 5));
        availableCells.Add(new Vector2(6, 6));

        ShowHiderForCells(6, 5, 2);
        ShowArrowForCells(6, 5);

        PlayPanel.instance.onHitCell += HideHintOnCellHit;
        PlayPanel.instance.onHitCellEnded += SpecialUnionScenarioStep2;
    }


    private void SpecialUnionScenarioStep2() {
        availableCells.Clear();

        PlayPanel.instance.onHitCell -= HideHintOnCellHit;
        PlayPanel.instance.onHitCellEnded -= SpecialUnionScenarioStep2;

        SetAndSlideCat(1, 2.0f);
        SettingsManager.UnlockOrientation();

        FinishScenario();
    }

    private void ShowShellScenario(int scenarioID) {
        WindowsManager.instance.ShowTutorialHelp(scenarioID, ShellScenarioStep1);
    }

    /// <summary>
    /// A single-move scenario: input restrictions are set here and removed again in step 2.
    /// </summary>
    private void ShellScenarioStep1() {
        stepOfScenario = 0;
        HiderWithHighlightedAreaManager.Instance.SetInputRestrictions();
        availableCells.Clear();
        availableCells.Add(new Vector2(2, 3));
        availableCells.Add(new Vector2(3, 3));

        ShowHiderForCells(2, 2, 3, 3);
        ShowArrowForCells(2, 3, -90);

        PlayPanel.instance.onHitCell += HideHintOnCellHit;
        PlayPanel.instance.onHitCellEnded += ShellScenarioStep2;
    }

    private void ShellScenarioStep2() {
        availableCells.Clear();
        
        HiderWithHighlightedAreaManager.Instance.RemoveInputRestrictions();

        PlayPanel.instance.onHitCell -= HideHintOnCellHit;
        PlayPanel.instance.onHitCellEnded -= ShellScenarioStep2;

        SetAndSlideCat(1, 3.0f);
        SettingsManager.UnlockOrientation();

        FinishScenario();
    }

    private void ShowBoostWhipScenario(int scenarioID) {
        WindowsManager.instance.ShowTutorialHelp(scenarioID, BoostWhipScenarioStep1);
    }

    /// <summary>
    /// Starts without any cell. It sets PlayPanel.isTutorialBustBuy, shows a zero-size mask,
    /// restricts input and lifts boost button index 1 to the Tutorial layer with an arrow on it.
    /// Nothing is subscribed here: step 2 is public and runs only when called from outside this
    /// class.
    /// </summary>
    private void BoostWhipScenarioStep1() {
        PlayPanel.instance.isTutorialBustBuy = true;
        stepOfScenario = 0;
        ShowHiderForCells(0, 0, 0, 0);
        HiderWithHighlightedAreaManager.Instance.SetInputRestrictions();
        needShowArrowForBoost = true;
        SetLayerToBoost("Tutorial", 1);
        SetArrowOnBoost();
    }

    /// <summary>
    /// Logs step 1, removes every boost arrow, hides the cat and opens the ask-boost window with
    /// step 3 as its callback.
    /// </summary>
    public void BoostWhipScenarioStep2() {
        Screen.orientation = Screen.orientation;
        Debug.LogWarning("BoostWhipScenarioStep2");

        LogTable.AddTransactionTutorialStep(currentScenario, 1);
        Main.instance.pfevents.LogSend();
    
        
        TutorialArrow.instance.Clear();
        HideArrows();
        availableCells.Clear();
     

        cat = GameObject.Find("Tutor_cat(Clone)");
        cat.SetActive(false);
        WindowsManager.instance.ShowAskBoostTutorial(1, BoostWhipScenarioStep3);
    }

    private void BoostWhipScenarioStep3() {
        // The scenario is saved as passed already here; FinishScenario in step 5 saves it again.
        UserData.instance.tutorial.PassScenario(currentScenario);

        HiderWithHighlightedAreaManager.Instance.SetInputRestrictions();
        // Layers are reset before being applied again, so boostsTutorial holds only the freshly
        // lifted button.
        SetDefaultLayerToBoosts();
        HideHintOnCellHit();

        LogTable.AddTransactionTutorialStep(currentScenario, 2);
        Main.instance.pfevents.LogSend();
        PlayPanel.instance.isTutorialBustBuy = false;
        // Depends on the cat cached in step 2.
        cat.SetActive(true);

        needShowArrowForBoost = true;
        SetLayerToBoost("Tutorial", 1);
        SetArrowOnBoost(0.5f);
        WindowsManager.instance.ChangeTutorialHelp(currentScenario, null, 1);
        ShowHiderForCells(0, 0, 0, 0);

        needShowArrowForBoost = true;

        // Step 4 waits for the player to choose a cell with the whip, not for an ordinary hit.
        PlayPanel.instance.onWhipChooseCell += BoostWhipScenarioStep4;
    }

    /// <summary>
    /// Disables the boost panel and sets waitingForBoostUse while the player applies the whip on
    /// the single allowed cell (6,4). The cat slides without logging because this method already
    /// logged step 3.
    /// </summary>
    private void BoostWhipScenarioStep4() {

        LogTable.AddTransactionTutorialStep(currentScenario, 3);
        Main.instance.pfevents.LogSend();

        waitingForBoostUse = true;
        BoostsPanelController.instance.SetEnabled(false);

        HideHintOnCellHit();
        needShowArrowForBoost = false;

        HideArrows();


        PlayPanel.instance.onWhipChooseCell -= BoostWhipScenarioStep4;
        TutorialArrow.instance.Hide();
        availableCells.Clear();
        availableCells.Add(new Vector2(6, 4));

        ShowHiderForCells(6, 4, 1, 1);
        ShowArrowForCells(6, 4, -90);

        SetAndSlideCat(2, 0.5f, true, false);

        PlayPanel.instance.onHitCell += HideHintOnCellHit;
        PlayPanel.instance.onHitCellEnded += BoostWhipScenarioStep5;
    }

    /// <summary>
    /// Undoes what steps 1 to 4 set: input restrictions, boost layers, the disabled panel, the
    /// waiting flag, the active boost and isTutorialBustBuy. It then forces AutoRotation before
    /// finishing. Step 3 is logged here again, and SetAndSlideCat is told not to log.
    /// </summary>
    private void BoostWhipScenarioStep5() {
        HiderWithHighlightedAreaManager.Instance.RemoveInputRestrictions();
        SetDefaultLayerToBoosts();

        LogTable.AddTransactionTutorialStep(currentScenario, 3);
        Main.instance.pfevents.LogSend();

        availableCells.Clear();
        PlayPanel.instance.onHitCell -= HideHintOnCellHit;
        PlayPanel.instance.onHitCellEnded -= BoostWhipScenarioStep5;
        SetAndSlideCat(3, 1.5f, true, false);
        SettingsManager.UnlockOrientation();
        BoostsPanelController.instance.SetEnabled(true);

        waitingForBoostUse = false;
        PlayPanel.instance.ResetActiveBoost();
        BoostsPanelController.instance.SetEnabled(true);

        PlayPanel.instance.isTutorialBustBuy = false;

        Screen.orientation = ScreenOrientation.AutoRotation;

        FinishScenario();
    }

    /// <summary>
    /// Coroutine that puts the boost arrow back after a delay. If the flag is set when it starts,
    /// it waits 1.8 seconds, then lifts the button and shows the arrow again; the flag is not read
    /// again after the wait.
    /// </summary>
    public IEnumerator UpdateTutorialBoost()
    {
        if (needShowArrowForBoost)
        {
            Debug.LogWarning("In courutine start");
            yield return new WaitForSeconds(1.8f);
            Debug.LogWarning("In courutine post");
            SetLayerToBoost("Tutorial", 1);
            SetArrowOnBoost(0.1f);
        }
    }

    /// <summary>
    /// Finds the UI panel, portrait first, then landscape, and returns if neither exists. Inside
    /// BoostsPanelAnchor it takes child 1 of the first child when that child has children,
    /// otherwise the anchor's own child 1. The first child of button id is moved to the layer and
    /// recorded once.
    /// </summary>
    private void SetLayerToBoost(string nameLayer, int id = 1)
    {
        GameObject panel = GameObject.Find("UIPanelPortrait");

        if (panel == null)
            panel = GameObject.Find("UIPanelLandscape");

        if (panel == null)
            return;

        Transform tr;


        if (panel.transform.Find("BoostsPanelAnchor").GetChild(0).childCount > 0)
            tr = panel.transform.Find("BoostsPanelAnchor").GetChild(0).GetChild(1);
        else
            tr = panel.transform.Find("BoostsPanelAnchor").GetChild(1);
        if (tr.childCount > id)
        {
            GameObject gameObj = tr.GetChild(id).GetChild(0).gameObject;
            if (gameObj != null)
            {
                gameObj.layer = LayerMask.NameToLayer(nameLayer);
                // Skips duplicates, so repeated calls from the coroutine do not grow the list.
                if (boostsTutorial.Find(o => o.gameObject == gameObj) == null)
                {
                    boostsTutorial.Add(gameObj);
                }
            }
        }
    }

    /// <summary>
    /// Puts each lifted button back on the UI layer and forgets all of them.
    /// </summary>
    private void SetDefaultLayerToBoosts()
    {
        for (int i = 0; i < boostsTutorial.Count; i++)
        {
            boostsTutorial[i].gameObject.layer = LayerMask.NameToLayer("UI");
        }
        boostsTutorial.Clear();
    }

    private void HideArrows()
    {
        // FindGameObjectsWithTag returns only active objects, so arrows that are already hidden
        // are not visited.
        GameObject[] arrows = GameObject.FindGameObjectsWithTag("BoostTutorial");
        for (int i = 0; i < arrows.Length; i++)
            arrows[i].SetActive(false);
    }

    /// <summary>
    /// Unlike SetLayerToBoost, this picks the panel from the current orientation and shows nothing
    /// if that panel is absent.
    /// </summary>
    private void SetArrowOnBoost(float time = 1.5f)
    {
        string nameParent = string.Empty;
        bool isLandscape = (Screen.orientation != ScreenOrientation.Portrait &&
            Screen.orientation != ScreenOrientation.PortraitUpsideDown);

        if (isLandscape)
        {
            nameParent = "UIPanelLandscape";
        }
        else
        {
            nameParent = "UIPanelPortrait";
        }

        GameObject panel = GameObject.Find(nameParent);
        if (panel != null)
        {
            ShowArrow(nameParent, time);
        }
    }

    private void ShowRuneScenario(int scenarioID) {
        WindowsManager.instance.ShowTutorialHelp(scenarioID, RuneScenarioStep1);
    }

    /// <summary>
    /// Three steps with input restrictions held until step 3. Step 1 masks column 5 over rows 0 to
    /// 4 and points at (4,5) rotated 90.
    /// </summary>
    private void RuneScenarioStep1() {
        stepOfScenario = 0;
        HiderWithHighlightedAreaManager.Instance.SetInputRestrictions();
        availableCells.Clear();
        availableCells.Add(new Vector2(3, 5));
        availableCells.Add(new Vector2(4, 5));
        ShowHiderForCells(0, 5, 1, 5);
        ShowArrowForCells(4, 5, 90);

        PlayPanel.instance.onHitCell += HideHintOnCellHit;
        PlayPanel.instance.onHitCellEnded += RuneScenarioStep2;
    }

    private void RuneScenarioStep2() {
        availableCells.Clear();
        availableCells.Add(new Vector2(7, 4));
        availableCells.Add(new Vector2(8, 4));

        PlayPanel.instance.onHitCell -= HideHintOnCellHit;
        PlayPanel.instance.onHitCellEnded -= RuneScenarioStep2;

        // Masks three columns by two rows, rows 7-8 and columns 3-5, and points at (7,4).
        ShowHiderForCells(7, 3, 3, 2);
        ShowArrowForCells(7, 4, -90);

        SetAndSlideCat(1);

        SettingsManager.UnlockOrientation();

        PlayPanel.instance.onHitCell += HideHintOnCellHit;
        PlayPanel.instance.onHitCellEnded += RuneScenarioStep3;
    }

    /// <summary>
    /// Also puts any lifted boost buttons back on the UI layer before finishing.
    /// </summary>
    private void RuneScenarioStep3() {
        availableCells.Clear();
        HiderWithHighlightedAreaManager.Instance.RemoveInputRestrictions();
        SetDefaultLayerToBoosts();

        PlayPanel.instance.onHitCell -= HideHintOnCellHit;
        PlayPanel.instance.onHitCellEnded -= RuneScenarioStep3;

        SetAndSlideCat(2, 2.0f);

        SettingsManager.UnlockOrientation();
        FinishScenario();
    }


    // Карта
    private void ShowMapScenario(int scenarioID) {
        // The map tutorial has no help window or steps: it logs step 1 and finishes at once,
        // leaving its ID in NotEndedScenario.
        MapScenarioStep1();
    }

    private void MapScenarioStep1() {
        NotEndedScenario = currentScenario;
        LogTable.AddTransactionTutorialStep(currentScenario, 1);
        Main.instance.pfevents.LogSend();

        FinishScenario();
    }

    /// <summary>
    /// Always clears the allowed cells. Only with sendFinish and a running scenario (&gt;= 0) does
    /// it save the pass and reset currentScenario, so a second call does nothing more.
    /// </summary>
    private void FinishScenario(bool sendFinish = true) {
        availableCells.Clear();

        if (currentScenario >= 0 && sendFinish) {
            UserData.instance.tutorial.PassScenario(currentScenario);
            currentScenario = -1;
        }
    }

    /// <summary>
    /// Saves whatever currentScenario holds, without the &gt;= 0 check FinishScenario makes, then
    /// resets it to -1.
    /// </summary>
    public void FinishScenarioMap() {
        UserData.instance.tutorial.PassScenario(currentScenario);
        currentScenario = -1;
    }

    /// <summary>
    /// Builds a rect starting half a cell before the base cell, so the first cell is centred in it,
    /// sized colCount by rowCount cells. With 100-unit cells, (2,1,4,1) gives x 50, y 150, width
    /// 400, height 100; (0,0,0,0) gives a zero-size rect.
    /// </summary>
    private void ShowHiderForCells(int baseRow, int baseCol, int colCount = 1, int rowCount = 1) {
        Rect hiderRect = new Rect((baseCol) * PlayPanel.CELL_WIDTH - (PlayPanel.CELL_WIDTH * 0.5f),
            (baseRow) * PlayPanel.CELL_HEIGHT - (PlayPanel.CELL_HEIGHT * 0.5f),
            PlayPanel.CELL_WIDTH,
            PlayPanel.CELL_HEIGHT);

        hiderRect.width *= colCount;
        hiderRect.height *= rowCount;

        TutorialHider.instance.Show(hiderRect);
    }

    /// <summary>
    /// The arrow rect is one cell placed at the cell's coordinates, without the half-cell shift the
    /// mask uses.
    /// </summary>
    private void ShowArrowForCells(int baseRow, int baseCol, int rotation = 0) {
        Rect hiderRect = new Rect((baseCol) * PlayPanel.CELL_WIDTH,
            (baseRow) * PlayPanel.CELL_HEIGHT,
            PlayPanel.CELL_WIDTH,
            PlayPanel.CELL_HEIGHT);

        TutorialArrow.instance.Show(hiderRect, rotation);
    }

    private void ShowArrow(string nameOfParent, float time)
    {
        TutorialArrow.instance.Show(nameOfParent, time);
    }

    /// <summary>
    /// Detaches from orientation changes and clears the mask and arrow; the constructor is the only
    /// place in this class that subscribes, so UpdateOrientation stops running on this singleton.
    /// </summary>
    public void Clear() {
        GlobalSceneManager.instance.onScreenOrientationChange -= UpdateOrientation;

        TutorialHider.instance.Clear();
        TutorialArrow.instance.Clear();
    }
}
