using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using PFExtensions;

public class PlayPanel : MonoBehaviour {
	/// <summary>
	/// Gate for the idle move hint: ShowAvailableTurn does nothing while this is false. Start sets
	/// it true for each level, and other code may clear it to suppress hints.
	/// </summary>
	public static bool canShowAvailableTurn;
  
  /// <summary>
  /// Lower bound, in seconds, of the random delay that keeps a cell locked after its gem has fallen
  /// out of it (drawn with Random.Range up to the maximum), so neighbouring columns refill slightly
  /// out of step. ByAllCellsShowScore also waits this long before each row.
  /// </summary>
  public const float MIN_TEMP_FILLNESS_TIME = 0.02f;
  /// <summary>
  /// Upper bound of that delay: a vacated cell stays locked between 0.02 and 0.05 seconds before
  /// CheckCellUnlock looks at it again.
  /// </summary>
  public const float MAX_TEMP_FILLNESS_TIME = 0.05f;

  /// <summary>
  /// Seconds added per step of Manhattan distance from the source cell in line, cross and bomb
  /// waves. A line gem hits a cell two steps away after 0.08 × 2 + 0.1 = 0.26 s; cross combos add
  /// 0.25 instead of 0.1, and bombs add nothing.
  /// </summary>
  private const float LINE_HIT_WAVE_SPEED = 0.08f;
  /// <summary>
  /// Per-step delay of the coin wave: ProcessCoinEffect schedules each cell at this × distance +
  /// COIN_HIT_WAVE_DELAY, and cells other than the coin are then hit a further this × farthest
  /// distance later.
  /// </summary>
  public const float COIN_HIT_WAVE_SPEED = 0.18f;
  private const float COIN_HIT_WAVE_DELAY = 0.17f;
  /// <summary>
  /// Passed as the time adjustment argument of AnimateSwap when a coin swap plays back.
  /// </summary>
  private const float COIN_SWAP_TIME_ADJUSTMENT = -0.16f;
  /// <summary>
  /// Stagger of ProcessBlowAllEffect: the i-th cell in sorted order is blasted after i × 0.015 s,
  /// so on a 64-cell board the last blast launches at 0.945 s. ByAllCellsShowScore uses it as the
  /// upper bound of a random pause per gem.
  /// </summary>
  private const float BLOW_ALL_BLAST_SPEED = 0.015f;
  /// <summary>
  /// Spacing between successive winning bonus score popups on one cell, and the pause before
  /// ShuffleGems runs when the board has no moves left.
  /// </summary>
  private const float WINNING_BONUS_POINTS_DELAY = 0.3f;
  public const float COLOR_BLAST_TIME_PER_CELL = 0.15f;
  /// <summary>
  /// Pause before ProcessColorBombPlusLineEffect starts firing its new line gems, and the spacing
  /// between successive winning bonus transformations (0, 0.2, 0.4 s and so on).
  /// </summary>
  public const float CLEW_BLAST_TIME_PER_CELL = 0.2f;
  /// <summary>
  /// Extra wait after the last scheduled hit of a blast before its cells are unlocked, and how long
  /// a cell stays locked after a simple, fish or snitch gem is destroyed or an obstacle is fully
  /// cleared.
  /// </summary>
  private const float BLOW_ANIM_TIMEOUT = 0.15f;

  private const float RADIUS_DISPERSION = 100f;
  private const float ANGLE_DISPERSION = 2f * Mathf.PI;

  /// <summary>
  /// Cell size in pixels used by every screen-to-cell conversion and popup placement. Load resets
  /// both sizes to 70, or to 63 when the board has more than 8 rows or columns; being static, the
  /// values are shared with other classes.
  /// </summary>
  public static int CELL_WIDTH = 70;
  public static int CELL_HEIGHT = 70;

  /// <summary>
  /// Board scale that Load sets with the cell size: 1, or 0.9 for boards larger than 8 in either
  /// direction.
  /// </summary>
  public static float PlayPanelScale = 1.0f;

  public delegate void HitCellDelegate();
  public delegate void HitCellEndedDelegate();

  /// <summary>
  /// Invoked when a player action starts resolving: a successful swap or paw swap, each match
  /// handled by ProcessCellMatch, and a whip hit.
  /// </summary>
  public HitCellDelegate onHitCell;
  /// <summary>
  /// Fired at the end of OnInteractionBecomeAllowed when the pass runs through all its steps and
  /// needHitCellEnded is true; Resume passes false, so unpausing alone does not fire it.
  /// </summary>
  public HitCellDelegate onHitCellEnded;
  
  public delegate void WhipChooseDelegate();
  /// <summary>
  /// Invoked by AfterStartBoostActivated as soon as a whip boost becomes active, before any cell
  /// has been chosen.
  /// </summary>
  public WhipChooseDelegate onWhipChooseCell;

  /// <summary>
  /// Receives a cell after HitCell has processed it (fetter removal and mechanics bodies return
  /// before this), after every ProcessCellFillIn attempt on it, and for the three cells above a
  /// cell whose rune was carried out.
  /// </summary>
  public System.Action<CellData> onHitCellComplete;

  /// <summary>
  /// Real time at which the current level was loaded, taken from Time.realtimeSinceStartup in Load.
  /// </summary>
  public static float levelTimeStart;
  /// <summary>
  /// Match statistics recreated in Load: match3All counts every match by type, match3Self only
  /// matches that are the first of their chain (matchChainCounter equal to 1).
  /// </summary>
  public static Match3 match3Self;
  public static Match3 match3All;
  /// <summary>
  /// Set by SetupPosition; animateTimerBombExplosion offsets the explosion effect from it.
  /// </summary>
  public static Vector3 playPanelPos;
  public void SetupPosition(float x, float y) {
    playPanelPos = new Vector3(x, y);
  }
  
  /// <summary>
  /// Set in Awake to the panel that woke most recently; IsAvailable checks it before other code
  /// reaches into the board.
  /// </summary>
  public static PlayPanel instance { get; private set; }

  /// <summary>
  /// Board size in pixels, set from outside; the centre and corner helpers and the snitch glove
  /// positions are derived from it.
  /// </summary>
  public int width {
    set;
    get;
  }

  public int height {
    set;
    get;
  }
  
  /// <summary>
  /// View layers built in Load from the level; gemsLayer's animation callbacks drive most of the
  /// state changes in this class.
  /// </summary>
  public GemsLayer gemsLayer;
  public CellsLayer cellsLayer;
  public FieldLayer fieldLayer;

  /// <summary>
  /// Prefab instantiated once per score popup by ShowScorePopupAtCell.
  /// </summary>
  [SerializeField]
  private ScorePopup scorePopupPrefab;

  /// <summary>
  /// The level model with cells, gems, score, timer and goals. Load assigns it, and Start, the hint
  /// timer and all processing read it, so it must be set before they run.
  /// </summary>
  public LevelData level;

  /// <summary>
  /// Seconds accumulated every frame; when it exceeds hintDelayTime, Update shows a move hint and
  /// restarts at zero. Player actions do not reset it, only a shown hint does.
  /// </summary>
  private float hintTimer;
  /// <summary>
  /// Number of pending asynchronous steps. Input is accepted only at zero (interactionAllowed), and
  /// the drop to zero in RemoveInteractionLock runs the end-of-move pipeline. Each
  /// AddInteractionLock needs exactly one matching RemoveInteractionLock or the board stays frozen;
  /// an extra remove is clamped at zero.
  /// </summary>
  private int interactionLockCount = 0;

  /// <summary>
  /// Modifier keys currently held, tracked by Update from key down and key up events;
  /// TryMakeTransformHack reads them when a cell is selected.
  /// </summary>
  public bool isCTRLPressed = false;
  public bool isALTPressed = false;
  public bool isSHIFTPressed = false;
  public bool isRightCTRLPressed = false;
  public bool isTutorialBustBuy = false;

  /// <summary>
  /// Set by Pause and cleared by Resume. While set, presses are ignored and the end-of-move
  /// pipeline only stops the timer.
  /// </summary>
  private bool isPaused;

  /// <summary>
  /// True while a freeze-time boost runs; a second freeze is refused until the delayed OnFreezeDone
  /// clears it.
  /// </summary>
  public static bool isFreezeTime = false;
  /// <summary>
  /// False while Load or a cancel-turn restore is in progress, true once the board has been built.
  /// </summary>
  public bool isLoaded = false;

  /// <summary>
  /// Press position in board pixels with the origin moved half a cell up and left, so floor
  /// division by the scaled cell size yields row and column; OnDrag measures later positions
  /// against it.
  /// </summary>
  private float onDownX;
  private float onDownY;

  /// <summary>
  /// Row and column under the press; they may lie outside the board, in which case onDownCell is
  /// null.
  /// </summary>
  private int onDownRow;
  private int onDownCol;

  /// <summary>
  /// Cell under the current press, or null when the press missed the board or hit a cell outside
  /// swapAllowedOnlyCells.
  /// </summary>
  private CellData onDownCell;

  /// <summary>
  /// Set when a press lands on a usable cell; a drag swap clears it, and OnPressUp treats the
  /// release as a click only while it is still set and the pointer is over the pressed cell.
  /// </summary>
  private bool cellClickAllowed;
  /// <summary>
  /// Allows one drag swap per press: taken from TestAllowsSwapOutGem on press, cleared after a
  /// swap, on release, and when the press had no cell.
  /// </summary>
  private bool swapAllowed;

  // used to restrict swap: the target cell must be in this set
  private List<CellData> swapAllowedOnlyCells = new List<CellData>();
  /// <summary>
  /// Cells of the match that released a clew; HitClewGem skips them so the clew does not target
  /// gems already being destroyed. Cleared when the clew blast finishes.
  /// </summary>
  private List<CellData> clewIgnoredCells = new List<CellData>();
  /// <summary>
  /// Cells to test for a match at the next end-of-move pass, queued after a fetter or ivy leg is
  /// removed, a snitch is generated, or by CheckMatches. The pipeline drains it from the front and
  /// stops at the first cell that starts a match.
  /// </summary>
  private List<CellData> delayedMatchCheck = new List<CellData>();

  /// <summary>
  /// Gems that must blast a second time: a primary bomb turns into a secondary bomb, and a colour
  /// bomb combined with a bomb turns back into a colour bomb. Each is hit-locked so waves pass over
  /// it, and the pipeline releases and hits one per pass.
  /// </summary>
  private List<GemData> sheduledSecondaryBombGems = new List<GemData>();

  /// <summary>
  /// Cell selected by a first click; a second click on an adjacent cell swaps with it.
  /// </summary>
  private CellData selectedCell;
  /// <summary>
  /// Stack of level snapshots used by the cancel-turn boost. Load stores the initial state, so at
  /// least two entries are needed to undo a move.
  /// </summary>
  private List<LevelDataSaver> saveList = new List<LevelDataSaver>();
  
  /// <summary>
  /// Marks that a move or boost changed the board; continuePlay then stores a forced snapshot once
  /// the board has settled and still has moves.
  /// </summary>
  public bool needSave;
  /// <summary>
  /// Matches processed since the board last settled. It multiplies match score and picks the
  /// explosion sound, and continuePlay resets it to 0.
  /// </summary>
  private int matchChainCounter;

  /// <summary>
  /// Score values copied in Load from Controls and from the simple gem's library points; obstacle
  /// hits add their fixed value, while gem blasts multiply simpleGemPoints by a coefficient.
  /// </summary>
  private int simpleGemPoints;
  private int fetterHitScore;
  private int runeGoalScore;
  private int shellHitScore;
  private int quicksandHitScore;
  private int blockHitScore;
  private int movableGarbageHitScore;
  private int antilineGarbageHitScore;

  /// <summary>
  /// Multipliers of simpleGemPoints for gems destroyed by colour bomb, bomb and line blasts;
  /// bombHitScoreCoef also scales the score of a bomb's whole square.
  /// </summary>
  private float colorBombHitScoreCoef;
  private float bombHitScoreCoef;
  private float lineHitScoreCoef;

  /// <summary>
  /// Chooses the win path in TryProcessFinalWin: while set and moves remain, reaching the goal
  /// triggers the winning bonus instead of ending at once. Start and Clear set it.
  /// </summary>
  public bool isPrimaryPlayLoop;
  /// <summary>
  /// Set once the final-effect stage has begun; Clear resets it for the next level.
  /// </summary>
  private bool finalEffectPopupDone = false;

  /// <summary>
  /// Idle seconds before a hint, twice Controls.gemHintDelayTime; used by Update and
  /// TryStartHintTimer.
  /// </summary>
  private int hintDelayTime;
  /// <summary>
  /// Pooled paw movie clip shown over the caught gem: set by ShowPaw, returned to the pool and
  /// nulled by HidePaw.
  /// </summary>
  private MovieClip pawMC;

  /// <summary>
  /// Notified with the new count after every AddInteractionLock and RemoveInteractionLock.
  /// </summary>
  public System.Action<int> interationLockCountChange;

  private BoostLibItem _activeBoost;
  /// <summary>
  /// Created in Load; it intercepts blast hits on whirl cells and moves or spawns whirls during the
  /// end-of-move pipeline.
  /// </summary>
  public WhirlsManager whirlsManager;
  /// <summary>
  /// Mouse mechanics on the board; while any of them reports NeedMoveRight, the pipeline returns
  /// without doing anything else.
  /// </summary>
  [System.NonSerialized]
  public List<MouseMechanics> mouseMechanicsList = new List<MouseMechanics>();
  /// <summary>
  /// Exists only on levels with a bubbles generator or in bubbles mode, so every use is
  /// null-checked.
  /// </summary>
  public BubblesManager bubblesManager;

  /// <summary>
  /// Exists only on quicksand-mode levels; removes quicksand one cell per pass, or all at once for
  /// the broom boost.
  /// </summary>
  private BroomManager broomManager;

  /// <summary>
  /// Paw boost state: catchedCell is the gem grabbed on press, pawTargetCell the different cell the
  /// pointer reached; both must be set at release for a paw swap.
  /// </summary>
  private CellData catchedCell;
  private CellData pawTargetCell;
  /// <summary>
  /// While true, AfterStartBoostActivated ignores boost clicks; HidePaw and a completed paw release
  /// reset it.
  /// </summary>
  private bool pawLock;
  
  /// <summary>
  /// Handler passed to Load and called by PlayDone when play ends.
  /// </summary>
  private System.Action OnPlayDoneCallback;

  /// <summary>
  /// Glove effect instantiated from Resources on first use and reused afterwards.
  /// </summary>
  private GameObject glove;

  /// <summary>
  /// Set when eating snitches finish, so the losing flow can tell why the level ended.
  /// </summary>
  public bool loseBySnitch = false;
  /// <summary>
  /// True only for the duration of the TryBuyTimerBombBoost call made for expired timer bombs.
  /// </summary>
  public bool loseByTimerBomb = false;

  /// <summary>
  /// When true, continuePlay shuffles even though moves exist.
  /// </summary>
  public bool HackNeedShuffle;
  /// <summary>
  /// Set by the shovel and broom boosts; the pipeline's last step then stores a forced snapshot and
  /// clears it.
  /// </summary>
  private bool IsSaveNeededInEndOfMove;

  public System.Action<MovieClip, MovieClip, Action> ShowParts { get; private set; }
  
  public BoostLibItem activeBoost
  {
    get
    {
      return _activeBoost;
    }
    set
    {
      _activeBoost = value;
    }
  }

  /// <summary>
  /// Ivy and snitch mechanics registered by other code; each ivy reloads after a cancel-turn
  /// restore, and each snitch mechanic may generate once per counted move.
  /// </summary>
  public List<IvyMechanics> ivyMechanicsList = new List<IvyMechanics>();
  public List<SnitchMechanics> snitchMechanicsList = new List<SnitchMechanics>();

  /// <summary>
  /// Publishes this panel as the instance and takes the after-win gem generation budget from
  /// Controls.
  /// </summary>
  private void Awake() {
    instance = this;
    colOfGenerateGemsAfrerWin = Controls.instance.countOfGenerateGemsAfterWin;
	}

  /// <summary>
  /// Set by each counted swap and consumed by the pipeline, so snitch generators try at most once
  /// per move.
  /// </summary>
  private bool canGenerateSnitch=false;

	/// <summary>
	/// Resets per-level flags and smart boost bookkeeping, then starts fills for the cells the
	/// level marks as filled on start. It reads level, so Load must have assigned it before Unity
	/// calls Start.
	/// </summary>
	private void Start () {
    UICamera.fallThrough = this.gameObject;
    isPrimaryPlayLoop = true;
    isPaused = false;
    interactionLockCount = 0;
    matchChainCounter = 0;
    needSave = false;
    finalEffectPopupDone = false;
    // Fall acceleration and speed caps for all gems come from Controls.
    GemFallProcessor.InitFallParameters(Controls.instance.gemFallAcceleration, Controls.instance.gemFallMaxSpeed, Controls.instance.gemFallMaxDiagonalSpeed);
    LevelScene.levelData.additionalMovesWindowPrices.ResetAllPrices();
    canShowAvailableTurn=true;
    
    // Smart boost inputs: level conditions, their completion percents, the element ids present on
    // the board, and a copy of all smart boost items that CheckIfSmartBoostAvailible prunes over
    // time.
    _levelConditionsDict = level.GetLevelConditionsDictionary();
    _smartBoostItems = new List<SmartBoostLibItem>(SmartBoostLibrary.instance.items);
    _conditionPercents = level.GetConditionsPercentsCompletion();
    _cellsElements = level.GetAllCellEmements();
    _turnsToShowSmartBoost = 0;
    isSmartBoostShowing = false;
    // Per-progress-range display budgets; a range's counter is spent when a smart boost in that
    // range is chosen.
    _smartBoostRange = Controls.instance.GetSmartBoostShowRange(Controls.instance.smartBoostShowCounter, Controls.instance.smartBoostShowRange);
    ProcessFillOnStart ();
	}

  public bool isSmartBoostShowing { get; private set; }
  public  bool isSmartBoostFlashing { get; set; }
  private Dictionary<int, int> _levelConditionsDict = new Dictionary<int, int>();
  private Dictionary<int, int> _conditionPercents = new Dictionary<int, int>();
  private List<int> _cellsElements = new List<int>();
  private List<SmartBoostLibItem> _smartBoostItems = new List<SmartBoostLibItem>();
  private List<SmartBoostLibItem> _availibleSmartBoosts = new List<SmartBoostLibItem>();
  /// <summary>
  /// Turns left in the chosen smart boost's show window: 2 when chosen, decremented once per
  /// counted swap while showing, -1 after HideSmartBoost.
  /// </summary>
  private int _turnsToShowSmartBoost = 0;
  private SmartBoostLibItem _currentSmartBoostLibItem;
  private List<Controls.SmartBoostRange> _smartBoostRange;

  /// <summary>
  /// Advances the hint timer and tracks the four modifier keys used by TryMakeTransformHack.
  /// </summary>
  void Update() {
    hintTimer += Time.deltaTime;

    // Float seconds compared with the integer delay: with gemHintDelayTime 5 the hint appears
    // after just over 10 idle seconds.
    if (hintTimer > this.hintDelayTime) {      
      ShowAvailableTurn ();
      hintTimer = 0f;
    }

    if (Input.GetKeyDown(KeyCode.LeftControl)) {
      isCTRLPressed = true;
    }

    if (Input.GetKeyUp(KeyCode.LeftControl)) {
      isCTRLPressed = false;
    }

    if (Input.GetKeyDown(KeyCode.LeftAlt)) {
      isALTPressed = true;
    }

    if (Input.GetKeyUp(KeyCode.LeftAlt)) {
      isALTPressed = false;
    }

    if (Input.GetKeyDown(KeyCode.LeftShift)) {
      isSHIFTPressed = true;
    }

    if (Input.GetKeyUp(KeyCode.LeftShift)) {
      isSHIFTPressed = false;
    }
    if (Input.GetKeyDown(KeyCode.RightControl)) {
      isRightCTRLPressed = true;
    }

    if (Input.GetKeyUp(KeyCode.RightControl)) {
      isRightCTRLPressed = false;
    }
	}

  /// <summary>
  /// Clears the static whirl prefab reference so it does not outlive this panel.
  /// </summary>
  void OnDestroy() {
    WhirlsManager.WhirlPrefab = null;
  }

	/// <summary>
	/// NGUI's UICamera sends press events here because Start makes this object its fallThrough
	/// target; the down and up halves go to OnPressDown and OnPressUp.
	/// </summary>
	void OnPress(bool isPressed) {
    if (isPressed) {
      OnPressDown();
    } else {
      OnPressUp();
    }
  }

	/// <summary>
	/// Called while the pointer moves with the button held; turns the drag into at most one swap,
	/// or a paw target, per press.
	/// </summary>
	void OnDrag () {
    // A press that started outside the board or outside the allowed cells cannot swap.
    if (swapAllowed && onDownCell == null) {
      swapAllowed = false;
      return;
    }

    if (swapAllowed) {
      CellListData cells = this.level.cells;

      // Bounds-checked lookup: indices off the board yield null instead of throwing.
      Func<int, int, CellData> GetCellByRowCol = (int r, int c) =>
      {
        if (r >= 0 && c >= 0 && r < cells.rowCount && c < cells.colCount) {
          return cells.matrix [r] [c];
        }
        return null;
      };

      Vector3 curPosition = UnityEngine.Camera.main.ScreenPointToRay(Input.mousePosition).GetPoint(0);
      // Same mapping as OnPressDown: world x minus panel x plus half a scaled cell, and y negated
      // because rows grow downward. At scale 1 with 70-pixel cells, a pointer 100 pixels right of
      // the panel origin gives posX 135 and column 1.
      float posX = curPosition.x - this.transform.localPosition.x + PlayPanel.CELL_WIDTH * this.transform.localScale.x * 0.5f;
      float posY = -(curPosition.y - this.transform.localPosition.y - PlayPanel.CELL_HEIGHT * this.transform.localScale.y * 0.5f);

      int currentRow = Mathf.FloorToInt(posY / (PlayPanel.CELL_HEIGHT * this.transform.localScale.y));
      int currentCol = Mathf.FloorToInt(posX / (PlayPanel.CELL_WIDTH * this.transform.localScale.x));

      // jumpSize is the row change minus the column change; when it is exactly 1 (for example one
      // row straight up or down) the cell under the pointer is the swap target. Otherwise the
      // direction comes from the pixel offset since the press, horizontal first, once it exceeds
      // 10 pixels.
      int primanryRowCount = Mathf.Abs(currentRow - this.onDownRow);

      int jumpSize = primanryRowCount - Mathf.Abs(currentCol - this.onDownCol);

      // With the paw active, drags only record the cell under the pointer as target; the swap
      // happens on release.
      if (activeBoost != null && activeBoost.id == BoostLibrary.ID_PAW) {
        CellData second = GetCellByRowCol(currentRow, currentCol);
        if (catchedCell != null && second != null && catchedCell != second) {
          pawTargetCell = second;
        }
        return;
      }

      CellData secondaryCell = null;
      if (jumpSize == 1) {
        secondaryCell = GetCellByRowCol(currentRow, currentCol);
      } else {
        int dx = (int)(posX - this.onDownX);
        int dy = (int)(posY - this.onDownY);

        if (Mathf.Abs(dx) > 10) {
          secondaryCell = GetCellByRowCol(this.onDownRow, this.onDownCol + (dx >= 0 ? 1 : -1));
        } else if (Mathf.Abs(dy) > 10) {
          secondaryCell = GetCellByRowCol(this.onDownRow + (dy >= 0 ? 1 : -1), this.onDownCol);
        }
      }

      // In restricted mode the target must also be in swapAllowedOnlyCells.
      if (swapAllowedOnlyCells.Count > 0 && swapAllowedOnlyCells.IndexOf(secondaryCell) < 0) {
        secondaryCell = null;
      }

      // Both flags are cleared before swapping, so later drag events of this press neither swap
      // again nor produce a click.
      if (secondaryCell != null && secondaryCell.TestAllowsSwapOutGem()) {
        cellClickAllowed = false;
        swapAllowed = false;
        // In tutorials with a cell list, both cells must be listed (x holds the row, y the
        // column); otherwise the swap is refused and the flags stay cleared.
        if (TutorialController.instance.availableCells.Count > 0)
        {
          bool isSecondCellAvailable = false;
          bool isFirstCellAvailable = false;
          foreach (Vector2 s in TutorialController.instance.availableCells)
          {
            if (s.x == secondaryCell.row && s.y == secondaryCell.col)
            {
              isSecondCellAvailable = true;
            }
          }

          foreach (Vector2 s in TutorialController.instance.availableCells)
          {
            if (s.x == this.onDownCell.row && s.y == this.onDownCell.col)
            {
              isFirstCellAvailable = true;
            }
          }
          if (!isFirstCellAvailable || !isSecondCellAvailable)
          {
            Debug.Log("NOT AVAILABLE");
            return;
          }
        }
        MakeSwap(this.onDownCell, secondaryCell);
      }
    }
  }

  /// <summary>
  /// Builds the board for a level: logs the start, resets statistics and cell size, caches score
  /// values, creates the three layers and the per-mechanic helpers, stores the initial snapshot and
  /// starts the timer. The layers must exist before SetupTornadoControllers and
  /// LoadColorRunnersForChameleons, which read the cell views. isLoaded stays false until
  /// everything is built.
  /// </summary>
  public void Load (LevelScene scene, LevelData level, System.Action playDoneCallback, System.Action<MovieClip, MovieClip, System.Action> ShowParts) {
    isLoaded = false;
    LogTable.AddTransactionLevel(level.levelLib.id, LevelScene.startBoosts.Count > 0, false, 0, LogTable.TransactionType.LEVEL_START, 0, 0, 0, null, null);
    Main.instance.pfevents.LogSend();
    if (HungryCatManager.Instance != null)
    {
      HungryCatManager.Instance.Clear();
    }
    match3Self = new Match3();
    match3All = new Match3();
    levelTimeStart = Time.realtimeSinceStartup;
    PlayPanelScale = 1f;
    CELL_HEIGHT = 70;
    CELL_WIDTH = 70;
    // Boards with more than 8 rows or columns use 63-pixel cells at 0.9 scale.
    if (level.cells.colCount > 8 || level.cells.rowCount > 8)
    {
      PlayPanelScale = 0.9f;
      CELL_HEIGHT = 63;
      CELL_WIDTH = 63;
    }
    this.level = level;
    this.OnPlayDoneCallback = playDoneCallback;
    this.ShowParts = ShowParts;

    Controls control = Controls.instance;
    this.simpleGemPoints = GemLibrary.instance.simpleItem.points;

    this.lineHitScoreCoef = control.lineHitScoreCoef;
    this.bombHitScoreCoef = control.bombHitScoreCoef;
    this.colorBombHitScoreCoef = control.colorBombHitScoreCoef;

    this.shellHitScore = control.shellHitScore;
    this.blockHitScore = control.blockHitScore;
    this.fetterHitScore = control.fetterHitScore;
    this.runeGoalScore = control.runeGoalScore;
    this.quicksandHitScore = control.quicksandHitScore;
    this.movableGarbageHitScore = control.movableGarbageHitScore;
    this.antilineGarbageHitScore = control.antilineGarbageHitScore;

    this.hintDelayTime = control.gemHintDelayTime*2;

    this.fieldLayer.Create (this.level);
    this.cellsLayer.Create (this.level, false);
    this.gemsLayer.Create (this.level, scene);
    SetupTornadoControllers();
    LoadColorRunnersForChameleons();

    whirlsManager = new WhirlsManager();

    if (level.hasBubblesGenerator || BubblesManager.BubblesLevelMode) {
      this.bubblesManager = new BubblesManager();
    }

		// HungryCatManager.Instance is loaded only on levels with fish to collect.
		if (level.fishCountToCollect > 0 ) {
			HungryCatManager.Instance.Load (level);
		}

    // Initial snapshot; with only this entry the cancel-turn boost reports that there is nothing
    // to undo.
    SaveLevelState();
    this.level.StartTimer();
		// Schedules timer checks on time-limited levels; on turn-based levels it returns at once.
		CheckTimer ();

    // Draws dirt borders without animation for the freshly built board.
    RedrawDirtBorder(true);

    if (level.cells.quicksandModeLevel) {
      broomManager = new BroomManager();
    }
    isLoaded = true;
    Debug.LogWarning ("DemoUser_100.id");
  }

