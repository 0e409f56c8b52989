/*
 * Fills in and lays out a purchase confirmation popup for one gacha type, then reports buy clicks
 * through a static event. RefreshPanel picks the premium or social fill routine by m_gachaType.
 * Each routine writes the title, description, balance and button texts from the gacha records,
 * then aligns both buttons' contents before AdjustConfirmationWidgets measures the labels to stack
 * the widgets and size the background. The fill routines also store each gacha's ID in the button
 * tag fields, which the click handlers send later, so RefreshPanel must run before any buy click.
 */
using UnityEngine;
using UnityExtensions;
using System.Collections;

public class GachaConfirmationPanel : MonoBehaviour
{	
	public UILabel		m_titleLabel;
	public UILabel		m_descriptionLabel;
	public UILabel		m_priceLabel;
	
	public UILabel		m_buySingleLabel;
	public UILabel		m_buyMultiLabel;
	public UILabel		m_buySingleCostLabel;
	public UILabel		m_buyMultiCostLabel;
	public UITexture		m_buySingleCostIcon;
	public UITexture		m_buyMultiCostIcon;
	
	public GameObject		m_buySingleButton;
	public GameObject		m_buyMultiButton;
	public GameObject		m_closeButton;
	
	public GameObject		m_singleLabelObject;
	public GameObject		m_multiLabelObject;
	public GameObject		m_container;
	public UISlicedSprite m_background;
	
	public GameObject		m_gachaPanel;

	public GachaType m_gachaType;
	public Gacha m_singleGacha;
	public Gacha m_multiGacha;

	/// <summary>
	/// ID sent with the single-draw event; only a refresh writes it, so it keeps the last shown
	/// gacha's ID until the next refresh.
	/// </summary>
	private uint m_buySingleButtonTag;
	private uint m_buyMultiButtonTag;

	#region Event Listener
	public static GalnovoAction OnBuyGachaButtonClicked;
	#endregion
	
	/// <summary>
	/// Gacha types other than premium and social leave the panel untouched. The routines are
	/// started by name and yield only at their end, so all text and layout are done before this
	/// call returns.
	/// </summary>
	public void RefreshPanel()
	{
		if(m_gachaType == GachaType.GachaTypePremium)
		{
			StartCoroutine("RefreshPremiumPanel");
		}
		else if(m_gachaType == GachaType.GachaTypeSocial)
		{
			StartCoroutine("RefreshSocialPanel");
		}
	}
	
