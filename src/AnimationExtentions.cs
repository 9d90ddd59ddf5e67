/*
 * Slides the level screen's UI elements in from offscreen when a level opens, with one layout for
 * landscape and one for portrait. LevelAnimatorBase.Animate fills three direction lists once
 * through the subclass's LoadAnimations. It then has the subclass start staggered element tweens
 * and the play-panel tween, each with its own direction signs. The lists gather the subclass's own
 * panel tweens plus the TweenPosition lists exposed by BoostsPanelController and
 * ConditionsPanelController. Because AddRange copies what those lists hold at that moment, only
 * tweens that exist at the first Animate call take part.
 */
using UnityEngine;
using System.Collections.Generic;

public class LevelAnimatorLandscape : LevelAnimatorBase
{
    [SerializeField] private Transform _boostPanel;
    [SerializeField] private BoostsPanelController boostPanelController;
    [SerializeField] private ConditionsPanelController conditionsPanelController;

    [SerializeField] private TweenPosition levelPanelAnimator;
    [SerializeField] private TweenPosition levelNumberAnimator;
    [SerializeField] private TweenPosition progressAnimator;

    protected override void LoadAnimations()
    {
        // List order sets the stagger order: each element starts one delay step after the one
        // before it.
        upOrLeftAnimatorsList.Add(levelPanelAnimator);
        upOrLeftAnimatorsList.Add(levelNumberAnimator);
        upOrLeftAnimatorsList.Add(progressAnimator);

        // Boost items slide in from the side opposite the level and condition panels.
        downOrRightAnimatorsList.AddRange(boostPanelController.AnimatorsList);

        upOrLeftAnimatorsList.AddRange(conditionsPanelController.AnimatorsList);

        isAnimationLoaded = true;
    }

    #region implemented abstract members of LevelAnimatorBase

    protected override void StartElementsAnimations()
    {
        // In landscape, the upper/left group and the center group come from the left (x sign -1,
        // the value of FROM_LEFT), and the boost group comes from the right.
        StartElementsAnimation(upOrLeftAnimatorsList, -1, 0);
        StartElementsAnimation(centerAnimatorsList, -1, 0);
        StartElementsAnimation(downOrRightAnimatorsList, 1, 0);
        // From here on, StartElementsAnimation reuses the recorded start positions instead of
        // reading the elements' current positions.
        isStartPositionsSet = true;
    }

    protected override void StartPanelAnimation()
    {
        // The play panel drops in from a full screen height above its final position.
        StartPanelAnimation(PanelFinalPosition, 0, 1);
    }


    #endregion
}

public class LevelAnimatorPortrait : LevelAnimatorBase
{
    [SerializeField] private Transform _boostPanel;
    [SerializeField] private BoostsPanelController boostPanelController;
    [SerializeField] private ConditionsPanelController conditionsPanelController;

    [SerializeField] private TweenPosition levelPanelAnimator;
    [SerializeField] private TweenPosition levelNumberAnimator;
    [SerializeField] private TweenPosition progressAnimator;

    protected override void LoadAnimations()
    {
        // Portrait order puts the progress tween before the level number, so the progress tween
        // starts one step earlier.
        upOrLeftAnimatorsList.Add(levelPanelAnimator);
        upOrLeftAnimatorsList.Add(progressAnimator);
        upOrLeftAnimatorsList.Add(levelNumberAnimator);

        downOrRightAnimatorsList.AddRange(boostPanelController.AnimatorsList);

        upOrLeftAnimatorsList.AddRange(conditionsPanelController.AnimatorsList);

        isAnimationLoaded = true;
    }

    #region implemented abstract members of LevelAnimatorBase

    protected override void StartElementsAnimations()
    {
        // In portrait, the upper group and the center group fall from above (y sign 1), and the
        // boost group rises from below.
        StartElementsAnimation(upOrLeftAnimatorsList, 0, 1);
        StartElementsAnimation(centerAnimatorsList, 0, 1);
        StartElementsAnimation(downOrRightAnimatorsList, 0, -1);
        isStartPositionsSet = true;
    }

    protected override void StartPanelAnimation()
    {
        // The play panel enters from a full screen width to the left.
        StartPanelAnimation(PanelFinalPosition, -1, 0);
    }

