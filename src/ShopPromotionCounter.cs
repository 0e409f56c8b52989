/*
 * Shows a sale countdown in the shop. Awake shifts the object and fetches ShopPromotionService.
 * Start picks _counter2 as the counter, finds its child label named Timer and decides whether to
 * show it. While enabled, the component listens to the service: each timer tick rewrites the
 * label, expiry hides it, and a newly available promotion re-runs the show check. The counter is
 * shown only while a promotion is active and IAP data exists.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using EvbeDor;
using Debug = D;

public class ShopPromotionCounter : MonoBehaviour
{
    private UILabel _timerCountdownLabel;

    [SerializeField]
    private GameObject _counter1;

    [SerializeField]
    private GameObject _counter2;

    private ShopPromotionService _shopPromotionService;

    private GameObject _counter;

    private void Awake()
    {
        // Moves the object down by half the gap between the screen height and the designed height;
        // with a root height of 1136 and a designed height of 960 it moves 88 units down.
        transform.localPosition += new Vector3(0, -(EvbeDor.EvbeDorUtilities.RootScreenHeight() - EvbeDor.EvbeDorUtilities.designedHeight) * 0.5f, 0);
        _shopPromotionService = EvbeDor.Service.Get<ShopPromotionService>();
    }

    private void Start()
    {
        _counter = _counter2;
        UILabel[] labels = _counter.GetComponentsInChildren<UILabel>();
        if (labels != null)
        {
            foreach (UILabel label in labels)
            {
                if (label.name == "Timer")
                {
                    _timerCountdownLabel = label;
                }
            }
        }
        InitCounter();
    }

    private void Update()
    {

    }

    private void InitCounter()
    {
        IAPService _iapService = EvbeDor.Service.Get<IAPService>();
        if (_shopPromotionService.IsPromotionActive() && _iapService.DoIAPDataExists())
        {
            if (_counter != null)
            {
                _counter.SetActive(true);
            }
            SetTimerLabel();
        }
        else
        {
            if (_counter != null)
            {
                _counter.SetActive(false);
            }
        }
    }

    private void OnEnable()
    {
        // Subscribes here and unsubscribes in OnDisable, so a disabled counter gets no events;
        // Awake has already set _shopPromotionService by now. A tick can arrive before Start finds
        // the label, which SetTimerLabel guards against.
        _shopPromotionService.PromotionTimerTick += SetTimerLabel;
        _shopPromotionService.PromotionExpiry += CompletedCountDown;
        _shopPromotionService.PromotionAvailable += PromotionActive;
    }

    private void OnDisable()
    {
        _shopPromotionService.PromotionTimerTick -= SetTimerLabel;
        _shopPromotionService.PromotionExpiry -= CompletedCountDown;
        _shopPromotionService.PromotionAvailable -= PromotionActive;
    }

    private void SetTimerLabel()
    {
        if (_timerCountdownLabel == null) { return; }

        ShopPromotionService.PrismPromotionType promotionType = Service.Get<ShopPromotionService>().GetPromotionType();

        TimeSpan t2 = TimeSpan.FromSeconds(0);
        // Only STARTER_PACK yields a time; every other type hides the counter, yet the label below
        // is still activated with zero seconds left.
        switch (promotionType)
        {
            default:
                t2 = TimeSpan.FromSeconds(0);
                _counter.SetActive(false);
                break;
            case ShopPromotionService.PrismPromotionType.PRISM_SALES:
                t2 = TimeSpan.FromSeconds(0);
                _counter.SetActive(false);
                break;
            case ShopPromotionService.PrismPromotionType.STARTER_PACK:
                Dictionary<int, PackPromotion> assetBundleDictionary = Service.Get<ShopPromotionService>().mPrismPromotionDict;
                foreach (var kvp in assetBundleDictionary)
                {
                    // Takes the first pack met in the dictionary's enumeration that has time
                    // remaining; if none has, t2 stays zero.
                    if (kvp.Value.timespan > TimeSpan.FromSeconds(0))
                    {
                        t2 = kvp.Value.timespan;
                        break;
                    }
                }
                break;
        }

        _timerCountdownLabel.gameObject.SetActive(true);
        // The remaining seconds are added to the current timestamp, and ConvertLongToDateText
        // formats that sum for the label.
        _timerCountdownLabel.text = GameUtility.ConvertLongToDateText((long)t2.TotalSeconds + EvbeDorUtilities.CurrentTimeStamp(), false);
        UnityExtensions.GeneralExtensions.ConstraintSize(_timerCountdownLabel, 0, 0);
    }

    private void showTimerLabel(bool toShow)
    {
        if (_timerCountdownLabel == null) { return; }
        _timerCountdownLabel.gameObject.SetActive(toShow);
    }

    private void CompletedCountDown(object[] param)
    {
        showTimerLabel(false);
        _counter.SetActive(false);
    }

    private void PromotionActive(object[] param)
    {
        Debug.Log("EARLY BIRD COUNTER RESPONDING TO PROMO DATA RECEIVED");
        InitCounter();
    }

    private void OnTurbineClicked()
    {
        Service.Get<HUDService>().TriggerShop();
        Service.Get<PopupService>().ShowShopPopup(ShopState.ShopStateIAPOnly, HUDHandler.HUDTabs.QuestTab);
    }
}