  /// <summary>
  /// True when the panel, its level, the level's cells and their list all exist; callers check it
  /// before reaching into the board.
  /// </summary>
  public static bool IsAvailable()
  {
    if (PlayPanel.instance == null)
    {
      return false;
    }

    if (PlayPanel.instance.level == null)
    {
      return false;
    }

    if (PlayPanel.instance.level.cells == null)
    {
      return false;
    }

    if (PlayPanel.instance.level.cells.list == null)
    {
      return false;
    }
    return true;
  }

  /// <summary>
  /// Handles a press: ignores it while locked or paused, maps the pointer to a cell, lets an active
  /// boost consume the press, and otherwise records the cell for a later click or drag swap.
  /// </summary>
  private void OnPressDown() {
    if (!interactionAllowed || isPaused) {
      return;
    }

    Vector3 curPosition = UnityEngine.Camera.main.ScreenPointToRay(Input.mousePosition).GetPoint(0);
    this.onDownX = curPosition.x - this.transform.localPosition.x + PlayPanel.CELL_WIDTH * this.transform.localScale.x * 0.5f;
    this.onDownY = -(curPosition.y - this.transform.localPosition.y - PlayPanel.CELL_HEIGHT * this.transform.localScale.y * 0.5f);

    this.onDownRow = Mathf.FloorToInt (this.onDownY / (PlayPanel.CELL_HEIGHT * this.transform.localScale.y));
    this.onDownCol = Mathf.FloorToInt (this.onDownX / (PlayPanel.CELL_WIDTH * this.transform.localScale.x));

    CellListData cells = this.level.cells;
    this.onDownCell = null;

    if (this.onDownRow >= 0 && this.onDownCol >= 0 && this.onDownRow < cells.rowCount && this.onDownCol < cells.colCount) {
      this.onDownCell = cells.matrix [this.onDownRow] [this.onDownCol];

      // Untouchable cells accept only the whip, and only when they are not a mechanics body; the
      // whip then cleans an ivy leg. Any other press on them ends here.
      if (this.onDownCell.isUntouchable) {
        if (this.activeBoost != null && this.activeBoost.isWhip && !this.onDownCell.isMechanicsBody) {
          ProcessBoostWhipHit (this.onDownCell, 
            () => BlowIvyLeg(this.onDownCell)
        );
          if (this.onHitCell != null) {
          this.onHitCell ();
          }
        }
        return;
      }

      // Boost handling; a boost that does not apply to this cell falls through to normal
      // selection.
      if (this.activeBoost != null) {
        if (this.activeBoost.isWhip && this.onDownCell.enabled && this.onDownCell.gem != null) {
          // The whip respects the restriction list; on a permitted gem it destroys it through the
          // same path as a blast hit.
          if (swapAllowedOnlyCells.Count == 0 || swapAllowedOnlyCells.IndexOf(this.onDownCell) >= 0) {
            ProcessBoostWhipHit (this.onDownCell, 
              () => HitCellByFX (this.onDownCell, 0f)
            );
            if (this.onHitCell != null) {
              this.onHitCell();
            }
            return;
          }
        }

        // The paw always consumes the press, catching the gem when there is one.
        if (this.activeBoost.isPaw) {
          if (this.onDownCell.gem != null) {
            this.pawTargetCell = null;
            ShowPaw();
            ProcessBoostPawCatching(this.onDownCell);
          }
          return;
        }

        if (this.activeBoost.isLineTransformer && this.onDownCell.gem != null) {
          ProcessBoostTransformToLine(this.onDownCell);
          return;
        }

        // The snitch cleaner fires on any press inside the board while snitches exist.
        if (this.activeBoost.isSnitchCleaner && level.snitches.Count > 0) {
          ProcessSnitchCleanerBoost();
          return;
        }
      }
    }

    // Outside the restriction list the press is treated as missing the board.
    if (swapAllowedOnlyCells.Count > 0 && swapAllowedOnlyCells.IndexOf (this.onDownCell) < 0) {
      this.onDownCell = null;
    }

    if (this.onDownCell != null) {
      this.cellClickAllowed = true;
      this.swapAllowed = this.onDownCell.TestAllowsSwapOutGem ();
    }

    // Pressing a snitch plays its click animation in addition to any selection.
    if (this.onDownCell != null && this.onDownCell.gem != null && GemLibrary.instance.IsSnitchItem (this.onDownCell.gem.libItem)) {
      this.gemsLayer.AnimateSnitchClick (this.onDownCell.gem);
    }
  }

  /// <summary>
  /// Spends the whip and runs callback once the whip animation ends. Coins and guidable gems are
  /// immune unless their cell has a fetter or shell, which then takes the hit. The interaction lock
  /// held during the animation keeps input and the end-of-move pipeline waiting until the callback
  /// has run.
  /// </summary>
  private void ProcessBoostWhipHit(CellData targetCell, Action callback)
  {
    if (targetCell.gem.libItem.id == GemLibrary.ID_COIN || targetCell.gem.libItem.isGuidable) {
      if (!targetCell.hasFetter && targetCell.shell == null && targetCell.shellColor == null) {
        return;
      }
    }

    AudioManager.instance.Play("destroy_gem_whip");

    Action OnWhipAnimComplete =
      () => {
        if (callback != null) {
          callback();
        }
        this.ResetActiveBoost ();
        this.needSave = true;

        if (this.bubblesManager != null) {
          this.bubblesManager.isMatchCheckNeeded = true;
        }
        this.RemoveInteractionLock();
        BoostsPanelController bpc = FindObjectOfType<BoostsPanelController>();
        bpc.UnactiveAll();
      }
    ;

    // The boost is logged and taken from the player before the animation starts, so it is spent
    // even when the cell absorbs the hit.
    LogTable.AddTransactionSpend(this.level.levelLib.id, this.activeBoost.id);
    UserData.instance.DecrementBoost (this.activeBoost.id);

    AddInteractionLock();
    this.gemsLayer.AnimateWhipHit (targetCell, OnWhipAnimComplete);
  }

  /// <summary>
  /// A first paw press catches a gem; a press on another cell while one is caught becomes the
  /// target. Disabled, guidable, fettered and whirl cells cannot be caught.
  /// </summary>
  private void ProcessBoostPawCatching(CellData targetCell)
  {
    if (!targetCell.enabled || targetCell.gem.libItem.isGuidable || targetCell.hasFetter || targetCell.hasWhirl)
      return;

    this.swapAllowed = targetCell.TestAllowsSwapOutGem ();

    if (this.catchedCell != null && this.catchedCell != targetCell) {
      this.pawTargetCell = targetCell;
      return;
    }
    this.catchedCell = targetCell;
  }

  /// <summary>
  /// Spends the line transformer on a simple gem, turning it into a line gem of random orientation.
  /// The snapshot is forced because the score does not change, which would otherwise suppress it.
  /// </summary>
  private void ProcessBoostTransformToLine(CellData targetCell)
  {
    if (!GemLibrary.instance.IsSimpleItem (targetCell.gem.libItem))
      return;

    LogTable.AddTransactionSpend(this.level.levelLib.id, this.activeBoost.id);
    UserData.instance.DecrementBoost (this.activeBoost.id);

    this.TransformGem (targetCell.gem, GemLibrary.instance.lineItem, (UnityEngine.Random.value > 0.5f));
    SaveLevelState (isSaveForced: true);
    ResetActiveBoost();
    BoostsPanelController bpc = FindObjectOfType<BoostsPanelController>();
    bpc.UnactiveAll();
  }

  /// <summary>
  /// Appends a snapshot when the list is empty, the score differs from the newest snapshot, or the
  /// save is forced. Two saves at score 120 store one entry unless the second is forced, so undo
  /// steps follow score changes.
  /// </summary>
  public void SaveLevelState(bool isSaveForced = false)
  {
    LevelDataSaver save = this.level.CreateSave();

    bool shouldSave = this.saveList.Count == 0;
    if (!shouldSave) {
      shouldSave = (save.score != this.saveList [this.saveList.Count - 1].score);
    }
    if (shouldSave || isSaveForced) {
      this.saveList.Add (save);
    }
  }

	/// <summary>
	/// Deactivates the current boost and its panel buttons, hiding the paw if it was active. While
	/// tutorial scenario 7 waits for the boost to be used, the boost is kept.
	/// </summary>
	public void ResetActiveBoost() {
    if (TutorialController.currentScenario == 7 && TutorialController.waitingForBoostUse)
      return;

    if (this.activeBoost != null && this.activeBoost.id == BoostLibrary.ID_PAW) {
      HidePaw ();
    }

    if (activeBoost != null)
      {
        BoostsPanelController.instance.UnactiveAll();
        activeBoost = null;
      }
	}

  /// <summary>
  /// Shows the paw clip over the pressed gem under the same conditions that allow catching, and
  /// never a second clip. The clip is parented to the gem's view, plays once and pauses when it
  /// finishes.
  /// </summary>
  private void ShowPaw() {
    if (!this.onDownCell.enabled || this.onDownCell.gem.libItem.isGuidable || this.onDownCell.hasFetter || this.onDownCell.hasWhirl)
      return;

    if (this.pawMC != null) {
      return;
    }

    MovieClip mc = ContentHelper.instance.specialEffect.boostPawHand.Pop ();
    GemView gemView = GemsLayer.gemViews [this.onDownCell.gem];

    mc.transform.parent = gemView.transform;
    mc.GotoAndStop (0);
    mc.transform.localScale = GemView.SCALE_VECTOR;
    mc.transform.localPosition = new Vector3 (0, 0, -1);
    mc.sortingOrder = 100;

    Action stopMovie = () => mc.Pause ();
    mc.Play (stopMovie);
    this.pawMC = mc;
  }

  /// <summary>
  /// Clears all paw state even when no clip is shown, then returns the clip to its pool.
  /// </summary>
  private void HidePaw() {
    this.pawLock = false;
    this.pawTargetCell = null;
    this.catchedCell = null;

    if (this.pawMC == null) {
      return;
    }
    ContentHelper.instance.specialEffect.boostPawHand.Push (this.pawMC);
    this.pawMC = null;
  }


	/// <summary>
	/// Handles release. With the paw active, a release with both cells usable spends the boost and
	/// performs the paw swap; any other paw release keeps the boost waiting. Otherwise a release on
	/// the pressed cell, with no drag swap in between, becomes a click.
	/// </summary>
	private void OnPressUp() {
    if (this.activeBoost != null && this.activeBoost.id == BoostLibrary.ID_PAW) {
      // The target must still hold a gem that is not guidable, fettered or under a whirl at
      // release time.
      if (this.catchedCell != null && this.pawTargetCell != null && this.pawTargetCell.gem != null && !this.pawTargetCell.gem.libItem.isGuidable && !this.pawTargetCell.hasFetter && !this.pawTargetCell.hasWhirl) {
        this.pawLock = false;

        LogTable.AddTransactionSpend(this.level.levelLib.id, this.activeBoost.id);
        UserData.instance.DecrementBoost (this.activeBoost.id);

        this.activeBoost = null;
        MakePawSwap(this.catchedCell, this.pawTargetCell);
        this.swapAllowed = false;
        this.catchedCell = null;
        this.activeBoost = null;
        BoostsPanelController bpc = FindObjectOfType<BoostsPanelController>();
        bpc.UnactiveAll();
      }
      return;
    } else if (this.activeBoost == null && this.pawMC != null) {
      this.pawLock = false;
      this.pawTargetCell = null;
      this.catchedCell = null;
      HidePaw();
    }

    this.swapAllowed = false;

    if (this.cellClickAllowed) {
      this.cellClickAllowed = false;

      Vector3 curPosition = UnityEngine.Camera.main.ScreenPointToRay(Input.mousePosition).GetPoint(0);
      float posX = curPosition.x - this.transform.localPosition.x + PlayPanel.CELL_WIDTH * this.transform.localScale.x * 0.5f;
      float posY = -(curPosition.y - this.transform.localPosition.y - PlayPanel.CELL_HEIGHT * this.transform.localScale.y * 0.5f);

      int currentRow = Mathf.FloorToInt (posY / (PlayPanel.CELL_HEIGHT * this.transform.localScale.y));
      int currentCol = Mathf.FloorToInt (posX / (PlayPanel.CELL_WIDTH * this.transform.localScale.x));

      // A click only counts when press and release map to the same cell.
      if (currentRow == this.onDownRow && currentCol == this.onDownCol) {
        ProcessCellClick (this.onDownCell);
      }
    }
	}

  /// <summary>
  /// Click logic: the first click selects, a click on an orthogonal neighbour (Manhattan distance
  /// 1) swaps with the selection, a click farther away moves the selection there, and clicking the
  /// selected cell again does nothing.
  /// </summary>
  private void ProcessCellClick(CellData cell) {
    if (this.selectedCell == null) {
      this.TrySelectCell (cell);
    } else {
        if (cell == this.selectedCell) {
        return;
        }
        // Selected (3,4) and clicked (4,4) give distance 1 and a swap; (4,5) gives 2 and a new
        // selection.
        int distance = Mathf.Abs (cell.row - this.selectedCell.row) + Mathf.Abs (cell.col - this.selectedCell.col);

      if (distance == 1) {
        if (cell.TestAllowsSwapOutGem ()) {
          if (TutorialController.instance.availableCells.Count > 0)
          {
            bool isSecondCellAvailable = false;
            bool isFirstCellAvailable = false;
            foreach (Vector2 s in TutorialController.instance.availableCells)
            {
              if (s.x == cell.row && s.y == cell.col)
              {
                isSecondCellAvailable = true;
              }
            }

            foreach (Vector2 s in TutorialController.instance.availableCells)
            {
              if (s.x == this.onDownCell.row && s.y == this.onDownCell.col)
              {
                isFirstCellAvailable = true;
              }
            }
            if (!isFirstCellAvailable || !isSecondCellAvailable)
            {
              Debug.Log("NOT AVAILABLE");
              return;
            }
          }
          MakeSwap(this.selectedCell, cell);
        }
      } else {
        this.KillSelection ();
        this.TrySelectCell (cell);
      }
    }
  }

  /// <summary>
  /// Selects a cell only when no boost is active, the cell is the first allowed one in restricted
  /// mode, any tutorial list contains it, and the cell lets its gem be swapped out. A held modifier
  /// key turns the selection into a transformation instead.
  /// </summary>
  private void TrySelectCell(CellData cell) {
    if (this.activeBoost != null || (this.swapAllowedOnlyCells.Count > 0 && this.swapAllowedOnlyCells[0] != cell))
      return;

    if (cell.TestAllowsSwapOutGem ()) {

      if (TutorialController.instance.availableCells.Count > 0) {
        bool flag = false;
        foreach (Vector2 current in TutorialController.instance.availableCells) {
          if (current.x == cell.row && current.y == cell.col) {
            flag = true;
          }
        }
        if (!flag) {
          Debug.Log("NOT AVAILABLE");
          return;
        }
      }
      if (this.TryMakeTransformHack (cell.gem)) {
        return;
      }
      this.selectedCell = cell;
      this.gemsLayer.VisibleSelection (cell.gem, true);
    }
  }

  /// <summary>
  /// Keyboard transformation of the clicked gem, checked in this order so the first held key wins:
  /// left Ctrl makes a colour bomb, left Alt a line gem oriented by
  /// DrasaVan.transformGems.isVertical, left Shift a bomb, right Ctrl shuffles the board. Returns
  /// true when a key acted, so no selection is made.
  /// </summary>
  private bool TryMakeTransformHack(GemData gem) {
    if (this.isCTRLPressed) {
      gem.Transform (GemLibrary.instance.colorBombItem, false);
      this.gemsLayer.ShowTransformation (gem);
      return true;
    } else if (this.isALTPressed) {
      gem.Transform (GemLibrary.instance.lineItem, DrasaVan.transformGems.isVertical);
      this.gemsLayer.ShowTransformation (gem);
      return true;
    } else if (this.isSHIFTPressed) {
      gem.Transform (GemLibrary.instance.bombItem, false);
      this.gemsLayer.ShowTransformation (gem);
      return true;
    } else if (this.isRightCTRLPressed) {
      ShuffleGems ();
      return true;
    }
    return false;
  }

  /// <summary>
  /// Swaps the caught gem with the target after the paw animation and checks both cells for
  /// matches. Unlike MakeSwap there is no swap back when nothing matches and no turn is counted;
  /// the quicksand flag set by the match check is cleared afterwards, so a paw move does not make
  /// quicksand grow.
  /// </summary>
  private void MakePawSwap (CellData catchedGemCell, CellData targetGemCell) {
    AddInteractionLock();

    GemData targetGem = targetGemCell.gem;
    GemData catchedGem = catchedGemCell.gem;

    Action OnSwapDone = () => {
      if(onHitCell != null) {
        onHitCell();
      }
      catchedGemCell.SwapGemWith (targetGemCell);
      catchedGem.SwapCellWith (targetGem);

      this.TryProcessMatchSwap (catchedGem, targetGem, targetGemCell, catchedGemCell);
      this.level.cells.needCreateNewQuicksand = false;
      this.catchedCell = null;
      this.pawTargetCell = null;
      this.needSave = true;
      HidePaw ();

      if (this.bubblesManager != null) {
        this.bubblesManager.isMatchCheckNeeded = true;
      }

      this.RemoveInteractionLock();
    };

    this.gemsLayer.AnimatePawSwap (catchedGem, targetGem, OnSwapDone);
  }
    
  /// <summary>
  /// Performs a player swap. The data is swapped only in the animation callback; when neither a
  /// combo nor a match results, the gems animate back and the data is swapped again, restoring the
  /// board without spending a turn. A successful swap counts a turn and arms the per-move steps of
  /// the end-of-move pipeline. Once the win bonus has started, with generation capped and all stars
  /// earned, swaps are refused.
  /// </summary>
  private void MakeSwap(CellData primaryCell, CellData secondaryCell) {
    if (specialWin && generatorGemBound && level.IsAllStars())
    {
      return;
    }
    if (primaryCell.isUntouchable || secondaryCell.isUntouchable) {
      return;
    }

    AudioManager.instance.Play("gem_change");

    GemData primaryGem = primaryCell.gem;
    GemData secondaryGem = secondaryCell.gem;
    Action OnSwapBackAnimDone =
      () => {
        primaryCell.SwapGemWith (secondaryCell);
        primaryGem.SwapCellWith (secondaryGem);
        RemoveInteractionLock();
      }
    ;

    Action OnSwapDone =
      () => {
        if (this.onHitCell != null) {
          this.onHitCell();
        }
        primaryCell.SwapGemWith (secondaryCell);
        primaryGem.SwapCellWith (secondaryGem);

        // After the data swap the primary gem sits in the secondary cell, so the cells are passed
        // in this order to pair each gem with the cell it now occupies.
        if (!TryProcessSwapped (primaryGem, secondaryGem, secondaryCell, primaryCell)) {
          // A refused swap must not make quicksand grow, so the flag set by the combo check is
          // cleared.
          this.level.cells.needCreateNewQuicksand = false;
          this.gemsLayer.AnimateSwap (primaryGem, secondaryGem, OnSwapBackAnimDone, true);
          return;
        }

        // Counted-move bookkeeping: appear interval, remaining turns on turn-limited levels, and
        // the total move count.
        this.level.IncrementAppearInterval ();

        if (this.level.levelLib.restriction.isTurnType) {
          this.level.DecrementTurnCount ();
        }

        this.level.turnsCount++;

        // Smart boosts are considered only while none is showing, more than one turn remains, and
        // the level is an isAdvType level or at least Controls.minLevelToShowSmartBoost.
        if (!isSmartBoostShowing && level.turnLeftCount > 1 && (this.level.levelLib.isAdvType || LevelScene.levelData.levelLib.dotID >= Controls.instance.minLevelToShowSmartBoost))
        {
          CheckIfSmartBoostAvailible();
        }

        // Smart boost countdown: a boost chosen on a move sets the counter to 2 and is shown on
        // that same move; the next two moves bring it to 1 and 0, and at 0 the hide and two-turns
        // callbacks run. While the counter stays 0 those callbacks run on every counted move.
        if (isSmartBoostShowing && _turnsToShowSmartBoost > 0 )
        {
          this._turnsToShowSmartBoost--;
        }

        if (!isSmartBoostShowing && _turnsToShowSmartBoost > 0)
        {
          isSmartBoostShowing = true;
          ShowSmartBoost(_currentSmartBoostLibItem);
        } else if (_turnsToShowSmartBoost == 0)
        {
          if (OnSmartBoostHide != null)
          {
            OnSmartBoostHide(gameObject);
          }
          if (OnTwoTurnsPassed != null)
          {
            OnTwoTurnsPassed();
          }
        }

        // Flags read by the next end-of-move passes: timer bomb countdown, chameleons, tornados,
        // whirl movement, snitch generation and bubble checks.
        this.needSave = true;
        this.needDecrimentTimerBombs = this.level.hasTimerBombs;
        this.bNeedActivateChameleons = true;
        this.bCanMakeTornado = true;
        whirlsManager.isPlayerTurnEnded = true;
        whirlsManager.isMovementNeeded = true;
        canGenerateSnitch = true;
        if (bubblesManager != null) {
          bubblesManager.isMatchCheckNeeded = true;
        }
        UpdateTornadoCounters();
        this.level.ResetSnitchMoves();
        this.RemoveInteractionLock();
      }
    ;

    // Non-adjacent gems are rejected before any lock is taken; the closures above are simply
    // discarded.
    if (!primaryGem.cell.IsNeighbors (secondaryGem.cell))
      return;
    this.AddInteractionLock();

    this.KillSelection ();
    this.gemsLayer.AnimateSwap (primaryGem, secondaryGem, OnSwapDone);
  }

  /// <summary>
  /// Combos between special gems take priority; plain colour matches are tried only when no combo
  /// applies.
  /// </summary>
  private bool TryProcessSwapped(GemData primaryGem, GemData secondaryGem, CellData primaryCell, CellData secondaryCell) {
    if (this.TryProcessComboSwap (primaryGem, secondaryGem, primaryCell, secondaryCell)) {
      return true;
    }
    return this.TryProcessMatchSwap (primaryGem, secondaryGem, primaryCell, secondaryCell);
  }

  /// <summary>
  /// True when the two gems' library ids are the given pair in either order.
  /// </summary>
  private bool CheckGemsCombo(GemData gem1, GemData gem2, GemLibItem gemLib1, GemLibItem gemLib2) {
    GemLibItem libItem1 = gem1.libItem;
    GemLibItem libItem2 = gem2.libItem;
    return (libItem1.id == gemLib1.id && libItem2.id == gemLib2.id) || (libItem1.id == gemLib2.id && libItem2.id == gemLib1.id);
  }

