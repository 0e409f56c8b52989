/*
 * While active, cuts incoming damage to DamageReduction times the base, with chance Probability,
 * rounding down and logging the roll.
 */
using UnityEngine;

public class StatusEffectReduceDamage : StatusEffectBase
{
	public float DamageReduction = 0.5f; 
	public float Probability = 1;
	
	public StatusEffectReduceDamage():base()
	{
		
	}
	
	public override void Init()
	{
		base.Init ();	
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
		float dieRoll = Random.Range(0f, 1f);
		
		if(dieRoll < Probability)
		{
			// For example, 0.5 * 7 = 3.5 floors to 3.
			damageValue = Mathf.FloorToInt(DamageReduction * baseDamage);			
		}
		
		D.Log (string.Format("ReduceDamage: Roll was {0}, damage from {1} is now {2}", dieRoll, baseDamage, damageValue));	
		
		return damageValue;					
	}	
}
