/*
 * Runs one enemy in a puzzle battle. Setup goes through LoadFromFile or LoadEnemyWithStats, then
 * UpdateData, Init and LoadSkill, which add skill components to the GameObject; the first Update
 * sorts those skills into a priority queue. Each turn UpdateCounters ticks status effects, counts
 * the attack countdown down and pushes due skills into the puzzle's enemy attack lists. A normal
 * attack appends a grow, hold and shrink tween to the avatar. The grow step fires a laser whose
 * arrival spawns an explosion, routes damage through the battle manager and restarts the
 * countdown. Incoming damage is scaled by the element multiplier and by status effects, clamped to
 * at least 1 and shown as a queued label; death fades the visuals, drops loot once and can hand
 * over to a revive list.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Holoville.HOTween;
using EvbeDor;
using Holoville.HOTween.Plugins.Core;

public class EnemyController : MonoBehaviour
{
    /// <summary>
    /// Current HP. ReceiveDamage subtracts from it and may leave it negative; UpdateHPBar clamps it
    /// back to 0 on the next frame, and IsAlive and IsDead both test it against 0.
    /// </summary>
    public int _HP;
    public int _AP;
    /// <summary>
    /// Base HP, set together with _HP by UpdateData, LoadEnemyWithStats and PerformRevive. The bar
    /// fill divides by this value, while HPPercent divides by GetActualMaxHP, which includes
    /// HPModifier.
    /// </summary>
    public int _baseHP;
    public int _baseAP;
    public int _baseDEF;
    /// <summary>
    /// Element index taken from the unit's element or tile type; the sprite-name arrays below are
    /// indexed by Type, not by this value.
    /// </summary>
    public int _color;
    /// <summary>
    /// Turns between attacks. ResetUnitActionCounter copies it into the countdown each time an
    /// attack laser lands.
    /// </summary>
    public int _attackInterval;
	public int _lootGold;
	public int _lootItem;

    // Add enemy shaking
    public bool _enableShake;
    public float _shakeSpeed = 0.1f;
    public float _shakeAmount = 0.1f;

    // Add enemy delay before attacking
    public int _attackDelay;

    // Add enemy transition-in animation
    public bool _enableTransitionIn;
    /// <summary>
    /// Set by UpdateData when the mob unit is a BossUnit; HPBarTransitionIn then shakes the
    /// background camera vertically on landing.
    /// </summary>
    public bool isBoss;
    private bool resuming;
    /// <summary>
    /// Start clears this so the first Update builds the attack-sequence queue exactly once, after
    /// UpdateData has added the skill components.
    /// </summary>
    private bool skillInitialized;
    /// <summary>
    /// Flight tween of the most recent laser; each new attack overwrites it.
    /// </summary>
    private Tweener _attackTweener;
    private bool isMultiAttackActive;
    private PuzzleMain puzzle;
    /// <summary>
    /// Scratch copy of HP for predicting kills: ResetTestDamage copies _HP here, each TestDamage
    /// subtracts from it, and WillBeDead reads it, while the real _HP is never changed.
    /// </summary>
    private int _HPForTestingDamage;
    private UIFilledSprite _HPFillBar;
    private UISprite _HPBarContainer;
    private UISprite _TurnContainer;
    /// <summary>
    /// Starts true so the first Update animates the turn counter; Update clears it every frame even
    /// when no label exists yet.
    /// </summary>
    private bool _dirty = true;
    private UILabel _LabelTurn;
    private Sequence shakeSequence;
    /// <summary>
    /// Shared by TransitionToNextTurn and AddBlinker; each kills the previous sequence before
    /// building its own so two animations never drive the label at once.
    /// </summary>
    private Sequence turnSequence;
    /// <summary>
    /// Shared by both attack animations. While it is still running, new attack steps are appended
    /// to it, so back-to-back attacks play one after another instead of overlapping.
    /// </summary>
    private Sequence attackSequence;
    private Camera battleBGCamera;
    private int turnsBeforeAttack;
    private BattleManager battleManager;
    /// <summary>
    /// Skills whose trigger is AttackSequence, sorted by SortByPriority; only the first active one
    /// is queued per attack cycle.
    /// </summary>
    private List<SkillEnemyBase> attackSequenceQueue;
    /// <summary>
    /// Units this enemy becomes on revival. PerformRevive consumes them from the front, and
    /// WillRevive is true while any remain.
    /// </summary>
    private List<MobUnit> ReviveUnitList = new List<MobUnit>();
    /// <summary>
    /// Loot to drop on death; when null, TransitionOut drops nothing.
    /// </summary>
    public MMasterLoot lootOnDeath;
    /// <summary>
    /// Set by DropLoot; keeps DoDropAnimation to one drop, and ReDropLoot refuses to run until it
    /// is true.
    /// </summary>
    bool droppedLoot = false;

    /// <summary>
    /// Avatar instance; its first child is the transform that the attack animations scale and move.
    /// ReloadAvatar and PerformRevive replace it.
    /// </summary>
    public GameObject animatedAvatar;
    /// <summary>
    /// Active state recorded by HideUnitAvatar so RestoreUnitAvatar returns to it rather than
    /// forcing the avatar visible.
    /// </summary>
    private bool animatedAvatarOldState;
    private MobUnit mobUnit;
    public MUnit metaUnit;
    private Sequence scaleUpSequence;
    /// <summary>
    /// Number of turns on which an attack was due; IsSkillActive compares each skill's TurnsToStart
    /// against it.
    /// </summary>
    private int attackCycles;
    private bool _withScale;
    /// <summary>
    /// Resting scale of the turn label, captured when the label is found; every label tween scales
    /// relative to it.
    /// </summary>
    private Vector3 originalLocalScale = Vector3.one;
    private bool isAttacking;
    /// <summary>
    /// One endless tint loop per avatar sprite. While the list is non-empty TweenTintBot does
    /// nothing, and CancelTweenTintBot empties it.
    /// </summary>
    List<Sequence> botTintSequenceList = new List<Sequence>();
    /// <summary>
    /// Found and hidden by EnemyTransitionIn, then revealed and slid into place by
    /// HPBarTransitionIn.
    /// </summary>
    private Transform hpBarTransform;
    private RuntimeParticlesManager psManager;
    private GameObject hpBar;

    public bool willReceiveMoreDamage;
	/// <summary>
	/// Makes EnemyTransitionIn run at most once per controller.
	/// </summary>
	private bool transitionedAlready;

    /// <summary>
    /// Durations in seconds of the attack's grow, hold and shrink steps; with the defaults one
    /// attack lasts 0.125 + 0.05 + 0.125 = 0.3 s.
    /// </summary>
    public float inTiming = 0.125f;
    public float outTiming = 0.125f;
    public float holdTiming = 0.05f;
    public EaseType inEasing = EaseType.EaseOutExpo;
    public EaseType outEasing = EaseType.EaseInExpo;
    /// <summary>
    /// The avatar grows to this multiple of its resting scale during the grow step, e.g. 1.25 turns
    /// a scale of 1 into 1.25.
    /// </summary>
    public float attackScaling = 1.25f;
    /// <summary>
    /// Resting scale and position of the avatar child. They are captured only when a new attack
    /// sequence starts, or in UpdateData, so a scale caught mid-attack is never taken as the
    /// resting one.
    /// </summary>
    private Vector3 originalScale = Vector3.one;
    private Vector3 originalPos = Vector3.zero;

    /// <summary>
    /// Boss layout values, applied only to "boss_group" units by ReScaleBossHPBar: the bar, turn
    /// number and tutorial pointer get these local x positions, and the container and fill get
    /// these x scales.
    /// </summary>
    [SerializeField]
    private float m_bossHpBarX = -200.0f;

    [SerializeField]
    private float m_bossTurnNumberX = 160.0f;

    [SerializeField]
    private float m_bossTutorialPointeeX = 170.0f;

    [SerializeField]
    private float m_bossHPContainerScaleX = 200.0f;

    [SerializeField]
    private float m_bossHPForeScaleX = 196.0f;

    /// <summary>
    /// These three arrays are indexed by (int)Type, so their red, blue, green, yellow, purple order
    /// must line up with Tile.TileType's integer values, and Type must lie in 0 to 4 when they are
    /// read.
    /// </summary>
    private string[] spriteNameCounter = new string[] { "counter_container_RED",
                                                        "counter_container_BLUE",
                                                        "counter_container_GREEN",
                                                        "counter_container_YELLOW",
                                                        "counter_container_PURPLE"};

    private string[] spriteNameContainer = new string[] { "enemy_HP_container_RED",
                                                          "enemy_HP_container_BLUE",
                                                          "enemy_HP_container_GREEN",
                                                          "enemy_HP_container_YELLOW",
                                                          "enemy_HP_container_PURPLE"};

    private string[] spriteNameBar = new string[] { "enemy_HP_RED",
                                                    "enemy_HP_BLUE",
                                                    "enemy_HP_GREEN",
                                                    "enemy_HP_YELLOW",
                                                    "enemy_HP_PURPLE"};

    public enum StatusEffects
    {
        None = 0,
        Stun,
        Poison
    }

    public bool IsMultiAttackActive {
        get {
            return this.isMultiAttackActive;
        }
        set {
            this.isMultiAttackActive = value;
        }
    }
    public bool WithScale {
        get {
            return this._withScale;
        }
        set {
            this._withScale = value;
        }
    }

    /// <summary>
    /// Setting this to true makes the next Update replay the turn-counter animation.
    /// </summary>
    public bool Dirty {
        get { return _dirty; }
        set { _dirty = value; }
    }

    /// <summary>
    /// Debug summary that also shows the predicted HP used by TestDamage.
    /// </summary>
    override public string ToString()
    {
        return string.Format("HP:{0} AP:{1} TestHP:{2}",_HP,_AP,_HPForTestingDamage);
    }

    /// <summary>
    /// Fractions added on top of the base values. UpdateCounters zeroes all four before calling
    /// each status effect's UpdateCounters, so a modifier only lasts into a turn if something sets
    /// it again after that reset.
    /// </summary>
    public float APModifier { get; set; }

    public float HPModifier { get; set; }

    public float DefenseModifier { get; set; }

    public float DamageModifier { get; set; }

    /// <summary>
    /// Base plus the floored modifier share: base 100 with APModifier 0.25 gives 100 + 25 = 125;
    /// with -0.333 it gives floor(-33.3) = -34, so 66.
    /// </summary>
    public int GetActualAP()
    {
        return _baseAP + Mathf.FloorToInt(_baseAP * APModifier);
    }

    /// <summary>
    /// Same rule as GetActualAP: base 1000 with HPModifier 0.1 gives 1100.
    /// </summary>
    public int GetActualMaxHP()
    {
	    return _baseHP + Mathf.FloorToInt(_baseHP * HPModifier);
    }

    /// <summary>
    /// When true, UpdateCounters leaves the countdown unchanged; Init sets it back to false.
    /// </summary>
    public bool DisableTurns { get; set; }
    public int TurnsBeforeAttack 
    {
        get {
            return this.turnsBeforeAttack;
        }
        set {
            this.turnsBeforeAttack = value;
        }
    }


    /// <summary>
    /// Fades the label to transparent over 0.4 s. ChangeText then writes the new number at full
    /// opacity and 2.5x scale, and an EaseInBack shrink over 0.7 s brings it back to rest before
    /// AddBlinker takes over.
    /// </summary>
    private void TransitionToNextTurn()
    {
        if (turnSequence != null)
        {
            turnSequence.Kill();
        }
        turnSequence = new Sequence(new SequenceParms());
        turnSequence.Append(HOTween.To(_LabelTurn, 0.40f, new TweenParms().Prop("color", new PlugColor(new Color(1.0f, 1.0f, 1.0f, 0.0f))).Ease(EaseType.Linear).OnComplete(this.ChangeText)));
        turnSequence.Append(HOTween.To(this._LabelTurn.transform, 0.7f, new TweenParms().Prop("localScale", originalLocalScale).Ease(EaseType.EaseInBack).OnComplete(this.AddBlinker)));
        turnSequence.Play();
    }

    /// <summary>
    /// Runs at the midpoint of the turn transition, while the label is invisible, so the new number
    /// appears enlarged.
    /// </summary>
    private void ChangeText()
    {
        _LabelTurn.text = TurnsToAttack().ToString();
        _LabelTurn.color = new Color(1.0f, 1.0f, 1.0f, 1.0f);
        _LabelTurn.transform.localScale = originalLocalScale * 2.5f;
    }

    /// <summary>
    /// Replaces the finished transition with an endless white-red yoyo when 1 to 3 turns remain,
    /// faster as the attack nears: 0.1 s per half at 1 turn, 0.4 s at 3. Any other count returns
    /// and leaves the label plain white.
    /// </summary>
    private void AddBlinker()
    {
        _LabelTurn.transform.localScale = originalLocalScale;
        if (turnSequence != null)
        {
            turnSequence.Kill();
        }
        float turnScale = 0.25f;
		
        switch (TurnsToAttack())
        {
            case 1:
                turnScale = 0.1f;
                break;
            case 2:
                turnScale = 0.2f;
                break;
            case 3:
                turnScale = 0.4f;
                break;
            default:
                return;
        }
		
        // Loops(-1) repeats forever, and Yoyo runs white to red and back again.
        turnSequence = new Sequence(new SequenceParms().Loops(-1, LoopType.Yoyo));
        turnSequence.Append(HOTween.To(_LabelTurn, turnScale, new TweenParms().Prop("color", new PlugColor(Color.white))));
        turnSequence.Append(HOTween.To(_LabelTurn, turnScale, new TweenParms().Prop("color", new PlugColor(Color.red))));
        turnSequence.Play();
    }

    /// <summary>
    /// Pulses the turn label to twice its resting scale and back, 0.25 s each way, finding the
    /// label first if none is cached.
    /// </summary>
    void AddScaleUpTweening()
    {
        if (_LabelTurn == null)
        {
            _LabelTurn = this.GetComponentInChildren<UILabel>();
            originalLocalScale = _LabelTurn.transform.localScale;
        }
        if (_LabelTurn == null) return;
        if (scaleUpSequence != null)
        {
            scaleUpSequence.Kill();
        }
        scaleUpSequence = new Sequence(new SequenceParms());
        scaleUpSequence.Append(HOTween.To(_LabelTurn.transform, 0.25f, new TweenParms().Prop("localScale", originalLocalScale * 2f)));
        scaleUpSequence.Append(HOTween.To(_LabelTurn.transform, 0.25f, new TweenParms().Prop("localScale", originalLocalScale)));
        scaleUpSequence.Play();
    }
    /// <summary>
    /// Current element. It picks sprite names, laser and explosion prefabs, and is the defending
    /// element in the battle manager's multiplier; every setup path sets BaseType to the same
    /// value.
    /// </summary>
    public Tile.TileType Type {
        get;
        set;
    }
    public Tile.TileType BaseType {
        get;
        set;
    }

    /// <summary>
    /// Finds the scene's singletons by type. The background camera is only found when an
    /// EnvironmentController exists, and every later use checks it first.
    /// </summary>
    private void Awake()
    {
        puzzle = FindObjectOfType(typeof(PuzzleMain)) as PuzzleMain;
        battleManager = FindObjectOfType(typeof(BattleManager)) as BattleManager;
        EnvironmentController ec = FindObjectOfType(typeof(EnvironmentController)) as EnvironmentController;
        psManager = FindObjectOfType(typeof(RuntimeParticlesManager)) as RuntimeParticlesManager;
        if (ec)
        {
            battleBGCamera = ec.GetComponentInChildren<Camera>();
        }

    }
    // Use this for initialization
    void Start()
    {
        // Marks the counter dirty and the skills uninitialised so the first Update animates the
        // label and builds the skill queue; AddHPBar does nothing here if Init already created the
        // bar.
        _dirty = true;
        resuming = true;
        skillInitialized = false;
        AddHPBar();
    }

    /// <summary>
    /// Adds the HP bar prefab once, for a living enemy, and caches the turn label inside it.
    /// </summary>
    void AddHPBar()
    {
        //Check if there's an existing HP bar, if exists return
        if (hpBar != null || IsDead())
        {
            return;
        }
        D.Log("add bar");
        //Scale and pos for HPBar is being set in edit mode
        hpBar = Instantiate(Resources.Load("Puzzle/hp_bar")) as GameObject;
        Vector3 ActualSize = hpBar.transform.localScale;
        Vector3 ActualPos = hpBar.transform.localPosition;
        hpBar.transform.parent = gameObject.transform;
        hpBar.transform.localScale = ActualSize;
        hpBar.transform.localPosition = ActualPos;
        // The first UILabel found in hierarchy order, including inactive children, becomes the
        // turn counter and sets the label's resting scale.
        UILabel[] uiLabels = GetComponentsInChildren<UILabel>(true);
        foreach (UILabel label in uiLabels)
        {
            if (label)
            {
                _LabelTurn = label;
                originalLocalScale = _LabelTurn.transform.localScale;
                break;
            }
        }
    }

    /// <summary>
    /// After resuming, rebuilds the skill queue, which also queues the first active skill, and lets
    /// each status effect reinitialise; dead enemies are skipped.
    /// </summary>
    public void ReInit()
    {
        if (IsDead())
        {
            return;
        }
        GenerateAttackSequenceQueue();
        var statusEffectBases = GetComponents<StatusEffectBase>();
        foreach (var item in statusEffectBases)
        {
            item.ReInitDueToResume();
        }
    }

    /// <summary>
    /// Resets HP and AP to base and clears only the AP and HP modifiers. It maps the unit element
    /// onto a tile type, leaving Type unchanged when there is no mob unit. UpdateData calls this
    /// before it sets _attackInterval and the start cooldown, so the counter reset here is
    /// overwritten straight after.
    /// </summary>
    public void Init()
    {
        this._HP = this._baseHP;
        this._AP = this._baseAP;
        this.APModifier = 0;
        this.HPModifier = 0;
        if (mobUnit != null)
        {
            switch (mobUnit.getMetaUnit().UnitElement)
            {
                case MUnit.enumUnitElement.eRED:
                    Type = BaseType = Tile.TileType.kRed;
                    break;
                case MUnit.enumUnitElement.eBLUE:
                    Type = BaseType = Tile.TileType.kBlue;
                    break;
                case MUnit.enumUnitElement.eGREEN:
                    Type = BaseType = Tile.TileType.kGreen;
                    break;
                case MUnit.enumUnitElement.eYELLOW:
                    Type = BaseType = Tile.TileType.kYellow;
                    break;
                case MUnit.enumUnitElement.ePURPLE:
                    Type = BaseType = Tile.TileType.kPurple;
                    break;
            }
            this._color = (int)mobUnit.getMetaUnit().UnitElement;
        }
        D.Log("Type:"+Type.ToString());
        // Bar creation, colouring and boss rescaling must run in this order: SetHPBarColor caches
        // the container and fill sprites that ReScaleBossHPBar then resizes.
        this.AddHPBar();
        this.SetHPBarColor();
        ReScaleBossHPBar();
        DisableTurns = false;
        ResetUnitActionCounter();
        // Left empty here; the first Update fills it through GenerateAttackSequenceQueue.
        attackSequenceQueue = new List<SkillEnemyBase>();
        // Moves the whole enemy hierarchy onto the enemy camera's layer.
        if (battleManager)
        {
            SetLayerRecursively(this.gameObject, battleManager.EnemyCamera.gameObject.layer);
        }
    }

    /// <summary>
    /// For "boss_group" units only, moves the bar, widens the container and fill along x, and
    /// repositions the turn number and, when present, the tutorial pointer; y and z are kept.
    /// </summary>
    private void ReScaleBossHPBar()
    {
        if (mobUnit != null && mobUnit.GetFileName() == "boss_group")
        {
            Transform hpBarTransform = transform.Find("hp_bar(Clone)");
            hpBarTransform.localPosition = new Vector3(m_bossHpBarX, hpBarTransform.localPosition.y, hpBarTransform.localPosition.z);

            _HPBarContainer.transform.localScale = new Vector3(m_bossHPContainerScaleX, _HPBarContainer.transform.localScale.y, _HPBarContainer.transform.localScale.z);
            _HPFillBar.transform.localScale = new Vector3(m_bossHPForeScaleX, _HPFillBar.transform.localScale.y, _HPFillBar.transform.localScale.z);

            Transform turnTransform = transform.Find("hp_bar(Clone)/turn");
            turnTransform.localPosition = new Vector3(m_bossTurnNumberX, turnTransform.localPosition.y, turnTransform.localPosition.z);

            Transform tutorialTransform = transform.Find("hp_bar(Clone)/tutorialPointeeEnemyTurns");
            if (tutorialTransform)
            {
                tutorialTransform.localPosition = new Vector3(m_bossTutorialPointeeX, tutorialTransform.localPosition.y, tutorialTransform.localPosition.z);
            }
        }
    }

    /// <summary>
    /// If the enemy is inactive it only hides the bar and caches nothing. Otherwise it caches the
    /// first filled sprite as the HP fill and sets fill, container and turn-container sprite names
    /// by Type. MakePixelPerfect resizes the container sprites to their native size, which
    /// ReScaleBossHPBar then overrides along x for bosses.
    /// </summary>
    public void SetHPBarColor()
    {
        if (!this.gameObject.activeSelf)
        {
            this.hpBar.SetActive(false);
            return;
        }

        UIFilledSprite[] uiSprites = GetComponentsInChildren<UIFilledSprite>(true);
        foreach (UIFilledSprite sprite in uiSprites)
        {
            if (sprite)
            {
                _HPFillBar = sprite;
                break;
            }
        }
        this._HPFillBar.spriteName = this.spriteNameBar[(int)Type];

        var parentTransform = this.transform.Find("hp_bar(Clone)");
        this._HPBarContainer = parentTransform.Find("hp_container").GetComponent<UISprite>();
        this._HPBarContainer.spriteName = this.spriteNameContainer[(int)Type];
        this._HPBarContainer.MakePixelPerfect();

        this._TurnContainer = parentTransform.Find("turn_container").GetComponent<UISprite>();
        this._TurnContainer.spriteName = this.spriteNameCounter[(int)Type];
        this._TurnContainer.MakePixelPerfect();

    }

    /// <summary>
    /// Recolours the bar, refreshes the fill and restarts the countdown from the interval; used
    /// after direct stat setup and after a revive.
    /// </summary>
    public void InitUnit()
    {
        this.SetHPBarColor();
        this.UpdateHPBar();       
        TurnsBeforeAttack = this._attackInterval;
    }
    /// <summary>
    /// Restarts the countdown and flags the label for its transition animation.
    /// </summary>
    public void ResetUnitActionCounter()
    {
        TurnsBeforeAttack = this._attackInterval;
        _dirty = true;
    }

    /// <summary>
    /// Clamps HP at 0, then fills by _HP / _baseHP, e.g. 250 of 1000 gives 0.25; HPModifier has no
    /// effect on the bar.
    /// </summary>
    private void UpdateHPBar()
    {
        if (this._HP < 0)
        {
            this._HP = 0;
        }
        float fillValue = (float)_HP / _baseHP;
        if (_HPFillBar)
        {
            _HPFillBar.fillAmount = fillValue;
        }
    }

    // Update is called once per frame
    void Update()
    {
        // The skill queue is built on the first frame, not in Start, so skills added by UpdateData
        // after instantiation are already present.
        if (!skillInitialized)
        {
            skillInitialized = true;
            GenerateAttackSequenceQueue();
        }
        UpdateHPBar();
        // The turn animation runs only when flagged and a label exists; the flag is cleared either
        // way.
        if (_dirty && _LabelTurn)
        {
            this.TransitionToNextTurn();
        }
        _dirty = false;
        // A one-shot request: the flag is consumed and the drop-in plays with no delay.
        if (_enableTransitionIn)
        {
            _enableTransitionIn = false;
            EnemyTransitionIn(0f);
        }
    }
    /// <summary>
    /// The attack is due once the countdown reaches 0 or below, e.g. an interval of 3 becomes due
    /// after three decrements.
    /// </summary>
    public bool WillEnemyAttack()
    {
        return (TurnsBeforeAttack <= 0);
    }

    /// <summary>
    /// Per-turn step: zero the modifiers, tick status effects, count down unless turns are
    /// disabled, then queue skills. The countdown is not reset here; that happens when the attack
    /// laser lands.
    /// </summary>
    public bool UpdateCounters()
    {
        ResetModifiers();
        var statusEffectBases = GetComponents<StatusEffectBase>();
        foreach (var item in statusEffectBases)
        {
            item.UpdateCounters();
        }
        _dirty = true;
        if (!DisableTurns)
        {
            TurnsBeforeAttack--;
        }
        bool result = WillEnemyAttack();

        // Skills that are not part of the attack sequence are checked every turn whatever the
        // countdown; only the first one found is queued, to the special list if it interrupts the
        // player, otherwise to the normal list.
        List<SkillEnemyBase> normalSkill = GetTriggeredSkill();
        if (normalSkill != null && normalSkill.Count > 0)
        {
            result = true;

            if (normalSkill.Count > 0)
            {
                SkillEnemyBase skill = normalSkill[0];
                if (skill.NeedToInterruptPlayer)
                {
                    puzzle.EnemyAttackSpecialSkillList.Add(skill);
                }
                else
                {
                    puzzle.EnemyAttackNormalSkillList.Add(skill);
                }
            }
        }

        // On an attack turn the cycle count rises before the queue is read, so a skill with
        // TurnsToStart 1 qualifies on the first attack; cooldowns tick after the pick.
        if (WillEnemyAttack())
        {
            attackCycles++;
            ExecuteAttackSequenceFromQueue();
            updateSkillsCooldown();
        }
        return result;
    }
    /// <summary>
    /// IsAlive and IsDead are exact complements at the 0 boundary.
    /// </summary>
    public bool IsAlive()
    {
        return (this._HP > 0);
    }
    public bool IsDead()
    {
        return (this._HP <= 0);
    }

    public int TurnsToAttack()
    {
        return TurnsBeforeAttack;
    }

    /// <summary>
    /// Damage is the floored actual AP times the multiplier, e.g. AP 125 x 1.5 gives 187, aimed at
    /// the puzzle's player attack point with no delay. isAttacking is cleared when the laser lands.
    /// </summary>
    public void AttackNormal(float extraMultiplier = 1f)
    {
        isAttacking = true;
        AttackNormalWithScaleUp(Mathf.FloorToInt(this.GetActualAP() * extraMultiplier), puzzle._playerAttackPoint, PuzzleConstants.Instance.MobAttakAnimSpeed, 0f);

    }
    // damageValue _baseAP
    public void AttackNormal(int damageValue, GameObject target, float flightDuration, float delay)
    {
        // Play enemy attack sound.
        EvbeDor.Service.Get<SoundService>().Play("White_explosion", SoundOpt.None, "White_explosion", true, 1f, 1f, 128, delay);
        // Get screen coordinates of this enemy.
        Vector3 enemyScreenCoordinates = battleManager.EnemyCamera.WorldToScreenPoint(this.transform.position);
        // Convert screen coordinates to world coordinates for laser to originate from the enemy.
        Vector3 enemyWorldCoordinates = battleManager.PuzzleCamera.ScreenToWorldPoint(enemyScreenCoordinates);
        // Create laser and set its coordinates and rotation to ones of this enemy. 
        GameObject enemyLaser = Instantiate(BattlePrefabsManager.Instance.ParticleLasers[(int)this.Type], enemyWorldCoordinates, this.transform.rotation) as GameObject;

        // This overload fires a laser straight away with no avatar tween: the enemy position goes
        // through the enemy camera to screen space and back out through the puzzle camera, and the
        // laser leaves after delay + 0.5 s. The completion parameters (Damage, laser, target) are
        // read by index 0, 1, 2 in OnCompleteTweenAddExplodeParticles.
        this._attackTweener = HOTween.To(enemyLaser.transform, flightDuration,
            new TweenParms().Prop("position", target.transform.position)
                .Delay(delay + 0.5f)
                .OnComplete(this.OnCompleteTweenAddExplodeParticles, new Damage(damageValue), enemyLaser, target)
           );
    }
    /// <summary>
    /// Coroutine form of the attack animation. It appends the same grow step, a plain interval for
    /// the hold and the shrink step; its laser always carries damage 1 and it finishes within the
    /// frame it starts.
    /// </summary>
    public IEnumerator AttackAnim()
    {
        Transform child = animatedAvatar.transform.GetChild(0);
        bool callPlay = false;
        if (attackSequence == null ||attackSequence.isComplete)
        {
            attackSequence = new Sequence(new SequenceParms());
            callPlay = true;
            originalScale = child.localScale;
            originalPos = child.localPosition;
        }
        attackSequence.Append(
            HOTween.To(
            child,
            inTiming,
            new TweenParms()
            .Prop("localScale", originalScale * attackScaling)
            .Ease(inEasing)
            .OnComplete(this.AddAttackTweener, 1, puzzle._playerAttackPoint, PuzzleConstants.Instance.MobAttakAnimSpeed)
            .Prop("localPosition", originalPos + new Vector3(0, -30, -10))));

        attackSequence.AppendInterval(holdTiming);
        attackSequence.Append(
            HOTween.To(
            child,
            outTiming,
            new TweenParms()
            .Prop("localScale", originalScale)
            .Ease(outEasing)
            .Prop("localPosition", originalPos)));
        if (callPlay)
        {
            attackSequence.Play();
        }
        yield break;
    }

    /// <summary>
    /// Starts a new sequence and records the resting transform only when none is running; otherwise
    /// it appends, so a second attack plays from 0.3 s to 0.6 s with the default timings. The grow
    /// step scales by attackScaling, moves 30 down and -10 in z, and fires the laser when it
    /// completes; an avatar-less enemy skips the attack.
    /// </summary>
    public void AttackNormalWithScaleUp(int damageValue, GameObject target, float flightDuration, float delay)
    {
        if (animatedAvatar == null)
        {
            return;
        }
        Transform animTransform = animatedAvatar.transform.GetChild(0);
        bool callPlay = false;
        if (attackSequence == null||attackSequence.isComplete)
        { 
            attackSequence = new Sequence(new SequenceParms());
            callPlay = true;
            originalScale = animTransform.localScale;
            originalPos = animTransform.localPosition;
        }
        attackSequence.Append(
            HOTween.To(
            animTransform,
            inTiming,
            new TweenParms()
            .Prop("localScale", originalScale * attackScaling)
            .Ease(inEasing)
            .OnComplete(this.AddAttackTweener, damageValue, target, flightDuration)
            .Prop("localPosition", originalPos + new Vector3(0, -30, -10))));

        // Hold step: tweening to the already-reached scale keeps the pose for holdTiming seconds.
        attackSequence.Append(
            HOTween.To(
            animTransform,
            holdTiming,
            new TweenParms()
            .Prop("localScale", originalScale * attackScaling)));
        attackSequence.Append(
            HOTween.To(
            animTransform,
            outTiming,
            new TweenParms()
            .Prop("localScale", originalScale)
            .Ease(outEasing)
            .Prop("localPosition", originalPos)));

        if (callPlay)
        {
            attackSequence.Play();
        }
    }


    /// <summary>
    /// Unpacks the parameters in the order AttackNormalWithScaleUp passes them: damage, target,
    /// flight time. The laser starts at the avatar's visual centre, mapped from enemy-camera screen
    /// space into the puzzle camera's world and shifted -10 in z, and flies with no delay.
    /// </summary>
    public void AddAttackTweener(TweenEvent data)
    {
        if (data.parms == null) return;
        int damageValue = (int)data.parms[0];
        GameObject target = data.parms[1] as GameObject;
        float flightDuration = (float)data.parms[2];
        // Play enemy attack sound.
        EvbeDor.Service.Get<SoundService>().Play("White_explosion", SoundOpt.None, "White_explosion", true, 1f, 1f, 128);
        // Get screen coordinates of this enemy.

		Vector3 enemyScreenCoordinates = GetEnemyCenterScreen();

        // Convert screen coordinates to world coordinates for laser to originate from the enemy.
        Vector3 enemyWorldCoordinates = battleManager.PuzzleCamera.ScreenToWorldPoint(enemyScreenCoordinates)
            - new Vector3(0, 0, 10);

        // Create laser and set its coordinates and rotation to ones of this enemy. 
        GameObject enemyLaser = Instantiate(BattlePrefabsManager.Instance.ParticleLasers[(int)this.Type], enemyWorldCoordinates, this.transform.rotation) as GameObject;

        this._attackTweener = HOTween.To(enemyLaser.transform, flightDuration,
            new TweenParms().Prop("position", target.transform.position)
                .OnComplete(this.OnCompleteTweenAddExplodeParticles, new Damage(damageValue), enemyLaser, target)
           );
    }

	/// <summary>
	/// True only while the attack sequence is still running and the laser has not landed; it turns
	/// false at impact even if the shrink step is still playing.
	/// </summary>
	public bool IsAttacking()
	{
		return (attackSequence != null && !attackSequence.isComplete && isAttacking);
	}

    /// <summary>
    /// isAttacking is cleared before anything else. The Unity null check stops work on a destroyed
    /// controller. The explosion, player damage, laser removal and countdown reset all happen at
    /// impact, so the next countdown starts only when the laser lands.
    /// </summary>
    private void OnCompleteTweenAddExplodeParticles(TweenEvent data)
    {
        isAttacking = false;
        if (data.parms != null)
        {
            if (this == null) {
                return;
            }
            Damage damage = data.parms[0] as Damage;
            GameObject target = data.parms[2] as GameObject;
            GameObject explosionParticle = Instantiate(BattlePrefabsManager.Instance._particleExplosions[(int)Type], target.transform.position, this.transform.rotation) as GameObject;
            // Moves the explosion 1.3 units along -z from the target.
            explosionParticle.transform.Translate(0, 0, -1.3f);
            this.DealDamageToPlayer(damage, target);
            Destroy((data.parms[1] as GameObject));
            this.ResetUnitActionCounter();
            _dirty = true;
        }
    }

    /// <summary>
    /// Returns early if the controller, target, damage or battle manager is missing. Damage below 1
    /// is raised to 1 before the battle manager applies it.
    /// </summary>
    private void DealDamageToPlayer(Damage dmg, GameObject target)
    {
        if (this == null) {
            return;
        }
        if (target == null) {
            return;
        }
        if (dmg == null) {
            return;
        }
        if (battleManager == null) {
            return;
        }
        GameObject damageLabel = Instantiate(BattlePrefabsManager.Instance._damageLabelPrefabForPlayer, target.transform.position - new Vector3(0, 0, 10), this.transform.rotation) as GameObject;
        Vector3 actualDamageLabelScale = damageLabel.transform.localScale;
        if (dmg.Value < 1)
        {
            dmg.Value = 1; // Minimum damage is always 1.
        }
        battleManager.DealDamageToPlayer(dmg, this);

        // The label shows the player's LastDamageDealtToPlayer, the value after the battle
        // manager's own processing, not the raw dmg.Value.
        damageLabel.GetComponent<BattleDamage>().SetValue(battleManager.GetPlayer().LastDamageDealtToPlayer);
        damageLabel.GetComponent<UILabel>().color = PuzzleConstants.Instance.DamageToPlayerColor;
        damageLabel.transform.parent = target.transform.parent;
        damageLabel.transform.localScale = actualDamageLabelScale;
        // The label is hidden and handed to the target's BattleDamageManager queue when there is
        // one; without one it stays hidden.
        damageLabel.SetActive(false);
        BattleDamageManager manager = target.GetComponent<BattleDamageManager>();
        if (manager)
        {
            manager.AddDamageLabelToQueue(damageLabel);
        }
        if (battleBGCamera)
        {
            battleBGCamera.GetComponent<ShakeObject>()._enableShake = true;
        }
    }

    /// <summary>
    /// Call before a run of TestDamage calls so the prediction starts from the real HP.
    /// </summary>
    public void ResetTestDamage()
    {
        _HPForTestingDamage = _HP;
    }

    /// <summary>
    /// Returns true if stack's HP is 0 or below.
    /// </summary>
    public bool TestDamage(int testDamageValue)
    {
        // Subtracts cumulatively: with HP 100, testing 60 returns false (40 left), then testing 50
        // returns true (-10).
        bool enemyDies = false;
        _HPForTestingDamage -= testDamageValue;
        enemyDies = _HPForTestingDamage <= 0;
        return enemyDies;
    }

    /// <summary>
    /// Returns true if stack's HP is 0 or below
    /// </summary>
    public bool TestDamage(int testDamageValue, Tile.TileType damageType)
    {
        // Matches ReceiveDamage's calculation, element multiplier then each status effect's test
        // hook, but it always floors and applies no minimum of 1. Example: 100 at a 1.5 multiplier
        // gives 150, at 0.5 gives 50.
        float typeMultiplier = battleManager.GetAttackElementMultiplier(damageType, Type);
        int calculatedDamageValue = Mathf.FloorToInt(testDamageValue * typeMultiplier);

        var eff = this.GetComponents<StatusEffectBase>();
        foreach (var stats in eff)
        {
            calculatedDamageValue = stats.PreProcessIncomingDamageTest(calculatedDamageValue, damageType);
        }

        bool enemyDies = false;
        _HPForTestingDamage -= calculatedDamageValue;
        enemyDies = _HPForTestingDamage <= 0;
        return enemyDies;
    }

    /// <summary>
    /// Reads the prediction left by the TestDamage calls since the last ResetTestDamage.
    /// </summary>
    public bool WillBeDead()
    {
        return (_HPForTestingDamage <= 0);
    }

    /// <summary>
    /// Runs once. The start point is the world y of a screen point 15 px above the top edge (1095
    /// px on a 1080 px screen), and the enemy is lifted by that offset. After the delay it falls in
    /// 0.5 s to 0.05 below its home, triggers HPBarTransitionIn on landing, then settles into place
    /// in 0.05 s.
    /// </summary>
    public void EnemyTransitionIn(float delay)
    {
		if (transitionedAlready) {
			return;
		}
		transitionedAlready = true;
        const float inDuration = 0.5f;
        // Play enemy entry sound effect.
        EvbeDor.Service.Get<SoundService>().Play("SFX_ENEMY_SPAWN_1", SoundOpt.None, string.Empty, true, 1f, 1f, 128);

        this.gameObject.SetActive(true);
        // Translate player position to camera space.
        Vector3 enemyCoordinatesOnScreen = new Vector3(0f, Screen.height + 15f, 0f);
        Vector3 enemyCameraCoordinates = battleManager.EnemyCamera.ScreenToWorldPoint(enemyCoordinatesOnScreen);

        float dropOffset = enemyCameraCoordinates.y - this.transform.position.y;

        // Get target position for the in animation. Should be where the enemy currently is.
        Vector3 endPosition = this.transform.position;

        // Drop the transform from offscreen.
        this.transform.position += new Vector3(0, dropOffset, 0);

        Sequence enemyDropOnlySequence = new Sequence();
        {
            enemyDropOnlySequence.AppendInterval(delay);
            enemyDropOnlySequence.Append(
            HOTween.To(this.gameObject.transform, inDuration,
                new TweenParms()
                    .Prop("position", endPosition - new Vector3(0, 0.05f, 0))
                    .Ease(EaseType.EaseInExpo)
                    .OnComplete(this.HPBarTransitionIn)
            ));
            enemyDropOnlySequence.Append(HOTween.To(this.gameObject.transform, 0.05f, new TweenParms().Prop("position", endPosition).Ease(EaseType.EaseInOutExpo)));
        }

        enemyDropOnlySequence.Play();



        // The bar is hidden as soon as the sequence is set up so it is never seen during the fall;
        // HPBarTransitionIn shows it again.
        hpBarTransform = transform.Find("hp_bar(Clone)");
        if (hpBarTransform)
        {
            hpBarTransform.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Shows the bar 80 units below its place and slides it up in 0.15 s. Bosses also shake the
    /// background camera. The entry effect is picked by unit size, e.g. UnitSize 2 uses
    /// dropEnemy[1], and is skipped when that index is past the array or the slot is empty; units
    /// with no meta unit use the generic entry effect. Effects are placed at the origin of the
    /// enemy's parent.
    /// </summary>
    public void HPBarTransitionIn()
    {
        if (hpBarTransform)
        {
            hpBarTransform.gameObject.SetActive(true);
            Vector3 targetPos = hpBarTransform.localPosition;
            hpBarTransform.localPosition = targetPos - new Vector3(0, 80f, 0);
            HOTween.To(
                hpBarTransform,
                0.15f,
                new TweenParms()
                .Prop("localPosition", targetPos)
                .Ease(EaseType.EaseInOutExpo)
                );
        }
        // Shake the camera.
        if (this.isBoss && battleBGCamera)
        {
            battleBGCamera.GetComponent<ShakeObject>().DoVertical();
        }
        // Create enemy cloud explosion at its location. 
        if (this.metaUnit != null)
        {
            var index = this.metaUnit.UnitSize - 1;
            if (index < BattlePrefabsManager.Instance.dropEnemy.Length)
            {
                if (BattlePrefabsManager.Instance.dropEnemy[index])
                {
                    var EntryEffect = Instantiate(BattlePrefabsManager.Instance.dropEnemy[index]) as GameObject;
                    EntryEffect.transform.parent = this.transform.parent;
                    EntryEffect.transform.localScale = Vector3.one;
                    EntryEffect.transform.localPosition = Vector3.zero;
                }
            }
        }
        else
        {
            if (BattlePrefabsManager.Instance.enemyEntryEffect)
            {
                var EntryEffect = Instantiate(BattlePrefabsManager.Instance.enemyEntryEffect) as GameObject;
                EntryEffect.transform.parent = this.transform.parent;
                EntryEffect.transform.localScale = Vector3.one;
                EntryEffect.transform.localPosition = Vector3.zero;
            }
        }

    }

    /// <summary>
    /// Drops loot at most once, plays a size-matched explosion, fades every active sprite and label
    /// to transparent white over 1 s, switches particle systems off at once and deactivates the
    /// enemy after the fade.
    /// </summary>
    public void TransitionOut()
    {
        // Play enemy death sound effect.
        EvbeDor.Service.Get<SoundService>().Play("SFX_ENEMY_DEATH_1", SoundOpt.None, string.Empty, true, 1f, 1f, 128);

        DoDropAnimation();

        if (this.metaUnit != null)
        {
            var index = this.metaUnit.UnitSize - 1;
            if (index < BattlePrefabsManager.Instance.explodeEnemy.Length)
            {
                if (BattlePrefabsManager.Instance.explodeEnemy[index])
                {

                    var EntryEffect = Instantiate(BattlePrefabsManager.Instance.explodeEnemy[index]) as GameObject;
                    EntryEffect.transform.parent = this.transform.parent;
                    EntryEffect.transform.localScale = Vector3.one;
                    EntryEffect.transform.localPosition = Vector3.zero;
                }
            }
        }
        // Fade case and all. 
        float fadeOutTime = 1f;
        // Without the include-inactive flag only active sprites and labels are faded.
        UISprite[] sprites = GetComponentsInChildren<UISprite>();
        foreach (UISprite sprite in sprites)
        {
            HOTween.To(sprite, fadeOutTime, new TweenParms().Prop("color", new PlugColor(new Color(1, 1, 1, 0))));
        }
        ParticleSystem[] ps = GetComponentsInChildren<ParticleSystem>();
        foreach (ParticleSystem particle in ps)
        {
            particle.gameObject.SetActive(false);
        }

        UILabel[] labels = GetComponentsInChildren<UILabel>();
        foreach (UILabel label in labels)
        {
            HOTween.To(label, fadeOutTime, new TweenParms().Prop("color", new PlugColor(new Color(1, 1, 1, 0))));
        }
        StartCoroutine(DelayedSetActive(false, fadeOutTime));
    }

    /// <summary>
    /// Unity stops coroutines on a deactivated object, so this only completes if the enemy stays
    /// active through the delay.
    /// </summary>
    IEnumerator DelayedSetActive(bool isActive, float delay)
    {
        yield return new WaitForSeconds(delay);

        this.gameObject.SetActive(isActive);

    }

    private void OnTransitionOutComplete()
    {
        this.gameObject.SetActive(false);
    }

    /// <summary>
    /// Zeroes all four modifiers; see UpdateCounters for when it runs.
    /// </summary>
    void ResetModifiers()
    {
        APModifier = 0f;
        HPModifier = 0f;
        DefenseModifier = 0f;
        DamageModifier = 0f;
    }

    /// <summary>
    /// Spawns an explosion of the attacking element at the avatar's visual centre and registers it
    /// with the particle manager, which drops it again through the destroy callback. The damage is
    /// then scaled by element and, unless bypassed, by status effects, clamped to at least 1, shown
    /// and subtracted. HP may go below 0 here.
    /// </summary>
    public void ReceiveDamage(Damage damage, bool bypassStatusEffect = false, bool showExplosion = true)
    {
        GameObject explosionParticle = Instantiate(BattlePrefabsManager.Instance._particleExplosions[(int)damage.Type], Vector3.zero, this.transform.rotation) as GameObject;

        explosionParticle.transform.parent = this.transform.parent;
        explosionParticle.transform.localScale = Vector3.one;
        explosionParticle.transform.position = GetEnemyCenterWorld();

        if (psManager)
        {
            psManager.AddToEnemyExplosions(explosionParticle);
            DestroyPS ps = explosionParticle.GetComponent<DestroyPS>();
            if (ps)
            {
                ps.onDestroyCallback = psManager.RemoveFromEnemyExplosions;
            }
        }

		float typeMultiplier = battleManager.GetAttackElementMultiplier(damage.Type, Type);

		int calculatedDamageValue = damage.Value;
		// The multiply and floor are skipped when the multiplier is exactly 1, so the raw value
		// passes unchanged.
		if (typeMultiplier != 1f) {
		    calculatedDamageValue = Mathf.FloorToInt(damage.Value * typeMultiplier);
		}
        // Calculate damage after overkill and other special processing.
		if (!bypassStatusEffect) {
            var eff = this.GetComponents<StatusEffectBase>();
            foreach (var stats in eff)
            {
                calculatedDamageValue = stats.PreProcessIncomingDamage(calculatedDamageValue, damage.Type);
            }
		}

        GameObject damageLabel = Instantiate(BattlePrefabsManager.Instance._damageLabelPrefab, Vector3.zero, this.transform.rotation) as GameObject;
		damageLabel.GetComponent<BattleDamage>().RandomPlacement = false;
        Vector3 actualDamageLabelScale = damageLabel.transform.localScale;

        if (calculatedDamageValue < 1)
        {
            calculatedDamageValue = 1; // Minimum damage is always 1.
        }

        damageLabel.GetComponent<BattleDamage>().SetValue(calculatedDamageValue);
        damageLabel.transform.parent = this.transform.parent;
        // Label scale grows with the multiplier: neutral 1 gives 2.5x, 2 gives 3.5x and 0.5 gives
        // 2x the prefab's scale; it sits 100 units above the enemy at z -9.1.
        damageLabel.transform.localScale = actualDamageLabelScale * (1.5f + typeMultiplier);
        damageLabel.transform.localPosition = this.transform.localPosition + new Vector3(0,100f,-9.1f);
        damageLabel.GetComponent<UILabel>().color = PuzzleConstants.Instance.GetDamageLabelColor(damage.Type);

        BattleAchievementTracker.Instance.IncrementDamageCounter(calculatedDamageValue);

        this._HP -= calculatedDamageValue;
        _enableShake = true;
        damageLabel.SetActive(false);

        // The damage label queue is added on demand the first time this enemy is hit.
        if (GetComponent<BattleDamageManager>() == null)
        {
            gameObject.AddComponent<BattleDamageManager>();
        }
        GetComponent<BattleDamageManager>().AddDamageLabelToQueue(damageLabel);
        // Play sound effect.
        EvbeDor.Service.Get<SoundService>().Play("SFX022_HitWeaponThrow", SoundOpt.None, string.Empty, true, 1f, 1f, 128);
    }

    /// <summary>
    /// Loads totals into both current and base stats, marks bosses and runs Init. Cooldowns are set
    /// after Init, e.g. normal 3 and start 1 means the first attack after one turn and then every
    /// three. LoadSkill adds the skill components before the first Update builds the queue, and the
    /// avatar's resting scale and position are recorded last.
    /// </summary>
    public void UpdateData(MobUnit mobInfo)
    {
        this._HP = this._baseHP = mobInfo.GetTotalHP();
        this._AP = this._baseAP = mobInfo.GetTotalAttack();
        this.mobUnit = mobInfo;
        BossUnit boss = mobUnit as BossUnit;
        if (boss != null)
        {
            isBoss = true;
        }
        this.metaUnit = mobUnit.getMetaUnit();
        D.Log("updating data for " + mobUnit.GetFileName() + "|" + mobUnit.unit_id);
        MMobGroup mobGroup = mobUnit.GetMobGroup();
        this.Init();
        this._attackInterval = mobGroup.GetNormalCooldown();
		this.TurnsBeforeAttack = mobGroup.GetStartCooldown();
		D.Log("cd : "+this._attackInterval+"|"+this.TurnsBeforeAttack);
        LoadSkill();
        this.UpdateHPBar();
        if (animatedAvatar)
        {
            Transform animTransform = animatedAvatar.transform.GetChild(0);
            originalScale = animTransform.localScale;
            originalPos = animTransform.localPosition;
        }
        else
        {
            D.Log("MISSING AVATAR");
        }
    }

    /// <summary>
    /// Rebuilds the avatar of a living enemy from its unit prefab. It re-derives Type, adds a
    /// UIPanel, copies this object's layer down the avatar, zeroes the "bot" anchor, applies boss
    /// scaling and recolours the bar.
    /// </summary>
    public void ReloadAvatar()
    {
        if (mobUnit == null) return;
        if (_HP <= 0) return;
        GameObject avatarPrefab = mobUnit.GetFullUnitPrefab();
        if (avatarPrefab)
        {
            if (this.mobUnit != null)
            {
                switch (this.mobUnit.getMetaUnit().UnitElement)
                {
                    case MUnit.enumUnitElement.eRED:
                        this.Type = this.BaseType = Tile.TileType.kRed;
                        break;
                    case MUnit.enumUnitElement.eBLUE:
                        this.Type = this.BaseType = Tile.TileType.kBlue;
                        break;
                    case MUnit.enumUnitElement.eGREEN:
                        this.Type = this.BaseType = Tile.TileType.kGreen;
                        break;
                    case MUnit.enumUnitElement.eYELLOW:
                        this.Type = this.BaseType = Tile.TileType.kYellow;
                        break;
                    case MUnit.enumUnitElement.ePURPLE:
                        this.Type = this.BaseType = Tile.TileType.kPurple;
                        break;
                }
            }
            GameObject avatar = Instantiate(avatarPrefab) as GameObject;
            avatar.SetActive(true);
            avatar.AddComponent<UIPanel>();
            SetLayerRecursively(avatar, this.gameObject.layer);
            Transform meshParent = this.transform.Find ("bot");
            meshParent.transform.localPosition = Vector3.zero;
            avatar.transform.parent = meshParent.transform;
            avatar.transform.localPosition = Vector3.zero;
            animatedAvatar = avatar;
            GameUtility.setBossScale(avatar, (mobUnit.GetFileName() == "boss_group"));
            this.SetHPBarColor();
            ReScaleBossHPBar();
        }
        else
        {
            D.Log("missing avatar");
        }
    }

    /// <summary>
    /// Attaches the avatar under "bot" before UpdateData, which reads the avatar's first child to
    /// record the resting attack pose.
    /// </summary>
    public static EnemyController LoadFromFile(MobUnit mobInfo)
    {
        GameObject mobObject = Instantiate(Resources.Load("Puzzle/mob_prefab_v3")) as GameObject;

        EnemyController enemy = mobObject.GetComponent<EnemyController>();
        GameObject avatarPrefab = mobInfo.GetFullUnitPrefab();
        if (avatarPrefab)
        {
            GameObject avatar = Instantiate(avatarPrefab) as GameObject;
            avatar.SetActive(true);
            avatar.transform.parent = mobObject.transform.Find ("bot").transform;
            avatar.transform.localPosition = Vector3.zero;
            enemy.animatedAvatar = avatar;
            GameUtility.setBossScale(avatar, (mobInfo.GetFileName() == "boss_group"));
        }
        enemy.UpdateData(mobInfo);

        return enemy;
    }

    /// <summary>
    /// Builds an enemy from explicit stats with no mob unit, so element mapping, skill loading and
    /// the mob-group cooldowns are not used; the avatar is always boss-scaled and the countdown
    /// starts at the given turn count.
    /// </summary>
    public static EnemyController LoadEnemyWithStats(int id, int hp, int ap, int turns, Tile.TileType type)
    {
        GameObject mobObject = Instantiate(Resources.Load("Puzzle/mob_prefab_v3")) as GameObject;

        EnemyController enemy = mobObject.GetComponent<EnemyController>();
        Unit unit = new Unit((uint)id);

        GameObject avatarPrefab = unit.GetFullUnitPrefab();
        if (avatarPrefab)
        {
            GameObject avatar = Instantiate(avatarPrefab) as GameObject;
            avatar.SetActive(true);
            avatar.transform.parent = mobObject.transform.Find("bot").transform;
            avatar.transform.localPosition = Vector3.zero;
            enemy.animatedAvatar = avatar;
            GameUtility.setBossScale(avatar, true);
        }
        else
        {
            D.Log("unit not found");
        }
        enemy._HP = enemy._baseHP = hp;
        enemy._AP = enemy._baseAP = ap;
        enemy._attackInterval = turns;
        enemy._color = (int)type;
        enemy.BaseType = enemy.Type = type;

        enemy.AddHPBar();
        enemy.InitUnit();

        return enemy;
    }

    void OnDestroy()
    {
        if (_attackTweener != null)
        {
            Transform laser = _attackTweener.target as Transform;
            _attackTweener.Kill();
            if (laser != null)
            {
                Destroy(laser.gameObject);
            }
        }

    }

    /// <summary>
    /// Rebuilds the queue from the AttackSequence skills sorted by priority, then runs
    /// ExecuteAttackSequenceFromQueue at once, so building the queue also queues the first eligible
    /// skill into the puzzle's lists.
    /// </summary>
    private void GenerateAttackSequenceQueue()
    {
        if (attackSequenceQueue == null)
        {
            attackSequenceQueue = new List<SkillEnemyBase>();
        }
        attackSequenceQueue.Clear();
        var statusEffectBases = this.GetComponents<SkillEnemyBase>();
        foreach (var skill in statusEffectBases)
        {
            if (skill.TriggerType == SkillTrigger.AttackSequence)
            {
                attackSequenceQueue.Add(skill);
            }
        }

        attackSequenceQueue.Sort(new SortByPriority());

        ExecuteAttackSequenceFromQueue();
    }

    /// <summary>
    /// Walks the queue in priority order and queues only the first active skill, to the special
    /// list when it interrupts the player; an empty queue logs and queues nothing.
    /// </summary>
    public void ExecuteAttackSequenceFromQueue()
    {
        if (attackSequenceQueue.Count <= 0)
        {
            D.Log("Attack Queue is zero, something went wrong");
        }
        foreach (var skill in attackSequenceQueue)
        {
            if (IsSkillActive(skill))
            {
                if (skill.NeedToInterruptPlayer)
                {
                    puzzle.EnemyAttackSpecialSkillList.Add(skill);
                }
                else
                {
                    puzzle.EnemyAttackNormalSkillList.Add(skill);
                }

                break;
            }
        }
    }

    IEnumerator WaitBeforeUsingSkill()
    {
        D.Log("reinit");
        yield return new WaitForEndOfFrame();
        D.Log("yielded");
    }

    /// <summary>
    /// Needs all three: enough attack cycles, e.g. TurnsToStart 2 qualifies from the second cycle
    /// on; a cooldown counter of exactly 0; and the skill's own CanUseSkill check. At the first
    /// Update, attackCycles is 0, so only skills with TurnsToStart 0 or less qualify.
    /// </summary>
    private bool IsSkillActive(SkillEnemyBase skillEnemyBase)
    {
        if (skillEnemyBase.TurnsToStart <= attackCycles && skillEnemyBase.CoolDownCounter == 0 && skillEnemyBase.CanUseSkill())
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Ticks every queued skill's cooldown once per attack cycle, after that cycle's skill was
    /// picked.
    /// </summary>
    private void updateSkillsCooldown()
    {
        foreach (var skill in attackSequenceQueue)
        {
            skill.updateCooldown();
        }
    }

    /// <summary>
    /// Returns the non-AttackSequence skills whose CanUseSkill passes, or an empty list when none
    /// do.
    /// </summary>
    private List<SkillEnemyBase> GetTriggeredSkill()
    {
        var result = new List<SkillEnemyBase>();

        var statusEffectBases = this.GetComponents<SkillEnemyBase>();
        foreach (var skill in statusEffectBases)
        {
            if (skill.TriggerType == SkillTrigger.AttackSequence)
            {
                continue;
            }
            if (skill.CanUseSkill())
            {
                result.Add(skill);
            }
        }
        return result;
    }

    /// <summary>
    /// Uses the modified maximum: 500 HP of base 1000 with HPModifier 0.25 gives 500 / 1250 = 0.4,
    /// while the bar shows 0.5.
    /// </summary>
    public float HPPercent()
    {
        return (float)_HP / (float)(GetActualMaxHP());
    }

    /// <summary>
    /// GetComponentsInChildren includes the root and, with true, inactive children, so the whole
    /// hierarchy changes layer.
    /// </summary>
    public static void SetLayerRecursively(GameObject go, int layerNumber)
    {
        if (go == null) return;
        foreach (Transform trans in go.GetComponentsInChildren<Transform>(true))
        {
            trans.gameObject.layer = layerNumber;
        }
    }

    /// <summary>
    /// Drops only when loot is set and has not dropped yet.
    /// </summary>
    void DoDropAnimation()
    {
        if (lootOnDeath == null) return;
        if (droppedLoot) return;
        DropLoot();
        droppedLoot = true;
    }

    /// <summary>
    /// Spawns another loot object only after a first drop has happened.
    /// </summary>
    public void ReDropLoot()
    {
        if (droppedLoot == false) return;
        DropLoot();
    }

    private void DropLoot()
    {
        // Reward Loot on drop		
        GameObject loot = Instantiate(Resources.Load("Puzzle/loot")) as GameObject;
        // For reward type 3 the icon tier comes from the reward unit in event quests and from this
        // enemy's own unit otherwise.
        BattleLoot battleLoot = loot.GetComponent<BattleLoot>();
        battleLoot.SetLoot(lootOnDeath);
        if (lootOnDeath.RewardType == 3)
        {
			if (QuestStatus.isEvent) {
				Unit unit = new Unit (mobUnit.reward_item.rw);
				if (unit != null) {
					battleLoot.SetDarumaIcon(unit.getMetaUnit().RarityTier);
				} else {
					battleLoot.SetDarumaIcon(mobUnit.getMetaUnit().RarityTier);
				}
			} else {
				battleLoot.SetDarumaIcon(mobUnit.getMetaUnit().RarityTier);
			}
        }
        battleLoot.unitIdThatDropped = mobUnit.unit_id;

        Vector3 ActualSize = loot.transform.localScale;
        // Parented to the board sprite with its prefab scale kept, then placed where the enemy
        // appears by mapping through the enemy camera to the puzzle camera, and pushed 57 units
        // along local z.
        loot.transform.parent = puzzle._boardSprite;
        loot.transform.localScale = ActualSize;

        Vector3 enemyScreenCoordinates = battleManager.EnemyCamera.WorldToScreenPoint(this.transform.position);
        loot.transform.position = battleManager.PuzzleCamera.ScreenToWorldPoint(enemyScreenCoordinates);
        loot.transform.localPosition += new Vector3(0, 0, 57f);

        puzzle.OnScreenLoot.Add(loot);
        droppedLoot = true;
    }

    /// <summary>
    /// "boss_group" units read the boss table and all others the mob table, keyed by the group id
    /// as a string; each special entry becomes a skill component through ParseSkill.
    /// </summary>
    void LoadSkill()
    {
        if (mobUnit.GetFileName() == "boss_group")
        {
            MetaTable<MBossGroup> bossGroupTable = (MetaTable<MBossGroup>)GameUtility.GetMetaManager().GetMetaTable("boss_group");
            MBossGroup bossGroup = bossGroupTable.data[mobUnit.gi.ToString()];
            if (bossGroup != null && bossGroup.special != null)
            {
                foreach (var skill in bossGroup.special)
                {
                    ParseSkill(skill.Value);
                }
            }
        }
        else
        {
            MetaTable<MMobGroup> mobGrouptable = (MetaTable<MMobGroup>)GameUtility.GetMetaManager().GetMetaTable("mob_group");
            MMobGroup bossGroup = mobGrouptable.data[mobUnit.gi.ToString()];
            if (bossGroup != null && bossGroup.special != null)
            {
                foreach (var skill in bossGroup.special)
                {
                    ParseSkill(skill.Value);
                }
            }
        }
    }

    /// <summary>
    /// Coloured variants share one component class and differ only by the tile type passed in;
    /// RandomConvertGem passes kEmpty. SelfRevive adds no component and fills the revive list
    /// instead, and unknown ids are ignored.
    /// </summary>
    void ParseSkill(MMobSpecialSkill skillInfo)
    {
        switch ((MobSkillType)skillInfo.MobSpecialId)
        {
            case MobSkillType.ExtraAttack:
            {
                var skill = this.gameObject.AddComponent<SkillEnemyExtraAttack>();
                skill.initWithMMobSpecialSkill(skillInfo);
                break;
            }
            case MobSkillType.RedShield:
            {
                var skill = this.gameObject.AddComponent<SkillEnemyShield>();
                skill.initWithMMobSpecialSkill(skillInfo, Tile.TileType.kRed);
                break;
            }
            case MobSkillType.BlueShield:
            {
                var skill = this.gameObject.AddComponent<SkillEnemyShield>();
                skill.initWithMMobSpecialSkill(skillInfo, Tile.TileType.kBlue);
                break;
            }
            case MobSkillType.GreenShield:
            {
                var skill = this.gameObject.AddComponent<SkillEnemyShield>();
                skill.initWithMMobSpecialSkill(skillInfo, Tile.TileType.kGreen);
                break;
            }
            case MobSkillType.YellowShield:
            {
                var skill = this.gameObject.AddComponent<SkillEnemyShield>();
                skill.initWithMMobSpecialSkill(skillInfo, Tile.TileType.kYellow);
                break;
            }
            case MobSkillType.PurpleShield:
            {
                var skill = this.gameObject.AddComponent<SkillEnemyShield>();
                skill.initWithMMobSpecialSkill(skillInfo, Tile.TileType.kPurple);
                break;
            }
            case MobSkillType.SelfRevive:
            {
                InitializeReviveList(skillInfo);
                break;
            }
            case MobSkillType.RandomConvertGem:
            {
                var skill = this.gameObject.AddComponent<SkillEnemyAddBoardBlocker>();
                skill.initWithMMobSpecialSkill(skillInfo, Tile.TileType.kEmpty);
                break;
            }
            case MobSkillType.RedConvertGem:
            {
                var skill = this.gameObject.AddComponent<SkillEnemyAddBoardBlocker>();
                skill.initWithMMobSpecialSkill(skillInfo, Tile.TileType.kRed);
                break;
            }
            case MobSkillType.GreenConvertGem:
            {
                var skill = this.gameObject.AddComponent<SkillEnemyAddBoardBlocker>();
                skill.initWithMMobSpecialSkill(skillInfo, Tile.TileType.kGreen);
                break;
            }
            case MobSkillType.BlueConvertGem:
            {
                var skill = this.gameObject.AddComponent<SkillEnemyAddBoardBlocker>();
                skill.initWithMMobSpecialSkill(skillInfo, Tile.TileType.kBlue);
                break;
            }
            case MobSkillType.PurpleConvertGem:
            {
                var skill = this.gameObject.AddComponent<SkillEnemyAddBoardBlocker>();
                skill.initWithMMobSpecialSkill(skillInfo, Tile.TileType.kPurple);
                break;
            }
            case MobSkillType.YellowConvertGem:
            {
                var skill = this.gameObject.AddComponent<SkillEnemyAddBoardBlocker>();
                skill.initWithMMobSpecialSkill(skillInfo, Tile.TileType.kYellow);
                break;
            }
            case MobSkillType.HealingConvertGem:
            {
                var skill = this.gameObject.AddComponent<SkillEnemyAddBoardBlocker>();
                skill.initWithMMobSpecialSkill(skillInfo, Tile.TileType.kHealing);
                break;
            }
            case MobSkillType.ComboShield:
            {
                var skill = this.gameObject.AddComponent<SkillEnemyComboShield>();
                skill.initWithMMobSpecialSkill(skillInfo);
                break;
            }
            case MobSkillType.Enrage:
            {
                var skill = this.gameObject.AddComponent<SkillEnemyEnrage>();
                skill.initWithMMobSpecialSkill(skillInfo);
                break;
            }
            case MobSkillType.Healing:
            {
                var skill = this.gameObject.AddComponent<SkillEnemyHeal>();
                skill.initWithMMobSpecialSkill(skillInfo);
                break;
            }
            case MobSkillType.RedEncrypt:
            {
                var skill = this.gameObject.AddComponent<SkillEnemyEncrypt>();
                skill.initWithMMobSpecialSkill(skillInfo, Tile.TileType.kRed);
                break;
            }
            case MobSkillType.GreenEncrypt:
            {
                var skill = this.gameObject.AddComponent<SkillEnemyEncrypt>();
                skill.initWithMMobSpecialSkill(skillInfo, Tile.TileType.kGreen);
                break;
            }
            case MobSkillType.BlueEncrypt:
            {
                var skill = this.gameObject.AddComponent<SkillEnemyEncrypt>();
                skill.initWithMMobSpecialSkill(skillInfo, Tile.TileType.kBlue);
                break;
            }
            case MobSkillType.PurpleEncrypt:
            {
                var skill = this.gameObject.AddComponent<SkillEnemyEncrypt>();
                skill.initWithMMobSpecialSkill(skillInfo, Tile.TileType.kPurple);
                break;
            }
            case MobSkillType.YellowEncrypt:
            {
                var skill = this.gameObject.AddComponent<SkillEnemyEncrypt>();
                skill.initWithMMobSpecialSkill(skillInfo, Tile.TileType.kYellow);
                break;
            }
            case MobSkillType.HealingEncrypt:
            {
                var skill = this.gameObject.AddComponent<SkillEnemyEncrypt>();
                skill.initWithMMobSpecialSkill(skillInfo, Tile.TileType.kHealing);
                break;
            }
        }

    }

    private void InitializeReviveListHack()
    {
        MobUnit mob = new MobUnit(mobUnit.GetLevelModifier(), 1u, mobUnit.gi);
        ReviveUnitList.Add(mobUnit);
    }

    /// <summary>
    /// Each of NumberOfCast and DamageBoostOthers, when positive, adds one revive unit of the same
    /// group and level modifier, with that value as the second constructor argument, so the list
    /// gets zero to two entries.
    /// </summary>
    private void InitializeReviveList(MMobSpecialSkill skillInfo)
    {
        if (skillInfo.NumberOfCast > 0)
        {
            if (mobUnit.GetFileName() == "boss_group")
            {
                BossUnit boss = new BossUnit(mobUnit.GetLevelModifier(), (uint)skillInfo.NumberOfCast, mobUnit.gi);
                ReviveUnitList.Add(boss);
            }
            else
            {
                MobUnit mob = new MobUnit(mobUnit.GetLevelModifier(), (uint)skillInfo.NumberOfCast, mobUnit.gi);
                ReviveUnitList.Add(mob);
            }
        }
        if (skillInfo.DamageBoostOthers > 0)
        {
            if (mobUnit.GetFileName() == "boss_group")
            {
                BossUnit boss = new BossUnit(mobUnit.GetLevelModifier(), (uint)skillInfo.DamageBoostOthers, mobUnit.gi);
                ReviveUnitList.Add(boss);
            }
            else
            {
                MobUnit mob = new MobUnit(mobUnit.GetLevelModifier(), (uint)skillInfo.DamageBoostOthers, mobUnit.gi);
                ReviveUnitList.Add(mob);
            }
        }
    }

    /// <summary>
    /// True while any revive unit remains.
    /// </summary>
    public bool WillRevive()
    {
        return (ReviveUnitList.Count > 0);
    }

    /// <summary>
    /// Takes the first revive unit, destroys the current avatar and builds the new one under "bot"
    /// at unit scale. Stats are replaced and the interval is 2, 3 or 4, since the integer
    /// Random.Range excludes its maximum. Type is left unchanged, and InitUnit restarts the
    /// countdown and bar.
    /// </summary>
    public void PerformRevive()
    {
        if (ReviveUnitList.Count <= 0)
        {
            return;
        }
        MobUnit newRevivalUnit = ReviveUnitList[0];
        ReviveUnitList.RemoveAt(0);
        Destroy(animatedAvatar);
        GameObject avatarPrefab = newRevivalUnit.GetFullUnitPrefab();
        if (avatarPrefab)
        {
            GameObject avatar = Instantiate(avatarPrefab) as GameObject;
            avatar.SetActive(true);
            avatar.transform.parent = this.transform.Find ("bot").transform;
            avatar.transform.localPosition = Vector3.zero;
            avatar.transform.localScale = Vector3.one;
            animatedAvatar = avatar;
        }
        this._HP = this._baseHP = newRevivalUnit.GetTotalHP();
        this._AP = this._baseAP = newRevivalUnit.GetTotalAttack();
        this._attackInterval = UnityEngine.Random.Range(2, 5);
        InitUnit();
    }

    /// <summary>
    /// Centres horizontally on the enemy and vertically on the avatar's NGUI widget bounds, 1 unit
    /// along -z, by converting the bounds centre into local space and keeping only its y; without
    /// an avatar it uses the enemy's own position.
    /// </summary>
    public Vector3 GetEnemyCenterWorld()
    {
        //This uses the parent to account for the real position
        if (animatedAvatar)
        {
            Bounds bound = NGUIMath.CalculateAbsoluteWidgetBounds(animatedAvatar.transform);
            float centerYLocal = transform.InverseTransformPoint(bound.center).y;
            return transform.TransformPoint(new Vector3(0f, centerYLocal, -1f));
        } 
        return this.transform.position;
    }

    /// <summary>
    /// Screen position as seen by the enemy camera; AddAttackTweener maps it into the puzzle camera
    /// to start lasers.
    /// </summary>
    public Vector3 GetEnemyCenterScreen()
    {
        return battleManager.EnemyCamera.WorldToScreenPoint(GetEnemyCenterWorld());
    }

    /// <summary>
    /// Stops each tint loop, resets its UISprite targets to white and kills it; clearing the list
    /// lets TweenTintBot start again.
    /// </summary>
    public void CancelTweenTintBot()
    {
        foreach (var sequence in botTintSequenceList)
        {
            if (sequence != null)
            {
                sequence.Pause();
                var targets = sequence.GetTweenTargets();
                if (targets != null && targets.Count > 0)
                {
                    foreach (var target in targets)
                    {
                        UISprite uiSprite = target as UISprite;
                        if (uiSprite != null)
                        {
                            uiSprite.color = Color.white;
                        }
                    }
                }
                sequence.Kill();
            }
            
        }
        botTintSequenceList.Clear();
    }

    /// <summary>
    /// Does nothing while a tint is running; otherwise each avatar sprite starts at color1 and
    /// fades to color2 and back in 1 s steps forever.
    /// </summary>
    public void TweenTintBot(Color color1, Color color2)
    {
        if (botTintSequenceList != null && botTintSequenceList.Count > 0)
        {
            return;
        }
        var sprites = animatedAvatar.GetComponentsInChildren<UISprite>();
        foreach (var sprite in sprites)
        {
            Sequence tintSequence = new Sequence(new SequenceParms().Loops(-1, LoopType.Yoyo));
            sprite.color = color1;
            tintSequence.Append(HOTween.To(sprite, 1.0f, new TweenParms().Prop("color", color2)));
            tintSequence.Play();
            botTintSequenceList.Add(tintSequence);
        }
    }

    /// <summary>
    /// Records the current active state before hiding, so a later restore returns to it.
    /// </summary>
    public void HideUnitAvatar()
    {
        if (animatedAvatar)
        {
            animatedAvatarOldState = animatedAvatar.activeSelf;
            animatedAvatar.SetActive(false);
        }
    }

    /// <summary>
    /// Returns the avatar to the state recorded by the most recent HideUnitAvatar.
    /// </summary>
    public void RestoreUnitAvatar()
    {
        if (animatedAvatar)
        {
            animatedAvatar.SetActive(animatedAvatarOldState);
        }
    }
}
