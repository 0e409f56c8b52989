/*
 * Fills the info panel's text labels, rarity stars and element logo from one Unit. A caller sets
 * UnitData and then calls DisplayData, which writes level, name, number, cost, class and the three
 * totals, then draws the stars, element sprite and skill texts. m_statsDisplay is addressed by
 * fixed slots: 0 level, 1 to 3 HP, attack and recovery, 4 cost, 5 number, 6 name, 8 class, 9 to 12
 * active skill, and 13 and 15 leader skill.
 */
using UnityEngine;
using UnityExtensions;

public class UnitDetailInfo : MonoBehaviour {
	[SerializeField] UILabel[] 			m_statsDisplay;
	[SerializeField] UISprite			m_logo;
	[SerializeField] int				m_gap;
	[SerializeField] GameObject[]		m_star;

	GameObject m_unitObj;
	Unit 	m_unitData;
	int[] 	baseStats = new int[4];

	public Unit UnitData
	{
		get{ 
			return m_unitData;
		}
		set {
			m_unitData = value;
		}
	}

	void OnEnable()
	{

	}

	void OnDisable()
	{

	}

	void ClearStars()
	{
		foreach (GameObject star in m_star) {
			star.SetActive(false);
		}
	}

	/// <summary>
	/// Shows the first maxRarity stars and hides the rest, filling the first rarity of those shown.
	/// With rarity 3, maxRarity 5 and six stars, stars 0 to 2 are full, 3 and 4 are empty and 5 is
	/// hidden.
	/// </summary>
	void DisplayStars(int rarity, int maxRarity)
	{
		ClearStars();
		for(int i = 0; i < m_star.Length; i++){
			if(i < maxRarity){
				m_star[i].SetActive(true);
				if(i < rarity){
					m_star[i].GetComponent<UISprite>().spriteName = "rarity_star";
				}
				else{
					m_star[i].GetComponent<UISprite>().spriteName = "rarity_star_empty";
				}
				m_star[i].transform.localScale = BH6Constants.STAR_TEXTURE_SCALE;
			}
			else{
				m_star[i].SetActive(false);
			}
		}
	}

	void DisplayElementType()
	{
		if (m_logo != null) {
			switch (m_unitData.getMetaUnit ().UnitElement) {
			case MUnit.enumUnitElement.eGREEN:
				m_logo.spriteName = "green_orbs";
				break;
			case MUnit.enumUnitElement.eRED:
				m_logo.spriteName = "red_orbs";
				break;
			case MUnit.enumUnitElement.eBLUE:
				m_logo.spriteName = "blue_orbs";
				break;
			case MUnit.enumUnitElement.eYELLOW:
				m_logo.spriteName = "yellow_orbs";
				break;
			case MUnit.enumUnitElement.ePURPLE:
				m_logo.spriteName = "purple_orbs";
				break;
			}
		}
	}

	void DisplaySkill()
	{
		MUnitMasterSkill skill = m_unitData.getMetaUnit().GetActiveSkill();
		// The active skill block is skipped unless the array holds more than 12 labels, and the
		// leader skill block unless it holds more than 15.
		if (m_statsDisplay.Length <= 12) {
			return;
		}

		if (skill != null) {
			if(m_statsDisplay[9] != null){
				m_statsDisplay[9].text = Text.Get(skill.SkillName, TextSubjectVerbAgreement.SINGULAR);
			}
			if(m_statsDisplay[11] != null){
				m_statsDisplay[11].text = Text.Get(skill.SkillDescription, TextSubjectVerbAgreement.SINGULAR);
			}
			if(m_statsDisplay[10] != null){
				m_statsDisplay[10].text = UnitData.skill_level.ToString();
			}
			if(m_statsDisplay[12] != null){
				m_statsDisplay[12].text = UnitData.GetActiveSkillCooldownWithSkillLevel().ToString();
			}
		} else {
			// Without an active skill, the name slot shows a no-skill text and the other three
			// slots are blanked, so they don't keep the previous unit's values.
			m_statsDisplay[9].text = Text.Get("BM_UDD_NO_ACTIVE_SKILL", TextSubjectVerbAgreement.SINGULAR);
			m_statsDisplay[11].text = string.Empty;
			m_statsDisplay[10].text = string.Empty;
			m_statsDisplay[12].text = string.Empty;
		}

		if (m_statsDisplay.Length <= 15) {
			return;
		}
		MUnitMasterSkill leaderSkill = m_unitData.getMetaUnit().GetLeaderSkill();
		if (leaderSkill != null) {
			if(m_statsDisplay[13] != null){
				m_statsDisplay[13].text = Text.Get(leaderSkill.SkillName, TextSubjectVerbAgreement.SINGULAR);
			}
			if(m_statsDisplay[15] != null){
				m_statsDisplay[15].text = Text.Get(leaderSkill.SkillDescription, TextSubjectVerbAgreement.SINGULAR);
			}
		} else {
			m_statsDisplay[13].text = Text.Get("BM_UDD_NO_LEADER_SKILL", TextSubjectVerbAgreement.SINGULAR);
			m_statsDisplay[15].text = string.Empty;
		}
	}

	public void DisplayData()
	{
		if (m_unitData == null) {
			return;
		}

		baseStats [0] = m_unitData.GetTotalHP();
		baseStats [1] = m_unitData.GetTotalAttack ();
		baseStats [2] = m_unitData.GetTotalRecovery ();
	
		if (m_statsDisplay [0]) {
			m_statsDisplay[0].text = string.Format("{0}/{1}", m_unitData.GetLevel(), m_unitData.getMetaUnit().MaxLevel);
		}
		if(m_statsDisplay[6]){
			m_statsDisplay[6].text = Text.Get(m_unitData.getMetaUnit().UnitName, TextSubjectVerbAgreement.SINGULAR);
		}
		if (m_statsDisplay [5]) {
			m_statsDisplay [5].text = string.Format("#{0}", m_unitData.unit_id);
		}
		if (m_statsDisplay [4]) {
			m_statsDisplay [4].text = m_unitData.getMetaUnit().Cost.ToString();
		}
		if (m_statsDisplay [8]) {
			m_statsDisplay [8].SetLocalizedText (m_unitData.GetMetaClassType ().Name);
		}
		
		DisplayStars(UnitData.getMetaUnit().RarityTier, UnitData.getMetaUnit().MaxRarityTier);
		
		// baseStats slots 0 to 2 map to labels 1 to 3, so HP goes to label 1, attack to 2 and
		// recovery to 3.
		for (int i = 1; i < 4; i++) {
			m_statsDisplay[i].text = baseStats[i - 1].ToString();
		}
		DisplayElementType();
		DisplaySkill();
	}
}
