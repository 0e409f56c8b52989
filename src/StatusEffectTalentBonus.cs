/*
 * Reads the player's talent levels once in Init and turns them into percentage boosts, which the
 * status-effect hooks then apply. Each turn it adds stat modifiers and heals, it reduces and
 * reflects incoming hits, and callers can ask it for a larger nuke damage value. Init must run
 * before any hook, because it looks up the player, the talent manager and the caster and fills the
 * boost fields that every later method reads. A reflected hit sends a projectile toward the
 * attacker, and the damage lands only when that tween completes. The effect never runs out,
 * because its turn count is set to -1.
 */
using UnityEngine;
using System.Collections.Generic;
using Holoville.HOTween;
using Holoville.HOTween.Plugins;
using Holoville.HOTween.Core;

public class StatusEffectTalentBonus : StatusEffectBase
{
	private GamePlayer player;
	private TalentManager talentManager;
	/// <summary>
	/// The boost fields hold percentages, and zero means no bonus. RetrieveStatsFromTalent fills
	/// them once, and every hook below reads them.
	/// </summary>
	private float hpBoost = 0f;
	private float attackBoost = 0f;
	private float recBoost = 0f;
	private float damageReduction = 0f;
	private float reflectDamage = 0f;
	private float healOverTurn = 0f;
	private float incNukeDamage = 0f;
	/// <summary>
	/// Applies the status to skills with #sef.
	/// This method should be registered on SkillManager.ApplyStatusEffect delegate.
	/// </summary>
	/// <param name="skillSubGroup">Skill sub group.</param>
	/// <param name="skillBase">Skill base.</param>
	/// <param name="skillData">Skill data.</param>
	public static void ApplyStatusToTypeID (MSkillSubGroup skillSubGroup, SkillBase skillBase, SkillData skillData)
	{
		// Only group-member targets apply this effect. Any other target type falls through the
		// switch, and nothing is applied.
		SkillManager.TargetType targetType = (SkillManager.TargetType)skillSubGroup.TargetTypeId;
		switch (targetType)
		{
			case SkillManager.TargetType.enumTargetTypeGroupMember:
				// Affect all players.
				skillBase.ApplyStatusEffectToGroupMember(skillData, skillSubGroup);
				break;
		}
	}
	
	override public void Init()
	{
		player = GameUtility.GetGamePlayer();
		talentManager = FindObjectOfType(typeof(TalentManager)) as TalentManager;
		this.skillCaster = GetComponent<SkillBase>();
		
		turnsLeft = -1; // infinite
		
		if (playerAssignee == null)
			playerAssignee = FindObjectOfType(typeof(PlayerController)) as PlayerController;

		// Talent values must be read before modifyAttributes and increaseHP run, because both
		// scale by the boost fields and would otherwise apply zero.
		RetrieveStatsFromTalent();

		modifyAttributes();
		increaseHP();
		
		toPlayEffectForProc = true;
	}
	
	public override void UpdateCounters()
	{
		base.UpdateCounters();
		
		if (IsEffectActive(false))
		{
			// This runs on every turn the effect is active, so the modifier additions in
			// modifyAttributes pile up turn after turn.
			modifyAttributes();

			// The heal is applied only while the assigned player is below max HP.
			if ( playerAssignee != null ) {
				if ( playerAssignee.GetCurrentHP() < playerAssignee.GetMaxHP() )
				{
					playerAssignee.ApplyHeal(HealValue ());
				}
			}
		}
	}
	
	protected void modifyAttributes()
	{
		if (playerCardAssignee != null)
		{
			// Each call adds a percentage of the actual stat to the existing modifier. For
			// example, attackBoost 10 with an actual AP of 200 adds 20 to APModifier per call.
			playerCardAssignee.APModifier = playerCardAssignee.APModifier + ( playerCardAssignee.GetActualAP() * attackBoost / 100);
			playerCardAssignee.HPModifier = playerCardAssignee.HPModifier + ( playerCardAssignee.GetActualMaxHP() * hpBoost / 100);
			playerCardAssignee.RPModifier = playerCardAssignee.RPModifier + ( playerCardAssignee.GetActualRP() * recBoost / 100);
		}
	}
	
	protected void increaseHP ()
	{
		if (playerCardAssignee != null)
		{
			// Increase HP first only at beginning on start wave.
			if (hpBoost != 0)
			{
				// Current and max HP both rise by hpBoost percent of the card's base HP, rounded
				// up. For example, 15 percent of 1000 adds 150.
				battleManager.GetPlayer().ChangeCurrentAndMaxHP( Mathf.CeilToInt(hpBoost / 100 * playerCardAssignee._baseHP));
			}
		}
	}
	
	public override int GetExtraHP(PlayerCard playerCard)
	{
		if ( playerCard ) {
			// Returns the base HP scaled by the card's HP modifier and rounded down. A null card
			// yields 0.
			return Mathf.FloorToInt(playerCard.BaseHP * playerCard.HPModifier);
		}
		return 0;
	}
	
