/*
 * While active, each incoming hit rolls once against Probability; on success the damage is scaled
 * to DamageReduction of its value and floored, so 0.5 turns 75 damage into 37.
 */
using UnityEngine;

public class StatusEffectReduceDamage : StatusEffectBase
{
    public float DamageReduction = 0.5f; // The percentage of the original damage left at
    public float Probability = 1f;

    public override void Init()
    {
      base.Init();
    }

    public override void Update()
    {

    }

    public override int PreProcessIncomingDamage(int baseDamage, GameObject dealer)
    {
      if (!IsEffectActive())
      {
        // An inactive effect hands the damage to the base processing.
        return base.PreProcessIncomingDamage(baseDamage, dealer);
      }

      int damage = baseDamage;

      float roll = UnityEngine.Random.Range(0f, 1f);

      if (roll < Probability)
      {
        damage = Mathf.FloorToInt(DamageReduction * baseDamage);
      }

      D.Log.Invoke(string.Format("ReduceDamage: Roll was {0}, damage from {1} is now {2}", roll, baseDamage, damage));

      return damage;
    }
}
