/*
 * Shows one gem on the board and moves it. Load gets a view state from GemViewStateFactory, lets
 * it build the clip, then adds extra-time and timer-bomb overlays and fades the clip in. Moves run
 * as a TweenPosition ending in OnFinished, or as a spiral stepped in FixedUpdate ending in
 * OnFinish; both share inMove, tempToPos and animationCallback. Blow, ShowTransformation, Cleanup
 * and Reload remove the overlays before the state forces any transform-in and releases or swaps
 * its clips.
 */
using System;
using UnityEngine;

public class GemView : MonoBehaviour
{
    public static float SCALE = 0.4f;
    public static Vector3 SCALE_VECTOR = new Vector3(SCALE, SCALE);
    /// <summary>
    /// Angle step per fixed update: 16 degrees in radians, about 0.279, so a spiral over 4π (720
    /// degrees) takes about 45 steps.
    /// </summary>
    public static double stepFor = 16.0 * Math.PI / 180.0;
    private const float SWAP_TIME = 0.2f;
    public GemData gem;
    private BaseGemViewState state;
    private GameObject extraTime;
    private GameObject timerBomb;
    private System.Action animationCallback;
    private GemBounceProcessor bounceProcessor;

    public float Step;

    public bool spiralPlay;
    public double time;

    public Vector2 centr;
    public float angle;

    TweenPosition tween;

    Vector3 from;
    public Vector3 tempToPos;

    bool inMove;

    void Awake()
    {
        ShowSelection(false);
    }

    void FixedUpdate()
    {
        if (bounceProcessor != null)
        {
            // The processor is dropped once inactive, so a finished bounce costs nothing on later
            // steps.
            if (bounceProcessor.isActive)
            {
                bounceProcessor.Update();
            }
            else
            {
                bounceProcessor = null;
            }
        }

        if (spiralPlay)
        {
            // A positive stepFor runs time down toward 0 and the spiral inward; a negative one
            // runs it up toward 4π.
            time -= stepFor;
            SpiralShuffle(time);

            if (time < 0 || time > Math.PI * 4)
            {
                spiralPlay = false;
                // Only the outward run snaps to the exact cell spot, column times cell width and
                // minus row times cell height.
                if (stepFor < 0)
                    gameObject.transform.localPosition = new Vector3(gem.cell.col * PlayPanel.CELL_WIDTH, -gem.cell.row * PlayPanel.CELL_HEIGHT);
                OnFinish();
            }
        }
    }

    public void SpiralShuffle(double t)
    {
        // Archimedean spiral: the radius grows by Step per full turn, so t = 2π gives R = Step and
        // t = 4π gives 2·Step; offsets are truncated to whole units before centr is added.
        double R = Step * t / (2 * Math.PI);
        var x = (int)(R * System.Math.Cos(t - angle)) + centr.x;
        var y = (int)(R * System.Math.Sin(t - angle)) + centr.y;

        gameObject.transform.localPosition = new Vector3(x, y);
    }

    public void Load(GemData gem, BubbleController bC = null)
    {
        // Removes a "Catbomb" child made by CatbombGemViewState, so a reused view does not keep it
        // from an earlier gem.
        if (transform.Find("Catbomb"))
            Destroy(transform.Find("Catbomb").gameObject);

        this.gem = gem;
        if (bC != null)
        {
            this.gem.bubbleController = bC;
        }
        // Null for an unknown kind.
        state = GemViewStateFactory.CreateState(gem);

        gameObject.SetActive(true);
        // State is null when the factory matches no kind; the gem then gets no clip and no fade,
        // but the overlays below still load.
        if (state != null)
            state.Load(gem, this);

        if (gem.containsExtraTime)
        {
            LoadExtraTime();
        }

        if (gem.libItem.id == GemLibrary.ID_TIMER_BOMB)
        {
            LoadTimerBomb(gem.turnsTillExplosion);
        }

        if (state != null && state.mc != null)
        {
            // A pooled clip may already carry the tween, so it is reused and restarted from 0 to
            // full alpha over 0.15 seconds.
            tk2dTweenAlpha alphaTween = state.mc.gameObject.GetComponent<tk2dTweenAlpha>();
            if (alphaTween == null)
            {
                alphaTween = state.mc.gameObject.AddComponent<tk2dTweenAlpha>();
            }

            alphaTween.from = 0;
            alphaTween.to = 1f;
            alphaTween.duration = 0.15f;
            alphaTween.ResetToBeginning();
            alphaTween.PlayForward();
        }
    }

    private void LoadExtraTime()
    {
        extraTime = Instantiate(ContentHelper.instance.specialEffect.extraTime);
        extraTime.transform.parent = transform;
        extraTime.transform.localPosition = new Vector3(0, -15f, -1f);
    }

