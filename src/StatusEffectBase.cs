/*
 * Shared lifecycle for battle status effects added as components to an enemy, player, player card
 * or puzzle board. Awake caches whichever holder components exist on the same object, plus the
 * scene's BattleManager. Start rebuilds the static validation list, checks the holder's element
 * against it and runs Init, which copies the skillSubGroup fields into protected fields; if Start
 * is reached after init it runs PostResumeInit instead. UpdateCounters counts turns down, where -1
 * never expires and a count already at 0 detaches the effect. Subclasses override the virtual
 * hooks to change damage, react to matches or draw tray icons.
 */
using UnityEngine;
using System.Collections.Generic;

public abstract class StatusEffectBase : MonoBehaviour
{
    /// <summary>
    /// -1 means permanent and 0 means spent; positive values count down in UpdateCounters.
    /// </summary>
    protected int turnsLeft;
    /// <summary>
    /// Set after the first Init so a later Start runs PostResumeInit instead.
    /// </summary>
    bool initComplete;
    protected SkillBase skillCaster;
    public delegate void OnStatusEffectUnloaded();
    /// <summary>
    /// Invoked from DetachStatusEffect just before the component is destroyed.
    /// </summary>
    public OnStatusEffectUnloaded onStatusEffectUnloaded;
    public delegate void OnTurnsCounterChange(int counter);
    /// <summary>
    /// Receives the turn count after Init and after each decrement, but only while
    /// blockRepeatedHeroSkillUsage is true.
    /// </summary>
    public OnTurnsCounterChange onTurnsCounterChange;

    public bool HasIcon { get; set; }
    protected bool isAttachedToEnemy;

    protected EnemyController enemyAssignee;
    protected PlayerController playerAssignee;
    protected PlayerCard playerCardAssignee;
    protected PuzzleMain puzzleAssignee;

    /// <summary>
    /// When a subclass sets this false, onTurnsCounterChange is never raised.
    /// </summary>
    protected bool blockRepeatedHeroSkillUsage = true;

    protected GameObject statusIcon;
    protected BattleManager battleManager;
    /// <summary>
    /// Turn-count label inside the tray icon; null until AddIconOnTray finds one.
    /// </summary>
    protected UILabel turnsLabel;

    public MSkillSubGroup skillSubGroup;

    protected int skillChancePercentage;
    protected int attackPercentage;
    protected int defensePercentage;
    protected int recoveryPercentage;
    protected int criticalPercentage;
    protected int hpPercentage;
    protected int mpPercentage;
    protected int others;
    protected int lessDamage;
    protected Affliction_Type afflictionCauseType;
    protected int afflictionCauseChancePercentage;
    protected int afflictionCauseTurnsLeft;
    protected Affliction_Type afflictionResistType;
    protected int afflictionResistChancePercentage;
    protected int afflictionResistTurnsLeft;
    protected int whenHPMoreThan;
    protected int whenHPLessThan;
    protected string colorsToActivate;
    protected bool toPlayEffectForProc;
    /// <summary>
    /// Turn count as first read from the skill data; not set for the persistent id range.
    /// </summary>
    protected int originalTurns;

    /// <summary>
    /// Static, so all status effect types share one list; each subclass refills it in
    /// InitValidationLists just before ValidateTargetEffectType reads it.
    /// </summary>
    protected static List<SkillManager.TargetEffectType> listValidTargetEffectTypes;

    public EnemyController EnemyAssignee { get { return enemyAssignee; } }
    public bool ToPlayEffectForProc { get { return toPlayEffectForProc; } }

    public SkillBase SkillCaster
    {
        get { return skillCaster; }
        set { skillCaster = value; }
    }

