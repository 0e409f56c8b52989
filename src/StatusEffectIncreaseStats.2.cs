/*
 * Raises a player card's or enemy's attack, defense and HP modifiers (and a card's recovery
 * modifier) by the skill's percentages, and for a player card also raises the player's current and
 * max HP. Init removes the component when the card does not match the skill's element or class
 * target. Otherwise, when the effect is active and the HP condition holds, it applies the
 * modifiers and the HP gain at once; if not, it only registers in the status effect list.
 * UpdateCounters adds the modifiers again on each update where the condition holds, and
 * DetachStatusEffect takes back the HP gain only if increaseHP made one.
 */
using UnityEngine;
using Holoville.HOTween;
using Holoville.HOTween.Core;
using Holoville.HOTween.Plugins.Core;
using Holoville.HOTween.Plugins;

public class StatusEffectIncreaseStats : StatusEffectBase {
    /// <summary>
    /// Set only by increaseHP, so DetachStatusEffect removes HP only when HP was actually added.
    /// </summary>
    private bool hpIncreased;

    public static void ApplyStatusToTypeID(MSkillSubGroup skillSubGroup, SkillBase skillBase, SkillData skillData) {
        switch ((SkillManager.TargetType)skillSubGroup.TargetTypeId) {
            case SkillManager.TargetType.enumTargetTypeGroupMember:
                skillBase.ApplyStatusEffectToGroupMember(skillData, skillSubGroup);
                break;
        }
    }
 
    public override void Init() {
        base.Init();
        // IsModified returns false when playerCardAssignee is null, so an instance assigned only
        // to an enemy is removed here as well.
        if (!IsModified()) {
            Destroy(this);
            return;
        }

        // If only IsEffectActive(false) holds, the effect is just listed and no modifier or HP
        // change happens until UpdateCounters finds the condition met.
        if (IsEffectActive(true) && isHPConditionMet()) {
            SkillCaster.AddToTargetList(this);
            modifyAttributes();
            increaseHP();
        } else if (IsEffectActive(false)) {
            SkillCaster.AddStatusEffectToList(this);
        }
		toPlayEffectForProc = true;
    }

    public override void UpdateCounters() {
        base.UpdateCounters();
        if (IsEffectActive(true) && isHPConditionMet()) {
            // modifyAttributes uses +=, so gains stack on every qualifying update; with
            // attackPercentage 20, Init plus two such updates leave APModifier 0.6 higher.
            modifyAttributes();
            // The proc animation is queued only for chance-based effects or when both HP bounds
            // are set, not for unconditional ones.
            if (skillChancePercentage != 100 || (skillSubGroup.WhenHPMoreThan != 0 && skillSubGroup.WhenHPLessThan != 0)) {
                SkillCaster.AddToTargetProcList(this);
            }
        } 
    }

    /// <summary>
    /// Percentages become fractions, e.g. 20 adds 0.2; an enemy gets no recovery modifier.
    /// </summary>
    protected void modifyAttributes() {
        if (playerCardAssignee != null) {
            playerCardAssignee.APModifier += attackPercentage / 100.0f;
            playerCardAssignee.DefenseModifier += defensePercentage / 100.0f;
            playerCardAssignee.HPModifier += hpPercentage / 100.0f;
            playerCardAssignee.RPModifier += recoveryPercentage / 100.0f;
        }
        if (enemyAssignee != null) {
            enemyAssignee.APModifier += attackPercentage / 100.0f;
            enemyAssignee.DefenseModifier += defensePercentage / 100.0f;
            enemyAssignee.HPModifier += hpPercentage / 100.0f;
        }
    }

    /// <summary>
    /// The gain is based on the card's _baseHP, not the player's max HP; hpPercentage 10 with
    /// _baseHP 333 gives CeilToInt(33.3) = 34 added to both current and max HP.
    /// </summary>
    protected void increaseHP() {
        if (playerCardAssignee != null && hpPercentage != 0) {
            battleManager.GetPlayer().ChangeCurrentAndMaxHP(Mathf.CeilToInt(hpPercentage / 100.0f * playerCardAssignee._baseHP));
            hpIncreased = true;
        }
    }
    
    /// <summary>
    /// Uses the same ceiling-rounded formula as increaseHP, so the amount removed equals the amount
    /// added while hpPercentage and _baseHP are unchanged.
    /// </summary>
    public override void DetachStatusEffect() {
        if(playerCardAssignee != null && hpPercentage != 0 && hpIncreased) {
            battleManager.GetPlayer().ChangeCurrentAndMaxHP(-Mathf.CeilToInt(hpPercentage / 100.0f * playerCardAssignee._baseHP));
        }
        base.DetachStatusEffect();
    }