  /// <summary>
  /// Resolves swaps between special gems, testing pairs in a fixed order: cat bomb with anything,
  /// colour bomb with a colour source, line with line, line with bomb, line with colour bomb, bomb
  /// with bomb, bomb with colour bomb, colour bomb with colour bomb, then any coin. Returns true
  /// when a combo started, which makes the swap count as a move.
  /// </summary>
  private bool TryProcessComboSwap(GemData primaryGem, GemData secondaryGem, CellData primaryCell, CellData secondaryCell) {
    // Set first so any accepted combo counts for quicksand growth; MakeSwap clears it again when
    // the swap is refused.
    this.level.cells.needCreateNewQuicksand = true;

    GemLibItem simpleItem = GemLibrary.instance.simpleItem;
    GemLibItem snitchItem = GemLibrary.instance.snitchItem;
    GemLibItem lineItem = GemLibrary.instance.lineItem;
    GemLibItem bombItem = GemLibrary.instance.bombItem;
    GemLibItem colorBombItem = GemLibrary.instance.colorBombItem;
    GemLibItem timerBombItem = GemLibrary.instance.timerBombItem;
    GemLibItem birdItem = GemLibrary.instance.birdItem;
    GemLibItem bubbleItem = GemLibrary.instance.bubbleItem;
    GemLibItem fishItem = GemLibrary.instance.fishItem;

    // A cat bomb reacts to any partner with the three-wide cross centred on the primary cell.
    if ((primaryGem.libItem != null && primaryGem.libItem.id == GemLibrary.ID_CAT_BOMB) || (secondaryGem.libItem != null && secondaryGem.libItem.id == GemLibrary.ID_CAT_BOMB)) {
      this.ProcessWideCrossComboEffect (primaryCell, primaryCell, secondaryCell);
      return true;
    }

    if (CheckGemsCombo (primaryGem, secondaryGem, simpleItem, colorBombItem) || CheckGemsCombo (primaryGem, secondaryGem, snitchItem, colorBombItem)
      || CheckGemsCombo(primaryGem, secondaryGem, timerBombItem, colorBombItem) || CheckGemsCombo(primaryGem, secondaryGem, birdItem, colorBombItem)
      || CheckGemsCombo(primaryGem, secondaryGem, fishItem, colorBombItem) || CheckGemsCombo(primaryGem, secondaryGem, bubbleItem, colorBombItem)) {
      GemData colorBombGem;
      CellData colorBombCell;
      ColorLibItem blowColor;
      // The colour bomb destroys every fixed gem of the other gem's colour.
      if (primaryGem.libItem.id == colorBombItem.id) {
        colorBombGem = primaryGem;
        colorBombCell = primaryCell;
        blowColor = secondaryGem.color;
      } else {
        colorBombGem = secondaryGem;
        colorBombCell = secondaryCell;
        blowColor = primaryGem.color;
      }

      this.HitColorBombGem (colorBombGem, colorBombCell, false, blowColor, false);

      return true;
    }

    if (CheckGemsCombo (primaryGem, secondaryGem, lineItem, lineItem)) {
      ProcessSimpleCrossComboEffect (primaryCell, primaryCell, secondaryCell);
      return true;
    }

    if (CheckGemsCombo (primaryGem, secondaryGem, lineItem, bombItem)) {
      ProcessWideCrossComboEffect (primaryCell, primaryCell, secondaryCell);
      return true;
    }

    if (CheckGemsCombo (primaryGem, secondaryGem, lineItem, colorBombItem)) {
      GemData colorBombGem;
      CellData colorBombCell;
      ColorLibItem blowColor;
      if (primaryGem.libItem.id == colorBombItem.id) {
        colorBombGem = primaryGem;
        colorBombCell = primaryCell;
        blowColor = secondaryGem.color;
      } else {
        colorBombGem = secondaryGem;
        colorBombCell = secondaryCell;
        blowColor = primaryGem.color;
      }
      this.ProcessColorBombPlusLineEffect (colorBombCell, colorBombGem, blowColor);
      return true;
    }

    if (CheckGemsCombo (primaryGem, secondaryGem, bombItem, bombItem)) {
      this.ProcessBigBoomComboEffect (primaryCell, secondaryCell);
      return true;
    }

    if (CheckGemsCombo (primaryGem, secondaryGem, bombItem, colorBombItem)) {
      GemData colorBombGem;
      CellData colorBombCell;
      ColorLibItem blowColor;
      CellData secondaryBombCell;
      if (primaryGem.libItem.id == colorBombItem.id) {
        colorBombGem = primaryGem;
        colorBombCell = primaryCell;
        blowColor = secondaryGem.color;
        secondaryBombCell = secondaryCell;
      } else {
        colorBombGem = secondaryGem;
        colorBombCell = secondaryCell;
        blowColor = primaryGem.color;
        secondaryBombCell = primaryCell;
      }

      this.ProcessColorBombPlusBombEffect (colorBombCell, colorBombGem, blowColor, secondaryBombCell);
      return true;
    }

    if (CheckGemsCombo (primaryGem, secondaryGem, colorBombItem, colorBombItem)) {
      this.ProcessBlowAllEffect (primaryCell, primaryCell, secondaryCell);
      return true;
    }

    // A coin swap is undone: after the back animation the data is swapped back, so the coin is
    // again in its own cell, and the coin wave runs from there toward the neighbour it was swapped
    // with.
    Action FailedComboSwapCallback = 
      () => {
        primaryCell.SwapGemWith (secondaryCell);
        primaryGem.SwapCellWith (secondaryGem);

        CellData effectCell;
        CellData coinTargetCell;
        if (!GemLibrary.instance.IsCoinItem (primaryGem.libItem)) {
          effectCell = primaryCell;
          coinTargetCell = secondaryCell;
        } else {
          effectCell = secondaryCell;
          coinTargetCell = primaryCell;
        }

        this.ProcessCoinEffect (effectCell, coinTargetCell);
        this.RemoveInteractionLock();
      }
    ;

    // Any swap involving a coin counts as a combo, even though the gems return to their places.
    if (GemLibrary.instance.IsCoinItem (primaryGem.libItem) || GemLibrary.instance.IsCoinItem (secondaryGem.libItem)) {
      this.AddInteractionLock();
      this.gemsLayer.AnimateSwap (primaryGem, secondaryGem, FailedComboSwapCallback, true, PlayPanel.COIN_SWAP_TIME_ADJUSTMENT);
      return true;
    }

    return false;
  }

  /// <summary>
  /// Fires a coin wave from coinCell through targetCell to the board edge. Every enabled,
  /// non-tornado cell on that ray, the coin cell included, is locked; the coin is destroyed; simple
  /// gems on the ray turn into line gems perpendicular to the wave and each cell is then hit,
  /// nearest first. The interaction lock is held until the longest delay has passed after the last
  /// hit.
  /// </summary>
  private void ProcessCoinEffect(CellData coinCell, CellData targetCell) {
    Action<CellData> HitMainCell =
      (CellData cell) => {
        this.HitCell(cell, false);
        cell.lockCount--;
      }
    ;

    this.AddInteractionLock();

    int rowCount = this.level.cells.rowCount;
    int colCount = this.level.cells.colCount;
    CellData[] [] cellMap = this.level.cells.matrix;
    List<CellData> involvedCells = new List<CellData>();

    // The deltas are -1, 0 or 1 because the target is a neighbour; they also serve as the loop
    // step.
    int rowDelta = targetCell.row - coinCell.row;
    int colDelta = targetCell.col - coinCell.col;
    int hitCounter = 0;
    int maxDist = 0;

    if (rowDelta != 0) {
      for (int row = coinCell.row; row >= 0 && row < rowCount; row += rowDelta) {
        CellData cell = cellMap [row] [coinCell.col];
        if (!cell.hasTornado && cell.enabled) {
          involvedCells.Add (cell);
        }
      }
    } else {
      for (int col = coinCell.col; col >= 0 && col < colCount; col += colDelta) {
        CellData cell = cellMap [coinCell.row] [col];
        if (!cell.hasTornado && cell.enabled) {
          involvedCells.Add (cell);
        }
      }
    }

    // Each cell holds one lock that its HitMainCell call releases, so OnBlowAnimDone only
    // re-checks the cells.
    foreach (CellData cell in involvedCells) {
      cell.lockCount++;
    }

    this.HitSimpleGem (coinCell.gem, coinCell, false);

    float maxHitDelay = 0;
    // Ends up as the number of cells other than the coin; with none, the decrement below reaches 0
    // and the effect finishes at once.
    int isFirst = 1;
    Action OnBlowAnimDone =
      () => {
        foreach (CellData cell in involvedCells) {
          this.CheckCellUnlock (cell);
        }
        this.RemoveInteractionLock();
      }
    ;
      
    Action CheckHitEnd =
      () => {
        hitCounter--;
        if (hitCounter == 0) {
          this.Invoke (maxHitDelay, OnBlowAnimDone);
        }
      }
    ;

    Action<CellData> DelayedBlowCell =
      (cell) => {
        HitMainCell(cell);
        CheckHitEnd();
      }
    ;

    // Second stage for cells other than the coin: the transformation happens on arrival and the
    // hit COIN_HIT_WAVE_SPEED × maxDist later. maxDist is captured by reference, so the delayed
    // calls see its final value after the loop.
    Action<CellData> HitOtherCell =
      (cell) => {
        hitCounter++;
        if (cell.gem != null && cell.gem.libItem.id == GemLibrary.ID_SIMPLE) {
          this.TransformGem (cell.gem, GemLibrary.instance.lineItem, rowDelta == 0);
        }

        float hitDelay = COIN_HIT_WAVE_SPEED * maxDist;
        if (hitDelay > maxHitDelay) {
          maxHitDelay = hitDelay;
        }
        this.Invoke<CellData> (hitDelay, DelayedBlowCell, cell);
      }
    ;

    // Nearest cells first. With three cells beyond the coin the first stage runs at 0.35, 0.53 and
    // 0.71 s; with maxDist 3 each hit follows its stage by 0.54 s, and OnBlowAnimDone runs 0.54 s
    // after the last hit.
    involvedCells.Sort ((CellData a, CellData b) => {
      int dista = Math.Abs (a.row - coinCell.row) + Math.Abs (a.col - coinCell.col);
      int distb = Math.Abs (b.row - coinCell.row) + Math.Abs (b.col - coinCell.col);
      return dista - distb;
    });

    foreach (CellData cell in involvedCells) {
      int dist = Math.Abs (cell.row - coinCell.row) + Math.Abs (cell.col - coinCell.col);
      maxDist = Math.Max (dist, maxDist);
      float hitDelay = COIN_HIT_WAVE_SPEED * dist + COIN_HIT_WAVE_DELAY;
      if (cell == coinCell) {
        this.Invoke<CellData> (hitDelay, HitMainCell, cell);
      } else {
        isFirst++;
        this.Invoke<CellData> (hitDelay, HitOtherCell, cell);
      }
    }

    isFirst--;
    if (isFirst == 0) {
      OnBlowAnimDone ();
    }

    // End coordinates for the coin animation: the far edge along the wave axis (rowCount or 0,
    // colCount or 0) and the coin's own row or column across it.
    int blowRowDelta;
    if (rowDelta != 0) {
      blowRowDelta = rowDelta > 0 ? rowCount : 0;
    } else {
      blowRowDelta = coinCell.row;
    }

    int blowColDelta;
    if (colDelta != 0) {
      blowColDelta = colDelta > 0 ? colCount : 0;
    } else {
      blowColDelta = coinCell.col;
    }

    this.gemsLayer.BlowCoin (coinCell, rowDelta, colDelta, blowRowDelta, blowColDelta);
  }
    
  /// <summary>
  /// Destroys every fixed colour gem of blowColor on the board, one blast per cell, nearest first.
  /// With needSecondaryBomb the bomb itself becomes a colour bomb again, hit-locked and queued for
  /// a second blast; otherwise it is destroyed at once. Cells stay locked until every blast has
  /// landed.
  /// </summary>
  private void HitColorBombGem(GemData mainGem, CellData mainCell, bool fromCell, ColorLibItem blowColor, bool needSecondaryBomb) {
    this.AddInteractionLock();

    int rowCount = this.level.cells.rowCount;
    int colCount = this.level.cells.colCount;
    CellData[] [] cellMap = this.level.cells.matrix;
    List<CellData> involvedCells = new List<CellData>();

    for (int row = 0; row < rowCount; row++) {
      CellData[] line = cellMap [row];
      for (int col = 0; col < colCount; col++) {
        CellData cell = line [col];
        if (!cell.enabled) {
          continue;
        }

        GemData gem = cell.gem;
        if (gem != null && gem.isFixed && gem.libItem.isColored && gem.color == blowColor) {
          involvedCells.Add (cell);
          cell.lockCount++;
        }
      }
    }

    involvedCells.Add (mainCell);
    mainCell.lockCount++;

    if (needSecondaryBomb) {
      this.TransformGem(mainGem, GemLibrary.instance.colorBombItem, false);
      mainGem.AddHitLock ();
      this.sheduledSecondaryBombGems.Add (mainGem);
    } else {
      this.HitSimpleGem (mainGem, mainCell, fromCell);
    }

      // Starts at 1 as a guard so blasts finishing during the loop cannot end the effect early;
      // the final decrement releases it.
      int blastCount = 1;

    Action OnBlowAnimDone =
      () => {
        foreach (CellData cell in involvedCells) {
          cell.lockCount--;
          this.CheckCellUnlock (cell);
        }
        this.RemoveInteractionLock();
      }
    ;

    Action CheckBlastCount =
      () => {
        if (blastCount == 0) {
          OnBlowAnimDone ();
        }
      }
    ;

    Action<CellData> DelayedHitCell = 
      (cell) => {
        this.HitCellByFX (cell, this.colorBombHitScoreCoef);
        blastCount--;
        CheckBlastCount ();
      }
    ;

    // Sorted by GetNormalDistance so nearer blasts are launched first.
    involvedCells.Sort((CellData a, CellData b) => {
      return (int)(CellData.GetNormalDistance(mainCell, a) - CellData.GetNormalDistance(mainCell, b));
    });

    foreach (CellData cell in involvedCells) {
      if (cell == mainCell) {
        continue;
      }

      blastCount++;

      this.gemsLayer.ShowColorBombBlast (mainCell, cell, DelayedHitCell);
    }

    AudioManager.instance.Play ("fireball");
    blastCount--;
    CheckBlastCount ();
  }

  /// <summary>
  /// Line with line combo: a full row and a full column through mainCell. Each ray stops after a
  /// cell holding antiline garbage, which is itself included; disabled and tornado cells are
  /// skipped without stopping the ray. The swapped gems are destroyed at once with the line score
  /// coefficient, then cells are hit outward in a timed wave.
  /// </summary>
  private void ProcessSimpleCrossComboEffect(CellData mainCell, params CellData[] cellsForSimpleHit) {
    this.AddInteractionLock();

    List<CellData> involvedCells = new List<CellData> ();

    CellData cell = mainCell;

    while (cell != null) {
      if (cell.enabled && !cell.hasTornado) {
        involvedCells.Add (cell);
      }
      if (cell.hasAntilineGarbageGem) {
        break;
      }
      // mainCell itself is collected by this downward walk, so the other three walks start at its
      // neighbours.
      cell = cell.bottomCell;
    }

    cell = mainCell.topCell;

    while (cell != null) {
      if (cell.enabled && !cell.hasTornado) {
        involvedCells.Add (cell);
      }
      if (cell.hasAntilineGarbageGem) {
        break;
      }
      cell = cell.topCell;
    }

    cell = mainCell.leftCell;

    while (cell != null) {
      if (cell.enabled && !cell.hasTornado) {
        involvedCells.Add (cell);
      }
      if (cell.hasAntilineGarbageGem) {
        break;
      }
      cell = cell.leftCell;
    }

    cell = mainCell.rightCell;

    while (cell != null) {
      if (cell.enabled && !cell.hasTornado) {
        involvedCells.Add (cell);
      }
      if (cell.hasAntilineGarbageGem) {
        break;
      }
      cell = cell.rightCell;
    }

    Action OnLinesBlowDone =
      () => {
        foreach (CellData c in involvedCells) {
          c.lockCount--;
          CheckCellUnlock (c);
        }
        this.RemoveInteractionLock();
      }
    ;

    foreach (CellData c in involvedCells) {
      c.lockCount++;
    }

    foreach (CellData c in cellsForSimpleHit) {
      this.HitSimpleGem (c.gem, c, true, this.lineHitScoreCoef);
    }

    float linesHitDuration = 0f;

    involvedCells.Sort((CellData a, CellData b) => {
      int dista = Math.Abs (a.row - mainCell.row) + Math.Abs (a.col - mainCell.col);
      int distb = Math.Abs (b.row - mainCell.row) + Math.Abs (b.col - mainCell.col);
      return dista - distb;
    });

    foreach (CellData c in involvedCells) {
      int dist = Mathf.Abs (c.row - mainCell.row) + Mathf.Abs (c.col - mainCell.col);
      // A cell four steps away is hit after 0.08 × 4 + 0.25 = 0.57 s; unlocking waits for the
      // longest delay plus BLOW_ANIM_TIMEOUT.
      float hitDelay = LINE_HIT_WAVE_SPEED * dist + 0.2f + 0.05f;
      if (hitDelay > linesHitDuration) {
        linesHitDuration = hitDelay;
      }
      this.Invoke<CellData, float> (hitDelay, this.HitCellByFX, c, this.lineHitScoreCoef);
    }

    this.Invoke (linesHitDuration + BLOW_ANIM_TIMEOUT, OnLinesBlowDone);
    this.gemsLayer.BlowCross (mainCell);
  }

   /// <summary>
   /// A blast hit goes to a whirl on the cell first; only when the whirl manager does not take it
   /// is the cell hit normally.
   /// </summary>
   private void HitCellByFX(CellHit cellHit) {
    if (!whirlsManager.TryToHitWhirl(cellHit.cell)) {
      HitCell(cellHit);
    }
  }

  /// <summary>
  /// Overload that sets the gem score coefficient for the blast.
  /// </summary>
  private void HitCellByFX(CellData cell, float gemBlowScoreCoef) {
    CellHit cellHit = new CellHit(cell, false) { gemBlowScoreCoef = gemBlowScoreCoef };
    HitCellByFX(cellHit);
  }

  /// <summary>
  /// Three-wide cross for cat bombs and line with bomb: from each cell returned by
  /// mainCell.GetNeighborsList(true), a column and a row are walked, skipping cells already
  /// collected. A start cell holding antiline garbage or a whirl contributes no lines; otherwise
  /// rays stop after antiline garbage as in the simple cross.
  /// </summary>
  private void ProcessWideCrossComboEffect(CellData mainCell, params CellData[] cellsForSimpleBlow) {
    this.AddInteractionLock();

    List<CellData> involvedCells = new List<CellData>();

    Action OnXCrossHitDone =
      () => {
        foreach (CellData cell in involvedCells) {
          cell.lockCount--;
          CheckCellUnlock (cell);
        }
        this.RemoveInteractionLock();
      }
    ;

    Action<CellData> ProcessPrimaryXCross =
      (CellData targetCell) => {
        if (targetCell == null || targetCell.hasAntilineGarbageGem || targetCell.hasWhirl) {
          return;
        }

        CellData cell = targetCell;
        while (cell != null) {
          if (cell.enabled && involvedCells.IndexOf (cell) < 0 && !cell.hasTornado) {
            involvedCells.Add (cell);
          }
          if (cell.hasAntilineGarbageGem) {
            break;
          }
          cell = cell.bottomCell;
        }

        cell = targetCell.topCell;
        while (cell != null) {
          if (cell.enabled && involvedCells.IndexOf (cell) < 0 && !cell.hasTornado) {
            involvedCells.Add (cell);
          }
          if (cell.hasAntilineGarbageGem) {
            break;
          }
          cell = cell.topCell;
        }
      }
    ;

    Action<CellData> ProcessSecondartXCross =
      (CellData targetCell) => {
        if (targetCell == null || targetCell.hasAntilineGarbageGem || targetCell.hasWhirl) {
          return;
        }

        CellData cell = targetCell;
        while (cell != null) {
          if (cell.enabled && involvedCells.IndexOf (cell) < 0 && !cell.hasTornado) {
            involvedCells.Add (cell);
          }
          if (cell.hasAntilineGarbageGem) {
            break;
          }
          cell = cell.leftCell;
        }

        cell = targetCell.rightCell;
        while (cell != null) {
          if (cell.enabled && involvedCells.IndexOf (cell) < 0 && !cell.hasTornado) {
            involvedCells.Add (cell);
          }
          if (cell.hasAntilineGarbageGem) {
            break;
          }
          cell = cell.rightCell;
        }
      }
    ;

    List<CellData> neigbourCells = mainCell.GetNeighborsList (true);

    foreach (CellData targetCell in neigbourCells) {
      ProcessPrimaryXCross (targetCell);
      ProcessSecondartXCross (targetCell);
    }

    foreach (CellData cell in involvedCells) {
      cell.lockCount++;
    }

    foreach (CellData cell in cellsForSimpleBlow) {
      this.HitSimpleGem (cell.gem, cell, true, this.lineHitScoreCoef);
    }

    float allLinesHitDelay = 0f;
    AudioManager.instance.Play ("destroy_3_lines");
    involvedCells.Sort ((CellData a, CellData b) => {
      int dista = Math.Abs (a.row - mainCell.row) + Math.Abs (a.col - mainCell.col);
      int distb = Math.Abs (b.row - mainCell.row) + Math.Abs (b.col - mainCell.col);
      return dista - distb;
    });

    foreach (CellData cell in involvedCells) {
      int dist = Mathf.Abs (cell.row - mainCell.row) + Mathf.Abs (cell.col - mainCell.col);
      float hitDelay = LINE_HIT_WAVE_SPEED * dist + 0.2f + 0.05f;
      if (hitDelay > allLinesHitDelay) {
        allLinesHitDelay = hitDelay;
      }
      this.Invoke<CellData, float> (hitDelay, this.HitCellByFX, cell, this.lineHitScoreCoef);
    }

    this.Invoke (allLinesHitDelay + BLOW_ANIM_TIMEOUT, OnXCrossHitDone);
    this.gemsLayer.BlowTripleCross (mainCell);
  }

  /// <summary>
  /// Hits the gems of cellsToHit one at a time, 0.33 s apart, in list order. Used entries are
  /// nulled in place and entries whose gem has already gone are skipped; when no entry with a gem
  /// remains, all involved cells are unlocked and the interaction lock released. With [A, B without
  /// gem, C], A is hit, C 0.33 s later, and the effect ends another 0.33 s after that.
  /// </summary>
  private void TryHitNextGem(List<CellData> cellsToHit, List<CellData> involvedCells) {
    Action OnAllHitsDone =
      () => {
        foreach (CellData cell in involvedCells) {
          cell.lockCount--;
          this.CheckCellUnlock (cell);
        }
        this.RemoveInteractionLock();
      }
    ;

    Action ContinueHits =
      () => {
        this.TryHitNextGem (cellsToHit, involvedCells);
      }
    ;
      
    bool noMoreCells = true;
    int cellsCount = cellsToHit.Count;
    CellData cellWithGem = null;

    for (int i = 0; i < cellsCount; i++) {
      CellData cellToHit = cellsToHit [i];
      if (cellToHit == null) {
        continue;
      }

      GemData gem = cellToHit.gem;
      if (gem == null) {
        continue;
      }

      noMoreCells = false;
      cellWithGem = cellToHit;
      cellsToHit [i] = null;
      break;
    }

    if (noMoreCells) {
      OnAllHitsDone ();
    } else if (cellWithGem != null) {
      this.HitGem (cellWithGem.gem, cellWithGem, false);
      this.Invoke (0.33f, ContinueHits);
    } else {
      this.Invoke (0.1f, ContinueHits);
    }
  }

  /// <summary>
  /// Colour bomb with line combo: every enabled, non-tornado cell stays locked for the whole
  /// effect. Simple gems of blowColor turn into random line gems one blast at a time; once all have
  /// turned, the effect waits CLEW_BLAST_TIME_PER_CELL and then hits every gem of that colour in
  /// turn through TryHitNextGem, which releases the locks at the end.
  /// </summary>
  private void ProcessColorBombPlusLineEffect(CellData colorBombCell, GemData colorBombGem, ColorLibItem blowColor) {
    this.AddInteractionLock();

    List<CellData> cells = this.level.cells.list;

    List<CellData> involvedCells = new List<CellData> ();
    List<CellData> cellsToTransform = new List<CellData>();
    List<CellData> cellsToHit = new List<CellData>();

    GemLibItem simpleGemLibItem = GemLibrary.instance.simpleItem;
    GemLibItem lineGemLibItem = GemLibrary.instance.lineItem;
    foreach (CellData cellData in cells) {
      if (!cellData.enabled || cellData.hasTornado) {
        continue;
      }
      cellData.lockCount++;
      involvedCells.Add (cellData);

      GemData gemData = cellData.gem;
      if (gemData != null && gemData.isFixed && gemData.libItem.isColored && gemData.color == blowColor) {
        cellsToHit.Add (cellData);

        if (gemData.libItem.id == simpleGemLibItem.id) {
          cellsToTransform.Add (cellData);
        }
      }
    }

    this.HitSimpleGem (colorBombGem, colorBombCell, false);

    // Guard count as in HitColorBombGem; with no simple gems of that colour the hits are scheduled
    // straight after the guard decrement.
    int blastCount = 1;

    Action CheckBlastCount =
      () => {
        Action ContinueBlows =
          () => {
            this.TryHitNextGem (cellsToHit, involvedCells);
          }
        ;

        if (blastCount == 0) {
          this.Invoke (CLEW_BLAST_TIME_PER_CELL, ContinueBlows);
          cellsToTransform.Clear ();
        }
      }
    ;

    Action<CellData> TransformCell =
      (cell) => {
        this.TransformGem (cell.gem, lineGemLibItem, UnityEngine.Random.value > 0.5f);
        blastCount--;
        CheckBlastCount ();
      }
    ;

    foreach (CellData cell in cellsToTransform) {
      blastCount++;

      this.gemsLayer.ShowColorBombBlast (colorBombCell, cell, TransformCell);
    }

    blastCount--;
    CheckBlastCount ();
  }

  /// <summary>
  /// Bomb with bomb combo: the gems in cellsForSimpleHit are destroyed, and mainCell's bomb has its
  /// radius extended and blasts as a primary bomb, which queues its own second blast.
  /// </summary>
  private void ProcessBigBoomComboEffect(CellData mainCell, params CellData[] cellsForSimpleHit) {
    foreach (CellData cell in cellsForSimpleHit) {
      this.HitSimpleGem(cell.gem, cell, true);
    }

    mainCell.gem.ExtendBlowRadius ();
    this.HitBombGem (mainCell.gem, mainCell, false, false);
  }

  /// <summary>
  /// Bomb with colour bomb: the colour bomb blasts its colour and is queued to blast again, while
  /// the bomb's cell is destroyed directly. The outer lock covers only this synchronous part.
  /// </summary>
  private void ProcessColorBombPlusBombEffect(CellData colorBombCell, GemData colorBombGem, ColorLibItem blowColor, params CellData[] cellsForSimpleHit) {
    this.AddInteractionLock();

    this.HitColorBombGem (colorBombGem, colorBombCell, false, blowColor, true);

    foreach (CellData cell in cellsForSimpleHit) {
      this.HitSimpleGem(cell.gem, cell, true);
    }
    this.RemoveInteractionLock();
  }

  /// <summary>
  /// Colour bomb with colour bomb: blasts almost every enabled, non-tornado cell in a spiral-like
  /// order. Cells with a clew or coin, and guidable gems without a fetter, are left out; the
  /// swapped gems are destroyed first. Each blast hits its cell with the colour bomb coefficient.
  /// </summary>
  private void ProcessBlowAllEffect(CellData mainCell, params CellData[] cellsForSimpleHit) {
    this.AddInteractionLock();

    CellData[] [] cellMap = this.level.cells.matrix;

    List<CellData> involvedCells = new List<CellData> ();

    List<CellData> lockedCells = new List<CellData> ();

    GemLibItem clewGemLibItem = GemLibrary.instance.clewItem;
    GemLibItem coinGemLibItem = GemLibrary.instance.coinItem;
    foreach (CellData[] line in cellMap) {
      foreach (CellData cell in line) {
        if (cell.hasTornado) {
          continue;
        }

        if (cell.enabled) {
          if (cell.gem == null || (cell.gem.libItem != clewGemLibItem && cell.gem.libItem != coinGemLibItem && (!cell.gem.libItem.isGuidable || cell.hasFetter))) {
            involvedCells.Add (cell);
            lockedCells.Add (cell);
          }
        }
      }
    }

    foreach (CellData cell in cellsForSimpleHit) {
      lockedCells.Add (cell);
    }

    foreach (CellData cell in lockedCells) {
      cell.lockCount++;
    }

    foreach (CellData cell in cellsForSimpleHit) {
      this.HitSimpleGem (cell.gem, cell, true);
    }

    int blastCount = 1;

    Action OnHitsDone =
      () => {
        foreach (CellData cell in lockedCells) {
          cell.lockCount--;
          this.CheckCellUnlock (cell);
        }
        this.RemoveInteractionLock();
      }
    ;

    Action<CellData> HitCell =
      (cell) => {

        Action<CellData> DecrementAndCheck =
          (a) => {
            blastCount--;

            // Decided when the blast lands, from the gem then in the cell: birds, fish, timer
            // bombs, snitches and bubbles keep their own hit behaviour, every other gem is removed
            // as a simple gem so it sets off no effect of its own.
            bool needHitAsSimple = (cell.gem == null || (!GemLibrary.instance.IsBirdItem(cell.gem.libItem) && !GemLibrary.instance.IsFishItem(cell.gem.libItem)))
              && (cell.gem == null || !GemLibrary.instance.IsTimerBombItem(cell.gem.libItem))
              && (cell.gem == null || !GemLibrary.instance.IsSnitchItem(cell.gem.libItem))
              && (cell.gem == null || !GemLibrary.instance.IsBubbleItem(cell.gem.libItem));

            CellHit cellHit = new CellHit(cell, false)
            {
              gemBlowScoreCoef = this.colorBombHitScoreCoef,
              hitGemAsSimple = needHitAsSimple
            };
            
            this.HitCellByFX(cellHit);

            if (blastCount == 0) {
              OnHitsDone ();
            }
          }
        ;

        this.gemsLayer.ShowColorBombBlast (mainCell, cell, DecrementAndCheck, 3);
        AudioManager.instance.Play ("fireball", false, null, 0.3f);
      }
    ;


    // Distance × 10, truncated: an orthogonal neighbour gives 10, a diagonal one 14, two steps
    // away 20.
    Func<CellData, int> Dist = (CellData cell) => {
      float dx = cell.col - mainCell.col;
      float dy = cell.row - mainCell.row;
      return (int) (Mathf.Sqrt (dx * dx + dy * dy) * 10);
    };

    Func<CellData, int> Angle = (CellData cell) => {
      float dx = cell.col - mainCell.col;
      float dy = cell.row - mainCell.row;
      return (int) (Mathf.Atan2 (dy, dx) * 1000);
    };

    // Cells whose Dist values differ by at most 5 count as one ring and are ordered by angle
    // (atan2 × 1000). The cell one column right (Dist 10, angle 0) and the cell one column right
    // and one row down (Dist 14, angle 785) differ by 4, so the first comes first.
    involvedCells.Sort((CellData cell1, CellData cell2) => {
      int rCell1 = Dist (cell1);
      int rCell2 = Dist (cell2);

      int rDifference = rCell1 - rCell2;

      if (rDifference <= 5 && rDifference >= -5) {
        int aCell1 = Angle (cell1);
        int aCell2 = Angle (cell2);
        return aCell1 - aCell2;
      }

      return rDifference;
    });

    // Launch times grow by BLOW_ALL_BLAST_SPEED per cell in sorted order; blastCount starts at 1
    // as a guard released after the loop.
    for (int i = 0, count = involvedCells.Count; i < count; i++) {
      CellData cellData = involvedCells [i];
      blastCount++;
      float hitDelay = i * BLOW_ALL_BLAST_SPEED;
      this.Invoke<CellData> (hitDelay, HitCell, cellData);
    }

    blastCount--;
    if (blastCount == 0) {
      OnHitsDone ();
    }
  }

