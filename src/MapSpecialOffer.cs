/*
 * Shows the map's special-offer button and its countdown. Awake activates the object only when
 * some sale target exists. Start resolves the targeted bank item and, once the store is
 * initialised and knows that product, lets ActivateButton show the button when SaleManager says
 * so. SaleManager events, subscribed while enabled, refresh the timer and the visibility. Clicking
 * or OpenOfferWithoutClick hides the button until the offer window reports whether it should
 * reappear.
 */
using System;
using Newtonsoft.Json;
using PFExtensions;
using UnityEngine;
using UnityEngine.Purchasing;

public class MapSpecialOffer : MonoBehaviour
{
    public static MapSpecialOffer instance { get; private set; }
    
    [SerializeField]
    private GameObject _offerBtn;
    [SerializeField]
    private UILabel _timer;
    
    private BankLibItem SpecialOffer { get; set; }
    private string[] Identifiers { get; set; }
    
    private delegate void SuccessLoadDelegate();
    /// <summary>
    /// True only when the store was initialised in SetProducts; it gates both ActivateButton and
    /// OpenOfferWithoutClick.
    /// </summary>
    private bool loadSuccess;
    private SuccessLoadDelegate successLoadDelegate;

    private void Awake()
    {
        instance = this;
        
        gameObject.SetActive(TargetLibrary.instance.IsAnySaleAvailable());
        Debug.Log("SpecialOffer: any targeting exists: " + TargetLibrary.instance.IsAnySaleAvailable());
        
        successLoadDelegate = ActivateButton;
    }

    private void Start()
    {
        SetProducts();
        Debug.Log("SpecialOffer: need show: " + SaleManager.Instance.NeedShow());

        UIEventListener.Get(_offerBtn).onClick += OnOfferClick;

        OnOfferUpdate();
    }

    private void SetProducts()
    {
        int targetId = TargetLibrary.instance.FindTargetId();
        
        // A target id of zero means no target, so no product is looked up and loadSuccess stays
        // false.
        if (targetId == 0)
            return;
        
        SpecialOffer = BankLibrary.instance.items.Find(i => i.targetId == targetId);
        Identifiers = BankLibrary.instance.identifiers.ToArray();

        loadSuccess = IAPManager.Instance.IsInitialized();

        if (loadSuccess)
        {
            Product item = IAPManager.Instance.storeController.products.WithStoreSpecificID(SpecialOffer.identifier);
            
            if(item != null)
                successLoadDelegate?.Invoke();
            else
                Debug.LogWarning("Product not found and that why not showing offer button");
        }
    }

    private void OnOfferClick(GameObject btn)
    {
        _offerBtn.SetActive(false);

        WindowsManager.instance.ShowOffer(isShow => { _offerBtn.SetActive(isShow); });
    }

    private void OnOfferStateChange()
    {
        _offerBtn.SetActive(SaleManager.Instance.NeedShow());
    }

    private void OnOfferUpdate()
    {
        int sec = SaleManager.Instance.OfferController.CalculateTimeLeft();
        // Timer format switches at one hour; e.g. 4000 seconds uses the long form and 3599 the
        // short one.
        bool isLong = sec >= 3600;
        _timer.text = SaleManager.Instance.OfferController.CalculateTimeLeft().SecondsToTime(isLong, true, true);
    }

    private void ActivateButton()
    {
        // Does nothing without a loaded store or when the button is already visible.
        if (!loadSuccess || _offerBtn.activeSelf) return;
        
        _offerBtn.SetActive(SaleManager.Instance.NeedShow());
    }

    /// <summary>
    /// Returns true and opens the offer only when the store loaded and the button is showing; it
    /// also lifts the highlight overlay's input restrictions.
    /// </summary>
    public bool OpenOfferWithoutClick(Action callback)
    {
        if (loadSuccess && _offerBtn.activeSelf)
        {
            _offerBtn.SetActive(false);

            WindowsManager.instance.ShowOffer(isShow => { _offerBtn.SetActive(isShow); }, callback);

            HiderWithHighlightedAreaManager.Instance.RemoveInputRestrictions();

            return true;
        }
        
        Debug.Log("Что-то пошло не так: loadSuccess " + loadSuccess + "!_offerBtn.activeSelf " + !_offerBtn.activeSelf);

        return false;
    }

    private void OnEnable()
    {
        SaleManager.Instance.onOfferTimeUpdate += OnOfferUpdate;
        SaleManager.Instance.onOfferStateChange += OnOfferStateChange;
    }

    private void OnDisable()
    {
        SaleManager.Instance.onOfferTimeUpdate -= OnOfferUpdate;
        SaleManager.Instance.onOfferStateChange -= OnOfferStateChange;
    }
}