	System.Collections.IEnumerator RefreshPremiumPanel()
	{
		// Without a single gacha the single button is hidden and its tag keeps its previous value.
		if(m_singleGacha != null)
		{
			m_buySingleButton.SetActive(true);
			// The ID is padded to four digits to build the text key, e.g. ID 7 gives
			// "GACHA_TITLE_0007"; the description key is built the same way.
			m_titleLabel.text = Text.Get("GACHA_TITLE_" + m_singleGacha.ID.ToString("d4"),
				TextSubjectVerbAgreement.SINGULAR).ToUpper();
			m_descriptionLabel.text = Text.Get("GACHA_DESCRIPTION_" + m_singleGacha.ID.ToString("d4"),
				TextSubjectVerbAgreement.SINGULAR);
			
			m_titleLabel.ConstraintSize();
			
			int playerPremiumCurrency = GameUtility.GetGamePlayer().premium_currency_total;			
			// Until the gacha tutorial is done, both the shown balance and the affordable count
			// include 5 extra premium currency.
			if(!GameUtility.GetGamePlayer().hasCompletedGachaTutorial) playerPremiumCurrency += 5;
			string priceString	 = string.Format(Text.Get("PREMIUM_GACHA_AVAILABLE_STRING", playerPremiumCurrency), playerPremiumCurrency);
			// The second line shows how many single draws the balance covers, e.g. 23 currency at
			// a cost of 5 gives 4; the cost must be non-zero because the balance is divided by it.
			string priceString2 = string.Format(Text.Get("PREMIUM_GACHA_AMOUNT_STRING", playerPremiumCurrency / m_singleGacha.PremiumCurrencyCost), playerPremiumCurrency / m_singleGacha.PremiumCurrencyCost);
			m_priceLabel.text = priceString + "\n" + priceString2;
			
			m_buySingleLabel.text = Text.Get("BUTTON_BUILD", TextSubjectVerbAgreement.SINGULAR);
			m_buySingleCostLabel.text = m_singleGacha.PremiumCurrencyCost.ToString();
			m_buySingleCostIcon.mainTexture = Resources.Load<Texture>("Textures/Generic/icon_premium");
			m_buySingleButtonTag = m_singleGacha.ID;
		}
		else m_buySingleButton.SetActive(false);
		
		if(m_multiGacha != null)
		{	
			m_buyMultiButton.SetActive(true);
			m_buyMultiLabel.text = Text.Get("BUTTON_BUILD", TextSubjectVerbAgreement.SINGULAR) + " " + m_multiGacha.CardAmount.ToString();
			m_buyMultiCostLabel.text = m_multiGacha.PremiumCurrencyCost.ToString();
			m_buyMultiCostIcon.mainTexture = Resources.Load<Texture>("Textures/Generic/icon_premium");
			m_buyMultiButtonTag = m_multiGacha.ID;
		}
		else
		{
			m_buyMultiButton.SetActive(false);	
			// With no bulk gacha the single button is moved to the horizontal centre.
			Vector3 singleButtonPosition = m_buySingleButton.transform.localPosition;
			m_buySingleButton.transform.localPosition = new Vector3(0f, singleButtonPosition.y, singleButtonPosition.z);
		}
		
		m_buyMultiButton.SetActive(m_multiGacha != null);
		
		// Button contents are aligned before the panel layout, which measures the whole container.
		AdjustBuySingleButtonLabels();
		AdjustBuyMultiButtonLabels();
		
		AdjustConfirmationWidgets();
		
		yield return null;		
	}
	
