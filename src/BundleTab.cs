/*
 * Fills one bundle card in the shop from a BundleObject, stacks its widgets vertically and
 * forwards purchase clicks to a static event shared by every card. Init sets the texts, has
 * BundleItemOrganizer build the reward grid and picks one of three display states:
 * event-triggered, on sale, or normal. Every path then ends in Organize, which walks downward from
 * the name label using measured widget bounds. The labels' text and active flags must therefore be
 * set before it runs. Start wires both purchase buttons to one handler, which raises
 * OnBundleItemPurchaseButtonClicked with the stored bundle.
 */
using System;
using UnityEngine;
using UnityExtensions;

// ################################################################################
/*! \class BundleTab
 *
 * \brief The panel that displays on the bundle tab page.
 * 
 */
// ################################################################################

public class BundleTab : MonoBehaviour
{
	// ################################################################################
	// INSPECTOR VARIABLES
	// ################################################################################
	
	[SerializeField] private GameObject m_background;
	[SerializeField] private GameObject m_purchaseButton;
	[SerializeField] private GameObject m_promoPurchaseButton;
	[SerializeField] private GameObject m_promoCostObject;
	[SerializeField] private GameObject m_promoObject;
	[SerializeField] private GameObject m_timeLeftObject;
	
	[SerializeField] private GameObject m_bundleItemListContainer;
	
	[SerializeField] private GameObject m_priceIcon;
	[SerializeField] private GameObject m_promoPriceIcon;
	
	[SerializeField] private UILabel m_labelName;
	[SerializeField] private UILabel m_labelDescription;
	
	[SerializeField] private UILabel m_labelLimit;
	[SerializeField] private UILabel m_labelPrice;
	
	[SerializeField] private UILabel m_labelPromoPrice;
	[SerializeField] private UILabel m_labelOriginalPrice;
	
	[SerializeField] private UILabel m_labelTimeLeft;
	[SerializeField] private UILabel m_labelPromo;
	
	// ################################################################################
	// PUBLIC VARIABLES
	// ################################################################################
	
	public BundleObject m_bundleObject;
	
	// ================================================================================
	// CALLBACK
	// ================================================================================
	
	public static GalnovoAction OnBundleItemPurchaseButtonClicked;
	
	// ================================================================================
	/*! \brief Initialize after the bundle page loading is complete.
	 * 
	 */
	// ================================================================================

	void Start()
	{
		UIEventListener.Get(m_purchaseButton).onClick += OnPurchaseButtonClicked;
		UIEventListener.Get(m_promoPurchaseButton).onClick += OnPurchaseButtonClicked;
	}
	
	// ================================================================================
	/*! \param bundleObject
	 * 		BundleObject contains information for initialization.
	 * 
	 * \brief Initialized data of this bundle. Also organize the panel size based on
	 * the information.
	 * 
	 */
	// ================================================================================
	