  /// <summary>
  /// Checks both swapped cells for colour matches and processes them. Match types and matched cells
  /// are computed before anything changes. When both cells match, the secondary gem and its matched
  /// gems are hit-, colour- and cell-locked while the primary match runs, so its neighbour hits and
  /// falls leave them alone, and unlocked before the secondary match. countAsSwap is false for
  /// snitch moves; isSpecialSwap makes rune receivers check even without a match.
  /// </summary>
  private bool TryProcessMatchSwap(GemData primaryGem, GemData secondaryGem, CellData primaryCell, CellData secondaryCell, bool countAsSwap = true, bool isSpecialSwap = false) {
    if (countAsSwap) {
      this.level.cells.needCreateNewQuicksand = true;
    }

    MatchType primaryMatchType = this.GetMatchType (primaryCell);
    MatchType secondaryMatchType = this.GetMatchType (secondaryCell);

    List<CellData> involvedPrimaryCells = null;
    List<CellData> involvedSecondaryCells = null;

    if (primaryMatchType != null) {
      involvedPrimaryCells = this.GetMatchedCells (primaryCell);
    }

    if (secondaryMatchType != null) {
      involvedSecondaryCells = this.GetMatchedCells (secondaryCell);
    }

    bool bothLineMatch = (primaryMatchType != null && secondaryMatchType != null);

    List<GemData> lockGems = new List<GemData> ();
    if (bothLineMatch) {
      lockGems.Add (secondaryGem);

      foreach (CellData cell in involvedSecondaryCells) {
        lockGems.Add (cell.gem);
      }

      foreach (GemData gem in lockGems) {
        gem.AddHitLock ();
        gem.AddColorLock();
        gem.AddCellLock ();
      }
    }

      if (primaryMatchType != null) {
        this.ProcessCellMatch (primaryGem, primaryCell, primaryMatchType, involvedPrimaryCells);
      }
    
      if (bothLineMatch) {
        foreach (GemData gem in lockGems) {
          gem.RemoveHitLock();
          gem.RemoveColorLock();
          gem.RemoveCellLock();
        }
      }

      if (secondaryMatchType != null) {
        this.ProcessCellMatch (secondaryGem, secondaryCell, secondaryMatchType, involvedSecondaryCells);
      }

    bool anyMatch = (primaryMatchType != null || secondaryMatchType != null);
    if (anyMatch || isSpecialSwap) {
      CheckRuneOnRecieverCell(primaryCell, secondaryCell);
    }

    return primaryMatchType != null || secondaryMatchType != null;
  }

  /// <summary>
  /// A guidable gem brought onto a rune receiver by a swap is carried out at once.
  /// </summary>
  private void CheckRuneOnRecieverCell(CellData primaryCell, CellData secondaryCell) {
    Action<CellData> CheckCellAction =
      (cell) => {
        if (!cell.hasRuneReceiver) {
          return;
        }
        GemData cellGem = cell.gem;
        if (cellGem != null && cellGem.libItem.isGuidable) {
          CarryOutRuneFromCell(cell);
        }
      }
    ;

    CheckCellAction(primaryCell);
    CheckCellAction(secondaryCell);
  }

  /// <summary>
  /// Removes a guidable gem from a rune receiver: spawns the rune effect under BaseUI.panelRune,
  /// records the gem id and the cell as (column, row) in ConditionRune, removes the gem from the
  /// level, scores runeGoalScore, empties and refills the cell, then notifies the three cells
  /// above.
  /// </summary>
  private void CarryOutRuneFromCell(CellData cell) {
    GameObject prefab = PrefabHelper.GetPrefab ("Sprites/Rune");
    GameObject prefabObj = GameObject.Instantiate (prefab);
    prefabObj.transform.parent = BaseUI.panelRune;

    ConditionRune.runeGem = cell.gem.libItem.id;
    ConditionRune.runeCell = new Vector2 (cell.col, cell.row);

    this.level.RemoveRuneGem (cell.gem);
    this.gemsLayer.CarryOutRune (cell.gem);

    this.level.AddScore (this.runeGoalScore);
    this.ShowScorePopupAtCell (cell, this.runeGoalScore);

    cell.gem = null;

    this.ProcessCellFillIn (cell);
    if (this.onHitCellComplete != null) {
      if (cell.topLeftCell != null) {
        this.onHitCellComplete (cell.topLeftCell);
      }
      if (cell.topCell != null) {
        this.onHitCellComplete (cell.topCell);
      }
      if (cell.topRightCell != null) {
        this.onHitCellComplete (cell.topRightCell);
      }
    }
  }
 
  /// <summary>
  /// Scores and resolves one match. The score is scoreCoef × (cells × simpleGemPoints) ×
  /// matchChainCounter: scoreCoef 1, 3 cells and 20 points on the second match of a chain give 120.
  /// Four- and five-gem patterns turn one simple gem into a line gem, bomb or colour bomb; the
  /// other gems are destroyed, simple ones first; neighbouring obstacles are hit; finally the
  /// involved cells are unlocked so refills start.
  /// </summary>
  private void ProcessCellMatch(GemData mainGem, CellData mainCell, MatchType matchType, List<CellData> matchedCells) {
    if (this.onHitCell != null) {
      this.onHitCell ();
    }
    this.matchChainCounter++;
    this.AddInteractionLock();

    ColorLibItem mainColor = mainGem.color;

    // matchedCells excludes mainCell; involvedCells adds it.
    List<CellData> involvedCells = new List<CellData> (matchedCells) { mainCell };
 
    int baseScore = (int)(matchType.scoreCoef * (involvedCells.Count * this.simpleGemPoints) * matchChainCounter);

    this.level.AddScore (baseScore);
    this.ShowScorePopupAtCell (mainCell, baseScore);

    List<CellData> ignoredCells = new List<CellData> ();
    GemLibItem clewGemLibItem = GemLibrary.instance.clewItem;
    // Every orthogonal neighbour is collected, duplicates included; the neighbour pass
    // deduplicates them.
    foreach (CellData cell in involvedCells) {
      if(cell.leftCell != null) {
        ignoredCells.Add (cell.leftCell);
      }
      if(cell.rightCell != null) {
        ignoredCells.Add (cell.rightCell);
      }
      if (cell.topCell != null) {
        ignoredCells.Add (cell.topCell);
      }
      if (cell.bottomCell != null) {
        ignoredCells.Add (cell.bottomCell);
      }
      cell.lockCount++;

      // A clew in the match keeps this match's cells out of the clew's targets.
      if (cell.gem.libItem == clewGemLibItem) {
        this.clewIgnoredCells = new List<CellData>(involvedCells);
      }
    }

    CellData transformCell = null;
    // Statistics per match type; match3Self counts only when this is the first match of the chain.
    if (matchType == MatchType.LINE_OF_THREE) {
       match3All.match3++;
      if (matchChainCounter == 1) {
        match3Self.match3++;
      }
    }else if(matchType == MatchType.LINE_OF_FOUR_VER) {
      match3All.matchLine++;
      if (matchChainCounter == 1) {
        match3Self.matchLine += 1;
      }

      GemLibItem lineGemLibItem = GemLibrary.instance.lineItem;
      transformCell = this.TryTransformGem (mainCell, matchedCells, lineGemLibItem);

      this.level.IncreaseCurrentLineOfFourHor();
    } else if (matchType == MatchType.LINE_OF_FOUR_HOR) {
      match3All.matchLine++;
      if (matchChainCounter == 1) {
        match3Self.matchLine += 1;
      }
      GemLibItem lineGemLibItem = GemLibrary.instance.lineItem;
      transformCell = this.TryTransformGem (mainCell, matchedCells, lineGemLibItem, true);
      
      this.level.IncreaseCurrentLineOfFourVer();
    } else if (matchType == MatchType.FIGURE_OF_FIVE) {
      match3All.matchBomb++;
      if (matchChainCounter == 1) {
        match3Self.matchBomb++;
      }

      GemLibItem secondaryBombGemLibItem = GemLibrary.instance.bombItem;
      transformCell = this.TryTransformGem (mainCell, matchedCells, secondaryBombGemLibItem);

      this.level.IncreaseCurrentFigureOfFive();
    } else if (matchType == MatchType.LINE_OF_FIVE) {
      match3All.matchColor++;
      if (matchChainCounter == 1) {
        match3Self.matchColor++;
      }
      GemLibItem colorBombGemLibItem = GemLibrary.instance.colorBombItem;
      transformCell = this.TryTransformGem (mainCell, matchedCells, colorBombGemLibItem);

      this.level.IncreaseCurrentLineOfFive();
    }

    // TryTransformGem has already taken the transform cell out of matchedCells; it is appended
    // again so it receives a cell hit with fromGem set, which hits its coverings but spares the
    // new special gem. Without a transformation mainCell joins the list.
    if (transformCell != null) {
      matchedCells.Add(transformCell);
    } else {
      matchedCells.Insert(0, mainCell);
    }

    // Simple gems first, so special gems hit in the second pass fire after the plain gems are
    // gone.
    foreach (CellData cell in matchedCells) {
      if (cell.gem != null && GemLibrary.instance.IsSimpleItem(cell.gem.libItem)) {
        CellHit cellHit = new CellHit(cell, cell == transformCell)
        {
          hitColor = mainColor,
          isMatchHit = true
        };
        this.HitCell(cellHit);
      }
    }

    foreach (CellData cell in matchedCells) {
      if (cell.gem != null && !GemLibrary.instance.IsSimpleItem(cell.gem.libItem)) {
        CellHit cellHit = new CellHit(cell, cell == transformCell)
        {
          hitColor = mainColor,
          isMatchHit = true
        };
        bool hit = this.HitCell(cellHit);
        // HitCell returns false for the transform cell when nothing absorbed the hit; its gem
        // survives, so its colour is credited to the collection goal here.
        if (!hit && cellHit.fromGem && mainColor != null) {
          this.level.IncrementColorCollection (mainColor);
        }
      }
    }

    // Neighbours get obstacle hits only: dirt, quicksand, blocks, chests and garbage, once each.
    foreach (CellData cell in ignoredCells.Distinct()) {
      if (!cell.enabled) {
        continue;
      }
      HitCellAdjacent (cell);
    }

    // Releasing the locks lets CheckCellUnlock start falls into the emptied cells.
    foreach (CellData cellData in involvedCells) {
      cellData.lockCount--;
      this.CheckCellUnlock (cellData);
    }

    this.RemoveInteractionLock();
  }

  /// <summary>
  /// Obstacle-only hit. Dirt shields the cell: with dirt only the dirt is hit; otherwise quicksand,
  /// block and chest are each hit. Movable and antiline garbage gems are hit only when skipGarbage
  /// is false and the cell is unlocked, unfettered and free of whirls.
  /// </summary>
  private void HitCellAdjacent(CellData cell, bool skipGarbage = false) {
    if (cell.HasDirt) {
      this.HitCellDirt(cell);
    }
    else {
      if (cell.hasQuicksand) {
        this.HitCellQuicksand (cell);
      }

      if (cell.block != null) {
        this.HitCellBlock (cell);
      }

      if (cell.chest != null) {
        this.HitCellChest (cell);
      }
    }

    if (!skipGarbage && !cell.hasFetter && !cell.hasWhirl && cell.lockCount == 0) {
      if (cell.hasMovableGarbageGem) {
        this.HitMovableGarbage (cell);
      }

      if (cell.hasAntilineGarbageGem) {
        this.HitAntilineGarbage (cell);
      }
    }
  }

  /// <summary>
  /// Antiline garbage is destroyed as a gem and scores antilineGarbageHitScore.
  /// </summary>
  private void HitAntilineGarbage(CellData cell) {
    this.HitGem (cell.gem, cell, true);
    
    this.level.AddScore (this.antilineGarbageHitScore);
    this.ShowScorePopupAtCell (cell, this.antilineGarbageHitScore, 9936524);
  }

  /// <summary>
  /// Removes one quicksand layer unless the cell is a sand generator. Clearing
  /// needCreateNewQuicksand means quicksand does not grow after a move that damaged it. A cleared
  /// cell stays locked for BLOW_ANIM_TIMEOUT and then refills.
  /// </summary>
  private void HitCellQuicksand(CellData cell) {
    if (cell.hasSandGenerator) {
      return;
    }
    Action OnBlowAnimDone =
      () => {
        cell.lockCount--;
        this.ProcessCellFillIn (cell);
        this.RemoveInteractionLock();
      }
    ;

    if (cell.hasQuicksand) {
      this.level.cells.needCreateNewQuicksand = false;
      cell.RemoveQuicksand ();
      this.cellsLayer.BlowQuicksand (cell);

      this.level.AddScore (this.quicksandHitScore);
      this.ShowScorePopupAtCell (cell, this.quicksandHitScore);

      if (!cell.hasQuicksand) {
        cell.lockCount++;
        this.AddInteractionLock();
        this.Invoke (BLOW_ANIM_TIMEOUT, OnBlowAnimDone);
      }
    }
  }
    
  /// <summary>
  /// Steps the block down one stage and scores blockHitScore for every hit. When the block is gone
  /// the cell is locked for BLOW_ANIM_TIMEOUT, then unlocked, refilled and checked for a rune on a
  /// receiver.
  /// </summary>
  private void HitCellBlock(CellData cell) {
    Action OnBlowAnimDone =
      () => {
        cell.lockCount--;
        this.CheckCellUnlock (cell);
        this.ProcessCellFillIn (cell);
        CheckRuneOnRecieverCel(cell);
        this.RemoveInteractionLock();
      }
    ;
    
    if (cell.block != null) {
      cell.TransformBlock ();
      this.cellsLayer.TransformBlock(cell);

      this.level.AddScore (this.blockHitScore);
      this.ShowScorePopupAtCell (cell, this.blockHitScore);
      
      if (cell.block == null) {
        cell.lockCount++;
        this.AddInteractionLock();

        this.Invoke (BLOW_ANIM_TIMEOUT, OnBlowAnimDone);
      }
    }
  }

  /// <summary>
  /// Steps the dirt down one stage. When it is gone the view removes it, borders are redrawn, and
  /// the cell stays locked for BLOW_ANIM_TIMEOUT before it is unlocked and refilled.
  /// </summary>
  private void HitCellDirt(CellData cell) {

    Action OnBlowAnimDone = () => {
      cell.lockCount--;
      this.CheckCellUnlock(cell);
      this.ProcessCellFillIn(cell);
      this.RemoveInteractionLock();
    };

    if (cell.HasDirt) {
      cell.TransformDirt();
      this.cellsLayer.TransformDirt(cell);

  
      if (!cell.HasDirt) {
        this.cellsLayer.cellViews[cell].RemoveDirt(null);
        this.RedrawDirtBorder();
        cell.lockCount++;
        this.AddInteractionLock();

        this.Invoke(BLOW_ANIM_TIMEOUT, OnBlowAnimDone);
      }
    }
  }

  /// <summary>
  /// Steps the chest; when it opens, the cell view's RemoveChest receives both callbacks. The
  /// treasure count is raised silently now and updated visibly when the view reports the treasure.
  /// The cell and interaction locks are released only when the view calls OnBlowAnimDone.
  /// </summary>
  private void HitCellChest(CellData cell) {
    Action OnBlowAnimDone =
      () => {
        cell.lockCount--;
        this.CheckCellUnlock (cell);
        this.ProcessCellFillIn (cell);
        this.RemoveInteractionLock();
      }
    ;

    Action TransformedIntoTreasure =
      () => {
        this.level.UpdateCurrentChestTreasureCount();
      }
      ;

    if (cell.chest != null) {
      cell.TransformChest ();
      this.cellsLayer.TransformChest(cell);

      if (cell.chest == null) {
        CellView cellView = this.cellsLayer.cellViews[cell];
        ChestViewController chestVC = cellView.chestVC;
        cellView.RemoveChest(OnBlowAnimDone, TransformedIntoTreasure);
        this.level.SilentlyIncreaseCurrentChestTreasureCount(chestVC.treasureCount);
        cell.lockCount++;
        this.AddInteractionLock();
      }
    }
  }

  private void HitMovableGarbage(CellData cell) {
    this.HitGem (cell.gem, cell, true);
    
    this.level.AddScore (this.movableGarbageHitScore);
    this.ShowScorePopupAtCell (cell, this.movableGarbageHitScore);
  }

  /// <summary>
  /// fromGem true means the caller has already handled the gem, so only the cell's coverings are
  /// hit.
  /// </summary>
  private void HitCell(CellData cell, bool fromGem) {
    HitCell(new CellHit(cell, fromGem));
  }

  /// <summary>
  /// Applies one hit to a cell, with the first matching covering absorbing it: a mechanics body
  /// without dirt takes everything; a whirl or ivy spares the gem; a fetter is removed and the cell
  /// queued for a match check; dirt absorbs the gem hit; quicksand, block or chest are hit along
  /// with the gem; a shell may transform. Then the gem is hit if still allowed. Returns true when
  /// the hit was absorbed.
  /// </summary>
  private bool HitCell(CellHit cellHit) { 
    bool hit = false;
    CellData cell = cellHit.cell;

    if (cell.isMechanicsBody && !cell.HasDirt) {
      return true;
    }

    bool needHitGem = !cellHit.fromGem;
    bool needUnfetter = cell.hasFetter && !cell.isMechanicsBody;


    if (cell.hasWhirl && !cell.HasDirt) {
      hit = true;
      needHitGem = false;
    } else if (cell.mechanics is IvyMechanics) {
      hit = true;
      needHitGem = false;
      BlowIvyLeg(cell);
    } else if (needUnfetter) {
      AudioManager.instance.Play("unlock_level");
      cell.RemoveFetter ();
      this.cellsLayer.BlowFetter (cell);

      this.level.AddScore (this.fetterHitScore);
      this.ShowScorePopupAtCell (cell, this.fetterHitScore);
      
      this.CheckCellUnlock (cell);
      this.delayedMatchCheck.Add (cell);
      return true;
    } else if (cell.hasQuicksand || cell.HasDirt || cell.chest != null || cell.block != null) {
      if (cell.HasDirt) {
        hit = true;
        needHitGem = false;
      }
      // Garbage is skipped here: in this branch the cell has no fetter, so skipGarbage is true.
      this.HitCellAdjacent (cell, !cell.hasFetter);
    } else if (cell.shell != null) {
      // A shell transforms when the cell holds a line gem, the shell is uncoloured, the hit has no
      // colour, or the hit colour equals the shell colour; a red match beside a blue shell leaves
      // it intact.
      bool needTransformShell = (cell.gem != null && GemLibrary.instance.IsLineItem (cell.gem.libItem)) || (!cell.shell.isColored || cellHit.hitColor == null || cellHit.hitColor == cell.shellColor);
      if (needTransformShell) {
        cell.TransformShell ();
        this.cellsLayer.TransformShell(cell);

        this.level.AddScore (this.shellHitScore);
        this.ShowScorePopupAtCell (cell, this.shellHitScore);
      }
    }

    if (needHitGem) {
      GemData cellGem = cell.gem;
      // Falling (unfixed) and hit-locked gems are not hit; hit locks cover, for example, queued
      // second blasts and gems protected during the other half of a double match.
      if (cellGem != null && cellGem.isFixed && !cellGem.isHitLocked) {
        HitGem (cellGem, cell, true, cellHit.gemBlowScoreCoef, cellHit.hitGemAsSimple, cellHit.isMatchHit);
      }
    }

    if ((this.onHitCellComplete != null)) {
      this.onHitCellComplete (cell);
    }

    return hit;
  }

  /// <summary>
  /// Dispatches a gem hit by gem type. hitAsSimple overrides all special behaviour; simple, movable
  /// garbage and antiline garbage gems are removed plainly; special gems start their own effects.
  /// The sound name uses matchChainCounter passed through MathHelper.Limit with bounds 1 and 8.
  /// </summary>
  private void HitGem(GemData gem, CellData cell, bool fromCell, float blowScoreCoef = 0f, bool hitAsSimple = false, bool isMatchHit = false) {
    AudioManager.instance.Play("gem_expl_" + MathHelper.Limit(matchChainCounter, 1, 8));

    GemLibItem gemLibItem = gem.libItem;
    if (hitAsSimple) {
      this.HitSimpleGem (gem, cell, fromCell, blowScoreCoef);
    } else if (GemLibrary.instance.IsSimpleItem (gemLibItem)) {
      this.HitSimpleGem (gem, cell, fromCell, blowScoreCoef);
    } else if (GemLibrary.instance.IsLineItem (gemLibItem)) {
      this.HitLineGem (gem, cell, fromCell, blowScoreCoef);
    } else if (GemLibrary.instance.IsBombItem (gemLibItem)) {
      this.HitBombGem (gem, cell, fromCell, false, blowScoreCoef);
    } else if (GemLibrary.instance.IsSecondaryBombItem (gemLibItem)) {
      this.HitBombGem (gem, cell, fromCell, true, blowScoreCoef);
    } else if (GemLibrary.instance.IsColorBombItem (gemLibItem)) {
      // A colour bomb hit by a blast picks a colour present on the board; with none it is just
      // removed.
      ColorLibItem blowColor = this.GetColorToBlow ();
      if (blowColor != null) {
        this.HitColorBombGem (gem, cell, fromCell, blowColor, false);
      } else {
        this.HitSimpleGem (gem, cell, fromCell);
      }
    } else if (GemLibrary.instance.IsClewItem (gemLibItem)) {
      this.HitClewGem (gem, cell, fromCell);
    } else if (GemLibrary.instance.IsMovableGarbageItem (gemLibItem)) {
			this.HitSimpleGem (gem, cell, fromCell, blowScoreCoef);
    } else if (GemLibrary.instance.IsSnitchItem (gemLibItem)) {
      this.HitSnitchGem (gem, cell, fromCell, blowScoreCoef);
    } else if (GemLibrary.instance.IsAntilineGarbageItem (gemLibItem)) {
      this.HitSimpleGem (gem, cell, fromCell, blowScoreCoef);
    } else if (GemLibrary.instance.IsBirdItem (gemLibItem)) {
      this.HitBirdGem (gem, cell, fromCell, blowScoreCoef);
    } else if (GemLibrary.instance.IsTimerBombItem (gemLibItem)) {
      this.HitTimerBombGem (gem, cell, fromCell, blowScoreCoef);
    } else if (GemLibrary.instance.IsCatBombItem (gemLibItem)) {
      this.ProcessWideCrossComboEffect (cell, cell);
    } else if (GemLibrary.instance.IsBubbleItem (gemLibItem)) {
      this.HitBubbleGem (gem, isMatchHit);
    } else if (GemLibrary.instance.IsFishItem (gemLibItem)) {
      this.HitFishGem (gem, cell, fromCell);
    }
  }

  /// <summary>
  /// Returns a random colour among fixed colour gems. Each gem adds its own colour, so colours are
  /// weighted by count: 6 red and 2 blue gems give red three chances in four. HitGem treats a null
  /// result as no colour.
  /// </summary>
  private ColorLibItem GetColorToBlow() {
    List<ColorLibItem> colors = new List<ColorLibItem>();

    int rowCount = this.level.cells.rowCount;
    int colCount = this.level.cells.colCount;
    CellData[] [] cellMap = this.level.cells.matrix;
    for (int row = 0; row < rowCount; row++) {
      CellData[] line = cellMap [row];
      for (int col = 0; col < colCount; col++) {
        CellData cell = line [col];
        if (!cell.enabled) {
          continue;
        }

        GemData gem = cell.gem;
        if (gem != null && gem.isFixed && gem.libItem.isColored) {
          colors.Add (gem.color);
        }
      }
    }

    return colors.GetRandomElement ();
  }