    public void parseAttackPercentage()
    {
        if (skillSubGroup != null)
        {
            attackPercentage = skillSubGroup.AttackPower;
        }
    }
    public void paseDefensePercentage()
    {
        if (skillSubGroup != null)
        {
            defensePercentage = skillSubGroup.Defense;
        }
    }
    public void parserecoveryPercentage()
    {
        if (skillSubGroup != null)
        {
            recoveryPercentage = skillSubGroup.Recovery;
        }
    }
    public void parseCriticalPercentage()
    {
        if (skillSubGroup != null)
        {
            criticalPercentage = skillSubGroup.Critical;
        }
    }
    public void parseHpPercentage()
    {
        if (skillSubGroup != null)
        {
            hpPercentage = skillSubGroup.HP;
        }
    }
    public void parseMPPercentage()
    {
        if (skillSubGroup != null)
        {
            mpPercentage = skillSubGroup.MP;
        }
    }
    public void parseSkillChancePercentage()
    {
        if (skillSubGroup != null)
        {
            // A chance of 0 in the data is treated as 100 percent.
            skillChancePercentage = skillSubGroup.SkillChance != 0 ? skillSubGroup.SkillChance : 100;
        }
    }
    public void parseTurnsLeft()
    {
        if (skillSubGroup != null)
        {
            // Future to be deprecated: Magic number set for persistent skills
            if (100000 <= skillSubGroup._id && skillSubGroup._id < 200000)
            {
                turnsLeft = -1;
            }
            else
            {
                originalTurns = turnsLeft = skillSubGroup.Turn;
            }
        }

    }
    public void parseOthers()
    {
        if (skillSubGroup != null)
        {
            others = skillSubGroup.Others;
        }
    }
    public void parseLessDamage()
    {
        if (skillSubGroup != null)
        {
            lessDamage = skillSubGroup.LessDamage;
        }
    }

    public void parseCauseAfflictionType()
    {
        if (skillSubGroup != null)
        {
            afflictionCauseType = (Affliction_Type)skillSubGroup.CauseAfflictionType;
        }
    }

    public void parseCauseAfflictionChance()
    {
        if (skillSubGroup != null)
        {
            // Same rule as the skill chance: 0 in the data becomes 100.
            afflictionCauseChancePercentage = skillSubGroup.CauseAfflictionChance != 0 ? skillSubGroup.CauseAfflictionChance : 100;
        }
    }

    public void parseCauseAfflictionTurns()
    {
        if (skillSubGroup != null)
        {
            afflictionCauseTurnsLeft = skillSubGroup.CauseAfflictionTurn;
        }
    }

    public void parseResistAfflictionType()
    {
        if (skillSubGroup != null)
        {
            afflictionResistType = (Affliction_Type)skillSubGroup.ResistAfflictionType;
        }
    }

    public void parseResistAfflictionChance()
    {
        if (skillSubGroup != null)
        {
            afflictionResistChancePercentage = skillSubGroup.ResistAfflictionChance != 0 ? skillSubGroup.ResistAfflictionChance : 100;
        }
    }

    public void parseResistAfflictionTurns()
    {
        if (skillSubGroup != null)
        {
            afflictionResistTurnsLeft = skillSubGroup.ResistAfflictionTurn;
        }
    }

    public void parseWhenHPMoreThan()
    {
        if (skillSubGroup != null)
        {
            whenHPMoreThan = skillSubGroup.WhenHPMoreThan;
        }
    }

    public void parseWhenHPLessThan()
    {
        if (skillSubGroup != null)
        {
            whenHPLessThan = skillSubGroup.WhenHPLessThan;
        }
    }

    public void parseColorsToActivate()
    {
        if (skillSubGroup != null)
        {
            colorsToActivate = skillSubGroup.ColorsToActivate;
        }
    }

    public int TurnsLeft
    {
        get { return turnsLeft; }
        set { turnsLeft = value; }
    }

    public void Awake()
    {
        enemyAssignee = GetComponent<EnemyController>();
        playerAssignee = GetComponent<PlayerController>();
        playerCardAssignee = GetComponent<PlayerCard>();
        puzzleAssignee = GetComponent<PuzzleMain>();
        battleManager = FindObjectOfType(typeof(BattleManager)) as BattleManager;
    }

    public void Start()
    {
        // When Start is reached after initialisation, only PostResumeInit runs.
        if (initComplete)
        {
            PostResumeInit();
            return;
        }

        // The list must be rebuilt first because it is static and may still hold another effect
        // type's entries.
        InitValidationLists();
        if (!ValidateTargetEffectType())
        {
            Destroy(this);
            return;
        }
        Init();
        initComplete = true;
    }

    public virtual void PostResumeInit()
    {
    }

    protected virtual void InitValidationLists()
    {
    }

    public virtual void Update()
    {
    }

    /// <summary>
    /// Example: 2 turns left becomes 1 and the label shows 1; the next call gives 0 and removes the
    /// icon; the call after that finds the effect inactive and detaches it.
    /// </summary>
    public virtual void UpdateCounters()
    {
        if (IsEffectForever())
        {
            return;
        }

        if (IsEffectActive(false))
        {
            turnsLeft--;

            if (turnsLabel)
            {
                turnsLabel.text = turnsLeft.ToString();
            }

            if (blockRepeatedHeroSkillUsage && onTurnsCounterChange != null)
            {
                onTurnsCounterChange(turnsLeft);
            }

            if (turnsLeft == 0)
            {
                RemoveIconFromTray();
            }
        }
        else
        {
            DetachStatusEffect();
        }
    }

