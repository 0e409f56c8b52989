/*
 * Grants a flat attack bonus once the gems matched since the last damage pass reach a threshold.
 * CheckMatchedGems adds up gems of the skill's element, and PreProcessOutGoingDamage compares the
 * total with others, applies the bonus when the threshold is reached and resets the count.
 */
using UnityEngine;
using System.Collections.Generic;

public class StatusEffectIncAtkViaTotalGemBurst : StatusEffectBase {
	
	private int m_totalGemBurstCount;
	
	public StatusEffectIncAtkViaTotalGemBurst()
	{
	}
	
	public static void ApplyStatusToTypeID(MSkillSubGroup skillSubGroup, SkillBase skillBase, SkillData skillData)
	{
		SkillManager.TargetType targetTypeID = (SkillManager.TargetType) skillSubGroup.TargetTypeId;
		
		switch(targetTypeID)
		{
		case SkillManager.TargetType.enumTargetTypeGroupMember:
			skillBase.ApplyStatusEffectToGroupMember(skillData, skillSubGroup);
			break;
		}
	}
	
	public override void Init () 
	{
		base.Init();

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
			m_totalGemBurstCount += matchedGem.Value;
		}
	}

	public override int PreProcessOutGoingDamage (int baseDamage)
	{
		// When this check fails the base result is returned and the gem count is kept, unlike the
		// other paths, which clear it.
		if (!IsEffectActive (true)) 
		{
			return base.PreProcessOutGoingDamage(baseDamage);
		} 

		// The comparison is inclusive, so with others at 0 the bonus applies even with no gems at
		// all.
		if (m_totalGemBurstCount >= others && IsEffectActive(false))
		{
			// The bonus is flat and not scaled by gem count: a base of 1000 at 30 percent gives
			// 1300, and a base of 7 at 30 percent gives 9.1, truncated to 9.
			float tmpOriginalDamage = baseDamage + (baseDamage * ((float)attackPercentage / 100.0f));

			// Clear database
			m_totalGemBurstCount = 0;

			if(playerCardAssignee != null && baseDamage != 0)
			{
				SkillCaster.AddToTargetProcListImmediate(this);
			}

			// Return base damage and add the power increase amount
			return (int)tmpOriginalDamage;

		}
		else
		{
			// Clear database
			m_totalGemBurstCount = 0;
			
			// Return base damage if nothing happens
			return baseDamage;
		}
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
}