	public void Init(BundleObject bundleObject)
	{
		// A null bundle leaves the card untouched, Organize is not run and m_bundleObject keeps
		// its previous value.
		if(bundleObject == null) {
			return;
		}
			
		m_bundleObject = bundleObject;
		m_labelName.text = Text.Get(m_bundleObject.Name, TextSubjectVerbAgreement.SINGULAR).ToUpper();
		m_labelDescription.text = Text.Get(m_bundleObject.Description, TextSubjectVerbAgreement.SINGULAR);
		m_labelPrice.text = m_bundleObject.Cost.ToString();
		
		// The limit line shows only while GetPurchaseCountLeft() is above zero; its active flag
		// later decides whether Organize reserves space for it.
		if(m_bundleObject.GetPurchaseCountLeft() > 0) {
			m_labelLimit.gameObject.SetActive(true);
			m_labelLimit.text = Text.Get("POPUP_SHOP_BUNDLE_LIMIT", TextSubjectVerbAgreement.SINGULAR) + " " + m_bundleObject.GetPurchaseCountLeft().ToString();
		} else {
			m_labelLimit.gameObject.SetActive(false);
		}
		
		// need to set this first since it is used later on
		m_bundleItemListContainer.GetComponent<BundleItemOrganizer>().Init(m_bundleObject);
		
		// Event-triggered bundles return here, so the sale check is skipped and both purchase
		// buttons keep whatever active state they already have.
		if(m_bundleObject.IsEventTriggered) {
			m_timeLeftObject.SetActive(true);
			m_labelTimeLeft.text = m_bundleObject.GetEventTriggerTimeLeftAsString();
			Organize();
			return;
		}
		
		// In the sale state the promo button, which carries both the sale price and the original
		// cost, replaces the normal button, and the time shown is the sale's time left.
		if(m_bundleObject.IsOnPromotion(EvbeDor.Service.Get<ShopService>().m_bundleLastUpdateTime)) {
			m_labelPromoPrice.text = m_bundleObject.PromoCost.ToString();
			m_labelOriginalPrice.text = m_bundleObject.Cost.ToString();
			
			m_purchaseButton.SetActive(false);
			m_promoPurchaseButton.SetActive(true);
			
			m_promoObject.SetActive(true);
			m_timeLeftObject.SetActive(true);
			
			m_labelPromo.text = Text.Get("BUNDLE_SALE", TextSubjectVerbAgreement.SINGULAR);
			m_labelTimeLeft.text = m_bundleObject.GetPromoTimeLeftAsString();
			m_labelTimeLeft.ConstraintSize();
			
			Organize();
			return;
		}
		
		// In the normal state only the regular button is shown, and the time-left line appears
		// only for event bundles.
		m_purchaseButton.SetActive(true);
		m_promoPurchaseButton.SetActive(false);
		
		if(m_bundleObject.IsEvent || m_bundleObject.IsEventTriggered) {
			m_timeLeftObject.SetActive(true);
			
			m_labelTimeLeft.text = m_bundleObject.GetTimeLeftAsString();
			m_labelTimeLeft.ConstraintSize();
		}
		
		Organize();
	}
	
	// ================================================================================
	/*! \brief Organize the panel layout.
	 * 
	 */
	// ================================================================================
	
