/*
 * Fills one shop bundle card from a BundleObject and then lays out its widgets from the top down.
 * Init picks one of three display modes: event-triggered, on promotion, or regular with an
 * optional event timer. It toggles which buttons and badges are active and then calls Organize,
 * which positions only the widgets that are active. Both purchase buttons lead to the same
 * handler, which passes the stored bundle to the static OnBundleItemPurchaseButtonClicked event,
 * so listeners can tell which card was clicked.
 */
using UnityEngine;
using UnityExtensions;

public class BundleTab : MonoBehaviour
{
	[SerializeField]
	private GameObject m_background;

	[SerializeField]
	private GameObject m_purchaseButton;

	[SerializeField]
	private GameObject m_promoPurchaseButton;

	[SerializeField]
	private GameObject m_promoCostObject;

	[SerializeField]
	private GameObject m_promoObject;

	[SerializeField]
	private GameObject m_timeLeftObject;

	[SerializeField]
	private GameObject m_bundleItemListContainer;

	[SerializeField]
	private GameObject m_priceIcon;

	[SerializeField]
	private GameObject m_promoPriceIcon;

	[SerializeField]
	private UILabel m_labelName;

	[SerializeField]
	private UILabel m_labelDescription;

	[SerializeField]
	private UILabel m_labelLimit;

	[SerializeField]
	private UILabel m_labelPrice;

	[SerializeField]
	private UILabel m_labelPromoPrice;

	[SerializeField]
	private UILabel m_labelOriginalPrice;

	[SerializeField]
	private UILabel m_labelTimeLeft;

	[SerializeField]
	private UILabel m_labelPromo;

	/// <summary>
	/// Set by Init and read by OnPurchaseButtonClicked; until Init gets a non-null bundle, clicks
	/// raise nothing.
	/// </summary>
	public BundleObject m_bundleObject;

	/// <summary>
	/// Static and shared by every BundleTab, so the bundle passed as the single event argument is
	/// what identifies the card.
	/// </summary>
	public static GalnovoAction OnBundleItemPurchaseButtonClicked;

	private void Start()
	{
		UIEventListener.Get(m_purchaseButton).onClick += OnPurchaseButtonClicked;
		UIEventListener.Get(m_promoPurchaseButton).onClick += OnPurchaseButtonClicked;
	}

	/// <summary>
	/// A null bundle returns before any label or stored field changes.
	/// </summary>
	public void Init(BundleObject bundleObject)
	{
		if (bundleObject == null)
		{
			return;
		}
		m_bundleObject = bundleObject;
		m_labelName.text = Text.Get(m_bundleObject.Name, TextSubjectVerbAgreement.SINGULAR);
		m_labelDescription.text = Text.Get(m_bundleObject.Description, TextSubjectVerbAgreement.SINGULAR);
		m_labelPrice.text = m_bundleObject.Cost.ToString();
		// The limit label is shown only while purchases remain; with 3 left it reads the localized
		// limit text, a space, then 3.
		if (m_bundleObject.GetPurchaseCountLeft() > 0)
		{
			m_labelLimit.gameObject.SetActive(true);
			m_labelLimit.text = Text.Get("POPUP_SHOP_BUNDLE_LIMIT", TextSubjectVerbAgreement.SINGULAR) + " " + m_bundleObject.GetPurchaseCountLeft();
		}
		else
		{
			m_labelLimit.gameObject.SetActive(false);
		}
		// The item list is filled before Organize runs, because Organize measures the container's
		// height to place it and to size the background.
		m_bundleItemListContainer.GetComponent<BundleItemOrganizer>().Init(m_bundleObject);
		// Event-triggered bundles take precedence: the promotion and regular branches are skipped,
		// and the timer shows the trigger's remaining time.
		if (m_bundleObject.IsEventTriggered)
		{
			m_timeLeftObject.SetActive(true);
			m_labelTimeLeft.text = m_bundleObject.GetEventTriggerTimeLeftAsString();
			Organize();
			return;
		}
		// Promotion status is checked against the shop service's last bundle update time rather
		// than the current moment.
		if (m_bundleObject.IsOnPromotion(EvbeDor.Service.Get<ShopService>().m_bundleLastUpdateTime))
		{
			m_labelPromoPrice.text = m_bundleObject.PromoCost.ToString();
			m_labelOriginalPrice.text = m_bundleObject.Cost.ToString();
			m_purchaseButton.SetActive(false);
			m_promoPurchaseButton.SetActive(true);
			m_promoObject.SetActive(true);
			m_timeLeftObject.SetActive(true);
			m_labelPromo.text = Text.Get("BUNDLE_SALE", TextSubjectVerbAgreement.SINGULAR);
			m_labelTimeLeft.text = m_bundleObject.GetPromoTimeLeftAsString();
			Organize();
		}
		else
		{
			m_purchaseButton.SetActive(true);
			m_promoPurchaseButton.SetActive(false);
			if (m_bundleObject.IsEvent)
			{
				m_timeLeftObject.SetActive(true);
				m_labelTimeLeft.text = m_bundleObject.GetTimeLeftAsString();
			}
			Organize();
		}
	}