    public virtual void CheckType()
    {

    }

    /// <summary>
    /// Copies every skill data field before announcing the starting turn count, so subclasses that
    /// need these values call base.Init first.
    /// </summary>
    public virtual void Init()
    {
        parseAttackPercentage();
        paseDefensePercentage();
        parserecoveryPercentage();
        parseCriticalPercentage();
        parseHpPercentage();
        parseMPPercentage();
        parseSkillChancePercentage();
        parseTurnsLeft();
        parseOthers();
        parseLessDamage();
        parseCauseAfflictionType();
        parseCauseAfflictionChance();
        parseCauseAfflictionTurns();
        parseResistAfflictionType();
        parseResistAfflictionChance();
        parseResistAfflictionTurns();
        parseWhenHPMoreThan();
        parseWhenHPLessThan();
        parseColorsToActivate();

        if (blockRepeatedHeroSkillUsage && onTurnsCounterChange != null)
        {
            onTurnsCounterChange(turnsLeft);
        }
    }

    public virtual bool IsEffectForever()
    {
        return turnsLeft == -1;
    }

    /// <summary>
    /// With withProcChance, a roll against skillChancePercentage is added to the turn check.
    /// </summary>
    public virtual bool IsEffectActive(bool withProcChance = true)
    {        
        if (withProcChance)
        {
            return turnsLeft != 0 && IsEffectChanceProc();
        }
        else
        {
            return !(turnsLeft == 0);
        }
    }

    public bool IsEffectChanceProc()
    {
        // Passes when the chance is at least the caster's stored roll; e.g. chance 30 passes a
        // roll of 25 but not 31, and any non-negative chance passes the -1 set at the start of a
        // wave or turn.
        int rand = SkillCaster.SkillRandomGeneratedNum;

        if (skillChancePercentage >= rand)
        {
            return true;
        }

        return false;
    }

    public virtual void AddIconOnTray(string iconName = "")
    {
        // No icon is shown for an effect with 0 turns.
        if (turnsLeft == 0)
        {
            return;
        }
        statusIcon = Instantiate(Resources.Load("Puzzle/StatusIconGroup")) as GameObject;

        if (statusIcon == null)
        {
            return;
        }
        // Player-side holders use the player's tray and enemies use a tray under their own object;
        // an empty name falls back to the default counter sprite.
        if (playerCardAssignee != null || playerAssignee != null)
        {
            StatusEffectsIconTray playerTray = battleManager.GetPlayer().statusEffectsIconTray;
            if (playerTray)
            {
                playerTray.AddToTray(statusIcon);
                if (iconName != string.Empty)
                {
                    statusIcon.GetComponentInChildren<UISprite>().spriteName = iconName;
                }
                else
                {
                    statusIcon.GetComponentInChildren<UISprite>().spriteName = "enemy_counter/st_icon";
                }
            }
        }
        else if (enemyAssignee != null)
        {
            StatusEffectsIconTray enemyIconTray = GetComponentInChildren<StatusEffectsIconTray>();
            if (enemyIconTray)
            {
                enemyIconTray.AddToTray(statusIcon);
                if (iconName != string.Empty)
                {
                    statusIcon.GetComponentInChildren<UISprite>().spriteName = iconName;
                }
                else
                {
                    statusIcon.GetComponentInChildren<UISprite>().spriteName = "enemy_counter/st_icon";
                }
            }
        }
        // The label is looked up even when no tray took the icon.
        turnsLabel = statusIcon.GetComponentInChildren<UILabel>();
        if (turnsLabel)
        {
            turnsLabel.text = turnsLeft.ToString();
        }
    }

    public virtual void DetachStatusEffect()
    {
        // Order is icon removal, then the unload callback, then destruction of the component.
        RemoveIconFromTray();
        if (onStatusEffectUnloaded != null)
        {
            onStatusEffectUnloaded();
        }
        Destroy(this);
    }