	/// <summary>
	/// Unlike the premium routine, this one reads m_singleGacha without a null check, so a social
	/// panel needs a single gacha set before it is refreshed.
	/// </summary>
	System.Collections.IEnumerator RefreshSocialPanel()
	{
		//For now, social gacha doesn't have have multi buy, only single button
		
		GamePlayer player = GameUtility.GetGamePlayer();
		int playerSocialCurrency = player.social_currency;
		
		m_titleLabel.text = Text.Get("GACHA_TITLE_" + m_singleGacha.ID.ToString("d4"),
			TextSubjectVerbAgreement.SINGULAR).ToUpper();
		m_descriptionLabel.text = Text.Get("GACHA_DESCRIPTION_" + m_singleGacha.ID.ToString("d4"),
			TextSubjectVerbAgreement.SINGULAR);
		
		m_titleLabel.ConstraintSize();
		
		string priceString  = string.Format(Text.Get("SOCIAL_GACHA_AVAILABLE_STRING", playerSocialCurrency), playerSocialCurrency);
		// Same affordable-count line as the premium panel, using the social cost, which must also
		// be non-zero.
		string priceString2 = string.Format(Text.Get("SOCIAL_GACHA_AMOUNT_STRING", playerSocialCurrency / m_singleGacha.SocialCurrencyCost), playerSocialCurrency / m_singleGacha.SocialCurrencyCost);
		
		m_priceLabel.text = priceString + "\n" + priceString2;
		
		m_buySingleLabel.text = Text.Get("BUTTON_BUILD", TextSubjectVerbAgreement.SINGULAR);
		m_buySingleCostLabel.text = m_singleGacha.SocialCurrencyCost.ToString();
		m_buySingleCostIcon.mainTexture = Resources.Load<Texture>("Textures/Generic/icon_social");
		
		if(m_multiGacha == null)
		{
			m_buyMultiButton.SetActive(false);	
			Vector3 singleButtonPosition = m_buySingleButton.transform.localPosition;
			m_buySingleButton.transform.localPosition = new Vector3(0f, singleButtonPosition.y, singleButtonPosition.z);
		}
		else
		{
			m_buyMultiButton.SetActive(true);
			Vector3 multiButtonPosition = m_buySingleButton.transform.localPosition;
			m_buySingleButton.transform.localPosition = new Vector3(0f, multiButtonPosition.y, multiButtonPosition.z);
			m_buyMultiLabel.text = Text.Get("BUTTON_BUILD", TextSubjectVerbAgreement.SINGULAR) + " " + m_multiGacha.CardAmount.ToString();
			m_buyMultiCostLabel.text = m_multiGacha.SocialCurrencyCost.ToString();
			m_buyMultiCostIcon.mainTexture = Resources.Load<Texture>("Textures/Generic/icon_social");
			m_buyMultiButtonTag = m_multiGacha.ID;
		}
		// The single tag is set after the branch, whether or not a bulk gacha exists.
		m_buySingleButtonTag = m_singleGacha.ID;
		
		m_buyMultiButton.SetActive(false);
		
		AdjustBuySingleButtonLabels();
		AdjustBuyMultiButtonLabels();
		
		AdjustConfirmationWidgets();
		
		yield return null;		
	}
	
	
	/// <summary>
	/// Stacks the widgets downward from the description label in a fixed order: the price label
	/// goes 15 units below the description. The single button, 94 units tall, is centred 15 units
	/// below the price. The bulk button goes 89 units below the single one, or into the single's
	/// slot when that is hidden. Heights are NGUI widget bounds times local scale, so the labels
	/// must already hold their final text.
	/// </summary>
	void AdjustConfirmationWidgets()
	{	
		float descriptionLabelHeight = NGUIMath.CalculateRelativeWidgetBounds(m_descriptionLabel.transform).size.y * m_descriptionLabel.transform.localScale.y;
		float priceLabelHeight = NGUIMath.CalculateRelativeWidgetBounds(m_priceLabel.transform).size.y * m_priceLabel.transform.localScale.y;
		float buySingleButtonHeight = 94f;
		
		// Position the widgets calculated from the center stack up to the bottom most

		m_priceLabel.transform.localPosition = new Vector3(0f, m_descriptionLabel.transform.localPosition.y - descriptionLabelHeight - 15f, -5f);
			
		if(m_buySingleButton.activeSelf)
		{
			m_buySingleButton.transform.localPosition = new Vector3(0f, m_priceLabel.transform.localPosition.y - priceLabelHeight - buySingleButtonHeight * 0.5f - 15f, 0f);
		}
		
		if(m_buyMultiButton.activeSelf)
		{
			if(m_buySingleButton.activeSelf)
			{
				m_buyMultiButton.transform.localPosition = new Vector3(0f, m_buySingleButton.transform.localPosition.y - buySingleButtonHeight + 5f, 0f);
				
			}
			else
			{
				m_buyMultiButton.transform.localPosition = new Vector3(0f, m_priceLabel.transform.localPosition.y - priceLabelHeight - buySingleButtonHeight * 0.5f - 15f, 0f);
			}
		}
		
		// Adjust the background sprite size to match container stacking
		
		float containerHeight = NGUIMath.CalculateRelativeWidgetBounds(m_container.transform).size.y;
		// The sliced background is sized through its scale: 600 wide and 85 taller than the stack,
		// with its parent raised to match. For example, a 300-unit container gives a 385-unit
		// background at y 225.
		m_background.transform.localScale = new Vector3(600f, containerHeight + 85f, 1f);
		m_background.transform.parent.localPosition = new Vector3(0f, containerHeight * 0.6f  + 45f, 0f);
		
	}
	
