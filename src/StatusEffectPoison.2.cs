/*
 * While active on an enemy, each counter update deals a share of the enemy's actual max HP as
 * damage of type kEmpty. Init places a status icon in the tray under this object.
 */
using UnityEngine;

public class StatusEffectPoison : StatusEffectBase {
    /// <summary>
    /// Fraction of max HP dealt per tick, so 0.05 is 5%.
    /// </summary>
    public float poisonRate = 0.05F;

    public float PoisonRate {
        get {
            return poisonRate;
        }
        set {
            poisonRate = value;
        }
    }
    public override void Init() {
        base.Init();
        AddIconOnTray();
    }

    public override void Update() {
        base.Update();
    }

    public override void UpdateCounters() {
        base.UpdateCounters();
        if (IsEffectActive(true) && enemyAssignee != null) {
            OnTickDealDamage();
        }
    }

    public override void AddIconOnTray(string iconName = "") {
        GameObject statusIcon = Instantiate(Resources.Load("Puzzle/StatusIconGroup")) as GameObject;
        if (statusIcon == null) {
            return;
        }

        StatusEffectsIconTray statusTray = GetComponentInChildren<StatusEffectsIconTray>();
        statusTray.AddToTray(statusIcon);
    }

    private void OnTickDealDamage() {
        if (enemyAssignee != null && enemyAssignee.IsAlive()) {
            // At 0.05, 1000 max HP gives 50 per tick, while 15 max HP gives 0.75, which floors to
            // 0 and is raised to 1, so each tick deals at least 1.
            int poisonDamage = Mathf.FloorToInt(PoisonRate * enemyAssignee.GetActualMaxHP());
            if (poisonDamage < 1) poisonDamage = 1;
            enemyAssignee.ReceiveDamage(new Damage(poisonDamage, false, Tile.TileType.kEmpty), false, true);
        }
    }
}