  /// <summary>
  /// Line gem blast: collects its column or row in both directions, locking each cell, with
  /// antiline garbage stopping a ray after itself; destroys the line gem; hits cells outward at
  /// LINE_HIT_WAVE_SPEED × distance + 0.1 s; and unlocks after the longest delay plus
  /// BLOW_ANIM_TIMEOUT.
  /// </summary>
  private void HitLineGem(GemData mainGem, CellData mainCell, bool fromCell, float blowScoreCoef = 0f) {
    this.AddInteractionLock();

    bool vertical = mainGem.isVertical;

    List<CellData> involvedCells = new List<CellData> ();

    Action OnLineBlowAnimDone =
      () => {
        foreach (CellData cell in involvedCells) {
          cell.lockCount--;
          this.CheckCellUnlock (cell);
        }
        this.RemoveInteractionLock();
      }
    ;

    if (vertical) {
      CellData cell = mainCell;

      while (cell != null) {
        if (cell.enabled && !cell.hasTornado) {
          cell.lockCount++;
          involvedCells.Add (cell);
        }
        if (cell.hasAntilineGarbageGem) {
          break;
        }
        cell = cell.bottomCell;
      }

      cell = mainCell.topCell;

      while (cell != null) {
        if (cell.enabled && !cell.hasTornado) {
          cell.lockCount++;
          involvedCells.Add (cell);
        }
        if (cell.hasAntilineGarbageGem) {
          break;
        }
        cell = cell.topCell;
      }
    } else {
      CellData cell = mainCell;

      while (cell != null) {
        if (cell.enabled && !cell.hasTornado) {
          cell.lockCount++;
          involvedCells.Add (cell);
        }
        if (cell.hasAntilineGarbageGem) {
          break;
        }
        cell = cell.leftCell;
      }

      cell = mainCell.rightCell;
      while (cell != null) {
        if (cell.enabled && !cell.hasTornado) {
          cell.lockCount++;
          involvedCells.Add (cell);
        }
        if (cell.hasAntilineGarbageGem) {
          break;
        }
        cell = cell.rightCell;
      }
    }

    // The line gem is removed at once; its own cell stays in the list and gets a hit after 0.1 s
    // that reaches its coverings.
    this.HitSimpleGem (mainGem, mainCell, fromCell, blowScoreCoef);
    float blowHitDuration = 0;

    involvedCells.Sort((CellData a, CellData b) => {
      int dista = Math.Abs (a.row - mainCell.row) + Math.Abs (a.col - mainCell.col);
      int distb = Math.Abs (b.row - mainCell.row) + Math.Abs (b.col - mainCell.col);
      return dista - distb;
    });

    foreach (CellData cell in involvedCells) {
      if (cell.hasTornado) {
        continue;
      }

      int dist = Mathf.Abs (cell.row - mainCell.row) + Math.Abs (cell.col - mainCell.col);
      float hitDelay = LINE_HIT_WAVE_SPEED * dist + 0.1f;
      if (hitDelay > blowHitDuration) {
        blowHitDuration = hitDelay;
      }
      this.Invoke<CellData, float> (hitDelay, this.HitCellByFX, cell, this.lineHitScoreCoef);
    }

    this.Invoke (blowHitDuration + BLOW_ANIM_TIMEOUT, OnLineBlowAnimDone);
    this.gemsLayer.BlowLine (mainCell, vertical);
  }

  /// <summary>
  /// Bomb blast over the square of radius blowRadius clipped to the board, skipping tornado and
  /// disabled cells. A primary bomb turns into a secondary bomb, hit-locked and queued, so it
  /// blasts twice; a secondary bomb is destroyed and its own cell skipped. Cells are hit outward at
  /// LINE_HIT_WAVE_SPEED × distance with no per-gem score.
  /// </summary>
  private void HitBombGem(GemData mainGem, CellData mainCell, bool fromCell, bool isSeondary, float blowScoreCoef = 0f) {
    this.AddInteractionLock();

    int rowCount = this.level.cells.rowCount;
    int colCount = this.level.cells.colCount;
    CellData[] [] cellMap = this.level.cells.matrix;

    int blowRadius = mainGem.blowRadius;
    List<CellData> involvedCells = new List<CellData> ();

    Action OnBlowAnimDone =
      () => {
        foreach (CellData cell in involvedCells) {
          cell.lockCount--;
          this.CheckCellUnlock (cell);
        }
        this.RemoveInteractionLock();
      }
    ;

    for (int dy = -blowRadius; dy <= blowRadius; dy++) {
      int row = mainCell.row + dy;
      if (row < 0 || row >= rowCount) {
        continue;
      }

      CellData[] line = cellMap [row];

      for (int dx = -blowRadius; dx <= blowRadius; dx++) {
        int col = mainCell.col + dx;
        if (col < 0 || col >= colCount) {
          continue;
        }

        CellData cell = line [col];
        if (cell.hasTornado) {
          continue;
        }
        if (cell.enabled) {
          cell.lockCount++;
          involvedCells.Add (cell);
        }
      }
    }

    if (isSeondary) {
      this.HitSimpleGem (mainGem, mainCell, fromCell);
    } else {
      this.TransformGem(mainGem, GemLibrary.instance.secondaryBombItem);
      mainGem.AddHitLock ();
      this.sheduledSecondaryBombGems.Add (mainGem);
    }

    AudioManager.instance.Play("gem_exp_3_x_3");
    float blowHitDuration = 0f;

    involvedCells.Sort((CellData a, CellData b) => {
      int dista = Math.Abs (a.row - mainCell.row) + Math.Abs (a.col - mainCell.col);
      int distb = Math.Abs (b.row - mainCell.row) + Math.Abs (b.col - mainCell.col);
      return dista - distb;
    });

    foreach (CellData cell in involvedCells) {
      if (cell == mainCell && isSeondary) {
        continue;
      }

      int dist = Mathf.Abs (cell.row - mainCell.row) + Math.Abs (cell.col - mainCell.col);
      float hitDelay = LINE_HIT_WAVE_SPEED * dist;
      if (hitDelay > blowHitDuration) {
        blowHitDuration = hitDelay;
      }
      this.Invoke<CellData, float> (hitDelay, this.HitCellByFX, cell, 0f);
    }

    // The score counts the full square regardless of clipping: radius 1 gives 9 × simpleGemPoints
    // × bombHitScoreCoef, radius 2 gives 25 ×.
    int blowCellsCount = (1 + 2 * blowRadius) * (1 + 2 * blowRadius);
    int score = (int)(this.bombHitScoreCoef * (blowCellsCount * this.simpleGemPoints));

    this.level.AddScore (score);

    if (blowRadius > 1) {
      this.gemsLayer.BlowBigBomb (mainCell);
    } else {
      this.gemsLayer.BlowBomb (mainCell);
    }

    this.ShowScorePopupAtCell (mainCell, score);
    this.Invoke (blowHitDuration + BLOW_ANIM_TIMEOUT, OnBlowAnimDone);
  }

  /// <summary>
  /// Clew blast: picks up to Controls.blowClewCount distinct random fixed gems of the clew's
  /// colour, excluding the releasing match's cells and tornado cells, destroys the clew, and sends
  /// one blast to each target.
  /// </summary>
  private void HitClewGem(GemData mainGem, CellData mainCell, bool fromCell) {
    float hitScoreCoef = Controls.instance.clewHitScoreCoef;
    this.AddInteractionLock("HitClewGem");
    ColorLibItem blowColor = mainGem.color;

    int blowCount = Controls.instance.blowClewCount;

    int rowCount = this.level.cells.rowCount;
    int colCount = this.level.cells.colCount;
    CellData[] [] cellMap = this.level.cells.matrix;

    List<CellData> cellDatas = new List<CellData> ();
    for (int row = 0; row < rowCount; row++) {
      CellData[] line = cellMap [row];
      for (int col = 0; col < colCount; col++) {
        CellData cell = line [col];
        // ignores cells of the match that released the clew
        if (!cell.enabled || clewIgnoredCells.IndexOf(cell) >= 0) {
          continue;
        }

        GemData gem = cell.gem;
        if (gem != null && gem.isFixed && gem.libItem.isColored && gem.color == blowColor && !cell.hasTornado) {
          cellDatas.Add (cell);
        }
      }
    }

    int cellCounts = cellDatas.Count;
    List<CellData> involvedCells = new List<CellData> ();

    int k = 0;
    // Random draws repeat until k distinct cells are chosen; k is capped by both the candidate
    // count and blowCount, so 5 candidates with blowCount 3 yield 3 targets.
    while (k < cellCounts && k < blowCount) {

      CellData cellData = cellDatas.GetRandomElement();
      if (involvedCells.IndexOf (cellData) >= 0) {
        continue;
      }

      k++;
      involvedCells.Add (cellData);
      cellData.lockCount++;
    }

    involvedCells.Add (mainCell);
    mainCell.lockCount++;

    this.HitSimpleGem (mainGem, mainCell, fromCell, hitScoreCoef);

    int blastCount = 1;

    Action OnBlowAnimDone =
      () => {
        foreach (CellData cell in involvedCells) {
          cell.lockCount--;
          this.CheckCellUnlock (cell);
        }
        clewIgnoredCells.Clear();
        this.RemoveInteractionLock();
      }
    ;


    Action CheckBlastCount =
      () => {
        if (blastCount == 0) {
          OnBlowAnimDone ();
        }
      }
    ;

    // Targets are hit through HitCell; when a whirl absorbed the hit, the whirl manager receives
    // the same hit.
    Action<CellData> HitCell =
      (cell) => {
        
        CellHit cellHit = new CellHit(cell, false)
        {
          gemBlowScoreCoef = hitScoreCoef
        };
        
        bool hit = this.HitCell(cellHit);
        
        if (hit && cell.hasWhirl && !cell.HasDirt) {
          this.HitCellByFX(cellHit);
        }

        blastCount--;
        CheckBlastCount ();
      }
    ;

    involvedCells.Sort((CellData a, CellData b) => {
      return (int)(CellData.GetNormalDistance(mainCell, a) - CellData.GetNormalDistance(mainCell, b));
    });

    foreach (CellData cell in involvedCells) {
      if (cell == mainCell) {
        continue;
      }

      blastCount++;

      this.gemsLayer.ShowClewBlast (mainCell, blowColor, cell, HitCell);
    }

    blastCount--;
    CheckBlastCount ();
  }

  /// <summary>
  /// True when no asynchronous step is pending.
  /// </summary>
  public bool interactionAllowed {
    get {
      return this.interactionLockCount == 0;
    }
  }

  /// <summary>
  /// Destroys a gem at once: empties the cell, notifies the level of a snitch, credits its colour,
  /// removes model and view, scores blowScoreCoef × simpleGemPoints when the coefficient is
  /// positive (1.5 × 20 = 30), and adds extra time if the gem carried it and time remains. The cell
  /// stays locked for BLOW_ANIM_TIMEOUT. Unless fromCell, the cell's coverings are hit too.
  /// </summary>
  private void HitSimpleGem(GemData gem, CellData cell, bool fromCell, float blowScoreCoef = 0f) {
    Action OnBlowAnimDone =
      () => {
        cell.lockCount--;
        this.CheckCellUnlock (cell);
        this.RemoveInteractionLock();
      }
    ;

    this.AddInteractionLock();
    cell.lockCount++;

    cell.gem = null;
    // No fall speed is passed on to the next gem generated into this cell.
    cell.lastGemFallSpeed = 0;

    int timeBonus = gem.containsExtraTime ? Controls.instance.extraTimeBonus : 0;

    if (GemLibrary.instance.IsSnitchItem (gem.libItem)) {
      this.level.NotifySnitchIsDestroyed (gem);
    }

    if (gem.libItem.isColored) {
      this.level.IncrementColorCollection (gem.color);
    }

    this.level.gems.RemoveGem (gem);
    this.gemsLayer.BlowGem (gem);
    gem.Cleanup ();

    if (blowScoreCoef > 0f) {
      int score = (int)(blowScoreCoef * this.simpleGemPoints);
      this.level.AddScore (score);
      this.ShowScorePopupAtCell (cell, score);
    }

    int curTimestamp = PFExtension.GetTimestamp ();
    if (timeBonus > 0 && this.level.GetLeftTime (curTimestamp) > 0) {
      this.level.ForcedAddTime (timeBonus);
    }

    this.Invoke (BLOW_ANIM_TIMEOUT, OnBlowAnimDone);
    if (!fromCell) {
      HitCell (cell, true);
    }
  }

  /// <summary>
  /// Bird gems fly away instead of exploding; the cell stays locked for 0.4 s and no colour is
  /// credited.
  /// </summary>
  private void HitBirdGem(GemData gem, CellData cell, bool fromCell, float blowScoreCoef = 0f) {
    Action OnBlowAnimDone =
      () => {
        cell.lockCount--;
        this.CheckCellUnlock (cell);
        this.RemoveInteractionLock();
      }
    ;

    this.AddInteractionLock();
    cell.lockCount++;

    cell.gem = null;
    cell.lastGemFallSpeed = 0;

    this.level.RemoveBirdGem (gem);
    this.gemsLayer.BirdFly (gem);
    gem.Cleanup ();

    if (blowScoreCoef > 0f) {
      int score = (int)(blowScoreCoef * this.simpleGemPoints);
      this.level.AddScore (score);
      this.ShowScorePopupAtCell (cell, score);
    }

    this.Invoke (0.4f, OnBlowAnimDone);
    if (!fromCell) {
      HitCell (cell, true);
    }
  }

  /// <summary>
  /// Destroys a timer bomb: credits its colour, notifies the level, and queues the gem to be
  /// generated again. The score popup uses the bomb's colour captured before removal.
  /// </summary>
  private void HitTimerBombGem(GemData gem, CellData cell, bool fromCell, float blowScoreCoef = 0f) {
    this.AddInteractionLock();
    cell.lockCount++;

    cell.gem = null;
    cell.lastGemFallSpeed = 0;

    ColorLibItem blowColor = gem.color;
    if (gem.libItem.isColored) {
      this.level.IncrementColorCollection (gem.color);
    }

    this.level.notifyTimerBombIsDestroyed();
    this.level.gems.RemoveGem (gem);
    this.gemsLayer.BlowGem (gem);

    this.level.PushTimerBombForGeneration(gem);

    if (blowScoreCoef > 0f) {
      int score = (int)(blowScoreCoef * this.simpleGemPoints);
      this.level.AddScore (score);
      this.ShowScorePopupAtCell (cell, score, blowColor.id);
    }

    Action OnBlowAnimDone =
      () => {
        cell.lockCount--;
        this.CheckCellUnlock (cell);
        this.RemoveInteractionLock();
      }
    ;

    if (!fromCell) {
      HitCell (cell, true);
    }
    this.Invoke (0.4f, OnBlowAnimDone);
  }

  /// <summary>
  /// Feeds a fish gem to the cat chosen by HungryCatManager: scores the fish's library points,
  /// credits its colour and locks the cell for BLOW_ANIM_TIMEOUT.
  /// </summary>
  private void HitFishGem(GemData gem, CellData cell, bool fromCell) {
    this.AddInteractionLock();

    HungryCatData catData = HungryCatManager.Instance.GetHungryCat();
    int score = gem.libItem.points;
    ColorLibItem blowColor = gem.color;
    cell.lockCount++;

    cell.gem = null;
    cell.lastGemFallSpeed = 0;

    this.level.IncrementColorCollection(blowColor);

    this.level.RemoveFishGem(gem);
		this.gemsLayer.FeedCatByFish (gem, catData);
    gem.Cleanup();

    HungryCatManager.Instance.FeedCat(catData);
    this.level.AddScore (score);
		this.ShowScorePopupAtCell(cell, score, blowColor.id);

    Action OnBlowAnimDone =
      () => {
        cell.lockCount--;
        this.CheckCellUnlock (cell);
        this.RemoveInteractionLock();
      }
    ;

    this.Invoke (BLOW_ANIM_TIMEOUT, OnBlowAnimDone);
    if (!fromCell) {
      HitCell(cell, true);
    }
  }

  /// <summary>
  /// Destroys a snitch: ends its eating state, cleans its view state, notifies the level, then
  /// removes it like a simple gem with score, extra time and a BLOW_ANIM_TIMEOUT lock.
  /// </summary>
  private void HitSnitchGem(GemData gem, CellData cell, bool fromCell, float blowScoreCoef = 0f) {
    this.AddInteractionLock("_hitSnitchGem");

    cell.lockCount++;

    cell.gem = null;
    cell.lastGemFallSpeed = 0;
    ColorLibItem blowColor = gem.color;

    gem.isEating = false;

    int timeBonus = gem.containsExtraTime ? Controls.instance.extraTimeBonus : 0;

    if (gem.libItem != null &&  gem.libItem.isColored) {
      this.level.IncrementColorCollection (gem.color);
    }

    GemView gemView = GemsLayer.gemViews [gem];
    gemView.State.Cleanup ();

    this.level.NotifySnitchIsDestroyed (gem);
    this.level.gems.RemoveGem (gem);
    this.gemsLayer.BlowGem (gem);
    gem.Cleanup();

    if (blowScoreCoef > 0f) {
      int score = (int)(blowScoreCoef * this.simpleGemPoints);
      this.level.AddScore (score);
      this.ShowScorePopupAtCell (cell, score, blowColor.id);
    }

    int curTimestamp = PFExtension.GetTimestamp ();
    if (timeBonus > 0 && this.level.GetLeftTime (curTimestamp) > 0) {
      this.level.ForcedAddTime (timeBonus);
    }

    Action OnBlowAnimDone =
      () => {
        cell.lockCount--;
        this.CheckCellUnlock (cell);
        this.RemoveInteractionLock("_hitSnitchGem");
      }
    ;

    this.Invoke (BLOW_ANIM_TIMEOUT, OnBlowAnimDone);
    if (!fromCell) {
      HitCell (cell, true);
    }
  }

  /// <summary>
  /// Bubbles are not removed here; the bubble controller decides what a hit does, given whether it
  /// came from a match.
  /// </summary>
  private void HitBubbleGem(GemData gem, bool isMatchHit) {
    if (gem.bubbleController != null) {
      gem.bubbleController.Hit(isMatchHit);
    }
  }

  /// <summary>
  /// Refills and falls resume once a mechanics body frees the cell.
  /// </summary>
  public void BlowMechanicsBody(CellData cell) {
    this.CheckCellUnlock(cell);
  }

  /// <summary>
  /// Places the timer bomb explosion effect under targetDisplayObject, offset from the panel
  /// position and size, and hides the bomb's view until restoreTimerBombsAfterExplosion shows it
  /// again.
  /// </summary>
  public void animateTimerBombExplosion(GemData targetGem, GameObject targetDisplayObject, System.Action callback) {
    GameObject explosion = GameObject.Instantiate(ContentHelper.instance.specialEffect.timerBomb);
    explosion.transform.parent = targetDisplayObject.transform;
    GemView gemView = GemsLayer.gemViews[targetGem];
    explosion.transform.localPosition = new Vector3(PlayPanel.playPanelPos.x + this.width / 2 - 75, PlayPanel.playPanelPos.y + this.height / 2 - 87.5f);
    gemView.gameObject.SetActive(false);
  }

  /// <summary>
  /// Refreshes each timer bomb's countdown display through its view state.
  /// </summary>
  public void updateTimerBombs(List<GemData> timerBombs) {
    foreach (GemData timerBomb in timerBombs) {
      GemView gemView = GemsLayer.gemViews[timerBomb];
      TimerBombViewState gemViewState = gemView.State as TimerBombViewState;
      gemViewState.updateTimer();
    }
  }

  public void restoreTimerBombsAfterExplosion(List<GemData> timerBombs) {
    foreach (GemData timerBomb in timerBombs) {
      if (timerBomb.isExploaded) {
        timerBomb.isExploaded = false;
        GemView gemView = GemsLayer.gemViews[timerBomb];
        gemView.gameObject.SetActive(true);
      }
    }
  }

  /// <summary>
  /// Leaves a timer bomb one turn before it explodes; gems whose view state is not a timer bomb
  /// state are left alone.
  /// </summary>
  public void RemoveBombTimerTurns(CellData cellData)
  {
    if (cellData != null && cellData.gem != null) {
      GemView gemView = GemsLayer.gemViews[cellData.gem];
      TimerBombViewState gemViewState = gemView.State as TimerBombViewState;

      if (gemViewState != null) {
        cellData.gem.turnsTillExplosion = 1;
        gemViewState.updateTimer();
      }
    }
  }
  
  public void RemoveBombTimerTurnsFromSelectedCell()
  {
    RemoveBombTimerTurns(selectedCell);
  }

  /// <summary>
  /// Starts the timer bomb losing flow when a bomb has expired; loseByTimerBomb is true only during
  /// that call.
  /// </summary>
  public void CheckNeedBuyTimerBombBoost() {
    if (this.level.hasExpiredTimerBombs()) {
      this.loseByTimerBomb = true;
      this.TryBuyTimerBombBoost(PFExtension.GetTimestamp());
      this.loseByTimerBomb = false;
    }
  }

 

  /// <summary>
  /// Timer bomb losing flow. It marks the extra-moves window as shown and calls PlayDone, plays the
  /// explosion unless one already played, then offers the reload-time boost when the level lists it
  /// among boostAfterLosing, or extra turns or time otherwise. The done callback restores the bombs
  /// and either checks the score goal or restarts the timer when that boost was found, and ends
  /// play when it was not.
  /// </summary>
  private void TryBuyTimerBombBoost(int timeStamp)
  {
    MarketLibItem marketItem = null;
    BoostLibItem boost = null;

    Action tryBuyBoost =
      () =>{
        this.AddInteractionLock();
        this.PlayDone();
        return;
      };

    Action tryCheckScoreGoal =
      () =>
      {
        if (this.level.TestScoreGoalDone())
        {
          this.PlayDone();
        }
        else
        {
          tryBuyBoost();
        }
      };

    Action startTimer = 
      () => {
        if (!this.level.levelLib.restriction.isTurnType) {
          this.level.StartTimer();
        }
      };

    // boost is set while scanning boostAfterLosing, so this branch depends on the level offering
    // the reload-time boost.
    Action done=
      () => {
        if (boost != null)
        {
            if (this.level.CheckOutOfMoves(timeStamp))
            {
                this.restoreTimerBombs(tryCheckScoreGoal);
            }
            else
            {
                this.restoreTimerBombs(startTimer);
            }
        }
        else
        {
          this.PlayDone();
        }
        this.isTimerBombBlowed = false;
      }
    ;
    Action tryShowWindow = 
      () => {

        foreach (int boostId in this.level.levelLib.boostAfterLosing) {
          if (boostId == BoostLibrary.ID_RELOAD_TIME_ON_BOMB) {

                boost = BoostLibrary.instance.GetItem(boostId);

                if (boost != null && boost.isReloadTimeOnBomb) {

                    marketItem = MarketLibrary.instance.GetItemByBoost(boostId);
                }
            }
        }
        
        if (marketItem != null) {

          // With moves or time left, the reload-time boost is offered; when none remain, extra
          // turns or extra time are offered by level type. Time levels stop their timer while the
          // window is open.
          if (this.level.turnLeftCount != 0 || this.level.timeLeft>0) {
            WindowsManager.instance.ShowAdditionalMoves(LevelScene.levelData, boost, done);
            this.isTimerBombBlowed = true;

            if (!this.level.levelLib.restriction.isTurnType) {
              this.level.StopTimer();
            }
          } else {
            if (this.level.levelLib.restriction.isTurnType)
            {
              WindowsManager.instance.ShowAdditionalMoves(LevelScene.levelData, BoostLibrary.instance.GetItem(BoostLibrary.ID_ADDITIONAL_TURNS_AFTER_LOSE), done);
            } else
            {
              WindowsManager.instance.ShowAdditionalMoves(LevelScene.levelData, BoostLibrary.instance.GetItem(BoostLibrary.ID_ADDITIONAL_TIME_AFTER_LOSE), done);
            }

            this.isTimerBombBlowed = true; 

            if (!this.level.levelLib.restriction.isTurnType) 
            {
              this.level.StopTimer();
            }
          }
        } else {
          LevelScene.additionalMovesShowed = false;
          this.PlayDone();
        }
        this.RemoveInteractionLock();
      }
    ;

    LevelScene.additionalMovesShowed = true;
    this.PlayDone();
         
    if (this.isTimerBombBlowed) {
      tryShowWindow();
    } else {
      this.gemsLayer.BlowTimerBomb(tryShowWindow);
    }
  }

  /// <summary>
  /// Takes an interaction lock and marks the first expired timer bomb as exploded.
  /// </summary>
  public void BlowTimerBomb(System.Action callback) {
    this.AddInteractionLock();
    GemData timerBomb = this.level.getAnyExpiredTimerBomb();
    if (timerBomb != null)
    {
      timerBomb.isExploaded = true;
    }
  }

  /// <summary>
  /// Restores timer bombs in the model, shows their views again, refreshes their counters and then
  /// calls callback.
  /// </summary>
  public void restoreTimerBombs(System.Action callback) {
    this.level.restoreTimerBombs();
    this.restoreTimerBombsAfterExplosion(this.level.TimerBombs);
    this.updateTimerBombs(this.level.TimerBombs);
    if (callback != null) {
      callback();
    }
  }

  /// <summary>
  /// Portal drop callback: gems passing a colour converter portal change colour.
  /// </summary>
  private void ProcessPortalColorConvertion (CellData cell) {
    if (cell.hasPortalColorConverter) {
      this.ChangeCellColorToRandom (cell);
    }
  }

  /// <summary>
  /// Recolours a cell's gem to a random level colour other than its current one; with level colours
  /// 1, 2, 3 and current 2 the result is 1 or 3. Uncoloured gems, secondary bombs, timer bombs and
  /// birds (unless withBirds) keep their colour. The bubble controller is read before the change
  /// and passed to the view.
  /// </summary>
  private void ChangeCellColorToRandom(CellData cell, bool withBirds = false) {
    if (cell == null || cell.gem == null) {
      return;
    }

    GemData gem = cell.gem;
    BubbleController bubbleController = cell.gem.bubbleController;

    if (!gem.libItem.isColored || (GemLibrary.instance.IsBirdItem (gem.libItem) && !withBirds) || GemLibrary.instance.IsSecondaryBombItem (gem.libItem) || GemLibrary.instance.IsTimerBombItem (gem.libItem)) {
      return;
    }

    List<int> availableColors = new List<int>();
    foreach (int color in this.level.levelLib.colors) {
      if (color != cell.gem.color.id) {
        availableColors.Add (color);
      }
    }

    cell.gem.ChangeColor(ColorLibrary.instance.GetItem(availableColors.GetRandomElement()));
    this.gemsLayer.TransformColor(gem, cell.gem, bubbleController);
  }