	public override int PreProcessIncomingDamage (int damageValue, GameObject dealer)
	{
		if (IsEffectActive(true))
		{
			SkillCaster.AddToTargetProcListImmediate(this);
			EnemyController enemyDealer = dealer.GetComponent<EnemyController>();
			if (enemyDealer) {
				// reflectDamage is used directly as a multiplier here. For example, 200 damage
				// with reflectDamage 0.5 reflects 100, rounded down.
				int reflectVal = Mathf.FloorToInt(damageValue * reflectDamage);
				ReflectAttack(reflectVal, dealer);
				SkillCaster.AddToTargetProcListImmediate(this);
			}

			// Incoming damage is cut by the damageReduction percentage and rounded down. For example,
			// 200 damage with damageReduction 25 returns 150.
			return Mathf.FloorToInt( (float)damageValue * (float)(100 - damageReduction) / 100f );
		}

		// When the effect is inactive, the damage passes through unchanged.
		return damageValue;
	}

    public virtual int GetHealValue() {
	
		if (IsEffectActive(true)) {
			
			// Registers a proc with the caster only when the effect is active. Otherwise the
			// method returns 0 with no proc.
			SkillCaster.AddToTargetProcListImmediate(this);
			return HealValue();
	    }
		
		return 0;
		
	}
	
	private int HealValue()
	{
		if ( playerAssignee ) {
			// healOverTurn is a percentage of max HP, and the cast truncates. For example, 5
			// percent of 1234 gives 61.
			int healValue = (int)((healOverTurn / 100f) * playerAssignee.GetMaxHP());
			return healValue;
		}
		return 0;
	}
	
	private void ReflectAttack (int damageValue, GameObject target)
	{
		float tweenDelay = 0;
		float tweenDuration = 0.25f;
		// The caster card's element type picks the projectile prefab and is also the element of
		// the reflected Damage.
		int toPlayColorCard = ((int)skillCaster.GetComponent<PlayerCard>().Type);
		
		EvbeDor.Service.Get<SoundService>().Play("White_explosion", SoundOpt.None, "White_explosion", true, 1f, 1f, 128, tweenDelay, false);
		GameObject particleObject = Instantiate(BattlePrefabsManager.Instance._particleProjectiles[toPlayColorCard], battleManager._attackPoint.transform.position , transform.rotation ) as GameObject;					
		Vector3 targetPosition = Vector3.zero;
		Vector3 playerAttackScreenPosition =  target.transform.position;
		
		Camera enemyCamera = null;
		Camera mainCamera = null;
		
		if ( playerAssignee != null ) // Killing player requires Mob's camera to world point position.
		{
			enemyCamera = battleManager._puzzleObject.enemyCamera;
			mainCamera = Camera.main;
		}
			
		// Without the enemy camera, the target's world position is used as it is. With it, the
		// position goes through screen space, from the enemy camera to the main camera, to find
		// where the projectile should end.
		if(enemyCamera == null) targetPosition = playerAttackScreenPosition;
		else
		{
			Vector3 _position = enemyCamera.WorldToScreenPoint(playerAttackScreenPosition);
			targetPosition = mainCamera.ScreenToWorldPoint(_position);	
		}
		
		// The Damage, the projectile and the target are passed to the tween in that order.
		// OnCompleteTweenAddExplodeParticles reads them back by index 0, 1 and 2.
		HOTween.To(particleObject.transform, tweenDuration, new TweenParms()
			.Prop("position", targetPosition)
		    .Delay(tweenDelay).OnComplete(OnCompleteTweenAddExplodeParticles, new Damage(damageValue, false, skillCaster.GetComponent<PlayerCard>().Type), particleObject, target));
	}
	
	private void OnCompleteTweenAddExplodeParticles(TweenEvent data)
	{
		if( data.parms != null )
		{
			// The damage reaches the enemy only when the tween finishes, and then the projectile
			// object is destroyed.
			Damage newDamage = (data.parms as object[])[0] as Damage;
			GameObject target = (data.parms as object[])[2] as GameObject;
			EnemyController targetEnemy = target.GetComponent<EnemyController>();
			targetEnemy.ReceiveDamage(newDamage, false, true);
			Destroy((data.parms as object[])[1] as GameObject);
		}
	}
	
	public int GetNukeSkillDamage(int baseDamage) {
		// A bonus of zero or less returns the base damage untouched.
		if (incNukeDamage <= 0) {
			return baseDamage;			
		}
		else {
			// For example, a base of 400 with incNukeDamage 25 gives 400 + 100 = 500. The cast
			// truncates any fraction.
			float fNewDamage = baseDamage + ((baseDamage * (incNukeDamage / 100)));
			D.Log("[!!!] Increased Damage " + this.name + " Base Damage: " + baseDamage + " | New Damage: " + fNewDamage);
			return (int)fNewDamage;
		}
	}
	
