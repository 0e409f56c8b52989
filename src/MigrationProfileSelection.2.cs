/*
 * Shows the current game player (slot 0) beside an alternate profile (slot 1) for a device or
 * social migration, and reports which slot the user confirms. Start reads mMigrationType, so
 * callers must set it, plus mAlternatePlayer for device migration or mLoginResponse for social
 * migration, before Start runs. Start fills the labels and colours the larger level or
 * premium-currency value green in each pair. OnChooseA or OnChooseB stores the chosen index and
 * opens a confirmation popup. Its onConfirm callback passes that index to onChooseSelected.
 */
using EvbeDor;
using UnityEngine;

public class MigrationProfileSelection : MonoBehaviour
{
	[SerializeField]
	private UILabel[] m_lastLoginNum;

	[SerializeField]
	private UILabel[] m_lastLogin;

	[SerializeField]
	private UILabel[] m_playerLevel;

	[SerializeField]
	private UILabel m_header;

	[SerializeField]
	private UILabel m_header2;

	[SerializeField]
	private UILabel[] m_playerRank;

	[SerializeField]
	private UILabel[] m_prism;

	[SerializeField]
	private UILabel[] m_prismNum;

	[SerializeField]
	private UISprite[] m_prismSprite;

	[SerializeField]
	private UILabel[] m_buttonLabel;

	/// <summary>
	/// Index of the chosen profile: 0 is the current game player and 1 is the alternate. onConfirm
	/// reads it, so it must be set before the confirmation popup reports back.
	/// </summary>
	private int m_selected;

	public EvbeDor.Player mAlternatePlayer;

	public LoginResponse mLoginResponse;

	public MigrationService.MigrationType mMigrationType;

	public GalnovoAction onChooseSelected;

	/// <summary>
	/// Records whether a polling indicator was showing when Start ran. Start hides it, and
	/// onConfirm shows it again only when slot 0 is confirmed.
	/// </summary>
	private bool mIsPolling;

	private void Start()
	{
		m_playerLevel[0].text = GameUtility.GetGamePlayer().level.ToString();
		m_playerRank[0].text = Text.Get("USER_PROFILE_PLAYER_LEVEL");
		m_playerRank[1].text = Text.Get("USER_PROFILE_PLAYER_LEVEL");
		m_prism[0].text = Text.Get("PRISM");
		m_prism[1].text = Text.Get("PRISM");
		if (mMigrationType == MigrationService.MigrationType.eDEVICE_MIGRATION)
		{
			m_header.text = Text.Get("DEVICE_MIGRATION_HEADER1");
			m_header2.text = Text.Get("DEVICE_MIGRATION_HEADER2");
			m_playerLevel[1].text = mAlternatePlayer.level.ToString();
			// Only a strictly higher value turns green. For example, alternate level 12 against
			// current level 10 colours slot 1, and equal levels colour neither slot.
			if (mAlternatePlayer.level > GameUtility.GetGamePlayer().level)
			{
				m_playerLevel[1].color = Color.green;
			}
			else if (mAlternatePlayer.level < GameUtility.GetGamePlayer().level)
			{
				m_playerLevel[0].color = Color.green;
			}
			m_lastLoginNum[0].text = GameUtility.ConvertLongToDateText(GameUtility.GetGamePlayer().last_online_time);
			m_lastLoginNum[1].text = GameUtility.ConvertLongToDateText(mAlternatePlayer.last_online_time);
			m_prismNum[1].text = mAlternatePlayer.premium_currency.ToString();
			m_prismNum[0].text = GameUtility.GetGamePlayer().premium_currency.ToString();
			m_prismNum[1].text = mAlternatePlayer.premium_currency.ToString();
			if (mAlternatePlayer.premium_currency > GameUtility.GetGamePlayer().premium_currency)
			{
				m_prismNum[1].color = Color.green;
			}
			else if (mAlternatePlayer.premium_currency < GameUtility.GetGamePlayer().premium_currency)
			{
				m_prismNum[0].color = Color.green;
			}
			m_buttonLabel[0].SetLocalizedText("MIGRATION_SYNC_DATA");
			m_buttonLabel[1].SetLocalizedText("MIGRATION_LOAD_DATA");
		}
		else if (mMigrationType == MigrationService.MigrationType.eSOCIAL_MIGRATION)
		{
			m_header.text = Text.Get("SOCIAL_MIGRATION_HEADER1");
			m_header2.text = Text.Get("SOCIAL_MIGRATION_HEADER2");
			m_playerLevel[1].text = mLoginResponse.level.ToString();
			if (mLoginResponse.level > GameUtility.GetGamePlayer().level)
			{
				m_playerLevel[1].color = Color.green;
			}
			else if (mLoginResponse.level < GameUtility.GetGamePlayer().level)
			{
				m_playerLevel[0].color = Color.green;
			}
			// For the current player, the social branch shows previous_online_time, while the
			// device branch shows last_online_time.
			m_lastLoginNum[0].text = GameUtility.ConvertLongToDateText(GameUtility.GetGamePlayer().previous_online_time);
			m_lastLoginNum[1].text = GameUtility.ConvertLongToDateText(mLoginResponse.last_login);
			// Social migration shows no premium-currency row, so the label, number and sprite for
			// both slots are hidden.
			m_prism[0].gameObject.SetActive(false);
			m_prism[1].gameObject.SetActive(false);
			m_prismNum[0].gameObject.SetActive(false);
			m_prismNum[1].gameObject.SetActive(false);
			m_prismSprite[0].gameObject.SetActive(false);
			m_prismSprite[1].gameObject.SetActive(false);
			// The last-login rows take the y of the now hidden prism rows and keep their own x and
			// z, so they fill the emptied row. This reads the prism positions, which
			// SetActive(false) leaves unchanged.
			m_lastLoginNum[0].transform.localPosition = new Vector3(m_lastLoginNum[0].transform.localPosition.x, m_prism[0].transform.localPosition.y, m_lastLoginNum[0].transform.localPosition.z);
			m_lastLoginNum[1].transform.localPosition = new Vector3(m_lastLoginNum[1].transform.localPosition.x, m_prism[1].transform.localPosition.y, m_lastLoginNum[1].transform.localPosition.z);
			m_lastLogin[0].transform.localPosition = new Vector3(m_lastLogin[0].transform.localPosition.x, m_prism[0].transform.localPosition.y, m_lastLogin[0].transform.localPosition.z);
			m_lastLogin[1].transform.localPosition = new Vector3(m_lastLogin[1].transform.localPosition.x, m_prism[1].transform.localPosition.y, m_lastLogin[1].transform.localPosition.z);
			m_buttonLabel[0].text = Text.Get("MIGRATION_CONTINUE");
			m_buttonLabel[1].text = Text.Get("MIGRATION_LOAD_DATA");
		}
		else
		{
			int num = -1;
			m_playerLevel[1].text = num.ToString();
		}
		mIsPolling = EvbeDor.Service.Get<PopupService>().IsPolling;
		if (mIsPolling)
		{
			EvbeDor.Service.Get<PopupService>().HidePolling();
		}
		// The organizer component is optional, and Organize is called only when one is attached to
		// this object.
		if ((bool)base.gameObject.GetComponent<GeneralPopupOrganizer>())
		{
			base.gameObject.GetComponent<GeneralPopupOrganizer>().Organize();
		}
	}