  /// <summary>
  /// Fills an empty, unlocked, unobstructed cell. A generator creates a new gem above the cell;
  /// otherwise the nearest gem above (possibly through portals) falls in, or failing that the gem
  /// of a random upper diagonal neighbour. The filled cell is locked and its gem dropped, and
  /// OnDropAnimDone continues the fall. A source cell stays locked for a random 0.02–0.05 s, after
  /// which CheckCellUnlock refills it in turn.
  /// </summary>
  public void ProcessCellFillIn(CellData cell) {
    Action<CellData> DelayUnlockCell =
      (targetCell) => {
        targetCell.lockCount--;
        this.CheckCellUnlock (targetCell);
        this.RemoveInteractionLock();
      }
    ;

    Func<CellData, bool> TestFallDiagonalCell =
      (c) => {
        return c != null && c.enabled && c.lockCount == 0 && c.IsAllowsDiagonalFallOut ()
          && c.gem != null && c.gem.isFixed && !c.gem.isCellLocked;
      };

    if (cell.lockCount > 0 || cell.gem != null || cell.block != null || cell.hasQuicksand || 
      cell.HasDirt || cell.chest != null || cell.hasTornado)  {
      return;
    }

    GemData newGem = null;
    CellData sourceCell = null;
    GemData sourceGem = null;

    if (cell.hasGenerator) {
      newGem = this.level.GenerateNewGem ();
      // The new gem starts at the speed the last gem left this cell with, so a column keeps
      // flowing.
      newGem.fallSpeed = cell.lastGemFallSpeed;
      this.level.gems.AddGem(newGem);
      this.gemsLayer.AddGem(newGem, cell.row - 1, cell.col);
      // After the win, every generated gem uses up the budget that TryProcessCellMatch checks to
      // stop matching.
      if (generatorGemBound && level.IsAllStars())
      {
        colOfGenerateGemsAfrerWin--;
      }
    } else if (cell.row >= 0) {
      sourceCell = this.FindUpperSourceCellForFallOut (cell);
      if (sourceCell != null) {
        if (sourceCell.lockCount == 0) {
          sourceGem = sourceCell.gem;
          if (sourceGem != null && sourceGem.isFixed && !sourceGem.isCellLocked) {
            newGem = sourceGem;
            sourceCell.gem = null;
            sourceCell.lockCount++;
            this.AddInteractionLock();
            
            float time = UnityEngine.Random.Range(PlayPanel.MIN_TEMP_FILLNESS_TIME, PlayPanel.MAX_TEMP_FILLNESS_TIME);
            this.Invoke<CellData>(time, DelayUnlockCell, sourceCell);
          }
        }
      }

      if ((newGem == null) && this.level.cells.IsAllowsFallInDiagonal (cell)) {
        // A diagonal fill is not taken while the cell above is locked and still holds a gem,
        // because that gem will fall straight in.
        if (sourceCell == null || sourceCell.lockCount <= 0 || sourceCell.gem == null) {
          List<CellData> diagonalCandidates = new List<CellData> ();
          CellData candidate = cell.topLeftCell;
          if (TestFallDiagonalCell (candidate)) {
            diagonalCandidates.Add (candidate);
          }
          candidate = cell.topRightCell;
          if (TestFallDiagonalCell (candidate)) {
            diagonalCandidates.Add (candidate);
          }

          CellData source = diagonalCandidates.GetRandomElement ();
          if (source != null) {
            newGem = source.gem;
            source.gem = null;
            source.lockCount++;
            this.AddInteractionLock();

            float time = UnityEngine.Random.Range(PlayPanel.MIN_TEMP_FILLNESS_TIME, PlayPanel.MAX_TEMP_FILLNESS_TIME);
            this.Invoke<CellData>(time, DelayUnlockCell, source);
          }
        }
      }
    }

    if (newGem != null) {
      newGem.isFixed = false;

      cell.gem = newGem;
      newGem.cell = cell;
      cell.lockCount++;
      this.AddInteractionLock();

      // The portal animation is used only for a vertical fall whose source was reached through a
      // portal.
      if  (this.gemsLayer.IsEnablePortal (cell) && cell.hasPortal && sourceCell != null && sourceGem != null) {
        this.gemsLayer.DropPortalGem (sourceCell, cell, this.ProcessPortalColorConvertion, this.OnDropAnimDone, cell);
      } else {
        this.gemsLayer.DropDownGem(cell, this.OnDropAnimDone, cell);
      }

      if (cell.hasGenerator && bubblesManager != null) {
        bubblesManager.GenerateBubble(cell);
      }
    }

    if (this.onHitCellComplete != null) {
      this.onHitCellComplete (cell);
    }
  }

  /// <summary>
  /// Continues a gem's fall when its drop animation ends: straight down when the next fall-in cell
  /// is free, else diagonally, else it lands. Each hop moves the cell lock and an interaction lock
  /// to the destination and releases the old ones, so the totals stay constant until the gem lands.
  /// A guidable gem arriving on a rune receiver is carried out instead of landing.
  /// </summary>
  private void OnDropAnimDone(CellData cell) {
    // The gem left during the animation, so only the locks are released.
    if (cell.gem == null) {
      cell.lockCount--;
      this.CheckCellUnlock (cell);
      this.RemoveInteractionLock("_processCellFillIn and drop done");
      return;
    }

    this.AddInteractionLock();
    this.RemoveInteractionLock();

    if (cell.IsAllowsVerticalFallOut ()) {
      CellData dest = this.FindLowerDestCellForFillIn (cell);
      if (dest != null && dest.lockCount == 0 && dest.gem == null) {
        cell.lockCount--;

        dest.gem = cell.gem;
        dest.gem.cell = dest;

        // The speed is stored on the vacated cell for the next gem generated into it.
        cell.lastGemFallSpeed = cell.gem.fallSpeed;
        cell.gem = null;
        dest.lockCount++;
        this.AddInteractionLock();

        if (this.gemsLayer.IsEnablePortal (cell) && cell.hasPortal) {
          this.gemsLayer.DropPortalGem(cell, dest, this.ProcessPortalColorConvertion, this.OnDropAnimDone, dest);
        } else {
          this.gemsLayer.DropDownGem(dest, this.OnDropAnimDone, dest);
        }
        // The vacated cell, now unlocked and empty, pulls the next gem from above.
        this.CheckCellUnlock (cell);
        this.RemoveInteractionLock();
        return;
      }
    }

    if (cell.IsAllowsDiagonalFallOut ()) {
      if (cell.row + 1 < this.level.cells.rowCount) {
        List<CellData> diagonalCandidates = new List<CellData>();
        CellData candidate = cell.bottomLeftCell;
        if (candidate != null && candidate.enabled && candidate.gem == null
          && candidate.lockCount == 0 && this.level.cells.IsAllowsFallInDiagonal(candidate)) {
          diagonalCandidates.Add (candidate);
        }
        candidate = cell.bottomRightCell;
        if (candidate != null && candidate.enabled && candidate.gem == null 
          && candidate.lockCount == 0 && this.level.cells.IsAllowsFallInDiagonal(candidate)) {
          diagonalCandidates.Add (candidate);
        }
        CellData dest = diagonalCandidates.GetRandomElement();
        if (dest != null) {
          cell.lockCount--;

          dest.gem = cell.gem;
          dest.gem.cell = dest;

          cell.lastGemFallSpeed = cell.gem.fallSpeed;
          cell.gem = null;
          dest.lockCount++;
          this.AddInteractionLock();


          this.gemsLayer.DropDownGem(dest, this.OnDropAnimDone, dest);
          this.CheckCellUnlock (cell);
          this.RemoveInteractionLock();
          return;
        }
      }
    }

    if (cell.gem.libItem.isGuidable && cell.hasRuneReceiver) {
      cell.lockCount--;
      this.CarryOutRuneFromCell(cell);
      this.RemoveInteractionLock();
      return;
    }

    // Landing: the gem is fixed, stopped and unlocked, then matched; it bounces only when no match
    // started.
    cell.gem.isFixed = true;
    float speed = cell.gem.fallSpeed;
    cell.gem.fallSpeed = 0;
    cell.lastGemFallSpeed = 0;

    this.gemsLayer.LandGem (cell.gem);
    AudioManager.instance.Play ("gem_fall");
    cell.lockCount--;
    if (!this.TryProcessCellMatch (cell.gem, cell)) {
      this.gemsLayer.BounceGem (cell.gem, speed);
    }

    this.RemoveInteractionLock();
  }

  /// <summary>
  /// Matches a gem that has just landed or was queued. The fixed match (settled, unlocked gems
  /// only) decides the shape and may move the main cell to a better-placed gem; the mixed match
  /// also counts falling gems. If falling gems would make a bigger match, processing waits 1 s and
  /// retries while the gem stays put, holding an interaction lock so the move does not end. A
  /// landed gem completing three while a fourth of its colour is still falling into line waits to
  /// become a line of four.
  /// </summary>
  private bool TryProcessCellMatch(GemData mainGem, CellData mainCell) {
    // After the win, once the generation budget is spent, new landings no longer match.
    if (generatorGemBound && specialWin && colOfGenerateGemsAfrerWin < 0) {
      return false;
    }

    Action OnRetryMatch =
      () => {
        if (mainCell.gem == mainGem && mainGem.isFixed) {
          this.TryProcessCellMatch (mainGem, mainCell);
        }
        this.RemoveInteractionLock();
      }
    ;

    if (mainCell.gem == null && !mainGem.libItem.isColored) {
      return false;
    }

    MatchType matchType;

    // The out overload returns the centre chosen by GetMatchType, which may be a neighbour rather
    // than mainCell.
    mainCell = this.GetMatchType (mainCell, out matchType);
    if (matchType == null) {
      return false;
    }

    MatchType mixedMatchType = this.GetMatchType (mainCell, false);
    if (mixedMatchType == null) {
      return false;
    }

    if (matchType.size >= mixedMatchType.size) {
      List<CellData> matchedCells = this.GetMatchedCells (mainCell);
      this.ProcessCellMatch (mainGem, mainCell, matchType, matchedCells);

      return true;
    } else { 
      this.AddInteractionLock();
      this.Invoke (1f, OnRetryMatch);
    }

    return false;
  }

  /// <summary>
  /// Finds the cell whose gem should fall into target. A portal output starts at its linked portal
  /// cell when gemsLayer allows that portal, else at the cell above. Walking up, the first enabled
  /// cell that allows vertical fall out is returned; disabled cells that allow it are passed over
  /// as gaps, and a blocking cell ends the search. A non-portal target never pulls through a portal
  /// input.
  /// </summary>
  private CellData FindUpperSourceCellForFallOut(CellData target) {
    CellData candidate;
    if (target.hasPortal && !target.hasPortalInput && target.topPortalCell != null) {
      candidate = target.topPortalCell;
    } else {
      candidate = target.topCell;
    }
    if (candidate != null && !this.gemsLayer.IsEnablePortal(candidate)) {
      candidate = target.topCell;
    }
    while (candidate != null) {
      if (!target.hasPortal && candidate.hasPortalInput) {
        return null;
      }
      if (candidate.IsAllowsVerticalFallOut ()) {
        if (candidate.enabled) {
          return candidate;
        }
      } else {
        return null;
      }

      if(candidate.hasPortal && !candidate.hasPortalInput) {
        candidate = candidate.topPortalCell;
      } else {
        candidate = candidate.topCell;
      }
    }

    return null;
  }

  /// <summary>
  /// Mirror of the upward search: from a portal input it continues at the linked output, and
  /// returns the first enabled cell below that allows vertical fall in, passing over disabled gaps
  /// and stopping at a blocking cell.
  /// </summary>
  private CellData FindLowerDestCellForFillIn(CellData target) {
    CellData candidate;
    if (target.hasPortal && target.hasPortalInput) {
      candidate = target.bottomPortalCell;
    } else {
      candidate = target.bottomCell;
    }
    while (candidate != null) {
      if (candidate.IsAllowsVerticalFallIn ()) {
        if (candidate.enabled) {
          return candidate;
        }
      } else {
        return null;
      }
      if(candidate.hasPortal && candidate.hasPortalInput) {
        candidate = candidate.bottomPortalCell;
      } else {
        candidate = candidate.bottomCell;
      }
    }

    return null;
  }

  /// <summary>
  /// Starts falls and fills for the cells the level lists as needing a fill on start; also run
  /// after a cancel-turn restore.
  /// </summary>
  private void ProcessFillOnStart() {
    foreach (CellData cellData in this.level.cells.mustBeFillOnStartList) {
      this.CheckCellUnlock (cellData);
    }
  }

  /// <summary>
  /// Entry point after a cell's lock drops; does nothing while the cell is locked. A movable gem
  /// falls straight down or, failing that, diagonally to a random free lower neighbour, starting at
  /// speed 0; the vacated cell is refilled recursively at once and then held for a random 0.02–0.05
  /// s before it is checked again. An empty cell is filled through ProcessCellFillIn.
  /// </summary>
  public void CheckCellUnlock(CellData cell) {
    Action<CellData> DelayUnlockCell =
      (targetCell) => {
        targetCell.lockCount--;
        this.CheckCellUnlock (targetCell);
        this.RemoveInteractionLock();
      }
    ;

    if (cell.lockCount != 0) {
      return;
    }

    GemData gem = cell.gem;
    if (gem != null && !gem.isCellLocked) {
      bool dropDone = false;
      if (cell.IsAllowsVerticalFallOut ()) {
        CellData dest = this.FindLowerDestCellForFillIn (cell);
        if (dest != null && dest.lockCount == 0 && dest.gem == null) {
          dropDone = true;
          dest.gem = cell.gem;
          dest.gem.cell = dest;

          cell.lastGemFallSpeed = 0;
          cell.gem = null;
          dest.lockCount++;
          this.AddInteractionLock();

          if (this.gemsLayer.IsEnablePortal (cell) && cell.hasPortal) {
            this.gemsLayer.DropPortalGem(cell, dest, this.ProcessPortalColorConvertion, this.OnDropAnimDone, dest);
          } else {
            this.gemsLayer.DropDownGem(dest, this.OnDropAnimDone, dest);
          }
          this.CheckCellUnlock(cell);
        }
      }

      if (!dropDone && cell.IsAllowsDiagonalFallOut ()) {
        // A diagonal move needs a row below; candidates must be enabled, empty, unlocked and
        // accept a diagonal fall.
        if (cell.row + 1 < this.level.cells.rowCount) {
          List<CellData> diagonalCandidates = new List<CellData>();
          CellData candidate = cell.bottomLeftCell;
          if (candidate != null && candidate.enabled && candidate.gem == null
            && candidate.lockCount == 0 && this.level.cells.IsAllowsFallInDiagonal(candidate)) {
            diagonalCandidates.Add (candidate);
          }
          candidate = cell.bottomRightCell;
          if (candidate != null && candidate.enabled && candidate.gem == null 
            && candidate.lockCount == 0 && this.level.cells.IsAllowsFallInDiagonal(candidate)) {
            diagonalCandidates.Add (candidate);
          }
          CellData dest = diagonalCandidates.GetRandomElement();
          if (dest != null) {
            dropDone = true;

            dest.gem = cell.gem;
            dest.gem.cell = dest;

            cell.lastGemFallSpeed = 0;
            cell.gem = null;
            dest.lockCount++;
            this.AddInteractionLock();

            this.gemsLayer.DropDownGem(dest, this.OnDropAnimDone, dest);
            this.CheckCellUnlock(cell);
          }
        }
      }

      if (dropDone) {
        cell.lockCount++;
        this.AddInteractionLock();

        float time = UnityEngine.Random.Range(PlayPanel.MIN_TEMP_FILLNESS_TIME, PlayPanel.MAX_TEMP_FILLNESS_TIME);
        this.Invoke<CellData>(time, DelayUnlockCell, cell);
      }
    } else {
      this.ProcessCellFillIn (cell);
    }
  }

  /// <summary>
  /// Instantiates a score popup over the cell, at the panel position plus the cell's column offset,
  /// its negative row offset and 25 units toward the camera.
  /// </summary>
  private void ShowScorePopupAtCell(CellData cell,  int score, int color = 0) {
    ScorePopup scorePopup = (ScorePopup) Instantiate (this.scorePopupPrefab);
    scorePopup.Load (score);
    scorePopup.SetPosition (this.transform.position + new Vector3 (cell.col * PlayPanel.CELL_WIDTH, -cell.row * PlayPanel.CELL_HEIGHT, -25));
  }

  /// <summary>
  /// Hides the selection highlight and forgets the selected cell.
  /// </summary>
  private void KillSelection() {
    if (this.selectedCell != null) {
      this.gemsLayer.VisibleSelection (this.selectedCell.gem, false);
      this.selectedCell = null;
    }
  }

  /// <summary>
  /// Chooses the cell that becomes the special gem and transforms it. When that cell comes from
  /// cellsToHit it is removed there and mainCell is put first, so the list holds every matched cell
  /// except the transformed one. Returns null when no simple gem is available.
  /// </summary>
  private CellData TryTransformGem(CellData mainCell, List<CellData> cellsToHit, GemLibItem targetGemLibItem, bool vertical = false) {
    CellData cellForTransform = this.SelectCellForTransform(mainCell, cellsToHit);

    int index = cellsToHit.IndexOf(cellForTransform);

    if (index >= 0) {
      cellsToHit.RemoveRange(index, 1);
      cellsToHit.Insert(0, mainCell);
    }

    if (cellForTransform != null) {
      this.TransformGem(cellForTransform.gem, targetGemLibItem, vertical);
    }

    return cellForTransform;
  }

  /// <summary>
  /// Changes a gem's type in model and view, adding extra time if the gem carries it and the level
  /// still has time. Logs and does nothing else when either argument is null.
  /// </summary>
  public void TransformGem(GemData gem, GemLibItem targetGemLibItem, bool vertical = false) {
    if (AudioManager.instance != null) {
      AudioManager.instance.Play("special_gem");
    }
    if (gem != null && targetGemLibItem != null) {
      this.level.gems.TransformGem (gem, targetGemLibItem, vertical);
      this.gemsLayer.ShowTransformation (gem);
    }
    else {
      Debug.Log("Gem is " + gem + "targetGemLibItem is " + targetGemLibItem);
      return;
    }

    int timeBonus = gem.containsExtraTime ? Controls.instance.extraTimeBonus : 0;
    int curTimestamp = PFExtension.GetTimestamp ();
    if (timeBonus > 0 && this.level.GetLeftTime (curTimestamp) > 0) {
      this.level.ForcedAddTime (timeBonus);
    }
  }
  
  /// <summary>
  /// Prefers mainCell, else the first simple gem in otherVariants, else null.
  /// </summary>
  private CellData SelectCellForTransform(CellData mainCell, List<CellData> otherVariants) {
    Func<CellData, bool> IsSimpleCell = (CellData cell) => {
      return GemLibrary.instance.IsSimpleItem (cell.gem.libItem);
    };

    if (IsSimpleCell (mainCell)) {
      return mainCell;
    }

    foreach (CellData cell in otherVariants) {
      if (IsSimpleCell (cell)) {
        return cell;
      }
    }
    return null;
  }

  /// <summary>
  /// Collects gems of mainCell's colour along each of the four directions, stopping at a locked
  /// cell, a whirl, a cell whose gem is missing or of another colour, or a gem that is not itself
  /// part of a match. In a row R R [R] R the three other reds are returned. It calls GetMatchType,
  /// which overwrites _mainCell.
  /// </summary>
  private List<CellData> GetMatchedCells(CellData mainCell) {
    List<CellData> matchedCells = new List<CellData>();

    ColorLibItem mainColor = mainCell.gem.color;

    Action<int, int> CheckMatchInDirection = (int rowDelata, int colDelata) => {
      CellData cell = mainCell.GetAdjacentCell(rowDelata, colDelata);
      while (cell != null) {
        if (cell.lockCount > 0 || cell.hasWhirl) {
          break;
        }
        GemData gem = cell.gem;
        if (gem != null && gem.libItem.isColored && gem.color == mainColor && GetMatchType(cell) != null) {
          matchedCells.Add(cell);
        } else {
          break;
        }

        cell = cell.GetAdjacentCell(rowDelata, colDelata);
      }
    };

    CheckMatchInDirection(0, 1);
    CheckMatchInDirection(0, -1);
    CheckMatchInDirection(1, 0);
    CheckMatchInDirection(-1, 0);

    return matchedCells;
  }

  /// <summary>
  /// Scratch result of GetMatchType, the cell chosen as match centre. Every GetMatchType call
  /// overwrites it, so the out overload reads it straight after its own call.
  /// </summary>
  private CellData _mainCell;

  private CellData GetMatchType(CellData targetCell, out MatchType matchType) {
    matchType = GetMatchType(targetCell);
    return _mainCell;
  }

  /// <summary>
  /// Classifies the match through targetCell by counting same-colour gems beyond it horizontally
  /// and vertically. With isFixed true, locked cells and falling gems end a run; with false, both
  /// count. When a line of three exists and more than one gem was counted, each counted gem is
  /// re-evaluated and becomes the centre if it sees strictly more in one direction and no fewer in
  /// the other. Returns MatchType.GetByMatchCounts of the final counts.
  /// </summary>
  private MatchType GetMatchType(CellData targetCell, bool isFixed = true) {
    List<GemData> gemDatas = new List<GemData>();
    _mainCell = targetCell;

    GemData gem = targetCell.gem;
    if (!gem.libItem.isColored || targetCell.hasWhirl) {
      return null;
    }

    ColorLibItem mainColor = gem.color;
    // Only the first pass collects gems; clearing this before re-evaluation keeps the foreach over
    // gemDatas from adding to the list it iterates, which would throw.
    bool isTarget = true;

    Func<CellData, int, int, int> CheckMatchInDirection = (CellData cellTarget, int rowDelata, int colDelta) => {
      int lineCount = 0;

      CellData cell = cellTarget.GetAdjacentCell(rowDelata, colDelta);
      while (cell != null) {
        if ((cell.lockCount > 0 && isFixed) || cell.hasWhirl ) {
          break;
        }
        GemData gemData = cell.gem;
        if (gemData != null && (!isFixed || gemData.isFixed)) {
          if (gemData.libItem.isColored && gemData.color == mainColor) {
            if (isTarget) {
              gemDatas.Add(gemData);
            }
            lineCount++;
          } else {
            break;
          }
        } else {
          break;
        }
        cell = cell.GetAdjacentCell(rowDelata, colDelta);
      }
      return lineCount;
    };

    int matchHorCount = CheckMatchInDirection(targetCell, 0, 1) + CheckMatchInDirection(targetCell, 0, -1);
    int matchVerCount = CheckMatchInDirection(targetCell, 1, 0) + CheckMatchInDirection(targetCell, -1, 0);

    // T-shape example: the target ends a row of three (horizontal 2, vertical 0) whose middle gem
    // also heads a column of three; that middle gem sees 2 and 2, so it becomes the centre.
    if (matchHorCount > 1 || matchVerCount > 1)
    {
      if (gemDatas.Count > 1)
      {
        isTarget = false;
        foreach (GemData item in gemDatas)
        {
          int tmpHorValue = CheckMatchInDirection(item.cell, 0, 1) + CheckMatchInDirection(item.cell, 0, -1);
          int tmpVerValue = CheckMatchInDirection(item.cell, 1, 0) + CheckMatchInDirection(item.cell, -1, 0);

          if ((tmpHorValue > matchHorCount && tmpVerValue >= matchVerCount) || (tmpHorValue >= matchHorCount && tmpVerValue > matchVerCount))
          {
            _mainCell = item.cell;
            matchHorCount = tmpHorValue;
            matchVerCount = tmpVerValue;
          }
        }
      }
    }
    return MatchType.GetByMatchCounts(matchHorCount, matchVerCount);
  }

  /// <summary>
  /// Counts one more pending step and cancels a scheduled hint.
  /// </summary>
  public void AddInteractionLock(string label = "unknown") {
    this.ClearTurnHint();

    this.interactionLockCount++;
    if (this.interationLockCountChange != null) {
      this.interationLockCountChange(this.interactionLockCount);
    }
  }

  /// <summary>
  /// Releases one pending step; reaching zero runs the end-of-move pipeline, which may take locks
  /// again and so re-enter itself later.
  /// </summary>
  public void RemoveInteractionLock(string label = "unknown") {
    this.interactionLockCount--;
    if (this.interactionLockCount < 0) {
      this.interactionLockCount = 0;
    }

    if (this.interationLockCountChange != null) {
      this.interationLockCountChange (this.interactionLockCount);
    }

    if (this.interactionLockCount == 0) {
      this.OnInteractionBecomeAllowed();
    }
  }

