/*
 * Cuts incoming damage by the lessDamage percentage when the dealer's element matches the skill's
 * target element. Init puts the effect on the caster's target list when the first activity check
 * passes, and on its status list otherwise. PreProcessIncomingDamage applies the cut to each hit.
 */
using UnityEngine;
using System.Collections.Generic;

public class StatusEffectImmunity : StatusEffectBase {
	
	public static void ApplyStatusToTypeID(MSkillSubGroup skillSubGroup, SkillBase skillBase, SkillData skillData)
	{
		SkillManager.TargetType targetTypeID = (SkillManager.TargetType) skillSubGroup.TargetTypeId;

		switch(targetTypeID)
		{
		case SkillManager.TargetType.enumTargetTypeGroupMember:
			skillBase.ApplyStatusEffectToPlayerController(skillData, skillSubGroup);
			break;
		}
	}
	
	public override void Init () 
	{
		base.Init();
	
		if (IsEffectActive (true)) 
		{
			SkillCaster.AddToTargetList (this);
		}
		else if (IsEffectActive (false)) 
		{
			SkillCaster.AddStatusEffectToList(this);
		}
	}

	public override int PreProcessIncomingDamage (int damageValue, GameObject dealer)
	{
		// IsImmume runs before the activity check, so the dealer is always inspected.
		if(IsImmume(dealer) && IsEffectActive(true))
		{
			SkillCaster.AddToTargetProcListImmediate(this);
			// The result is floored: 1000 damage with lessDamage 30 gives 700, 7 with lessDamage
			// 50 gives 3, and lessDamage 100 blocks the hit entirely.
			return Mathf.FloorToInt(((float)damageValue * (float)(100 - lessDamage))/100);
		}
		
		return damageValue;
	}

	bool IsImmume(GameObject dealer)
	{
		SkillManager.TargetEffectType targetEffectType = (SkillManager.TargetEffectType) skillSubGroup.AffectTargetId;
		EnemyController enemy = dealer.GetComponent<EnemyController>();
		
		// A dealer without an EnemyController always counts as a match, so any damage that does
		// not come from an enemy is cut.
		if(enemy == null)
		{
			return true;
		}
		else
		{
			bool hasImmunity = false;
			Tile.TileType enemyType = enemy.Type;
			
			if(targetEffectType == SkillManager.TargetEffectType.enumTargetEffectTypeAllElements)
			{
				hasImmunity = true;
			}
			else
			{
				// Otherwise the skill's element is converted to a tile type, which must equal the
				// enemy's type exactly.
				Tile.TileType tileType = GameUtility.ConvertTargetEffectTypeToTileType(targetEffectType);
				if(tileType == enemyType)
				{
					hasImmunity = true;
				}
			}
			
			return hasImmunity;
		}
	}
	
	/// <summary>
	/// The list is static on StatusEffectBase, so each call replaces whatever any other effect type
	/// stored there.
	/// </summary>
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
		base.AddIconOnTray ("icon_chance_reduce_damage");
	}
}
