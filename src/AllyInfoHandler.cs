/*
 * Holds serialized labels for an ally player's details and bot stats. Its only behaviour is
 * OnCancelClicked, which closes the topmost popup.
 */
using EvbeDor;
using UnityEngine;

public class AllyInfoHandler : MonoBehaviour
{
	[SerializeField]
	private UILabel m_playerName;

	[SerializeField]
	private UILabel m_playerID;

	[SerializeField]
	private UILabel m_playerLevel;

	[SerializeField]
	private UILabel m_botName;

	[SerializeField]
	private UILabel m_botLev;

	[SerializeField]
	private UILabel m_botSkillLev;

	[SerializeField]
	private UILabel m_botType;

	[SerializeField]
	private UILabel m_botHp;

	[SerializeField]
	private UILabel m_botAtk;

	[SerializeField]
	private UILabel m_botRec;
	
	private void Awake()
	{
	}

	private void OnProfileClicked()
	{
	}

	private void OnCancelClicked()
	{
		Service.Get<PopupService>().CloseTopestPopup(false);
	}
}
