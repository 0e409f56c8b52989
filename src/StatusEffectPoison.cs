/*
 * Deals damage over time to the enemy it sits on. On every counter update while active, the enemy
 * takes PoisonRate of its actual max HP as damage, at least 1 HP, with an empty tile type. The
 * PoisonRate property wraps the public poisonRate field, so callers can set the rate after adding
 * the component.
 */
using UnityEngine;

public class StatusEffectPoison : StatusEffectBase {

    public float poisonRate = 0.05f;

	public float PoisonRate
	{
		get { return poisonRate; }
		set { poisonRate = value; }
	}

    public override void Init()
    {
        base.Init();
        AddIconOnTray();
    }

    public override void Update()
    {
        base.Update();
    }

    public override void UpdateCounters()
    {
        base.UpdateCounters();

        if (IsEffectActive() && enemyAssignee != null)
        {
			OnTickDealDamage();
        }
    }

    public override void AddIconOnTray(string iconName = "")
    {
        // The icon comes from the Puzzle/StatusIconGroup resource and is placed in the tray found
        // among the host's children.
        GameObject prefab = Resources.Load("Puzzle/StatusIconGroup") as GameObject;
        GameObject iconGroup = GameObject.Instantiate(prefab) as GameObject;
        if (iconGroup == null)
        {
            return;
        }

        StatusEffectsIconTray iconTray = GetComponentInChildren<StatusEffectsIconTray>();
        iconTray.AddToTray(iconGroup);
    }

	private void OnTickDealDamage()
	{
		if (enemyAssignee != null && enemyAssignee.IsAlive())
		{
			// Example: rate 0.05 on max HP 90 gives FloorToInt(4.5) = 4; on max HP 10 it gives 0,
			// which is raised to 1.
			int amount = Mathf.FloorToInt(PoisonRate * enemyAssignee.GetActualMaxHP());
			if (amount < 1)
			{
                amount = 1;
			}
			enemyAssignee.ReceiveDamage(new Damage(amount, false, Tile.TileType.kEmpty), false, true);
		}
	}
}