	/// <summary>
	/// Lays out the single button's contents leftward from the cost label. The icon's x becomes
	/// minus the cost label's scaled width, and the action label sits a further icon width plus 20
	/// to the left. The whole group is then moved right by half its measured width to centre it.
	/// For example, a cost label 40 wide and an icon 30 wide put the icon at -40 and the label at
	/// -90.
	/// </summary>
	void AdjustBuySingleButtonLabels()
	{
		float spacing = m_buySingleCostIcon.gameObject.transform.localScale.x;
		float costLabelWidthHalf = NGUIMath.CalculateRelativeWidgetBounds(m_buySingleCostLabel.gameObject.transform).size.x * m_buySingleCostLabel.transform.localScale.x;
		Vector3 costIconPosition = m_buySingleCostIcon.transform.localPosition;
		m_buySingleCostIcon.transform.localPosition = new Vector3(-costLabelWidthHalf, costIconPosition.y, costIconPosition.z);
		m_buySingleLabel.transform.localPosition = new Vector3(-(costLabelWidthHalf + spacing + 20), costIconPosition.y, costIconPosition.z);
		
		float labelWidth = NGUIMath.CalculateRelativeWidgetBounds(m_singleLabelObject.transform).size.x;
		float offset = labelWidth * 0.5f;
		m_singleLabelObject.transform.localPosition = new Vector3(offset, 0, -5);
	}
	
	/// <summary>
	/// Same layout as the single-button version, applied to the bulk button's widgets.
	/// </summary>
	void AdjustBuyMultiButtonLabels()
	{
		float spacing = m_buyMultiCostIcon.gameObject.transform.localScale.x;
		float costLabelWidthHalf = NGUIMath.CalculateRelativeWidgetBounds(m_buyMultiCostLabel.gameObject.transform).size.x * m_buyMultiCostLabel.transform.localScale.x;
		Vector3 costIconPosition = m_buyMultiCostIcon.transform.localPosition;
		m_buyMultiCostIcon.transform.localPosition = new Vector3(-costLabelWidthHalf, costIconPosition.y, costIconPosition.z);
		m_buyMultiLabel.transform.localPosition = new Vector3(-(costLabelWidthHalf + spacing + 20), costIconPosition.y, costIconPosition.z);
		
		float labelWidth = NGUIMath.CalculateRelativeWidgetBounds(m_multiLabelObject.transform).size.x;
		float offset = labelWidth * 0.5f;
		m_multiLabelObject.transform.localPosition = new Vector3(offset, 0, -5);
	}
	
	// Use this for initialization
	void Start ()
	{
		UIEventListener.Get(m_buySingleButton.gameObject).onClick	+= OnBuySingleButtonClicked;
		UIEventListener.Get(m_buyMultiButton.gameObject).onClick	+= OnBuyMultiButtonClicked;
		UIEventListener.Get(m_closeButton.gameObject).onClick		+= OnCloseButtonClicked;
	}
	
	private void OnBuySingleButtonClicked(GameObject param)
	{
		// Colliders are switched off before the event is raised, so a second tap cannot send
		// another purchase; they stay off until EnableButtons(true) is called.
		EnableButtons(false);
		
		// Listeners receive the gacha type and the ID stored by the last refresh.
		OnBuyGachaButtonClicked.InvokeEvent(m_gachaType, m_buySingleButtonTag);
		
	}
	
	private void OnBuyMultiButtonClicked(GameObject param)
	{
		EnableButtons(false);
		OnBuyGachaButtonClicked.InvokeEvent(m_gachaType, m_buyMultiButtonTag);
		
	}
	
	private void OnCloseButtonClicked(GameObject param)
	{
		// Closing hides this popup and turns the scene's information button back on through the
		// GachaScene on m_gachaPanel.
		gameObject.SetActive(false);
        m_gachaPanel.GetComponent<GachaScene>().EnableInformationButton(true);
	}
	
	private IEnumerator BlockButton()
	{
		EnableButtons(false);
		
		yield return new WaitForSeconds(1f);
		
		EnableButtons(true);
	}
	
	/// <summary>
	/// Only the colliders are toggled, so the buttons stay visible while they ignore touches; both
	/// buttons need a BoxCollider.
	/// </summary>
	public void EnableButtons(bool value)
	{
		m_buySingleButton.GetComponent<BoxCollider>().enabled = value;
		m_buyMultiButton.GetComponent<BoxCollider>().enabled = value;
	}
}
