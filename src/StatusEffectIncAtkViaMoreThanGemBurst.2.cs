using UnityEngine;
using System.Collections.Generic;

/* The logic is simply adding damage for each gem burst over a specific amount.  
 ie: Add 20% more damage for each gem burst over 4.*/
public class StatusEffectIncAtkViaMoreThanGemBurst : StatusEffectBase {
	/// <summary>
	/// Gems of the affected colour counted since the last outgoing damage; cleared on every call to
	/// PreProcessOutGoingDamage.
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

    public override void CheckMatchedGems( KeyValuePair<Tile.TileType, int> matchedGem )
    {
		if (!IsEffectActive(false))
		{
			return;
		}

        Tile.TileType tileType = GameUtility.ConvertTargetEffectTypeToTileType((SkillManager.TargetEffectType)skillSubGroup.AffectTargetId);

        // kEmpty is taken as the all-elements target, so every matched gem counts.
        if (tileType == matchedGem.Key || tileType == Tile.TileType.kEmpty)
        {
			// increase by how many gems are burst 
            m_totalGemBurstCount += matchedGem.Value;
        }
    }

    public override int PreProcessOutGoingDamage( int baseDamage )
    {
		if (IsEffectActive(true))
		{
			// others is the gem threshold; only gems beyond it add damage.
			int gemBurstOverThreshold = m_totalGemBurstCount - others;
			if (gemBurstOverThreshold > 0)
			{
				if (playerCardAssignee != null && baseDamage != 0)
				{
					// Show an animation to let the user know the skill is used.
					SkillCaster.AddToTargetProcListImmediate(this);
				}

				// There are more gem burst than threshold. Increase the damage
				float additionalDamagePercentage = gemBurstOverThreshold * attackPercentage / 100.0f;
                float damageToAdd = additionalDamagePercentage * baseDamage;

				m_totalGemBurstCount = 0; // Reset the counter after this effect is procced so we could count towards next combo count.

				// The bonus is truncated to int before adding, so small base damage can gain
				// nothing.
				return baseDamage + (int)damageToAdd;
			}
		}

		// Reached when inactive or under the threshold; the count still resets so gems never carry
		// into the next attack.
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