	/// <summary>
	/// Works downward from the description using negative local y values, so every activeSelf check
	/// depends on Init having set the visibility first.
	/// </summary>
	private void Organize()
	{
		// The description's height is scaled by its local scale; with y at -100 and a scaled
		// height of 60, posY becomes -160 here and -170 after the 10-unit gap.
		float posY = m_labelDescription.transform.localPosition.y - NGUIMath.CalculateRelativeWidgetBounds(m_labelDescription.transform).size.y * m_labelDescription.transform.localScale.y;
		posY -= 10f;
		if (m_labelLimit.gameObject.activeSelf)
		{
			// The limit sits on the left at x -285; only this label and the item list move posY
			// further down, because the buttons sit beside them at x 215.
			m_labelLimit.transform.localPosition = new Vector3(-285f, posY, -2f);
			posY -= NGUIMath.CalculateRelativeWidgetBounds(m_labelLimit.transform).size.y;
			posY -= 40f;
		}
		if (m_purchaseButton.activeSelf)
		{
			float halfButtonHeight = NGUIMath.CalculateRelativeWidgetBounds(m_purchaseButton.transform).size.y * 0.5f;
			// Adding half the button height puts the button's bottom edge on posY.
			m_purchaseButton.transform.localPosition = new Vector3(215f, posY + halfButtonHeight, -1f);
			float iconWidth = NGUIMath.CalculateRelativeWidgetBounds(m_priceIcon.transform).size.x * m_priceIcon.transform.localScale.x;
			float priceWidth = NGUIMath.CalculateRelativeWidgetBounds(m_labelPrice.transform).size.x * m_labelPrice.transform.localScale.x;
			// Centers the icon and price as a pair with a 5-unit gap: for an icon 30 wide and a
			// price 50 wide the total is 85, so the icon goes to -42.5 and the price to -7.5.
			float totalWidth = iconWidth + priceWidth + 5f;
			m_priceIcon.transform.localPosition = new Vector3(totalWidth * -0.5f, 0f, -1f);
			m_labelPrice.transform.localPosition = new Vector3(m_priceIcon.transform.localPosition.x + iconWidth + 5f, 0f, -1f);
		}
		if (m_promoPurchaseButton.activeSelf)
		{
			float halfPromoButtonHeight = NGUIMath.CalculateRelativeWidgetBounds(m_promoPurchaseButton.transform).size.y * 0.5f;
			m_promoPurchaseButton.transform.localPosition = new Vector3(215f, posY + halfPromoButtonHeight, -1f);
			float promoIconWidth = NGUIMath.CalculateRelativeWidgetBounds(m_promoPriceIcon.transform).size.x * m_promoPriceIcon.transform.localScale.x;
			float promoPriceWidth = NGUIMath.CalculateRelativeWidgetBounds(m_labelPromoPrice.transform).size.x * m_labelPromoPrice.transform.localScale.x;
			float promoTotalWidth = promoIconWidth + promoPriceWidth + 5f;
			// The promo price row is raised to y 11 so the original-cost object can sit below it
			// at y -25, centered under the promo price label.
			m_promoPriceIcon.transform.localPosition = new Vector3(promoTotalWidth * -0.5f, 11f, -1f);
			m_labelPromoPrice.transform.localPosition = new Vector3(m_promoPriceIcon.transform.localPosition.x + promoIconWidth + 5f, 11f, -1f);
			m_promoCostObject.transform.localPosition = new Vector3(m_labelPromoPrice.transform.localPosition.x + promoPriceWidth * 0.5f, -25f, -1f);
		}
		// The promo button's height is used when both buttons are active; this height sets how far
		// above the button the timer and badge go.
		float buttonHeight = 0f;
		if (m_promoPurchaseButton.activeSelf)
		{
			buttonHeight = NGUIMath.CalculateRelativeWidgetBounds(m_promoPurchaseButton.transform).size.y;
		}
		else if (m_purchaseButton.activeSelf)
		{
			buttonHeight = NGUIMath.CalculateRelativeWidgetBounds(m_purchaseButton.transform).size.y;
		}
		if (m_timeLeftObject.activeSelf)
		{
			Vector3 timeLeftPosition = m_timeLeftObject.transform.localPosition;
			// Places the timer 10 units above the button's top edge, measured from the regular
			// purchase button's y.
			m_timeLeftObject.transform.localPosition = new Vector3(timeLeftPosition.x, m_purchaseButton.transform.localPosition.y + buttonHeight * 0.5f + 10f, timeLeftPosition.z);
		}
		if (m_promoObject.activeSelf)
		{
			if (m_timeLeftObject.activeSelf)
			{
				Vector3 promoPosition = m_promoObject.transform.localPosition;
				float timeLeftHeight = NGUIMath.CalculateRelativeWidgetBounds(m_timeLeftObject.transform).size.y;
				// With a timer showing, the promo badge is stacked on top of it, overlapping by 5
				// units.
				m_promoObject.transform.localPosition = new Vector3(promoPosition.x, m_timeLeftObject.transform.localPosition.y + timeLeftHeight - 5f, promoPosition.z);
			}
			else
			{
				Vector3 promoPosition = m_promoObject.transform.localPosition;
				m_promoObject.transform.localPosition = new Vector3(promoPosition.x, m_purchaseButton.transform.localPosition.y + buttonHeight * 0.5f + 10f, promoPosition.z);
			}
		}
		posY -= NGUIMath.CalculateRelativeWidgetBounds(m_bundleItemListContainer.transform).size.y;
		m_bundleItemListContainer.transform.localPosition = new Vector3(0f, posY, 0f);
		// The background height follows the total depth: a final posY of -400 gives a y scale of
		// 404.
		m_background.transform.localScale = new Vector3(625f, System.Math.Abs(posY) + 4f, 1f);
		// The card's collider is 30 units taller than the background and centered half the
		// background height down, since the card grows downward from its origin.
		base.gameObject.GetComponent<BoxCollider>().size = new Vector3(625f, m_background.transform.localScale.y + 30f, 0f);
		base.gameObject.GetComponent<BoxCollider>().center = new Vector3(0f, m_background.transform.localScale.y * -0.5f, -1f);
		if (m_purchaseButton.activeSelf)
		{
			Vector3 buttonSize = NGUIMath.CalculateRelativeWidgetBounds(m_purchaseButton.transform).size;
			// Each active button's collider is resized to the button's measured bounds so its
			// click area matches its current size.
			m_purchaseButton.GetComponent<BoxCollider>().size = buttonSize;
			m_purchaseButton.GetComponent<BoxCollider>().center = new Vector3(0f, 0f, -1f);
		}
		if (m_promoPurchaseButton.activeSelf)
		{
			Vector3 promoButtonSize = NGUIMath.CalculateRelativeWidgetBounds(m_promoPurchaseButton.transform).size;
			m_promoPurchaseButton.GetComponent<BoxCollider>().size = promoButtonSize;
			m_promoPurchaseButton.GetComponent<BoxCollider>().center = new Vector3(0f, 0f, -1f);
		}
	}

	public void OnPurchaseButtonClicked(GameObject param)
	{
		if (!(m_bundleObject == null))
		{
			OnBundleItemPurchaseButtonClicked.InvokeEvent(new object[] { m_bundleObject });
		}
	}
}
