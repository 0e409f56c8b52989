/*
 * Runs one enemy unit in a puzzle battle. It holds the unit's HP and attack stats, counts down
 * turns to its next attack, plays the turn-label, HP-bar, attack and entry/exit tweens, and turns
 * incoming damage into HP loss. LoadFromFile or LoadEnemyWithStats builds an instance and fills
 * its stats. Awake then finds the scene's PuzzleMain and BattleManager, and Start binds the UI
 * sprites and, one frame later, builds the skill queue. Each turn the caller runs UpdateCounters,
 * which lowers the counter and queues skills onto the puzzle's special or normal lists. Update
 * redraws the HP bar and replays the turn-label animation when _dirty is set, and TestDamage
 * previews hits on a separate HP copy before ReceiveDamage applies them.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Holoville.HOTween;
using EvbeDor;

public class EnemyController : MonoBehaviour {
	
	/// <summary>
	/// Current HP. ReceiveDamage lowers it, and UpdateHPBar clamps it to zero each frame, so
	/// IsAlive and IsDead test against zero.
	/// </summary>
	public int _HP;
	public int _AP;
	/// <summary>
	/// Denominator of the HP bar fill in UpdateHPBar. UpdateData, LoadEnemyWithStats and
	/// PerformRevive always set it together with _HP, so a fresh unit shows a full bar.
	/// </summary>
	public int _baseHP;
	public int _baseAP;
	public int _baseDEF;
	public int _color;
	/// <summary>
	/// Turns between attacks. ResetUnitActionCounter puts TurnsBeforeAttack back to this value
	/// after each attack lands.
	/// </summary>
	public int _attackInterval;
	public int _lootGold;
	public int _lootItem;
	public float 	_shakeSpeed = 0.1f;
	public float	_shakeAmount = 0.1f;
	/// <summary>
	/// Set by ReceiveDamage. Update then calls DoShake, which clears it, so every hit asks for at
	/// most one shake.
	/// </summary>
	public bool 	_enableShake;
	public int _attackDelay;

	/// <summary>
	/// A one-shot request: Update clears it and runs EnemyTransitionIn on the next frame.
	/// </summary>
	public bool _enableTransitionIn;
	public bool isBoss = false;
	public bool willReceiveMoreDamage;

	/// <summary>
	/// Attack pulse timing: the avatar grows for inTiming seconds, holds for holdTiming, then
	/// shrinks back for outTiming.
	/// </summary>
	public 	float 	inTiming 				= 0.125f;
	public 	float 	outTiming 				= 0.125f;
	public 	float 	holdTiming 				= 0.05f;
	public 	EaseType inEasing 				= EaseType.EaseOutExpo;
	public 	EaseType outEasing 				= EaseType.EaseInExpo;
	/// <summary>
	/// Scale factor at the peak of the attack pulse; a rest scale of (1,1,1) grows to
	/// (1.25,1.25,1.25).
	/// </summary>
	public 	float	attackScaling 			= 1.25f;
	/// <summary>
	/// Rest pose of the avatar's first child. It is captured whenever a new attack sequence starts
	/// and in UpdateData, and every attack tween returns the child to it.
	/// </summary>
	Vector3 originalScale = Vector3.one;
	Vector3 originalPos = Vector3.zero;
	
	/// <summary>
	/// Asks Update to replay the turn-label transition. It starts true so the first frame shows the
	/// count.
	/// </summary>
	bool _dirty = true;
	/// <summary>
	/// The most recent projectile tween. OnDestroy kills it and destroys its particle so nothing
	/// lands after the enemy is gone.
	/// </summary>
	Tweener _attackTweener;
	bool	isMultiAttackActive = false;
	bool	transitionedAlready = false;
	/// <summary>
	/// Counts the turns on which the counter reached zero. IsSkillActive compares it with each
	/// skill's TurnsToStart.
	/// </summary>
	int		attackCycles;
	
	PuzzleMain puzzle;
	
	/// <summary>
	/// Scratch HP for previewing damage. Only ResetTestDamage copies _HP into it, and TestDamage
	/// only subtracts from it.
	/// </summary>
	int _HPForTestingDamage;
	UIFilledSprite _HPFillBar;
	UISprite _HPBarContainer;
	UISprite _TurnContainer;
	UILabel _LabelTurn;
	SpriteRenderer _avatar;
	Sequence shakeSequence;
	Sequence turnSequence;
	Sequence attackSequence;
	Camera battleBGCamera;
	int turnsBeforeAttack;
	BattleManager battleManager;

	public MMasterLoot lootOnDeath;
	public GameObject animatedAvatar;
	private MobUnit	mobUnit;
	public MUnit	metaUnit;

	List<SkillEnemyBase> attackSequenceQueue = new List<SkillEnemyBase>();

	//for boss mob
	public bool IsMultiAttackActive
	{
		get{return isMultiAttackActive;}
		set{isMultiAttackActive = value;}
	}

	/// <summary>
	/// Layout for the wide boss HP bar. Start applies it to boss-group units and to units built
	/// without a MobUnit.
	/// </summary>
	[SerializeField] private float m_bossHpBarX = -200f;
	[SerializeField] private float m_bossTurnNumberX = 160f;
	[SerializeField] private float m_bossTutorialPointeeX = 170f;
	[SerializeField] private float m_bossHPContainerScaleX = 200f;
	[SerializeField] private float m_bossHPForeScaleX = 196f;	

	Sequence scaleUpSequence;

	private bool _withScale =  false;
	public bool WithScale
	{
		get 
		{ 
			return _withScale;
		}
		set
		{
			_withScale = value;
		}
	}

	/// <summary>
	/// Set by AttackNormal and cleared when a projectile lands; IsAttacking also needs the attack
	/// sequence to still be running.
	/// </summary>
	bool isAttacking = false;
	
	/// <summary>
	/// These three arrays are indexed by (int)Type in SetHPBarColor, so Type must be 0 to 4, and
	/// each array must keep the same colour order.
	/// </summary>
	string[] spriteNameCounter =
	{ "counter_container_RED"
	, "counter_container_BLUE"
	, "counter_container_GREEN"
 	, "counter_container_YELLOW" 				
	, "counter_container_PURPLE"};
	
	string[] spriteNameContainer =
	{ "enemy_HP_container_RED" 	
	, "enemy_HP_container_BLUE" 				
	, "enemy_HP_container_GREEN"
 	, "enemy_HP_container_YELLOW"				
	, "enemy_HP_container_PURPLE"};
	
	string[] spriteNameBar =
	{ "enemy_HP_RED" 	
	, "enemy_HP_BLUE" 				
	, "enemy_HP_GREEN"
 	, "enemy_HP_YELLOW"				
	, "enemy_HP_PURPLE"};

	public bool Dirty { get{return _dirty;} set{_dirty = value;} }
	/// <summary>
	/// Rest scale of the turn label. ChangeText blows the label up from it and TransitionToNextTurn
	/// shrinks it back.
	/// </summary>
	private UnityEngine.Vector3 originalLocalScale = UnityEngine.Vector3.one;
	
	override public string ToString()
	{
		return string.Format("HP:{0} AP:{1} TestHP:{2}", _HP, _AP, _HPForTestingDamage);
	}
	
	//modifiers
	public float APModifier { get; set; }
	public float HPModifier { get; set; }
	public float DefenseModifier { get; set; }
	public float DamageModifier { get; set; }
	
	Transform hpBarTransform;
	RuntimeParticlesManager psManager;

	/// <summary>
	/// Base attack plus the floored modifier share. Base 100 with modifier 0.25 gives 100 + 25 =
	/// 125; with modifier -0.333 it gives 100 + floor(-33.3) = 66.
	/// </summary>
	public int GetActualAP(){
		return _baseAP +  Mathf.FloorToInt( _baseAP * APModifier);
	}

	/// <summary>
	/// Same rule for max HP. HPPercent uses this value, while the HP bar uses the unmodified
	/// _baseHP.
	/// </summary>
	public int GetActualMaxHP(){
		return _baseHP +  Mathf.FloorToInt( _baseHP * HPModifier);
	}
	
	/// <summary>
	/// When true, UpdateCounters leaves the turn counter untouched.
	/// </summary>
	public bool DisableTurns { get; set; }
	public int TurnsBeforeAttack
	{
		get{return turnsBeforeAttack;}
		set{this.turnsBeforeAttack = value;}
	}

	/// <summary>
	/// Kills any running turn sequence first, including an endless blink loop from AddBlinker. Then
	/// it fades the label out over 0.4 s, and ChangeText swaps the number, makes the label opaque
	/// and sets it to 2.5× scale. The label then shrinks back over 0.7 s with EaseInBack, and
	/// AddBlinker starts when that ends.
	/// </summary>
	void TransitionToNextTurn()
	{
		if (turnSequence != null) {
			turnSequence.Kill ();
		}
		
		turnSequence = new Sequence (new SequenceParms ());
		turnSequence.Append 
		(
					HOTween.To (_LabelTurn, 0.40f
		            , new TweenParms ()
		                .Prop ("color", new Holoville.HOTween.Plugins.Core.PlugColor (new Color (1, 1, 1, 0)))
		                .Ease (EaseType.Linear)
		                .OnComplete (ChangeText)
		            )
        );
		
		turnSequence.Append 
		(
					HOTween.To (_LabelTurn.transform, 0.70f
		            , new TweenParms ()
		                .Prop ("localScale", originalLocalScale)
		                .Ease (EaseType.EaseInBack)
		                .OnComplete (AddBlinker)
		            )
        );
		
		turnSequence.Play ();
	}
	
	void ChangeText()
	{
		// Runs in the middle of the sequence, so the new count appears while the label is
		// invisible.
		_LabelTurn.text = TurnsToAttack ().ToString ();
		_LabelTurn.color = new Color (1, 1, 1, 1);
		_LabelTurn.transform.localScale = originalLocalScale * 2.5f;
	}
	
	/// <summary>
	/// Replaces the finished sequence with a blink whose speed rises as the attack nears: 3 turns
	/// left gives 0.4 s steps, 2 gives 0.2 s and 1 gives 0.1 s. Any other count, including 0,
	/// negative counts and 4 or more, returns without blinking.
	/// </summary>
	void AddBlinker()
	{
		if (turnSequence != null) {
			turnSequence.Kill ();
		}
		
		float blinkValue = 0.25f;
		switch (TurnsToAttack ()) {
		case 3:
			blinkValue = 0.4f;
			break;
		case 2:
			blinkValue = 0.2f;
			break;
		case 1:
			blinkValue = 0.1f;
			break;
		default:
			return;
		}
		
		// Loops(-1, Yoyo) repeats white-to-red and back without end, until the next
		// TransitionToNextTurn kills it.
		turnSequence = new Sequence (new SequenceParms ().Loops (-1, LoopType.Yoyo));
		turnSequence.Append 
		(
			HOTween.To (_LabelTurn, blinkValue
		            ,new TweenParms ()
		                .Prop ("color", new Holoville.HOTween.Plugins.Core.PlugColor (Color.white))
		            )
        );
		
		turnSequence.Append 
		(
			HOTween.To (_LabelTurn, blinkValue
		            , new TweenParms ()
		                .Prop ("color", new Holoville.HOTween.Plugins.Core.PlugColor (Color.red))
		            )
        );
		
		turnSequence.Play ();
	}
	
	/// <summary>
	/// Finds the label lazily if Start has not bound it yet. It then pulses the label to twice its
	/// rest scale and back, 0.25 s each way, after killing any earlier pulse so pulses never stack.
	/// </summary>
	void AddScaleUpTweening()
	{
		if (_LabelTurn == null) 
		{
			_LabelTurn = GetComponentInChildren<UILabel> ();
			originalLocalScale = _LabelTurn.transform.localScale;
		}
		
		if (_LabelTurn == null) 
			return;

		if (scaleUpSequence != null) {
			scaleUpSequence.Kill ();
		}
		
		scaleUpSequence = new Sequence (new SequenceParms ());
		
		scaleUpSequence.Append 
		(
					HOTween.To (_LabelTurn.transform, 0.25f
		            , new TweenParms ()
		                .Prop ("localScale", originalLocalScale * 2f)
		            )
        );

		scaleUpSequence.Append 
		(
					HOTween.To (_LabelTurn.transform, 0.25f
		            , new TweenParms ()
		                .Prop ("localScale", originalLocalScale)
		            )
        );
		
		scaleUpSequence.Play ();
	}
	
	public Tile.TileType Type { get; set; }
	public Tile.TileType BaseType { get; set; }

	/// <summary>
	/// Looks up the scene's managers by type. battleBGCamera stays null when there is no
	/// EnvironmentController, and the later shake calls check for that.
	/// </summary>
	private void Awake() {
        puzzle = FindObjectOfType(typeof(PuzzleMain)) as PuzzleMain;
        battleManager = FindObjectOfType(typeof(BattleManager)) as BattleManager;
		EnvironmentController envc = FindObjectOfType(typeof(EnvironmentController)) as EnvironmentController;
		psManager = FindObjectOfType(typeof(RuntimeParticlesManager)) as RuntimeParticlesManager;
		if (envc) {
			battleBGCamera = envc.GetComponentInChildren<Camera> ();
		}
	}

	/// <summary>
	/// Runs after the loaders have filled stats, so copying the base values keeps _HP and _AP equal
	/// to them. Type comes from the unit element only when a MobUnit exists; LoadEnemyWithStats
	/// sets Type itself.
	/// </summary>
	void Start ()
	{
		this._HP = this._baseHP;
		this._AP = this._baseAP;

		this.APModifier = 0f;
		this.HPModifier = 0f;

		if(mobUnit != null)
		{
			switch(mobUnit.getMetaUnit().UnitElement)
			{
			case MUnit.enumUnitElement.eRED:
				Type = Tile.TileType.kRed;
				BaseType = Tile.TileType.kRed;
				break;
			case MUnit.enumUnitElement.eBLUE:
				Type = Tile.TileType.kBlue;
				BaseType = Tile.TileType.kBlue;
				break;
			case MUnit.enumUnitElement.eGREEN:
				Type = Tile.TileType.kGreen;
				BaseType = Tile.TileType.kGreen;
				break;
			case MUnit.enumUnitElement.eYELLOW:
				Type = Tile.TileType.kYellow;
				BaseType = Tile.TileType.kYellow;
				break;
			case MUnit.enumUnitElement.ePURPLE:
				Type = Tile.TileType.kPurple;
				BaseType = Tile.TileType.kPurple;
				break;
			}
		}
		SetHPBarColor();
		

		// Takes the first non-null label, inactive ones included, as the turn counter.
		UILabel[] labels = GetComponentsInChildren<UILabel>(true);
		for(int i = 0, limit = labels.Length;i<limit;i++){
			if(labels[i]){
				_LabelTurn = labels[i];
				originalLocalScale = _LabelTurn.transform.localScale;
				break;
			}
		}
		originalLocalScale = _LabelTurn.transform.localScale;
		_avatar = GetComponentInChildren<SpriteRenderer>();
		
		DisableTurns = false;
		// Units loaded from raw stats start at the full interval. MobUnit-based units keep the
		// start cooldown set in UpdateData and only mark the label for redraw.
		if (mobUnit == null) ResetUnitActionCounter();
		else _dirty = true;

		// Bosses and stat-loaded units get the wide HP bar. The children "hp", "hp/turn" and the
		// HP sprites must exist; the tutorial pointer is optional.
		if (mobUnit == null || mobUnit.GetFileName() == "boss_group") {
			Transform hpt = transform.Find("hp");
			hpt.localPosition = new Vector3(m_bossHpBarX ,hpt.localPosition.y ,hpt.localPosition.z);
			_HPBarContainer.transform.localScale = new Vector3(m_bossHPContainerScaleX, _HPBarContainer.transform.localScale.y, _HPBarContainer.transform.localScale.z);
			_HPFillBar.transform.localScale = new Vector3(m_bossHPForeScaleX, _HPFillBar.transform.localScale.y, _HPFillBar.transform.localScale.z);

			Transform turnt = transform.Find("hp/turn");
			turnt.localPosition = new Vector3(m_bossTurnNumberX ,turnt.localPosition.y ,turnt.localPosition.z);

			Transform tutorialPointeeEnemyTurns = transform.Find("hp/tutorialPointeeEnemyTurns");
			if (tutorialPointeeEnemyTurns)
			{
				tutorialPointeeEnemyTurns.localPosition = new Vector3(m_bossTutorialPointeeX ,tutorialPointeeEnemyTurns.localPosition.y ,tutorialPointeeEnemyTurns.localPosition.z);
			}
		}

		// Builds the attack-sequence queue one frame later, after Start has returned.
		StartCoroutine(WaitBeforeUsingSkill());

		// Moves the whole hierarchy, including the avatar attached by the loaders, onto the enemy
		// camera's layer.
		SetLayerRecursively(this.gameObject, battleManager.EnemyCamera.gameObject.layer);
	}

	/// <summary>
	/// Binds the first UIFilledSprite found, inactive ones included, as the HP fill. It then
	/// re-skins the bar, container and turn counter for the current Type and resizes the two
	/// containers to their new sprites.
	/// </summary>
	public void SetHPBarColor(){
		UIFilledSprite[] sp = GetComponentsInChildren<UIFilledSprite>(true);
		for(int i = 0, limit = sp.Length;i<limit;i++){
			if(sp[i]){
				_HPFillBar = sp[i];
				break;
			}
		}
		_HPFillBar.spriteName = spriteNameBar[(int)this.Type];

		_HPBarContainer = transform.Find("hp/hp_container").GetComponent<UISprite>();
		_HPBarContainer.spriteName = spriteNameContainer[(int)this.Type];
		_HPBarContainer.MakePixelPerfect();

		_TurnContainer = transform.Find("hp/turn_container").GetComponent<UISprite>();
		_TurnContainer.spriteName =  spriteNameCounter[(int)this.Type];
		_TurnContainer.MakePixelPerfect();
	}

	/// <summary>
	/// Used by stat loading and revive. It re-skins the bars, refreshes the fill and restarts the
	/// counter at the full interval.
	/// </summary>
	public void InitUnit()
	{
		SetHPBarColor();
		UpdateHPBar();
		TurnsBeforeAttack = _attackInterval;
	}

	public void ResetUnitActionCounter()
	{
		TurnsBeforeAttack = _attackInterval;
		_dirty = true;
	}

	/// <summary>
	/// Fill is HP over base HP: 30 of 120 gives 0.25. Negative HP is first written back as 0.
	/// </summary>
	void UpdateHPBar()
	{
		if(this._HP < 0)
		{
			this._HP = 0;
		}
		
		float fillValue = (float)this._HP / this._baseHP;

		if(_HPFillBar)
			_HPFillBar.fillAmount = fillValue;
	}


	/// <summary>
	/// Clears _dirty even when no label is bound, so a pending redraw is dropped rather than held.
	/// </summary>
	void Update () {
		UpdateHPBar();

		if(_dirty && _LabelTurn)
		{
			TransitionToNextTurn();
		}
		
		if(_dirty)
			_dirty = false;
		
		if(_enableShake)
		{
			DoShake();
		}
		
		if(_enableTransitionIn)
		{
			_enableTransitionIn = false;
			EnemyTransitionIn();
		}
	}

	public bool WillEnemyAttack()
	{
		return TurnsBeforeAttack <= 0;
	}

	/// <summary>
	/// One enemy turn. Modifiers return to zero before status effects update, then the counter
	/// drops by one unless DisableTurns is set. With an interval of 3, the counter goes 3→2→1→0 and
	/// the enemy attacks on the third call. The counter is only refilled when the projectile lands.
	/// </summary>
	public bool UpdateCounters ()
	{
		//reset modifiers
		ResetModifiers();

		//Updates Status Effect First
		StatusEffectBase[] statusEffects = GetComponents<StatusEffectBase>();
		foreach(StatusEffectBase sfb in statusEffects)
		{
			sfb.UpdateCounters();
		}
		
		this._dirty = true;
		
		if(!DisableTurns)
			this.TurnsBeforeAttack = this.TurnsBeforeAttack - 1;

		bool isEnemyAttacked = WillEnemyAttack();
		// Get a List of Skill occurences such as boss spell etc
		List<SkillEnemyBase> tirgerredSkill = GetTriggeredSkill();
		 
		// Only the first triggered skill is queued, because both branches break. Any triggered
		// skill still makes the method report an attack.
		if ( tirgerredSkill != null && tirgerredSkill.Count > 0 ) {
			isEnemyAttacked = true;
			foreach(SkillEnemyBase skill in tirgerredSkill){
				if(skill.NeedToInterruptPlayer){
					this.puzzle.EnemyAttackSpecialSkillList.Add( skill );
					break;
				} else {
					this.puzzle.EnemyAttackNormalSkillList.Add( skill );
					break;
				}
			}
		} 

		// Attack turns also advance attackCycles, queue one sequence skill and tick every sequence
		// skill's cooldown, in that order.
		if(WillEnemyAttack()) {
			attackCycles++;
			ExecuteAttackSequenceFromQueue();
			updateSkillsCooldown();
		}

		return isEnemyAttacked;
	}
	
	public bool IsAlive()
	{
		return this._HP > 0;
	}
	
	public bool IsDead()
	{
		return this._HP <= 0;
	}
	
	public int TurnsToAttack()
	{
		return this.TurnsBeforeAttack;
	}
	
	/// <summary>
	/// Damage is the floored actual AP times the multiplier: AP 125 × 1.5 = 187.5 becomes 187. The
	/// projectile flies to the player's attack point.
	/// </summary>
	public void AttackNormal(float extraMultiplier = 1f)
	{		
		isAttacking = true;
		
		AttackNormalWithScaleUp(
		    Mathf.FloorToInt(GetActualAP() * extraMultiplier)
			, this.puzzle._playerAttackPoint
			, PuzzleConstants.Instance.MobAttakAnimSpeed
		    , 0);
	}
	
	/// <summary>
	/// Spawns the element's laser where the enemy appears on the puzzle camera and flies it to the
	/// target after delay + 0.5 s. The OnComplete arguments must stay in the order damage,
	/// particle, target, because OnCompleteTweenAddExplodeParticles reads them by index.
	/// </summary>
	public void AttackNormal(int damageValue , GameObject target , float flightDuration , float delay)
	{
		SoundService ss = EvbeDor.Service.Get<SoundService>();
		ss.Play("White_explosion", SoundOpt.None, "White_explosion", true, 1f, 1f, 128, delay, false);
		
		Vector3 mobScreenPos= this.battleManager.EnemyCamera.WorldToScreenPoint(this.transform.position);
		Vector3 mobWorldPos = battleManager.PuzzleCamera.ScreenToWorldPoint(mobScreenPos);

		GameObject particle = Instantiate(BattlePrefabsManager.Instance.ParticleLasers[(int)Type], mobWorldPos, this.transform.rotation) as GameObject;
		
		_attackTweener = HOTween.To(particle.transform 
					, flightDuration
					, new TweenParms().Prop("position",target.transform.position )
		                        .Delay(delay+0.5f) 
								.OnComplete(OnCompleteTweenAddExplodeParticles
                                            , new Damage(damageValue ,false)
                                            , particle
											, target) );
	}

	/// <summary>
	/// Coroutine form of the attack pulse with a fixed damage of 1. If an attack sequence is still
	/// running, the pulse is appended to it instead of starting a new one. It ends on its first
	/// step.
	/// </summary>
	public IEnumerator AttackAnim(){
		Transform child = animatedAvatar.transform.GetChild(0);

		bool callPlay = false;
		if(attackSequence == null || attackSequence.isComplete)
		{
			attackSequence = new Sequence(new SequenceParms());
			callPlay = true;
			originalScale = child.localScale;
			originalPos = child.localPosition;
		}
		
		attackSequence.Append (
			HOTween.To (child, inTiming, new TweenParms ()
				.Prop ("localScale", originalScale * attackScaling)
				.Ease (inEasing)
				.OnComplete(AddAttackTweener
					, 1
					, puzzle._playerAttackPoint
					, PuzzleConstants.Instance.MobAttakAnimSpeed)
				.Prop("localPosition", originalPos + new Vector3(0f, -30f, -10f)
				))
			);
		attackSequence.AppendInterval(holdTiming);
		attackSequence.Append(
		                    HOTween.To(child, outTiming
			            	,new TweenParms()
		                    .Prop("localScale", originalScale)
		                    .Ease(outEasing)
			                .Prop("localPosition", originalPos
				             )
			            )
		                );
		if(callPlay){
			attackSequence.Play ();
		}
		yield break;
	}
	
	/// <summary>
	/// Without an animated avatar nothing plays and no projectile is fired. Pulses are appended to
	/// a running sequence, and Play is only called for a new one. The OnComplete arguments damage,
	/// target and flightDuration must match the casts in AddAttackTweener.
	/// </summary>
	public void AttackNormalWithScaleUp(int damageValue , GameObject target , float flightDuration , float delay)
	{
		if(animatedAvatar == null) return;
		Transform child = animatedAvatar.transform.GetChild(0);
		bool callPlay = false;
		if(attackSequence == null || attackSequence.isComplete)
		{
			attackSequence = new Sequence(new SequenceParms());
			callPlay = true;
			originalScale = child.localScale;
			originalPos = child.localPosition;
		}

		attackSequence.Append (
			HOTween.To (child, inTiming, new TweenParms ()
				.Prop ("localScale", originalScale * attackScaling)
				.Ease (inEasing)
				.OnComplete(AddAttackTweener
					, damageValue
					, target
					, flightDuration
				)
				.Prop("localPosition", originalPos + new Vector3(0f, -30f, -10f)
			))
		);
		// Tweens to the scale the child already has, which acts as a hold of holdTiming seconds at
		// the peak.
		attackSequence.Append(HOTween.To(child, holdTiming, new TweenParms().Prop("localScale", originalScale * attackScaling)));
		attackSequence.Append(
			HOTween.To(child, outTiming, new TweenParms()
				.Prop("localScale", originalScale)
				.Ease(outEasing)
				.Prop("localPosition", originalPos)
		));

		if(callPlay){
			attackSequence.Play ();
		}
	}

	/// <summary>
	/// Fires at the peak of the attack pulse. It unpacks (int, GameObject, float) by index and
	/// launches the laser from the enemy's visual centre, moved 10 units back on z, with no extra
	/// delay.
	/// </summary>
	public void AddAttackTweener(TweenEvent data)
	{
		
		if(data.parms == null) return;
		int damageValue = (int)data.parms[0];
		GameObject target = data.parms[1] as GameObject;
		float flightDuration = (float)data.parms[2];

		SoundService ss = EvbeDor.Service.Get<SoundService>();
		ss.Play("White_explosion", SoundOpt.None, "White_explosion", true, 1f, 1f, 128, 0, false);
		
		Vector3 mobWorldPos = battleManager.PuzzleCamera.ScreenToWorldPoint(GetEnemyCenterScreen()) - new Vector3(0f,0f,10f);
		GameObject particle = Instantiate(BattlePrefabsManager.Instance.ParticleLasers[(int)Type], mobWorldPos, this.transform.rotation) as GameObject;
		
		_attackTweener = HOTween.To(particle.transform 
					, flightDuration
					, new TweenParms().Prop("position",target.transform.position )
                                            .OnComplete(OnCompleteTweenAddExplodeParticles
                                            ,new Damage(damageValue ,false)
                                            ,particle
											,target));
	}
	
	/// <summary>
	/// True only while an attack started by AttackNormal still has its pulse sequence running.
	/// </summary>
	public bool IsAttacking()
	{
		return attackSequence != null && !attackSequence.isComplete && isAttacking;
	}

	/// <summary>
	/// Clears isAttacking first, then returns if the controller has been destroyed. Otherwise it
	/// places an explosion at the target, deals the damage, destroys the projectile and refills the
	/// counter. It sets _dirty so the label shows the new count.
	/// </summary>
	void OnCompleteTweenAddExplodeParticles(TweenEvent data)
	{
		isAttacking = false;
		
		if(data.parms != null)
		{
			if(this == null) return;

			Damage dmg = data.parms[0] as Damage;
			
			GameObject target = (data.parms[2] as GameObject);
			GameObject enemyExplosion = Instantiate(BattlePrefabsManager.Instance._particleExplosions[(int)this.Type], target.transform.position, this.transform.rotation) as GameObject;
			enemyExplosion.transform.Translate(0f, 0f, -1.3f);
			
			DealDamageToPlayer(dmg,target);
			Destroy((data.parms[1] as GameObject));
			
			ResetUnitActionCounter();
			_dirty =  true;
		}
	}
	
	/// <summary>
	/// Raises the damage to at least 1 on the Damage object itself before passing it on. The label
	/// shows what the player records as last damage taken. The label stays hidden until the
	/// target's BattleDamageManager, if it has one, dequeues it.
	/// </summary>
	void DealDamageToPlayer(Damage dmg , GameObject target)
	{
		if(this == null) return;
		if(target == null) return;
		if(dmg == null) return;
		if(battleManager == null) return;
		
		GameObject damageLabel = Instantiate(BattlePrefabsManager.Instance._damageLabelPrefabForPlayer, target.transform.position - new Vector3(0f,0f,10f), this.transform.rotation) as GameObject;
		
		Vector3 originalScale = damageLabel.transform.localScale;
		if(dmg.Value < 1) dmg.Value = 1;
		battleManager.DealDamageToPlayer(dmg , this);
		damageLabel.GetComponent<BattleDamage>().SetValue(battleManager.GetPlayer().LastDamageDealtToPlayer);
		damageLabel.GetComponent<UILabel>().color = PuzzleConstants.Instance.DamageToPlayerColor;
		damageLabel.transform.parent = target.transform.parent;
		damageLabel.transform.localScale = originalScale;
		damageLabel.SetActive(false);
		
		BattleDamageManager dmgMgr = target.GetComponent<BattleDamageManager>();
		if(dmgMgr) dmgMgr.AddDamageLabelToQueue(damageLabel);
		
		if(battleBGCamera)
			battleBGCamera.GetComponent<ShakeObject>()._enableShake = true;
	}
	
	/// <summary>
	/// Starts a new preview from current HP. Later TestDamage calls add up until the next reset.
	/// </summary>
	public void ResetTestDamage()
	{
		this._HPForTestingDamage = this._HP;
	}
	
	/// <summary>
	/// With _HP 50 after a reset, TestDamage(30) returns false (20 left) and then TestDamage(25)
	/// returns true (-5).
	/// </summary>
	public bool TestDamage(int testDamageValue)
	{
		bool isDead = false;
		this._HPForTestingDamage -= testDamageValue;
		
		isDead = this._HPForTestingDamage <= 0;
		return isDead;
	}

	/// <summary>
	/// Applies the element multiplier, floors the result, then passes it through each status
	/// effect's test hook in component order. Example: 40 × 1.5 gives 60. No minimum of 1 is
	/// applied here, unlike ReceiveDamage.
	/// </summary>
	public bool TestDamage(int testDamageValue, Tile.TileType damageType)
	{
		float affinity = this.battleManager.GetAttackElementMultiplier(damageType, this.Type);
		int outputValue = Mathf.FloorToInt(testDamageValue * affinity);
		
		//Check for Status Effect PreProcess to change damage amount
		StatusEffectBase[] statusEffects = GetComponents<StatusEffectBase>();
		foreach(StatusEffectBase s in statusEffects)
		{
			outputValue = s.PreProcessIncomingDamageTest(outputValue , damageType);
		}
		
		bool isDead = false;
		this._HPForTestingDamage -= outputValue;
		
		isDead = this._HPForTestingDamage <= 0;
		return isDead;
	}

	public bool WillBeDead()
	{
		return this._HPForTestingDamage <= 0;
	}
	
	/// <summary>
	/// Runs once per instance. It lifts the unit to 15 px above the top of the enemy camera's
	/// screen and drops it in 0.5 s to 0.05 below its rest point, then settles in 0.05 s. The HP
	/// bar is hidden now and revealed by HPBarTransitionIn when the fall ends.
	/// </summary>
	public void EnemyTransitionIn()
	{
		if(transitionedAlready) return;
		transitionedAlready = true;

		float transDur = 0.5f;
		
		EvbeDor.Service.Get<SoundService>().Play("SFX_ENEMY_SPAWN_1" , SoundOpt.None ,string.Empty ,true , 1f , 1f , 128 , 0 , false);
		
		gameObject.SetActive(true);
		
		Vector3 scrPos = new Vector3(0f, Screen.height + 15f ,0f);
		Vector3 wldPos = battleManager.EnemyCamera.ScreenToWorldPoint(scrPos);
		
		float yShift = wldPos.y - this.transform.position.y;
		Vector3 originalPos = this.transform.position;
		//place unit off bound 
		
		this.transform.position = this.transform.position + new Vector3(0f , yShift, 0f);
		
		Sequence tSeq = new Sequence();
		tSeq.Append(HOTween.To(this.gameObject.transform, transDur
                , new TweenParms().Prop("position", originalPos - new Vector3(0f ,0.05f,0f) )
                .Ease(EaseType.EaseInExpo)
                .OnComplete(HPBarTransitionIn)) );

		tSeq.Append(HOTween.To(this.gameObject.transform , 0.05f
                , new TweenParms().Prop("position" ,  originalPos)
                .Ease(EaseType.EaseInOutExpo)) );

		tSeq.Play();
		
		hpBarTransform = transform.Find("hp");
		if(hpBarTransform)
			hpBarTransform.gameObject.SetActive(false);
	}

	/// <summary>
	/// Slides the HP bar up 80 units into place over 0.15 s, shakes the background vertically for
	/// bosses and spawns an entry effect. A unit of size 2 uses dropEnemy[1]; a size past the array
	/// gets no effect.
	/// </summary>
	public void HPBarTransitionIn()
	{
		if(hpBarTransform)
		{
			hpBarTransform.gameObject.SetActive(true);
			Vector3 originalPos = hpBarTransform.localPosition;
			hpBarTransform.localPosition = originalPos - new Vector3(0f ,80f,0f);
			
			HOTween.To(hpBarTransform, 0.15f
		                 ,new TweenParms ()
		                     .Prop ("localPosition", originalPos)
		                     .Ease (EaseType.EaseInOutExpo)
			);
		}

		if (isBoss)
		{
			if (battleBGCamera) {
				battleBGCamera.GetComponent<ShakeObject> ().DoVertical ();
			}
		}

		if (metaUnit != null) {
			int index = metaUnit.UnitSize - 1;
			if ( index < BattlePrefabsManager.Instance.dropEnemy.Length
			    && BattlePrefabsManager.Instance.dropEnemy [index] != null) {
				GameObject entryEffect = Instantiate (BattlePrefabsManager.Instance.dropEnemy [index]) as GameObject;
				entryEffect.transform.parent = transform.parent;
				entryEffect.transform.localScale = Vector3.one;
				entryEffect.transform.localPosition = Vector3.zero;
			}
		}
		else if (BattlePrefabsManager.Instance.enemyEntryEffect)
		{
			GameObject entryEffect = Instantiate(BattlePrefabsManager.Instance.enemyEntryEffect) as GameObject;
			entryEffect.transform.parent = transform.parent;
			entryEffect.transform.localScale = Vector3.one;
			entryEffect.transform.localPosition = Vector3.zero;
		}
	}
	
	/// <summary>
	/// Clears the request first, so a hit that arrives during a running shake is dropped, not
	/// queued. The shake is eight 0.05 s steps (0.4 s), jumping to each diagonal around the current
	/// rest position and back.
	/// </summary>
	private void DoShake()
	{
		_enableShake = false;
		
		if(shakeSequence != null && !shakeSequence.isComplete) return;
		shakeSequence = new Sequence(new SequenceParms());
		
		if(_avatar == null) return;
		
		float shakeDur = 0.05f;
		float shakeAmount = 0.075f;
		Vector3 originalPos = _avatar.transform.localPosition;
		shakeSequence.Append(HOTween.To(_avatar.transform, shakeDur, new TweenParms().Prop("localPosition", originalPos + new Vector3(-shakeAmount,-shakeAmount,0f)).Ease(EaseType.Linear)) );
		shakeSequence.Append(HOTween.To(_avatar.transform, shakeDur, new TweenParms().Prop("localPosition", originalPos).Ease(EaseType.Linear)));
		shakeSequence.Append(HOTween.To(_avatar.transform, shakeDur, new TweenParms().Prop("localPosition", originalPos + new Vector3(shakeAmount,shakeAmount,0f)).Ease(EaseType.Linear)) );
		shakeSequence.Append(HOTween.To(_avatar.transform, shakeDur, new TweenParms().Prop("localPosition", originalPos).Ease(EaseType.Linear)));
		shakeSequence.Append(HOTween.To(_avatar.transform, shakeDur, new TweenParms().Prop("localPosition", originalPos + new Vector3(-shakeAmount,shakeAmount,0f)).Ease(EaseType.Linear)) );
		shakeSequence.Append(HOTween.To(_avatar.transform, shakeDur, new TweenParms().Prop("localPosition", originalPos).Ease(EaseType.Linear)));
		shakeSequence.Append(HOTween.To(_avatar.transform, shakeDur, new TweenParms().Prop("localPosition", originalPos + new Vector3(shakeAmount,-shakeAmount,0f)).Ease(EaseType.Linear)) );
		shakeSequence.Append(HOTween.To(_avatar.transform, shakeDur, new TweenParms().Prop("localPosition", originalPos).Ease(EaseType.Linear)));
		shakeSequence.Play();
	}
	
	/// <summary>
	/// Drops loot first, while the unit is still in place. It spawns a size-indexed explosion,
	/// fades sprites and labels over 1 s, turns particles off at once and deactivates the object
	/// after the same 1 s.
	/// </summary>
	public void TransitionOut()
	{
		EvbeDor.Service.Get<SoundService>().Play("SFX_ENEMY_DEATH_1" , SoundOpt.None ,string.Empty ,true , 1f , 1f , 128 , 0 , false);

		DoDropAnimation();

		if (metaUnit != null) {
			int index = metaUnit.UnitSize - 1;
			if (index < BattlePrefabsManager.Instance.explodeEnemy.Length
				&& BattlePrefabsManager.Instance.explodeEnemy [index] != null)
			{
				GameObject explodeEntryEffect = Instantiate (BattlePrefabsManager.Instance.explodeEnemy [index]) as GameObject;
				explodeEntryEffect.transform.parent = transform.parent;
				explodeEntryEffect.transform.localScale = Vector3.one;
				explodeEntryEffect.transform.localPosition = Vector3.zero;
			}
		}

		float delay = 1f;

		UISprite[] sprites = GetComponentsInChildren<UISprite>();
		foreach(UISprite s in sprites)
		{
			HOTween.To(s
				, delay
				, new TweenParms()
				.Prop("color", new Holoville.HOTween.Plugins.Core.PlugColor(new Color(1f, 1f, 1f, 0f))));
		}
		
		ParticleSystem[] parts = GetComponentsInChildren<ParticleSystem>();
		foreach(ParticleSystem ps in parts)
		{
			ps.gameObject.SetActive(false);
		}
		
		UILabel[] labels = GetComponentsInChildren<UILabel>();
		foreach(UILabel l in labels)
		{
			HOTween.To(l
				, delay
				, new TweenParms()
				.Prop("color", new Holoville.HOTween.Plugins.Core.PlugColor(new Color(1f, 1f, 1f, 0f))));
		}

		StartCoroutine(DelayedSetActive(false , delay));
	}

	IEnumerator DelayedSetActive(bool isActive, float delay)
	{
		yield return new WaitForSeconds(delay);
		gameObject.SetActive(isActive);
	}

	void OnTransitionOutComplete()
	{
		this.gameObject.SetActive(false);
	}
	
	private void ResetModifiers()
	{
		this.APModifier			= 0f;
		this.HPModifier 		= 0f;
		this.DefenseModifier 	= 0f;
		this.DamageModifier 	= 0f;
	}
	
	/// <summary>
	/// Damage is floor(value × affinity), then each status effect reshapes it in component order
	/// unless bypassStatusEffect is set. The result is raised to at least 1: 100 × 0.5 gives 50,
	/// and an effect halving it leaves 25.
	/// </summary>
	public void ReceiveDamage(Damage damage, bool bypassStatusEffect = false, bool showExplosion = true)
	{
		GameObject enemyReceiveParticle = Instantiate(BattlePrefabsManager.Instance._particleExplosions[(int)damage.Type], Vector3.zero, this.transform.rotation) as GameObject;
		enemyReceiveParticle.transform.parent = this.transform.parent;
		enemyReceiveParticle.transform.localScale = Vector3.one;
		enemyReceiveParticle.transform.position = GetEnemyCenterWorld();
		// The explosion is registered with the particle manager and removes itself from it on
		// destroy, when it has a DestroyPS.
		if(psManager)
		{
			psManager.AddToEnemyExplosions(enemyReceiveParticle);
			DestroyPS dpsParticle = enemyReceiveParticle.GetComponent<DestroyPS>();
			if(dpsParticle)
				dpsParticle.onDestroyCallback =new DestroyPS.OnDestroyDelegate(psManager.RemoveFromEnemyExplosions);
		}

		float affinity = this.battleManager.GetAttackElementMultiplier(damage.Type, this.Type);
		int outputValue = Mathf.FloorToInt(damage.Value * affinity);
		
		if(!bypassStatusEffect)
		{
			//Check for Status Effect PreProcess to change damage amount
			StatusEffectBase[] statusEffects = GetComponents<StatusEffectBase>();
			foreach(StatusEffectBase s in statusEffects)
			{
				outputValue = s.PreProcessIncomingDamage(outputValue , damage.Type);
			}
		}

		GameObject dmgLabel = Instantiate(BattlePrefabsManager.Instance._damageLabelPrefab, Vector3.zero, this.transform.rotation) as GameObject;
		dmgLabel.GetComponent<BattleDamage>().RandomPlacement = false;
		Vector3 originalScale = dmgLabel.transform.localScale;

		if(outputValue < 1) outputValue = 1;
		dmgLabel.GetComponent<BattleDamage>().SetValue(outputValue);
		dmgLabel.transform.parent = this.transform.parent;
		// Label size grows with affinity: affinity 2 gives 3.5× the prefab scale.
		dmgLabel.transform.localScale = originalScale * (1.5f + affinity);
		dmgLabel.transform.localPosition = this.transform.localPosition + new Vector3(0f , 100f, -9.1f);
		dmgLabel.GetComponent<UILabel>().color = PuzzleConstants.Instance.GetDamageLabelColor(damage.Type);

		
		BattleAchievementTracker.Instance.IncrementDamageCounter(outputValue);
		
		this._HP -= outputValue;
		this._enableShake = true;
		dmgLabel.SetActive(false);
		// The parent must carry a BattleDamageManager, which shows the hidden label later.
		this.transform.parent.GetComponent<BattleDamageManager>().AddDamageLabelToQueue(dmgLabel);

		EvbeDor.Service.Get<SoundService>().Play("SFX022_HitWeaponThrow" , SoundOpt.None ,string.Empty ,true , 1f , 1f , 128 , 0 , false);
	}

	/// <summary>
	/// Sets base and current stats together and flags bosses. It takes the normal interval and a
	/// separate start cooldown, so the first attack can come sooner or later than the rest. It then
	/// adds skill components. animatedAvatar must have at least one child by now.
	/// </summary>
	public void UpdateData(MobUnit mobInfo)
	{		
		this._HP = this._baseHP = mobInfo.GetTotalHP();
		this._AP = this._baseAP = mobInfo.GetTotalAttack();
		this.mobUnit = mobInfo;  
		BossUnit bu = mobUnit as BossUnit;
		if (bu != null)
		{
			isBoss = true;
		}
		metaUnit = mobUnit.getMetaUnit();
		MMobGroup mmobg = mobUnit.GetMobGroup();
		this._attackInterval = mmobg.GetNormalCooldown();
		this.TurnsBeforeAttack = mmobg.GetStartCooldown();

		D.Log("cd : "+_attackInterval+"|"+TurnsBeforeAttack, false);

		LoadSkill();
		UpdateHPBar();

		Transform child = animatedAvatar.transform.GetChild(0);
		originalScale = child.localScale;
		originalPos = child.localPosition;
	}
	
	/// <summary>
	/// Builds an enemy from the mob prefab, puts the unit's animated prefab under "bot" with boss
	/// scaling for boss-group units, and fills stats through UpdateData.
	/// </summary>
	public static EnemyController LoadFromFile(MobUnit mobInfo)
	{
		GameObject mobEnemyObject = GameObject.Instantiate(Resources.Load("Puzzle/mob_prefab_v2")) as GameObject;
		EnemyController ec = mobEnemyObject.GetComponent<EnemyController>();
		
		GameObject animated = mobInfo.GetFullUnitPrefab();
		if(animated)
		{
			GameObject obj = GameObject.Instantiate(animated) as GameObject;
			obj.SetActive(true);
			obj.transform.parent = mobEnemyObject.transform.Find ("bot");
			obj.transform.localPosition = Vector3.zero;
			ec.animatedAvatar = obj;

			GameUtility.setBossScale(obj, mobInfo.GetFileName() == "boss_group");
		}
		
		ec.UpdateData(mobInfo);
		
		return ec;
	}
	
	/// <summary>
	/// Builds an enemy from raw numbers. No MobUnit is set, so no table skills are loaded and Start
	/// applies the boss HP layout. The avatar always gets boss scaling.
	/// </summary>
	public static EnemyController LoadEnemyWithStats(int id, int hp, int ap, int turns, Tile.TileType type)
	{
		GameObject mobEnemyObject = GameObject.Instantiate(Resources.Load("Puzzle/mob_prefab_v2")) as GameObject;
		EnemyController ec = mobEnemyObject.GetComponent<EnemyController>();

		Unit tempUnit = new Unit((uint)id);
		GameObject animated = tempUnit.GetFullUnitPrefab();
		if( animated )
		{
			GameObject obj = GameObject.Instantiate(animated) as GameObject;
			obj.SetActive(true);
			obj.transform.parent = mobEnemyObject.transform.Find( "bot" );
			obj.transform.localPosition = Vector3.zero;
			ec.animatedAvatar = obj;

			GameUtility.setBossScale(obj, true);
		}
		else
		{
			D.Log("unit not found", false);
		}

		ec._HP = ec._baseHP = hp;
		ec._AP = ec._baseAP = ap;
		ec._attackInterval = turns;
		ec._color = (int)type;
		ec.BaseType = type;
		ec.Type = type;
		ec.InitUnit();

		return ec;
	}
	
	/// <summary>
	/// Kills an in-flight projectile and destroys it, so its completion never fires on a destroyed
	/// enemy.
	/// </summary>
	void OnDestroy()
	{
		if(_attackTweener != null)
		{
			Transform particle = _attackTweener.target as Transform;
			_attackTweener.Kill();
			if(particle != null)
			{
				Destroy(particle.gameObject);
			}
		}
	}

	/// <summary>
	/// Collects only the AttackSequence skills, sorts them by SortByPriority, then queues one at
	/// once for the current turn.
	/// </summary>
	private void GenerateAttackSequenceQueue(){
		attackSequenceQueue.Clear();
		SkillEnemyBase[] skills = (SkillEnemyBase[])GetComponents<SkillEnemyBase>();
		foreach(SkillEnemyBase skill in skills){
			if(skill.TriggerType == SkillTrigger.AttackSequence){
				attackSequenceQueue.Add(skill);
			}
		}
		attackSequenceQueue.Sort(new SortByPriority());
		ExecuteAttackSequenceFromQueue();
	}


	/// <summary>
	/// Queues the first active skill in priority order and stops. If none is active nothing is
	/// queued; an empty queue is only logged.
	/// </summary>
	public void ExecuteAttackSequenceFromQueue(){
		//this list decide which skill is going to use on this turn
		if ( attackSequenceQueue.Count <= 0 ) {
			D.Log("Attack Queue is zero, something went wrong", false);
		}
		foreach(SkillEnemyBase skill in attackSequenceQueue) {
			if(IsSkillActive(skill))  {
				if(skill.NeedToInterruptPlayer){
					this.puzzle.EnemyAttackSpecialSkillList.Add( skill );
					break;
				} else {
					this.puzzle.EnemyAttackNormalSkillList.Add( skill );
					break;
				}
			}
		}

	}

	private IEnumerator WaitBeforeUsingSkill(){
		yield return 0;
		GenerateAttackSequenceQueue();
	}

	/// <summary>
	/// A skill is usable once attackCycles has reached its TurnsToStart, its cooldown is exactly
	/// zero and it agrees it can fire. At the first call from GenerateAttackSequenceQueue
	/// attackCycles is 0, so only skills with TurnsToStart ≤ 0 qualify then.
	/// </summary>
	private bool IsSkillActive(SkillEnemyBase skillEnemyBase){
		if(skillEnemyBase.TurnsToStart <= attackCycles && skillEnemyBase.CoolDownCounter == 0 && skillEnemyBase.CanUseSkill()){
			return true;
		}
		return false;
	}

	private void updateSkillsCooldown(){
		foreach(SkillEnemyBase skill in attackSequenceQueue){
			skill.updateCooldown();
		}
	}

	/// <summary>
	/// Non-sequence skills that can fire now, in component order; the list is empty, never null,
	/// when none qualify.
	/// </summary>
	private List<SkillEnemyBase> GetTriggeredSkill(){
		List<SkillEnemyBase> triggeredSkillList = new List<SkillEnemyBase> ();
		SkillEnemyBase[] skills = (SkillEnemyBase[])GetComponents<SkillEnemyBase>();

		foreach(SkillEnemyBase skill in skills){
			if(skill.TriggerType == SkillTrigger.AttackSequence){
				continue;
			}
		    if(skill.CanUseSkill()){
				triggeredSkillList.Add (skill);
			}
		}
		return triggeredSkillList;
	}

	public enum StatusEffects{
		None=0,
		Stun=1,
		Poison=2,
	}

	/// <summary>
	/// Uses the modified max HP: 60 HP of 150 gives 0.4.
	/// </summary>
	public float HPPercent(){
		return ((float)_HP / (float)GetActualMaxHP());
	}	
	
	/// <summary>
	/// Units this enemy becomes on revive, taken from the front.
	/// </summary>
	private List<MobUnit> ReviveUnitList = new List<MobUnit>();	
	
	/// <summary>
	/// Includes inactive children, so hidden parts also get the layer.
	/// </summary>
	public static void SetLayerRecursively( GameObject go, int layerNumber ) {
		if( go == null ) {
			return;
		}
		foreach( Transform t in go.GetComponentsInChildren<Transform>(true) ) {
			t.gameObject.layer = layerNumber;
		}
	}
	
	/// <summary>
	/// One-shot: lootOnDeath is cleared at the end. It places the loot where the enemy appears on
	/// the puzzle camera, pushes it 57 units on local z and registers it with the puzzle.
	/// RewardType 3 also shows a rarity icon. A MobUnit is required here.
	/// </summary>
	private void DoDropAnimation(){
		if (lootOnDeath == null) {
			return;
		}
		
		GameObject lootGo = Instantiate(Resources.Load("Puzzle/loot")) as GameObject;
		BattleLoot bl = lootGo.GetComponent<BattleLoot>();
		bl.SetLoot (lootOnDeath);
		if (lootOnDeath.RewardType == 3) {
			bl.SetDarumaIcon(mobUnit.getMetaUnit().RarityTier);
		}
		bl.unitIdThatDropped = mobUnit.unit_id;
		
		Vector3 originalScale = lootGo.transform.localScale; 
		lootGo.transform.parent = puzzle._boardSprite;
		lootGo.transform.localScale = originalScale;
		
		Vector3 mobScreenPos = this.battleManager.EnemyCamera.WorldToScreenPoint(this.transform.position);
		lootGo.transform.position = battleManager.PuzzleCamera.ScreenToWorldPoint(mobScreenPos);
		lootGo.transform.localPosition += new Vector3(0f , 0f, 57f);
		
		puzzle.OnScreenLoot.Add(lootGo);
		
		lootOnDeath = null;
	}

	/// <summary>
	/// Picks the boss or mob group table by the unit's file name and reads the row keyed by the
	/// unit's gi. Each special skill in that row becomes a component.
	/// </summary>
	private void LoadSkill() {
		if ( mobUnit.GetFileName() == "boss_group" ) {
			MetaTable<MBossGroup> bossGroupTable = (MetaTable<MBossGroup>)GameUtility.GetMetaManager().GetMetaTable("boss_group");
			MBossGroup bossGroup = bossGroupTable.data[mobUnit.gi.ToString()];
			if ( bossGroup != null && bossGroup.special != null ) {
				foreach(KeyValuePair<string,MMobSpecialSkill> pair  in bossGroup.special){
					ParseSkill(pair.Value);
				}
			}
		} else {
			MetaTable<MMobGroup> mobGroupTable = (MetaTable<MMobGroup>)GameUtility.GetMetaManager().GetMetaTable("mob_group");
			MMobGroup mobGroup = mobGroupTable.data[mobUnit.gi.ToString()];
			if ( mobGroup != null && mobGroup.special != null) {
				foreach(KeyValuePair<string,MMobSpecialSkill> pair  in mobGroup.special){
					ParseSkill(pair.Value);
				}
			}
		}
	}

	/// <summary>
	/// Each call adds a new component, so repeated ids stack. Shield and convert skills get a tile
	/// colour, random conversion gets kEmpty and healing conversion gets kPink. Unknown ids are
	/// ignored.
	/// </summary>
	private void ParseSkill(MMobSpecialSkill skillInfo) {

		switch((MobSkillType) skillInfo.MobSpecialId){
			case MobSkillType.ExtraAttack:
				SkillEnemyExtraAttack skillMultiAttack = this.gameObject.AddComponent<SkillEnemyExtraAttack>();
				skillMultiAttack.initWithMMobSpecialSkill(skillInfo);
				break;
			case MobSkillType.RedShield:
				SkillEnemyShield skillShield = this.gameObject.AddComponent<SkillEnemyShield>();
				skillShield.initWithMMobSpecialSkill(skillInfo,Tile.TileType.kRed);
				break;
			case MobSkillType.BlueShield:
				skillShield = this.gameObject.AddComponent<SkillEnemyShield>();
				skillShield.initWithMMobSpecialSkill(skillInfo,Tile.TileType.kBlue);
				break;
			case MobSkillType.GreenShield:
				skillShield = this.gameObject.AddComponent<SkillEnemyShield>();
				skillShield.initWithMMobSpecialSkill(skillInfo,Tile.TileType.kGreen);
				break;
			case MobSkillType.YellowShield:
				skillShield = this.gameObject.AddComponent<SkillEnemyShield>();
				skillShield.initWithMMobSpecialSkill(skillInfo,Tile.TileType.kYellow);
				break;
			case MobSkillType.PurpleShield:
				skillShield = this.gameObject.AddComponent<SkillEnemyShield>();
				skillShield.initWithMMobSpecialSkill(skillInfo,Tile.TileType.kPurple);
				break;
			case MobSkillType.SelfRevive:
				this.InitializeReviveList(skillInfo);
				break;
			case MobSkillType.RandomConvertGem:
				SkillEnemyAddBoardBlocker skillConvert = this.gameObject.AddComponent<SkillEnemyAddBoardBlocker>();
				skillConvert.initWithMMobSpecialSkill(skillInfo,Tile.TileType.kEmpty);
				break;
			case MobSkillType.RedConvertGem:
				skillConvert = this.gameObject.AddComponent<SkillEnemyAddBoardBlocker>();
				skillConvert.initWithMMobSpecialSkill(skillInfo, Tile.TileType.kRed);
				break;
			case MobSkillType.GreenConvertGem:
				skillConvert = this.gameObject.AddComponent<SkillEnemyAddBoardBlocker>();
				skillConvert.initWithMMobSpecialSkill(skillInfo, Tile.TileType.kGreen);
				break;
			case MobSkillType.BlueConvertGem:
				skillConvert = this.gameObject.AddComponent<SkillEnemyAddBoardBlocker>();
				skillConvert.initWithMMobSpecialSkill(skillInfo, Tile.TileType.kBlue);
				break;
			case MobSkillType.PurpleConvertGem:
				skillConvert = this.gameObject.AddComponent<SkillEnemyAddBoardBlocker>();
				skillConvert.initWithMMobSpecialSkill(skillInfo, Tile.TileType.kPurple);
				break;
			case MobSkillType.YellowConvertGem:
				skillConvert = this.gameObject.AddComponent<SkillEnemyAddBoardBlocker>();
				skillConvert.initWithMMobSpecialSkill(skillInfo, Tile.TileType.kYellow);
				break;
			case MobSkillType.HealingConvertGem:
				skillConvert = this.gameObject.AddComponent<SkillEnemyAddBoardBlocker>();
				skillConvert.initWithMMobSpecialSkill(skillInfo, Tile.TileType.kPink);
				break;
			case MobSkillType.ComboShield:
				SkillEnemyComboShield skillComboShield = this.gameObject.AddComponent<SkillEnemyComboShield>();
				skillComboShield.initWithMMobSpecialSkill(skillInfo);
				break;
            case MobSkillType.Enrage:
                SkillEnemyEnrage skillEnemyEnrage = this.gameObject.AddComponent<SkillEnemyEnrage>();
                skillEnemyEnrage.initWithMMobSpecialSkill(skillInfo);
                break;
            case MobSkillType.Healing:
				SkillEnemyHeal skillEnemyHeal = this.gameObject.AddComponent<SkillEnemyHeal>();
				skillEnemyHeal.initWithMMobSpecialSkill(skillInfo);
  				break;
			default:
				break;
         }
	}
	
	#region DEBUG_PURPOSE
	private void InitializeReviveListHack()
	{
		MobUnit copyMob = new MobUnit(mobUnit.GetLevelModifier(), 1, mobUnit.gi);		
		ReviveUnitList.Add(mobUnit);	
	}
		
	/// <summary>
	/// Adds up to two revive units, one for each positive count, keeping the boss or mob type. The
	/// count is passed as the second constructor argument.
	/// </summary>
	private void InitializeReviveList(MMobSpecialSkill skillInfo)
	{
		if(skillInfo.NumberOfCast > 0){
			if ( mobUnit.GetFileName() == "boss_group" ) {
				BossUnit copyMob = new BossUnit(mobUnit.GetLevelModifier(), (uint)skillInfo.NumberOfCast, mobUnit.gi);		
				ReviveUnitList.Add(copyMob);
			}else{
				MobUnit copyMob = new MobUnit(mobUnit.GetLevelModifier(), (uint)skillInfo.NumberOfCast, mobUnit.gi);		
				ReviveUnitList.Add(copyMob);
			}
		}	
		if(skillInfo.DamageBoostOthers > 0){
			if ( mobUnit.GetFileName() == "boss_group" ) {
				BossUnit copyMob = new BossUnit(mobUnit.GetLevelModifier(), (uint)skillInfo.DamageBoostOthers, mobUnit.gi);		
				ReviveUnitList.Add(copyMob);
			}else{
				MobUnit copyMob = new MobUnit(mobUnit.GetLevelModifier(), (uint)skillInfo.DamageBoostOthers, mobUnit.gi);		
				ReviveUnitList.Add(copyMob);
			}
		}		
	}
	
	public bool WillRevive()
	{
		return ReviveUnitList.Count >0 ;
	}
	
	/// <summary>
	/// Swaps in the next queued unit. The avatar is replaced at unit scale and the stats are
	/// refreshed. Random.Range(2,5) on ints gives an interval of 2, 3 or 4. InitUnit then re-skins
	/// the bars and restarts the counter.
	/// </summary>
	public void PerformRevive()
	{
		if(ReviveUnitList.Count <= 0) return;

		MobUnit mob = ReviveUnitList[0];
		ReviveUnitList.RemoveAt(0);

		Destroy(animatedAvatar);
		GameObject animated = mob.GetFullUnitPrefab();

		if(animated)
		{
			GameObject obj = GameObject.Instantiate(animated) as GameObject;
			obj.SetActive(true);
			obj.transform.parent = transform.Find("bot");
			obj.transform.localPosition = Vector3.zero;
			obj.transform.localScale = Vector3.one;
			animatedAvatar = obj;
		}

		this._HP = this._baseHP = mob.GetTotalHP();
		this._AP = this._baseAP = mob.GetTotalAttack();
		this._attackInterval =  UnityEngine.Random.Range(2,5);
		InitUnit();
	}
	#endregion
	
	/// <summary>
	/// Uses the vertical centre of the avatar's widget bounds but the controller's own x, 1 unit
	/// forward on local z. It falls back to the controller position when there is no avatar.
	/// </summary>
	public Vector3 GetEnemyCenterWorld()
	{
		if (animatedAvatar)
		{
			Bounds localBounds = NGUIMath.CalculateAbsoluteWidgetBounds(animatedAvatar.transform);
			Vector3 worldCenter = localBounds.center;
			float centerY = this.transform.InverseTransformPoint(worldCenter).y;
			return this.transform.TransformPoint(new Vector3(0f, centerY, -1f));
		}
		return this.transform.position;
	}

	public Vector3 GetEnemyCenterScreen()
	{
		return battleManager.EnemyCamera.WorldToScreenPoint( this.GetEnemyCenterWorld() );
	}

	List<Sequence> botTintSequenceList = new List<Sequence>();
	/// <summary>
	/// Stops every tint loop and resets the tinted sprites to white. It then clears the list so
	/// TweenTintBot can start again.
	/// </summary>
	public void CancelTweenTintBot()
	{
		foreach (Sequence seq in botTintSequenceList)
		{
			if (seq != null)
			{
				seq.Pause();
				List<object> tweenTargets = seq.GetTweenTargets();
				if (tweenTargets != null && tweenTargets.Count > 0)
				{
					foreach(object obj in tweenTargets)
					{
						UISprite uiSprite = obj as UISprite;
						if (uiSprite != null)
						{
							uiSprite.color = Color.white;
						}
					}
				}
				seq.Kill();
			}
		}

		botTintSequenceList.Clear();
	}
	
	/// <summary>
	/// Does nothing while a tint is running. Otherwise each avatar sprite starts at color1 and
	/// loops without end to color2 and back, 1 s each way.
	/// </summary>
	public void TweenTintBot(Color color1, Color color2)
	{
		if (botTintSequenceList != null && botTintSequenceList.Count > 0)
			return;

		UISprite[] sprites = animatedAvatar.GetComponentsInChildren<UISprite>();
		foreach (UISprite sprite in sprites)
		{
			Sequence seq = new Sequence(new SequenceParms().Loops(-1, LoopType.Yoyo));
			sprite.color = color1;
			seq.Append(HOTween.To(sprite, 1f, new TweenParms().Prop("color", color2)));
			seq.Play();
			botTintSequenceList.Add(seq);
		}
	}
}
