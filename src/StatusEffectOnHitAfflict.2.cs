/*
 * On each registered hit against a living enemy, rolls against AfflictRate and attaches a new stun
 * or poison component to that enemy lasting StatusEffectDuration turns.
 */
using UnityEngine;

public class StatusEffectOnHitAfflict : StatusEffectBase {
    public enum Type {
        Stun,
        Poison
    }

    public Type AfflictType;
    public float AfflictRate = 1.0f;
    public int StatusEffectDuration = 5;

    public float PoisonRate = 0.05f;     // percentage of mob's max hp that poison deals per turn

    public override void Init() {
        base.Init();
    }

    public override void Update() {
        base.Update();
    }

    public override void OnRegisterDamageToMob(EnemyController target, PlayerCard dealer, Damage damage) {
        if (target.IsAlive()) {
            // An AfflictRate of 0.25 afflicts about a quarter of hits; each success adds another
            // component rather than refreshing an existing one.
            float roll = UnityEngine.Random.Range(0f, 1f);
            if (roll < AfflictRate) {
                switch (AfflictType) {
                case Type.Stun:
                    StatusEffectStun s = target.gameObject.AddComponent<StatusEffectStun>();
                    s.TurnsLeft = StatusEffectDuration;
                    break;
                case Type.Poison:
                    StatusEffectPoison p = target.gameObject.AddComponent<StatusEffectPoison>();
                    p.TurnsLeft = StatusEffectDuration;
                    p.PoisonRate = PoisonRate;
                    break;
                default:
                    break;
                }
            }
        }
    }
}
