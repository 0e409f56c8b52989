/*
 * Loads talent definitions once, in Awake, and answers lookups about them. The main table fills
 * two dictionaries keyed by talent ID and checks each talent against the player's owned talents
 * for stat bonuses. The gold and point cost tables are read next and attach cost lists to
 * TalentData entries already created, so that order is required. GetTalent and GetTalentData warn
 * and return null for an unknown ID, while GetTalentType and IsTalentUnlocked index directly and
 * expect a loaded ID.
 */
using UnityEngine;
using System.Collections.Generic;
using EvbeDor;

public class TalentManager : MonoBehaviour
{
    /// <summary>
    /// Set at the end of InitTalentManager even when some tables were missing; stays false only if
    /// the meta manager was null.
    /// </summary>
    public bool isTalentManagerInitialized;

    /// <summary>
    /// Both dictionaries are filled together from the main table, so they hold the same keys.
    /// </summary>
    private Dictionary<int, MTalent> mTalentDict = new Dictionary<int, MTalent>();
    private Dictionary<int, TalentData> _talentData = new Dictionary<int, TalentData>();

    public enum TalentType
    {
        IncreaseStats = 1,
        ExpBoostUnit = 2,
        ExpBoostPlayer = 3,
        GoldBoostFlat = 4,
        GoldBoostPercent = 5,
        AllyLuckyCatCostReduction = 6,
        FriendSlotLimit = 7,
        PartDropRateIncrease = 8,
        BotDropRateIncrease = 9,
        EnergyTimerReduction = 10,
        PassiveHealing = 11,
        DamageReductLS = 12,
        DamageReduction = 13,
        ReflectDamage = 14,
        NukeDamageIncrease = 15,
    }

    void Awake()
    {
        InitTalentManager();
    }

    public MTalent GetTalent(int talentID)
    {
        if (mTalentDict.ContainsKey(talentID))
        {
            return mTalentDict[talentID];
        }
        else
        {
            D.Warn("Unable to Get Talent " + talentID);
            return null;
        }
    }

    public TalentData GetTalentData(int talentID)
    {
        if (_talentData.ContainsKey(talentID))
        {
            return _talentData[talentID];
        }
        else
        {
            D.Warn("Unable to Get Talent Data " + talentID);
            return null;
        }
    }

    public TalentType GetTalentType(int talentID)
    {
        return (TalentType)mTalentDict[talentID].TalentType;
    }

    /// <summary>
    /// Unlocked means the player level reaches TalentUnlockLevel and each prerequisite slot is
    /// satisfied, e.g. ParentID1 = 3 and ParentLvl1 = 2 with talent 3 at level 1 returns false.
    /// </summary>
    public bool IsTalentUnlocked(int talentID)
    {
        GamePlayer mPlayer = GameUtility.GetGamePlayer();

        if (mPlayer.level < mTalentDict[talentID].TalentUnlockLevel)
        {
            return false;
        }

        // A parent ID of zero or below marks an empty prerequisite slot and is skipped.
        if (mTalentDict[talentID].ParentID1 > 0 && mPlayer.GetTalentLevel(mTalentDict[talentID].ParentID1) < mTalentDict[talentID].ParentLvl1)
        {
            return false;
        }

        if (mTalentDict[talentID].ParentID2 > 0 && mPlayer.GetTalentLevel(mTalentDict[talentID].ParentID2) < mTalentDict[talentID].ParentLvl2)
        {
            return false;
        }

        return true;
    }

    public void InitTalentManager()
    {
        GameMetaManager metaManager = GameUtility.GetMetaManager();
        if (metaManager == null)
        {
            D.Warn("GameMetaManager is null.");
            return;
        }

        MetaTable<MTalent> metaTalentTable = (MetaTable<MTalent>)metaManager.GetMetaTable("player_talent_main");
        if (metaTalentTable != null && metaTalentTable.data != null)
        {
            D.Log("Retrieving Talent Meta Table.");

            // iterate through Talent Meta Table
            foreach (KeyValuePair<string, MTalent> TalentEntry in metaTalentTable.data)
            {
                MTalent talent = TalentEntry.Value;

                // Rows with ID zero or below are ignored; a repeated ID would make Dictionary.Add
                // throw and stop the load.
                if (talent.ID > 0)
                {
                    mTalentDict.Add((int)talent.ID, talent);
                    _talentData.Add((int)talent.ID, new TalentData((int)talent.ID, talent.TalentName, talent.TalentDescription));

                    // Called after both dictionaries hold this talent, because the bonus check
                    // reads its type from mTalentDict.
                    CheckPlayerTalentBonus(talent);
                }
            }
        }
        else
        {
            D.Warn("Talent Meta Table cannot be found!");
        }

        MetaTable<MTalentGoldCost> metaTalentGoldCostTable = (MetaTable<MTalentGoldCost>)metaManager.GetMetaTable("player_talent_gold_cost");
        if (metaTalentGoldCostTable != null && metaTalentGoldCostTable.data != null)
        {
            foreach (KeyValuePair<string, MTalentGoldCost> TalentGoldCostEntry in metaTalentGoldCostTable.data)
            {
                MTalentGoldCost talent = TalentGoldCostEntry.Value;

                // Cost rows whose ID was not loaded from the main table are dropped.
                if (talent.ID > 0 && _talentData.ContainsKey((int)talent.ID))
                {
                    _talentData[(int)talent.ID].GoldCost = talent.goldCost;
                }
            }
        }

        MetaTable<MTalentPointCost> metaTalentPointCostTable = (MetaTable<MTalentPointCost>)metaManager.GetMetaTable("player_talent_point_cost");
        if (metaTalentPointCostTable != null && metaTalentPointCostTable.data != null)
        {
            foreach (KeyValuePair<string, MTalentPointCost> TalentPointCostEntry in metaTalentPointCostTable.data)
            {
                MTalentPointCost talent = TalentPointCostEntry.Value;

                if (talent.ID > 0 && _talentData.ContainsKey((int)talent.ID))
                {
                    _talentData[(int)talent.ID].PointCost = talent.pointCost;
                }
            }
        }

        isTalentManagerInitialized = true;
    }

    public void CheckPlayerTalentBonus(MTalent talent)
    {
        GamePlayer mPlayer = GameUtility.GetGamePlayer();
        Dictionary<int, int> talents = mPlayer.GetTalents();

        int talentEntryLevel;
        // Only talents the player owns give a bonus; a null talent map leaves the player's bonus
        // fields unchanged.
        if (talents != null && talents.TryGetValue((int)talent.ID, out talentEntryLevel))
        {
            if (GetTalentType((int)talent.ID) == TalentType.EnergyTimerReduction)
            {
                // Assigns rather than adds: the per-level value times the owned level, e.g. 30 at
                // level 3 gives 90.
                mPlayer.energy_fill_time_reduction = talent.EnergyRechargeTimerReduction * talentEntryLevel;
            }
            else if (GetTalentType((int)talent.ID) == TalentType.FriendSlotLimit)
            {
                mPlayer.friend_capacity_bonus = talent.FriendSlotLimit * talentEntryLevel;
            }
        }
    }
}
