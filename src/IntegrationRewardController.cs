/*
 * Reward window for a finished integration. Init opens it, titles it with the localized
 * integration name, and lists each boost from the integration's drops in the grid. The take and
 * close buttons both do the same thing: close the window and run the base close handling.
 */
using UnityEngine;


public class IntegrationRewardController : WindowController {
    
    [SerializeField]
    private UILabel _title;
    
    [SerializeField]
    private UIButton _takeBtn;
    [SerializeField]
    private UIButton _closeBtn;
    
    [SerializeField]
    private UIGrid _grid;
    
    [SerializeField]
    private GameObject _boostPrefab;

    [SerializeField]
    private UILabel _takeBtnLabel;
    
    private IntegrationLibItem _currentIntegration;
    
    /// <summary>
    /// _currentIntegration has to be stored before SetBoostGrid, which reads its drops.
    /// </summary>
    public void Init(IntegrationLibItem integration) {

        Open(true);

        _currentIntegration = integration;

        var s = LocaleManager.instance.GetItem("integration-reward-window-title");
        // The localized title holds a "{world}" placeholder, which is replaced by the
        // integration's own localized title.
        _title.text = s.Replace("{world}", LocaleManager.instance.GetItem(integration.title));
        
        _takeBtnLabel.text = LocaleManager.instance.GetItem("present-window-button-give-gift-web");

        SetBoostGrid();
    }

    private void Awake() {
        UIEventListener.Get(_takeBtn.gameObject).onClick += OnTakeBtnClick;
        UIEventListener.Get(_closeBtn.gameObject).onClick += OnCloseBtnClick;
    }

    protected override void OnDestroy() {
        UIEventListener.Get(_takeBtn.gameObject).onClick -= OnTakeBtnClick;
        UIEventListener.Get(_closeBtn.gameObject).onClick -= OnCloseBtnClick;
        base.OnDestroy();
    }

    private void OnTakeBtnClick(GameObject btn) {
        Close(false, true);
        base.OnClosed();
    }

    private void OnCloseBtnClick(GameObject btn) {
        Close(false, true);
        base.OnClosed();
    }
    
    private void SetBoostGrid() {
        BoostDropItem[] boosts = _currentIntegration.drops.GetBoostItems().ToArray();
        foreach (BoostDropItem boost in boosts) {
            BoostLibItem boostLibItem = BoostLibrary.instance.GetItem(boost.libItem);
            // AddChild parents each new cell under the grid, one cell per boost drop, loaded with
            // that boost's library item and count.
            IntegrationBoostItemController itemController = NGUITools.AddChild(_grid.gameObject, _boostPrefab).GetComponent<IntegrationBoostItemController>();
            itemController.Load(boostLibItem, boost.count);
        }
    }	
}
