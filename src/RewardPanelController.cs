/*
 * Shows a list of boost rewards in either a horizontal or a vertical panel, chosen by screen
 * orientation. Initialize stores the boosts and UpdateOrientation re-runs the same activation.
 * Each activation hides both panels, then shows and re-initializes the grid of the matching one.
 */
using System.Collections.Generic;
using UnityEngine;

public class RewardPanelController : MonoBehaviour
{
   [SerializeField]
    private GameObject _closeButton;
    [SerializeField]
    private GameObject _horizontalPanel;
    [SerializeField]
    private GameObject _verticalPanel;
    [SerializeField]
    private BoostGridController _horizontalGridController;
    [SerializeField]
    private BoostGridController _verticalGridController;

    private List<BoostDropItem> _boosts;

    public void Initialize(ScreenOrientation orientation, List<BoostDropItem> boosts)
    {
        _boosts = boosts;
        ActivatePanel(orientation);
    }

    private void ActivatePanel(ScreenOrientation orientation)
    {
        // With no boosts nothing changes and the panels keep their previous state.
        if (_boosts == null)
        {
            return;
        }

        TurnOffPanels();
        ShowRelevantPanel(orientation);
    }

    private void TurnOffPanels()
    {
        if (_horizontalPanel != null)
        {
            _horizontalPanel.SetActive(false);
        }

        if (_verticalPanel != null)
        {
            _verticalPanel.SetActive(false);
        }
    }

    private void ShowRelevantPanel(ScreenOrientation orientation)
    {
        // Main.IsOrientationLandscape decides the panel. If that panel's reference is missing,
        // both stay hidden.
        if (Main.IsOrientationLandscape(orientation))
        {
            if (_horizontalPanel != null)
            {
                _horizontalPanel.SetActive(true);
                _horizontalGridController.Initialize(_boosts);
            }
        }
        else
        {
            if (_verticalPanel != null)
            {
                _verticalPanel.SetActive(true);
                _verticalGridController.Initialize(_boosts);
            }
        }
    }

    public void UpdateOrientation(ScreenOrientation orientation)
    {
        ActivatePanel(orientation);
    }
}
