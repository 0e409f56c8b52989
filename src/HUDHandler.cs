/*
 * Drives the top and bottom bars of menu scenes. On Awake it registers itself with HUDService,
 * moves both bars out to the screen edges and sets the current and previous tab. Other code then
 * calls its setters to update the two currency counters, the inbox and mission badges, the
 * tutorial notices and one shop alert that two separate sources can raise. Navigation from the
 * bottom bar goes through an optional delegate that can veto the scene switch.
 */
using System;
using EvbeDor;
using UnityEngine;
using UnityExtensions;

/** Component for menu scenes, handles the top and bottom HUD elements.
 */
public class HUDHandler : MonoBehaviour {
	/** Possible values for currentTab and prevTab
	 */
	public enum HUDTabs {
		QuestTab,
		TeamTab,
		ShopTab,
		BuildTab,
		SocialTab,
		InfoTab,
		AllTab
	};

	/** Components of Bottom HUD
	 */
	[SerializeField] GameObject m_questMap = null;

	[SerializeField] GameObject m_hud_top = null;
	[SerializeField] GameObject m_hud_bottom = null;
	[SerializeField] GameObject m_eventBundleObject = null;
	[SerializeField] GameObject m_inboxIndicatorObject = null;
	[SerializeField] GameObject m_tutorialNoticeObject = null;
	[SerializeField] GameObject m_gachaTutorialNoticeObject = null;
	[SerializeField] GameObject m_missionLogNoticeObject = null;

	[SerializeField] UILabel m_premiumCurrencyLabel = null;
	[SerializeField] UILabel m_currencyLabel = null;

	private bool bundleEventActive = false;
	private bool shopPromoEventActive = false;

	private HUDTabs m_current_tab;
	private HUDTabs m_prev_tab;

	/// <summary>
	/// Setting the tab always copies the old value into m_prev_tab first, so assigning the same tab
	/// twice leaves prevTab equal to currentTab.
	/// </summary>
	public HUDTabs currentTab
	{
		get { return m_current_tab; }
		set {
			m_prev_tab = m_current_tab;
			m_current_tab = value;
		}
	}

	public HUDTabs prevTab { get { return m_prev_tab; } }

	HUDService m_service;

	void Awake() {
		m_service = Service.Get<HUDService>();
		m_service.Init(this);

		// The bars are laid out for designedHeight, and half of any extra root height goes to each
		// side. For example, a root of 1136 against a design of 960 moves the top bar up 88 and
		// the bottom bar down 88, so both stay at the screen edges.
		m_hud_top.transform.localPosition += new Vector3(0, (EvbeDorUtilities.RootScreenHeight() - EvbeDorUtilities.designedHeight) * 0.5f, 0);
		m_hud_bottom.transform.localPosition += new Vector3(0, -(EvbeDorUtilities.RootScreenHeight() - EvbeDorUtilities.designedHeight) * 0.5f, 0);

		// cache initial tab
		m_current_tab = HUDTabs.QuestTab;
		m_prev_tab = HUDTabs.QuestTab;

		m_eventBundleObject.SetActive(false);		
	}

	void Start() {
		IAPService iapService = Service.Get<IAPService> ();

		// The shop promotion flag is read only when IAP data exists; otherwise it keeps its false
		// initial value.
		if (iapService.DoIAPDataExists ()) {
			bool isShopPromoEventActive = Service.Get<ShopPromotionService>().IsPromotionActive();

			EnableNewEventBundleObject(isShopPromoEventActive, ShopTabAlertType.ShopNotifier);
		}

	}

	/* Hide/Show Bottom HUD
	 */
	public void ShowBottomHUD(bool show)
	{
		if(m_hud_bottom != null)
		{
			// Hiding only zeroes the panel alpha, and the object stays active.
			m_hud_bottom.GetComponent<UIPanel>().alpha = show ? 1f : 0f;
		}
	}

	/* Hide/Show Top HUD
	 */
	public void ShowTopHUD(bool show)
	{
		if(m_hud_top != null)
		{
			m_hud_top.GetComponent<UIPanel>().alpha = show ? 1f : 0f;
		}
	}

	private void OnDeveloperHack() {
	}

	/** Func that will be called when bottom HUD is pressed.
	 *
	 * Returning true will actually switch the current scene, false will cancel the scene switch that was supposed to happen.
	 */
	public delegate bool ToNavigateOnBottomHudPressed();


	public bool OnBottomHudPressed() {
		// With no delegate assigned, navigation always goes ahead; otherwise the delegate's return
		// value decides.
		return (toNavigateOnBottomHudPressed == null || toNavigateOnBottomHudPressed());
	}

	public ToNavigateOnBottomHudPressed toNavigateOnBottomHudPressed = null;

	public void EnableTutorialNotification(bool value) {
		m_tutorialNoticeObject.SetActive(value);
	}

	public void EnableGachaTutorialNotification(bool value) {
		m_gachaTutorialNoticeObject.SetActive(value);
	}	

	public void EnableNewEventBundleObject(bool value, ShopTabAlertType shopTabAlertType)
	{
		switch(shopTabAlertType)
		{
			case ShopTabAlertType.BundleNotifier:
				bundleEventActive = value;
				break;
			case ShopTabAlertType.ShopNotifier:
				shopPromoEventActive = value;
				break;
		}

		// One alert object is shared by both sources. It stays visible while either the bundle
		// flag or the shop flag is set, so clearing one source does not hide an alert the other
		// still raises.
		m_eventBundleObject.SetActive(shopPromoEventActive || bundleEventActive);
	}

	public enum ShopTabAlertType
	{
		BundleNotifier,
		ShopNotifier
	}

	public void SetUnreadInboxCount(int count) {
		if (count <= 0) {
			m_inboxIndicatorObject.SetActive(false);
		} else {
			m_inboxIndicatorObject.SetActive(true);

			// Only the first direct child named exactly Label is updated; deeper descendants are
			// not searched.
			foreach(Transform t in m_inboxIndicatorObject.transform) {
				if (t.name == "Label") {
					t.gameObject.GetComponent<UILabel>().text = count.ToString();
					break;
				}
			}
		}
	}

	public void UpdateUnreadInboxCount() {
		int count = Service.Get<InboxService>().GetUnreadInboxCount();

		SetUnreadInboxCount(count);
	}

	public void SetPremiumCurrencyLabel(int value) {
		// The animation starts from the number the label shows now, so thousands separators are
		// stripped before parsing. Label text that is not a whole number makes int.Parse throw.
		string strip = m_premiumCurrencyLabel.text.Replace(",", string.Empty);
		this.StartTask (m_premiumCurrencyLabel.LerpNumber (int.Parse(strip), value, 1f));
	}

	public void SetCurrencyLabel(int value) {
		string strip = m_currencyLabel.text.Replace(",", string.Empty);
		this.StartTask (m_currencyLabel.LerpNumber(int.Parse(strip), value, 1f));
	}

	public void UpdateMissionLogCount(int count)
	{
		if (count <= 0) {
			m_missionLogNoticeObject.SetActive(false);
		} else {
			m_missionLogNoticeObject.SetActive(true);
			// Unlike the inbox badge, this writes to the first UILabel found anywhere under the
			// notice object.
			m_missionLogNoticeObject.GetComponentInChildren<UILabel>().text = count.ToString();
		}
	}
}
