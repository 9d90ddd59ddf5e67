/*
 * One purchasable row of the market window. Initialize fills the title, price, sprite and an
 * optional pack-count label from a MarketLibItem and binds dragging to the scroll view. For
 * single-boost items a label shows how many the user owns, greyed at zero. Buying spends in-game
 * money, applies the item's drops and may remove the row, then refreshes the boost labels through
 * MarketUI. Without enough money, the bank or an offline notice opens.
 */
using UnityEngine;

public class MarketWindowItemController : MonoBehaviour
{
    [SerializeField]
    UILabel titleLabel;
    [SerializeField]
    GameObject buyBtn;
    [SerializeField]
    GameObject infoBtn;
    [SerializeField]
    UILabel boostsCountLabel;
    [SerializeField]
    UILabel priceLabel;
    [SerializeField]
    UILabel countLabel;
    [SerializeField]
    UISprite sprite;
    [SerializeField]
    MarketLibItem marketData;
    [SerializeField]
    UIDragScrollView dragScrollView;

    /// <summary>
    /// Owned-count label colours: dark when the user has the boost, grey at zero.
    /// </summary>
    static Color darkColor = new Vector4(0.19f, 0.13f, 0.1f, 255 / 255f);
    static Color greyColor = new Vector4(0.5f, 0.5f, 0.5f, 255 / 255f);

    MarketUI marketUI;

    void Awake()
    {
        UIEventListener.Get(buyBtn).onClick += OnBuyClick;
        UIEventListener.Get(infoBtn).onClick += OnInfoClick;
    }

    void Start()
    {
        marketUI = FindObjectOfType<MarketUI>();
    }

    public void Initialize(MarketLibItem marketData, UIScrollView scrollView)
    {
        this.marketData = marketData;
        dragScrollView.scrollView = scrollView;
        titleLabel.text = LocaleManager.instance.GetItem(marketData.title);
        priceLabel.text = marketData.price.count.ToString();
        sprite.spriteName = marketData.GetSpriteName();

        var boosts = marketData.drops.GetBoostItems();
        // Pack size shows only for exactly one boost with a count above 1; e.g. a pack of 3 shows
        // 3, and a single boost hides the label.
        if (boosts != null && boosts.Count == 1 && boosts[0].count > 1)
        {
            countLabel.text = marketData.drops.GetBoostItems()[0].count.ToString();
            countLabel.gameObject.SetActive(true);
        }
        else
            countLabel.gameObject.SetActive(false);

        RefreshBoostsCountLabel();
    }

    public void RefreshBoostsCountLabel()
    {
        if (IsBoost())
        {
            boostsCountLabel.text = LocaleManager.instance.GetItem("market-window-boosts-count") + GetBoostsCount();
            ChangeColorByCount(GetBoostsCount());
        }
        else
            boostsCountLabel.text = string.Empty;
    }

    /// <summary>
    /// An item counts as a boost only when its drops hold exactly one boost item, which
    /// GetBoostsCount relies on when it reads index 0.
    /// </summary>
    bool IsBoost()
    {
        if (marketData.drops.GetBoostItems().Count == 1)
            return true;
        else
            return false;
    }

    int GetBoostsCount()
    {
        int value = 0;
        // TryGetValue leaves 0 when the user owns none of this boost.
        UserData.instance.boosts.TryGetValue(marketData.drops.GetBoostItems()[0].libItem, out value);
        return value;
    }

    void ChangeColorByCount(int count)
    {
        boostsCountLabel.color = count > 0 ? darkColor : greyColor;
    }

    void OnBuyClick(GameObject btn)
    {
        DebugLogger.StepTracking("Market", string.Format("OnBuyClick {0}", btn));
        // Balance is checked before anything is subtracted; a short balance opens the bank only
        // with network, otherwise an alert, and nothing is spent.
        if (!UserData.instance.money.TestCovers(marketData.price))
        {
            if (Garmerel.Native.Crossplatform.DeviceInfo.IsNetworkAvailable())
                WindowsManager.instance.ShowBank();
            else
                WindowsManager.instance.ShowInfo(LocaleManager.instance.GetItem("window-alert-title"),
                    LocaleManager.instance.GetItem("internet-alert"));
            return;
        }

        UserData.instance.money.SubtractMoney(marketData.price);
        LogTable.AddTransactionBuy(UserData.instance.levelStatistics.currentLevel, LogTable.TransactionType.MARKET, marketData.id, marketData.price.count);
        UserData.instance.ApplyDrops(marketData.drops);

        // Runs after ApplyDrops; when any of the item's buffs is in the user's buffs, the row is
        // destroyed and the grid rebuilt.
        if (BuffAlreadyExist())
        {
            RemoveItemAfterPurchase();
        }

        // Flag read by the scene panel's settings button, which saves before opening settings.
        marketUI.wasBought = true;
        WindowsManager.instance.ShowPopup(LocaleManager.instance.GetItem("buy-complete"));
        MarketUI.Instance.RefreshBoostsCountLabels();
    }

    bool BuffAlreadyExist()
    {
        foreach (var buff in marketData.drops.GetBuffItems())
        {
            if (UserData.instance.buffs.ContainsKey(buff.id))
            {
                return true;
            }
        }

        return false;
    }

    void RemoveItemAfterPurchase()
    {
        Destroy(gameObject);
        // Uses the MarketUI found in Start; when none was found, the row is destroyed without a
        // rebuild.
        if (marketUI != null)
        {
            marketUI.RebuildGrid();
        }
    }

    void OnInfoClick(GameObject btn)
    {
        // After the boost-buy window calls back, the same buff check and label refresh as in
        // OnBuyClick run.
        System.Action callback =
            () =>
            {
                if (BuffAlreadyExist())
                {
                    RemoveItemAfterPurchase();
                }

                MarketUI.Instance.RefreshBoostsCountLabels();
            };

        WindowsManager.instance.ShowBoostBuy(marketData, callback);
    }
}
