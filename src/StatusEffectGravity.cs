/*
 * Deals damage equal to a percentage of each living enemy's current HP across the current wave.
 * Init fires it once unless the caster is a leader skill, and OnStartOfWave and OnStartOfTurn fire
 * it again after a 0.2 second coroutine delay. An effect whose TurnsLeft is not -1 detaches itself
 * after one firing, so only -1 keeps it attached for later waves and turns.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class StatusEffectGravity : StatusEffectBase {

	/// <summary>
	/// Only the all-enemies target type is handled, and the caster's components decide whether the
	/// effect lands on a player card or on the board.
	/// </summary>
	public static void ApplyStatusToTypeID(MSkillSubGroup skillSubGroup, SkillBase skillBase, SkillData skillData)
	{
		SkillManager.TargetType targetTypeID = (SkillManager.TargetType) skillSubGroup.TargetTypeId;
		
		PlayerCard playerCard = null;
		SkillHeroCastGeneric skillHeroCasters = null;
		
		switch(targetTypeID)
		{
		case SkillManager.TargetType.enumTargetTypeAllEnemies:
			playerCard = skillBase.gameObject.GetComponent<PlayerCard>();
			skillHeroCasters = skillBase.gameObject.GetComponent<SkillHeroCastGeneric>();
			
			if(playerCard != null)
			{
				skillBase.ApplyStatusEffectToPlayer(skillData, skillSubGroup, playerCard);
			}
			else if(skillHeroCasters != null)
			{
				skillBase.ApplyStatusEffectToBoard(skillData, skillSubGroup);
			}
			else
			{
				//do nothing, the enemy is just starting to cast the skill and still have no game object assigned
			}
			
			break;
		}
	}
	
	public override void Init () 
	{
		base.Init();

		// A zero turn count is raised to 1 before the activity check below.
		if(turnsLeft == 0)
		{
			turnsLeft = 1;
		}

		if (IsEffectActive(true) && !skillCaster.isLeaderSkill()) 
		{
			ActivateGravity();
		} 
	}

	public void ActivateGravity()
	{
		// With no player card and no puzzle assignee nothing is damaged, but the detach check
		// below still runs.
		if (playerCardAssignee != null || puzzleAssignee != null)
		{
			foreach(EnemyController enemy in battleManager._puzzleObject.waveManager.CurrentWave)
			{
				if(enemy)
				{
					if (enemy.IsAlive())
					{
						int targetHP = enemy._HP;
						// The result truncates toward zero: 850 HP at 20 percent gives 170, while
						// 3 HP at 20 percent gives 0.
						int peffectDamage = (int)(((float)targetHP * (float)hpPercentage) / 100);
        				// This also turns a negative result into 0.
        				if (peffectDamage < 1)
            				peffectDamage = 0;
						
						Damage dmg = new Damage(peffectDamage);
						dmg.Type = Tile.TileType.kEmpty;
						enemy.ReceiveDamage(dmg, true, true);
						
						// This is registered once for each living enemy that is hit.
						SkillCaster.AddToTargetProcListImmediate(this);
					}
				}
        	}
		}

        if (TurnsLeft != -1)
        {
            DetachStatusEffect();
        }
	}

	public override void Update () 
	{
	}
	
	protected override void InitValidationLists()
	{
		StatusEffectBase.listValidTargetEffectTypes = new List<SkillManager.TargetEffectType>(); 
		StatusEffectBase.listValidTargetEffectTypes.Add(SkillManager.TargetEffectType.enumTargetEffectTypeAllElements);
		StatusEffectBase.listValidTargetEffectTypes.Add(SkillManager.TargetEffectType.enumTargetEffectTypeBlue);
		StatusEffectBase.listValidTargetEffectTypes.Add(SkillManager.TargetEffectType.enumTargetEffectTypeGreen);
		StatusEffectBase.listValidTargetEffectTypes.Add(SkillManager.TargetEffectType.enumTargetEffectTypePurple);
		StatusEffectBase.listValidTargetEffectTypes.Add(SkillManager.TargetEffectType.enumTargetEffectTypeRed);
		StatusEffectBase.listValidTargetEffectTypes.Add(SkillManager.TargetEffectType.enumTargetEffectTypeYellow);
	}

	public override void OnStartOfWave()
	{
		base.OnStartOfWave();
		if(IsEffectActive(true))
			StartCoroutine(SetDelayBeforeGravity(0.2f));

	}

	public override void OnStartOfTurn()
	{
		base.OnStartOfTurn();
		if(IsEffectActive(true))
			StartCoroutine(SetDelayBeforeGravity(0.2f));

	}

	IEnumerator SetDelayBeforeGravity(float delay)
	{
		yield return new WaitForSeconds(delay);
		ActivateGravity();
	}

	public override void AddIconOnTray (string iconName = "")
	{
		base.AddIconOnTray ("icon_reduce_HP");
	}
}
