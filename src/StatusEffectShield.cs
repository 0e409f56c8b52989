/*
 * Colour shield placed on an enemy. A hit whose tile type matches ShieldColor deals exactly 1
 * damage and uses one charge, and the effect detaches when no charges are left. All setup runs in
 * InitWithMobSkill, not Init. On each counter update the effect adds stat modifiers to the enemy,
 * and it shows a tinted icon whose label counts the charges left.
 */
using UnityEngine;

public class StatusEffectShield : StatusEffectIncreaseStats
{
		public Tile.TileType ShieldColor;
		public int ShieldAmount;
		public int AttackBoost;

		/// <summary>
		/// DetachStatusEffect uses this reference without a null check, so it must be set before
		/// the shield can break.
		/// </summary>
		SkillEnemyShield _skillEnemyCaster;

		public int CurrentShieldLeft; // must not resets, reset set at initwithmobskill

		public StatusEffectShield ()
		{
		}

		public SkillEnemyShield SkillEnemyCaster {
				get {
						return _skillEnemyCaster;
				}
				set {
						_skillEnemyCaster = value;
				}
		}

		public override void Init ()
		{
				// must not use init, init with mob skill method is initalized after init in spawn pattern method
		}

		/// <summary>
		/// With NumberOfCast 3, three matching hits deal 1 damage each, and the third detaches the
		/// shield. AddIconOnTray runs last so its label shows the full count.
		/// </summary>
		public void InitWithMobSkill (MMobSpecialSkill skillInfo, Tile.TileType shieldType)
		{
				TurnsLeft = -1;

				base.attackPercentage = skillInfo.DamageBoostOthers;
				base.skillChancePercentage = (int)100f;

				ShieldAmount = skillInfo.NumberOfCast ;
				ShieldColor = shieldType;

				CurrentShieldLeft = ShieldAmount;

				AddIconOnTray ();
		}
		
		public override void Update ()
		{
				base.Update ();
		}
		
		/// <summary>
		/// Same rule as PreProcessIncomingDamage, but it does not use up a charge.
		/// </summary>
		public override int PreProcessIncomingDamageTest (int baseDamage, Tile.TileType sourceType)
		{
				if (!IsEffectActive (true)) {
						return base.PreProcessIncomingDamageTest (baseDamage, sourceType);
				}
				if (sourceType != ShieldColor) {
						return baseDamage;
				}
		
				return 1;
		}
	
		public override int PreProcessIncomingDamage (int baseDamage, Tile.TileType sourceType)
		{
				if (!IsEffectActive (true)) {
						return base.PreProcessIncomingDamage (baseDamage, sourceType);
				}
				if (sourceType != ShieldColor) {
						return baseDamage;
				}
		
				// decrease turn count every attack
				CurrentShieldLeft--;
		
				if (turnsLabel) {
						turnsLabel.text = CurrentShieldLeft.ToString ();
				}
		
				if (CurrentShieldLeft <= 0) {
						DetachStatusEffect ();
				}
		
				return 1;
		}

		public override void UpdateCounters ()
		{
				// Adds to the enemy's modifiers on every call instead of setting them, and the
				// base UpdateCounters is not called; for example, attackPercentage 20 adds 0.2
				// each time.
				if (enemyAssignee != null) {
						enemyAssignee.APModifier += attackPercentage / 100f;
						enemyAssignee.DefenseModifier += defensePercentage / 100f;
						enemyAssignee.HPModifier += hpPercentage / 100f;
				}
		}

		public override void AddIconOnTray (string iconName = "")
		{
				// The iconName argument is not used; the colour-shield prefab is always loaded.
				statusIcon = Instantiate (Resources.Load ("Puzzle/StatusIconColorShield")) as GameObject;
		
				if (statusIcon == null) {
						D.Log ("icon not found");
						return;
				}
		
				StatusEffectsIconTray [] trays = GetComponentsInChildren <StatusEffectsIconTray> (true);
		
				// Only the first tray found receives the icon.
				foreach (StatusEffectsIconTray tray in trays) {
						tray.AddToTray (statusIcon);
						break;
				}
		
				turnsLabel = statusIcon.GetComponentInChildren<UILabel> ();
				if (turnsLabel) {
						turnsLabel.text = CurrentShieldLeft.ToString ();
				}
		
				UISprite [] sprites = statusIcon.GetComponentsInChildren <UISprite> (true);
				// Only the first sprite is tinted, and a tile type not listed leaves its colour
				// unchanged.
				foreach (UISprite temp in sprites) {
						switch (ShieldColor) {
								case Tile.TileType.kRed:
										temp.color = Color.red;
										break;
								case Tile.TileType.kBlue:
										temp.color = Color.blue;
										break;
								case Tile.TileType.kGreen:
										temp.color = Color.green;
										break;
								case Tile.TileType.kYellow:
										temp.color = Color.yellow;
										break;
								case Tile.TileType.kPurple:
										temp.color = Color.magenta;
										break;
						}
				
						break;
				}
		}
	
		public override void DetachStatusEffect ()
		{
				// Clears the caster skill's reference to this shield before the base detach runs.
				SkillEnemyCaster.ShieldStatusEffect = null;
				base.DetachStatusEffect ();
		}
}