	private void Update()
	{
	}

	/// <summary>
	/// Sets the selected index from the clicked object's name. "Profile1" is accepted only when an
	/// alternate player or login response exists, and any other name leaves m_selected unchanged.
	/// </summary>
	private void OnProfileSelected(GameObject objclicked)
	{
		if (objclicked.name == "Profile0")
		{
			m_selected = 0;
		}
		else if (objclicked.name == "Profile1" && (mAlternatePlayer != null || mLoginResponse != null))
		{
			m_selected = 1;
		}
	}

	private void OnChooseA()
	{
		m_selected = 0;
		// Slot 0 always confirms the current game player and passes no login response.
		EvbeDor.Service.Get<PopupService>().ShowMigrationConfirmationPopup(GameUtility.GetGamePlayer(), null, mMigrationType, onConfirm, onCancel, true);
	}

	/// <summary>
	/// For a migration type that is neither device nor social, only m_selected changes and no
	/// confirmation popup opens.
	/// </summary>
	private void OnChooseB()
	{
		m_selected = 1;
		if (mMigrationType == MigrationService.MigrationType.eDEVICE_MIGRATION)
		{
			EvbeDor.Service.Get<PopupService>().ShowMigrationConfirmationPopup(mAlternatePlayer, null, mMigrationType, onConfirm, onCancel, true);
		}
		else if (mMigrationType == MigrationService.MigrationType.eSOCIAL_MIGRATION)
		{
			EvbeDor.Service.Get<PopupService>().ShowMigrationConfirmationPopup(null, mLoginResponse, mMigrationType, onConfirm, onCancel, true);
		}
	}

	private void onConfirm(params object[] param)
	{
		// Closes the topmost popup first, then hands m_selected to onChooseSelected, which must be
		// assigned by then.
		EvbeDor.Service.Get<PopupService>().CloseTopestPopup(false);
		onChooseSelected.Invoke(m_selected);
		if (mIsPolling && m_selected == 0)
		{
			// The polling indicator returns with an empty message only if it was active at Start
			// and the current player was kept.
			EvbeDor.Service.Get<PopupService>().ShowPolling(string.Empty);
		}
	}

	/// <summary>
	/// Does nothing here, and m_selected keeps the last choice until OnChooseA or OnChooseB runs
	/// again.
	/// </summary>
	private void onCancel(params object[] param)
	{
	}
}
