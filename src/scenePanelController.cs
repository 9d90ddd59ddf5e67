/*
 * Top panel of a scene that shows money and lives, with back, bank, lives and settings buttons.
 * Awake hooks the buttons and the money and life change events and fills both labels at once;
 * OnDestroy removes the same handlers. While lives are not full, the lives button is shown with a
 * narrower label, and UpdateLifeTime reschedules itself every second until they are full.
 */
using UnityEngine;

public class ScenePanelController : MonoBehaviour
{
    [SerializeField]
    GameObject backButton;
    [SerializeField]
    GameObject settingsButton;
    [SerializeField]
    GameObject livesButton;
    [SerializeField]
    GameObject bankButton;
    [SerializeField]
    UILabel moneyCountLabel;
    [SerializeField]
    UILabel lifesCountLabel;

    MarketUI marketUI;

    void Awake()
    {
        UIEventListener.Get(backButton).onClick += OnBackClick;
        UIEventListener.Get(bankButton).onClick += OnBankClick;
        UIEventListener.Get(livesButton).onClick += OnLivesClick;
        UIEventListener.Get(settingsButton).onClick += OnSettingsClick;

        UserData.instance.money.onMoneyChange += OnMoneyChange;
        OnMoneyChange();

        UserData.instance.life.onLifesChange += OnLifesChange;
        OnLifesChange();
    }

    void UpdateLifeTime()
    {
        if (!UserData.instance.life.isFull)
        {
            // Rescheduled every second while lives are below full; once full, the chain stops.
            this.Invoke(1f, UpdateLifeTime);
            livesButton.SetActive(true);
            lifesCountLabel.width = 70;
            lifesCountLabel.transform.localPosition = new Vector3(100f, 33f, 0f);
        }
        else
        {
            livesButton.SetActive(false);
            lifesCountLabel.width = 110;
            lifesCountLabel.transform.localPosition = new Vector3(117f, 33f, 0f);
        }
    }

    void OnLifesChange()
    {
        // e.g. 3 of 5 lives show 3, then the slash and 5 in NGUI colour markup.
        lifesCountLabel.text = UserData.instance.life.count + "[FEDE59]/" + UserData.instance.life.maxCount + "[-]";
        UpdateLifeTime();
    }

    void OnMoneyChange()
    {
        // Shows only the balance of the currency with id 2 from CurrencyLibrary.
        CurrencyLibItem currency = CurrencyLibrary.instance.GetItem(2);
        moneyCountLabel.text = UserData.instance.money.GetCount(currency).ToString();
    }

    void OnBackClick(GameObject btn)
    {
        // Requires a ScrollableUI on the same object; the exit animation starts before the
        // build-specific promotion.
        gameObject.GetComponent<ScrollableUI>().AnimateForExit();

        if (Main.instance.pfevents.BuildName() == PFEvents.VK_AND)
        {
            UnityAdsPromotion.Instance.ShowPromo();
        }
    }

    void OnBankClick(GameObject btn)
    {
        // The bank opens only with network; offline, the localized internet alert is shown
        // instead.
        if (Garmerel.Native.Crossplatform.DeviceInfo.IsNetworkAvailable())
            WindowsManager.instance.ShowBank();
        else
            WindowsManager.instance.ShowInfo(LocaleManager.instance.GetItem("window-alert-title"),
                LocaleManager.instance.GetItem("internet-alert"));
    }

    void OnLivesClick(GameObject btn)
    {
        WindowsManager.instance.ShowNoLives();
    }

    void OnSettingsClick(GameObject btn)
    {
        marketUI = FindObjectOfType<MarketUI>();
        // A purchase made in the market window is saved once before settings open, and the flag is
        // cleared.
        if (marketUI && marketUI.wasBought)
        {
            marketUI.wasBought = false;
            UserData.instance.Save(true);
        }
        
        WindowsManager.instance.ShowSettings();
    }

    void OnDestroy()
    {
        UIEventListener.Get(backButton).onClick -= OnBackClick;
        UIEventListener.Get(bankButton).onClick -= OnBankClick;
        UIEventListener.Get(livesButton).onClick -= OnLivesClick;
        UIEventListener.Get(settingsButton).onClick -= OnSettingsClick;

        UserData.instance.money.onMoneyChange -= OnMoneyChange;
        UserData.instance.life.onLifesChange -= OnLifesChange;
    }
}