  /// <summary>
  /// End-of-move pipeline, run whenever the lock count reaches zero. It checks, in order, pause,
  /// mouse movement, dirt waves, queued matches, second blasts, bubbles, whirls, tornados,
  /// chameleons, broom, snitch generation, quicksand growth, snitch moves and eating, and timer
  /// bombs; a step that starts work returns, and the pass starts again when that work's locks
  /// clear. Only when nothing is pending does it test the level's conditions and continue, award
  /// the win bonus or end the game.
  /// </summary>
  private void OnInteractionBecomeAllowed(bool needHitCellEnded = true) {
    int timeStamp = PFExtension.GetTimestamp ();

    // Ends play; the extra lock keeps the board frozen.
    Action tryBuyBoost =
      () =>{
        this.AddInteractionLock();
        this.PlayDone();
        return;
      };

    // Move fully resolved: the chain resets, and a board without moves is shuffled after a short
    // pause under a lock that ShuffleGems releases; otherwise a pending snapshot is stored.
    Action continuePlay =
      () => {
        this.matchChainCounter = 0;

        if (!this.level.gems.CheckHasMoves() || HackNeedShuffle)
        {
          this.Pause();
          this.AddInteractionLock();
          this.Invoke(WINNING_BONUS_POINTS_DELAY, this.ShuffleGems);
        }
        else
        {
          if (this.needSave)
          {
            this.needSave = false;
            this.SaveLevelState(isSaveForced: true);
          }
          canGenerateSnitch =false;
        }
      };

    // A pending CheckTimer call means the level timer was running, so it is restarted after being
    // stopped below.
    Action continuePlayWithTimerRestart =
      () => {
        if (this.IsInvoking ("CheckTimer")) {
          this.level.StartTimer ();
          this.CheckTimer ();
        }
        continuePlay();
      }
    ;

    Action tryContinueOrBuyBoost =
      () => {
        if (this.level.ChckOutOfMoves(timeStamp)) {
          tryBuyBoost();
        } else {
          continuePlayWithTimerRestart();
        }
      }
    ;

    Action tryShowFinalEffectPopup =
      () => {
        if (!finalEffectPopupDone) {
          finalEffectPopupDone = true;
        }
      }
    ;

    // Goal reached: leftover special gems fire one per pass first when allowed; then, on the
    // primary loop with moves left, those moves become the winning bonus; otherwise play continues
    // or finishes with the score check.
    Action TryProcessFinalWin =
      () => {
        Action finalWinCallback =
          () => {
            if (this.level.TestScoreGoalDone()) {
              Debug.Log("show score by all");
              if (OnSmartBoostHide != null)
              {
                OnSmartBoostHide(gameObject);
              }

              Action delayPlayDone =
                ()=>
                {
                  this.StartCoroutine(this.PlayDoneAwait(0.9f));
                }
              ;
              // Extra score shower after a bonus win once the generation budget is spent;
              // Random.Range(3, 11) × 10 gives 30 to 100 in steps of 10 per cell.
              if (specialWin && level.IsAllStars() && colOfGenerateGemsAfrerWin < 0)
              {
                int scoreToAdd = UnityEngine.Random.Range(3, 11) * 10;
                this.StartCoroutine(ByAllCellsShowScore(delayPlayDone, scoreToAdd));
              } 
              else
              {
                this.PlayDone();
              }
            } else {
              tryBuyBoost();
            }
          }
        ;

        bool canTryFinalEffect = this.isPrimaryPlayLoop || this.level.CheckOutOfMoves(timeStamp);

        if (canTryFinalEffect && this.TryProcessFinalEffects()) {
          tryShowFinalEffectPopup();
        } else if (this.isPrimaryPlayLoop && !this.level.CheckOutOfMoves(timeStamp)) {
          this.generatorGemBound = true;
          this.specialWin = true;
          this.ProcessWinningActionBonus();
        } else if (!this.level.CheckOutOfMoves(timeStamp)) {
          continuePlayWithTimerRestart ();
        } else {
          this.generatorGemBound = true;
          finalWinCallback ();
        }
      }
    ;

    
    // The board has settled, so any active boost is dropped.
    this.ResetActiveBoost();

    if(this.isPaused) {
      this.level.StopTimer();
      return;
    }
    foreach (MouseMechanics mouseMechanics in mouseMechanicsList)
    {
      if (mouseMechanics.NeedMoveRight)
      {
        return;
      }
    }

    // Dirt waves from the shovel boost run one row per pass.
    if (dirtWavesList.Count > 0)
    {
      this.KillDirtWave();
      return;
    }

    // Queued cells are tested until one starts a match; its completion runs the pipeline again to
    // keep draining.
    while (this.delayedMatchCheck.Count > 0) {
      CellData delayedCell = this.delayedMatchCheck [0];
      this.delayedMatchCheck.RemoveAt (0);
      if (delayedCell.gem != null && this.TryProcessCellMatch(delayedCell.gem, delayedCell)) {
        return;
      }
    }

    // Second blasts run one at a time, each after the previous one has settled.
    if (this.sheduledSecondaryBombGems.Count > 0) {
      GemData gem = this.sheduledSecondaryBombGems[0];
      this.sheduledSecondaryBombGems.RemoveAt(0);
      gem.RemoveHitLock();
      this.HitGem(gem, gem.cell, false);
      return;
    }

    if (bubblesManager != null && bubblesManager.CheckBubbleMatches()) {
      return;
    }

    if (whirlsManager.IsWhirlModeOn() && whirlsManager.MoveWhirls()) {
      return;
    }

    // Reached only when MoveWhirls started nothing; the manager decides whether a whirl is
    // created.
    if (whirlsManager.IsWhirlModeOn()) {
      whirlsManager.CreateNewWhirlInRandomCell();
    }

    if (this.level.cells.tornadoModeLevel && RotateTornados()) {
      return;
    }

    if (this.level.cells.chameleonModeLevel && bNeedActivateChameleons) {
      DoChameleonAction();
      return;
    }

    UpdateAllTornadoCounterText();
    if (broomManager != null && broomManager.IsBroomActionNeeded()) {
      broomManager.RemoveQuicksandFromOneCell();
      return;
    }

    // Once per counted move, each snitch mechanic may generate a snitch.
    if (canGenerateSnitch) {
      foreach (SnitchMechanics sm in snitchMechanicsList) {
        sm.TryGenerate();
      }
      canGenerateSnitch = false;
    }

    if (level.cells.quicksandModeLevel && CheckQuicksandGrowth(level.cells.GetQuicksandGrowth())) {
      return;
    }

    GemData snitchToMove = this.level.GetSnitchToMove();
    if (snitchToMove != null) {
      this.AddInteractionLock("_onIteractionBecomeAllowed");
      this.MoveSnitch(snitchToMove);
      this.RemoveInteractionLock("_onIteractionBecomeAllowed");
      return;
    }

    if (this.level.hasEatingSnitches && !this.level.snitchesEatingFinished)
    {
      this.FinishEating();
      return;
    }

    // Timer bombs count down once per counted move while the level is not complete; an expired
    // bomb starts the losing flow.
    if (this.needDecrimentTimerBombs && !this.level.TestConditionComplete (timeStamp))
    {
      this.level.DecrementTimerBombsTurns (1);
      this.needDecrimentTimerBombs = false;

      if (!this.level.hasExpiredTimerBombs ()) {
        this.updateTimerBombs (this.level.TimerBombs);
      } else {
        this.loseByTimerBomb = true;
        this.TryBuyTimerBombBoost (timeStamp);
        this.loseByTimerBomb = false;

        return;
      }
    }

    // Eating snitches have finished, so the level is lost.
    if (this.level.snitchesEatingFinished)
    {
      tryBuyBoost();
      return;
    }

    // Stopped before evaluating; the continue paths restart it.
    this.level.StopTimer ();

    if (!this.level.TestConditionComplete (timeStamp)) {
      tryContinueOrBuyBoost ();
    } else {
      TryProcessFinalWin ();
    }

    // Boosts that changed the board without a move, such as shovel and broom, are saved here.
    if(this.IsSaveNeededInEndOfMove) {
      this.IsSaveNeededInEndOfMove = false;
      this.SaveLevelState(true);
    }

    if (needHitCellEnded) {
      if (this.onHitCellEnded != null) {
        this.onHitCellEnded();
      }
    }
  }



  /// <summary>
  /// Adds score for every cell holding a gem, row by row in alternating direction: even rows left
  /// to right, odd rows right to left. Each row starts after MIN_TEMP_FILLNESS_TIME and each gem
  /// after a random pause up to BLOW_ALL_BLAST_SPEED; onEndShowScoreAction runs at the end.
  /// </summary>
  IEnumerator ByAllCellsShowScore(Action onEndShowScoreAction, int score)
  {
    for (int i = 0; i < level.cells.matrix.GetLength(0); i++)
    {
      bool side = i % 2 == 0 ? true : false;
      int beginStep = side ? 0 : level.cells.matrix[i].Length - 1;

      yield return new WaitForSeconds(MIN_TEMP_FILLNESS_TIME);  
      while (true)
      {
        if (level.cells.matrix[i].Length == 0)
        {
          break;
        }

        if (level.cells.matrix[i][beginStep].gem != null)
        {
          float delay = UnityEngine.Random.Range(0, BLOW_ALL_BLAST_SPEED);
          yield return new WaitForSeconds(delay);

          level.AddScore(score);
          ShowScorePopupAtCell(level.cells.matrix[i][beginStep], score);
        }

        if (side)
        {
          beginStep++;
          if (beginStep >= level.cells.matrix[i].Length)
          {
            break;  
          }
        }
        else
        {
          beginStep--;
          if (beginStep < 0)
          {
            break;
          }
        }
      }
    }
    onEndShowScoreAction();
  }

  /// <summary>
  /// Plays the eat animation of every eating snitch; the last completion marks eating as finished
  /// and the level as lost by snitch, then releases the lock so the next pass reaches the losing
  /// branch.
  /// </summary>
  void FinishEating()
  {
    this.level.StopTimer();
    this.AddInteractionLock("finishEating");
    List<GemData> eatingSnitches = this.level.GetEatingSnitches();
    int left = eatingSnitches.Count;
    Action CheckLeft = () => 
    {
      left--;
      if (left == 0)
      {
        this.level.snitchesEatingFinished = true;
        this.loseBySnitch = true;
        this.RemoveInteractionLock("finishEating");
      }
    };

    for (int i = 0; i < eatingSnitches.Count; i++)
    {
      this.gemsLayer.AnimateSnitchEat(eatingSnitches[i], CheckLeft);
    }
  }

  /// <summary>
  /// Fires one leftover special gem: among enabled cells, the gem with the oldest
  /// lastTransformTimeStamp that is not simple, guidable, garbage, bird or bubble. A coin runs its
  /// wave toward a random neighbour; any other special is hit. Returns false when none remain.
  /// </summary>
  private bool TryProcessFinalEffects() {
    GemData candidateGem = null;
    CellData candidateCell = null;
    CellData[] [] matrix = this.level.cells.matrix;
		foreach (CellData[] line in matrix) {
			foreach (CellData cell in line) {
				if (!cell.enabled) {
					continue;
				}

				GemData gem = cell.gem;
				if (gem == null) {
					continue;
				}

        if (GemLibrary.instance.IsSimpleItem (gem.libItem) || gem.libItem.isGuidable || GemLibrary.instance.IsMovableGarbageItem (gem.libItem) || GemLibrary.instance.IsAntilineGarbageItem (gem.libItem) || GemLibrary.instance.IsBirdItem (gem.libItem) || GemLibrary.instance.IsBubbleItem (gem.libItem)) {
					continue;
				}

				if (candidateGem == null || (gem.lastTransformTimeStamp < candidateGem.lastTransformTimeStamp)) {
					candidateGem = gem;
					candidateCell = cell;
				}
			}
		}

		if (candidateGem != null) {
      if (GemLibrary.instance.IsCoinItem (candidateGem.libItem)) {
        CellData targetCell = this.GetRandomTargetCellForCoinEffect(candidateCell);
        this.ProcessCoinEffect(candidateCell, targetCell);
      } else {
        this.HitGem (candidateGem, candidateCell, false);
      }
			return true;
		}

		return false;
	}
  
  /// <summary>
  /// A random existing orthogonal neighbour of the coin.
  /// </summary>
  private CellData GetRandomTargetCellForCoinEffect(CellData coinCell) {
    List<CellData> neighbourCells = new List<CellData>();

    CellData[] neigbours = {
      coinCell.leftCell,
      coinCell.rightCell,
      coinCell.topCell,
      coinCell.bottomCell
    };

    foreach (CellData neighbour in neigbours) {
      if (neighbour != null) {
        neighbourCells.Add(neighbour);
      }
    }

    return neighbourCells.GetRandomElement();
  }

  /// <summary>
  /// Winning bonus: turns remaining turns (turn levels) or seconds into line gems at the Controls
  /// converting rate when the level uses the line winning action. The gem count is the ceiling of
  /// remaining ÷ rate: 7 turns at rate 3 give 3 gems, which show 3, 3 and 1 score popups. Distinct
  /// random simple gems are transformed 0.2 s apart, and the level counter is then zeroed.
  /// </summary>
  private void ProcessWinningActionBonus()
  {
    int rowCount = this.level.cells.rowCount;
    int colCount = this.level.cells.colCount;
    CellData[] [] cellMap = this.level.cells.matrix;

    List<CellData> candidateCells = new List<CellData>();

    int reminingSpace;
    if (this.level.levelLib.restriction.isTurnType) {
      reminingSpace = this.level.turnLeftCount;
    } else {
      reminingSpace = this.level.GetLeftTime(PFExtension.GetTimestamp());
    }

    if (reminingSpace == 0) {
      return;
    }

    int convertingRate = 0;

    if (this.level.levelLib.restriction.isTurnType)
    {
      if (this.level.levelLib.isWinningActionLine)
      {
        convertingRate = Controls.instance.convertingTurnsToLineGemCoef;
      }
    }
    else if (this.level.levelLib.isWinningActionLine)
    {
      convertingRate = Controls.instance.convertingTimeToLineGemCoef;
    }

    int cellsToTransformCount = Mathf.CeilToInt((float)reminingSpace / convertingRate);
    if (cellsToTransformCount == 0)
    {
      this.level.SetCounterToZero();
      specialWin = false;
    }
    this.AddInteractionLock();

    for (int row = 0; row < rowCount; row++) {
      CellData[] line = cellMap [row];

      for (int col = 0; col < colCount; col++) {
        CellData cell = line [col];

        if (!cell.enabled || cell.hasTornado) {
          continue;
        }

        GemData gem = cell.gem;
        if (gem != null && gem.isFixed && GemLibrary.instance.IsSimpleItem (gem.libItem)) {
          candidateCells.Add (cell);
        }
      }
    }

    int totalCandidates = candidateCells.Count;
    List<CellData> involvedCells = new List<CellData> ();

    int k = 0;
    // Picks distinct random simple gems; cells under a tornado are no candidates.
    while (k < totalCandidates && k < cellsToTransformCount) {
      CellData cell = candidateCells.GetRandomElement ();
      if (involvedCells.IndexOf (cell) >= 0) {
        continue;
      }

      k++;
      involvedCells.Add (cell);
    }

    float transformHitDuration = 0f;
    int transformCounter = 1;

    Action OnTransformationDone =
      () => {
        foreach (CellData cell in involvedCells) {
          cell.lockCount--;
          this.CheckCellUnlock (cell);
        }
        this.RemoveInteractionLock();
      }
    ;

    Action checkEndTransformation =
      () => {
        if (transformCounter > 0) {
          return;
        }
        OnTransformationDone ();
      }
    ;

    Action<CellData> TransformCell =
      (cell) => {
        transformCounter--;
        this.TransformGem (cell.gem, GemLibrary.instance.lineItem, (UnityEngine.Random.value > 0.5f));

        checkEndTransformation ();
      }
    ;

    // The pool is handed out rate by rate across the chosen cells; the last cell gets the
    // remainder.
    int bonusPoolCount = reminingSpace;
    foreach (CellData cell in involvedCells) {
      cell.lockCount++;
      transformCounter++;
      this.Invoke<CellData> (transformHitDuration, TransformCell, cell);
      this.AddAndShowWinningBonusScore(cell, Mathf.Min(bonusPoolCount, convertingRate));
      bonusPoolCount -= convertingRate;

      transformHitDuration += CLEW_BLAST_TIME_PER_CELL;
    }

    transformCounter--;
    checkEndTransformation ();

    this.level.SetCounterToZero();
  }

  /// <summary>
  /// Shows count popups on the cell, WINNING_BONUS_POINTS_DELAY apart (0, 0.3, 0.6 s for 3), each
  /// adding the per-unit converting score; nothing happens when that score is not positive.
  /// </summary>
  private void AddAndShowWinningBonusScore(CellData target, int count)
  {
    int scorePoints;
    if (this.level.levelLib.restriction.isTurnType) {
      scorePoints = Controls.instance.convertingTurnsToScore;
    } else {
      scorePoints = Controls.instance.convertingTimeToScore;
    }

    Action addAndShowScore =
      () => {
        this.level.AddScore(scorePoints);
        this.ShowScorePopupAtCell(target, scorePoints);
      }
    ;

    if (scorePoints <= 0) {
      return;
    }

    for (int k = 0; k < count; k++) {
      this.Invoke (k * WINNING_BONUS_POINTS_DELAY, addAndShowScore);
    }
  }

  /// <summary>
  /// On time-limited levels, schedules itself by name for when time should run out; when no time is
  /// left it stops the timer and runs the pipeline if the board is idle, otherwise the running work
  /// reaches the pipeline itself.
  /// </summary>
  private void CheckTimer() {
    if (this.level.levelLib.restriction.isTurnType) {
      return;
    }

    int leftTime = this.level.GetLeftTime (PFExtension.GetTimestamp ());
    if (leftTime > 0) {

      this.Invoke ("CheckTimer", leftTime);
    } else {
      this.level.StopTimer ();

      if (this.interactionAllowed) {
        this.OnInteractionBecomeAllowed ();
      }
    }
  }

  /// <summary>
  /// One controller per tornado cell, in the order of level.cells.tornadoCellList;
  /// UpdateTornadoCenterCells relies on that order.
  /// </summary>
  public List<TornadoController> tornadoList = new List<TornadoController>();

  private void UpdateAllTornadoCounterText()
  {
    if (level.cells.tornadoModeLevel)
    {
      foreach (TornadoController t in tornadoList)
      {
        t.UpdateCounterText();
      }
    }
  }

  private void UpdateTornadoCounters()
  {
    if (level.cells.tornadoModeLevel)
    {
      foreach (TornadoController t in tornadoList)
      {
        t.UpdateCounters();
      }
    }
  }

  /// <summary>
  /// Set by each counted move; RotateTornados runs every controller once per move. The first
  /// controller able to act takes one interaction lock, released by OnTornadoRotationDone after as
  /// many reports as there are controllers, and the method returns true so the pass waits.
  /// </summary>
  private bool bCanMakeTornado = true;
  private bool RotateTornados()
  {
    bool bNeedHitBeforeMatch = false;

    if (bCanMakeTornado)
    {
      bCanMakeTornado = false;
      foreach (TornadoController tc in tornadoList)
      {
        if (!bNeedHitBeforeMatch)
        {
          bNeedHitBeforeMatch = tc.CanMakeAction();
          if (bNeedHitBeforeMatch)
          {
            AddInteractionLock();
            KillSelection();
          }
        }

        tc.DoTornadoAction();
      }
    }


    return bNeedHitBeforeMatch;
  }

  /// <summary>
  /// Controllers that have reported; at tornadoList.Count the lock is released and the count
  /// restarts.
  /// </summary>
  private int rotatedTornadoCount = 0;

  private void OnTornadoRotationDone()
  {
    rotatedTornadoCount++;
    if (rotatedTornadoCount == tornadoList.Count)
    {
      rotatedTornadoCount = 0;
      UpdateAllTornadoCounterText();

      RemoveInteractionLock();
    }
  }

  public void SetupTornadoControllers()
  {
    tornadoList.Clear();
    foreach (CellData cell in level.cells.tornadoCellList)
    {
      tornadoList.Add(new TornadoController(cell, OnTornadoRotationDone));
    }
  }

  public void UpdateTornadoCenterCells()
  {
    for (int i = 0; i < level.cells.tornadoCellList.Count; i++)
    {
      tornadoList[i].SetCenterCell(level.cells.tornadoCellList[i]);
    }
  }

  /// <summary>
  /// Set by each counted move. DoChameleonAction recolours every chameleon cell, runs its colour
  /// runner, queues matches, and holds one lock released by the first runner's finish callback.
  /// </summary>
  private bool bNeedActivateChameleons = false;
  private void DoChameleonAction()
  {
    if (level == null || level.cells == null || !level.cells.chameleonModeLevel)
    {
      return;
    }

    AddInteractionLock();

    for (int i = 0; i < level.cells.chameleonCellList.Count; i++)
    {
      ChangeCellColorToRandom(level.cells.chameleonCellList[i], withBirds: true);
      colorRunnersList[i].Run();
    }
    bNeedActivateChameleons = false;
    CheckMatches();
  }

  private List<ColorRunner> colorRunnersList = new List<ColorRunner>();
  private void OnChameleonActionFinish()
  {
    RemoveInteractionLock();
  }

  /// <summary>
  /// Finds the ColorRunner of each chameleon cell view, index-aligned with chameleonCellList; only
  /// the first gets the finish callback, so one lock is released per action.
  /// </summary>
  private void LoadColorRunnersForChameleons()
  {
    colorRunnersList.Clear();
    for (int i = 0; i < level.cells.chameleonCellList.Count; i++)
    {
      ColorRunner runner = cellsLayer.cellViews[level.cells.chameleonCellList[i]].GetComponentInChildren<ColorRunner>();
      if (i == 0)
      {
        runner.AddFinishCallback(OnChameleonActionFinish);
      }
      colorRunnersList.Add(runner);
    }
  }

  private void RedrawDirtBorder(bool bSilently = false)
  {
    foreach (var cellView in cellsLayer.cellViews.Values)
    {
      cellView.RedrawDirtBorder(bSilently: bSilently);
    }
  }

  /// <summary>
  /// Dirt cells grouped by row for the shovel, one list per row with dirt, top row first;
  /// FormWavesList scans rows 0 through 8.
  /// </summary>
  private List<List<CellData>> dirtWavesList = new List<List<CellData>>();

  private void FormWavesList()
  {
    dirtWavesList.Clear();
    List<CellData> waveList = null;
    for (int i = 0; i < 9; i++)
    {
      foreach (CellData cell in level.cells.list)
      {
        if (cell.row == i)
        {
          if (cell.HasDirt)
          {
            if (waveList == null)
            {
              waveList = new List<CellData>();
            }

            waveList.Add(cell);
          }
        }

      }

      if (waveList != null && waveList.Count > 0)
      {
        dirtWavesList.Add(waveList);
      }

      waveList = null;
    }
  }

  public void ShowSnitchGenerator(CellData cell)
  {
    if (cellsLayer.cellViews[cell] != null && cell.hasSnitchStartPosition)
    {
      cellsLayer.cellViews[cell].ShowSnitchGate();
    }
  }

  /// <summary>
  /// Removes the dirt of the first wave. Only the last cell's view gets the completion callback,
  /// which refills every empty cell if this was the last wave, queues matches and releases the
  /// lock. isLastWave is set after the loop but read by the callback later, so it sees the final
  /// value.
  /// </summary>
  void KillDirtWave()
  {
    AddInteractionLock();
    bool isLastWave = false;
    Action OnWaveComplete = () =>
    {
      if (isLastWave)
      {
        foreach (CellData cell in level.cells.list)
        {
          if (cell.enabled && cell.gem == null)
          {
            ProcessCellFillIn(cell);
          }
        }
      } 
      
      CheckMatches();
      RemoveInteractionLock();
    };


    if (dirtWavesList.Count > 0)
    {
      Action killDirt = null;
      for (int i = 0; i < dirtWavesList[0].Count; i++)
      {
        if (i == dirtWavesList[0].Count - 1)
        {
          killDirt = OnWaveComplete;
        }
        CellData cell = dirtWavesList[0][i];
        
        if (cell.HasDirt)
        {
          cellsLayer.cellViews[cell].RemoveDirt(killDirt);
          cell.RemoveDirt();
        }
      }
      dirtWavesList.Remove(dirtWavesList[0]);

      if (dirtWavesList.Count == 0)
      {
        isLastWave = true;
      }
    }
  }

  private bool IsDirtExist()
  {
    foreach (CellData cell in level.cells.list)
    {
      if (cell.HasDirt)
      {
        return true;
      }
    }
    return false;
  }


  private bool IsHasGarbageFirstLevel()
  {
    foreach (CellData cell in level.cells.list)
    {
      if (cell.hasGarbageFirstLevel)
      {
        return true;
      }
    }
    return false;
  }

  private bool IsHasGarbageSecondLevel()
  {
    foreach (CellData cell in level.cells.list)
    {
      if (cell.hasGarbageSecondLevel)
      {
        return true;
      }
    }
    return false;
  }

  private bool IsHasGarbageThirdLevel()
  {
    foreach (CellData cell in level.cells.list)
    {
      if (cell.hasGarbageThirdLevel)
      {
        return true;
      }
    }
    return false;
  }

  /// <summary>
  /// Boost button handler. In the tutorial boost purchase step the boost is activated directly and
  /// the whip scenario advances; otherwise the normal activation rules apply.
  /// </summary>
  public void OnBoostClick(BoostLibItem boost)
  {
    if (isTutorialBustBuy)
    {
      BoostsPanelController bpc = FindObjectOfType<BoostsPanelController>();
      bpc.UnactiveAll();
      KillSelection();
      this.activeBoost = boost;
      TutorialController.instance.BoostWhipScenarioStep2();
    }
    else
    {
      AfterStartBoostActivated(boost);
      BoostsPanelController.instance.StopBoostFlashing();
    }
  }

  /// <summary>
  /// Activates a boost when the board is idle and the paw is not locked; clicking the active boost
  /// again deactivates it. Whip, paw and line transformer wait for a board press, while the other
  /// boosts act immediately.
  /// </summary>
  private void AfterStartBoostActivated(BoostLibItem boost) {
    if (!this.interactionAllowed) {
      return;
    }
    if(this.pawLock) {
      return;
    }

    if (this.activeBoost == boost) {
      this.activeBoost = null;
      return;
    }

    this.KillSelection();

    this.activeBoost = boost;
    this.level.useBoost = true;

    if (boost.isWhip) {
      if (this.onWhipChooseCell != null) {
        this.onWhipChooseCell ();
      }
    } else if (boost.isPaw || boost.isLineTransformer) {
      return;
    } else if (boost.isFreezeTimeBoost) {
      ProcessBoostFreezeTime();
    } else if (boost.isAddTurnBoost) {
      ProcessBoostAddTurns();
    } else if (boost.isCancelTurn) {
      ProcessBoostCancelTurn();
    } else if (boost.isFluger) {
      ProcessBoostFluger();
    } else if (boost.isShovel) {
      ProcessBoostShovel();
    } else if (boost.isBroom) {
      ProcessBoostBroom();
    }
  }

  /// <summary>
  /// Spends the boost and applies its effectCounter to the level's restriction; the snapshot is
  /// stored only if the score changed.
  /// </summary>
  private void ProcessBoostAddTurns() {
    LogTable.AddTransactionSpend(this.level.levelLib.id, this.activeBoost.id);
    UserData.instance.DecrementBoost (this.activeBoost.id);

    this.level.ApplyRestrictionBoost(this.activeBoost, this.activeBoost.effectCounter);
    this.activeBoost = null;

    this.SaveLevelState(isSaveForced : false);
    BoostsPanelController bpc = FindObjectOfType<BoostsPanelController>();
    bpc.UnactiveAll();
  }

  /// <summary>
  /// Freezes the timer for effectCounter seconds; it restarts afterwards unless the game is paused.
  /// </summary>
  private void ProcessBoostFreezeTime() {
    Action OnFreezeDone =
      () => {
        isFreezeTime = false;
        if (!isPaused) {
          level.StartTimer();
        }
      }
    ;

    if (!isFreezeTime) {
      LogTable.AddTransactionSpend(this.level.levelLib.id, this.activeBoost.id);
      UserData.instance.DecrementBoost (this.activeBoost.id);
      
      isFreezeTime = true;
      this.level.StopTimer ();
      this.Invoke (this.activeBoost.effectCounter, OnFreezeDone);

      this.activeBoost = null;
    }

         BoostsPanelController bpc = FindObjectOfType<BoostsPanelController>();
         bpc.UnactiveAll();
  }
    

  /// <summary>
  /// Undoes the last move. With fewer than two snapshots it pauses and shows an alert, resuming
  /// when it closes. Otherwise it spends the boost, rebuilds the board from the previous snapshot,
  /// suppresses whirl movement and bubble checks, redraws dirt, releases the lock and runs the
  /// start fills.
  /// </summary>
  private void ProcessBoostCancelTurn() {
         BoostsPanelController bpc = FindObjectOfType<BoostsPanelController>();
         bpc.UnactiveAll();
    if (this.saveList.Count < 2) {
      this.activeBoost = null;
      this.Pause();
      WindowsManager.instance.ShowInfo(LocaleManager.instance.GetItem("alert-no-moves-to-cancel-title"), LocaleManager.instance.GetItem("alert-no-moves-to-cancel"), () => {
        this.Resume();
      });
      return;
    }
    this.AddInteractionLock();

    LogTable.AddTransactionSpend(this.level.levelLib.id, this.activeBoost.id);
    UserData.instance.DecrementBoost (this.activeBoost.id);

    Action onFadeInComplete =
      () => {
        this.activeBoost = null;
        whirlsManager.isMovementNeeded = false;
        this.needSave = true;
        if (this.bubblesManager != null) {
          bubblesManager.isMatchCheckNeeded = false;
        }
        RedrawDirtBorder(true);
        this.RemoveInteractionLock();
        this.ProcessFillOnStart();
      }
    ;

    Action startFadeIn =
      () => {
        onFadeInComplete();
      }
    ;

    Action TryRewindTurnBack =
      () => {
        this.TryRewindTurnBack(startFadeIn);
      }
    ;

    if (this.saveList.Count < 2) {
      this.activeBoost = null;
      return;
    }

    TryRewindTurnBack();
  }

  /// <summary>
  /// Removes all whirls when any exist and the board is idle, spending the boost only then.
  /// </summary>
  private void ProcessBoostFluger() {
         BoostsPanelController bpc = FindObjectOfType<BoostsPanelController>();
         bpc.UnactiveAll();
    if (whirlsManager.IsAnyWhirlPresentingOnLevel() && this.interactionAllowed) {
      whirlsManager.KillEmAll();

      LogTable.AddTransactionSpend(this.level.levelLib.id, this.activeBoost.id);
      UserData.instance.DecrementBoost (this.activeBoost.id);
    }
  }