	private void Organize()
	{ 
		// yOffset is the running bottom edge in local units. It starts at the name label's bottom
		// (its y minus its scaled height), and each stacked widget is placed there and then
		// subtracts its own height plus a fixed gap.
		var yOffset = (m_labelName.transform.localPosition.y - NGUIMath.CalculateRelativeWidgetBounds(m_labelName.transform).size.y * m_labelName.transform.localScale.y);
		m_labelDescription.transform.localPosition = new Vector3(-285f, yOffset, -2f);
		yOffset -= NGUIMath.CalculateRelativeWidgetBounds(m_labelDescription.transform).size.y * m_labelDescription.transform.localScale.y;
		yOffset -= 10f;
		
		// The limit label takes space only if Init activated it; its height is used unscaled,
		// unlike the description's.
		if(m_labelLimit.gameObject.activeSelf) {
			m_labelLimit.transform.localPosition = new Vector3(-285f, yOffset, -2f);
			yOffset -= NGUIMath.CalculateRelativeWidgetBounds(m_labelLimit.transform).size.y;
			yOffset -= 40f;
		}
		
		var buttonHalfHeight = 0f;
		
		// The button's centre is put half its height above yOffset, so its bottom edge meets the
		// current stack bottom; yOffset itself is not lowered for the button.
		if(m_purchaseButton.activeSelf) {
			buttonHalfHeight = NGUIMath.CalculateRelativeWidgetBounds(m_purchaseButton.transform).size.y * 0.5f;
			
			m_purchaseButton.transform.localPosition = new Vector3(215f, yOffset + buttonHalfHeight, -1f);
						
			var priceIconWidth = NGUIMath.CalculateRelativeWidgetBounds(m_priceIcon.transform).size.x * m_priceIcon.transform.localScale.x;
			var priceLabelWidth = NGUIMath.CalculateRelativeWidgetBounds(m_labelPrice.transform).size.x * m_labelPrice.transform.localScale.x;
			// Icon and price are centred as one group with a 5-unit gap: a 30-wide icon and a
			// 50-wide label give width 85, the icon at -42.5 and the label at -42.5 + 30 + 5 =
			// -7.5.
			var width = priceIconWidth + priceLabelWidth + 5f;
			
			m_priceIcon.transform.localPosition = new Vector3(width * -0.5f, 0f, -1f);
			m_labelPrice.transform.localPosition = new Vector3(m_priceIcon.transform.localPosition.x + priceIconWidth + 5f, 0f, -1f);
		}
		
		if(m_promoPurchaseButton.activeSelf) {
			buttonHalfHeight = NGUIMath.CalculateRelativeWidgetBounds(m_promoPurchaseButton.transform).size.y * 0.5f;
			m_promoPurchaseButton.transform.localPosition = new Vector3(215f, yOffset + buttonHalfHeight, -1f);
			
			var promoPriceIconWidth = NGUIMath.CalculateRelativeWidgetBounds(m_promoPriceIcon.transform).size.x * m_promoPriceIcon.transform.localScale.x;
			var promoPriceLabelWidth = NGUIMath.CalculateRelativeWidgetBounds(m_labelPromoPrice.transform).size.x * m_labelPromoPrice.transform.localScale.x;
			var width = promoPriceIconWidth + promoPriceLabelWidth + 5f;
			
			// Uses the same centring as the normal button but raised to y 11, with the
			// original-cost object placed below the middle of the sale price.
			m_promoPriceIcon.transform.localPosition = new Vector3(width * -0.5f, 11f, -1f);
			m_labelPromoPrice.transform.localPosition = new Vector3(m_promoPriceIcon.transform.localPosition.x + promoPriceIconWidth + 5f, 11f, -1f);
			m_promoCostObject.transform.localPosition = new Vector3(m_labelPromoPrice.transform.localPosition.x + promoPriceLabelWidth * 0.5f, -25f, -1f);
		}
		
		// The time-left line sits 10 units above the top edge of whichever button is active, and
		// the promo button takes precedence.
		float offset = 0f;
		
		if(m_promoPurchaseButton.activeSelf) {
			offset = NGUIMath.CalculateRelativeWidgetBounds(m_promoPurchaseButton.transform).size.y;
			
			if(m_timeLeftObject.activeSelf) {
				var p = m_timeLeftObject.transform.localPosition;
				m_timeLeftObject.transform.localPosition = new Vector3(p.x, m_promoPurchaseButton.transform.localPosition.y + offset * 0.5f + 10f, p.z);
			}
		} else if(m_purchaseButton.activeSelf) {
			offset = NGUIMath.CalculateRelativeWidgetBounds(m_purchaseButton.transform).size.y;
			
			if(m_timeLeftObject.activeSelf) {
				var p = m_timeLeftObject.transform.localPosition;
				m_timeLeftObject.transform.localPosition = new Vector3(p.x, m_purchaseButton.transform.localPosition.y + offset * 0.5f + 10f, p.z);
			}
		}
		
		// h is half the difference between the two buttons' half-heights, measured even when one
		// of them is inactive; it is subtracted from the promo label and time-left positions
		// below.
		var h = (NGUIMath.CalculateRelativeWidgetBounds(m_purchaseButton.transform).extents.y - NGUIMath.CalculateRelativeWidgetBounds(m_promoPurchaseButton.transform).extents.y) / 2f;
		
		// During a sale the promo label is stacked just above the time-left line (at its y plus
		// the line's height minus 5). Without a time-left line it goes where that line would be.
		if(m_promoObject.activeSelf) {
			if(m_timeLeftObject.activeSelf) {
				var p = m_promoObject.transform.localPosition;
				var o = NGUIMath.CalculateRelativeWidgetBounds(m_timeLeftObject.transform).size.y;
				m_promoObject.transform.localPosition = new Vector3(p.x, m_timeLeftObject.transform.localPosition.y + o - 5f - h, p.z);
				m_timeLeftObject.transform.localPosition = new Vector3(m_timeLeftObject.transform.localPosition.x, m_timeLeftObject.transform.localPosition.y - h, m_timeLeftObject.transform.localPosition.z);
			} else {
				var p = m_promoObject.transform.localPosition;
				m_promoObject.transform.localPosition = new Vector3(p.x, m_purchaseButton.transform.localPosition.y + offset * 0.5f + 10f - h, p.z);
			}
		}
		
		// Keeps the top block at least 130 units below the origin. A promo object at y -100 gives
		// val 30, so it, the time-left line and both buttons move down 30, and yOffset follows.
		// The check reads the promo object's position even when it is hidden.
		if(m_promoObject.transform.localPosition.y > -130f) {
			var val = 130f - Math.Abs(m_promoObject.transform.localPosition.y);
			m_promoObject.transform.localPosition -= new Vector3(0f, val, 0f);
			m_timeLeftObject.transform.localPosition -= new Vector3(0f, val, 0f);
			m_promoPurchaseButton.transform.localPosition -= new Vector3(0f, val, 0f);
			m_purchaseButton.transform.localPosition -= new Vector3(0f, val, 0f);
			
			yOffset -= val;
		}
		
		// The reward grid goes below everything else; its height comes from the
		// BundleItemOrganizer layout done earlier in Init.
		yOffset -= NGUIMath.CalculateRelativeWidgetBounds(m_bundleItemListContainer.transform).size.y;
		
		m_bundleItemListContainer.transform.localPosition = new Vector3(0f, yOffset, 0f);
		
		// The background grows downward from the origin to the final stack bottom. The card
		// collider is 30 units taller and centred half the background height down, so it reaches
		// 15 units past each end.
		m_background.transform.localScale = new Vector3(625f, Math.Abs(yOffset) + 4f, 1f);
		
		this.gameObject.GetComponent<BoxCollider>().size = new Vector3(625f, m_background.transform.localScale.y + 30f, 0f);
		this.gameObject.GetComponent<BoxCollider>().center = new Vector3(0f, m_background.transform.localScale.y * -0.5f, -1f);
		
		// Each visible button's collider is resized to its current widget bounds so the click area
		// matches the layout just computed.
		if(m_purchaseButton.activeSelf) {
			var size = NGUIMath.CalculateRelativeWidgetBounds(m_purchaseButton.transform).size;
			m_purchaseButton.GetComponent<BoxCollider>().size = size;
			m_purchaseButton.GetComponent<BoxCollider>().center = new Vector3(0f, 0f, -1f);
		}
		
		if(m_promoPurchaseButton.activeSelf) {
			var size = NGUIMath.CalculateRelativeWidgetBounds(m_promoPurchaseButton.transform).size;
			m_promoPurchaseButton.GetComponent<BoxCollider>().size = size;
			m_promoPurchaseButton.GetComponent<BoxCollider>().center = new Vector3(0f, 0f, -1f);
		}
	}
	
	// ================================================================================
	/*! \brief Callback to buy the item in bundle.
	 * 
	 */
	// ================================================================================
	
	public void OnPurchaseButtonClicked(GameObject param)
	{
		// When offline, event bundles stop here and show the network popup; other bundles still
		// raise the purchase event.
		if(EvbeDor.EvbeDorUtilities.IsNetworkNotAvailable()) {
			if(m_bundleObject.IsEvent || m_bundleObject.IsEventTriggered) {
				EvbeDor.Service.Get<PopupService>().ShowNetworkUnAvailable(null);
				return;
			}
		}
		
		if(m_bundleObject == null) {
			return;
		}
		
		// Listeners receive the stored BundleObject as the only argument, whichever card was
		// clicked.
		OnBundleItemPurchaseButtonClicked.InvokeEvent(m_bundleObject);
	}
}
