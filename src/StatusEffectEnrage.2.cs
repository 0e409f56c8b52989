/*
 * Gives an enemy an attack boost only while its HP percentage is below a trigger taken from a mob
 * skill. Init is overridden to do nothing, so InitWithMobSkill sets the effect up: endless turns,
 * a certain chance, and an immediate boost and icon if the HP condition already holds. Each
 * counter update applies the boost again while the condition holds and detaches the effect
 * otherwise.
 */
using UnityEngine;

public class StatusEffectEnrage : StatusEffectIncreaseStats
{
    /// <summary>
    /// HP percentage threshold, read from skillInfo.NumberOfCast.
    /// </summary>
    private int hpTrigger;

    public SkillEnemyEnrage SkillEnemyCaster { get; set; }

    public override void Init()
    {
        //skip the original Init
    }

    public void InitWithMobSkill(MMobSpecialSkill skillInfo)
    {
        // DetachStatusEffect dereferences SkillEnemyCaster, so it has to be assigned after this
        // call and before the effect can be detached.
        SkillEnemyCaster = null;
        TurnsLeft = -1;
        attackPercentage = skillInfo.DamageBoostOthers;
        skillChancePercentage = 100;
        this.hpTrigger = skillInfo.NumberOfCast;

        if (IsEffectActive(false) && isHPConditionMet())
        {
            modifyAttributes();
            AddIconOnTray();
        }
    }

    public override void Update()
    {
        base.Update();
    }

    public override void UpdateCounters()
    {
        if (IsEffectActive(false) && isHPConditionMet())
        {
            modifyAttributes();
        }
        else
        {
            DetachStatusEffect();
        }
    }

    public override void DetachStatusEffect()
    {
        SkillEnemyCaster.EnrageStatusEffect = null;
        base.DetachStatusEffect();
    }

    private bool isHPConditionMet()
    {
        // The comparison is strict: with a trigger of 30, an enemy at exactly 30 percent HP is not
        // enraged, but one at 29.9 percent is.
        return (enemyAssignee.HPPercent() * 100f) < this.hpTrigger;
    }

    /// <summary>
    /// The tray icon shows no turn count and uses the enrage sprite.
    /// </summary>
    public override void AddIconOnTray(string iconName = "")
    {
        base.AddIconOnTray();
        turnsLabel = statusIcon.GetComponentInChildren<UILabel>();
        if (turnsLabel)
        {
            turnsLabel.text = string.Empty;
        }

        statusIcon.GetComponentInChildren<UISprite>().spriteName = "enrage";
    }
}
