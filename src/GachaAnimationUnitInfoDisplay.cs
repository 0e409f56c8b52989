/*
 * Fills a unit detail card from a Unit and its metadata, with three tab handlers switching between
 * stats, active-skill and leader-skill panels. GachaAnimationHandler calls Init for each revealed
 * unit. Init writes only labels and sprites, and leaves panel visibility to the tab handlers.
 */
using UnityEngine;
using UnityExtensions;

public class GachaAnimationUnitInfoDisplay : MonoBehaviour
{
    [SerializeField] private GameObject m_statsPanel;
    [SerializeField] private GameObject m_skillPanel;
    [SerializeField] private GameObject m_leaderSkillPanel;

    [SerializeField] private UILabel m_nameLabel;
    [SerializeField] private UILabel m_idLabel;
    [SerializeField] private UISprite m_icon;
    [SerializeField] private UISprite[] m_starList;
    [SerializeField] private UILabel m_levelLabel;
    [SerializeField] private UILabel m_hpLabel;
    [SerializeField] private UILabel m_atkLabel;
    [SerializeField] private UILabel m_recLabel;
    [SerializeField] private UILabel m_costLabel;
    [SerializeField] private UILabel m_typeLabel;

    [SerializeField] private UILabel m_skillNameLabel;
    [SerializeField] private UILabel m_skillDescriptionLabel;
    [SerializeField] private UILabel m_skillLevelLabel;
    [SerializeField] private UILabel m_skillCooldownLabel;

    [SerializeField] private UILabel m_lskillNameLabel;
    [SerializeField] private UILabel m_lskillDescriptionLabel;
    [SerializeField] private UILabel m_lskillLevelLabel;
    [SerializeField] private UILabel m_lskillCooldownLabel;

    /// <summary>
    /// Shows the unit's base figures: level 1 out of MaxLevel and the minimum HP, attack and
    /// recovery from the metadata.
    /// </summary>
    public void Init(Unit unit)
    {
        MUnit unitMeta = unit.getMetaUnit();

        m_nameLabel.text = Text.Get(unitMeta.UnitName);
        m_idLabel.text = "#" + unitMeta.ID;

        // An element outside these five leaves the icon's previous sprite unchanged.
        if (unitMeta.UnitElement == MUnit.enumUnitElement.eBLUE)
        {
            m_icon.spriteName = "blue_orbs";
        } 
        else if (unitMeta.UnitElement == MUnit.enumUnitElement.eGREEN)
        {
            m_icon.spriteName = "green_orbs";
        }
        else if (unitMeta.UnitElement == MUnit.enumUnitElement.ePURPLE)
        {
            m_icon.spriteName = "purple_orbs";
        }
        else if (unitMeta.UnitElement == MUnit.enumUnitElement.eRED)
        {
            m_icon.spriteName = "red_orbs";
        }
        else if (unitMeta.UnitElement == MUnit.enumUnitElement.eYELLOW)
        {
            m_icon.spriteName = "yellow_orbs";
        }

        // Walks five star slots, so m_starList needs at least five entries. A slot stays visible
        // only when it is below both MaxRarityTier and RarityTier. For example, tier 3 with max 5
        // shows slots 0–2 filled and hides slots 3–4, whose sprite is still switched to the empty
        // star first.
        for (int i = 0; i < 5; ++i)
        {
            if (i < unitMeta.MaxRarityTier)
            {
                m_starList[i].gameObject.SetActive(true);

                if (i < unitMeta.RarityTier)
                {
                    m_starList[i].SetSprite("rarity_star");
                }
                else
                {
                    m_starList[i].SetSprite("rarity_star_empty");
                    m_starList[i].gameObject.SetActive(false);
                }
            }
            else
            {
                m_starList[i].gameObject.SetActive(false);
            }
        }

        m_levelLabel.text = "1" + "/" + unitMeta.MaxLevel;
        m_hpLabel.text = unitMeta.MinHP.ToString();
        m_atkLabel.text = unitMeta.MinAttack.ToString();
        m_recLabel.text = unitMeta.MinRecovery.ToString();
        m_costLabel.text = unitMeta.Cost.ToString();

        m_typeLabel.text = unit.GetMetaClassType().Name;

        MUnitMasterSkill activeSkillMeta = unit.getMetaUnit().GetActiveSkill();
        // Without an active skill, name and description go blank and level and cooldown show "0".
        if (activeSkillMeta == null)
        {
            m_skillNameLabel.text = string.Empty;
            m_skillDescriptionLabel.text = string.Empty;
            m_skillLevelLabel.text = "0";
            m_skillCooldownLabel.text = "0";
        }
        else
        {
            m_skillNameLabel.text = Text.Get(activeSkillMeta.SkillName);
            m_skillDescriptionLabel.text =  Text.Get(activeSkillMeta.SkillDescription);
            m_skillLevelLabel.text = unit.skill_level.ToString();
            // The cooldown comes from the unit and takes its skill level into account, not from
            // the skill metadata alone.
            m_skillCooldownLabel.text = unit.GetActiveSkillCooldownWithSkillLevel().ToString();
        }

        // Leader skills show only name and description; level and cooldown are blank in both
        // branches.
        MUnitMasterSkill leaderSkillMeta = unit.getMetaUnit().GetLeaderSkill();
        if (leaderSkillMeta == null)
        {
            m_lskillNameLabel.text = string.Empty;
            m_lskillDescriptionLabel.text = string.Empty;
            m_lskillLevelLabel.text = string.Empty;
            m_lskillCooldownLabel.text = string.Empty;
        }
        else
        {
            m_lskillNameLabel.text = Text.Get(leaderSkillMeta.SkillName);
            m_lskillDescriptionLabel.text = Text.Get(leaderSkillMeta.SkillDescription);
            m_lskillLevelLabel.text = string.Empty;
            m_lskillCooldownLabel.text = string.Empty;
        }
    }

    /// <summary>
    /// Each tab handler returns early when its panel is already active. Otherwise it activates its
    /// own panel and deactivates the other two, so after any tab click only that tab's panel is
    /// active.
    /// </summary>
    public void OnStatsTabClick(GameObject param)
    {
        if (m_statsPanel.activeSelf == true)
        {
            return;
        }

        m_statsPanel.SetActive(true);
        m_skillPanel.SetActive(false);
        m_leaderSkillPanel.SetActive(false);
    }

    public void OnSkillTabClick(GameObject param)
    {
        if (m_skillPanel.activeSelf == true)
        {
            return;
        }

        m_statsPanel.SetActive(false);
        m_skillPanel.SetActive(true);
        m_leaderSkillPanel.SetActive(false);
    }

    public void OnLeaderSkillTabClick(GameObject param)
    {
        if (m_leaderSkillPanel.activeSelf == true)
        {
            return;
        }

        m_statsPanel.SetActive(false);
        m_skillPanel.SetActive(false);
        m_leaderSkillPanel.SetActive(true);
    }
}