    /// <summary>
    /// Determines whether the playerCardAssignee's type is affected by this effect.
    /// </summary>
    /// <returns>true if valid target; otherwise false if player card's type is not the same as target type</returns>
    private bool IsModified() {
        SkillManager.TargetEffectType targetType = (SkillManager.TargetEffectType)skillSubGroup.AffectTargetId;

        if (playerCardAssignee == null) {
            return false;
        }

        bool isModified = false;

		// Element targets compare the card's _type, class targets compare the card's class through
		// ConvertClassTypeToTargetType, and any other target, such as AllElements, falls to
		// default and matches every card.
		switch (targetType) {
        case SkillManager.TargetEffectType.enumTargetEffectTypeGreen:
            if (playerCardAssignee._type == Tile.TileType.kGreen) isModified = true;
            break;
		case SkillManager.TargetEffectType.enumTargetEffectTypeRed:
			if (playerCardAssignee._type == Tile.TileType.kRed) isModified = true;
			break;
		case SkillManager.TargetEffectType.enumTargetEffectTypeBlue:
			if (playerCardAssignee._type == Tile.TileType.kBlue) isModified = true;
			break;
		case SkillManager.TargetEffectType.enumTargetEffectTypePurple:
			if (playerCardAssignee._type == Tile.TileType.kPurple) isModified = true;
			break;
		case SkillManager.TargetEffectType.enumTargetEffectTypeYellow:
			if (playerCardAssignee._type == Tile.TileType.kYellow) isModified = true;
			break;
		case SkillManager.TargetEffectType.enumTargetEffectTypeTypeI:
            if (ConvertClassTypeToTargetType(playerCardAssignee._classType) == SkillManager.TargetEffectType.enumTargetEffectTypeTypeI) isModified = true;
			break;
		case SkillManager.TargetEffectType.enumTargetEffectTypeTypeII:
            if (ConvertClassTypeToTargetType(playerCardAssignee._classType) == SkillManager.TargetEffectType.enumTargetEffectTypeTypeII) isModified = true;
			break;
		case SkillManager.TargetEffectType.enumTargetEffectTypeTypeIII:
            if (ConvertClassTypeToTargetType(playerCardAssignee._classType) == SkillManager.TargetEffectType.enumTargetEffectTypeTypeIII) isModified = true;
			break;
		case SkillManager.TargetEffectType.enumTargetEffectTypeTypeIV:
            if (ConvertClassTypeToTargetType(playerCardAssignee._classType) == SkillManager.TargetEffectType.enumTargetEffectTypeTypeIV) isModified = true;
			break;
		case SkillManager.TargetEffectType.enumTargetEffectTypeTypeV:
            if (ConvertClassTypeToTargetType(playerCardAssignee._classType) == SkillManager.TargetEffectType.enumTargetEffectTypeTypeV) isModified = true;
			break;
		case SkillManager.TargetEffectType.enumTargetEffectTypeTypeVI:
            if (ConvertClassTypeToTargetType(playerCardAssignee._classType) == SkillManager.TargetEffectType.enumTargetEffectTypeTypeVI) isModified = true;
			break;
		default:
			isModified = true;
			break;
		}

		return isModified;
    }

    /// <summary>
    /// Reads the passed card's BaseHP and its whole HPModifier rather than this effect's
    /// percentage; BaseHP 1000 with HPModifier 0.25 gives 250, and a null card gives 0.
    /// </summary>
    public override int GetExtraHP(PlayerCard playerCard) {
        if (playerCard) {
            return Mathf.FloorToInt(playerCard.BaseHP * playerCard.HPModifier);
        } else {
            return 0;
        }
    }

    /// <summary>
    /// Unlike the other effects, six class targets are valid here, matching the class cases handled
    /// in IsModified.
    /// </summary>
    protected override void InitValidationLists()
    {
        listValidTargetEffectTypes = new System.Collections.Generic.List<SkillManager.TargetEffectType>();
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

    /// <summary>
    /// Adds 9 to the class type's integer value, so the class enum's order must line up with the
    /// TypeI to TypeVI members of the target effect enum.
    /// </summary>
    private SkillManager.TargetEffectType ConvertClassTypeToTargetType(Unit.enumClassType classType) {
        return (SkillManager.TargetEffectType)((int)classType + 9);
    }

    /// <summary>
    /// Only one bound is used: WhenHPMoreThan when nonzero, otherwise WhenHPLessThan, and with both
    /// zero the condition always holds. Comparisons are strict; at 300 of 1000 HP (30), a bound of
    /// More 30 fails, while More 0 with Less 40 passes.
    /// </summary>
    private bool isHPConditionMet() {
        int hpThresholdMore = skillSubGroup.WhenHPMoreThan;
        int hpThresholdLess = skillSubGroup.WhenHPLessThan;
        float hpPercentage = (battleManager.GetPlayer().GetCurrentHP()) / (float)(battleManager.GetPlayer().GetMaxHP()) * 100;

        if (hpThresholdMore != 0) {
            if (hpPercentage > hpThresholdMore) {
                return true;
            } else {
                return false;
            }
        } else if (hpThresholdLess != 0) {
            if (hpPercentage < hpThresholdLess) {
                return true;
            } else {
                return false;
            }
        }

        return true;
    }

    public override void AddIconOnTray(string iconName = "") {
        base.AddIconOnTray("attack_up");
    }
}
