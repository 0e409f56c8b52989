/*
 * Fills the text and sprite widgets of a unit detail panel from a Unit's data. DisplayData is the
 * entry point: it writes the level, name, id, cost, class and total HP, attack and recovery into
 * fixed slots of m_statsDisplay. It then draws the rarity stars, sets the element sprite and fills
 * the active and leader skill slots. Each label's meaning comes only from its index, so the array
 * order set in the inspector must match the indices used here.
 */
using UnityEngine;
using BH6Constants;
using UnityExtensions;

public class UnitDetailInfo : MonoBehaviour
{

    [SerializeField] private UILabel[] m_statsDisplay;
    [SerializeField] private UISprite m_logo;
    [SerializeField] private int m_gap;
    [SerializeField] private GameObject[] m_star;
    private GameObject m_unitObj;
    private Unit m_unitData;
    /// <summary>
    /// Holds total HP, attack and recovery in slots 0 to 2 for the label loop in DisplayData; slot
    /// 3 is not written here.
    /// </summary>
    private int[] baseStats = new int[4];

    #region public interfaces
    public Unit UnitData
    {
        get { return m_unitData; }
        set { m_unitData = value; }
    }


    private void OnEnable()
    {

    }

    private void OnDisable()
    {
    }

    private void ClearStars()
    {
        foreach (GameObject star in m_star)
        {
            star.SetActive(false);
        }
    }

    /// <summary>
    /// Stars below rarity show the filled sprite; those from rarity up to maxRarity get the empty
    /// sprite but are then hidden, and the rest are hidden. With rarity 3, maxRarity 5 and six
    /// stars, stars 0 to 2 show and stars 3 to 5 are hidden.
    /// </summary>
    private void DisplayStars(int rarity, int maxRarity)
    {
        ClearStars();

        for (int j = 0; j < m_star.Length; j++)
        {
            if (j < maxRarity)
            {
                m_star[j].SetActive(true);
                if (j < rarity)
                {
                    m_star[j].GetComponent<UISprite>().spriteName = "rarity_star";
                }
                else
                {
                    m_star[j].GetComponent<UISprite>().spriteName = "rarity_star_empty";
                    m_star[j].SetActive(false);
                }
                // Resizes the sprite to its source size after its sprite name is set.
                m_star[j].GetComponent<UISprite>().MakePixelPerfect();
            }
            else
            {
                m_star[j].SetActive(false);
            }
        }

    }

    private void DisplayElementType()
    {
        if (m_logo != null)
        {
            // An element value not listed here leaves the previous sprite in place.
            switch (m_unitData.getMetaUnit().UnitElement)
            {
                case MUnit.Element.Passion:
                    m_logo.spriteName = "green_orbs";
                    break;
                case MUnit.Element.Anger:
                    m_logo.spriteName = "red_orbs";
                    break;
                case MUnit.Element.Joy:
                    m_logo.spriteName = "blue_orbs";
                    break;
                case MUnit.Element.Weak:
                    m_logo.spriteName = "yellow_orbs";
                    break;
                case MUnit.Element.All:
                    m_logo.spriteName = "purple_orbs";
                    break;
            }
        }

    }

    private void DisplaySkill()
    {
        MUnitMasterSkill skill = m_unitData.getMetaUnit().GetActiveSkill();

        //guard for number of elements in label array
        if (m_statsDisplay.Length <= 12)
        {
            // Active skill slots reach index 12, so an array of fewer than 13 labels skips all
            // skill display, leader skill included.
            return;
        }

        //skill name
        if (skill != null)
        {
            // Slots are 9 for the name, 10 for the skill level, 11 for the description and 12 for
            // the cooldown adjusted for the unit's skill level.
            if (m_statsDisplay[9] != null)
            {
                m_statsDisplay[9].text = Text.Get(skill.SkillName);
            }
            if (m_statsDisplay[11] != null)
            {
                m_statsDisplay[11].text = Text.Get(skill.SkillDescription);
            }
            if (m_statsDisplay[10] != null)
            {
                m_statsDisplay[10].text = UnitData.skill_level.ToString();
            }
            if (m_statsDisplay[12] != null)
            {
                m_statsDisplay[12].text = UnitData.GetActiveSkillCooldownWithSkillLevel().ToString();
            }
        }
        else
        {
            // Without an active skill, the name slot shows a localized placeholder and the other
            // three slots are blanked so values from a previous unit do not remain.
            m_statsDisplay[9].text = Text.Get("BM_UDD_NO_ACTIVE_SKILL");
            m_statsDisplay[11].text = string.Empty;
            m_statsDisplay[10].text = string.Empty;
            m_statsDisplay[12].text = string.Empty;
        }

        //guard for number of elements in label array
        if (m_statsDisplay.Length <= 15)
        {
            // The leader skill uses index 15, so it needs at least 16 labels; with 13 to 15 labels
            // only the active skill is shown.
            return;
        }

        //skill name
        skill = m_unitData.getMetaUnit().GetLeaderSkill();
        if (skill != null)
        {
            // Slot 13 holds the name and slot 15 the description; index 14 is not written here.
            if (m_statsDisplay[13] != null)
            {
                m_statsDisplay[13].text = Text.Get(skill.SkillName);
            }
            if (m_statsDisplay[15] != null)
            {
                m_statsDisplay[15].text = Text.Get(skill.SkillDescription);
            }
        }
        else
        {
            m_statsDisplay[13].text = Text.Get("BM_UDD_NO_LEADER_SKILL");
            m_statsDisplay[15].text = string.Empty;
        }
    }

    /// <summary>
    /// display the unit detail
    /// </summary>
    public void DisplayData()
    {
        // With no unit assigned, every widget is left unchanged.
        if (m_unitData == null)
        {
            return;
        }

        // The labels below use Unity's bool conversion, which is false for missing or destroyed
        // widgets, so absent slots are skipped.
        baseStats[0] = m_unitData.GetTotalHP();
        baseStats[1] = m_unitData.GetTotalAttack();
        baseStats[2] = m_unitData.GetTotalRecovery();

        //current level
        if ((bool)m_statsDisplay[0]) { m_statsDisplay[0].text = string.Format("{0}/{1}", m_unitData.GetLevel(), m_unitData.getMetaUnit().MaxLevel); }

        //Unit Name
        if ((bool)m_statsDisplay[6]) { m_statsDisplay[6].text = Text.Get(m_unitData.getMetaUnit().UnitName); }

        //unit ID
        if ((bool)m_statsDisplay[5]) { m_statsDisplay[5].text = string.Format("#{0}", m_unitData.unit_id); }

        //cost
        if ((bool)m_statsDisplay[4]) { m_statsDisplay[4].text = m_unitData.getMetaUnit().Cost.ToString(); }

        //classification
        if ((bool)m_statsDisplay[8]) { m_statsDisplay[8].SetLocalizedText(m_unitData.GetMetaClassType().Name); }

        // Rarity
        DisplayStars(UnitData.getMetaUnit().RarityTier, UnitData.getMetaUnit().MaxRarityTier);

        for (int j = 1; j < 4; j++)
        {
            // Maps baseStats 0 to 2 onto labels 1 to 3, in the order HP, attack, recovery.
            m_statsDisplay[j].text = baseStats[j - 1].ToString();
        }
        
        //display element
        DisplayElementType();

        //show unit skill
        DisplaySkill();
    }

    #endregion
}
