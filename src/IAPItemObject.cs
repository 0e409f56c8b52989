/*
 * Fills a shop pack entry from store or pack data, then checks the shared promotion service for a
 * subscription, sale or starter offer on that pack and reshapes the layout to fit the extra panel.
 * Both public Init overloads lead into one private Init, which sets labels and icon, resolves
 * m_promotionType, runs the matching promotion branch and writes the chosen promotion back onto
 * the pack data. While a promotion type is set, the entry listens to the service's timer tick to
 * refresh its countdown, and it stops listening when disabled. Taps forward the stored product id
 * through the static click event.
 */
using System;
using Facebook;
using UnityEngine;
using UnityExtensions;

public class IAPItemObject : MonoBehaviour
{
	[SerializeField]
	GameObject m_button;

	[SerializeField]
	UILabel m_labelName;

	[SerializeField]
	UILabel m_labelPrice;

	[SerializeField]
	UILabel m_quantityLabel;

	[SerializeField]
	UITexture m_icon;

	[SerializeField]
	GameObject m_mainShopObject;
	
	[SerializeField]
	UISlicedSprite m_mainBackground;

	[SerializeField]
	GameObject m_promotionBackground;

	[SerializeField]
	UILabel m_promotionDescription;

	[SerializeField]
	UILabel m_promotionTimeLeft;

	[SerializeField]
	GameObject m_subscriptionObject;

	[SerializeField]
	UILabel m_subscriptionDescription;

	/// <summary>
	/// Set by Init; it builds the icon path and keys the promotion lookups, including the countdown
	/// in SetPromotionTimer.
	/// </summary>
	[SerializeField]
	int m_packID;

	public string				m_productId;
	/// <summary>
	/// Keeps its current value unless InitPromotionType finds an active promotion for this pack;
	/// OnEnable compares it with NONE.
	/// </summary>
	public ShopPromotionService.PrismPromotionType m_promotionType;
	/// <summary>
	/// Static, so every entry raises the same event and listeners get only the product id.
	/// </summary>
	public static GalnovoAction	OnIAPItemObjectClicked;
	
	/// <summary>
	/// Stays null when no branch in Init matches, and Init copies it onto the pack data either way.
	/// </summary>
	private PackPromotion m_packPromotion;
	// ----------------------------------------------------------------------------

	void OnEnable()
	{
		// Only entries whose type is already set subscribe here; the sale and starter branches of
		// Init subscribe on their own.
		if(m_promotionType != ShopPromotionService.PrismPromotionType.NONE)
		{
			m_promotionBackground.SetActive(true);

			var service = EvbeDor.Service.Get<ShopPromotionService>();
			if(null != service)
			{
				service.PromotionTimerTick += SetPromotionTimer;
			}
		}
	}
	
	void OnDisable()
	{
		// Runs unconditionally; removing a handler that was never added leaves the event
		// unchanged.
		var service = EvbeDor.Service.Get<ShopPromotionService>();
		if(null != service)
		{
			service.PromotionTimerTick -= SetPromotionTimer;
		}
	}

	void Start()
	{
		UIEventListener.Get(m_button.gameObject).onClick += OnButtonClicked;
	}
	
	public void Init(AppstoreItem item)
	{
		// The title and localized price come from the store item, while the pack ID and currency
		// amount come from the matching pack data.
		MInAppPurchasePackData packData = EvbeDor.Service.Get<IAPService>().GetIAPPackData(item.productId);
		
		Init(packData.ID, item.localizedTitle, item.localizedPriceString, packData.diamondAmount.ToString(), item.productId, packData);
	}

	public void Init(MInAppPurchasePackData packData)
	{
		// No name is passed, so the name label keeps its current text, and the price is the raw
		// data value as text.
		Init(packData.ID, string.Empty, packData.price.ToString(), packData.diamondAmount.ToString(), packData.productID, packData);
	}
	
