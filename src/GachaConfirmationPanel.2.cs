/*
 * Fills a purchase confirmation popup for the premium or the social gacha, lays out its widgets,
 * and reports buy clicks. RefreshPanel picks a refresh coroutine by m_gachaType. That coroutine
 * writes the title, the description, a two-line balance text and the button captions and costs,
 * and stores the gacha IDs the buy buttons will report. It then runs the layout helpers, which
 * measure the bounds of the text just written, so they must run after the labels are set. Start
 * wires the three buttons, and the buy handlers raise the static OnBuyGachaButtonClicked with the
 * type and the stored ID.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using UnityExtensions;

public class GachaConfirmationPanel : MonoBehaviour {
	public UILabel m_titleLabel;
	public UILabel m_descriptionLabel;
	public UILabel m_priceLabel;
	public UILabel m_buySingleLabel;
	public UILabel m_buyMultiLabel;
	public UILabel m_buySingleCostLabel;
	public UILabel m_buyMultiCostLabel;
	public UITexture m_buySingleCostIcon;
	public UITexture m_buyMultiCostIcon;
	public GameObject m_buySingleButton;
	public GameObject m_buyMultiButton;
	public GameObject m_closeButton;
	public GameObject m_singleLabelObject;
	public GameObject m_multiLabelObject;
	public GameObject m_container;
	public UISlicedSprite m_background;

	public GameObject m_gachaPanel;
	public GachaType m_gachaType;
	public Gacha m_singleGacha;
	public Gacha m_multiGacha;
	/// <summary>
	/// Gacha ID reported by the single buy button; it stays 0 until a refresh assigns it and is not
	/// reset between refreshes.
	/// </summary>
	uint m_buySingleButtonTag = 0;
	uint m_buyMultiButtonTag = 0;

	public static GalnovoAction OnBuyGachaButtonClicked;

	/// <summary>
	/// Any type other than premium or social leaves the panel untouched. Each coroutine yields only
	/// once, at its end, so all its work runs inside this call, before StartCoroutine returns.
	/// </summary>
	public void RefreshPanel () {
		if (m_gachaType == GachaType.GachaTypePremium) {
			StartCoroutine ("RefreshPremiumPanel");
		} else if (m_gachaType == GachaType.GachaTypeSocial) {
			StartCoroutine ("RefreshSocialPanel");
		}
	}
	
	IEnumerator RefreshPremiumPanel() {

		if (m_singleGacha != null) {
			//Single gacha buy button
			//set active
			m_buySingleButton.SetActive (true);
			// Text keys carry the ID padded to four digits, so ID 12 looks up GACHA_TITLE_0012 and
			// GACHA_DESCRIPTION_0012.
			m_titleLabel.text = Text.Get ("GACHA_TITLE_" + m_singleGacha.ID.ToString ("d4"), TextSubjectVerbAgreement.SINGULAR).ToUpper ();
			m_descriptionLabel.text = Text.Get ("GACHA_DESCRIPTION_" + m_singleGacha.ID.ToString ("d4"), TextSubjectVerbAgreement.SINGULAR);
			
			m_titleLabel.ConstraintSize (0, 0);
			
			int playerPremiumCurrency = GameUtility.GetGamePlayer ().premium_currency;
			// Until the gacha tutorial is completed, the shown balance is 5 more than the stored
			// premium currency.
			if(!GameUtility.GetGamePlayer ().hasCompletedGachaTutorial)
			{
				playerPremiumCurrency += 5;
			}
			string priceString1 = string.Format (Text.Get ("PREMIUM_GACHA_AVAILABLE_STRING", playerPremiumCurrency), playerPremiumCurrency);
			// The count given to Text.Get and the count formatted into the string are the same
			// division of balance by single cost, rounded down: 23 currency at cost 5 shows 23 on
			// the first line and 4 on the second.
			string priceString2 = string.Format (Text.Get ("PREMIUM_GACHA_AMOUNT_STRING", (playerPremiumCurrency / m_singleGacha.PremiumCurrencyCost)), (playerPremiumCurrency / m_singleGacha.PremiumCurrencyCost));
			m_priceLabel.text = priceString1 + "\n" + priceString2;
			
			//Buy Button
			m_buySingleLabel.text = Text.Get ("BUTTON_BUILD", TextSubjectVerbAgreement.SINGULAR);
			m_buySingleCostLabel.text = m_singleGacha.PremiumCurrencyCost.ToString ();
			m_buySingleCostIcon.mainTexture = Resources.Load<Texture> ("Textures/Generic/icon_premium");

			//Buy value
			m_buySingleButtonTag = m_singleGacha.ID;
		} else {
			//Single gacha buy button
			//set inactive
			m_buySingleButton.SetActive (false);
		}
		
		if (m_multiGacha != null) {
			//Multi gacha buy button
			//set active
			m_buyMultiButton.SetActive (true);
			
			//Buy Button
			m_buyMultiLabel.text = Text.Get ("BUTTON_BUILD", TextSubjectVerbAgreement.SINGULAR) + " " + m_multiGacha.CardAmount.ToString ();
			m_buyMultiCostLabel.text = m_multiGacha.PremiumCurrencyCost.ToString ();
			m_buyMultiCostIcon.mainTexture = Resources.Load<Texture> ("Textures/Generic/icon_premium");

			//Buy value
			m_buyMultiButtonTag = m_multiGacha.ID;
		} else {
			//Multi gacha buy button
			//set inactive
			m_buyMultiButton.SetActive (false);
			//adjust position of single button
			Vector3 singleButtonPosition = m_buySingleButton.transform.localPosition;
			// With no multi gacha, the single button moves to x = 0 and keeps its y and z;
			// AdjustConfirmationWidgets then replaces its y.
			m_buySingleButton.transform.localPosition = new Vector3 (0, singleButtonPosition.y, singleButtonPosition.z);
		}

		m_buyMultiButton.SetActive (m_multiGacha != null);
		// The label helpers run first, so the container bounds measured in
		// AdjustConfirmationWidgets include the repositioned button contents.
		AdjustBuySingleButtonLabels ();
		AdjustBuyMultiButtonLabels ();
		AdjustConfirmationWidgets ();

		yield return null;
	}

	IEnumerator RefreshSocialPanel() {

		// This path reads m_singleGacha without a null check, so it needs a single gacha. No
		// tutorial bonus is added to the social balance.
		GamePlayer player = GameUtility.GetGamePlayer ();

		int playerSocialCurrency = player.social_currency;

		m_titleLabel.text = Text.Get ("GACHA_TITLE_" + m_singleGacha.ID.ToString ("d4"), TextSubjectVerbAgreement.SINGULAR).ToUpper ();
		m_descriptionLabel.text = Text.Get ("GACHA_DESCRIPTION_" + m_singleGacha.ID.ToString ("d4"), TextSubjectVerbAgreement.SINGULAR);
		
		m_titleLabel.ConstraintSize (0, 0);
		
		string priceString1 = string.Format (Text.Get ("SOCIAL_GACHA_AVAILABLE_STRING", playerSocialCurrency), playerSocialCurrency);
		// The second line uses the same rounding with the social cost: 10 currency at cost 3 shows
		// 3.
		string priceString2 = string.Format (Text.Get ("SOCIAL_GACHA_AMOUNT_STRING", (playerSocialCurrency / m_singleGacha.SocialCurrencyCost)), (playerSocialCurrency / m_singleGacha.SocialCurrencyCost));
		m_priceLabel.text = priceString1 + "\n" + priceString2;
		
		//Buy Button
		m_buySingleLabel.text = Text.Get ("BUTTON_BUILD", TextSubjectVerbAgreement.SINGULAR);
		m_buySingleCostLabel.text = m_singleGacha.SocialCurrencyCost.ToString ();
		m_buySingleCostIcon.mainTexture = Resources.Load<Texture> ("Textures/Generic/icon_social");

		if (m_multiGacha == null) {
			//Multi gacha buy button
			//set inactive
			m_buyMultiButton.SetActive (false);
			//adjust position of single button
			Vector3 singleButtonPosition = m_buySingleButton.transform.localPosition;
			m_buySingleButton.transform.localPosition = new Vector3 (0, singleButtonPosition.y, singleButtonPosition.z);
		} else {
			m_buyMultiButton.SetActive (true);
			//adjust position of single button
			Vector3 multiButtonPosition = m_buySingleButton.transform.localPosition;
			m_buySingleButton.transform.localPosition = new Vector3 (0, multiButtonPosition.y, multiButtonPosition.z);
			
			//Buy Button
			m_buyMultiLabel.text = Text.Get ("BUTTON_BUILD", TextSubjectVerbAgreement.SINGULAR) + " " + m_multiGacha.CardAmount.ToString ();
			m_buyMultiCostLabel.text = m_multiGacha.SocialCurrencyCost.ToString ();
			m_buyMultiCostIcon.mainTexture = Resources.Load<Texture> ("Textures/Generic/icon_social");

			//Buy value
			m_buyMultiButtonTag = m_multiGacha.ID;
		}

		//Buy value
		m_buySingleButtonTag = m_singleGacha.ID;

		m_buyMultiButton.SetActive (false);
		AdjustBuySingleButtonLabels ();
		AdjustBuyMultiButtonLabels ();
		AdjustConfirmationWidgets ();

		yield return null;
	}

	/// <summary>
	/// Stacks the widgets downward from the description label. The price label goes 15 units below
	/// the description's bottom. The first visible button's centre goes 15 units plus half its
	/// fixed 94-unit height below the price label's bottom. A multi button under a single one goes
	/// 89 units (94 minus 5) lower. The background is then sized from the measured container.
	/// </summary>
	void AdjustConfirmationWidgets() {

		// Bounds are measured in the label's own space, so they are multiplied by its localScale
		// to get the height in the parent's units.
		float descriptionLabelSizeY = NGUIMath.CalculateRelativeWidgetBounds (m_descriptionLabel.transform).size.y * m_descriptionLabel.transform.localScale.y;

		float priceLabelSizeY = NGUIMath.CalculateRelativeWidgetBounds (m_priceLabel.transform).size.y * m_priceLabel.transform.localScale.y;

		float buySingleButtonSizeY = 94;

		float buyMultiButtonSizeY = 94;

		m_priceLabel.transform.localPosition = new Vector3 (0, m_descriptionLabel.transform.localPosition.y - descriptionLabelSizeY - 15, -5);

		if (m_buySingleButton.activeSelf) {
			m_buySingleButton.transform.localPosition = new Vector3 (0, m_priceLabel.transform.localPosition.y - priceLabelSizeY - (buySingleButtonSizeY * 0.5f) - 15, 0);
		}
	
		if (m_buyMultiButton.activeSelf) {
			if (m_buySingleButton.activeSelf) {
				m_buyMultiButton.transform.localPosition = new Vector3 (0, (m_buySingleButton.transform.localPosition.y - buyMultiButtonSizeY) + 5, 0);
			} else {
				m_buyMultiButton.transform.localPosition = new Vector3 (0, m_priceLabel.transform.localPosition.y - priceLabelSizeY - (buyMultiButtonSizeY * 0.5f) - 15, 0);
			}
		}

		// For example, a container 400 units tall gives a 600 by 485 background whose parent sits
		// at y = 285 (400 × 0.6 + 45).
		float containerSize = NGUIMath.CalculateRelativeWidgetBounds(m_container.transform).size.y;

		m_background.transform.localScale = new Vector3(600, containerSize + 85, 1);
		m_background.transform.parent.localPosition = new Vector3(0, containerSize * 0.6f + 45, 0);
	}

	/// <summary>
	/// Places the caption, icon and cost label right to left, then centres the group. The icon goes
	/// at minus the cost label's width, and the caption goes further left by the icon's x scale
	/// plus 20; both take the icon's y and z. A cost label 30 wide with an icon scaled 40 puts the
	/// icon at -30 and the caption at -90. The holder then shifts right by half its measured width.
	/// </summary>
	void AdjustBuySingleButtonLabels() {

		float singleButtonsLabelsSize = NGUIMath.CalculateRelativeWidgetBounds (m_buySingleLabel.gameObject.transform).size.x * m_buySingleLabel.transform.localScale.x;
		float singleButtonsIconScale = m_buySingleCostIcon.gameObject.transform.localScale.x;
		float singleButtonsLabelsCostSize = NGUIMath.CalculateRelativeWidgetBounds (m_buySingleCostLabel.gameObject.transform).size.x * m_buySingleCostLabel.transform.localScale.x;
		
		Vector3 labelsPosition = m_buySingleLabel.transform.localPosition;
		Vector3 iconPosition = m_buySingleCostIcon.transform.localPosition;
		
		m_buySingleCostIcon.transform.localPosition = new Vector3 (-singleButtonsLabelsCostSize, iconPosition.y, iconPosition.z);
		m_buySingleLabel.transform.localPosition = new Vector3 (-(singleButtonsLabelsCostSize + singleButtonsIconScale + 20), iconPosition.y, iconPosition.z);

		float singleLabelObjectSize = NGUIMath.CalculateRelativeWidgetBounds(m_singleLabelObject.transform).size.x;
		float singleLabelObjectHalfSize = singleLabelObjectSize * 0.5f;
		m_singleLabelObject.transform.localPosition = new Vector3(singleLabelObjectHalfSize, 0, -5);
	}
	
	void AdjustBuyMultiButtonLabels() {
		
		float multiButtonLabelsSize = NGUIMath.CalculateRelativeWidgetBounds (m_buyMultiLabel.gameObject.transform).size.x * m_buyMultiLabel.transform.localScale.x;
		float multiButtonIconScale = m_buyMultiCostIcon.gameObject.transform.localScale.x;
		float multiButtonLabelsCostSize = NGUIMath.CalculateRelativeWidgetBounds (m_buyMultiCostLabel.gameObject.transform).size.x * m_buyMultiCostLabel.transform.localScale.x;
		
		Vector3 labelsPosition = m_buyMultiLabel.transform.localPosition;
		Vector3 iconPosition = m_buyMultiCostIcon.transform.localPosition;
		
		m_buyMultiCostIcon.transform.localPosition = new Vector3 (-multiButtonLabelsCostSize, iconPosition.y, iconPosition.z);
		m_buyMultiLabel.transform.localPosition = new Vector3 (-(multiButtonLabelsCostSize + multiButtonIconScale + 20), iconPosition.y, iconPosition.z);

		float multiLabelObjectSize = NGUIMath.CalculateRelativeWidgetBounds(m_multiLabelObject.transform).size.x;
		float multiLabelObjectHalfSize = multiLabelObjectSize * 0.5f;
		m_multiLabelObject.transform.localPosition = new Vector3(multiLabelObjectHalfSize, 0, -5);
	}
	
	/// <summary>
	/// Listeners are added once. Refreshes only change the stored tags, which the handlers read at
	/// click time.
	/// </summary>
	void Start () {
		UIEventListener.Get (m_buySingleButton.gameObject).onClick += OnBuySingleButtonClicked;
		UIEventListener.Get (m_buyMultiButton.gameObject).onClick += OnBuyMultiButtonClicked;
		UIEventListener.Get (m_closeButton.gameObject).onClick += OnCloseButtonClicked;
	}

	void OnBuySingleButtonClicked (GameObject param) {
		OnBuyGachaButtonClicked.InvokeEvent (m_gachaType, m_buySingleButtonTag);
	}

	void OnBuyMultiButtonClicked (GameObject param) {
		OnBuyGachaButtonClicked.InvokeEvent (m_gachaType, m_buyMultiButtonTag);
	}

	void OnCloseButtonClicked(GameObject param) {
		// Closing only hides the GameObject. No event is raised, and the gacha fields and tags are
		// kept for the next refresh.
		gameObject.SetActive(false);
	}
}
