using UnityEngine;

/// <summary>
/// Popup on the map after the kitten is caught; the reward itself is granted by CatchMeManager.
/// </summary>
public class CatchMeRewardController : WindowController {

    [SerializeField]
    private UILabel _title;

    [SerializeField]
    private UIButton _takeBtn;

    public void Init() {
        Open(true);
        _title.text = LocaleManager.instance.GetItem("catchMe_reward_title");
        UIEventListener.Get(_takeBtn.gameObject).onClick += OnTakeBtnClick;
    }

    protected override void OnDestroy() {
        UIEventListener.Get(_takeBtn.gameObject).onClick -= OnTakeBtnClick;
        base.OnDestroy();
    }

    private void OnTakeBtnClick(GameObject btn) {
        Close(false, true);
        base.OnClosed();
    }
}