    #endregion
}

public abstract class LevelAnimatorBase : MonoBehaviour
{
    [SerializeField] protected LevelUI levelUI;
    [SerializeField] protected TweenPosition playPanelAnimator;
    [SerializeField] protected TweenPosition settingsBtnAnimator;

    /// <summary>
    /// Both subclasses read this as the end position of the play panel's tween.
    /// </summary>
    public Vector3 PanelFinalPosition { get; set; }

    protected List<TweenPosition> upOrLeftAnimatorsList = new List<TweenPosition>();
    protected List<TweenPosition> centerAnimatorsList = new List<TweenPosition>();
    protected List<TweenPosition> downOrRightAnimatorsList = new List<TweenPosition>();

    /// <summary>
    /// Set after the first element pass; until then, each element's current local position is taken
    /// as its resting position.
    /// </summary>
    protected bool isStartPositionsSet;
    protected bool isAnimationLoaded;

    protected const int NO_MOVE = 0;
    protected const int FROM_RIGHT = 1;
    protected const int FROM_LEFT = -1;
    protected const int FROM_UP = 1;
    protected const int FROM_DOWN = -1;

    protected const float ELEMENT_DURATION = 0.4f;
    protected const float SUM_DELAY = 0.25f;

    /// <summary>
    /// Lists are loaded only once because LoadAnimations appends; a second load would put each
    /// tween in its list twice and start it twice.
    /// </summary>
    public void Animate()
    {
        if (!isAnimationLoaded)
        {
            LoadAnimations();
        }
        StartElementsAnimations();
        StartPanelAnimation();
    }

    protected abstract void StartElementsAnimations();

    protected abstract void StartPanelAnimation();

    protected void StartElementsAnimation(List<TweenPosition> animatorsList, int directionX, int directionY)
    {
        // The offset is a quarter of the screen, scaled by levelUI.Ratio and signed by the
        // direction. Screen.width / 4 is integer division, so 1366 gives 341 before scaling.
        float xX = (Screen.width / 4) * levelUI.Ratio * directionX;
        float yY = (Screen.height / 4) * levelUI.Ratio * directionY;

        float totalDelay = 0;
        // Spreads the 0.25 s total across the list. With 5 elements, each starts 0.05 s after the
        // previous one, at 0, 0.05, 0.1, 0.15 and 0.2. An empty list divides by zero in float, but
        // then the loop never runs.
        float delay = SUM_DELAY / animatorsList.Count;

        foreach (TweenPosition animator in animatorsList)
        {
            if (!isStartPositionsSet)
            {
                animator.startPosition.x = new Vector3(animator.gameObject.transform.localPosition.x, 0).x;
                animator.startPosition.y = new Vector3(0, animator.gameObject.transform.localPosition.y).y;
            }
            // The tween target is always the recorded resting position, so the element ends where
            // it was laid out.
            animator.to.x = animator.startPosition.x;
            animator.to.y = animator.startPosition.y;

            animator.AnimateToStartPosition(new Vector2(xX, yY), totalDelay, ELEMENT_DURATION);
            totalDelay += delay;
        }
    }


    protected void StartPanelAnimation(Vector3 finalPosition, int directionX, int directionY)
    {
        // The panel offset is a full screen rather than a quarter, with the same Ratio scaling and
        // direction signs.
        float xX = (Screen.width) * levelUI.Ratio * directionX;
        float yY = (Screen.height) * levelUI.Ratio * directionY;

        float delay = 0.65f;

        playPanelAnimator.AnimateToPosition(finalPosition, new Vector2(xX, yY), 0, delay);
    }


    /// <summary>
    /// Jumps every element tween in the three lists, and then the play-panel tween, to their end
    /// state through RewindToEnd.
    /// </summary>
    private void StopAnimations()
    {
        // level ui animations
        foreach (TweenPosition animator in upOrLeftAnimatorsList)
        {
            animator.RewindToEnd();
        }
        foreach (TweenPosition animator in centerAnimatorsList)
        {
            animator.RewindToEnd();
        }
        foreach (TweenPosition animator in downOrRightAnimatorsList)
        {
            animator.RewindToEnd();
        }

        // play button animation

        playPanelAnimator.RewindToEnd();
    }

    protected abstract void LoadAnimations();
}
