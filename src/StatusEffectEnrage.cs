/*
 * Enrages an enemy: InitWithMobSkill copies the attack boost from the mob skill and, while the
 * enemy's HP is below the trigger, applies it and shows the icon. UpdateCounters then reapplies it
 * on each call, or detaches once either check fails. Init is overridden with an empty body, so the
 * inherited card check never runs here.
 */
using UnityEngine;

public class StatusEffectEnrage : StatusEffectIncreaseStats
{
	int hpTrigger;

	public SkillEnemyEnrage SkillEnemyCaster { get ; set ;}

	public override void Init()
	{

	}

	public void InitWithMobSkill(MMobSpecialSkill skillInfo)
	{
		SkillEnemyCaster = null;
		TurnsLeft = -1;
		attackPercentage = skillInfo.DamageBoostOthers;
		skillChancePercentage = 100;
		hpTrigger = skillInfo.NumberOfCast;

		if( IsEffectActive(false) && isHPConditionMet() )
		{
			modifyAttributes();
			AddIconOnTray();
		}
	}

	public override void Update ()
	{
		base.Update ();
	}

	public override void UpdateCounters ()
	{
		if( IsEffectActive(false) && isHPConditionMet() )
		{
			modifyAttributes();
		}
		else
		{
			DetachStatusEffect();
		}
	}

	public override void DetachStatusEffect ()
	{
		SkillEnemyCaster.EnrageStatusEffect = null;
		base.DetachStatusEffect ();
	}

	bool isHPConditionMet()
	{
		// The test is strict: an HPPercent() of 0.25 against an hpTrigger of 30 gives 25 < 30, so
		// the enemy enrages.
		return enemyAssignee.HPPercent() * 100 < hpTrigger;
	}

	public override void AddIconOnTray (string iconName = "")
	{
		base.AddIconOnTray ();
		turnsLabel = statusIcon.GetComponentInChildren<UILabel>();
		
		if( turnsLabel )
		{
			turnsLabel.text = string.Empty; //clear the turns label text
		}

		statusIcon.GetComponentInChildren<UISprite>().spriteName = "enrage";
	}
}
