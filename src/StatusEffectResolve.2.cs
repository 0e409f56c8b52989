using UnityEngine;

/// <summary>
/// Lets a hit that would kill leave the player at 1 HP, but only while HP is at or above
/// HPLeftToBeActive.
/// </summary>
public class StatusEffectResolve : StatusEffectBase
{
	public float HPLeftToBeActive = 0.5f;
	public StatusEffectResolve():base()
	{
		
	}
	
	public override void Init()
	{
		base.Init();
		// -1 turns keeps the effect from expiring by turn count.
		turnsLeft = -1;
	}
	
	
	public override void Update()
	{
		
	}
	
	public override int PreProcessIncomingDamage (int baseDamage, GameObject dealer)
	{
		if(!IsEffectActive(true))
		{
			return base.PreProcessIncomingDamage(baseDamage, dealer);
		}
		
		int damageValue = baseDamage;
		if(playerAssignee == null ) return damageValue;
		
		if(playerAssignee.GetHPPercentage() < HPLeftToBeActive ) return damageValue;
			
		// A hit equal to or above the current HP is cut so that 1 HP is left.
		if(baseDamage >= playerAssignee.GetCurrentHP())
			return playerAssignee.GetCurrentHP() - 1;
		
		return damageValue;
		
	}
}
