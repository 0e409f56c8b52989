/*
 * Base for enemy skills. It loads trigger, priority and cooldown data from an MMobSpecialSkill and
 * runs the shared cast start. StartSkill does nothing for a dead enemy. Otherwise it can run a
 * coroutine that plays a sound, spawns a particle on the enemy and shows a localized popup for 1.5
 * seconds. The coroutine then calls OnPopupFinished, the hook subclasses act in; OnCastFinished
 * hands control back to the puzzle. SortByPriority orders skills by ascending Priority.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using EvbeDor;

public class SkillEnemyBase : SkillBase
{
	public SkillTrigger _triggerType;
	public int _triggerValue;
	public int _priority;
	public bool _needToInterruptPlayer;

	int _coolDown;
	int _coolDownCounter;
	int _others;
	protected MMobSpecialSkill _mobSpecialSkill;
	int _numberOfCast;
	/// <summary>
	/// Starts at 1 until initWithMMobSpecialSkill copies TurnStart.
	/// </summary>
	int _turnsToStart = 1;

	protected EnemyController controller;

	public int NumberOfCast
	{
		get{return _numberOfCast;}
	}
	public int Others
	{
		get{return _others;}
	}
	public int TurnsToStart
	{
		get{return _turnsToStart;}
		set{_turnsToStart = value;}
	}
	public int CoolDownCounter
	{
		get{return _coolDownCounter;}
	}

	public SkillTrigger TriggerType
	{
		get{return _triggerType;}
		set{_triggerType = value;}
	}

	public int TriggerValue
	{
		get{return _triggerValue;}
		set{_triggerValue = value;}
	}

	public int Priority
	{
		get{return _priority;}
		set{_priority = value;}
	}

	public bool NeedToInterruptPlayer
	{
		get{return _needToInterruptPlayer;}
		set{_needToInterruptPlayer = value;}
	}

	public EnemyController Controller
	{
		get{return controller;}
	}
	
	public override void Start ()
	{
		controller = GetComponent<EnemyController>();
		base.Start ();
	}

	public virtual void initWithMMobSpecialSkill(MMobSpecialSkill mobSpecialSkill)
	{
		// A null argument leaves every field at its current value.
		if(mobSpecialSkill == null)
		{
			D.Warn("mobSpecialSkill is null.");
			return;
		}

		_turnsToStart = mobSpecialSkill.TurnStart;
		_coolDown = mobSpecialSkill.Cooldown;
		_priority = mobSpecialSkill.Priority;
		// DamageBoostOthers is kept as a general value; subclasses read it through Others.
		_others = mobSpecialSkill.DamageBoostOthers;
		_numberOfCast = mobSpecialSkill.NumberOfCast;
		_mobSpecialSkill = mobSpecialSkill;
	}

	public override void Update ()
	{
		base.Update ();
	}

	public override void StartSkill ()
	{
		if(controller && controller.IsDead())
			return;
		
		base.StartSkill ();

		// Without the interrupt flag, this class never calls OnPopupFinished.
		if(NeedToInterruptPlayer)
			StartCoroutine(DisplayPopup());

		// Example: cooldown 3 sets the counter to 3. Three updateCooldown calls bring it to 0, and
		// further calls leave it at 0.
		_coolDownCounter = _coolDown;
	}

	IEnumerator DisplayPopup()
	{
		Service.Get<SoundService>().Play("SFX111_Enemy_Skill_trigger");

		DisplayEffectsOnEnemy();

		// When the popup, puzzle or skill data is missing, nothing waits and OnPopupFinished runs
		// at once.
		if(null != puzzle && null != puzzle._enemySkillPopup && null != _mobSpecialSkill)
		{
			puzzle._enemySkillPopup.SetActive(true);
			UILabel skillDescription = puzzle._enemySkillPopup.GetComponentInChildren<UILabel>();
			if(null != skillDescription)
			{
				// The text key is "ESN_" followed by the mob special skill id.
				skillDescription.text = Text.Get("ESN_" + _mobSpecialSkill.MobSpecialId, TextSubjectVerbAgreement.SINGULAR);
			}
			yield return new WaitForSeconds(1.5f);
			puzzle._enemySkillPopup.SetActive(false);
		}

		OnPopupFinished();
	}

	void DisplayEffectsOnEnemy()
	{
		//Grab references to the enemy
		EnemyController enemyController = gameObject.GetComponent<EnemyController>();
		
		if(enemyController != null)
		{
			//Particle Effect
			GameObject skillEffect = GameObject.Instantiate(BattlePrefabsManager.Instance._particlePlayerGenericSkill[1], enemyController.transform.position, enemyController.transform.rotation) as GameObject;
			
			// Reparenting keeps the world transform and so changes localScale; the saved local
			// scale is set back after the move.
			Vector3 oldScale = skillEffect.transform.localScale;
			
			skillEffect.transform.parent = enemyController.transform;
			skillEffect.transform.localPosition = Vector3.zero;
			skillEffect.transform.localPosition += new Vector3(0,-100,0); //Adjust position from health (HARDCODED)
			skillEffect.transform.localScale = oldScale;
		}
	}

	protected virtual void OnPopupFinished()
	{
	}

	protected virtual void OnCastFinished()
	{
		if( null != puzzle)
		{
			puzzle.TransitionPopEnemySpecialSkills();
		}
	}

	public virtual bool IsTriggered()
	{
		return false;
	}
	
	protected override void ApplySkill ()
	{
	}

	public void updateCooldown()
	{
		if(_coolDownCounter > 0)
			_coolDownCounter -= 1;
	}

	public virtual bool CanUseSkill()
	{
		return true;
	}
}

class SortByPriority: IComparer<SkillEnemyBase>{
	/// <summary>
	/// Lower Priority sorts first; equal priorities compare as 0.
	/// </summary>
	public int Compare(SkillEnemyBase lhs, SkillEnemyBase rhs){
		if(lhs.Priority < rhs.Priority){
			return -1;
		}else if(lhs.Priority > rhs.Priority){
			return 1;
		}else{
			return 0;
		}
	}
}
