/*
 * Raises outgoing damage by attackPercentage while the effect is active, and reports a proc to the
 * skill caster on the next hit after a matching tile colour. ApplyEffect re-subscribes IsRallying
 * to the card's IsRallying event on Init and on each counter update. IsRallying raises the
 * mIsRallying flag when the tile colour matches skillSubGroup.Others. PreProcessOutGoingDamage
 * uses up that flag once per hit.
 */
using UnityEngine;

public class StatusEffectRally : StatusEffectBase 
{
	/// <summary>
	/// Set by IsRallying and cleared by the next active outgoing hit, so several matches between
	/// two hits give a single proc.
	/// </summary>
	private bool mIsRallying = false;

	public StatusEffectRally(): base()
	{
	}
	
	/// <summary>
	/// Only group-member targeting applies this effect; any other target type leaves it unapplied.
	/// </summary>
	public static new void ApplyStatusToTypeID(MSkillSubGroup skillSubGroup, SkillBase skillBase, SkillData skillData)
	{
		SkillManager.TargetType targetMode = (SkillManager.TargetType)skillSubGroup.TargetTypeId;
		
		
		switch(targetMode)
		{
		case SkillManager.TargetType.enumTargetTypeGroupMember:
			skillBase.ApplyStatusEffectToGroupMember(skillData, skillSubGroup);
			break;
		}
	}
	
	public override void Init ()
	{
		base.Init ();
		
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
		bool isActive = IsEffectActive(true);
		if(playerCardAssignee)
		{
			// The handler is removed before being added again on every counter update, so it is
			// subscribed at most once and dropped when the effect is no longer active.
			playerCardAssignee.IsRallying -= IsRallying;
			if(isActive)
			{
				playerCardAssignee.IsRallying += IsRallying;
			}
		}		
	}

	public override int PreProcessOutGoingDamage (int baseDamage)
	{
		if(!IsEffectActive(true))
		{
			return base.PreProcessOutGoingDamage(baseDamage);
		}
		
		if(mIsRallying)
		{
			mIsRallying = false;
			if(playerCardAssignee)
			{
				SkillCaster.AddToTargetProcListImmediate(this);
			}
		}
		
		// The bonus applies whether or not a rally was pending. For example, attackPercentage 50
		// on baseDamage 200 gives 200 * 1.5 = 300, and the int cast drops any fraction.
		return (int) (baseDamage * ((attackPercentage / 100f) + 1));
	}
	
	private bool IsRallying(Tile.TileType tileType)
	{
		// Others picks the colour; any value other than the five colours, such as all elements,
		// falls to the default case and matches every tile.
		SkillManager.TargetEffectType rallyType = (SkillManager.TargetEffectType)skillSubGroup.Others;		
		bool hasRallying = false;
		
		switch(rallyType)
		{
		case SkillManager.TargetEffectType.enumTargetEffectTypeGreen:
		{
			if(tileType == Tile.TileType.kGreen)
			{
				hasRallying = true;
			}
		}
		break;
			
		case SkillManager.TargetEffectType.enumTargetEffectTypeRed:
		{
			if(tileType == Tile.TileType.kRed)
			{
				hasRallying = true;
			}			
		}	
		break;	
			
		case SkillManager.TargetEffectType.enumTargetEffectTypeBlue:
		{
			if(tileType == Tile.TileType.kBlue)
			{
				hasRallying = true;
			}		
		}	
		break;		
			
		case SkillManager.TargetEffectType.enumTargetEffectTypePurple:
		{
			if(tileType == Tile.TileType.kPurple)
			{
				hasRallying = true;
			}			
		}	
		break;
			
		case SkillManager.TargetEffectType.enumTargetEffectTypeYellow:
		{
			if(tileType == Tile.TileType.kYellow)
			{
				hasRallying = true;
			}			
		}	
		break;
			
		default:
		{
			hasRallying = true;
		}	
		break;
		}
		
		// The OR keeps a pending rally from an earlier match when a later tile does not match.
		mIsRallying |= hasRallying;
		
		return hasRallying;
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
	
	public override void AddIconOnTray( string iconName = "" )
	{
		base.AddIconOnTray( "icon_XYgems_attack");
	}
}
