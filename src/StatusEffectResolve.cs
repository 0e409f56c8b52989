/*
 * Stops a killing blow while the player still has at least HPLeftToBeActive of their health, so
 * they are left at 1 HP. Init sets turnsLeft to -1.
 */
using UnityEngine;

public class StatusEffectResolve : StatusEffectBase
{
		public float HPLeftToBeActive = 0.5f;

		public StatusEffectResolve ()
		{
		}

		public override void Init ()
		{
				base.Init ();
				turnsLeft = -1;
		}

		public override void Update ()
		{

		}

		public override int PreProcessIncomingDamage (int baseDamage, GameObject dealer)
		{
				if (!IsEffectActive (true)) {
						return base.PreProcessIncomingDamage (baseDamage, dealer);
				}
	
				int damage = baseDamage;
		
				if (playerAssignee == null) {
						return damage;
				}
		
				if (playerAssignee.GetHPPercentage () < HPLeftToBeActive) {
						return damage;
				}
		
				// lower hp percentage left then damage is overlimit
				if (baseDamage >= playerAssignee.GetCurrentHP ()) {
						return playerAssignee.GetCurrentHP () - 1;
				}
		
				return damage;
		}
}