    public GameObject TimerBomb
    {
        get { return timerBomb; }
        set { timerBomb = value; }
    }

    private void LoadTimerBomb(int timer)
    {
        if (timerBomb != null)
        {
            Destroy(timerBomb);
            timerBomb = null;
        }

        timerBomb = Instantiate(ContentHelper.instance.specialEffect.timerBomb);
        timerBomb.transform.parent = transform;
        timerBomb.transform.localPosition = new Vector3(0f, -5f, -10f);
        timerBomb.GetComponent<UILabel>().text = timer.ToString();

        SetBombTimerVisibility();
    }

    public void SetBombTimerVisibility()
    {
        if (timerBomb != null && gem != null && gem.cell != null)
        {
            // The counter is hidden while the gem's cell has dirt and shown otherwise.
            timerBomb.SetActive(!gem.cell.HasDirt);
        }
    }

    private void CleanExtraTime()
    {
        if (extraTime != null)
        {
            Destroy(extraTime);
            extraTime = null;
        }
    }

    private void CleanTimerBomb()
    {
        if (timerBomb != null)
        {
            Destroy(timerBomb);
            timerBomb = null;
        }
    }

    public void ShowSelection(bool visible)
    {
        GetSelectionTransform().gameObject.SetActive(visible);
    }

    public Transform GetSelectionTransform()
    {
        return transform.Find("Selection");
    }

    public void AnimatePosition(int dx, int dy, bool backMode, float timeAdjustment, System.Action callback)
    {
        // A move still running is finished first, snapping to its target and firing its callback,
        // before the new tween starts.
        if (inMove)
        {
            OnFinished();
        }

        inMove = true;
        animationCallback = callback;

		tween = gameObject.GetComponent<TweenPosition>();

        from = gameObject.transform.localPosition;

        tween.ResetToBeginning();
        tween.eventReceiver = tween.gameObject;
        tween.callWhenFinished = "OnFinished";
        tween.animationCurve = AnimationCurve.Linear(0, 0, 1, 1);
        tween.style = UITweener.Style.Once;
        tween.from = from;
        // dy is negated because rows go down the screen; dx 0 and dy 80 move the gem 80 units
        // down.
        tween.to = tween.from + new Vector3(dx, -dy);
        tempToPos = tween.to;
        // A timeAdjustment of 0.1 gives a 0.3-second move.
        tween.duration = SWAP_TIME + timeAdjustment;
        tween.PlayForward();
    }

    public void AnimateSpiral(System.Action callback)
    {
        inMove = true;

        if (stepFor > 0)
        {
            tempToPos = transform.localPosition;
        }

        animationCallback = callback;
    }

    void OnFinish()
    {
        inMove = false;
        if (animationCallback != null)
        {
            animationCallback();
        }
    }

    void OnFinished()
    {
        inMove = false;

        // Forces the exact target in case the tween stopped short of it.
        if (tween.value != tempToPos)
        {
            tween.value = tempToPos;
        }

        if (animationCallback != null)
        {
            animationCallback();
        }
    }

    public void BlowAndSelfRemove(System.Action<MovieClip, MovieClip, System.Action> showPartsFunc)
    {
        CleanExtraTime();
        CleanTimerBomb();

        state.TryForceTransformIn();
        state.Blow();

        gem = null;

        gameObject.SetActive(false);
    }

    public void AnimateBounce(GemBounceProcessor bounceProcessor)
    {
        this.bounceProcessor = bounceProcessor;
    }

    public void ShowTransformation()
    {
        CleanExtraTime();
        CleanTimerBomb();

        state.TryForceTransformIn();
        // TransformOut may return a new state object that takes over the gem clip; afterwards only
        // extra time is reloaded, not the timer bomb.
        state = state.TransformOut();

        if (gem.containsExtraTime)
        {
            LoadExtraTime();
        }
    }

    public void Cleanup()
    {
        CleanExtraTime();
        CleanTimerBomb();

        if (state != null)
        {
            state.TryForceTransformIn();
            state.Cleanup();
        }

        gem = null;

        gameObject.SetActive(false);
    }

    public void ShowHint()
    {
        state.ShowHint();
    }

    public void Reload(GemData newGem)
    {
        CleanExtraTime();
        CleanTimerBomb();

        if (state != null)
        {
            state.TryForceTransformIn();
            state.Cleanup();
        }

        // Load runs only after the old state has pushed its clips back, so they are in their pools
        // again before the new gem pops its own.
        Load(newGem);
    }

    public BaseGemViewState State
    {
        get { return state; }
    }
}
