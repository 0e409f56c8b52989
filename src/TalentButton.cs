/*
 * Refreshes one talent button's level label and lock overlay from the player and TalentManager,
 * and forwards clicks to the owning TalentPanel.
 */
using UnityEngine;

public class TalentButton : MonoBehaviour {

	[SerializeField]
	private int m_talentId;

	[SerializeField]
	private UILabel m_talentLevel;
	[SerializeField]
	private UISprite m_talentSprite;
	[SerializeField]
	private GameObject m_lock;

	[HideInInspector]
	public TalentPanel m_talentPanel;

	public void UpdateTalentButton(TalentManager talentManager)
	{
		GamePlayer gamePlayer = GameUtility.GetGamePlayer();

		// A negative m_talentId only logs a warning and leaves the button unchanged.
		if(m_talentId < 0)
		{
			D.Warn(gameObject + " Talent ID is not set.");
		}

		if (m_talentId >= 0)
		{
			int max = gamePlayer.level >= talentManager.GetTalent(m_talentId).TalentMaxLevel ? talentManager.GetTalent(m_talentId).TalentMaxLevel : gamePlayer.level;

			m_talentLevel.text = gamePlayer.GetTalentLevel(m_talentId).ToString();
			m_lock.SetActive(!talentManager.IsTalentUnlocked(m_talentId));
		}
	}
	
	public void OnTalentButtonClick()
	{
		// The unlock state is read back from the visibility of the lock overlay, which
		// UpdateTalentButton sets.
		m_talentPanel.ShowTalentDescription(m_talentId, m_talentSprite.spriteName, !m_lock.activeInHierarchy);
	}
}
