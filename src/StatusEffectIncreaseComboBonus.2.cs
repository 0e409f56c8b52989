using UnityEngine;
using System.Collections.Generic;

/* The logic is simply adding damage for each combo over a specific count.  
 ie: Add 20% more damage for each combo over 4.*/
public class StatusEffectIncreaseComboBonus : StatusEffectBase {
    /// <summary>
    /// Counts matches of the affected colour, one per match regardless of gem count.
    /// </summary>
    private int mTotalCombo = 0;

    public static void ApplyStatusToTypeID(MSkillSubGroup skillSubGroup, SkillBase skillBase, SkillData skillData) {
        switch ((SkillManager.TargetType)skillSubGroup.TargetTypeId) {
            case SkillManager.TargetType.enumTargetTypeSinglePlayer:
                skillBase.ApplyStatusEffectToPlayer(skillData, skillSubGroup, skillBase.GetComponent<PlayerCard>());
                break;
            case SkillManager.TargetType.enumTargetTypeGroupMember:
                skillBase.ApplyStatusEffectToGroupMember(skillData, skillSubGroup);
                break;
        }
    }

    public override void Init() {
        base.Init();
        // A threshold of zero is raised to one, so at least two combos are needed before any bonus
        // applies.
        if( others == 0 )
			others = 1;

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
            // Each matched group adds one combo, unlike the gem-burst effects that add the group's
            // size.
            mTotalCombo++;
        }
    }

    public override int PreProcessOutGoingDamage(int baseDamage)
    {
       if (IsEffectActive(true))
        {
			// Only combos past others add damage. Example: 6 combos, threshold 4, 20 percent gives
			// 0.4, so 100 becomes 140.
			int comboOverThreshold = mTotalCombo - others;
			if( comboOverThreshold > 0 )
			{
                if (playerCardAssignee != null && baseDamage != 0)
                {
                    // Show an animation to let the user know the skill is used.
                    SkillCaster.AddToTargetProcListImmediate(this);
                }

                // There are more combos than threshold. Increase the damage
                float additionalDamagePercentage = comboOverThreshold * attackPercentage / 100.0f;
                float damageToAdd = additionalDamagePercentage * baseDamage;

				mTotalCombo = 0; // Reset the counter after this effect is procced so we could count towards next combo count.
				
				return baseDamage + (int)damageToAdd;
			}
        }

        // Resets even when no bonus applies, so combos never carry into the next attack.
        mTotalCombo = 0; // Reset the counter after this effect is procced so we could count towards next combo count.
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

    public override void AddIconOnTray(string iconName = "") {
        base.AddIconOnTray("combo_");
    }
}
