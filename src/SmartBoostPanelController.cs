/*
 * Shows a purchase popup for a smart boost offered by PlayPanel and handles the purchase.
 * PlayPanel's show and hide events and the close and buy buttons are wired in Start and unwired in
 * OnDestroy. ShowSmartBoost either dismisses the offer, flashes a boost the player already owns,
 * or fills the popup and slides it in. OnBuyClick charges the stored price, applies the boost
 * through CheckIfNeedToAutoUseBoost and hides the popup. The buy path reads the item and price
 * that were stored when the popup opened.
 */
using System.Linq;

public class SmartBoostPanelController : UnityEngine.MonoBehaviour
{
	/// <summary>
	/// Slides the popup in with PlayForward and out with PlayReverse.
	/// </summary>
	[UnityEngine.HideInInspector]
	public TweenPosition _positionTweener;

	private SmartBoostLibItem _currentSmartBoostItem;

	private MarketLibItem _currentMarketLibItem;

	private Price _smartBoostPrice;

	/// <summary>
	/// Boost ids for which the popup is never shown; filled in Start.
	/// </summary>
	private System.Collections.Generic.List<int> _bannedBoosts;

	[UnityEngine.SerializeField]
	private UISprite _boostIcon;

	[UnityEngine.SerializeField]
	private UIButton _closeButton;

	[UnityEngine.SerializeField]
	private UIButton _buyBtn;

	[UnityEngine.SerializeField]
	private UILabel _priceLabel;

	[UnityEngine.SerializeField]
	private UILabel _titleLable;

    private void Start()
	{
		PlayPanel.instance.OnSmartBoostShow += ShowSmartBoost;
		PlayPanel.instance.OnSmartBoostHide += HideSmartBoost;
		UIEventListener.Get(((UnityEngine.Component)_closeButton).gameObject).onClick += HideSmartBoost;
		UIEventListener.Get(((UnityEngine.Component)_buyBtn).gameObject).onClick += OnBuyClick;
		_bannedBoosts = new System.Collections.Generic.List<int> { 25, 26 };
		_positionTweener = GetComponent<TweenPosition>();
		// Starts empty and is filled in ShowSmartBoost each time the popup opens.
		_smartBoostPrice = new Price(null);
	}

    private void OnDestroy()
	{
		PlayPanel.instance.OnSmartBoostShow -= ShowSmartBoost;
		PlayPanel.instance.OnSmartBoostHide -= HideSmartBoost;
		UIEventListener.Get(((UnityEngine.Component)_closeButton).gameObject).onClick -= HideSmartBoost;
		UIEventListener.Get(((UnityEngine.Component)_buyBtn).gameObject).onClick -= OnBuyClick;
	}

	/// <summary>
	/// There are three outcomes. A banned id hides the offer at once and reports it as not shown. A
	/// boost the player owns and the level allows gets its panel button flashed, with no popup.
	/// Otherwise the popup is filled with icon, price and title, the price is stored for
	/// OnBuyClick, and the popup slides in and reports itself as shown.
	/// </summary>
	private void ShowSmartBoost(SmartBoostLibItem item)
	{
		if (_bannedBoosts.Contains(item.boost_id))
		{
			PlayPanel.instance.HideSmartBoost();
			if (PlayPanel.instance.OnSmartBoostShowChanged != null)
			{
				PlayPanel.instance.OnSmartBoostShowChanged(false);
			}
		}
		else if (CheckIfUserHasBoost(item))
		{
			UnityEngine.Debug.Log("Boost added in panel " + item.id);
			BoostItemController boostController = BoostsPanelController.instance.FindBoostItem(item.boost_id);
			BoostsPanelController.instance.StartBoostFlashing(boostController);
		}
		else
		{
			UnityEngine.Debug.Log("Popup show " + item.id);
			_currentSmartBoostItem = item;
			BoostLibItem boostItem = BoostLibrary.instance.GetItem(item.boost_id);
			_currentMarketLibItem = MarketLibrary.instance.GetSmartBoostItemByBoost(item.boost_id);
			_boostIcon.spriteName = boostItem.GetSpriteName();
			_priceLabel.text = _currentMarketLibItem.smartBoostPriceMobile.ToString();
			_smartBoostPrice.SetManual("currency2", _currentMarketLibItem.smartBoostPriceMobile);
			_titleLable.text = LocaleManager.instance.GetItem("smart-boost-title");
			_positionTweener.PlayForward();
			if (PlayPanel.instance.OnSmartBoostShowChanged != null)
			{
				PlayPanel.instance.OnSmartBoostShowChanged(true);
			}
		}
	}

