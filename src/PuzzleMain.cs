/*
 * Awake picks gem drop rates from the level's stats, falls back to defaults, or uses fixed rates
 * for certain tutorial quests, and spawns the matching tutorial prefab. Start and initStart then
 * find the scene managers, size gemArray, shift HUD pieces for the real screen size and decide
 * whether a fresh wave start is queued. InitBoard fills gemArray from a saved board, a
 * start-of-wave snapshot, a CustomBoard or random gems. Per-frame and transition work is queued as
 * PuzzleDelegate entries rather than called directly. gemFactory is set only in Awake and only
 * when a GamePlayer exists; without it InitBoard does nothing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityExtensions;

public partial class PuzzleMain : MonoBehaviour {

	#region Classes

	/// <summary>
	/// Signature shared by every entry in the update, transition and cleanup queues: no arguments,
	/// no result, so queued steps read and write this class's fields.
	/// </summary>
	public delegate void PuzzleDelegate();

	#endregion

	#region Serialized Fields

	public BattleManager	battleManager;
	public TargetManager	_targetManager;
	public PlayerController	player;
	public float			blitzDuration			= 3f;

	#endregion
	#region private variables

	private ArrayList				_specialTiles			= new ArrayList();
	private Holoville.HOTween.Tweener		_swapTweener;
	public bool						multiMovesEnabled; //For multimove and multibattle
	private EvbeDor.Task			_gemRegenTask			= null;
	public bool						_enableMatching			= true;
	private List<GameObject>		_burstingGems			= new List<GameObject>();
	private Swipe					swipeController			= new Swipe();
	private List<GameObject>		attackingCards			= new List<GameObject>();
	private List<EnemyController>	attackingEnemies		= new List<EnemyController>();
	public List<GameObject>			OnScreenLoot			= new List<GameObject>();
	private bool					firstStart				= true;
	private List<SkillEnemyBase>	enemyAttackNormalSkillList	= new List<SkillEnemyBase>();
	private List<SkillEnemyBase>	enemyAttackSpecialSkillList	= new List<SkillEnemyBase>();
	/// <summary>
	/// Sixteen entries: the first six differ, and the other ten all repeat SFX_GEM_RED_BURST, so
	/// any index from 6 to 15 gives the red burst sound.
	/// </summary>
	private string[]				orbBurstSFX				= new string[]{"SFX_GEM_RED_BURST", "SFX_GEM_BLUE_BURST", "SFX_GEM_GREEN_BURST", "SFX_GEM_YELLOW_BURST", "SFX_GEM_PURPLE_BURST", "SFX_GEM_HEALING_BURST", "SFX_GEM_RED_BURST", "SFX_GEM_RED_BURST", "SFX_GEM_RED_BURST", "SFX_GEM_RED_BURST", "SFX_GEM_RED_BURST", "SFX_GEM_RED_BURST", "SFX_GEM_RED_BURST", "SFX_GEM_RED_BURST", "SFX_GEM_RED_BURST", "SFX_GEM_RED_BURST"};
	
	/// <summary>
	/// GetUpperBound gives the last valid index, not the count: with _gridWidth 6 this returns 5.
	/// It only works after initStart has allocated gemArray; before that gemArray is null.
	/// </summary>
	public int TilesXBound() { return gemArray.GetUpperBound(0); }
	public int TilesYBound() { return gemArray.GetUpperBound(1); }
	
	private List<PuzzleMain.SwapPair> swapPairList = new List<PuzzleMain.SwapPair>();
	
	//Update Function
	//===============
	public List<PuzzleDelegate> updateFunctionList = new List<PuzzleDelegate>();
	/// <summary>
	/// Queue of transition steps, filled by AddFunctionToTransitionFunctionList and its delayed
	/// variant; StartWaveTransition and StartWithPlayerDead add their first step here.
	/// </summary>
	public List<PuzzleDelegate> transitFunctionList = new List<PuzzleDelegate>();
	/// <summary>
	/// Delegates waiting to be removed from updateFunctionList; CleanupUpdateFunctionList removes
	/// them all at once and then empties this list.
	/// </summary>
	public List<PuzzleDelegate> updateFunctionCleanupList = new List<PuzzleDelegate>();
	
	[SerializeField]
	private Vector3 _gemHolderStopPos = Vector3.zero;

	[SerializeField]
	private int[]	_dropRates;
	[SerializeField]
	private int		_maxDropRates;

	public Transform	gemHolder;
	public Transform	_boardSprite;
	
	public GameObject _AOEPoint;
	
	private PuzzleHint _puzzleHint;
	
	//HorizontalCombo
	public GameObject[] _HorizontalPowerGemOverlayList;
	public GameObject[] _verticalPowerGemOverlayList;
	public GameObject _indicator;
	/// <summary>
	/// Indexed [column, row] and allocated in initStart as _gridWidth by _gridHeight; each cell
	/// holds the GameObject that carries the gem's Tile component.
	/// </summary>
	public GameObject[,] gemArray;
	private GameObject _currentIndicator = null;

	GameObject _swappedGemA = null;
	GameObject _swappedGemB = null;

	GameObject selectedGemA = null;
	GameObject selectedGemB = null;

	//Tiles object
	public GameObject[] _tileAssetsList;
	public GameObject	_emptyGameobject;
	
	//Effect:
	public GameObject _particleExplosion;
	
	//Wave:
	public WaveManager waveManager;

	//Particle Related
	RuntimeParticlesManager psManager = null;

	//Player Related
	public bool		_canTransitDiagonally = false;
	/// <summary>
	/// Grid size is read once in initStart to allocate gemArray and again by InitBoard's loops, so
	/// changing it later does not resize the board.
	/// </summary>
	public int		_gridWidth = 6;
	public int		_gridHeight = 5;
	public float	_gridScale = 6f;
	public bool		_disableDualPowerGemMatching = false;
	public bool		blitzModeActive = false;
	
	//Monster Related
	public float 				_liftOffHeight = 50f;
	public GameObject			_enemyTarget;
	public GameObject[]			_enemies;
	public GameObject[] 		_enemyPlacement;
	public GameObject 			_crossHairAsset;
	private GameObject 			_crossHair;
	
	public GameObject 			_playerAttackPoint;
	public int					_playerHp;            //Battle hp
	public int					_playerBaseHp;        //Originl hp that we have
	public UILabel				_labelPlayerHp;
	//Ultimate Skill Related VARIABLES
	public Animation			ultimateAnimation;
	private int 				_animHoldCount = 0; //0 is not active. non zero is animation multiplier
	public GameObject			_stripeActivationPrefab;

	public GameObject			_waveLabel;

	public GameObject			background3D;
	public EnvironmentController bgController;

	public ComboCounter			_comboCounter;
	
	//Misc
	private CharacterMeshController characterMeshController             = null;
	private Tile tileTriggerForHyperStripe                              = null;
	private Tile tileHyperCombinedWithBomb                              = null;
	
	public GameObject startNode;
	public GameObject[] gemPositionsX;
	public GameObject[] gemPositionsY;
	/// <summary>
	/// Set to true only at the end of InitBoard, once every cell has been filled and before the
	/// start-of-wave state is saved.
	/// </summary>
	private bool boardInitialized                                       = false;
	private bool activeSkillInitialized                                 = false;
	
	public bool enableBlitz = false;
	
	public Camera enemyCamera;
	public Camera gemCamera;
	public Camera projectileCamera;
	public UISprite gameLegendHUD, lootCoinsHUD, lootDarumaHUD;
	public UILabel lootCoinsLabelHUD, lootDarumaLabelHUD;
	private uint lootCoinsCount = 0, lootDarumaCount = 0;

	private GameObject bossMessage                                      = null;
	private GameObject enemyRoot                                        = null;

	private bool isUltimateAnimating                                    = false;
	private bool isQuitSceneCalled 										= false;
	private float playTimer;
	public GameObject extraTutorialOverlay								= null;
	public PostBattleHandler2 postBattleHandler							= null;


	private int eventMissionId;

	private BattleData _battleData										= null;
	/// <summary>
	/// Fetched lazily and cached on the first read that finds a GamePlayer. After that the cached
	/// object is returned even if the player's battleData is later replaced. With no GamePlayer it
	/// stays null on every read.
	/// </summary>
	private BattleData battleData {
		get {
			GamePlayer gPlayer = GameUtility.GetGamePlayer();
			if (this._battleData == null && gPlayer != null) {
				this._battleData = GameUtility.GetGamePlayer().battleData;
			}
			return this._battleData;
		}
	}
	private StatusEffectTapToConvertGems					statusEffectTapToConvert;
	
	//FactoryMethod.cs
	private bool m_isDoingTransitionBetweenBattle;

	public bool isDoingTransitionBetweenBattle {
		get { return m_isDoingTransitionBetweenBattle; }
	}
	//End Of FactoryMethod.cs

	private GemFactory									gemFactory;

	//UnitSkillLibrary
	public List<SkillEnemyBase> EnemyAttackSpecialSkillList {
		get { return enemyAttackSpecialSkillList; }
	}
	
	public List<SkillEnemyBase> EnemyAttackNormalSkillList {
		get { return enemyAttackNormalSkillList; }
	}

	//OverlayEffectScript
	private GameObject	m_retry_label;
	
	private GameObject	m_retry_background;
	private GameObject	m_retry_buttons;
	
	private GameObject 	m_retry_darkscreen = null;
	
	private bool 		m_retry = false;
	private bool		m_continue = false;

	/// <summary>
	/// Read-only view of currentGemState, which starts true.
	/// </summary>
	public bool areALLGemsEnabled {
		get { return currentGemState; }
	}

	private bool currentGemState = true;

	//AnalyticsTurnsCounter---
	private int turnsTaken;
	private int combosAchieved;
	private int highestComboAchieved;
	private int combosThisTurn;
	private bool allEnemiesWillDie = false;
	private bool interruptCombo = false;
	private bool disableInputOnBoard = false;
	
	private CountDowner countDowner;

	//PuzzlePopup.cs
	public GameObject _inGameMenu;

	public GameObject _retryPopup;
	public GameObject _lossAversionPopup;
	public GameObject _winPopup;
	public GameObject _reshufflePopup;
	
	public GameObject _enemySkillPopup;
	public GameObject _heroSkillBlockerPopup;
	public UILabel _heroSkillBlockerDesc1;
	public UILabel _heroSkillBlockerDesc2;
	//End of PuzzlePopup.cs
	
	//PowerCellSkillAppliedToBackground.cs
	private SkillManager					_skillManager;
	//End PowerCellSkillAppliedToBackground.cs
	
	//PuzzleDirtyCode.cs 
	private PuzzleAspectRatio				aspectRatio;
	private CustomBoard						boardSource;
	private TutorialController				tutorialController;
	private int								m_resetCount			= 0;
	private int								m_maxReset				= 10;
	private GameObject						cheatParticleFX;
	//End PuzzleDirtyCode.cs

	private List<GameObject> hyperGemTargets = new List<GameObject>();
	private List<GameObject> doubleHyperGemTarget = new List<GameObject>();

	//GemRegeneration not good
	private int gemsInAnimation = 0;
	/// <summary>
	/// Time value in seconds; the idle check that reads it is not part of this code.
	/// </summary>
	public float kIdleIntervalToTriggerAttack = 1f;
	EvbeDor.Task regenTask = null;
	float xtraDelay = 0.0f;

	//Tutorial 11b
	private Tile.TileType tileOverrideOnRegen = Tile.TileType.kEmpty;

	#endregion

	/// <summary>
	/// Returns the live gemArray reference, not a copy, so writes through it change the board
	/// itself.
	/// </summary>
	public GameObject[,] BoardGems {
		get { return gemArray; }
	}

	public GameObject GetSelectedGem() {
		return selectedGemA;
	}

	/// <summary>
	/// Equality is delegate equality, so the same method on the same instance counts as a duplicate
	/// and is skipped unless allowDuplicates is true. The debug log records the method name only
	/// when an entry is actually added.
	/// </summary>
	public void AddFunctionToTransitionFunctionList(PuzzleDelegate func, bool allowDuplicates = false) {
		if(!allowDuplicates && transitFunctionList.Contains(func)) {
			return;
		}
		transitFunctionList.Add(func);
		D.Log(Time.time.ToString() + " Adding:" + func.Method.Name);
	}

	/// <summary>
	/// Same duplicate rule as the transition queue: one copy per delegate unless allowDuplicates is
	/// set.
	/// </summary>
	public void AddFunctionToUpdateFunctionList(PuzzleDelegate func, bool allowDuplicates = false) {
		if(!allowDuplicates && updateFunctionList.Contains(func)) {
			return;
		}
		updateFunctionList.Add(func);
		D.Log(Time.time.ToString() + " Adding:" + func.Method.Name);
	}

	/// <summary>
	/// The duplicate check runs once, before the wait. A copy added by another path during the
	/// delay is not seen, and the entry is still appended after the delay.
	/// </summary>
	private IEnumerator DelayedAddFunctionToTranstitionFunctionList(PuzzleDelegate func, float delay, bool allowDuplicates = false) {
		if(!allowDuplicates && transitFunctionList.Contains(func)) {
			yield break;
		}
		yield return new WaitForSeconds(delay);
		transitFunctionList.Add(func);
		D.Log(Time.time.ToString() + " Adding:" + func.Method.Name);
	}

	/// <summary>
	/// Same timing as the delayed transition version: the duplicate check happens before
	/// WaitForSeconds, and the append happens after it.
	/// </summary>
	private IEnumerator DelayedAddFunctionToUpdateFunctionList(PuzzleDelegate func, float delay, bool allowDuplicates = false) {
		if(!allowDuplicates && updateFunctionList.Contains(func)) {
			yield break;
		}
		yield return new WaitForSeconds(delay);
		updateFunctionList.Add(func);
		D.Log(Time.time.ToString() + " Adding:" + func.Method.Name);
	}

	/// <summary>
	/// List.Remove drops only the first matching entry, so a delegate added twice with
	/// allowDuplicates stays queued once.
	/// </summary>
	public void RemoveFunctionFromUpdateFunctionList(PuzzleDelegate func) {
		updateFunctionList.Remove(func);
		D.Log(Time.time.ToString() + " Removing:" + func.Method.Name);
	}

	/// <summary>
	/// Applies queued removals in one pass. Each Remove takes out one occurrence, so a delegate
	/// queued twice here removes two copies. The early return skips the work when nothing is
	/// pending.
	/// </summary>
	public void CleanupUpdateFunctionList() {
		if(updateFunctionCleanupList.Count == 0) {
			return;
		}
		foreach(PuzzleDelegate func in updateFunctionCleanupList) {
			updateFunctionList.Remove(func);
		}
		updateFunctionCleanupList.Clear();
	}

	public bool IsActivatingSkill {
		get;
		set;
	}

	public TutorialController Tutorial {
		get { return tutorialController; }
	}

	/// <summary>
	/// Flips the flag on each call, so two calls restore the original state; it starts true.
	/// </summary>
	public void ToggleMatching() {
		_enableMatching = !_enableMatching;
	}

	#region UnityMethods

	/// <summary>
	/// Runs before Start. It chooses drop rates and the tutorial prefab before initStart searches
	/// the scene for a TutorialController.
	/// </summary>
	void Awake()
	{
		AnalyticsManager.trackViewCount("PUZZLE_SCENE");

		// For either Chinese language, the HP label is shrunk to 85% in x and y, for example scale
		// 1 becomes 0.85, and z is forced to 1.
		if (Text.GetCurrentLanguage() == TextLanguage.SIMPLIFIEDCHINESE || Text.GetCurrentLanguage() == TextLanguage.TRADITIONALCHINESE)
		{
			Vector3 scale = _labelPlayerHp.transform.localScale;
			
			_labelPlayerHp.transform.localScale = new Vector3(scale.x * 0.85f,
			                                                  scale.y * 0.85f,
			                                                  1f);
		}

		// The service locator is initialised before any EvbeDor.Service.Get call in this
		// class.
		EvbeDor.Service.Init();

		// With no GamePlayer, the method returns before gemFactory is assigned and before
		// countDowner is looked up. InitBoard then exits at once, and OnDestroy has no callback to
		// detach.
		GamePlayer gPlayer = GameUtility.GetGamePlayer();
		if (gPlayer == null) {
			D.Warn("GamePlayer instance not found.");
			PuzzleConstants.Instance.UseFakeData = true;

			return;
		}
		gemFactory = MonoSingleton<GemFactory>.instance;

		MLevelStats levelStats = null;
		// battleData is the lazy property, so this read also fills the cache.
		if(null != battleData) {
			levelStats = battleData.GetLevelStats();
		}

		if(null != gemFactory) {
			int[] dropRates = null;
			// Defaults are used when there are no level stats or when GemFactory rejects the
			// level's rates; otherwise the level's own array goes to the factory.
			if(null == levelStats || false == GemFactory.IsValidDropRates(levelStats.GemDropRates)) {
				D.Warn("Current level's drop rates are not initialized. MLevelStats.DEFAULT_DROP_RATES will be used.");
				dropRates = MLevelStats.DEFAULT_DROP_RATES;
			} else {
				dropRates = levelStats.GemDropRates;
			}
			gemFactory.UpdateDropRates(dropRates);
			// Subscribed here and removed in OnDestroy, so each PuzzleMain instance adds exactly
			// one handler.
			gemFactory.onGemCreateCallback += OnNewGemCreated;
		}

		//Init Tutorial
		GameObject tutorialGameObject = null;
		eventMissionId = gPlayer.event_mission_id;
		{
			//For the first battle
			if(gPlayer.tutorialStep == 0)
			{
				//Node0
				tutorialGameObject = (GameObject)Instantiate(UnityEngine.Resources.Load("Puzzle/Tutorial/TutorialNode0"));
				tutorialGameObject.GetComponent<TutorialController>().currentNode = TutorialNode.Node0;

				// These fixed rates are applied after the level rates above and so replace them.
				// They total 100: 25 × 4, with yellow and purple at 0.
				if( null != gemFactory ) {
					int[] dropRates = new int[] {
						25, //Red
						25, //Blue
						25, //Green
						0, //Yellow
						0, //Purple
						25 //Heal
					};
					gemFactory.UpdateDropRates( dropRates );
				}
			}
			else if(battleData != null)
			{
				// A resumed battle never spawns a tutorial prefab here, whatever its qid.
				if(!battleData.resumingBattle)
				{
					TutorialNode tutorialNode;
					// Only the listed qid values get a tutorial prefab or special rates. Every
					// other value takes the default branch and leaves the level rates from above
					// in place.
					switch(battleData.qid)
					{
					case 2400011011u:
						tutorialGameObject = (GameObject)Instantiate(UnityEngine.Resources.Load("Puzzle/Tutorial/TutorialNode11b"));
						tutorialNode = TutorialNode.Node11b;
						break;
					case 2400011016u:
						tutorialGameObject = (GameObject)Instantiate(UnityEngine.Resources.Load("Puzzle/Tutorial/TutorialNode16b"));
						tutorialNode = TutorialNode.Node16b;
						break;
					case 24000101:

						if( null != gemFactory ) {
							int[] dropRates = new int[] {
								25, //Red
								25, //Blue
								25, //Green
								0, //Yellow
								0, //Purple
								25 //Heal
							};
							gemFactory.UpdateDropRates( dropRates );
						}
						tutorialGameObject = (GameObject)Instantiate(UnityEngine.Resources.Load("Puzzle/Tutorial/TutorialNode1"));
						tutorialNode = TutorialNode.Node1;
						break;

					case 24000202:
						if( null != gemFactory ) {
							int[] dropRates = new int[] {
								20, //Red
								20, //Blue
								20, //Green
								20, //Yellow
								0, //Purple
								20 //Heal
							};
							gemFactory.UpdateDropRates( dropRates );
						}
						tutorialGameObject = (GameObject)Instantiate(UnityEngine.Resources.Load("Puzzle/Tutorial/TutorialNode2"));
						tutorialNode = TutorialNode.Node2;
						break;

					case 24000303:
						if( null != gemFactory ) {
							int[] dropRates = new int[] {
								20, //Red
								20, //Blue
								20, //Green
								20, //Yellow
								0, //Purple
								20 //Heal
							};
							gemFactory.UpdateDropRates( dropRates );
						}
						tutorialGameObject = (GameObject)Instantiate(UnityEngine.Resources.Load("Puzzle/Tutorial/TutorialNode3"));
						tutorialNode = TutorialNode.Node3;
						break;

					case 24000404:
						if( null != gemFactory ) {
							int[] dropRates = new int[] {
								20, //Red
								20, //Blue
								20, //Green
								20, //Yellow
								0, //Purple
								20 //Heal
							};
							gemFactory.UpdateDropRates( dropRates );
						}
						tutorialGameObject = (GameObject)Instantiate(UnityEngine.Resources.Load("Puzzle/Tutorial/TutorialNode4"));
						tutorialNode = TutorialNode.Node4;
						break;

					case 24000505:
						if( null != gemFactory ) {
							int[] dropRates = new int[] {
								20, //Red
								20, //Blue
								20, //Green
								20, //Yellow
								0, //Purple
								20 //Heal
							};
							gemFactory.UpdateDropRates( dropRates );
						}


						// Node5 is shown only while the tutorial is not marked complete. It counts
						// as complete if the PlayerPrefs key holds exactly "true" or if any
						// completed level has LevelId 5.
						bool tutorial5Complete = false;

						string blah = PlayerPrefs.GetString("Node5TutorialComplete");
						if(blah == "true")
						{
							tutorial5Complete = true;
						}

						// The completed-levels scan is skipped when the PlayerPrefs flag already
						// says the tutorial is done; the break stops the scan at the first match.
						if(!tutorial5Complete)
						{
							IEnumerator<MLevelStats> iter = EvbeDor.Service.Get<QuestService>().CompletedLevels.GetEnumerator();
							while(iter.MoveNext())
							{
								MLevelStats lvlStats = iter.Current;
								if(lvlStats.LevelId == 5)
								{
									tutorial5Complete = true;
									break;
								}
							}
						}

						if(!tutorial5Complete)
						{
							tutorialGameObject = (GameObject)Instantiate(UnityEngine.Resources.Load("Puzzle/Tutorial/TutorialNode5"));
						}
						// tutorialNode is set even when no prefab was created; the null check
						// below then skips it.
						tutorialNode = TutorialNode.Node5;
						break;
					// Unlisted qids assign Node0 only to give tutorialNode a value.
					// tutorialGameObject is still null here, so nothing uses it.
					default:
						tutorialNode = TutorialNode.Node0;
						break;
					}
					// Tells the spawned controller which node it runs. Every prefab created in
					// this switch must carry a TutorialController, or GetComponent returns null
					// here.
					if(tutorialGameObject != null)
					{
						tutorialGameObject.GetComponent<TutorialController>().currentNode = tutorialNode;
					}
				}
			}
		}
		// Looked up only when Awake reaches its end, so it stays unset when there is no
		// GamePlayer.
		countDowner = FindObjectOfType(typeof(CountDowner)) as CountDowner;
	}

	/// <summary>
	/// Detaches the factory callback so the factory does not keep calling a destroyed PuzzleMain.
	/// </summary>
	void OnDestroy() {
		if(null != gemFactory) {
			gemFactory.onGemCreateCallback -= OnNewGemCreated;
		}
	}
	
	#endregion

	/// <summary>
	/// Column x takes its world x from gemPositionsX[x] and row y takes its world y from
	/// gemPositionsY[y]; z is fixed at -1. Both arrays must hold at least _gridWidth and
	/// _gridHeight markers.
	/// </summary>
	private Vector3 GetGemPosition(int x, int y) {
		Vector3 columnPosition = gemPositionsX[x].transform.position;
		float newX = columnPosition.x;
		float newY = gemPositionsY[y].transform.position.y;
		
		return new Vector3(newX, newY, -1.0f);
	}
	
	// Prologue coroutine
	IEnumerator prePuzzlePrologueFlow()
	{
		// Waits for the prologue animation task to finish, then resets timeScale to 1, closes the
		// popup, starts the boss sound flow and shows wave info, in that order.
		PrologueAnimationControl_v2 pcontrol = EvbeDor.Service.Get<PopupService>().ShowPrePuzzleProloguePopup();
		yield return this.StartTask(pcontrol.RunAnimationTask()).UntilDone;

		Time.timeScale = 1.0f;
		EvbeDor.Service.Get<PopupService>().CloseTopestPopup();

		this.StartTask(BossSoundFlow());

		StartCoroutine(ShowWaveInfo());
	}

	// Prologue coroutine
	IEnumerator postPuzzlePrologueFlow()
	{
		// After the animation, it sets timeScale to 1 and enters the quest scene before closing
		// the top popup.
		PrologueAnimationControl_v2 pcontrol = EvbeDor.Service.Get<PopupService>().ShowPostPuzzleProloguePopup();
		yield return this.StartTask(pcontrol.RunAnimationTask()).UntilDone;

		Time.timeScale = 1.0f;
		EvbeDor.Service.Get<SceneService>().EnterQuestScene();
		EvbeDor.Service.Get<PopupService>().CloseTopestPopup();
	}

	// Use this for initialization
	void Start () {
		
		// For a first-time player (tutorialStep 0) the prologue runs and the Android back handler
		// is never subscribed.
		GamePlayer gPlayer = GameUtility.GetGamePlayer();
		
		if((gPlayer != null) && (gPlayer.tutorialStep == 0))
		{
			this.StartTask(prePuzzlePrologueFlow());
		}
		else
		{
			ADUtilServiceManager.onAndroidBackClicked += OnAndroidBackButton;
		}

		// Runs after the prologue task has only started, not finished, so the board set-up goes
		// ahead while the prologue plays.
		initStart();

		enemyRoot = GameObject.FindWithTag("EnemyRoot");
	}
	
	/// <summary>
	/// Unused assets are unloaded and a garbage collection is forced before the next wave's start
	/// step is queued.
	/// </summary>
	public void StartWaveTransition()
	{
		Resources.UnloadUnusedAssets();
		System.GC.Collect();
		AddFunctionToTransitionFunctionList(TransitionWaveStart);
	}
	
	public void StartWithPlayerDead()
	{
		AddFunctionToTransitionFunctionList(TransitionCheckLoseState);
	}
	
	/// <summary>
	/// Called from Start after Awake. It allocates gemArray, finds the scene managers and decides
	/// whether to queue TransitionWaveStart.
	/// </summary>
	private void initStart()
	{
		EvbeDor.Service.Get<HUDService>().OpenHUD(false, HUDService.HUDType.Both);
		
		{
			if(lootCoinsLabelHUD) {
				lootCoinsLabelHUD.text = lootCoinsCount.ToString();
			}

			if(lootDarumaLabelHUD) {
				lootDarumaLabelHUD.text = lootDarumaCount.ToString();
			}
		}

		// HP is reset to the base value here, so any earlier change to _playerHp is overwritten.
		this._skillManager = this.gameObject.GetComponent<SkillManager>();
		_playerHp = _playerBaseHp;
		// This must run before InitBoard writes cells; indices run 0 to _gridWidth-1 and 0 to
		// _gridHeight-1.
		gemArray = new GameObject[ _gridWidth, _gridHeight ];
		IsActivatingSkill = false;
		
		this.aspectRatio				= FindObjectOfType(typeof(PuzzleAspectRatio)) as PuzzleAspectRatio;
		this.boardSource				= FindObjectOfType(typeof(CustomBoard)) as CustomBoard;
		this.tutorialController			= FindObjectOfType(typeof(TutorialController)) as TutorialController;
		this.characterMeshController		= FindObjectOfType(typeof(CharacterMeshController)) as CharacterMeshController;
		this.player                     = FindObjectOfType(typeof(PlayerController)) as PlayerController;
		this.battleManager              = FindObjectOfType(typeof(BattleManager)) as BattleManager;
		this.waveManager                = FindObjectOfType(typeof(WaveManager)) as WaveManager;
		this.psManager                  = FindObjectOfType(typeof(RuntimeParticlesManager)) as RuntimeParticlesManager;
		this.bgController               = FindObjectOfType(typeof(EnvironmentController)) as EnvironmentController;
		
		EvbeDor.Service.Get<SoundService>().Stop("BGM_TITLE");
		// Save restore applies only to a resumed battle that is not a resumed quest battle; a
		// resumed quest battle uses the start-of-wave snapshot in InitBoard instead.
		battleManager.restoringFromSave = GameUtility.GetGamePlayer() != null && this.battleData != null && this.battleData.resumingBattle && !GameUtility.GetGamePlayer().battleData.resumingQuestBattle;

		// When restoring from a save, TransitionWaveStart is not queued here, so something else
		// must start the restored battle.
		if(!battleManager.restoringFromSave)
		{
			AddFunctionToTransitionFunctionList(TransitionWaveStart);
		}
		
		// Multi-move is set only when battle data exists and mode_type equals 1; otherwise it
		// stays false.
		multiMovesEnabled = false;
		if(battleData != null){
			multiMovesEnabled = GameUtility.GetGamePlayer().battleData.mode_type == 1;
			if(GameUtility.GetGamePlayer().tutorialStep == 0)
			{
				this.waveManager.TotalWaves = 1;
			}
			else if(!PuzzleConstants.Instance.UseFakeData)
			{
				this.waveManager.LoadBattleData();
				// Loot labels show materials plus units gained as one count and coins separately,
				// and they overwrite the zero values set above.
				this.lootDarumaLabelHUD.text = (this.battleData.materials_gained.Count + this.battleData.units_gained.Count).ToString();
				this.lootCoinsLabelHUD.text = this.battleData.coins_gained.ToString();
			}
		}
		
		// The tutorial battle and battles without level stats both pass null as the background
		// music; other battles use the level's normal battle sound.
		if(GameUtility.GetGamePlayer() != null && GameUtility.GetGamePlayer().tutorialStep == 0)
		{
			EvbeDor.Service.Get<SoundService>().PlayNormalBattleBGM(null);
		}
		else if(battleData != null && battleData.GetLevelStats() != null) {
			EvbeDor.Service.Get<SoundService>().PlayNormalBattleBGM(battleData.GetLevelStats().GetNormalBattleSound());
		}
		else {
			EvbeDor.Service.Get<SoundService>().PlayNormalBattleBGM(null);
		}
		
		playTimer = 0f;

		// Moves the heal bar down by half the gap between the real and designed screen heights.
		// For example, a root height of 1136 against a designed 960 moves it down by 88.
		BattlePrefabsManager.Instance._particleHealBar.transform.localPosition -= new Vector3(0f, (EvbeDor.EvbeDorUtilities.RootScreenHeight() - EvbeDor.EvbeDorUtilities.designedHeight) * 0.5f, 0f);

		StatusEffectsIconTray statusEffectsIconTray = _boardSprite.GetComponentInChildren<StatusEffectsIconTray>();
		if (statusEffectsIconTray)
		{
			// The icon tray moves left by half the width gap and up by the full height gap, so it
			// stays in the top-left corner as the screen grows.
			Vector3 iconTrayPosition = new Vector3(-(EvbeDor.EvbeDorUtilities.RootScreenWidth() - EvbeDor.EvbeDorUtilities.designedWidth) * 0.5f,
			                                       (EvbeDor.EvbeDorUtilities.RootScreenHeight() - EvbeDor.EvbeDorUtilities.designedHeight),
			                                       0f);
			
			statusEffectsIconTray.transform.localPosition += iconTrayPosition;
		}

		// The enemy camera's UI panel gets the same half-height shift as the heal bar.
		UIPanel uiPanel = enemyCamera.GetComponentInChildren<UIPanel>();
		if(uiPanel) {
			uiPanel.transform.localPosition -= new Vector3(0f, (EvbeDor.EvbeDorUtilities.RootScreenHeight() - EvbeDor.EvbeDorUtilities.designedHeight) * 0.5f, 0f);
		}
	}

	/// <summary>
	/// Multiplies each talent's boost by its level and stores the result on battleData, for example
	/// a flat gold boost of 5 at level 3 sets extraGoldFlat to 15. Talents at level 0 are skipped.
	/// </summary>
	private void initTalentBoost() {

		GamePlayer gPlayer = GameUtility.GetGamePlayer();
		if(gPlayer != null && this.battleData != null) {

			TalentManager talentManager = FindObjectOfType(typeof(TalentManager)) as TalentManager;
			// Talents are applied only once the TalentManager reports it is initialised; otherwise
			// nothing is set.
			if (talentManager.isTalentManagerInitialized) 
			{
				if(gPlayer.GetTalents() != null) {
					foreach(KeyValuePair<int, int> talent in gPlayer.GetTalents()){
						int level = talent.Value;
						if(level > 0){
							MTalent talentData = talentManager.GetTalent(talent.Key);
							// Each case assigns the field rather than adding to it, so for a type
							// the last talent seen sets the value.
							switch(talentManager.GetTalentType(talent.Key)) {
							case TalentManager.TalentType.GoldBoostPercent:
								this.battleData.extraGold = talentData.GoldBoostPercent*level;
								break;
							case TalentManager.TalentType.GoldBoostFlat:
								this.battleData.extraGoldFlat = talentData.GoldBoostFlat*level;
								break;
							case TalentManager.TalentType.ExpBoostPlayer:
								this.battleData.extraExpPlayer = talentData.ExpBoostPlayer*level;
								break;
							case TalentManager.TalentType.ExpBoostUnit:
								this.battleData.extraExpUnit = talentData.ExpBoostUnit*level;
								break;
							}
						}
					}
				}
				else
				{
					D.Log("PuzzleMain | Unable to Get Talents Level.");
				}
			}
		}
		else
		{
			D.Log("PuzzleMain | Talent Manager is not initialized.");
		}
	}

	/// <summary>
	/// Both board parts tween to the local origin over 0.6 s with the same parameters.
	/// OnCompleteBoardSlideIn therefore runs once per tween.
	/// </summary>
	public void StartEntrySequence()
	{
		Holoville.HOTween.TweenParms tweenParms = new Holoville.HOTween.TweenParms()
			.Prop("localPosition", Vector3.zero)
			.Ease(Holoville.HOTween.EaseType.EaseInExpo)
			.OnComplete(OnCompleteBoardSlideIn);
		// The gem holder ends at _gemHolderStopPos, set in the completion handler, rather than at
		// the tween's zero target.
		Holoville.HOTween.HOTween.To(gemHolder, 0.6f, tweenParms);
		Holoville.HOTween.HOTween.To(this._boardSprite, 0.6f, tweenParms);
	}

	/// <summary>
	/// Puts both transforms at the origin at once. Unlike the slide-in completion, it leaves
	/// gemHolder at zero, not at _gemHolderStopPos.
	/// </summary>
	public void ShowBoardNoAnimation()
	{
		gemHolder.localPosition = Vector3.zero;
		_boardSprite.localPosition = Vector3.zero;
	}
	
	/// <summary>
	/// Snaps the board sprite to zero and moves gemHolder to its stop position; calling it twice
	/// gives the same result.
	/// </summary>
	public void OnCompleteBoardSlideIn(Holoville.HOTween.TweenEvent data)
	{
		this._boardSprite.localPosition = Vector3.zero;
		this.gemHolder.localPosition = this._gemHolderStopPos;
	}

	/// <summary>
	/// Fill priority: saved board state, then the start-of-wave snapshot for a resumed quest
	/// battle, then a CustomBoard, then random gems.
	/// </summary>
	private void InitBoard()
	{
		// gemFactory is null when Awake found no GamePlayer. The board is then left empty and
		// boardInitialized stays false.
		if(null == gemFactory) {
			return;
		}

		// Each saved cell is recreated with its own type, power and lock count and stored at its
		// saved x, y. Cells missing from the save stay null.
		if(battleManager && battleManager.restoringFromSave)
		{
			foreach(PowerCellState gemState in battleData.boardState) {
				Tile tileInstance = gemFactory.InstantiateNewGem(
					GetGemPosition(gemState.x, gemState.y),
					gemState.x,
					gemState.y,
					(Tile.TileType) gemState.type,
					(Tile.TilePower) gemState.power,
					gemState.lockCount);
				gemArray[gemState.x, gemState.y] = tileInstance.gameObject;
			}
		}
		else if(battleData != null && battleData.resumingQuestBattle)
		{
			foreach(PowerCellState gemState in battleData.boardStateAtStartofWave) {
				Tile tileInstance = gemFactory.InstantiateNewGem(
					GetGemPosition(gemState.x, gemState.y),
					gemState.x,
					gemState.y,
					(Tile.TileType) gemState.type,
					(Tile.TilePower) gemState.power,
					gemState.lockCount);
				gemArray[gemState.x, gemState.y] = tileInstance.gameObject;
			}
		}
		else if (boardSource)
		{
			// Loops run column by column, rows inside. GetGemAtColumn(i) is asked once per cell,
			// so a column yields gems for rows 0, 1, 2 and so on in order.
			for( int i = 0; i < _gridWidth; i++ )
			{
				for( int j = 0; j < _gridHeight; j++ )
				{
					// A gem from the custom board is reused: it is enabled, marked with
					// CreateEmptyGem, given its indices and then moved under gemHolder.
					Transform emptyTransform = boardSource.GetGemAtColumn(i);
					if (emptyTransform)
					{
						Tile tileInstance = emptyTransform.gameObject.GetComponent(typeof(Tile)) as Tile;
						if (tileInstance)
						{
							tileInstance.SetGemEnabled(true);
							tileInstance.CreateEmptyGem=true;
							tileInstance.SetIndices(i,j);
						}
						
						emptyTransform.parent = gemHolder;
						// Scale is multiplied by the aspect-ratio offset, so an AROffset of 0.9
						// turns a scale of 1 into 0.9.
						emptyTransform.localScale = emptyTransform.localScale * aspectRatio.AROffset;
						
						// World position is set after reparenting, so the gem lands on its grid
						// marker whatever gemHolder's transform is.
						emptyTransform.position = GetGemPosition(i, j);
						gemArray[i, j] = emptyTransform.gameObject;
						emptyTransform.gameObject.AddComponent<GemMovement>();
					}
					else
					{
						// With no custom gem for this cell, the factory makes one that does not
						// complete a match with the cells already filled in gemArray.
						Tile tileInstance = gemFactory.InstantiateRandomGemNoCombo(
							GetGemPosition(i, j), i, j, gemArray);
						gemArray[i, j] = tileInstance.gameObject;
					}
				}
			}
		}
		else 
		{
			for( int i = 0; i <= _gridWidth - 1; i++ )
			{
				for( int j = 0; j <= _gridHeight - 1; j++ )
				{
					Tile tileInstance = gemFactory.InstantiateRandomGemNoCombo(
						GetGemPosition(i, j), i, j, gemArray);
					gemArray[i, j] = tileInstance.gameObject;
				}
			}
		}
		
		// The board counts as initialised before its snapshot is saved, so the save step sees a
		// complete board.
		boardInitialized                                    = true;

		// Records the board as filled here; the resumed quest battle branch above rebuilds from
		// this start-of-wave state.
		DoSaveStateAtStartOfWave();
		
		// A PuzzleHint is added on every call. It is disabled whenever the scene has a
		// TutorialController.
		_puzzleHint = this.gameObject.AddComponent<PuzzleHint>();
		if (_puzzleHint && tutorialController)
		{
			_puzzleHint.enabled = false;
		}
	}

}