    void RemoveIconFromTray()
    {
        // statusIcon is cleared only when a tray was found, so the reference is kept otherwise.
        if (statusIcon != null)
        {
            if (playerCardAssignee != null || playerAssignee != null)
            {
                StatusEffectsIconTray playerTray = battleManager.GetPlayer().statusEffectsIconTray;
                if (playerTray)
                {
                    playerTray.RemoveFromTray(statusIcon);
                    statusIcon = null;
                }
            }
            else if (enemyAssignee != null)
            {
                StatusEffectsIconTray enemyIconTray = GetComponentInChildren<StatusEffectsIconTray>();
                if (enemyIconTray)
                {
                    enemyIconTray.RemoveFromTray(statusIcon);
                    statusIcon = null;
                }
            }
        }
    }

    // return an input value that is likely to be equal to the output result of PreProcessIncomingDamage
    public virtual int PreProcessIncomingDamageTest(int baseDamage, Tile.TileType sourceType)
    {
        return baseDamage;
    }

    /// <summary>
    /// Default hooks pass damage through unchanged and add no HP or combo bonus.
    /// </summary>
    public virtual int PreProcessIncomingDamage(int baseDamage, GameObject dealer) { return baseDamage; }
    public virtual int PreProcessIncomingDamage(int baseDamage, Tile.TileType sourceType) { return baseDamage; }
    public virtual int PreProcessOutGoingDamage(int baseDamage) { return baseDamage; }
    public virtual void OnRegisterDamageToMob(EnemyController target, PlayerCard dealer, Damage damage) { }
    public virtual void OnRegisterDamageFromMob(PlayerController self, Damage damage) { }
    public virtual int GetExtraHP(PlayerCard playerCard) { return 0; }
    public virtual float GetAdditionalPerComboBonus() { return 0.0f; }

    protected virtual bool ValidateTargetEffectType()
    {
        // A holder with none of the checked components keeps kEmpty and passes only through
        // AllElements.
        Tile.TileType tileType = Tile.TileType.kEmpty;
        if (null != enemyAssignee)
        {
            tileType = enemyAssignee.Type;
        }
        else if (null != playerCardAssignee)
        {
            tileType = playerCardAssignee._type;
        }
        else if (null != playerAssignee)
        {
            // A plain player passes without the list being checked.
            return true;
        }
        else if (null != playerCardAssignee)
        {
            return true;
        }

        foreach (SkillManager.TargetEffectType targetEffectType in listValidTargetEffectTypes)
        {
            switch (targetEffectType)
            {
                // AllElements accepts any holder; each colour case accepts only the matching
                // element.
                case SkillManager.TargetEffectType.enumTargetEffectTypeAllElements:
                    return true;

                case SkillManager.TargetEffectType.enumTargetEffectTypeBlue:
                    if (tileType == Tile.TileType.kBlue)
                    {
                        return true;
                    }
                    break;

                case SkillManager.TargetEffectType.enumTargetEffectTypeGreen:
                    {
                        if (tileType == Tile.TileType.kGreen)
                        {
                            return true;
                        }
                    }
                    break;

                case SkillManager.TargetEffectType.enumTargetEffectTypePink:
                    {
                        // Pink is matched against the healing tile type.
                        if (tileType == Tile.TileType.kHealing)
                        {
                            return true;
                        }
                    }
                    break;

                case SkillManager.TargetEffectType.enumTargetEffectTypePurple:
                    {
                        if (tileType == Tile.TileType.kPurple)
                        {
                            return true;
                        }
                    }
                    break;
                case SkillManager.TargetEffectType.enumTargetEffectTypeRed:
                    {
                        if (tileType == Tile.TileType.kRed)
                        {
                            return true;
                        }
                    }
                    break;

                case SkillManager.TargetEffectType.enumTargetEffectTypeYellow:
                    {
                        if (tileType == Tile.TileType.kYellow)
                        {
                            return true;
                        }
                    }
                    break;
            }
        }

        return false;
    }

    public virtual void OnStartOfWave()
    {
        // Resetting the stored roll at the start of every wave or turn lets IsEffectChanceProc
        // pass for any non-negative chance until a new roll is stored.
        SkillCaster.SkillRandomGeneratedNum = -1;
    }

    public virtual void OnStartOfTurn()
    {
        SkillCaster.SkillRandomGeneratedNum = -1;
    }

    /// <summary>
    /// Called with a matched colour and its count; the base ignores it.
    /// </summary>
    public virtual void CheckMatchedGems(KeyValuePair<Tile.TileType, int> matchedGem)
    {

    }

    public virtual void ReInitDueToResume()
    {

    }
}
