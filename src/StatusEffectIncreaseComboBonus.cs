/*
 * Raises a card's outgoing damage for each combo beyond a threshold. Every CheckMatchedGems call
 * for a match of the skill's element counts as one combo, however many gems it held. The next
 * PreProcessOutGoingDamage turns the combos above others into a percentage bonus and resets the
 * count.
 */
using UnityEngine;
using System.Collections.Generic;

public class StatusEffectIncreaseComboBonus : StatusEffectBase {
	
	private int mTotalCombo;
	
	public StatusEffectIncreaseComboBonus()
	{
	}
	
	public static void ApplyStatusToTypeID(MSkillSubGroup skillSubGroup, SkillBase skillBase, SkillData skillData)
	{
		SkillManager.TargetType targetTypeID = (SkillManager.TargetType) skillSubGroup.TargetTypeId;
		
		switch(targetTypeID)
		{
		case SkillManager.TargetType.enumTargetTypeSinglePlayer:
			// The single-player case targets the caster's own PlayerCard.
			skillBase.ApplyStatusEffectToPlayer(skillData, skillSubGroup, skillBase.gameObject.GetComponent<PlayerCard>());
			break;
		case SkillManager.TargetType.enumTargetTypeGroupMember:
			skillBase.ApplyStatusEffectToGroupMember(skillData, skillSubGroup);
			break;
		}
	}
	
	public override void Init () 
	{
		base.Init();

		// A zero threshold becomes 1, so a single combo never earns a bonus.
		if (others == 0) 
		{
			others = 1;
		}

		if (playerCardAssignee) 
		{
			SkillCaster.AddToTargetList (this);
		}
	}
	
	public override void Update () 
	{
	}
	
	public override void CheckMatchedGems (KeyValuePair<Tile.TileType, int> matchedGem) 
	{
		if (!IsEffectActive(false)) {
			return;
		}

		Tile.TileType validType = GameUtility.ConvertTargetEffectTypeToTileType((SkillManager.TargetEffectType) skillSubGroup.AffectTargetId);

		//if player card type is the same with the matched gem key tppe or can neutralized all tiles, add the value to the total count
		if (validType == matchedGem.Key || validType == Tile.TileType.kEmpty) 
		{ 
			// This counts one per matched group, whatever matchedGem.Value is.
			mTotalCombo++;
		}
	}

	public override int PreProcessOutGoingDamage (int baseDamage)
	{
		if (IsEffectActive (true)) 
		{
			// For example, 4 combos with others at 1 leaves 3.
			int comboBonusCount = mTotalCombo - others;
			if (comboBonusCount > 0)
			{
				if(playerCardAssignee != null && baseDamage != 0)
				{
					SkillCaster.AddToTargetProcListImmediate(this);
				}

				// Three extra combos at 10 percent give 0.3, so a base of 1000 returns 1300, and
				// the added part is truncated.
				float dmgIncreasePercentage = comboBonusCount * ((float)attackPercentage / 100.0f);
				float increaseAmt = (dmgIncreasePercentage * baseDamage);

				// Clear database
				mTotalCombo = 0;

				// Return base damage and add the power increase amount
				return baseDamage + (int)increaseAmt;
			}
		}
		else
		{
			// Clear database
			mTotalCombo = 0;

			// Return base damage if nothing happens
			return baseDamage;
		}

		// Clear database
		mTotalCombo = 0;

		// Return base damage if nothing happens
		return baseDamage;
	}

	protected override void InitValidationLists()
	{
		StatusEffectBase.listValidTargetEffectTypes = new List<SkillManager.TargetEffectType>(); 
		StatusEffectBase.listValidTargetEffectTypes.Add(SkillManager.TargetEffectType.enumTargetEffectTypeAllElements);
		StatusEffectBase.listValidTargetEffectTypes.Add(SkillManager.TargetEffectType.enumTargetEffectTypeBlue);
		StatusEffectBase.listValidTargetEffectTypes.Add(SkillManager.TargetEffectType.enumTargetEffectTypeGreen);
		StatusEffectBase.listValidTargetEffectTypes.Add(SkillManager.TargetEffectType.enumTargetEffectTypePurple);
		StatusEffectBase.listValidTargetEffectTypes.Add(SkillManager.TargetEffectType.enumTargetEffectTypeRed);
		StatusEffectBase.listValidTargetEffectTypes.Add(SkillManager.TargetEffectType.enumTargetEffectTypeYellow);
	}

	public override void AddIconOnTray (string iconName = "")
	{
		base.AddIconOnTray ("combo_");
	}
}
