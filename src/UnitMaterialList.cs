/*
 * Handles fusing the selected material units into the unit in UnitSoloDisplay.unitdata.
 * ComputeCost turns the current selection into a coin cost and an experience amount and stores
 * both in fields. FuseUnitInList reads those fields, so ComputeCost must run after every change to
 * the selection. A fusion checks coins, consumes the materials and may raise the skill level. It
 * then rolls a random experience multiplier, applies the experience, deducts the coins and reports
 * analytics. Listeners on the static FUSE_POTENTIAL receive the previewed experience.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using EvbeDor;
using EvbeDor.Analytics;
using UnityExtensions;
using System;

public class UnitMaterialList : UnitSelectedList
{
    [SerializeField] UILabel[] m_costprice = new UILabel[2];
    [SerializeField] UILabel[] m_xpgained = new UILabel[2];
    [SerializeField] UILabel m_success;
    
    Unit m_unit;
    uint m_cost;
    float xp;

    public static GalnovoAction FUSE_POTENTIAL = null;

    public uint Cost
    {
        get { return m_cost; }
    }

    public uint Exp
    {
        get { return (uint)xp; }
    }

    protected override void OnEnable()
    {
        base.OnEnable();
    }

    public override void DisplaySelectedList()
    {
        base.DisplaySelectedList();
    }

    /// <summary>
    /// Each material adds the target unit's level times 100 to the cost, so three materials on a
    /// level 12 unit cost 3600.
    /// </summary>
    public void ComputeCost()
    {
        Unit currentUnit = UnitSoloDisplay.unitdata;
        uint cost = 0;
        float unitxp = 0.0f;
        foreach (Unit materialunit in selectedList)
        {
            int level = (int)currentUnit.GetCurrentLevel();
            cost += (uint) (level * 100);
            // Ids 205 to 219 give flat experience. The loop steps i by 0, 3, 6, 9 and 12, so 205+i
            // gives 1000, 206+i gives 7500 and 207+i gives 25000. For example, 211 is 205+6 and
            // gives 1000, while 213 is 207+6 and gives 25000. A matching element multiplies the
            // amount by 1.5.
            if (materialunit.unit_id >= 205 && materialunit.unit_id <= 219)
            {
                float  extra = 0.0f;
                for(int i =0; i < 15; i+=3)
                {
                    if(materialunit.unit_id == (205 +i))
                    {
                        extra = 1000;
                        break;
                    }
                    else if(materialunit.unit_id == (206 +i))
                    {
                        extra = 7500;
                        break;
                    }
                    else if(materialunit.unit_id == (207+i))
                    {
                        extra = 25000;
                        break;
                    }

                }
                unitxp += (currentUnit.getMetaUnit().UnitElement == materialunit.getMetaUnit().UnitElement) ? extra*1.5f : extra;
            }
            else { 
                // Other materials give their level times 100 times their rarity tier times 2,
                // multiplied by 1.5 when the element matches the target. A level 5 material of
                // tier 3 gives 3000, or 4500 with a matching element.
                unitxp += (currentUnit.getMetaUnit().UnitElement == materialunit.getMetaUnit().UnitElement) ?
                (materialunit.GetCurrentLevel() * 100 * (materialunit.getMetaUnit().RarityTier) * 2)*1.5f : 
                (materialunit.GetCurrentLevel() * 100 * (materialunit.getMetaUnit().RarityTier) * 2);
            }
        }
        m_cost = cost;
        xp = unitxp;
        if (selectedList.Count == 0)
        {
            m_cost = 0;
            xp = 0;
        }

        if (m_costprice.Length > 0 && m_costprice[0] != null)
        {
            m_costprice[0].text = m_cost.ToString();
        }
        if (m_xpgained.Length > 0 && m_xpgained[0] != null)
        {
            m_xpgained[0].text = string.Format("+{0}", xp);
        }

        // Listeners receive the experience truncated to int together with the target unit, so they
        // can preview the new stats.
        if (FUSE_POTENTIAL != null)
        {
            D.Warn("Calculating New stats");
            FUSE_POTENTIAL.InvokeEvent(new object[] { (int)xp, currentUnit });
        }
    }

    /// <summary>
    /// Compares the player's coins with the m_cost from the last ComputeCost, and on failure shows
    /// an error popup with that cost formatted into the message.
    /// </summary>
    public bool CheckPrerequisite()
    {
        GamePlayer gp = GameUtility.GetGamePlayer();
        if (m_cost > gp.GetCoins())
        {
            string title = Text.Get("BM_UEL_ERROR_TITLE", TextSubjectVerbAgreement.SINGULAR);
            string message = Text.Get("BM_UEL_ERROR_DES", TextSubjectVerbAgreement.SINGULAR);
            string button = Text.Get("BM_UEL_ERROR_BTN", TextSubjectVerbAgreement.SINGULAR);
            Service.Get<PopupService>().ShowErrorPopup(title, string.Format(message, m_cost), ErrorType.NotEnoughCoins, button, null, true, false);
            return false;
        }
        return true;
    }

    /// <summary>
    /// Rolls a number in [0, 1]. A value below 0.1 doubles the xp field, a value strictly between
    /// 0.1 and 0.3 multiplies it by 1.5, and anything else, including exactly 0.1, leaves it
    /// unchanged. At max level no bonus applies and 1 is returned. Because the field itself is
    /// changed, Exp then reports the boosted amount: 3000 with a roll of 0.2 becomes 4500.
    /// </summary>
    float CheckAdditionalXp()
    {
        float rand = UnityEngine.Random.Range(0f, 1f);
        m_success.gameObject.SetActive(true);
        float xpMultiple = 1;
        if (UnitSoloDisplay.unitdata.GetCurrentLevel() == UnitSoloDisplay.unitdata.getMetaUnit().MaxLevel)
        {
            m_xpgained[1].enabled = false;
            m_success.SetLocalizedText("LVL_SUCCESS");
            return xpMultiple = 1;
        }

        if (rand < 0.1f)
        {
            m_success.SetLocalizedText("LVL_SUPER_SUCCESS");
            xpMultiple = 2;
            xp *= 2;
            if(m_xpgained[1] != null)
            {
                m_xpgained[1].enabled = true;
                m_xpgained[1].text = string.Format(Text.Get("LVL_MULTIPLIER", TextSubjectVerbAgreement.SINGULAR), xpMultiple);
            }
        }
        else if (rand  > 0.1f && rand < 0.3f)
        {
            m_success.SetLocalizedText("LVL_GREAT_SUCCESS");
            xpMultiple = 1.5f;
            xp *= 1.5f;
            if (m_xpgained[1] != null)
            {
                m_xpgained[1].enabled = true;
                m_xpgained[1].text = string.Format(Text.Get("LVL_MULTIPLIER", TextSubjectVerbAgreement.SINGULAR), xpMultiple);
            }
        }
        else
        {
            m_success.SetLocalizedText("LVL_SUCCESS");
            m_xpgained[1].enabled = false; 
        }


        return xpMultiple;
    }

    /// <summary>
    /// Follows a fixed order: a coin check, then consuming each material while counting skill
    /// level-ups, then the skill update, the xp multiplier, the experience and finally the coin
    /// deduction. If a removal fails the method returns false at once. Units removed earlier in the
    /// loop stay removed, and no experience or coin change is applied.
    /// </summary>
    public bool FuseUnitInList()
    {
        GamePlayer gp = GameUtility.GetGamePlayer();
        if (!CheckPrerequisite())
            return false;

        rareUnit = false;

        int levelUps = 0;
        List<uint> materialID = new List<uint>();

        foreach (Unit materialunit in selectedList)
        {
            materialID.Add(materialunit.unit_id);
            bool isEgg = false;
            // A unit with id 241 to 245 whose element matches the target always grants one skill
            // level-up.
            if (materialunit.unit_id >= 241 && materialunit.unit_id <= 245)
            {
                if (UnitSoloDisplay.unitdata.getMetaUnit().UnitElement == materialunit.getMetaUnit().UnitElement)
                {
                    isEgg = true;
                }
            }

            if (isEgg)
            {
                levelUps++;
            }
            else if (UnitSoloDisplay.unitdata.GetActiveSkillID() == materialunit.GetActiveSkillID() && UnitSoloDisplay.unitdata.skill_level < 10)
            {
                if (materialunit.getMetaUnit().RarityTier >= 3)
                {
                    levelUps++;
                }
                else if (UnityEngine.Random.Range(0.0f, 1.0f) <= 0.1f)
                {
                    levelUps++;
                }
            }

            AnalyticsManager.trackUnit(materialunit.unit_id, materialunit.ID, TrackingConstants.AREA.UNITS, -1);
            if (!gp.RemoveUnit(materialunit))
            {
                D.Error("Unable to remove unit");
                return false;
            }
        }

        // The below-10 check uses the skill level from before this fusion, so several level-ups
        // can overshoot; the level is therefore capped at 10 after adding.
        if (levelUps > 0)
        {
            UnitSoloDisplay.unitdata.skill_level += levelUps;
            if (UnitSoloDisplay.unitdata.skill_level > 10)
            {
                UnitSoloDisplay.unitdata.skill_level = 10;
            }
            StartCoroutine(ShowSkillLeveled());
        }
        // This must run before AddUnitExp because it multiplies this.xp, and the boosted value is
        // the one granted.
        float xpMultiple = CheckAdditionalXp();

        GameUtility.GetGamePlayer().AddUnitExp(UnitSoloDisplay.unitdata, (int)this.xp);
        AnalyticsManager.trackUnitFusion(UnitSoloDisplay.unitdata, xpMultiple, Exp, materialID);
        gp.DeductCoins(m_cost);
        Service.Get<HUDService>().RefreshHUD();
        AnalyticsManager.trackResourceSpending(TrackingConstants.SPEND_EVENT.ENHANCE_UNIT, TrackingConstants.RESOURCE_TYPE.GOLD, TrackingConstants.RESOURCE_SUB_TYPE.DEFAULT, int.Parse(m_cost.ToString()), "level_up", 1);

        return true;
    }

    /// <summary>
    /// Waits one second so that the skill message replaces the success text that CheckAdditionalXp
    /// sets in the same fusion call.
    /// </summary>
    IEnumerator ShowSkillLeveled()
    {
        yield return new WaitForSeconds(1.0f);
        m_success.text = Text.Get("LVL_SKILL_SUCCESS", TextSubjectVerbAgreement.SINGULAR);
    }
}
