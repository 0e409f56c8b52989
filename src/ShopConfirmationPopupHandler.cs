/*
 * Sets up a purchase confirmation dialog. Init picks a localized description and an icon by
 * ShopConfirmationType, fills the cost and button texts, then lays out the buy button's label,
 * currency icon and cost in one row. Buy and cancel clicks only forward to callbacks the caller
 * supplied, and the handler itself closes nothing. The Android back button acts as cancel only
 * while the component is enabled, because it subscribes in OnEnable and unsubscribes in OnDisable.
 */
using UnityEngine;
using UnityExtensions;
using System.Collections;

public class ShopConfirmationPopupHandler : MonoBehaviour
{
	[SerializeField] ShopConfirmationType	m_type;
	[SerializeField] UITexture				m_icon;
	[SerializeField] UILabel				m_titleLabel;
	[SerializeField] UILabel				m_descriptionLabel;
	[SerializeField] UILabel				m_buyButtonLabel;
	[SerializeField] UILabel				m_buyButtonCostLabel;
	[SerializeField] UILabel				m_cancelButtonLabel;
	[SerializeField] GameObject				m_buyButton;
	[SerializeField] GameObject				m_cancelButton;
	[SerializeField] GameObject				m_prismIconObject;
	[SerializeField] GameObject				m_buyButtonContentContainer;
	[SerializeField] GameObject				m_buyButtonBG;
	
	/// <summary>
	/// Both stay null unless Init supplies them, and a null callback makes its button do nothing.
	/// </summary>
	GalnovoAction m_cancelCallback	= null;
	GalnovoAction m_buyCallback		= null;
	
	void OnEnable()
	{
		ADUtilServiceManager.onAndroidBackClicked += OnAndroidBackButton;
	}

	void OnDisable()
	{
		ADUtilServiceManager.onAndroidBackClicked -= OnAndroidBackButton;
	}

	/// <summary>
	/// The Energy text formats totalCost alone, while the other types also pass quantity as the
	/// second format argument. A type with no branch here, such as IAPSubscription, keeps the
	/// description and icon already in the dialog.
	/// </summary>
	public void Init(ShopConfirmationType type, int quantity, int totalCost, string title = "", GalnovoAction cancelCallback = null,  GalnovoAction buyCallback = null)
	{
		m_type = type;
		
		UIEventListener.Get(m_buyButton).onClick += OnBuyButtonClicked;
		UIEventListener.Get(m_cancelButton).onClick += OnCancelButtonClicked;
		
		m_buyCallback		= buyCallback;
		m_cancelCallback	= cancelCallback;
	
		if( m_type == ShopConfirmationType.Energy )
		{
			m_descriptionLabel.text = string.Format(Text.Get("POPUP_SHOP_RESTORE_ENERGY", totalCost), totalCost);
			m_icon.mainTexture = Resources.Load<Texture>("Textures/Generic/icon_energy");
		}
		else if( m_type == ShopConfirmationType.InventoryCapacity )
		{
			m_descriptionLabel.text = string.Format(Text.Get("POPUP_SHOP_INCREASE_INVENTORY_CAPACITY", totalCost), totalCost, quantity);
			m_icon.mainTexture = Resources.Load<Texture>("Textures/Generic/icon_inventoryspace");
		}
		else if( m_type == ShopConfirmationType.FriendCapacity )
		{
			m_descriptionLabel.text = string.Format(Text.Get("POPUP_SHOP_INCREASE_FRIEND_CAPACITY", totalCost), totalCost, quantity);
			m_icon.mainTexture = Resources.Load<Texture>("Textures/Generic/icon_add_friend_slot");
		}
		else if( m_type == ShopConfirmationType.HeroPower )
		{
			m_descriptionLabel.text = string.Format(Text.Get("POPUP_SHOP_BUY_HERO_POWER", totalCost), totalCost, quantity);
			m_icon.mainTexture = Resources.Load<Texture>("Textures/Generic/icon_heropower");
		}
		else if( m_type == ShopConfirmationType.IAP )
		{
			m_descriptionLabel.text = string.Format(Text.Get("POPUP_SHOP_BUY_PREMIUM_CURRENCY", totalCost), totalCost, quantity);
			m_icon.mainTexture = Resources.Load<Texture>("Textures/Generic/icon_premium");
		}
		else if( m_type == ShopConfirmationType.Bundle )
		{
			m_titleLabel.text = title;
			m_descriptionLabel.text = string.Format(Text.Get("POPUP_SHOP_BUY_BUNDLE", totalCost), totalCost, quantity);
			m_icon.mainTexture = Resources.Load<Texture>("Textures/Generic/icon_bundle");
		}
		else if( m_type == ShopConfirmationType.ResearchPoint )
		{
			m_titleLabel.text = title;
			m_descriptionLabel.text = string.Format(Text.Get("POPUP_RESEARCH_LAB_REFILL_TALENT_POINT_MESSAGE", totalCost), totalCost, quantity);
			m_icon.mainTexture = Resources.Load<Texture>("Textures/Generic/icon_research_point");
		}
        // Resizes the texture widget to the loaded icon's native size, so icons of different
        // dimensions are all shown unscaled.
        m_icon.MakePixelPerfect();
		
		m_titleLabel.text				= title;
		m_buyButtonCostLabel.text		= totalCost.ToString();
		m_cancelButtonLabel.text		= Text.Get("BUTTON_CANCEL", TextSubjectVerbAgreement.SINGULAR).ToUpper();
		m_buyButtonLabel.text			= Text.Get("BUTTON_BUY", TextSubjectVerbAgreement.SINGULAR).ToUpper();
		m_cancelButtonLabel.ConstraintSize();
		
		// Unity runs a coroutine's body up to its first yield inside StartCoroutine, so the widths
		// are measured right here, after the cost and button texts above are assigned.
		StartCoroutine("AdjustButtonLabel");
		
		// Runs last, once every label holds its final text.
		gameObject.GetComponent<GeneralPopupOrganizer>().Organize();
	}
	