	public override void OnStartOfWave()
	{
		// Resolves the caster if it is missing before the base wave-start handler runs.
		if (SkillCaster == null)
			skillCaster = GetComponent<SkillBase>();
		
		base.OnStartOfWave();
	}
	
	protected override void InitValidationLists ()
	{
		// Accepts all elements, the five colors and the six class types.
		listValidTargetEffectTypes = new List<SkillManager.TargetEffectType>();
		listValidTargetEffectTypes.Add(SkillManager.TargetEffectType.enumTargetEffectTypeAllElements);
		listValidTargetEffectTypes.Add(SkillManager.TargetEffectType.enumTargetEffectTypeBlue);
		listValidTargetEffectTypes.Add(SkillManager.TargetEffectType.enumTargetEffectTypeGreen);
		listValidTargetEffectTypes.Add(SkillManager.TargetEffectType.enumTargetEffectTypePurple);
		listValidTargetEffectTypes.Add(SkillManager.TargetEffectType.enumTargetEffectTypeRed);
		listValidTargetEffectTypes.Add(SkillManager.TargetEffectType.enumTargetEffectTypeYellow);
		listValidTargetEffectTypes.Add(SkillManager.TargetEffectType.enumTargetEffectTypeTypeI);
		listValidTargetEffectTypes.Add(SkillManager.TargetEffectType.enumTargetEffectTypeTypeII);
		listValidTargetEffectTypes.Add(SkillManager.TargetEffectType.enumTargetEffectTypeTypeIII);
		listValidTargetEffectTypes.Add(SkillManager.TargetEffectType.enumTargetEffectTypeTypeIV);
		listValidTargetEffectTypes.Add(SkillManager.TargetEffectType.enumTargetEffectTypeTypeV);
		listValidTargetEffectTypes.Add(SkillManager.TargetEffectType.enumTargetEffectTypeTypeVI);
	}
	
	private SkillManager.TargetEffectType ConvertClassTypeToTargetType (Unit.enumClassType classType)
	{
		// Class type values are offset by 9 to reach the matching target effect type.
		return (SkillManager.TargetEffectType)((int)classType + 9);
	}
	
	private void RetrieveStatsFromTalent()
	{
		// If the talent manager or the talent list is not ready, every boost stays zero and the
		// effect gives no bonus.
		if (talentManager.isTalentManagerInitialized)
		{
			// Updates values of current talent bonus
			if (player.GetTalents() != null)
			{
				// Keys are talent ids and values are talent levels. A level of zero or less is
				// skipped.
				foreach (KeyValuePair<int, int> talent in player.GetTalents())
				{
					int talentLevelBonus = talent.Value;
					if (talentLevelBonus > 0)
					{	
						// We get color of talent, and get the power of this colored power element to increase.
						MTalent mTalent = talentManager.GetTalent(talent.Key);
						
						// The talent's affected color is converted to a tile type, so it can be
						// compared with the assigned card's type below.
						Tile.TileType toBoostType = battleManager.
							ConvertUnitElementTypeToTileType((MUnit.enumUnitElement)mTalent.AffectedColor);

						TalentManager.TalentType talentType = talentManager.GetTalentType(talent.Key);
						// Each type's per-level value is multiplied by the level. A later talent
						// of the same type overwrites the value instead of adding to it.
						switch (talentType)
						{
							case TalentManager.TalentType.PassiveHealing:
								healOverTurn = mTalent.HealOverTurn * talentLevelBonus;
								break;
								
							// This talent type adds nothing to this effect.
							case TalentManager.TalentType.DamageReductLS:
								break;
								
							case TalentManager.TalentType.DamageReduction:
								damageReduction = mTalent.LessDamage * talentLevelBonus;
								break;
								
							case TalentManager.TalentType.ReflectDamage:
								reflectDamage = mTalent.ReflectDamage * talentLevelBonus;
								break;
								
							case TalentManager.TalentType.NukeDamageIncrease:
								incNukeDamage = (mTalent.IncreaseNukeSkillDamage * talentLevelBonus);
								break;
						}
						
						// Stat talents count only when their color matches the assigned card's
						// type. Each talent sets just one stat, checked in the order HP, then
						// attack, then recovery.
						if (talentType == TalentManager.TalentType.IncreaseStats && playerCardAssignee._type == toBoostType)
						{
							if ( mTalent.HP > 0 )
								hpBoost = mTalent.HP * talentLevelBonus;
							else if (mTalent.AttackPower > 0 )
								attackBoost = mTalent.AttackPower * talentLevelBonus;
							else if ( mTalent.Recovery > 0f )
								recBoost = mTalent.Recovery * talentLevelBonus;
						}
						
					}
				}
			}
			else
			{
				D.Log("StatusEffectTalentBonus | Unable to Get Talents Level.");
			}
		}
		else
		{
			D.Log("StatusEffectTalentBonus | Talent Manager is not initialized.");
		}
	}
}
