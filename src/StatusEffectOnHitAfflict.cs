/*
 * Gives the holder's hits a chance to stun or poison the enemy they strike, as set by the public
 * fields. Each registered hit on a living enemy rolls once against AfflictRate. On success it adds
 * a fresh StatusEffectStun or StatusEffectPoison component to the enemy, lasting
 * StatusEffectDuration turns.
 */
using UnityEngine;

public class StatusEffectOnHitAfflict : StatusEffectBase
{
	public enum Type
	{
		Stun,
		Poison
	}

	public Type AfflictType;
	public float AfflictRate = 1; // Float between [0 - 1] representing a percent chance
	public int StatusEffectDuration = 5; // How many turns the status effect lasts
	public float PoisonRate = 0.05f; // Percentage of poison dotted every turn

	public override void Init()
	{
		base.Init();

		// Do nothing
	}

	public override void Update()
	{
	    base.Update();
		// Does nothing
	}

	public override void OnRegisterDamageToMob(EnemyController target, PlayerCard dealer, Damage damage)
	{
		// Random range returns an int when passed in int values, so cast to float so we don't truncate a float before comparing them, making this a 0% chance function
		if (target.IsAlive())
		{
			float roll = UnityEngine.Random.Range(0.0f, 1f);

			if (roll < AfflictRate)
			{
				switch (AfflictType)
				{
					case Type.Stun:
						// AddComponent adds a new component on every success, so repeated hits can
						// stack several stuns or poisons on one enemy.
						StatusEffectStun stun = target.gameObject.AddComponent<StatusEffectStun>();
						stun.TurnsLeft = StatusEffectDuration;
						break;
					case Type.Poison:
						StatusEffectPoison poison = target.gameObject.AddComponent<StatusEffectPoison>();
						poison.TurnsLeft = StatusEffectDuration;
						// The poison takes this effect's PoisonRate, a fraction of the enemy's max
						// HP dealt each turn.
						poison.PoisonRate = PoisonRate;
						break;
				}
			}
		}
	}
}
