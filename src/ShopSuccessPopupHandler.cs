/*
 * Shows the purchase-success dialog in one of two layouts. Init uses the single panel with one
 * localized line and an icon chosen by ShopConfirmationType. InitForHeroPowerAndIAP uses the
 * double panel and lists premium currency and hero power together. Subscription variants also
 * reveal a notice. Both layouts end in the same OK handler, which the Android back button reaches
 * too while the component is enabled; it runs the caller's callback and then calls BindBack on a
 * PuzzleMain found in the scene.
 */
using UnityEngine;
using UnityExtensions;

public class ShopSuccessPopupHandler : MonoBehaviour
{
	[SerializeField] ShopConfirmationType	m_type;
	[SerializeField] GameObject				m_singlePanel;
	[SerializeField] GameObject				m_doublePanel;
	[SerializeField] UITexture				m_icon;
	[SerializeField] UILabel 				m_titleLabel;
	[SerializeField] UILabel 				m_okButtonLabel;
	[SerializeField] UILabel 				m_incrementLabel;
	[SerializeField] UILabel 				m_subscriptionLabel;
	[SerializeField] GameObject 			m_okButton;
	
	[SerializeField] UILabel 				m_doublePanelTitleLabel;
	[SerializeField] UILabel 				m_doublePanelIncrementLabel1;
	[SerializeField] UILabel 				m_doublePanelIncrementLabel2;
	[SerializeField] UILabel 				m_doublePanelSubscriptionLabel;
	[SerializeField] UILabel 				m_doublePanelOKButtonLabel;
	[SerializeField] GameObject 			m_doublePanelOKButton;
	
	GalnovoAction m_okCallback	= null;
	
	void OnEnable()
	{
		ADUtilServiceManager.onAndroidBackClicked += OnAndroidBackButton;
	}

	void OnDisable()
	{
		ADUtilServiceManager.onAndroidBackClicked -= OnAndroidBackButton;
	}

	/// <summary>
	/// quantity is shown as " xN" after the localized name for capacities, hero power and premium
	/// currency. Energy and ResearchPoint messages ignore it. Example: InventoryCapacity with
	/// quantity 5 shows the capacity name followed by " x5". Types with no branch, such as Bundle,
	/// keep the line and icon already in the panel.
	/// </summary>
	public void Init(ShopConfirmationType type, int quantity, GalnovoAction okCallback = null)
	{
		m_type = type;
		
		UIEventListener.Get(m_okButton).onClick -= OnOKButtonClicked;
		UIEventListener.Get(m_okButton).onClick += OnOKButtonClicked;
		
		m_okCallback	= okCallback;
		
		// Setting both panels explicitly makes the result independent of which layout was visible
		// before.
		m_singlePanel.SetActive(true);
		m_doublePanel.SetActive(false);
		m_subscriptionLabel.gameObject.SetActive(false);
		
		m_titleLabel.text		= Text.Get("POPUP_SHOP_PURCHASE_SUCCESS_TITLE", TextSubjectVerbAgreement.SINGULAR).ToUpper();
		
		if( m_type == ShopConfirmationType.Energy )
		{
			m_incrementLabel.text = Text.Get("POPUP_SHOP_RESTORE_ENERGY_SUCCESS_MESSAGE", TextSubjectVerbAgreement.SINGULAR);
			m_icon.mainTexture = Resources.Load<Texture>("Textures/Generic/icon_energy");
		}
		else if( m_type == ShopConfirmationType.InventoryCapacity )
		{
			m_incrementLabel.text = Text.Get("GENERAL_INVENTORY_CAPACITY", TextSubjectVerbAgreement.SINGULAR) + " x" + quantity.ToString();
			m_icon.mainTexture = Resources.Load<Texture>("Textures/Generic/icon_inventoryspace");
		}
		else if( m_type == ShopConfirmationType.FriendCapacity )
		{
			m_incrementLabel.text = Text.Get("GENERAL_FRIEND_CAPACITY", TextSubjectVerbAgreement.SINGULAR) + " x" + quantity.ToString();
			m_icon.mainTexture = Resources.Load<Texture>("Textures/Generic/icon_add_friend_slot");
		}
		else if( m_type == ShopConfirmationType.HeroPower )
		{
			m_incrementLabel.text = Text.Get("GENERAL_HERO_POWER", TextSubjectVerbAgreement.SINGULAR) + " x" + quantity.ToString();
			m_icon.mainTexture = Resources.Load<Texture>("Textures/Generic/icon_heropower");
		}
		else if( m_type == ShopConfirmationType.IAP || m_type == ShopConfirmationType.IAPSubscription )
		{
			m_incrementLabel.text = Text.Get("GENERAL_PREMIUM_CURRENCY", TextSubjectVerbAgreement.SINGULAR) + " x" + quantity.ToString();
			m_icon.mainTexture = Resources.Load<Texture>("Textures/Generic/icon_premium");
			
			if( m_type == ShopConfirmationType.IAPSubscription )
			{
				// Only subscription purchases activate the notice label.
				m_subscriptionLabel.gameObject.SetActive(true);
				m_subscriptionLabel.text	= Text.Get("IAP_SUBS_CONF", TextSubjectVerbAgreement.SINGULAR);
				
				m_subscriptionLabel.ConstraintSize();
			}
		}
		else if( m_type == ShopConfirmationType.ResearchPoint )
		{
			m_incrementLabel.text = Text.Get("POPUP_SHOP_REFILL_TALENT_POINT_SUCCESS_MESSAGE", TextSubjectVerbAgreement.SINGULAR);
			m_icon.mainTexture = Resources.Load<Texture>("Textures/Generic/icon_research_point");
		}
         // Resizes the texture widget to the loaded icon's native size.
         m_icon.MakePixelPerfect();
		m_okButtonLabel.text= Text.Get("BUTTON_OK", TextSubjectVerbAgreement.SINGULAR);
		
		// Organize is called on the single panel only, after all of its texts are set.
		m_singlePanel.GetComponent<GeneralPopupOrganizer>().Organize();
	}
	
