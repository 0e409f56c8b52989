/*
 * Fills in a confirmation popup for moving a player's account data and routes its two buttons to
 * actions supplied by the caller. Init must be called before use. It stores the player data or
 * login response, fills the rank, premium-currency and last-login fields from whichever one is
 * present, then changes the layout for the migration type. The button handlers close the popup
 * when autoClose is set and then invoke the stored action, if there is one.
 */
using EvbeDor;
using UnityExtensions;
using UnityEngine;

public class MigrationProfileConfirmation : MonoBehaviour 
{
	[SerializeField] GameObject m_buttonAction1 = null;
	[SerializeField] GameObject m_buttonAction2 = null;

	[SerializeField] UISlicedSprite button1_sprite = null;
	[SerializeField] UISlicedSprite button2_sprite = null;

	[SerializeField] UILabel m_labelTitle = null;

	[SerializeField] GameObject m_container = null;
	[SerializeField] UISlicedSprite m_frame = null;
	[SerializeField] GameObject m_panel = null;

	[SerializeField] UILabel m_RankLabel;
	[SerializeField] UILabel m_RankNum;
	[SerializeField] UILabel m_PrismLabel;
	[SerializeField] UILabel m_PrismNum;
	[SerializeField] UILabel m_LastLoginLabel;
	[SerializeField] UILabel m_LastLoginNum;

	[SerializeField] UISprite m_PrismSprite;

	public EvbeDor.Player m_playerData;
	public LoginResponse m_LoginResponse;
	public MigrationService.MigrationType m_MigrationType;

	private GalnovoAction m_action1;
	private GalnovoAction m_action2;
	private bool m_autoClose = false;

	void Start () 
	{
	}

	public void Init(EvbeDor.Player playerData, LoginResponse loginResponse, MigrationService.MigrationType migType, 
		GalnovoAction buttonAction1, GalnovoAction buttonAction2, bool autoClose)
	{
		m_playerData = playerData;
		m_LoginResponse = loginResponse;
		m_MigrationType = migType;
		m_autoClose = autoClose;

		m_labelTitle.SetLocalizedText("MIGRATION_CONFIRMATION_HEADER");

		//User Information
		m_RankLabel.SetLocalizedText("USER_PROFILE_PLAYER_LEVEL");
		m_PrismLabel.SetLocalizedText("PRISM");
		m_LastLoginLabel.SetLocalizedText("MIGRATION_LAST_LOGIN");
		// Full player data takes priority over the login response. With only the response, the
		// currency count shows 0 and last login is filled in only when it is positive. With
		// neither, the number labels keep the text they already had.
		if(m_playerData != null)
		{
			m_RankNum.text = m_playerData.level.ToString();
			m_PrismNum.text = m_playerData.premium_currency_total.ToString();

            m_LastLoginNum.text = GameUtility.ConvertLongToDateText(m_playerData.last_online_time, true);
		}
		else if(m_LoginResponse != null)
		{
			m_RankNum.text = m_LoginResponse.level.ToString();
			m_PrismNum.text = "0";

			if(m_LoginResponse.last_login > 0)
			{
				m_LastLoginNum.text = GameUtility.ConvertLongToDateText(m_LoginResponse.last_login, true);
			}
		}

		// For social migration, the currency row is hidden and the last-login row moves up into
		// its vertical position.
		if(m_MigrationType == MigrationService.MigrationType.eSOCIAL_MIGRATION)
		{
			m_PrismLabel.gameObject.SetActive(false);
			m_PrismNum.gameObject.SetActive(false);
			m_PrismSprite.gameObject.SetActive(false);
			
			m_LastLoginLabel.transform.localPosition = new Vector3 (
				m_LastLoginLabel.transform.localPosition.x,
				m_PrismLabel.transform.localPosition.y, 
				m_LastLoginLabel.transform.localPosition.z);
			
			m_LastLoginNum.transform.localPosition = new Vector3 (
				m_LastLoginNum.transform.localPosition.x,
				m_PrismNum.transform.localPosition.y, 
				m_LastLoginNum.transform.localPosition.z);
		}

		// Button labels are set whether or not an action is given; ConstraintSize(0) is applied
		// only when an action is given.
		m_buttonAction1.GetComponentInChildren<UILabel>().text = Text.Get("MIGRATION_CONFIRMATION_BTN", TextSubjectVerbAgreement.SINGULAR);
		if (buttonAction1 != null) 
		{
			m_action1 = buttonAction1;
			m_buttonAction1.ConstraintSize(0);
		}

		m_buttonAction2.GetComponentInChildren<UILabel>().text = Text.Get("MIGRATION_CANCEL_BTN", TextSubjectVerbAgreement.SINGULAR);
		if (buttonAction2 != null) 
		{
			m_action2 = buttonAction2;
			m_buttonAction2.ConstraintSize(0);
		}

		// State migration turns the dialog into a one-button notice. The title and the
		// currency-row label get other text, the cancel button is hidden and the confirm button
		// moves 140 units left.
		if(m_MigrationType == MigrationService.MigrationType.eSTATE_MIGRATION)
		{
			m_labelTitle.SetLocalizedText("MIGRATION_DATA_CORRUPTED_MESSAGE");
			m_PrismLabel.text = Text.Get("MISSION_PROGRESS", TextSubjectVerbAgreement.SINGULAR);

			m_PrismSprite.gameObject.SetActive(false);
			m_buttonAction2.SetActive(false);

			m_buttonAction1.transform.localPosition = new Vector3 (
				m_buttonAction1.transform.localPosition.x - 140,
				m_buttonAction1.transform.localPosition.y, 
				m_buttonAction1.transform.localPosition.z);

			// Without a positive last-login time, that row is hidden.
			if(loginResponse.last_login <= 0)
			{
				m_LastLoginLabel.gameObject.SetActive(false);
				m_LastLoginNum.gameObject.SetActive(false);
			}
		}

		// Lets an attached organizer lay out the popup again after all the visibility and position
		// changes.
		if(gameObject.GetComponent<GeneralPopupOrganizer>())
		{
			gameObject.GetComponent<GeneralPopupOrganizer>().Organize();
		}
		
	}

	void Update () 
	{
	}

	void OnButtonAction1Clicked()
	{
		// For state migration, the button only hides itself, and the popup stays open even when
		// autoClose is set. For other types, the popup is closed first when autoClose is set, and
		// then the action runs.
		if(m_MigrationType == MigrationService.MigrationType.eSTATE_MIGRATION)
		{
			m_buttonAction1.SetActive(false);
		}
		else if(m_autoClose)
		{
			Service.Get<PopupService> ().CloseTopestPopup (false);
		}
		
		if (m_action1 != null) 
		{
			m_action1.InvokeEvent();
		}
	}

	void OnButtonAction2Clicked()
	{
		// Unlike the first button, closing here does not depend on the migration type, and the
		// close request is made before the action is invoked.
		if(m_autoClose)
		{
			Service.Get<PopupService> ().CloseTopestPopup (false);
		}

		if (m_action2 != null) 
		{
			m_action2.InvokeEvent();
		}
	}
}