  /// <summary>
  /// Clears dirt in waves: builds the wave list and runs the pipeline directly, whose dirt step
  /// starts the first wave.
  /// </summary>
  private void ProcessBoostShovel() {
         BoostsPanelController bpc = FindObjectOfType<BoostsPanelController>();
         bpc.UnactiveAll();

    if (this.IsDirtExist() && this.interactionAllowed) {
      this.IsSaveNeededInEndOfMove = true;
      FormWavesList();

      LogTable.AddTransactionSpend(this.level.levelLib.id, this.activeBoost.id);
      UserData.instance.DecrementBoost (this.activeBoost.id);

      this.OnInteractionBecomeAllowed ();
    }
  }

  /// <summary>
  /// Removes all quicksand at once on quicksand levels while idle; the snapshot is taken at the end
  /// of the move.
  /// </summary>
  private void ProcessBoostBroom() {
         BoostsPanelController bpc = FindObjectOfType<BoostsPanelController>();
         bpc.UnactiveAll();

    if (broomManager != null && this.interactionAllowed && QuicksandExists) {
      this.IsSaveNeededInEndOfMove = true;
      broomManager.RemoveAllQuicksand();

      LogTable.AddTransactionSpend(this.level.levelLib.id, this.activeBoost.id);
      UserData.instance.DecrementBoost (this.activeBoost.id);
    }
  }

  /// <summary>
  /// True when some cell has quicksand that is not a sand generator.
  /// </summary>
  public bool QuicksandExists {
    get {
      CellData cell;
      for (int i = 0; i < this.level.cells.list.Count; i++) {
        cell = this.level.cells.list[i];
        if (cell.hasQuicksand && !cell.hasSandGenerator) {
          return true;
        }
      }      
      return false;
    }
  }

  /// <summary>
  /// Pauses; when idle, runs the pipeline so the paused branch stops the timer at once.
  /// </summary>
  public void Pause() {
    this.isPaused = true;
    if (this.interactionAllowed) {
      this.OnInteractionBecomeAllowed();
    }
  }

  /// <summary>
  /// Shuffles through the level model and animates gems whirling into and out of the board centre,
  /// rounded down to whole cells (9 columns of 70 pixels give 280). Failure ends play. Completion
  /// checks matches, resumes and releases one interaction lock, the one continuePlay takes before
  /// scheduling the shuffle.
  /// </summary>
  public void ShuffleGems() {
    int centerX = Mathf.FloorToInt(this.level.cells.colCount * 0.5f) * PlayPanel.CELL_WIDTH;
    int centerY = Mathf.FloorToInt(this.level.cells.rowCount * 0.5f) * PlayPanel.CELL_HEIGHT;
    Action OnShuffleComplete =
      () => {
        this.gemsLayer.TransferGemsToLayer(0);
        this.CheckMatches ();
        this.Resume();
        this.RemoveInteractionLock();
      }
    ;

    Action OnWhirlInComplete =
      () => {
        this.gemsLayer.WhirlOutShuffleGems (centerX, centerY, OnShuffleComplete);
      }
    ;

    Action<bool> OnLevelChanged =
      (bool success) => {
        if (!success) {
          this.PlayDone ();
          return;
        }

        this.gemsLayer.TransferGemsToLayer(1);
        this.gemsLayer.WhirlInShuffleGems (centerX, centerY, OnWhirlInComplete);
      }
    ;

    this.level.gems.StuporShuffle(OnLevelChanged);
  }

  /// <summary>
  /// Waits t seconds before ending play, leaving time for the final popups.
  /// </summary>
  IEnumerator PlayDoneAwait(float t)
  {
    yield return new WaitForSeconds(t);
    this.PlayDone();
  }

  /// <summary>
  /// Ends play and adds a lock so input stays blocked; ResumeGame releases locks if play continues.
  /// </summary>
  private void PlayDone() {
    Debug.Log ("PlayDone");
    AddInteractionLock ();

    this.OnPlayDoneCallback ();
  }

  /// <summary>
  /// Unpauses; when idle, runs the pipeline without firing onHitCellEnded.
  /// </summary>
  public void Resume() {
    this.isPaused = false;
    if (this.interactionAllowed) {
      this.OnInteractionBecomeAllowed(false);
    }
  }

  /// <summary>
  /// Queues every cell whose gem currently forms a fixed match. Returns true only while the
  /// after-win generation budget is positive and the queue is not empty.
  /// </summary>
  public bool CheckMatches() {
    foreach (CellData cellData in this.level.cells.list) {
      this.CheckSingleMatch(cellData);
    }  
        if (colOfGenerateGemsAfrerWin > 0)
        {
            return delayedMatchCheck.Count > 0;
        }
        return false;
  }

  public void CheckSingleMatch(CellData cellData) {
    GemData gem = cellData.gem;
    if (gem != null) {
      MatchType matchType = GetMatchType(cellData);
      if (matchType != null) {
        delayedMatchCheck.Add (cellData);
      }
    }
  }

  /// <summary>
  /// Carries out the first guidable gem found on a rune receiver and releases one interaction lock
  /// held by the caller; later ones wait for another call.
  /// </summary>
  public void CheckRuneReciever() {
    foreach (CellData cell in this.level.cells.list) {
      if (cell.gem != null && cell.gem.libItem.isGuidable && cell.hasRuneReceiver) {
        this.CarryOutRuneFromCell (cell);
        this.RemoveInteractionLock ();
        return;
      }
    }
  }

  private void CheckRuneOnRecieverCel(CellData cell) {
    if (cell.gem != null && cell.gem.libItem.isGuidable && cell.hasRuneReceiver) {
      this.CarryOutRuneFromCell(cell);
    }
  }

  /// <summary>
  /// Carries out the rune in cell, releasing one cell lock and one interaction lock held by the
  /// caller.
  /// </summary>
  public void CheckRuneReciever(CellData cell) {
    cell.lockCount--;
    this.CarryOutRuneFromCell (cell);
    this.RemoveInteractionLock ();
  }

  /// <summary>
  /// Grows quicksand into the cell the level chose: its gem is removed without a blast (a timer
  /// bomb is queued for regeneration), quicksand is added, and the cell unlocks when the view
  /// animation ends. Returns true so the pass waits.
  /// </summary>
  private bool CheckQuicksandGrowth(CellData targetCell)
  {
    if (targetCell != null)
    {
      this.level.cells.needCreateNewQuicksand = false;
      this.AddInteractionLock();

      targetCell.lockCount++;
      GemData gem = targetCell.gem;

      Action OnCleanupDone =
        () => {
          if (gem != null) {
            this.gemsLayer.SilentRemoveGem(gem);
          }
          
          targetCell.lockCount--;
          this.CheckCellUnlock(targetCell);
          this.RemoveInteractionLock();
        }
      ;
      if (gem != null) {
        this.level.gems.RemoveGem(gem);
        if (GemLibrary.instance.IsTimerBombItem(gem.libItem)) {
          this.level.PushTimerBombForGeneration(gem);
        }
        gem.Cleanup();
        targetCell.gem = null;
      }

      targetCell.AddQuicksand();
      this.cellsLayer.ShowQuicksand (targetCell, OnCleanupDone);
      return true;
    }
    return false;
  }

  /// <summary>
  /// Set by a counted move on levels with timer bombs; the pipeline counts the bombs down once and
  /// clears it.
  /// </summary>
  private bool needDecrimentTimerBombs;
  /// <summary>
  /// Set once the losing window has been shown for a blown bomb, so a repeated flow skips the
  /// explosion animation; the done callback clears it.
  /// </summary>
  private bool isTimerBombBlowed = false;

  /// <summary>
  /// Set when the winning bonus starts or the game finishes; with all stars earned it blocks swaps
  /// and makes generated gems count against colOfGenerateGemsAfrerWin.
  /// </summary>
  private bool generatorGemBound;
  private bool specialWin = false;
  /// <summary>
  /// Budget of gems generated after the win; once below zero, landings stop matching and the final
  /// score shower may run.
  /// </summary>
  private int colOfGenerateGemsAfrerWin;

  /// <summary>
  /// Rewinds one move: drops the newest snapshot, pops the one before and restores it, then
  /// rebuilds the views in dependency order. [S0, S1, S2] becomes [S0] with S1 restored, and the
  /// needSave set by the caller stores S1 again once the board settles.
  /// </summary>
  private void TryRewindTurnBack(Action callback) {
    this.isLoaded = false;
    this.ClearForRestore();
    this.saveList.RemoveAt (this.saveList.Count - 1);
    LevelDataSaver info = this.saveList [this.saveList.Count - 1];
    this.saveList.RemoveAt (this.saveList.Count - 1);

    Action OnRestoreDone =
      () => {

        this.cellsLayer.Load(this.level.cells);
        LoadColorRunnersForChameleons();
        this.gemsLayer.LoadFromSave(this.level);
        UpdateTornadoCenterCells();
        whirlsManager.TryFillCellViewList();
        whirlsManager.FillPlayPanel();
        this.cellsLayer.TryCreateHungryCats();
        callback();
        foreach (IvyMechanics ivyMechanics in this.ivyMechanicsList) {
          ivyMechanics.Reload();
        }
        this.isLoaded = true;
      }
    ;

    this.level.RestoreFromSave (info, OnRestoreDone);
  }

  /// <summary>
  /// Tears down views and transient content before a restore.
  /// </summary>
  private void ClearForRestore() {
    this.ClearMouses ();
    this.ClearHungryCats ();
    this.cellsLayer.Clear ();
    this.gemsLayer.Clear ();
    this.ClearTurnHint ();
    this.KillSelection ();
    ContentHelper.instance.cellContent.Clear ();
  }

  /// <summary>
  /// Full reset between levels: snapshots, queues, flags, selection, layers, level model and mice.
  /// </summary>
  public void Clear() {
    this.saveList.Clear ();
    this.delayedMatchCheck.Clear ();
    this.isPrimaryPlayLoop = true;
    this.finalEffectPopupDone = false;
    this.needDecrimentTimerBombs = false;
    this.ClearTurnHint();
    this.needSave = false;
    canGenerateSnitch = false;
    this.KillSelection ();
    this.gemsLayer.Clear ();
    this.cellsLayer.Clear ();
    this.level.Clear ();
    this.ClearMouses ();
  }

  private void ClearMouses() {
    foreach (MouseMechanics mouseMechanics in mouseMechanicsList)
    {
        mouseMechanics.Clear();
    }
    mouseMechanicsList.Clear();
  }

  private void ClearHungryCats() {
    if (HungryCatManager.Instance != null) {
      HungryCatManager.Instance.Clear();
    }
  }

  private List<GemData> hintGemsArray = new List<GemData>();
  /// <summary>
  /// Highlights the gems of a random available move, if there is one; runs from the Update timer or
  /// a scheduled call.
  /// </summary>
  private void ShowAvailableTurn() {
    if (!canShowAvailableTurn) {
      return;
    }
      this.hintGemsArray = this.level.gems.GetRandomTurnVariant();
      if (this.hintGemsArray != null) {
      	foreach(GemData gem in this.hintGemsArray) {
        	this.gemsLayer.ShowHint (gem);
      	}
      }
  }

  /// <summary>
  /// Schedules a hint by method name; AddInteractionLock cancels it through ClearTurnHint.
  /// </summary>
  private void TryStartHintTimer() {
    this.Invoke ("ShowAvailableTurn", this.hintDelayTime);
  }

  private void ClearTurnHint() {
    this.CancelInvoke ("ShowAvailableTurn");
  }

  /// <summary>
  /// Continues after the losing window: clears the play-done flag, releases two interaction locks,
  /// re-arms the timer check and enables the boost panel.
  /// </summary>
  public void ResumeGame() {
    LevelScene.playDone = false;
    this.RemoveInteractionLock();
    this.RemoveInteractionLock();
    this.CheckTimer();
    BoostsPanelController bpc = FindObjectOfType<BoostsPanelController>();
    bpc.SetEnabled(true);
  }

  public void Replay() {
     GlobalSceneManager.instance.ShowLevel(this.level.levelLib, null);
  }

  /// <summary>
  /// Cleans an ivy leg off the cell, queues a match check and refills.
  /// </summary>
  private void BlowIvyLeg(CellData cell) {
    ((IvyMechanics)cell.mechanics).CleanCell (cell);
    this.delayedMatchCheck.Add (cell);
    this.CheckCellUnlock (cell);
  }

  public void BlowIvyBody(CellData cell) {
    this.CheckCellUnlock(cell);
  }

  public UnityEngine.Vector3 GetCellViewGlobalPosition(CellData cellData) {
    return this.cellsLayer.cellViews[cellData].transform.position;
  }

  public void TransformGemToCatbomb(GemData gem) {
    this.TransformGem (gem, GemLibrary.instance.catBombItem, false);
  }

  public void TransformGemToBubble(GemData gem) {
    this.TransformGem (gem, GemLibrary.instance.bubbleItem, false);
  }

  /// <summary>
  /// Replaces the cell's gem with a snitch of the same colour, or a random level colour when there
  /// is no gem. The old gem is removed without a blast, the snitch is placed already fixed, and the
  /// cell is queued for a match check.
  /// </summary>
  public void GenerateSnitch (CellData targetCell) {
    ColorLibItem exactColor;
    if (targetCell.gem != null && targetCell.gem.color != null) {
      exactColor = targetCell.gem.color;
    } else {
      exactColor = ColorLibrary.instance.GetItem(this.level.levelLib.colors.GetRandomElement());
    }

    if (targetCell.gem != null) {
      this.level.gems.RemoveGem (targetCell.gem);
      this.gemsLayer.SilentRemoveGem (targetCell.gem);
    }
    
    GemData newSnitch = this.level.PopSnitch(exactColor);
    targetCell.gem = newSnitch;
    newSnitch.cell = targetCell;
    newSnitch.isFixed = true;
    this.level.gems.AddGem(newSnitch);
    this.gemsLayer.AddGem(newSnitch, targetCell.row, targetCell.col);

    this.delayedMatchCheck.Add (targetCell);
    this.CheckCellUnlock (targetCell);
  }

  /// <summary>
  /// Spends the snitch cleaner and sweeps every snitch off the board with the glove; the lock is
  /// released by the last step of AnimateRestoreSnitches.
  /// </summary>
  private void ProcessSnitchCleanerBoost()
  {
    this.AddInteractionLock("processSnitchCleanerBoost");

    LogTable.AddTransactionSpend(this.level.levelLib.id, this.activeBoost.id);
    UserData.instance.DecrementBoost (this.activeBoost.id);
    this._activeBoost = null;
    this.needSave = true;

    if (this.glove == null) {
      glove = (GameObject.Instantiate(Resources.Load("Glove")) as GameObject);
    }
    this.AnimateRestoreSnitches (new List<GemData> (this.level.snitches));

  }

  /// <summary>
  /// Moves a snitch one step for this move: in the top row it starts eating and is locked in place;
  /// otherwise it swaps with the nearest movable gem above, and the swap is checked for matches as
  /// a special swap that does not count for quicksand.
  /// </summary>
  private void MoveSnitch(GemData snitchToMove) {
    snitchToMove.movedThisTurn = true;
    if (snitchToMove.cell == null || !GemsLayer.gemViews.ContainsKey(snitchToMove)) {
      return;
    }

    AddInteractionLock("moveSnitch");

    if (snitchToMove.cell.isHighestCell)
    {
      snitchToMove.isEating = true;
      this.level.hasEatingSnitches = true;
      snitchToMove.AddCellLock();
      snitchToMove.AddHitLock();
      RemoveInteractionLock("moveSnitch");
      return;
    }
   
    CellData otherCell = this.GetCellForSnitch(snitchToMove);
    if (otherCell == null) {
      snitchToMove.movedThisTurn = true;
      RemoveInteractionLock("moveSnitch");
      return;
    }

    GemData primaryGem = snitchToMove;
    GemData secondaryGem = otherCell.gem;
    CellData primaryCell = snitchToMove.cell;
    CellData secondaryCell = otherCell;

    Action OnSwapDone =
      () => {

        primaryCell.SwapGemWith(secondaryCell);
        primaryGem.SwapCellWith(secondaryGem);

        // After the swap the snitch sits in the other cell, hence the reversed cell order.
        this.TryProcessMatchSwap(primaryGem, secondaryGem, secondaryCell, primaryCell, false, true);
        this.RemoveInteractionLock("moveSnitch");
        

      }
    ;

    this.gemsLayer.AnimateSwap(primaryGem, secondaryGem, OnSwapDone);
    this.gemsLayer.AnimateSnitchSwap (snitchToMove);
  }

  /// <summary>
  /// The nearest cell above that allows movement and holds a gem; another snitch already in the top
  /// row is passed over.
  /// </summary>
  private CellData GetCellForSnitch(GemData snitch) {
    for (CellData cell = snitch.cell.topCell; cell != null; cell = cell.topCell)
    {
      if (cell.IsAllowsForMovement() && cell.gem != null)
      {
        if (!cell.isHighestCell || !GemLibrary.instance.IsSnitchItem(cell.gem.libItem))
        {
          return cell;
        }
      }      
    }

    return null;
  }

  /// <summary>
  /// Brings snitches back after eating: clears the eating flags, drops the glove from 800 units
  /// above the board centre, then sweeps the snitches. The snapshots are reset to this state, so
  /// cancel-turn cannot go back past it.
  /// </summary>
  public void ProcessRestoreSnitches()
  {
    this.AddInteractionLock("processRestoreSnitches");

    this.level.hasEatingSnitches = false;
    this.level.snitchesEatingFinished = false;

    if (this.glove == null) {
      glove = (GameObject.Instantiate(Resources.Load("Glove")) as GameObject);
    }

    glove.transform.parent = PlayPanel.instance.transform;
    glove.transform.localPosition = Vector3.zero;
    var glovePos = glove.GetComponent<TweenPosition>();
    glovePos.from = glovePos.to = new Vector3(this.width * 0.5f - PlayPanel.CELL_WIDTH / 2, -(this.height * 0.5f - PlayPanel.CELL_HEIGHT / 2), - 115f);
    glovePos.from.y += 800f;
    glovePos.PlayForward();
    this.Invoke(glovePos.duration, () => this.AnimateRestoreSnitches(new List<GemData>(this.level.snitches)) );
    this.saveList.Clear();
    this.SaveLevelState();
  }

  /// <summary>
  /// Animates snitches one after another, 0.8 s each, chaining through the tween's finish callback.
  /// An eating snitch moves relative to its own view position, others to the board centre. After
  /// the last, the lock is released, every snitch still on a cell is destroyed without hitting its
  /// cell, and the glove retracts. The list must not be empty.
  /// </summary>
  public void AnimateRestoreSnitches(List<GemData> snitches, int current = 0) {
    GemData gemData = snitches [current];

    GemView gemView = GemsLayer.gemViews [gemData];
    this.gemsLayer.AnimateSnitchRestore (gemData);

    TweenPosition animator = gemView.transform.Find("Snitch").gameObject.GetComponent<SnitchView>().moveOutAnimator;

    animator.SetStartToCurrentValue();

    if (gemData.isEating) {
      animator.to = new Vector3(PlayPanel.instance.width * 0.5f - PlayPanel.CELL_WIDTH / 2 - gemView.transform.localPosition.x, -(PlayPanel.instance.height * 0.5f + gemView.transform.localPosition.y), gemView.transform.position.z);
    } else {
      animator.AnimateFromCurrentPosition(this.transform.position + new Vector3(this.width * 0.5f - PlayPanel.CELL_WIDTH / 2, -(this.height * 0.5f - PlayPanel.CELL_HEIGHT / 2)) - gemView.transform.position);
    }
    animator.duration = 0.8f;

    animator.ResetToBeginning();
    animator.enabled = true;
    animator.onFinished.Clear();
    animator.onFinished.Add(new EventDelegate(() =>
    {
      current++;
      if (current < snitches.Count)
      {
        AnimateRestoreSnitches(snitches, current);
      }
      else
      {
        this.RemoveInteractionLock("ProcessRestoreSnitches");
        foreach (GemData gd in snitches) {
          if (gd.cell != null) {
            this.HitSnitchGem(gd, gd.cell, true);
          }
        }

        glove.GetComponent<TweenPosition>().PlayReverse();
      }
    }));

  }

  /// <summary>
  /// Board-local coordinates put the centre of cell (0,0) at the origin with y growing upward, so
  /// the board centre is (width/2 − W/2, −(height/2 − H/2)); width 630 with 70-pixel cells gives x
  /// 280.
  /// </summary>
  public Vector3 GetPlayPanelLocalCenter() {
    return new Vector3(this.width * 0.5f - PlayPanel.CELL_WIDTH / 2, -(this.height * 0.5f - PlayPanel.CELL_HEIGHT / 2), 0);
  }

  public Vector3 GetPlayPanelLocalTopCenter() {
    return new Vector3(this.width * 0.5f - PlayPanel.CELL_WIDTH / 2, 0);
  }

  public Vector3 GetPlayPanelLocalTopLeftCorner() {
    return new Vector3(0, 0, 0);
  }

  public Vector3 GetPlayPanelLocalTopRightCorner() {
    return new Vector3(this.width - PlayPanel.CELL_WIDTH, 0, 0);
  }

  public Vector3 GetPlayPanelLocalBottomCenter() {
    return new Vector3(this.width * 0.5f - PlayPanel.CELL_WIDTH / 2, -this.height + PlayPanel.CELL_HEIGHT, 0);
  }

  /// <summary>
  /// The global versions convert the local points through this panel's transform.
  /// </summary>
  public Vector3 GetPlayPanelGlobalCenter() {
    return this.transform.TransformPoint(GetPlayPanelLocalCenter());
  }

  public Vector3 GetPlayPanelGlobalTopCenter() {
    return this.transform.TransformPoint(GetPlayPanelLocalTopCenter());
  }

  public Vector3 GetPlayPanelGlobalBottomCenter() {
    return this.transform.TransformPoint(GetPlayPanelLocalBottomCenter());
  }

  public Vector3 GetPlayPanelGlobalTopRightCorner() {
    return this.transform.TransformPoint(GetPlayPanelLocalTopRightCorner());
  }

  public Vector3 GetPlayPanelGlobalTopLeftCorner() {
    return this.transform.TransformPoint(GetPlayPanelLocalTopLeftCorner());
  }

  /// <summary>
  /// Chooses the smart boost to show. Candidates target either an element on the board or a level
  /// condition whose completion is positive and at most the item's progress, with
  /// progression_to_finish at least the percent left, and are sorted by weight. The best is
  /// dropped, keeping the pool, when the board lacks what its id is paired with below. Otherwise
  /// the first progress range containing it with budget left is spent and the two-turn countdown
  /// starts; then every candidate leaves the pool for good.
  /// </summary>
  private void CheckIfSmartBoostAvailible()
  {
    // && binds tighter than ||, so the filter has two alternatives: element-based items (condition
    // false) and condition-based items (condition true).
    _availibleSmartBoosts = _smartBoostItems
	    .Where(i => !i.condition && _cellsElements.Contains(i.element_id) && i.progression_to_finish >= level.PercentsLeftToLevelCompleteWhileTurnType || i.progression_to_finish >= level.PercentsLeftToLevelCompleteWhileTurnType && i.condition && _levelConditionsDict.ContainsKey(i.condition_id) && _conditionPercents.ContainsKey(i.condition_id) && i.progress >= _conditionPercents[i.condition_id] && _conditionPercents[i.condition_id] > 0)
	    .OrderByDescending(i => i.weight)
      .ToList();

    if (_availibleSmartBoosts.Count > 0)
    {
      if (_availibleSmartBoosts[0].boost_id == 28 && !IsDirtExist() ||
	        (_availibleSmartBoosts[0].element_id == 4 && !IsHasGarbageFirstLevel()) ||
	        (_availibleSmartBoosts[0].element_id == 7 && !IsHasGarbageSecondLevel()) ||
	        (_availibleSmartBoosts[0].element_id == 14 && !IsHasGarbageThirdLevel()) || 
	        (_availibleSmartBoosts[0].element_id == 19 && !level.hasTimerBombs) ||
          (_availibleSmartBoosts[0].element_id == 9 && !QuicksandExists) ||
          ((_availibleSmartBoosts[0].element_id == 1 || _availibleSmartBoosts[0].element_id == 2) && level.TestShellGoalDone()))
      {
        return;
      }

      for (int i = 0; i < _smartBoostRange.Count; i++)
      {
        if (_smartBoostRange[i]._range.ContainsValue(_availibleSmartBoosts[0].progression_to_finish) && _smartBoostRange[i]._counter > 0)
        {
          _smartBoostRange[i]._counter--;
          _turnsToShowSmartBoost = 2;

          _currentSmartBoostLibItem = _availibleSmartBoosts[0];
          break;
        }
      }

      ClearSmartBoostList();
    }
  }

  private void ShowSmartBoost(SmartBoostLibItem smartBoost)
  {
    if (OnSmartBoostShow != null)
    {
      OnSmartBoostShow(smartBoost);
    }
  }

  /// <summary>
  /// -1 keeps both the countdown and the zero-turn hide branch from firing until a new boost is
  /// chosen.
  /// </summary>
  public void HideSmartBoost()
  {
    _turnsToShowSmartBoost = -1;
    isSmartBoostShowing = false;
  }

  /// <summary>
  /// Re-shows the current smart boost 1 s after an orientation change, or reports it hidden.
  /// </summary>
  public  void OnChangeOrientationToLandscape(object sender, EventArgs e)
  {
    if (isSmartBoostShowing)
    {
      StartCoroutine(ShowSmartBoostCoroutine());
    }  else if (OnSmartBoostHide != null)
    {
      OnSmartBoostHide(gameObject);
    }
  }

  public  void OnChangeOrientationToPartrait(object sender, EventArgs e)
  {
    if (isSmartBoostShowing)
    {

      StartCoroutine(ShowSmartBoostCoroutine());
    }  else if (OnSmartBoostHide != null)
    {
      OnSmartBoostHide(gameObject);
    }
  }

  IEnumerator ShowSmartBoostCoroutine()
  {
    yield return new WaitForSeconds(1f);
    if (OnSmartBoostShow != null)
    {
      OnSmartBoostShow(_currentSmartBoostLibItem);
    }
  }


  /// <summary>
  /// Removes every candidate of this check from the pool by id, whether chosen or not.
  /// </summary>
  private void ClearSmartBoostList()
  {
    List<int> currItems = _availibleSmartBoosts.Select(currItem => currItem.id).ToList();
    _smartBoostItems.RemoveAll(item => currItems.Contains(item.id));
    _availibleSmartBoosts.Clear();
  }

  /// <summary>
  /// Smart boost callbacks for the UI: show with the chosen item, hide with this game object, and
  /// the end of the two-turn window.
  /// </summary>
  public Action<SmartBoostLibItem> OnSmartBoostShow;
  public Action<GameObject> OnSmartBoostHide;
  public Action<bool> OnSmartBoostShowChanged;
  public Action OnTwoTurnsPassed;
}
