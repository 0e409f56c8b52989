/*
 * Enemy shield that caps each incoming hit at 1 damage until more matches than required have been
 * made in the current turn. Base Init is skipped; the enemy skill calls InitWithMobSkill to make
 * the shield permanent, set the required count and show a red icon. CheckMatchedGems counts
 * matches, both damage hooks compare that count with the requirement, and UpdateCounters clears
 * the count each turn instead of counting turns down.
 */
using UnityEngine;
using System.Collections.Generic;

public class StatusEffectComboShield : StatusEffectBase 
{
    /// <summary>
    /// Matches counted in the current turn.
    /// </summary>
    int _shieldComboDone;
    int _shieldComboRequired;
    SkillEnemyComboShield _skillEnemyCaster;
    
    public SkillEnemyComboShield SkillEnemyCaster {
        get { return _skillEnemyCaster; }
        set { _skillEnemyCaster = value; }
    }

    public override void Init()
    {        
    }

    public void InitWithMobSkill(MMobSpecialSkill skillInfo)
    {
        // -1 makes IsEffectActive and IsEffectForever both true.
        TurnsLeft = -1; // -1 indefinite
        // Chance 100 makes the proc check pass for any stored roll up to 100, including the -1
        // reset value.
        skillChancePercentage = 100;
        _shieldComboRequired = skillInfo.NumberOfCast;
        AddIconOnTray(string.Empty);
    }
    
    public override void Update () 
    {
        base.Update();        
    }

    public override int PreProcessIncomingDamageTest(int baseDamage, Tile.TileType sourceType)
    {
        if (IsEffectActive(true))
        {
            // Strict comparison: with 3 required, a 4th match is needed before full damage goes
            // through; until then each hit deals 1.
            if (_shieldComboDone > _shieldComboRequired)
            {
                return baseDamage;
            }
            else
            {
                return 1; // Negate damage
            }
        }
        
        return base.PreProcessIncomingDamageTest(baseDamage, sourceType);
    }

    public override int PreProcessIncomingDamage(int baseDamage, Tile.TileType sourceType)
    {
        // Same rule as the test version above, applied to real damage.
        if (IsEffectActive(true))
        {
            if (_shieldComboDone > _shieldComboRequired)
            {
                return baseDamage;
            }
            else
            {
                return 1; // Negate damage
            }
        }
        
        return base.PreProcessIncomingDamage(baseDamage, sourceType);
    }
    
    public override void UpdateCounters()
    {
        // Replaces the base turn countdown, so the shield never expires through turns.
        _shieldComboDone = 0; // This resets every turn.
    }

    public override void AddIconOnTray(string iconName)
    {
        statusIcon = Instantiate(Resources.Load("Puzzle/StatusIconColorShield")) as GameObject;
        
        if (statusIcon == null)
        {
            D.Log("icon not found");
            return;
        }

        StatusEffectsIconTray[] statusTrays = GetComponentsInChildren<StatusEffectsIconTray>(true);

        // Only the first tray found receives the icon.
        foreach(StatusEffectsIconTray statusTray in statusTrays)
        {
            statusTray.AddToTray(statusIcon);
            break;
        }

        turnsLabel = statusIcon.GetComponentInChildren<UILabel>();
        if (turnsLabel)
        {
            // The label shows the required match count, not turns.
            turnsLabel.text = _shieldComboRequired.ToString();
        }

        UISprite[] sprites = statusIcon.GetComponentsInChildren<UISprite>(true);
        foreach (UISprite sprite in sprites)
        {
            sprite.color = Color.red;
        }
    }
    
    public override void DetachStatusEffect()
    {
        // SkillEnemyCaster must be set by now, since its reference is cleared before the base
        // destroys this component.
        SkillEnemyCaster.ShieldComboStatusEffect = null; // Remove Reference.
        base.DetachStatusEffect();
    }

    public override void CheckMatchedGems(KeyValuePair<Tile.TileType, int> matchedGem)
    {
        if (!IsEffectActive(false))
        {
            return;
        }
        // Counts one per call, whatever colour or count was matched.
        _shieldComboDone++;
    }
}