	/// <summary>
	/// Only the double panel's OK button is wired here. shopConfType matters only in deciding
	/// whether it is HeroPowerAndIAPSubscription. Premium currency is always listed first and hero
	/// power second.
	/// </summary>
	public void InitForHeroPowerAndIAP(ShopConfirmationType shopConfType, int heroPowerQuantity, int iapQuantity, GalnovoAction okCallback = null)
	{
		m_type = shopConfType;
		
		UIEventListener.Get(m_doublePanelOKButton).onClick -= OnOKButtonClicked;
		UIEventListener.Get(m_doublePanelOKButton).onClick += OnOKButtonClicked;
		
		m_okCallback	= okCallback;
		
		m_singlePanel.SetActive(false);
		m_doublePanel.SetActive(true);
		m_doublePanelSubscriptionLabel.gameObject.SetActive(false);
		
		m_doublePanelTitleLabel.text	= Text.Get("POPUP_SHOP_PURCHASE_SUCCESS_TITLE", TextSubjectVerbAgreement.SINGULAR).ToUpper();
		m_doublePanelOKButtonLabel.text= Text.Get("BUTTON_OK", TextSubjectVerbAgreement.SINGULAR);
				
		m_doublePanelIncrementLabel1.text = Text.Get("GENERAL_PREMIUM_CURRENCY", TextSubjectVerbAgreement.SINGULAR) + " x" + iapQuantity.ToString();
		m_doublePanelIncrementLabel2.text = Text.Get("GENERAL_HERO_POWER", TextSubjectVerbAgreement.SINGULAR) + " x" + heroPowerQuantity.ToString();
		
		if( m_type == ShopConfirmationType.HeroPowerAndIAPSubscription )
		{
			m_doublePanelSubscriptionLabel.gameObject.SetActive(true);
			m_doublePanelSubscriptionLabel.text	= Text.Get("IAP_SUBS_CONF", TextSubjectVerbAgreement.SINGULAR);
			
			m_doublePanelSubscriptionLabel.ConstraintSize();
		}
		
		m_doublePanel.GetComponent<GeneralPopupOrganizer>().Organize();
	}
	
    /// <summary>
    /// Back behaves as pressing OK, so the callback and BindBack both run.
    /// </summary>
    private void OnAndroidBackButton()
	{
		OnOKButtonClicked(null);
	}
	
	/// <summary>
	/// Shared by both OK buttons and the back button, and the callback always runs before BindBack.
	/// </summary>
	private void OnOKButtonClicked(GameObject param)
	{
		if(m_okCallback != null)
			m_okCallback.InvokeEvent();

    	// FindObjectOfType searches the scene on every click and returns null when no PuzzleMain
    	// exists, in which case BindBack is skipped.
    	var pMain = FindObjectOfType (typeof(PuzzleMain)) as PuzzleMain;
    	if (pMain) 
		{
        	pMain.BindBack ();
    	}
	}
}
