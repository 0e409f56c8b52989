/*
 * Stuns an enemy: while the effect is active, each counter update sets DisableTurns on the
 * assigned enemy. The icon is added in Init, and the per-frame Update is empty.
 */
using UnityEngine;

public class StatusEffectStun : StatusEffectBase
{
		public StatusEffectStun ()
		{
		}

		public override void Init ()
		{
				base.Init ();
				AddIconOnTray ();
		}

		public override void Update ()
		{

		}
	
		public override void UpdateCounters ()
		{
				base.UpdateCounters ();

				if (IsEffectActive (true) && enemyAssignee != null) {
						enemyAssignee.DisableTurns = true;
				}
		}
}