	/// <summary>
	/// Also serves as the close button handler, so it takes a GameObject that it ignores. It
	/// reverses the slide and tells PlayPanel and any listeners that the offer is hidden.
	/// </summary>
	private void HideSmartBoost(UnityEngine.GameObject btn)
	{
		_positionTweener.PlayReverse();
		PlayPanel.instance.HideSmartBoost();
		if (PlayPanel.instance.OnSmartBoostShowChanged != null)
		{
			PlayPanel.instance.OnSmartBoostShowChanged(false);
		}
	}

	/// <summary>
	/// If the player's money does not cover the price, nothing is charged: with no network an error
	/// window opens, otherwise the bank opens. On success the price is subtracted before the boost
	/// is applied, then the transaction is logged and the popup hidden.
	/// </summary>
	private void OnBuyClick(UnityEngine.GameObject btn)
	{
		if (!UserData.instance.money.TestCovers(_smartBoostPrice))
		{
			if (!Garmerel.Native.Crossplatform.DeviceInfo.IsNetworkAvailable())
			{
				WindowsManager.instance.ShowInfo(LocaleManager.instance.GetItem("window-error-title"), LocaleManager.instance.GetItem("internet-alert"), null);
			}
			else
			{
				WindowsManager.instance.ShowBank();
			}
			return;
		}
		UserData.instance.money.SubtractMoney(_smartBoostPrice);
		CheckIfNeedToAutoUseBoost();
		LogTable.AddTransactionBuy(UserData.instance.levelStatistics.currentLevel, LogTable.TransactionType.MARKET, _currentMarketLibItem.id, _smartBoostPrice.count, "smart_boost");
		FacebookEventManager.LogMoneySpent(LogTable.TransactionType.BOOST, _currentMarketLibItem.id, _smartBoostPrice.count);
		HideSmartBoost(base.gameObject);
	}

	/// <summary>
	/// Ids in the first group make sure the player has an entry for the boost, adding a count of 1
	/// only when it is absent, then trigger it through PlayPanel.OnBoostClick. Ids 10, 7 and 8 each
	/// start a level generation instead. Any other id notifies onBoostBuy listeners and applies the
	/// market item's drops.
	/// </summary>
	private void CheckIfNeedToAutoUseBoost()
	{
		switch (_currentSmartBoostItem.boost_id)
		{
		case 14:
		case 27:
		case 28:
		case 31:
		{
			UnityEngine.Debug.Log("Boost activated. Boost_id: " + _currentSmartBoostItem.boost_id);
			BoostLibItem itemById = BoostLibrary.instance.GetItem(_currentSmartBoostItem.boost_id);
			if (!UserData.instance.boosts.ContainsKey(_currentSmartBoostItem.boost_id))
			{
				UserData.instance.boosts.Add(_currentSmartBoostItem.boost_id, 1);
			}
			PlayPanel.instance.OnBoostClick(itemById);
			break;
		}
		case 10:
			UnityEngine.Debug.Log("Color bomb generated");
			PlayPanel.instance.level.LoadColorBombGeneration();
			break;
		case 7:
			UnityEngine.Debug.Log("Coins generated");
			PlayPanel.instance.level.LoadCoinGeneration();
			break;
		case 8:
			UnityEngine.Debug.Log("Clew generated");
			PlayPanel.instance.level.LoadClewGeneration();
			break;
		default:
			UnityEngine.Debug.Log("Boost added to boost panel. Boost_id: " + _currentSmartBoostItem.boost_id);
			if (UserData.instance.onBoostBuy != null)
			{
				UserData.instance.onBoostBuy(_currentSmartBoostItem.boost_id);
			}
			UserData.instance.ApplyDrops(_currentMarketLibItem.drops);
			break;
		}
	}

	/// <summary>
	/// Returns true only when the player holds a positive count of the boost and the level lists it
	/// in boostAfterStarts. With boosts {5: 0, 9: 2} and a level listing both, id 9 gives true and
	/// id 5 gives false.
	/// </summary>
	private bool CheckIfUserHasBoost(SmartBoostLibItem item)
	{
		if (UserData.instance.boosts.Where((System.Collections.Generic.KeyValuePair<int, int> boost) => boost.Value > 0).Select((System.Collections.Generic.KeyValuePair<int, int> boost) => boost.Key).ToList()
			.Contains(item.boost_id) && LevelScene.levelData.levelLib.boostAfterStarts.Contains(item.boost_id))
		{
			return true;
		}
		return false;
	}
}