	void Init(int id, string name, string price, string quantity, string productID, MInAppPurchasePackData packData)
	{
		if(!string.IsNullOrEmpty(name))
			m_labelName.SetLocalizedText(name);

		m_labelPrice.text = price;
		m_quantityLabel.text = quantity;
		m_productId = productID;
		m_packID = id;
		
		m_labelPrice.ConstraintSize();

        // The path is built from the pack ID, so pack 3 loads Textures/Shop/iap_pack3; if nothing
        // loads, the current icon stays.
        Texture iconTexture = Resources.Load<Texture>("Textures/Shop/iap_pack" + m_packID);
        if (iconTexture != null)
        {
            m_icon.mainTexture = iconTexture;
        }
		
		// Must run before the branches below, which test m_promotionType.
		InitPromotionType(id);
		
		// The subscription check comes first, so a subscription entry takes priority over sale or
		// starter types.
		bool isSubscriptionAvailable = EvbeDor.Service.Get<ShopPromotionService>().mSubscriptionPromotionDict.ContainsKey(id);
		
		if(isSubscriptionAvailable)
		{
			m_packPromotion = EvbeDor.Service.Get<ShopPromotionService>().mSubscriptionPromotionDict[id];
			m_subscriptionObject.SetActive(true);
			// The background grows by the subscription panel's height and moves down by the same
			// amount to make room.
			Bounds boundSubscription = NGUIMath.CalculateRelativeWidgetBounds(m_subscriptionObject.transform);
			float heightSubscription = boundSubscription.size.y * m_promotionBackground.transform.localScale.y;
			
			m_mainBackground.gameObject.transform.localScale = new Vector3(m_mainBackground.gameObject.transform.localScale.x, m_mainBackground.gameObject.transform.localScale.y + heightSubscription, m_mainBackground.gameObject.transform.localScale.z);
			m_mainBackground.gameObject.transform.localPosition = new Vector3(m_mainBackground.gameObject.transform.localPosition.x, m_mainBackground.gameObject.transform.localPosition.y - heightSubscription, m_mainBackground.gameObject.transform.localPosition.z);
			m_subscriptionDescription.text = string.Format(Text.Get("IAP_SUBS_DESC", TextSubjectVerbAgreement.SINGULAR), ((PrismPromotion)m_packPromotion).nodpd, ((PrismPromotion)m_packPromotion).snd);
			
			// Replaces the base amount set earlier with the promotion's amount.
			m_quantityLabel.text = m_packPromotion.pda.ToString();
		}
		else if(m_promotionType == ShopPromotionService.PrismPromotionType.PRISM_SALES)
		{
			m_packPromotion = EvbeDor.Service.Get<ShopPromotionService>().mPrismPromotionDict[id];
			
			m_promotionBackground.SetActive(true);
			
			// The promotion panel's scaled height is used to push the main content down and
			// stretch the background.
			Bounds bound = NGUIMath.CalculateRelativeWidgetBounds(m_promotionBackground.transform);
			float height = bound.size.y * m_promotionBackground.transform.localScale.y;
			shiftMainShopObject(height);
			
			EvbeDor.Service.Get<ShopPromotionService>().PromotionTimerTick += SetPromotionTimer;
			
			m_promotionDescription.gameObject.SetActive(true);
			m_promotionDescription.text = Text.Get("IAP_PRISM_SALES", TextSubjectVerbAgreement.SINGULAR);
			m_promotionDescription.ConstraintSize();
			
			// Shows the base plus the bonus: a base of 100 with a promotion amount of 120 reads
			// 100+20.
			m_quantityLabel.text += "+" + (((PrismPromotion)m_packPromotion).pda - System.Convert.ToInt32(quantity)).ToString();
			m_quantityLabel.ConstraintSize();
		}
		else if(m_promotionType == ShopPromotionService.PrismPromotionType.STARTER_PACK)
		{
			m_packPromotion = EvbeDor.Service.Get<ShopPromotionService>().mPrismPromotionDict[id];
			
			m_promotionBackground.SetActive(true);
			
			Bounds bound = NGUIMath.CalculateRelativeWidgetBounds(m_promotionBackground.transform);
			float height = bound.size.y * m_promotionBackground.transform.localScale.y;
			shiftMainShopObject(height);
			
			EvbeDor.Service.Get<ShopPromotionService>().PromotionTimerTick += SetPromotionTimer;
			
			m_promotionDescription.gameObject.SetActive(true);
			m_promotionDescription.text = Text.Get("IAP_STARTER_PACK", TextSubjectVerbAgreement.SINGULAR);
			m_promotionDescription.ConstraintSize();
			
			m_quantityLabel.text += "+" + (((StarterPackPromotion)m_packPromotion).pda - System.Convert.ToInt32(quantity)).ToString();
		}
		
		// Runs for every pack, so a pack without a promotion gets null here.
		packData.PackPromotion = m_packPromotion;
	}
	
	void InitPromotionType(int id)
	{
		// The type comes from the service as a whole, not from this pack; it is applied only when
		// the pack has an entry in either promotion dictionary.
		if(EvbeDor.Service.Get<ShopPromotionService>().IsPromotionActive())
		{
			bool isPromoAvailable = EvbeDor.Service.Get<ShopPromotionService>().mPrismPromotionDict.ContainsKey(id) || EvbeDor.Service.Get<ShopPromotionService>().mSubscriptionPromotionDict.ContainsKey(id);
			if(isPromoAvailable)
			{
				m_promotionType = EvbeDor.Service.Get<ShopPromotionService>().GetPromotionType();
			}
		}
	}
	
	public void OnButtonClicked( GameObject param )
	{
		OnIAPItemObjectClicked.InvokeEvent( m_productId );
	}
	
	public void SetPromotionTimer()
	{
		TimeSpan S;
		
		// Packs without a sale entry, subscription ones included, get zero time remaining.
		if(EvbeDor.Service.Get<ShopPromotionService>().mPrismPromotionDict.ContainsKey(m_packID))
			S = EvbeDor.Service.Get<ShopPromotionService>().mPrismPromotionDict[m_packID].timespan;
		else
			S = TimeSpan.FromSeconds(0f);
		
		if(m_promotionTimeLeft != null)
		{
			m_promotionTimeLeft.gameObject.SetActive(true);
			// Adds the remaining seconds to the current timestamp to get an end time: 3600 seconds
			// left at timestamp T shows the text for T+3600.
			m_promotionTimeLeft.text = GameUtility.ConvertLongToDateText((long)S.TotalSeconds+EvbeDor.EvbeDorUtilities.CurrentTimeStamp(), false);
			m_promotionTimeLeft.ConstraintSize();
		}
	}
	
	void shiftMainShopObject(float offsetY)
	{
		// Moves the content down by offsetY and raises the background's y scale by the same value.
		m_mainShopObject.gameObject.transform.localPosition = new Vector3(m_mainShopObject.gameObject.transform.localPosition.x, m_mainShopObject.gameObject.transform.localPosition.y - offsetY, m_mainShopObject.gameObject.transform.localPosition.z);
		
		m_mainBackground.gameObject.transform.localScale = new Vector3(m_mainBackground.gameObject.transform.localScale.x, m_mainBackground.gameObject.transform.localScale.y + offsetY, m_mainBackground.gameObject.transform.localScale.z);
	}
}
