/*
 * Drives one friends tab: it fills the grid populator with friend data, shows or hides the tab,
 * and switches between three and two columns when the orientation changes. Every load, show and
 * orientation change starts ResetCoroutine. It hides the panel (alpha 0), lays out the populator,
 * grid and scroll view again in three timed passes, and shows the panel only if the grid is still
 * active. Then it hides the global loading indicator. TurnOffTab stops running coroutines, so a
 * pending reset cannot bring back the panel of a tab that was turned off.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TabFriendsTabController : MonoBehaviour
{
    private const int COLUMN_COUNT_LANDSCAPE = 3;
    private const int COLUMN_COUNT_PORTRAIT = 2;

    [SerializeField] protected TabFriendsInfiniteListPopulator infiniteList;
    [SerializeField] protected TabFriendsWindowController windowController;
    [SerializeField] private OrientationController orientationController;
    [SerializeField] private UIGrid itemsGrid;
    [SerializeField] private UIScrollView scrollView;
    [SerializeField] private UIPanel scrollViewUIPanel;
    [SerializeField] private GameObject noFriendsMessage;

    public void LoadItems(List<BaseFriendData> friendsList)
    {
        infiniteList.Load(new ArrayList(friendsList));
        StartCoroutine(ResetCoroutine());
    }

    private void Awake()
    {
        orientationController.ToLandscapeEvent += OnChangeOrientationToLandscape;
        orientationController.ToPortraitEvent += OnChangeOrientationToPortrait;
    }

    private void OnDestroy()
    {
        orientationController.ToLandscapeEvent -= OnChangeOrientationToLandscape;
        orientationController.ToPortraitEvent -= OnChangeOrientationToPortrait;
    }

    public void TurnOnTab(List<BaseFriendData> friendsList)
    {
        // An empty list only adds the empty-list message; the grid is still turned on and reset.
        // Only TurnOffTab turns the message off again.
        if (friendsList.Count == 0)
        {
            noFriendsMessage.SetActive(true);
        }
        
        WindowsManager.instance.ShowLoading();
        itemsGrid.gameObject.SetActive(true);
        StartCoroutine(ResetCoroutine());
    }

    public void TurnOffTab()
    {
        noFriendsMessage.SetActive(false);
        itemsGrid.gameObject.SetActive(false);
        scrollViewUIPanel.alpha = 0;
        StopAllCoroutines();
    }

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
        // Grid and populator must agree on the column count, or rows placed by the grid and by the
        // pool math would differ.
        itemsGrid.maxPerLine = columnCount;
        infiniteList.SetColumnCount(columnCount);
    }

    /// <summary>
    /// Lays out in three passes separated by waits of half, a quarter and a quarter of
    /// splashDuration; for example, 2 s gives waits of 1, 0.5 and 0.5 s. The last pass calls
    /// LateReset instead of Reset.
    /// </summary>
    protected IEnumerator ResetCoroutine()
    {
        scrollViewUIPanel.alpha = 0;

        infiniteList.Reset();
        itemsGrid.Reposition();
        scrollView.ResetPosition();
        yield return new WaitForSeconds(GlobalSceneManager.splashDuration / 2);

        infiniteList.Reset();
        itemsGrid.Reposition();
        scrollView.ResetPosition();
        yield return new WaitForSeconds(GlobalSceneManager.splashDuration / 4);

        itemsGrid.Reposition();
        scrollView.ResetPosition();
        infiniteList.LateReset();
        yield return new WaitForSeconds(GlobalSceneManager.splashDuration / 4);

        // The tab may be turned off during the waits; then alpha stays 0, but the loading
        // indicator is still hidden below.
        if (itemsGrid.gameObject.activeSelf)
        {
            scrollViewUIPanel.alpha = 1;
        }

        WindowsManager.instance.HideLoading();
    }
}