	/// <summary>
	/// Places the label at x 0, the icon 10 units after the label and the cost right after the
	/// icon, all at z -1. Each width is the widget bounds times the object's local x scale.
	/// </summary>
	IEnumerator AdjustButtonLabel()
	{
		float purchaseLabelWidth = NGUIMath.CalculateRelativeWidgetBounds(m_buyButtonLabel.transform).size.x *
									m_buyButtonLabel.transform.localScale.x;
		
		float purchaseIconWidth = NGUIMath.CalculateRelativeWidgetBounds(m_prismIconObject.transform).size.x *
									m_prismIconObject.transform.localScale.x;
		
		float purchaseCostWidth = NGUIMath.CalculateRelativeWidgetBounds(m_buyButtonCostLabel.transform).size.x *
									m_buyButtonCostLabel.transform.localScale.x;
		
		// Example: label 80, icon 30 and cost 40 give 80 + 10 + 30 + 40 = 160.
		float totalWidth = purchaseLabelWidth + 10.0f + purchaseIconWidth + purchaseCostWidth;
		
		m_buyButtonLabel.transform.localPosition = new Vector3(0.0f, 0.0f, -1.0f);
		m_prismIconObject.transform.localPosition = new Vector3(m_buyButtonLabel.transform.localPosition.x + purchaseLabelWidth + 10.0f, 0.0f, -1.0f);
		m_buyButtonCostLabel.transform.localPosition = new Vector3(m_prismIconObject.transform.localPosition.x + purchaseIconWidth, 0.0f, -1.0f);
		
		float buyButtonBGWidth = m_buyButtonBG.transform.localScale.x;
		float factor = 1.0f;
		// The row may fill at most 80% of the background width, taken from the background's
		// localScale.x. Example: a background of 150 allows 120, so a total of 160 gives factor
		// 120 / 160 = 0.75.
		if(totalWidth > buyButtonBGWidth * 0.80f)
		{
			factor = (buyButtonBGWidth * 0.80f)/totalWidth;
			
			m_buyButtonContentContainer.transform.localScale = new Vector3(factor, factor, 1.0f);
		}
		
		// Shifts the container left by half its scaled width to center the row; in the example,
		// 160 * 0.75 * -0.5 = -60. Without shrinking, factor stays 1 and the container's scale is
		// left as it is.
		m_buyButtonContentContainer.transform.localPosition = new Vector3(totalWidth * factor * -0.5f, 0.0f, -1.0f);
		
		yield return null;
	}
	
	/// <summary>
	/// Back behaves as cancel; null is passed because the click handler ignores its argument.
	/// </summary>
	private void OnAndroidBackButton()
	{
		OnCancelButtonClicked(null);
	}
	
	private void OnCancelButtonClicked(GameObject param)
	{
		if(m_cancelCallback != null)
			m_cancelCallback.InvokeEvent();
	}
	
	private void OnBuyButtonClicked(GameObject param)
	{
		if(m_buyCallback != null)
			m_buyCallback.InvokeEvent();
	}
}
