/*
 * Raises a card's outgoing damage for every matched gem beyond a threshold. CheckMatchedGems adds
 * up gems of the skill's element as matches come in, and the next PreProcessOutGoingDamage turns
 * the surplus over others into a percentage bonus. The count is cleared on every damage pass, so
 * gems only carry over until the next damage calculation.
 */
using UnityEngine;
using System.Collections.Generic;

public class StatusEffectIncAtkViaMoreThanGemBurst : StatusEffectBase {
	
	/// <summary>
	/// Holds the gems counted since the last damage pass.
	/// </summary>
	private int m_totalGemBurstCount;
	
	public StatusEffectIncAtkViaMoreThanGemBurst()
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
		if(playerCardAssignee)
		{
			SkillCaster.AddToTargetList(this);
		}
	}
	
	public override void Update () 
	{
	}
	
	public override void CheckMatchedGems(KeyValuePair<Tile.TileType, int> matchedGem) 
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
		if (IsEffectActive (true)) 
		{
			// For example, 14 gems with others at 10 leaves 4 extra.
			int gemBurstCount = m_totalGemBurstCount - others;
			if (gemBurstCount > 0)
			{
				if(playerCardAssignee != null && baseDamage != 0)
				{
					// The proc is shown only for a card assignee and nonzero damage; the bonus
					// still applies otherwise.
					SkillCaster.AddToTargetProcListImmediate(this);
				}
				
				// Each extra gem adds attackPercentage percent: 4 extra at 5 percent gives 0.2, so
				// a base of 1000 returns 1200, and the added part is truncated.
				float dmgIncreasePercentage = gemBurstCount * ((float)attackPercentage / 100.0f);
				float increaseAmt = (dmgIncreasePercentage * baseDamage);
				
				// Clear database
				m_totalGemBurstCount = 0;
				
				// Return base damage and add the power increase amount
				return baseDamage + (int)increaseAmt;
			}
		}
		else
		{
			// Clear database
			m_totalGemBurstCount = 0;
			
			// Return base damage if nothing happens
			return baseDamage;
		}
		
		// Clear database
		m_totalGemBurstCount = 0;
		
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
}
