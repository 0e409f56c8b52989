/*
 * Fires part of the damage a player takes back at the attacking enemy as a projectile. Init turns
 * the `others` percentage into a fraction and, for an active player-assigned effect, registers
 * with the caster. When the attacker has an EnemyController, PreProcessIncomingDamage works out
 * the reflected amount, may flag a boss-kill achievement, launches the projectile and reports the
 * proc. The projectile's tween then applies the damage to that enemy and destroys itself, and the
 * player's incoming damage is left unchanged.
 */
using UnityEngine;
using System.Collections.Generic;
using Holoville.HOTween;

public class StatusEffectReflect: StatusEffectBase
{
		private float reflectPercentage;

		public StatusEffectReflect ()
		{
		}
	
		public float ReflectPercentage {
				get {
						return reflectPercentage;
				}
				set {
						reflectPercentage = value;
				}
		}

		public static void ApplyStatusToTypeID (MSkillSubGroup skillSubGroup, SkillBase skillBase, SkillData skillData)
		{
				SkillManager.TargetType targetType = (SkillManager.TargetType)skillSubGroup.TargetTypeId;
			
				switch (targetType) {
						case SkillManager.TargetType.enumTargetTypeGroupMember:
								skillBase.ApplyStatusEffectToPlayerController (skillData, skillSubGroup);
								break;
				}
		}

		public override void Init ()
		{
				base.Init ();
				
				// `others` is read as a whole percentage, so 30 gives 0.3.
				reflectPercentage = others / 100f;
				
				// Only an active effect on a player joins the caster's target list.
				if (IsEffectActive (false) && playerAssignee) {
						SkillCaster.AddToTargetList (this);
				}
		}

		public override int PreProcessIncomingDamage (int damageValue, GameObject dealer)
		{
				if (IsEffectActive (true)) {
						EnemyController ec = dealer.GetComponent <EnemyController> ();
						if (ec) {
								// Rounds down, so 45 incoming damage at 0.3 reflects
								// FloorToInt(13.5) = 13.
								int temp = Mathf.FloorToInt (damageValue * reflectPercentage);
								bool isBossDead = ec.TestDamage (temp);

								// The achievement flag is set only when the attacker is a boss and
								// TestDamage reports it would die.
								if (ec.isBoss) {
										if (isBossDead) {
												BattleAchievementTracker.Instance.SkillKilledBoss = true;
										}			
								}
			
								ReflectAttack (temp, dealer);
								SkillCaster.AddToTargetProcListImmediate (this);
						}
				}

				// Reflection never reduces what the player takes; the full incoming value is
				// passed on.
				return damageValue;
		}
		
		void ReflectAttack (int damageValue, GameObject target)
		{
				float delay = 0.0f;
				float nexDuration = 0.25f;
				int playerType = (int)skillCaster.GetComponent <PlayerCard> ().Type;
				EvbeDor.Service.Get<SoundService> ().Play ("White_explosion", SoundOpt.None, "White_explosion", true, 1.0F, 1.0F, 128, delay);

				// The caster card's type, cast to int, indexes the projectile prefab array, and
				// the projectile spawns at the battle manager's attack point.
				GameObject nexObj = Instantiate (BattlePrefabsManager.Instance._particleProjectiles [playerType], battleManager._attackPoint.transform.position, transform.rotation) as GameObject;
				
				Vector3 colliderTarget = Vector3.zero;
				Vector3 initialPosition = target.transform.position;
				
				Camera cmPos = null;
				
				Camera cmTarget = null;
				
				// For a player assignee, the enemy's position is mapped from the enemy camera's
				// screen space into the main camera's world space, so the projectile flies to
				// where the enemy appears on screen; otherwise the raw world position is used.
				if (playerAssignee != null) {
						cmPos = battleManager._puzzleObject.enemyCamera;
						cmTarget = Camera.main;
				}
				
				if (cmPos == null) {
						colliderTarget = initialPosition;
				}
				else {
						Vector3 position = cmPos.WorldToScreenPoint (initialPosition);
						colliderTarget = cmTarget.ScreenToWorldPoint (position);
				}
				
				
				// The parameter array holds the Damage, the projectile and the target at indexes
				// 0, 1 and 2, and OnCompleteTweenAddExplodeParticles reads them back in that
				// order.
				HOTween.To (nexObj.transform, nexDuration, new TweenParms ().Prop ("position", colliderTarget).Delay (delay).OnComplete (OnCompleteTweenAddExplodeParticles, new object[] { new Damage (damageValue, false, skillCaster.GetComponent <PlayerCard> ().Type), nexObj, target }));
		}

		/// <summary>
		/// Depends on the array layout built in ReflectAttack; changing either side alone breaks
		/// the casts.
		/// </summary>
		void OnCompleteTweenAddExplodeParticles (TweenEvent data)
		{				
				if (data.parms != null) {
						Damage damage = ((object[])data.parms) [0] as Damage;
						GameObject enemyGO = ((object[])data.parms) [2] as GameObject ;
						EnemyController ec = enemyGO.GetComponent<EnemyController>();
						ec.ReceiveDamage (damage, false, true);					
						Destroy (((object[])data.parms) [1] as GameObject);
				}
		}

		/// <summary>
		/// Accepts the all-elements target effect and each single colour.
		/// </summary>
		protected	override void InitValidationLists ()
		{
				listValidTargetEffectTypes = new List<SkillManager.TargetEffectType> ();
				
				listValidTargetEffectTypes.Add (SkillManager.TargetEffectType.enumTargetEffectTypeAllElements);
				listValidTargetEffectTypes.Add (SkillManager.TargetEffectType.enumTargetEffectTypeBlue);
				listValidTargetEffectTypes.Add (SkillManager.TargetEffectType.enumTargetEffectTypeGreen);
				listValidTargetEffectTypes.Add (SkillManager.TargetEffectType.enumTargetEffectTypePurple);
				listValidTargetEffectTypes.Add (SkillManager.TargetEffectType.enumTargetEffectTypeRed);
				listValidTargetEffectTypes.Add (SkillManager.TargetEffectType.enumTargetEffectTypeYellow);
		}

		/// <summary>
		/// Ignores its argument and always shows the "reflect_damage" icon.
		/// </summary>
		public override void AddIconOnTray (string iconName = "")
		{
				base.AddIconOnTray ("reflect_damage");
		}
}
