/*
 * Makes the assigned card attack all enemies with a damage bonus, but only when the card's colour
 * matches the sub group's AffectTargetId. Init destroys the component at once when IsModified
 * fails. Otherwise it registers with the caster and sets IsAttackingAll, and UpdateCounters sets
 * the flag again while active. Each active outgoing hit scales the damage and reports a proc.
 */
using UnityEngine;

public class StatusEffectSingleToMulti : StatusEffectBase
{
	public StatusEffectSingleToMulti():base()
	{		
	}
	
	public static new void ApplyStatusToTypeID(MSkillSubGroup skillSubGroup, SkillBase skillBase, SkillData skillData)
	{
		SkillManager.TargetType targetMode = (SkillManager.TargetType)skillSubGroup.TargetTypeId;
		
		switch(targetMode)
		{
		// Single-player targeting applies the effect to the caster's own card.
		case SkillManager.TargetType.enumTargetTypeSinglePlayer:
			skillBase.ApplyStatusEffectToPlayer(skillData, skillSubGroup, skillBase.GetComponent<PlayerCard>());
			break;
		case SkillManager.TargetType.enumTargetTypeGroupMember:
			skillBase.ApplyStatusEffectToGroupMember(skillData, skillSubGroup);
			break;
		}
	}
	
	public override void Init ()
	{
		base.Init ();
		
		// Returning after Destroy keeps a non-matching card out of the caster's target list and
		// leaves IsAttackingAll unset.
		if(!IsModified())
		{			
			Destroy(this);
			return;
		}
		
		
		if(IsEffectActive(false))
		{
			if(playerCardAssignee != null)
			{
				SkillCaster.AddToTargetList(this);
			}
			
			ApplyEffect();
		}
	}
	
	public override void UpdateCounters()
	{
		base.UpdateCounters();
		ApplyEffect();
	}
	
	private void ApplyEffect()
	{
		if(IsEffectActive(true) && playerCardAssignee)
		{
			// This class only ever sets the flag to true; nothing here sets it back.
			playerCardAssignee.IsAttackingAll = true;
		}		
	}

	public override int PreProcessOutGoingDamage (int baseDamage)
	{
		if(!IsEffectActive(true))
		{
			return base.PreProcessOutGoingDamage(baseDamage);
		}
		
		// Unlike Rally, a proc is reported on every active hit.
		SkillCaster.AddToTargetProcListImmediate(this);
		
		// For example, attackPercentage 25 on 80 gives 80 * 1.25 = 100.
		return (int) (baseDamage * ((attackPercentage / 100f) + 1));
	}
	
	protected override void InitValidationLists()
	{
		listValidTargetEffectTypes = new System.Collections.Generic.List<SkillManager.TargetEffectType>();
		listValidTargetEffectTypes.Add(SkillManager.TargetEffectType.enumTargetEffectTypeAllElements);		
		listValidTargetEffectTypes.Add(SkillManager.TargetEffectType.enumTargetEffectTypeBlue);		
		listValidTargetEffectTypes.Add(SkillManager.TargetEffectType.enumTargetEffectTypeGreen);		
		listValidTargetEffectTypes.Add(SkillManager.TargetEffectType.enumTargetEffectTypePurple);	
		listValidTargetEffectTypes.Add(SkillManager.TargetEffectType.enumTargetEffectTypeRed);		
		listValidTargetEffectTypes.Add(SkillManager.TargetEffectType.enumTargetEffectTypeYellow);		
	}
	
	private bool IsModified()
	{
		// The colour comes from AffectTargetId, not from Others.
		SkillManager.TargetEffectType effectType = (SkillManager.TargetEffectType)skillSubGroup.AffectTargetId;
		
		if(playerCardAssignee == null)
		{
			// With no card assignee the result is false, so Init destroys the effect.
			return false;
		}
		
		bool isModified = false;
		
		
		switch(effectType)
		{
		case SkillManager.TargetEffectType.enumTargetEffectTypeGreen:
		{
			if(playerCardAssignee._type == Tile.TileType.kGreen)
			{
				isModified = true;
			}
		}
		break;
			
		case SkillManager.TargetEffectType.enumTargetEffectTypeRed:
		{
			if(playerCardAssignee._type == Tile.TileType.kRed)
			{
				isModified = true;
			}			
		}	
		break;	
			
		case SkillManager.TargetEffectType.enumTargetEffectTypeBlue:
		{
			if(playerCardAssignee._type == Tile.TileType.kBlue)
			{
				isModified = true;
			}		
		}	
		break;		
			
		case SkillManager.TargetEffectType.enumTargetEffectTypePurple:
		{
			if(playerCardAssignee._type == Tile.TileType.kPurple)
			{
				isModified = true;
			}			
		}	
		break;
			
		case SkillManager.TargetEffectType.enumTargetEffectTypeYellow:
		{
			if(playerCardAssignee._type == Tile.TileType.kYellow)
			{
				isModified = true;
			}		
		}	
		break;		
		
		// Values other than the five colours, such as all elements, match every card.
		default:
		{
			isModified = true;
		}	
		break;
		}
		
		return isModified;
	}
	
	public override void AddIconOnTray( string iconName = "" )
	{
		// The icon name is "AoE_" plus the caster's colour. A caster without a PlayerCard, or with
		// another colour, gets no icon.
		string tileName = "AoE_";
		PlayerCard player = SkillCaster.GetComponent<PlayerCard>();		
		Tile.TileType type = player != null ? player.Type : Tile.TileType.kEmpty;
		
		switch(type)
		{
			case Tile.TileType.kRed:
			{
				tileName += "red";
			}
			break;
			
			case Tile.TileType.kBlue:
			{
				tileName += "blue";
			}
			break;
			
			case Tile.TileType.kGreen:
			{
				tileName += "green";
			}
			break;
			
			case Tile.TileType.kYellow:
			{
				tileName += "yellow";
			}
			break;
			
			case Tile.TileType.kPurple:
			{
				tileName += "purple";
			}
			break;				
			
			default:
			{
				return;
			}
		}
		
		base.AddIconOnTray( tileName );
	}
}
