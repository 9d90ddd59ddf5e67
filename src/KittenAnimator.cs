/*
 * Moves a kitten along a path on the map while the camera follows it vertically, then shows a hint
 * popup. CreatePath takes the path points and builds a matching camera path that keeps the
 * camera's x and caps y at the map's maxY. When the chase manager asks for a run, Run locks input
 * and tweens both the kitten and the camera over three seconds. At each waypoint, a run animation
 * is chosen from the direction to the next point. The last waypoint switches to idle, shows the
 * hint and moves the camera back to its start height, where input is unlocked.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using DG.Tweening;
using System.Collections;


public class KittenAnimator : MonoBehaviour
{

    [SerializeField] private GameObject _hint;

    /// <summary>
    /// Kitten waypoints, in the order the dictionary enumerates its values.
    /// </summary>
    private List<Vector3> _path = new List<Vector3>();
    private List<Vector3> _cameraPath = new List<Vector3>();
    /// <summary>
    /// Captured in Start; after a run, the camera returns to this y.
    /// </summary>
    private Vector3 _cameraStartPosition;
    private Animator _anim;
    private SpriteRenderer _sr;

    private void Start()
    {
        _anim = GetComponent<Animator>();
        _sr = GetComponent<SpriteRenderer>();
        _cameraStartPosition = GlobalSceneManager.instance.mainCamera.transform.localPosition;
    }

    public void CreatePath(Dictionary<int, Vector3> path)
    {
        // The order follows the dictionary's enumeration order, not a sort by key.
        _path = path.Values.ToList();
        _cameraPath.Clear();
        float camX = GlobalSceneManager.instance.mainCamera.transform.localPosition.x;
        foreach (var point in _path)
        {
            // Camera y is capped, so with maxY 500 a point at y 620 gives a camera target y of
            // 500.
            if(point.y > MapScene.instance.maxY)
                _cameraPath.Add(new Vector3(camX, MapScene.instance.maxY, point.z));
            else
                _cameraPath.Add(new Vector3(camX, point.y, point.z));
        }
    }

    public void Run()
    {
        if (CatchMeManager.Instance.NeedToRun)
        {
            HiderWithHighlightedAreaManager.Instance.IsLock = true;
            HiderWithHighlightedAreaManager.Instance.SetInputRestrictions();
            CatchMeManager.Instance.IsRunning = true;
            // Catmull-Rom curve through the waypoints with linear easing; each waypoint change
            // calls CheckTweenDirection.
            transform.DOPath(_path.ToArray(), 3f, PathType.CatmullRom).OnWaypointChange(CheckTweenDirection).SetEase(Ease.Linear);

            // The camera tween lasts the same 3 s so both arrive together, but it follows straight
            // segments.
            GlobalSceneManager.instance.mainCamera.transform.DOPath(_cameraPath.ToArray(), 3f, PathType.Linear);
        }
        else
        {
            // When no run is needed, the hint appears only if more than one level remains.
            if (UserData.instance.catchMe.LevelsLeft > 1)
                ShowTargetPopup();
        }
    }

    void CheckTweenDirection(int waypointId)
    {
        // Every waypoint except the last is compared with the next one.
        if (_path.Count - 1 != waypointId)
        {
            float xFactor = _path[waypointId + 1].x - _path[waypointId].x;
            float yFactor = _path[waypointId + 1].y - _path[waypointId].y;
            // A rise of more than 70 plays the back run and a drop of more than 70 plays the
            // forward run. Otherwise the side run plays, flipped when moving left: a move of x
            // −30, y 20 gives a flipped side run. With x unchanged and a small y change, the
            // animation is left as it is.
            if (yFactor > 70f)
            {
                _anim.Play("Run_back");
                _sr.flipX = false;
            }
            else if (yFactor < -70f)
            {

                _anim.Play("Run_forward");
                _sr.flipX = false;
            }
            else
            {
                if (xFactor > 0 && yFactor < 70f)
                {
                    _anim.Play("Run_side");
                    _sr.flipX = false;
                }
                else if (xFactor < 0 && yFactor < 70f)
                {
                    _anim.Play("Run_side");
                    _sr.flipX = true;
                }
            }
        }
        else
        {
            _anim.Play("Idle");
            _sr.flipX = false;
            // Reaching the last waypoint ends the run.
            ShowTargetPopup();
            StartCoroutine(AnimateCameraToStartPosition());
        }
    }

    void ShowTargetPopup()
    {
        GameObject hint = Instantiate(_hint, transform, false);
        // Placed 1.75 units above the kitten in its local space.
        hint.transform.localPosition = new Vector3(0f, 1.75f, 0f);
        hint.GetComponent<CatchMeHintWindow>().Init(this);
        // Clicking the hint destroys it; its own timer also destroys it when the time runs out.
        UIEventListener.Get(hint).onClick += onHintClick;
    }

    void onHintClick(GameObject go)
    {
        Destroy(go);
    }
    
    IEnumerator AnimateCameraToStartPosition()
    {
        // The camera waits one second before returning.
        yield return new WaitForSeconds(1f);
        GlobalSceneManager.instance.mainCamera.transform.DOLocalMoveY(_cameraStartPosition.y, 1f, false)
            .OnComplete(()=>
            {
                // Input is unlocked only when the camera tween completes.
                HiderWithHighlightedAreaManager.Instance.IsLock = false;
                HiderWithHighlightedAreaManager.Instance.RemoveInputRestrictions();
                CatchMeManager.Instance.IsRunning = false;
            });

        // Checked as soon as the camera tween starts, not when it finishes.
        if (UserData.instance.catchMe.nextZoneContinue)
        {
            gameObject.SetActive(false);
        }
    }
   
}
