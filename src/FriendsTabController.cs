/*
 * Shows a friends list in a grid whose column count follows device orientation: three columns in
 * landscape and two in portrait. TurnOnTab activates the tab, sets the column count and starts
 * ResetCoroutine. That coroutine hides the tab view by alpha, waits, resets the
 * InfiniteListPopulatorNew on the same object, waits again, shows the view and hides the global
 * loading indicator. OrientationController events are subscribed only while the component is
 * enabled, and each one repeats the column change and the reset. LoadItems needs Awake to have run
 * first, because Awake is where the list and the CanvasRenderer are fetched.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class FriendsTabController : MonoBehaviour
{
    private const int COLUMN_COUNT_LANDSCAPE = 3;
    private const int COLUMN_COUNT_PORTRAIT = 2;

    [SerializeField]
    private OrientationController orientationController;
    [SerializeField]
    private GridLayoutGroup itemsGrid;
    [SerializeField]
    private GameObject noFriendsMessage;

    private CanvasRenderer tabView;

    protected InfiniteListPopulatorNew infiniteList;


    /// <summary>
    /// The populator only accepts an ArrayList, so the entries are copied into one; the friend
    /// objects themselves are shared, not cloned.
    /// </summary>
    public void LoadItems(List<BaseFriendData> friendsList)
    {
        infiniteList.Load(new ArrayList(friendsList));
    }

    #region Unity events

    private void Awake()
    {
        infiniteList = GetComponent<InfiniteListPopulatorNew>();
        tabView = GetComponent<CanvasRenderer>();
    }

    private void OnEnable()
    {
        orientationController.ToLandscapeEvent += OnChangeOrientationToLandscape;
        orientationController.ToPortraitEvent += OnChangeOrientationToPortrait;
    }

    private void OnDisable()
    {
        orientationController.ToLandscapeEvent -= OnChangeOrientationToLandscape;
        orientationController.ToPortraitEvent -= OnChangeOrientationToPortrait;
    }

    /// <summary>
    /// Removing a handler that is not attached is a no-op for C# events, so repeating the OnDisable
    /// removals here is harmless.
    /// </summary>
    private void OnDestroy()
    {
        orientationController.ToLandscapeEvent -= OnChangeOrientationToLandscape;
        orientationController.ToPortraitEvent -= OnChangeOrientationToPortrait;
    }
    #endregion

    #region TurnOn/TurnOff events

    public void TurnOnTab(List<BaseFriendData> friendsList)
    {
        // Only the empty case is handled here; TurnOffTab is where the message is hidden again.
        if (friendsList.Count == 0)
        {
            noFriendsMessage.SetActive(true);
        }

        // The object is activated before StartCoroutine below, because Unity does not start a
        // coroutine on an inactive GameObject.
        gameObject.SetActive(true);
        if (orientationController.IsLandscape())
        {
            ChangeColumnCount(COLUMN_COUNT_LANDSCAPE);
        }
        else
        {
            ChangeColumnCount(COLUMN_COUNT_PORTRAIT);
        }

        StartCoroutine(ResetCoroutine());
    }

    public void TurnOffTab()
    {
        noFriendsMessage.SetActive(false);
        tabView.SetAlpha(0f);
        gameObject.SetActive(false);
        StopAllCoroutines();
    }
    #endregion

    #region OrientationController events
    private void OnChangeOrientationToLandscape(object sender, EventArgs e)
    {
        ChangeColumnCount(COLUMN_COUNT_LANDSCAPE);
        StartCoroutine(ResetCoroutine());
    }

    private void OnChangeOrientationToPortrait(object sender, EventArgs e)
    {
        ChangeColumnCount(COLUMN_COUNT_PORTRAIT);
        StartCoroutine(ResetCoroutine());
    }

    private void ChangeColumnCount(int columnCount)
    {
        itemsGrid.constraintCount = columnCount;
    }
    #endregion

    #region Helpers
    /// <summary>
    /// The view stays transparent for half of splashDuration, and the list is rebuilt while it is
    /// hidden. Worked example: with splashDuration 2, the reset happens after 1 s and the view
    /// reappears 0.5 s later.
    /// </summary>
    protected IEnumerator ResetCoroutine()
    {
        tabView.SetAlpha(0f);

        yield return new WaitForSeconds(GlobalSceneManager.splashDuration / 2f);

        infiniteList.Reset();

        yield return new WaitForSeconds(GlobalSceneManager.splashDuration / 4f);

        // activeSelf checks only the grid object's own flag, not its parents. The loading
        // indicator below is hidden either way.
        if (itemsGrid.gameObject.activeSelf)
        {
            tabView.SetAlpha(1f);
        }

        WindowsManager.instance.HideLoading();
    }
    #endregion
}
