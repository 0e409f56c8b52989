using UnityEngine;
using System.Collections.Generic;

/* The logic is simply adding damage if the amount of gems burst reaches a specific amount.  
 ie: Add 20% more damage if gem burst is at least 4.*/
public class StatusEffectIncAtkViaTotalGemBurst : StatusEffectBase {
	/// <summary>
	/// Gems of the affected colour counted since the last outgoing damage; cleared on every call
	/// that passes the active check.
	/// </summary>
	private int m_totalGemBurstCount = 0;

    public static void ApplyStatusToTypeID(MSkillSubGroup skillSubGroup, SkillBase skillBase, SkillData skillData) {
        switch ((SkillManager.TargetType)skillSubGroup.TargetTypeId) {
            case SkillManager.TargetType.enumTargetTypeGroupMember:
                skillBase.ApplyStatusEffectToGroupMember(skillData, skillSubGroup);
                break;
        }
    }

    public override void Init() {
        base.Init();
        if (playerCardAssignee) {
            SkillCaster.AddToTargetList(this);
        }
    }

    public override void Update() {
    }

    public override void CheckMatchedGems(KeyValuePair<Tile.TileType, int> matchedGem)
    {
		if (!IsEffectActive(false))
		{
			return;
		}

        Tile.TileType tileType = GameUtility.ConvertTargetEffectTypeToTileType((SkillManager.TargetEffectType)skillSubGroup.AffectTargetId);

        if (tileType == matchedGem.Key || tileType == Tile.TileType.kEmpty)
        {
			// increase by how many gems are burst 
            m_totalGemBurstCount += matchedGem.Value;
        }
    }

    public override int PreProcessOutGoingDamage( int baseDamage )
    {
		// When inactive the counter is left untouched, unlike the threshold-miss path below.
		if (!IsEffectActive(true))
		{
			return base.PreProcessOutGoingDamage(baseDamage);
		}

		// All-or-nothing: reaching others gems grants the full bonus once, with no scaling for
		// extra gems.
		if (m_totalGemBurstCount >= others && IsEffectActive(false))
		{
            // Example: base 100 at 20 percent gives 100 + 20 = 120, truncated to int on return.
            float damageToAdd = baseDamage + baseDamage * (attackPercentage / 100.0f);
            m_totalGemBurstCount = 0; // Reset the counter after this effect is procced so we could count towards next combo count.

            if (playerCardAssignee != null && baseDamage != 0)
            {
                // Show an animation to let the user know the skill is used.
                SkillCaster.AddToTargetProcListImmediate(this);
            }

            return (int)damageToAdd;
        }

		m_totalGemBurstCount = 0; // Reset the counter after this effect is procced so we could count towards next combo count.

		return baseDamage;
	}

    protected override void InitValidationLists()
    {
        listValidTargetEffectTypes = new List<SkillManager.TargetEffectType>();
        listValidTargetEffectTypes.Add(SkillManager.TargetEffectType.enumTargetEffectTypeAllElements);
        listValidTargetEffectTypes.Add(SkillManager.TargetEffectType.enumTargetEffectTypeBlue);
        listValidTargetEffectTypes.Add(SkillManager.TargetEffectType.enumTargetEffectTypeGreen);
        listValidTargetEffectTypes.Add(SkillManager.TargetEffectType.enumTargetEffectTypePurple);
        listValidTargetEffectTypes.Add(SkillManager.TargetEffectType.enumTargetEffectTypeRed);
        listValidTargetEffectTypes.Add(SkillManager.TargetEffectType.enumTargetEffectTypeYellow);
    }
}
