/*
 * Temporarily changes an enemy's element and adds stat modifiers from the skill's percentages.
 * Init turns others into a tile type. If the effect is active, it registers and applies the change
 * at once. If IsEffectActive(false) holds instead, it is only added to the caster's status list;
 * otherwise it destroys itself. Each counter update reapplies the modifiers while active and
 * restores the element when not; detaching also restores the element.
 */
using UnityEngine;
using System.Collections.Generic;

public class StatusEffectEnemyColorChange : StatusEffectBase
{
	/// <summary>
	/// SerializeField keeps this private field in Unity's serialized data.
	/// </summary>
	[SerializeField]
	private Tile.TileType newType;
	
	public static void ApplyStatusToTypeID(MSkillSubGroup skillSubGroup, SkillBase skillBase, SkillData skillData)
	{
 		SkillManager.TargetType effectTarget = (SkillManager.TargetType)skillSubGroup.TargetTypeId;
		switch (effectTarget)
		{
	        case SkillManager.TargetType.enumTargetTypeAllEnemies:
				skillBase.ApplyStatusEffectToAllEnemies(skillData, skillSubGroup);
	            break;
			
	        case SkillManager.TargetType.enumTargetTypeSingleEnemy:
				// A single-enemy cast targets the next probably-alive enemy.
				skillBase
					.ApplyStatusEffectToEnemy(
						skillData, 
						skillSubGroup, 
						skillBase.BattleManager._puzzleObject.GetNextProbablyAliveTarget().gameObject.GetComponent<EnemyController>());
	            break;
		}
	}

    public override void Init()
	{
		base.Init();
        // Here others is read as a unit element, but AddIconOnTray reads the same value as a
        // TargetEffectType.
        newType = battleManager.ConvertUnitElementTypeToTileType((MUnit.enumUnitElement)others);
    
		if (IsEffectActive())
		{
	        SkillCaster.AddToTargetList(this);
	        modifyAttributes();	
		}
		else if (IsEffectActive(false))
		{
			SkillCaster.AddStatusEffectToList(this);
		}
		else
		{
			Destroy(this);
			return;
		}	
	}
	
    /// <summary>
    /// Adds the percentages as fractions: attackPercentage 20 adds 0.2 to APModifier.
    /// </summary>
    public void modifyAttributes()
    {
		if (enemyAssignee)
		{
	        enemyAssignee.Type = newType;
	        enemyAssignee.APModifier += attackPercentage / 100f;
	        enemyAssignee.DefenseModifier += defensePercentage / 100f;
	        enemyAssignee.HPModifier += hpPercentage / 100f;
		}
    }
	
	/// <summary>
	/// Restores only the element, back to the enemy's BaseType.
	/// </summary>
	public void revertColor()
	{
		if (enemyAssignee)
		{
			enemyAssignee.Type = enemyAssignee.BaseType;
		}
	}
	
	public override void DetachStatusEffect()
	{
		// The element is restored before the base detach runs.
		revertColor();
		
		base.DetachStatusEffect();
	}

	public override void UpdateCounters()
	{
		base.UpdateCounters();
		
		if (IsEffectActive())
		{
			modifyAttributes();
			// Goes on the proc list only when the chance is not exactly 100.
			if (skillChancePercentage != 100)
			{
				SkillCaster.AddToTargetProcList(this);
			}
		}
		else
		{
			revertColor();
		}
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

    public override void AddIconOnTray(string iconName = "")
    {
        // The icon name is "enemy_" plus the colour, for example "enemy_red"; any other value
        // shows no icon.
        string icon = "enemy_";
        switch ((SkillManager.TargetEffectType)others)
        {
            case SkillManager.TargetEffectType.enumTargetEffectTypeRed:
                icon += "red";
                break;
            case SkillManager.TargetEffectType.enumTargetEffectTypeBlue:
                icon += "blue";
                break;
            case SkillManager.TargetEffectType.enumTargetEffectTypeGreen:
                icon += "green";
                break;
            case SkillManager.TargetEffectType.enumTargetEffectTypeYellow:
                icon += "yellow";
                break;
            case SkillManager.TargetEffectType.enumTargetEffectTypePurple:
                icon += "purple";
                break;
            default:
                return;
        }

        base.AddIconOnTray(icon);
    }
}
