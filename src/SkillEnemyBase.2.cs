/*
 * Shared base for enemy skills that holds the trigger, priority, cooldown and cast settings loaded
 * from an MMobSpecialSkill and runs the common start of a cast. StartSkill skips dead enemies,
 * shows the skill popup when NeedToInterruptPlayer is set, and restarts the cooldown. After the
 * popup's 1.5-second display, OnPopupFinished hands control to the subclass, which calls
 * OnCastFinished when done. IsTriggered and CanUseSkill are overridable checks, and SortByPriority
 * orders skills by ascending Priority.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class SkillEnemyBase : SkillBase
{
	#region Members
	public SkillTrigger _triggerType;
	public int _triggerValue;

	public int _priority;
	public bool _needToInterruptPlayer;
	int _coolDown;
	int _coolDownCounter;
	/// <summary>
	/// Generic value taken from DamageBoostOthers; subclasses read it through Others and give it
	/// their own meaning.
	/// </summary>
	int _others;
	int _numberOfCast;
	
	protected MMobSpecialSkill _mobSpecialSkill;
	protected EnemyController controller;
	#endregion
	
	#region Properties
	public int NumberOfCast
	{
		get {return _numberOfCast;}
	}
	
	public int Others
	{
		get {return _others;}
	}


	/// <summary>
	/// Stays 1 until initWithMMobSpecialSkill overwrites it.
	/// </summary>
	private int _turnsToStart = 1;
	public int TurnsToStart
	{
		get { return _turnsToStart; }
		set { _turnsToStart = value; }
	}
	
	public int CoolDownCounter 
	{ 
		get { return _coolDownCounter; }
	}
	public SkillTrigger TriggerType
	{
		get { return _triggerType; }
		set { _triggerType = value; }
	}

	public int TriggerValue 
	{ 
		get { return _triggerValue; } 
		set { _triggerValue = value; } 
	}
	
	public int Priority 
	{ 
		get { return _priority; } 
		set { _priority = value; } 
	}
	
	public bool NeedToInterruptPlayer 
	{ 
		get { return _needToInterruptPlayer; } 
		set { _needToInterruptPlayer = value; } 
	}
	public EnemyController Controller
	{
		get { return controller; }
	}
	
	#endregion

	public override void Start()
	{
		controller = GetComponent<EnemyController>();
		base.Start();
	}
	
	/// <summary>
	/// Must run before a cast, because DisplayPopup reads _mobSpecialSkill to build the popup text.
	/// </summary>
	public virtual void initWithMMobSpecialSkill(MMobSpecialSkill mobSpecialSkill)
	{
		// common initialization for all skill here
		_turnsToStart = mobSpecialSkill.TurnStart;
		_coolDown = mobSpecialSkill.Cooldown;
		_priority = mobSpecialSkill.Priority;
		
		_others = mobSpecialSkill.DamageBoostOthers;
		_numberOfCast = mobSpecialSkill.NumberOfCast;
		
		_mobSpecialSkill = mobSpecialSkill;
	}
	
	public override void Update()
	{
		base.Update();
	}
	
	public override void StartSkill()
	{
		// A missing controller does not block the cast; only a present controller that reports
		// dead does.
		if (controller && controller.IsDead())
		{
			return;
		}

		base.StartSkill();

		if (NeedToInterruptPlayer)
		{
			StartCoroutine(DisplayPopup());
		}
		
		// Each cast that passes the death check restarts the counter at the full cooldown, and
		// updateCooldown counts it down.
		_coolDownCounter = _coolDown;
	}
	
	/// <summary>
	/// Displays the enemy skill popup.
	/// </summary>
	/// <returns>
	/// The popup.
	/// </returns>
	private IEnumerator DisplayPopup()
	{
		EvbeDor.Service.Get<SoundService>().Play("SFX111_Enemy_Skill_trigger");
		
		DisplayEffectsOnEnemy();
		
		puzzle._enemySkillPopup.SetActive(true);
		
		UILabel skillDescription = puzzle._enemySkillPopup.GetComponentInChildren<UILabel>();
		// The popup text comes from a localisation key built from the mob skill id.
		skillDescription.text = Text.Get("ESN_" + _mobSpecialSkill.MobSpecialId);

		yield return new WaitForSeconds(1.5f);
		puzzle._enemySkillPopup.SetActive(false);
		
		// Subclasses run their effect from this hook, so a skill without NeedToInterruptPlayer
		// never reaches OnPopupFinished.
		OnPopupFinished();
		
		yield break;
	}
	
	private void DisplayEffectsOnEnemy()
	{
		EnemyController ec = GetComponent<EnemyController>();
		if (ec != null)
		{
			// Display Particle Effect on enemy
			GameObject effectObj = (GameObject)Instantiate(BattlePrefabsManager.Instance._particlePlayerGenericSkill[1], ec.transform.position, ec.transform.rotation);
			var originalSize = effectObj.transform.localScale;
			// Setting parent keeps the world transform, so the local scale is restored afterwards;
			// the effect sits 100 units below the enemy's origin.
			effectObj.transform.parent = ec.transform;
			effectObj.transform.localPosition = Vector3.zero + new Vector3(0.0f, -100.0f, 0.0f);
			effectObj.transform.localScale = originalSize;
		}
	}
	
	protected virtual void OnPopupFinished()
	{
	}
	
	protected void OnCastFinished()
	{
		puzzle.TransitionPopEnemySpecialSkills();
	}
	
	public virtual bool IsTriggered()
	{
		return false;
	}
	
	protected override void ApplySkill()
	{
		
	}
	
	public void updateCooldown()
	{
		// Stops at zero, so extra calls leave a finished cooldown at 0.
		if(_coolDownCounter > 0)
		{
			--_coolDownCounter;
		}
	}
	
	public virtual bool CanUseSkill()
	{
		// true by default
		return true;
	}
}

/// <summary>
/// Ascending order: a lower Priority value sorts first, and equal values compare as equal.
/// </summary>
class SortByPriority : IComparer<SkillEnemyBase>
{
	public int Compare(SkillEnemyBase lhs, SkillEnemyBase rhs)
	{
		if (lhs.Priority < rhs.Priority)
		{
			return -1;
		}
		else if (lhs.Priority > rhs.Priority)
		{
			return 1;
		}
		
		return 0;
	}
}
