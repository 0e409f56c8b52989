using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Random = UnityEngine.Random;
using EvbeDor;
using EvbeDor.Analytics;
using Holoville.HOTween;
using Holoville.HOTween.Core;
using Holoville.HOTween.Plugins;
using UnityExtensions;

public class PuzzleMain : MonoBehaviour
{
	
	public enum PuzzleState
	{
		NullState, 
		EntryState, 
		WaveStart, 
		HealOverTimeUpdate, 
		PuzzleWaitForMove, 
		PuzzleCheckForCombo, 
		SkillActivation, 
		HyperBotAnimation, 
		DualSpecialBotActivation, 
		HyperPlusStripeActivation, 
		HyperPlusBombActivationPart1, 
		HyperPlusBombActivationPart2, 
		BotsAttack, 
		RegenBots, 
		PreAttackAnim, 
		AttackAnim, 
		CheckWin, 
		NextWave, 
		EnemySkill, 
		EnemyAttack, 
		ReflectDamage, 
		CheckLoseState, 
		VictoryState, 
		LoseState, 
		WaitState
	}
	
	public delegate void PuzzleDelegate();
	
	public class MatchClass
	{
		public List<UnityEngine.GameObject> tileList;
		
		public List<UnityEngine.GameObject> specialGemGenerated;
		
		public int width;
		
		public int height;
		
		public MatchClass()
		{
			this.width = 0;
			this.height = 0;
			this.tileList = new List<UnityEngine.GameObject>();
			this.specialGemGenerated = new List<UnityEngine.GameObject>();
		}
		
		/// <summary>
		/// Adds the incoming tiles without duplicates, then recomputes width and height as the span
		/// of grid indices covered. For tiles at x 2..4 and y 3..5, width is 3 and height is 3. The
		/// 1000 sentinel assumes grid indices stay below it.
		/// </summary>
		public void MergeTileList(List<UnityEngine.GameObject> incomingList)
		{
			foreach (UnityEngine.GameObject g in incomingList)
			{
				if (!this.tileList.Contains(g))
				{
					this.tileList.Add(g);
				}
			}
			int lowestX = 1000;
			int lowestY = 1000;
			int highestX = 0;
			int highestY = 0;
			foreach (UnityEngine.GameObject g2 in this.tileList)
			{
				Tile t = (Tile)g2.GetComponent(typeof(Tile));
				if (t._x < lowestX)
				{
					lowestX = t._x;
				}
				if (t._x > highestX)
				{
					highestX = t._x;
				}
				if (t._y < lowestY)
				{
					lowestY = t._y;
				}
				if (t._y > highestY)
				{
					highestY = t._y;
				}
			}
			this.width = highestX - lowestX + 1;
			this.height = highestY - lowestY + 1;
		}
		
		public bool ContainsGameObject(UnityEngine.GameObject tile)
		{
			return this.tileList.Contains(tile);
		}
	}
	
	public struct TypeAndPower
	{
		public Tile.TileType type;
		
		public Tile.TilePower power;
		
		public TypeAndPower(Tile.TileType _type, Tile.TilePower _power)
		{
			this.type = _type;
			this.power = _power;
		}
	}
	
	public struct SwapPair
	{
		public UnityEngine.GameObject gemA;
		
		public UnityEngine.GameObject gemB;
		
		public SwapPair(UnityEngine.GameObject a, UnityEngine.GameObject b)
		{
			this.gemA = a;
			this.gemB = b;
		}
	}
	
	public UnityEngine.GameObject hud;
	
	public BattleManager battleManager;
	
	public TargetManager _targetManager;
	
	public PlayerController player;
	
	private Tweener _swapTweener;
	
	private Task _gemRegenTask;
	
	public Transform gemHolder;
	
	public Transform _boardSprite;
	
	public UnityEngine.GameObject _AOEPoint;
	
	[SerializeField]
	private Vector3 _gemHolderStopPos = Vector3.zero;
	
	private ArrayList _specialTiles = new ArrayList();
	
	private PuzzleState _puzzleState;
	
	private PuzzleState _nextPuzzleState;
	
	private bool _enableMatching = true;
	
	private List<UnityEngine.GameObject> _attackingBots = new List<UnityEngine.GameObject>();
	
	private PuzzleHint _puzzleHint;
	
	private Dictionary<int, TypeAndPower> _dropTable = new Dictionary<int, TypeAndPower>();
	
	public int _redDropRate;
	
	public int _blueDropRate;
	
	public int _greenDropRate;
	
	public int _yellowDropRate;
	
	public int _purpleDropRate;
	
	public int _hyperDropRate;
	
	public int _powerDropRate;
	
	public int _starDropRate;
	
	public int _horizontalDropRate;
	
	public int _verticalDropRate;
	
	public int _timerDropRate;
	
	public int _healDropRate;
	
	public UnityEngine.GameObject[] _tileOverlaysList;
	
	public UnityEngine.GameObject[] _HorizontalPowerGemOverlayList;
	
	public UnityEngine.GameObject[] _verticalPowerGemOverlayList;
	
	public UnityEngine.GameObject _indicator;
	
	public UnityEngine.GameObject[,] gemArray;
	
	private UnityEngine.GameObject _currentIndicator;
	
	private List<PuzzleMain.SwapPair> swapPairList = new List<PuzzleMain.SwapPair>();
	
	private UnityEngine.GameObject _swappedGemA;
	
	private UnityEngine.GameObject _swappedGemB;
	
	private UnityEngine.GameObject selectedGemA;
	
	private UnityEngine.GameObject selectedGemB;
	
	private Swipe swipeController = new Swipe();
	
	public UnityEngine.GameObject[] _tileAssetsList;
	
	public UnityEngine.GameObject _emptyGameobject;
	
	public UnityEngine.GameObject _particleExplosion;
	
	public WaveManager waveManager;
	
	private RuntimeParticlesManager psManager;
	
	private List<PuzzleMain.PuzzleDelegate> updateFunctionList = new List<PuzzleMain.PuzzleDelegate>();
	
	private List<PuzzleMain.PuzzleDelegate> transitFunctionList = new List<PuzzleMain.PuzzleDelegate>();
	
	private List<PuzzleMain.PuzzleDelegate> updateFunctionCleanupList = new List<PuzzleMain.PuzzleDelegate>();
	
	public bool _canTransitDiagonally;
	
	public int _gridWidth;
	
	public int _gridHeight;
	
	public float _gridScale;
	
	public float _liftOffHeight;
	
	private bool firstStart = true;
	
	public UnityEngine.GameObject _enemyTarget;
	
	public UnityEngine.GameObject[] _enemies;
	
	public UnityEngine.GameObject[] _enemyPlacement;
	
	public UnityEngine.GameObject _crossHairAsset;
	
	private UnityEngine.GameObject _crossHair;
	
	public UnityEngine.GameObject _playerAttackPoint;
	
	public int _playerHp;
	
	public int _playerBaseHp;
	
	public UILabel _labelPlayerHp;
	
	public Animation ultimateAnimation;
	
	private int _animHoldCount;
	
	public UnityEngine.GameObject _stripeActivationPrefab;
	
	public UnityEngine.GameObject _waveLabel;
	
	public UnityEngine.GameObject background3D;
	
	public EnvironmentController bgController;
	
	public ComboCounter _comboCounter;
	
	public float kIdleIntervalToTriggerAttack = 1f;
	
	private CharacterMeshController characterMeshController;
	
	private BattleData battleData;
	
	private Tile tileTriggerForHyperStripe;
	
	private Tile tileHyperCombinedWithBomb;
	
	public bool isDoingTransitionBetweenBattle
	{
		get
		{
			return this.m_isDoingTransitionBetweenBattle;
		}
	}
	
	public GameObject startNode;
	
	public UnityEngine.GameObject[] gemPositionsX;
	
	public UnityEngine.GameObject[] gemPositionsY;
	
	private bool boardInitialized;
	
	private bool activeSkillInitialized;
	
	public List<SkillEnemyBase> EnemyAttackSpecialSkillList
	{
		get
		{
			return this.enemyAttackSpecialSkillList;
		}
	}
	
	public List<SkillEnemyBase> EnemyAttackNormalSkillList
	{
		get
		{
			return this.enemyAttackNormalSkillList;
		}
	}
	
	private bool enableBlitz = false;
	
	public Camera enemyCamera;
	
	public Camera gemCamera;
	
	public Camera projectileCamera;
	
	public UISprite gameLegendHUD;
	
	public UISprite lootCoinsHUD;
	
	public UISprite lootDarumaHUD;
	
	public UILabel lootCoinsLabelHUD;
	
	public UILabel lootDarumaLabelHUD;
	
	private uint lootCoinsCount;
	
	private uint lootDarumaCount;
	
	private UnityEngine.GameObject bossMessage;
	
	private bool isQuitSceneCalled;
	
	private float playTimer;
	
	public UnityEngine.GameObject extraTutorialOverlay;
	
	public PostBattleHandler2 postBattleHandler;
	
	private int eventMissionId;
	
	private UnityEngine.GameObject m_retry_label;
	
	private UnityEngine.GameObject m_retry_background;
	
	private UnityEngine.GameObject m_retry_buttons;
	
	private UnityEngine.GameObject m_retry_darkscreen;
	
	private bool m_retry;
	
	private bool m_continue;
	
	private bool m_isDoingTransitionBetweenBattle;
	
	private int turnsTaken;
	
	private int combosAchieved;
	
	private int highestComboAchieved;
	
	private int combosThisTurn;
	
	private bool allEnemiesWillDie;
	
	private bool interruptCombo;
	
	private bool disableInputOnBoard;
	
	public UnityEngine.GameObject _inGameMenu;
	
	public UnityEngine.GameObject _retryPopup;
	
	public UnityEngine.GameObject _lossAversionPopup;
	
	public UnityEngine.GameObject _winPopup;
	
	public UnityEngine.GameObject _reshufflePopup;
	
	public UnityEngine.GameObject _enemySkillPopup;
	
	public UnityEngine.GameObject _heroSkillBlockerPopup;
	
	public UILabel _heroSkillBlockerDesc1;
	
	public UILabel _heroSkillBlockerDesc2;
	
	private SkillManager _skillManager;
	
	private PuzzleAspectRatio aspectRatio;
	
	private CustomBoard boardSource;
	
	private TutorialController tutorialController;
	
	private List<UnityEngine.GameObject> attackingCards = new List<UnityEngine.GameObject>();
	
	private List<EnemyController> attackingEnemies = new List<EnemyController>();
	
	public List<UnityEngine.GameObject> OnScreenLoot = new List<UnityEngine.GameObject>();
	
	private List<SkillEnemyBase> enemyAttackNormalSkillList = new List<SkillEnemyBase>();
	
	private List<SkillEnemyBase> enemyAttackSpecialSkillList = new List<SkillEnemyBase>();
	
	private bool currentGemState = true;
	
	public bool areALLGemsEnabled
	{
		get
		{
			return this.currentGemState;
		}
	}
	
	public int TilesXBound()
	{
		return this.gemArray.GetUpperBound(0);
	}
	
	public int TilesYBound()
	{
		return this.gemArray.GetUpperBound(1);
	}
	
	public UnityEngine.GameObject[,] BoardGems
	{
		get
		{
			return this.gemArray;
		}
	}
	
	public PuzzleMain.PuzzleState CurrentState
	{
		get
		{
			return this._puzzleState;
		}
		private set
		{
			this._puzzleState = value;
		}
	}
	
	public PuzzleMain.PuzzleState NextState
	{
		get
		{
			return this._nextPuzzleState;
		}
		set
		{
			this._nextPuzzleState = value;
		}
	}
	
	/// <summary>
	/// Queues a one-shot delegate for the next Update pass. Delegates compare equal by target and
	/// method, so a freshly built delegate for the same method counts as a duplicate and is skipped
	/// unless allowDuplicates is set.
	/// </summary>
	private void AddFunctionToTransitionFunctionList(PuzzleMain.PuzzleDelegate func, bool allowDuplicates = false)
	{
		if (!allowDuplicates && this.transitFunctionList.Contains(func))
		{
			return;
		}
		this.transitFunctionList.Add(func);
		D.Log(Time.time.ToString() + " Adding:" + func.Method.Name, false);
	}
	
	/// <summary>
	/// Registers a delegate that runs every frame until it is removed. Duplicates are skipped by
	/// default so a state cannot be polled twice per frame.
	/// </summary>
	private void AddFunctionToUpdateFunctionList(PuzzleMain.PuzzleDelegate func, bool allowDuplicates = false)
	{
		if (!allowDuplicates && this.updateFunctionList.Contains(func))
		{
			return;
		}
		this.updateFunctionList.Add(func);
		D.Log(Time.time.ToString() + " Adding:" + func.Method.Name, false);
	}
	
	private IEnumerator DelayedAddFunctionToTranstitionFunctionList(PuzzleMain.PuzzleDelegate func, float delay, bool allowDuplicates = false)
	{
		if (!allowDuplicates && this.updateFunctionList.Contains(func))
		{
			yield break;
		}
		yield return new WaitForSeconds(delay);
		this.transitFunctionList.Add(func);
		D.Log(Time.time.ToString() + " Adding:" + func.Method.Name, false);
		yield break;
	}
	
	private IEnumerator DelayedAddFunctionToUpdateFunctionList(PuzzleMain.PuzzleDelegate func, float delay, bool allowDuplicates = false)
	{
		if (!allowDuplicates && this.updateFunctionList.Contains(func))
		{
			yield break;
		}
		yield return new WaitForSeconds(delay);
		this.updateFunctionList.Add(func);
		D.Log(Time.time.ToString() + " Adding:" + func.Method.Name, false);
		yield break;
	}
	
	/// <summary>
	/// Removal matches by target and method, so a new delegate instance built from the same method
	/// removes the registered one. Logs even when nothing was registered.
	/// </summary>
	private void RemoveFunctionFromUpdateFunctionList(PuzzleMain.PuzzleDelegate func)
	{
		this.updateFunctionList.Remove(func);
		D.Log(Time.time.ToString() + " Removing:" + func.Method.Name, false);
	}
	
	/// <summary>
	/// Removes every delegate queued for cleanup from the update list, then empties the cleanup
	/// list. An empty cleanup list returns early.
	/// </summary>
	private void CleanupUpdateFunctionList()
	{
		if (this.updateFunctionCleanupList.Count == 0)
		{
			return;
		}
		foreach (PuzzleMain.PuzzleDelegate func in this.updateFunctionCleanupList)
		{
			this.updateFunctionList.Remove(func);
		}
		this.updateFunctionCleanupList.Clear();
	}
	
	public bool IsActivatingSkill { get; set; }
	
	public TutorialController Tutorial
	{
		get
		{
			return this.tutorialController;
		}
	}
	
	/// <summary>
	/// Debug panel laid out on a 480-wide reference and scaled to the screen width.
	/// </summary>
	private void OnGUI()
	{
		float fFix = (float)Screen.width / 480f;
		float width = 50f * fFix;
		float height = 40f * fFix;
		if (!PuzzleConstants.Instance.ShowDebug)
		{
			return;
		}
		if (GUI.Button(new Rect(70f * fFix, 40f * fFix, width, height), (!this._enableMatching) ? "ON" : "OFF"))
		{
			this.ToggleMatching();
		}
		if (GUI.Button(new Rect(70f * fFix, 80f * fFix, width, width), (!this.enableBlitz) ? "Blitz Off" : "Blitz On"))
		{
			this.enableBlitz = !this.enableBlitz;
		}
		if (GUI.Button(new Rect(130f * fFix, 40f * fFix, width, height), "Hyper"))
		{
			this.ConvertSelectedToHyperGem();
		}
		if (GUI.Button(new Rect(190f * fFix, 40f * fFix, width, height), "Horiz"))
		{
			this.ConvertSelectedToHorizontal();
		}
		if (GUI.Button(new Rect(250f * fFix, 40f * fFix, width, height), "Vert"))
		{
			this.ConvertSelectedToVertical();
		}
		if (GUI.Button(new Rect(310f * fFix, 40f * fFix, width, height), "Blaster"))
		{
			this.ConvertSelectedToBlaster();
		}
		if (GUI.Button(new Rect(370f * fFix, 40f * fFix, width, height), "Blocker"))
		{
			this.ConvertSelectedToBlocker();
		}
		if (GUI.Button(new Rect(430f * fFix, 40f * fFix, width, height), "Reset"))
		{
			this.ResetPuzzle();
		}
		if (GUI.Button(new Rect(130f * fFix, 80f * fFix, width, height), "Cute1"))
		{
			this.characterMeshController.StartAnimation(CharacterAnimType.Cute1);
		}
		if (GUI.Button(new Rect(190f * fFix, 80f * fFix, width, height), "Cute2"))
		{
			this.characterMeshController.StartAnimation(CharacterAnimType.Cute2);
		}
		if (GUI.Button(new Rect(250f * fFix, 80f * fFix, width, height), "Power1"))
		{
			this.characterMeshController.StartAnimation(CharacterAnimType.Power1);
		}
		if (GUI.Button(new Rect(310f * fFix, 80f * fFix, width, height), "Power2"))
		{
			this.characterMeshController.StartAnimation(CharacterAnimType.Power2);
		}
		if (GUI.Button(new Rect(370f * fFix, 80f * fFix, width, height), "Super"))
		{
			this.characterMeshController.StartAnimation(CharacterAnimType.Super);
		}
		if (GUI.Button(new Rect(430f * fFix, 80f * fFix, width, height), "EnemyAttack") && this.waveManager != null && this.waveManager.CurrentWave != null)
		{
			foreach (EnemyController controller in this.waveManager.CurrentWave)
			{
				if (controller && controller.IsAlive())
				{
					base.StartCoroutine(controller.AttackAnim());
				}
			}
		}
		if (GUI.Button(new Rect(70f * fFix, 120f * fFix, width, height), "Quit"))
		{
			this.QuitScene(true);
		}
		if (GUI.Button(new Rect(130f * fFix, 120f * fFix, width, height), "Win"))
		{
			this.characterMeshController.StartVictoryAnimation();
		}
		if (GUI.Button(new Rect(190f * fFix, 120f * fFix, width, height), "Continue"))
		{
			this.characterMeshController.EndVictoryAnimation();
		}
		if (GUI.Button(new Rect(250f * fFix, 120f * fFix, width, height), "LevelUp"))
		{
			this.characterMeshController.StartLevelUpAnimation();
		}
		if (GUI.Button(new Rect(310f * fFix, 120f * fFix, width, height), "Defeat"))
		{
			this.characterMeshController.StartDefeatAnimation();
		}
		if (GUI.Button(new Rect(370f * fFix, 120f * fFix, width, height), "Revive"))
		{
			this.characterMeshController.StartReviveAnimation();
		}
		if (GUI.Button(new Rect(430f * fFix, 120f * fFix, width, height), "RstBoard"))
		{
			this.ResetBoard(true);
		}
		if (GUI.Button(new Rect(70f * fFix, 160f * fFix, width, height), "FBreaker"))
		{
			this.characterMeshController.TriggerIdle2();
		}
		if (GUI.Button(new Rect(130f * fFix, 160f * fFix, width, height), "FHappySmall"))
		{
			this.characterMeshController.TriggerHappySmall();
		}
		if (GUI.Button(new Rect(190f * fFix, 160f * fFix, width, height), "FHappyBig"))
		{
			this.characterMeshController.TriggerHappyBig();
		}
		if (GUI.Button(new Rect(250f * fFix, 160f * fFix, width, height), "FHit"))
		{
			this.characterMeshController.TriggerHit();
		}
		if (GUI.Button(new Rect(310f * fFix, 160f * fFix, width, height), "Defeat"))
		{
			this.characterMeshController.StartDefeatAnimation();
		}
		if (GUI.Button(new Rect(370f * fFix, 160f * fFix, width, height), "Lose"))
		{
			this.QuitScene(false);
		}
		if (GUI.Button(new Rect(430f * fFix, 160f * fFix, width, height), "LossAversion"))
		{
			base.StartCoroutine(this.ShowLossAversion());
		}
	}
	
	public void ToggleDebug()
	{
		PuzzleConstants.Instance.ShowDebug = !PuzzleConstants.Instance.ShowDebug;
	}
	
	public void ToggleMatching()
	{
		this._enableMatching = !this._enableMatching;
	}
	
	/// <summary>
	/// Sets up fake data when there is no player; otherwise loads battle data. It spawns the first
	/// tutorial node for a player at tutorial step 0, or the node matching one of the listed quest
	/// ids. Other quests get no tutorial node.
	/// </summary>
	private void Awake()
	{
		AnalyticsManager.trackViewCount("PUZZLE_SCENE");
		EvbeDor.Service.Init();
		if (GameUtility.GetGamePlayer() == null)
		{
			PuzzleConstants.Instance.UseFakeData = true;
		}
		else
		{
			if (this.hud)
			{
				this.hud.SetActive(false);
			}
			this.battleData = GameUtility.GetGamePlayer().battleData;
			UnityEngine.GameObject tutorialNode = null;
			if (GameUtility.GetGamePlayer() != null)
			{
				this.eventMissionId = (int)GameUtility.GetGamePlayer().event_mission_id;
			}
			if (GameUtility.GetGamePlayer().tutorialStep == 0)
			{
				tutorialNode = (GameObject)UnityEngine.Object.Instantiate(Resources.Load("Puzzle/Tutorial/TutorialNode0"));
				tutorialNode.GetComponent<TutorialController>().currentNode = TutorialNode.Node0;
			}
			else if (this.battleData != null)
			{
				D.Log("qid " + this.battleData.qid, false);
				TutorialNode tutorialLevel;
				int qid = (int)this.battleData.qid;
				if (qid != 24000101)
				{
					if (qid != 24000202)
					{
						if (qid != 24000303)
						{
							if (qid != 24000404)
							{
								if (qid != 24000505)
								{
									tutorialLevel = TutorialNode.Node0;
								}
								else
								{
									tutorialNode = (GameObject)UnityEngine.Object.Instantiate(Resources.Load("Puzzle/Tutorial/TutorialNode5"));
									tutorialLevel = TutorialNode.Node5;
								}
							}
							else
							{
								tutorialNode = (GameObject)UnityEngine.Object.Instantiate(Resources.Load("Puzzle/Tutorial/TutorialNode4"));
								tutorialLevel = TutorialNode.Node4;
							}
						}
						else
						{
							tutorialNode = (GameObject)UnityEngine.Object.Instantiate(Resources.Load("Puzzle/Tutorial/TutorialNode3"));
							tutorialLevel = TutorialNode.Node3;
						}
					}
					else
					{
						tutorialNode = (GameObject)UnityEngine.Object.Instantiate(Resources.Load("Puzzle/Tutorial/TutorialNode2"));
						tutorialLevel = TutorialNode.Node2;
					}
				}
				else
				{
					tutorialNode = (GameObject)UnityEngine.Object.Instantiate(Resources.Load("Puzzle/Tutorial/TutorialNode1"));
					tutorialLevel = TutorialNode.Node1;
				}
				if (tutorialNode)
				{
					tutorialNode.GetComponent<TutorialController>().currentNode = tutorialLevel;
				}
			}
		}
	}
	
	private Vector3 GetGemPosition(int x, int y)
	{
		float xCoord = this.gemPositionsX[x].transform.position.x;
		float yCoord = this.gemPositionsY[y].transform.position.y;
		return new Vector3(xCoord, yCoord, -1f);
	}
	
	/// <summary>
	/// Waits for any interstitial to close, then runs prologue tasks in order. The battle starts
	/// when the last task begins, so it loads behind the final prologue page.
	/// </summary>
	private IEnumerator prePuzzlePrologueFlow()
	{
		while (GameStatus.ShowingInterstitial)
		{
			yield return null;
		}
		PrologueControl prologueControl = EvbeDor.Service.Get<PopupService>().ShowPrePuzzleProloguePopup();
		List<Task> prologueTasks = prologueControl.generateTasks(EvbeDor.Service.Get<PopupService>());
		int counter = 0;
		while (counter < prologueTasks.Count)
		{
			Task prologueTask = prologueTasks[counter];
			prologueTask.Start();
			if (counter == prologueTasks.Count - 1)
			{
				this.initStart();
			}
			yield return prologueTask.UntilDone;
			counter++;
		}
		EvbeDor.Service.Get<PopupService>().CloseTopestPopup(false);
		yield break;
	}
	
	private IEnumerator postPuzzlePrologueFlow()
	{
		PrologueControl prologueControl = EvbeDor.Service.Get<PopupService>().ShowPostPuzzleProloguePopup();
		List<Task> prologueTasks = prologueControl.generateTasks(EvbeDor.Service.Get<PopupService>());
		int counter = 0;
		while (counter < prologueTasks.Count)
		{
			Task prologueTask = prologueTasks[counter];
			prologueTask.Start();
			if (counter == prologueTasks.Count - 1)
			{
				EvbeDor.Service.Get<SceneService>().EnterQuestScene();
			}
			yield return prologueTask.UntilDone;
			counter++;
		}
		EvbeDor.Service.Get<PopupService>().CloseTopestPopup(false);
		yield break;
	}
	
	/// <summary>
	/// First-tutorial players see the prologue first, which calls initStart as its last task
	/// starts. Back-button handling is bound only on the other path.
	/// </summary>
	private void Start()
	{
		if (GameUtility.GetGamePlayer() != null && GameUtility.GetGamePlayer().tutorialStep == 0)
		{
			this.StartTask(this.prePuzzlePrologueFlow());
		}
		else
		{
			ADUtilServiceManager.onAndroidBackClicked += this.OnAndroidBackButton;
			this.initStart();
		}
	}
	
	/// <summary>
	/// Finds scene managers, sizes the grid, queues the first wave, and shifts HUD pieces by the
	/// screen-to-design size difference. With a root height 100 above the designed height, the heal
	/// bar and enemy panel move down 50.
	/// </summary>
	private void initStart()
	{
		EvbeDor.Service.Get<HUDService>().OpenHUD(false, HUDService.HUDType.Both);
		if (this.lootCoinsLabelHUD)
		{
			this.lootCoinsLabelHUD.text = this.lootCoinsCount.ToString();
		}
		if (this.lootDarumaLabelHUD)
		{
			this.lootDarumaLabelHUD.text = this.lootDarumaCount.ToString();
		}
		this._skillManager = (base.gameObject.GetComponent(typeof(SkillManager)) as SkillManager);
		this._playerHp = this._playerBaseHp;
		this.gemArray = new UnityEngine.GameObject[this._gridWidth, this._gridHeight];
		this.AddFunctionToTransitionFunctionList(new PuzzleMain.PuzzleDelegate(this.TransitionWaveStart), false);
		this.IsActivatingSkill = false;
		this.aspectRatio = (UnityEngine.Object.FindObjectOfType(typeof(PuzzleAspectRatio)) as PuzzleAspectRatio);
		this.boardSource = (UnityEngine.Object.FindObjectOfType(typeof(CustomBoard)) as CustomBoard);
		this.tutorialController = (UnityEngine.Object.FindObjectOfType(typeof(TutorialController)) as TutorialController);
		this.characterMeshController = (UnityEngine.Object.FindObjectOfType(typeof(CharacterMeshController)) as CharacterMeshController);
		this.player = (UnityEngine.Object.FindObjectOfType(typeof(PlayerController)) as PlayerController);
		this.battleManager = (UnityEngine.Object.FindObjectOfType(typeof(BattleManager)) as BattleManager);
		this.waveManager = (UnityEngine.Object.FindObjectOfType(typeof(WaveManager)) as WaveManager);
		this.psManager = (UnityEngine.Object.FindObjectOfType(typeof(RuntimeParticlesManager)) as RuntimeParticlesManager);
		EvbeDor.Service.Get<SoundService>().Stop("BGM_TITLE");
		if (this.battleData != null)
		{
			if (GameUtility.GetGamePlayer().tutorialStep == 0)
			{
				this.waveManager.TotalWaves = 1;
			}
			else if (!PuzzleConstants.Instance.UseFakeData)
			{
				this.waveManager.LoadBattleData();
				this.lootDarumaLabelHUD.text = (this.battleData.materials_gained.Count + this.battleData.units_gained.Count).ToString();
				this.lootCoinsLabelHUD.text = this.battleData.coins_gained.ToString();
			}
		}
		if (GameUtility.GetGamePlayer() != null && GameUtility.GetGamePlayer().tutorialStep == 0)
		{
			EvbeDor.Service.Get<SoundService>().PlayNormalBattleBGM(null);
		}
		else if (this.battleData != null && this.battleData.GetLevelStats() != null)
		{
			EvbeDor.Service.Get<SoundService>().PlayNormalBattleBGM(this.battleData.GetLevelStats().GetNormalBattleSound());
		}
		else
		{
			EvbeDor.Service.Get<SoundService>().PlayNormalBattleBGM(null);
		}
		this.bgController = (UnityEngine.Object.FindObjectOfType(typeof(EnvironmentController)) as EnvironmentController);
		this.playTimer = 0f;
		BattlePrefabsManager.Instance._particleHealBar.transform.localPosition -= new Vector3(0f, ((float)EvbeDor.EvbeDorUtilities.RootScreenHeight() - (float)EvbeDor.EvbeDorUtilities.designedHeight) * 0.5f, 0f);
		StatusEffectsIconTray statusEffectsIconTray = this._boardSprite.GetComponentInChildren<StatusEffectsIconTray>();
		if (statusEffectsIconTray)
		{
			UnityEngine.Vector3 topLeftDelta = new UnityEngine.Vector3(-((float)EvbeDor.EvbeDorUtilities.RootScreenWidth() - (float)EvbeDor.EvbeDorUtilities.designedWidth) * 0.5f, (float)EvbeDor.EvbeDorUtilities.RootScreenHeight() - (float)EvbeDor.EvbeDorUtilities.designedHeight, 0f);
			statusEffectsIconTray.transform.localPosition += topLeftDelta;
		}
		UIPanel enemyPanel = this.enemyCamera.GetComponentInChildren<UIPanel>();
		if (enemyPanel)
		{
			enemyPanel.transform.localPosition -= new Vector3(0f, ((float)EvbeDor.EvbeDorUtilities.RootScreenHeight() - (float)EvbeDor.EvbeDorUtilities.designedHeight) * 0.5f, 0f);
		}
	}
	
	/// <summary>
	/// Both transforms share one parms object, so the completion callback is attached to both
	/// tweens and runs twice. It snaps both final positions.
	/// </summary>
	public void StartEntrySequence()
	{
		TweenParms parms = new TweenParms().Prop("localPosition", Vector3.zero).Ease(EaseType.EaseInExpo).OnComplete(new TweenDelegate.TweenCallbackWParms(this.OnCompleteBoardSlideIn), new object[0]);
		HOTween.To(this.gemHolder, 0.6f, parms);
		HOTween.To(this._boardSprite, 0.6f, parms);
	}
	
	public void OnCompleteBoardSlideIn(TweenEvent data)
	{
		this._boardSprite.localPosition = Vector3.zero;
		this.gemHolder.localPosition = this._gemHolderStopPos;
	}
	
	/// <summary>
	/// Fills the grid from the custom board column by column when present, falling back to random
	/// gems without matches. The hint component is turned off for tutorial battles.
	/// </summary>
	private void InitBoard()
	{
		this.InitializeDropsTable();
		if (this.boardSource)
		{
			for (int i = 0; i < this._gridWidth; i++)
			{
				for (int j = 0; j < this._gridHeight; j++)
				{
					Transform gem = this.boardSource.GetGemAtColumn(i);
					if (gem)
					{
						Tile gemTile = gem.gameObject.GetComponent<Tile>();
						if (gemTile)
						{
							gemTile.SetGemEnabled(true);
							gemTile.CreateEmptyGem = true;
							gemTile.SetIndices(i, j);
						}
						gem.parent = this.gemHolder;
						gem.localScale *= this.aspectRatio.AROffset;
						gem.position = this.GetGemPosition(i, j);
						this.gemArray[i, j] = gem.gameObject;
						gem.gameObject.AddComponent<GemMovement>();
					}
					else
					{
						UnityEngine.GameObject go = this.InstantiateRandomGemNoCombo(this.GetGemPosition(i, j), i, j);
						this.gemArray[i, j] = go;
					}
				}
			}
		}
		else
		{
			for (int x = 0; x <= this._gridWidth - 1; x++)
			{
				for (int y = 0; y <= this._gridHeight - 1; y++)
				{
					UnityEngine.GameObject go2 = this.InstantiateRandomGemNoCombo(this.GetGemPosition(x, y), x, y);
					this.gemArray[x, y] = go2;
				}
			}
		}
		this.boardInitialized = true;
		this._puzzleHint = (base.gameObject.AddComponent(typeof(PuzzleHint)) as PuzzleHint);
		if (this._puzzleHint && this.tutorialController)
		{
			this._puzzleHint.enabled = false;
		}
	}
	
	/// <summary>
	/// Builds the weighted drop table: each colour gets as many consecutive integer keys as its
	/// rate. Rates red 2 and blue 1 give keys 0,1 for red and 2 for blue, so red is drawn two times
	/// in three. Only the five colours and heal fill the table; the other rate fields are not read
	/// here. All rates zero leaves the table empty, and both random-gem methods then fail on
	/// lookup. Keys are added, not set, so calling this twice throws on duplicate keys.
	/// </summary>
	private void InitializeDropsTable()
	{
		int index = 0;
		for (int i = 0; i < this._redDropRate; i++)
		{
			this._dropTable.Add(index++, new PuzzleMain.TypeAndPower(Tile.TileType.kRed, Tile.TilePower.kEmpty));
		}
		for (int i = 0; i < this._blueDropRate; i++)
		{
			this._dropTable.Add(index++, new PuzzleMain.TypeAndPower(Tile.TileType.kBlue, Tile.TilePower.kEmpty));
		}
		for (int i = 0; i < this._greenDropRate; i++)
		{
			this._dropTable.Add(index++, new PuzzleMain.TypeAndPower(Tile.TileType.kGreen, Tile.TilePower.kEmpty));
		}
		for (int i = 0; i < this._yellowDropRate; i++)
		{
			this._dropTable.Add(index++, new PuzzleMain.TypeAndPower(Tile.TileType.kYellow, Tile.TilePower.kEmpty));
		}
		for (int i = 0; i < this._purpleDropRate; i++)
		{
			this._dropTable.Add(index++, new PuzzleMain.TypeAndPower(Tile.TileType.kPurple, Tile.TilePower.kEmpty));
		}
		for (int i = 0; i < this._healDropRate; i++)
		{
			this._dropTable.Add(index++, new PuzzleMain.TypeAndPower(Tile.TileType.kPink, Tile.TilePower.kEmpty));
		}
	}
	
	/// <summary>
	/// Uniform draw over drop-table keys; the weights come from repeated entries. Random.Range with
	/// ints excludes the upper bound, so every key 0..Count-1 is reachable.
	/// </summary>
	private UnityEngine.GameObject InstantiateRandomGem(Vector3 pos, int indexX, int indexY)
	{
		int rNum = Random.Range(0, this._dropTable.Count);
		PuzzleMain.TypeAndPower tp = this._dropTable[rNum];
		return this.InstantiateNewGem(pos, indexX, indexY, tp.type, tp.power);
	}
	
	/// <summary>
	/// Draws from the weighted drop table until the gem would not complete three in a row with the
	/// two cells to its left or the two below. It relies on cells filled in increasing x and y
	/// order. With a single entry in the drop table, two same-type neighbours would make it loop
	/// forever.
	/// </summary>
	private UnityEngine.GameObject InstantiateRandomGemNoCombo(Vector3 pos, int indexX, int indexY)
	{
		PuzzleMain.TypeAndPower tp;
		for (;;)
		{
			bool matchFound = false;
			int rNum = Random.Range(0, this._dropTable.Count);
			tp = this._dropTable[rNum];
			if (indexX > 1)
			{
				Tile.TileType leftType = this.gemArray[indexX - 1, indexY].GetComponent<Tile>()._tileType;
				Tile.TileType leftleftType = this.gemArray[indexX - 2, indexY].GetComponent<Tile>()._tileType;
				if (tp.type == leftType && tp.type == leftleftType)
				{
					matchFound = true;
				}
			}
			if (indexY > 1)
			{
				Tile.TileType downtype = this.gemArray[indexX, indexY - 1].GetComponent<Tile>()._tileType;
				Tile.TileType downdowntype = this.gemArray[indexX, indexY - 2].GetComponent<Tile>()._tileType;
				if (tp.type == downtype && tp.type == downdowntype)
				{
					matchFound = true;
				}
			}
			if (!matchFound)
			{
				break;
			}
		}
		return this.InstantiateNewGem(pos, indexX, indexY, tp.type, tp.power);
	}
	
	/// <summary>
	/// Creates a gem prefab indexed by tile type and sets its enabled state from currentGemState,
	/// so gems spawned while input is locked come out locked too. Stripe powers use per-colour
	/// overlay arrays indexed by tile type; other non-empty, non-hyper powers use _tileOverlaysList
	/// indexed by power. The overlay sits at z -0.125 to draw in front of the gem.
	/// </summary>
	public UnityEngine.GameObject InstantiateNewGem(Vector3 pos, int indexX, int indexY, Tile.TileType tileType, Tile.TilePower power)
	{
		// Only logs an out-of-range type; the array index below still throws for such a type.
		if ((int)tileType > this._tileAssetsList.GetUpperBound(0))
		{
			D.Log(tileType.ToString(), false);
		}
		UnityEngine.GameObject newGem = UnityEngine.Object.Instantiate(this._tileAssetsList[(int)tileType], new Vector3(pos.x, pos.y, pos.z), base.transform.rotation) as UnityEngine.GameObject;
		Tile t = newGem.GetComponent<Tile>();
		t.SetGemEnabled(this.currentGemState);
		t.CreateEmptyGem = true;
		t.Type = tileType;
		t.Power = power;
		t.SetIndices(indexX, indexY);
		if (power != Tile.TilePower.kEmpty && power != Tile.TilePower.kHyper)
		{
			UnityEngine.GameObject overlay;
			if (power == Tile.TilePower.kHorizontal || power == Tile.TilePower.kVertical)
			{
				overlay = (UnityEngine.Object.Instantiate((power != Tile.TilePower.kHorizontal) ? this._verticalPowerGemOverlayList[(int)tileType] : this._HorizontalPowerGemOverlayList[(int)tileType], new Vector3(newGem.transform.position.x, newGem.transform.position.y, -0.125f), base.transform.rotation) as UnityEngine.GameObject);
			}
			else
			{
				overlay = (UnityEngine.Object.Instantiate(this._tileOverlaysList[(int)power], new Vector3(newGem.transform.position.x, newGem.transform.position.y, -0.125f), base.transform.rotation) as UnityEngine.GameObject);
			}
			overlay.transform.parent = newGem.transform;
			if (power == Tile.TilePower.kHeal)
			{
				t.IsHealing = true;
			}
		}
		newGem.transform.parent = this.gemHolder;
		newGem.transform.localScale *= this.aspectRatio.AROffset;
		newGem.AddComponent<GemMovement>();
		return newGem;
	}
	
	/// <summary>
	/// Per-frame driver of the state machine. Update functions stay registered until they remove
	/// themselves; transition functions run once and are then dropped. Both lists are copied before
	/// iterating, so a delegate may add or remove entries without breaking the loop. The transition
	/// list is cleared before its copy runs, so anything queued during this pass runs next frame.
	/// </summary>
	private void Update()
	{
		List<PuzzleMain.PuzzleDelegate> tmpUpdateFunctionList = new List<PuzzleMain.PuzzleDelegate>(this.updateFunctionList);
		foreach (PuzzleMain.PuzzleDelegate func in tmpUpdateFunctionList)
		{
			func();
		}
		List<PuzzleMain.PuzzleDelegate> tmpTransitFunctionList = new List<PuzzleMain.PuzzleDelegate>(this.transitFunctionList);
		// The clear must come before the copied delegates run. Otherwise a transition that queues
		// the next transition would have it wiped in the same frame.
		this.transitFunctionList.Clear();
		foreach (PuzzleMain.PuzzleDelegate func2 in tmpTransitFunctionList)
		{
			func2();
		}
		if (this.gameLegendHUD != null && this.gameLegendHUD.gameObject.activeSelf != EvbeDor.Service.Get<PlayerService>().ShowLegend)
		{
			this.gameLegendHUD.gameObject.SetActive(EvbeDor.Service.Get<PlayerService>().ShowLegend);
		}
		this.playTimer += Time.deltaTime;
	}
	
	/// <summary>
	/// True when either gem is a hyper.
	/// </summary>
	private bool IsMatchingHyperTile(ref UnityEngine.GameObject hyperGem, ref UnityEngine.GameObject targetTile)
	{
		Tile t1 = (hyperGem.GetComponent(typeof(Tile)) as Tile);
		Tile t2 = (targetTile.GetComponent(typeof(Tile)) as Tile);
		if (t1._tileType != Tile.TileType.kHyper && t2._tileType != Tile.TileType.kHyper)
		{
			return false;
		}
		return true;
	}
	
	private List<UnityEngine.GameObject> hyperGemTargets = new List<UnityEngine.GameObject>();
	
	private List<UnityEngine.GameObject> doubleHyperGemTarget = new List<UnityEngine.GameObject>();
	
	/// <summary>
	/// Returns the gems to clear for a hyper swap: every cell when both are hyper, then every gem
	/// sharing the target's type. Returns null when the first argument is not a hyper. In the
	/// double-hyper case gems are listed twice; AddToAttackingBots ignores the repeats.
	/// </summary>
	private List<UnityEngine.GameObject> MatchHyperTile(Tile hyperGem, Tile targetGem)
	{
		int numberOfMatchedGems = 0;
		if (hyperGem._tileType != Tile.TileType.kHyper)
		{
			return null;
		}
		List<UnityEngine.GameObject> objectList = new List<UnityEngine.GameObject>();
		if (targetGem._tileType == Tile.TileType.kHyper)
		{
			for (int i = 0; i <= this.gemArray.GetUpperBound(0); i++)
			{
				for (int j = 0; j <= this.gemArray.GetUpperBound(1); j++)
				{
					objectList.Add(this.gemArray[i, j]);
					numberOfMatchedGems++;
				}
			}
		}
		for (int i = 0; i <= this.gemArray.GetUpperBound(0); i++)
		{
			for (int j = 0; j <= this.gemArray.GetUpperBound(1); j++)
			{
				Tile t = this.gemArray[i, j].GetComponent<Tile>();
				if (t._tileType == targetGem._tileType)
				{
					objectList.Add(this.gemArray[i, j]);
					numberOfMatchedGems++;
				}
			}
		}
		D.Log(numberOfMatchedGems, false);
		return objectList;
	}
	
	/// <summary>
	/// Picks a pivot for a match with no swapped gem. For each axis, if every tile has a distinct
	/// coordinate on it, the integer mean of those coordinates is used; otherwise the most repeated
	/// coordinate is used. For a row at x 3..6, y 2, x gives (3+4+5+6)/4 = 4 and y gives 2. Ties
	/// keep the first key the dictionary yields.
	/// </summary>
	private UnityEngine.GameObject GetMiddleTile(List<UnityEngine.GameObject> TileList)
	{
		Dictionary<int, int> xCoord = new Dictionary<int, int>();
		Dictionary<int, int> yCoord = new Dictionary<int, int>();
		foreach (UnityEngine.GameObject tile in TileList)
		{
			Tile t = tile.GetComponent<Tile>();
			if (xCoord.ContainsKey(t._x))
			{
				xCoord[t._x]++;
			}
			else
			{
				xCoord[t._x] = 1;
			}
			if (yCoord.ContainsKey(t._y))
			{
				yCoord[t._y]++;
			}
			else
			{
				yCoord[t._y] = 1;
			}
		}
		int xIndex = 0;
		int yIndex = 0;
		if (xCoord.Count == TileList.Count)
		{
			int sum = 0;
			foreach (int val in xCoord.Keys)
			{
				sum += val;
			}
			xIndex = sum / xCoord.Count;
		}
		else
		{
			int maxVal = int.MinValue;
			foreach (int val in xCoord.Keys)
			{
				if (xCoord[val] > maxVal)
				{
					maxVal = xCoord[val];
					xIndex = val;
				}
			}
		}
		if (yCoord.Count == TileList.Count)
		{
			int sum = 0;
			foreach (int val in yCoord.Keys)
			{
				sum += val;
			}
			yIndex = sum / yCoord.Count;
		}
		else
		{
			int maxVal = int.MinValue;
			foreach (int val in yCoord.Keys)
			{
				if (yCoord[val] > maxVal)
				{
					maxVal = yCoord[val];
					yIndex = val;
				}
			}
		}
		return this.gemArray[xIndex, yIndex];
	}
	
	/// <summary>
	/// Turns each match of four or more into a special gem at a pivot tile. The pivot is the
	/// player-swapped gem if it is in the match, and otherwise the tile from GetMiddleTile. 4 in a
	/// line gives a stripe, 5+ in a straight line or more than 6 in total gives a hyper, and any
	/// other 5 or 6 gives a bomb. New gems stay inactive in _specialTiles until PlaceSpecialGems
	/// swaps them into the grid after the burst.
	/// </summary>
	private void GenerateSpecialGems(List<PuzzleMain.MatchClass> matchedGems, UnityEngine.GameObject tileA = null, UnityEngine.GameObject tileB = null)
	{
		UnityEngine.GameObject manualA = this._swappedGemA;
		UnityEngine.GameObject manualB = this._swappedGemB;
		if (tileA != null)
		{
			manualA = tileA;
		}
		if (tileB != null)
		{
			manualB = tileB;
		}
		foreach (PuzzleMain.MatchClass mc in matchedGems)
		{
			int k = mc.tileList.Count;
			if (k >= 4)
			{
				UnityEngine.GameObject pivotTile = null;
				foreach (UnityEngine.GameObject tile in mc.tileList)
				{
					if (tile == manualA)
					{
						pivotTile = tile;
						break;
					}
					if (tile == manualB)
					{
						pivotTile = tile;
						break;
					}
				}
				bool pivotFound = pivotTile != null;
				if (pivotTile == null)
				{
					pivotTile = this.GetMiddleTile(mc.tileList);
				}
				if (k == 4)
				{
					Tile t = pivotTile.GetComponent<Tile>();
					// A vertical run (width 1) produces a horizontal stripe and a horizontal run
					// produces a vertical one, so the stripe clears across the line that was
					// matched.
					UnityEngine.GameObject newStripeTile = this.InstantiateNewGem(pivotTile.transform.position, t._x, t._y, t._tileType, ((mc.width != 1) ? Tile.TilePower.kVertical : Tile.TilePower.kHorizontal));
					// When the swapped pivot was itself a bomb, the new gem is burst at once
					// through AddToAttackingBots with destroyObjectAfter and is never placed.
					if (pivotFound && t.Power == Tile.TilePower.kBomb)
					{
						this.AddToAttackingBots(newStripeTile, true);
					}
					else
					{
						newStripeTile.SetActive(false);
						this._specialTiles.Add(newStripeTile);
						mc.specialGemGenerated.Add(newStripeTile);
					}
				}
				else if ((k >= 5 && (mc.width == 1 || mc.height == 1)) || k > 6)
				{
					Tile t = pivotTile.GetComponent<Tile>();
					UnityEngine.GameObject newHyperTile = this.InstantiateNewGem(pivotTile.transform.position, t._x, t._y, Tile.TileType.kHyper, Tile.TilePower.kHyper);
					if (pivotFound && t.Power == Tile.TilePower.kBomb)
					{
						this.AddToAttackingBots(newHyperTile, true);
					}
					else
					{
						newHyperTile.SetActive(false);
						this._specialTiles.Add(newHyperTile);
						mc.specialGemGenerated.Add(newHyperTile);
					}
				}
				else if (k >= 5)
				{
					Tile t = (pivotTile.GetComponent(typeof(Tile)) as Tile);
					UnityEngine.GameObject newBombTile = this.InstantiateNewGem(pivotTile.transform.position, t.X, t.Y, t.Type, Tile.TilePower.kBomb);
					newBombTile.SetActive(false);
					this._specialTiles.Add(newBombTile);
					mc.specialGemGenerated.Add(newBombTile);
				}
			}
		}
	}
	
	/// <summary>
	/// Activates the pending special gems and puts each into its grid cell, destroying whatever
	/// occupies that cell. It must run after the matched tiles in those cells have been replaced by
	/// empty cells; otherwise the refill would treat the new special gem's cell as empty.
	/// </summary>
	private void PlaceSpecialGems()
	{
		if (this._specialTiles.Count > 0)
		{
			foreach (UnityEngine.GameObject tile in this._specialTiles)
			{
				tile.SetActive(true);
				Tile currTile = (tile.GetComponent(typeof(Tile)) as Tile);
				if (currTile)
				{
					UnityEngine.Object.Destroy(this.gemArray[currTile._x, currTile._y]);
					this.gemArray[currTile._x, currTile._y] = tile;
				}
			}
			this._specialTiles.Clear();
		}
	}
	
	/// <summary>
	/// Scans columns and then rows for runs of three or more gems of the same type, then merges
	/// runs that touch into one MatchClass. Null cells, empty and blocker tiles, and gems already
	/// claimed by a double-hyper burst never start or extend a run. Column runs get width 1; row
	/// runs get height 1.
	/// </summary>
	private List<PuzzleMain.MatchClass> FindMatch(UnityEngine.GameObject[,] cells)
	{
		List<PuzzleMain.MatchClass> foundMatches = new List<PuzzleMain.MatchClass>();
		for (int i = 0; i <= cells.GetUpperBound(0); i++)
		{
			for (int j = 0; j <= cells.GetUpperBound(1); j++)
			{
				PuzzleMain.MatchClass currMatch = new PuzzleMain.MatchClass();
				UnityEngine.GameObject go1 = cells[i, j];
				if (!(go1 == null))
				{
					Tile t1 = (go1.GetComponent(typeof(Tile)) as Tile);
					if (t1.Type != Tile.TileType.kEmpty && t1.Type != Tile.TileType.kBlocker && !this.doubleHyperGemTarget.Contains(go1))
					{
						currMatch.tileList.Add(go1);
						for (int yIndices = cells.GetUpperBound(1), k = j + 1; k <= yIndices; k++)
						{
							if (!(cells[i, k] == null))
							{
								if (cells[i, k].GetComponent<Tile>().Type != Tile.TileType.kEmpty && cells[i, k].GetComponent<Tile>().Type != Tile.TileType.kBlocker)
								{
									if (t1.Type == ((cells[i, k].GetComponent(typeof(Tile)) as Tile).Type) && !this.doubleHyperGemTarget.Contains(cells[i, k]))
									{
										currMatch.tileList.Add(cells[i, k]);
										continue;
									}
								}
							}
							// Jumping j to the last cell checked means the outer loop's j++
							// resumes at the first cell that broke the run, so no cell is scanned
							// as the start of a run twice. For example, a run from j=2 that breaks
							// at k=5 continues the scan at j=5.
							j = k - 1;
							break;
						}
						// Runs shorter than three are dropped. A single gem of a new colour still
						// starts its own scan from the next cell.
						if (currMatch.tileList.Count >= 3)
						{
							currMatch.height = currMatch.tileList.Count;
							currMatch.width = 1;
							foundMatches.Add(currMatch);
						}
						else
						{
							currMatch.tileList.Clear();
						}
					}
				}
			}
		}
		for (int l = 0; l <= cells.GetUpperBound(1); l++)
		{
			for (int i2 = 0; i2 <= cells.GetUpperBound(0); i2++)
			{
				PuzzleMain.MatchClass currMatch2 = new PuzzleMain.MatchClass();
				UnityEngine.GameObject go2 = cells[i2, l];
				if (!(go2 == null))
				{
					Tile t2 = (go2.GetComponent(typeof(Tile)) as Tile);
					if (!(go2 == null) && t2.Type != Tile.TileType.kEmpty && t2.Type != Tile.TileType.kBlocker && !this.doubleHyperGemTarget.Contains(go2))
					{
						currMatch2.tileList.Add(go2);
						for (int xIndices = cells.GetUpperBound(0), j2 = i2 + 1; j2 <= xIndices; j2++)
						{
							if (!(cells[j2, l] == null))
							{
								if (cells[j2, l].GetComponent<Tile>().Type != Tile.TileType.kEmpty && cells[j2, l].GetComponent<Tile>().Type != Tile.TileType.kBlocker)
								{
									if (t2._tileType == cells[j2, l].GetComponent<Tile>()._tileType && !this.doubleHyperGemTarget.Contains(cells[j2, l]))
									{
										currMatch2.tileList.Add(cells[j2, l]);
										continue;
									}
								}
							}
							i2 = j2 - 1;
							break;
						}
						if (currMatch2.tileList.Count >= 3)
						{
							currMatch2.height = 1;
							currMatch2.width = currMatch2.tileList.Count;
							foundMatches.Add(currMatch2);
						}
						else
						{
							currMatch2.tileList.Clear();
						}
					}
				}
			}
		}
		// Merging loop. After any merge the lists have changed, so the scan restarts from the
		// first match until one full pass merges nothing. An L of a 3-run column and a 3-run row
		// that touch becomes one match of 5 or 6 tiles, with width and height taken from its
		// bounding box.
		bool restart;
		do
		{
			restart = false;
			for (int k2 = 0; k2 < foundMatches.Count; k2++)
			{
				PuzzleMain.MatchClass firstMatch = foundMatches[k2];
				using (List<UnityEngine.GameObject>.Enumerator enumerator = firstMatch.tileList.GetEnumerator())
				{
					while (enumerator.MoveNext())
					{
						UnityEngine.GameObject checkee = enumerator.Current;
						for (int m = k2 + 1; m < foundMatches.Count; m++)
						{
							PuzzleMain.MatchClass secondMatch = foundMatches[m];
							if (checkee.GetComponent<Tile>().IsTilesAdjacent(secondMatch.tileList))
							{
								restart = true;
								firstMatch.MergeTileList(secondMatch.tileList);
								// The merged match is removed before the enumerator over
								// firstMatch continues. The break and restart avoid using indices
								// that the removal has shifted.
								foundMatches.RemoveAt(m);
								break;
							}
						}
						if (restart)
						{
							break;
						}
					}
				}
				if (restart)
				{
					break;
				}
			}
		}
		while (restart);
		return foundMatches;
	}
	
	/// <summary>
	/// Animates a swap and resolves it when gem A's tween completes. Gems snap to their cells
	/// first, so a swap interrupting a previous tween starts from clean positions.
	/// </summary>
	private void DoSwapMotionWithCheck(Tile a, Tile b, bool isFirstSwap = true)
	{
		Vector3 aPos = this.GetGemPosition(a.X, a.Y);
		Vector3 bPos = this.GetGemPosition(b.X, b.Y);
		a.transform.position = aPos;
		b.transform.position = bPos;
		a.InTransition = true;
		b.InTransition = true;
		TweenParms parms = new TweenParms().Prop("position", bPos).Ease(EaseType.EaseOutQuart).OnComplete(new TweenDelegate.TweenCallbackWParms(this.OnCompleteSwapAnimationDoComboCheck), new object[]
		{
			a.gameObject,
			b.gameObject,
			isFirstSwap
		});
		a.GemTweener = (this._swapTweener = HOTween.To(a.transform, PuzzleConstants.Instance.SwapSpeed, parms));
		TweenParms parms2 = new TweenParms().Prop("position", aPos).Ease(EaseType.EaseOutQuart);
		b.GemTweener = HOTween.To(b.transform, PuzzleConstants.Instance.SwapSpeed, parms2);
		EvbeDor.Service.Get<SoundService>().Play("SFX_GEM_SWAP", SoundOpt.None, string.Empty, true, 1f, 1f, 128, 0f, false);
	}
	
	/// <summary>
	/// Swap without match checking, used when matching is turned off from the debug panel.
	/// </summary>
	private void DoSwapMotion(Tile a, Tile b)
	{
		Vector3 aPos = this.GetGemPosition(a.X, a.Y);
		Vector3 bPos = this.GetGemPosition(b.X, b.Y);
		a.transform.position = aPos;
		b.transform.position = bPos;
		a.InTransition = true;
		b.InTransition = true;
		TweenParms parms = new TweenParms().Prop("position", bPos).Ease(EaseType.EaseOutQuart).OnComplete(new TweenDelegate.TweenCallbackWParms(this.OnCompleteSwapAnimation), new object[]
		{
			a.gameObject,
			b.gameObject
		});
		a.GemTweener = (this._swapTweener = HOTween.To(a.transform, PuzzleConstants.Instance.SwapSpeed, parms));
		TweenParms parms2 = new TweenParms().Prop("position", aPos).Ease(EaseType.EaseOutQuart);
		b.GemTweener = HOTween.To(b.transform, PuzzleConstants.Instance.SwapSpeed, parms2);
		EvbeDor.Service.Get<SoundService>().Play("SFX_GEM_SWAP", SoundOpt.None, string.Empty, true, 1f, 1f, 128, 0f, false);
	}
	
	/// <summary>
	/// Swaps two cells in the given grid and updates the tiles' stored indices.
	/// </summary>
	private void DoSwapTile(UnityEngine.GameObject a, UnityEngine.GameObject b, ref UnityEngine.GameObject[,] cells)
	{
		Tile t1 = a.GetComponent<Tile>();
		Tile t2 = b.GetComponent<Tile>();
		int aX = t1._x;
		int aY = t1._y;
		int bX = t2._x;
		int bY = t2._y;
		UnityEngine.GameObject temp = cells[t1._x, t1._y];
		cells[aX, aY] = cells[bX, bY];
		cells[aX, aY].GetComponent<Tile>().SetIndices(aX, aY);
		cells[bX, bY] = temp;
		cells[bX, bY].GetComponent<Tile>().SetIndices(bX, bY);
	}
	
	/// <summary>
	/// Swaps two gems in the main grid. The first swap of the opening tutorial is recorded for
	/// analytics once.
	/// </summary>
	private void DoSwapTile(UnityEngine.GameObject a, UnityEngine.GameObject b)
	{
		if (GameUtility.GetGamePlayer() != null && GameUtility.GetGamePlayer().tutorialStep == 0 && !AnalyticsManager.firstSwapTracked && AnalyticsManager.ftueTracker == 11)
		{
			AnalyticsManager.firstSwapTracked = true;
			AnalyticsManager.trackFirstTimeUserQuestExperience(12, "first_move_freeplay");
		}
		Tile t1 = (a.GetComponent(typeof(Tile)) as Tile);
		Tile t2 = (b.GetComponent(typeof(Tile)) as Tile);
		int aX = t1._x;
		int aY = t1._y;
		int bX = t2._x;
		int bY = t2._y;
		this.gemArray[aX, aY] = b;
		this.gemArray[aX, aY].GetComponent<Tile>().SetIndices(aX, aY);
		this.gemArray[bX, bY] = a;
		this.gemArray[bX, bY].GetComponent<Tile>().SetIndices(bX, bY);
	}
	
	/// <summary>
	/// Fires the power of a gem whose burst just ended and updates achievement counts. Plain gems
	/// do nothing. Affected gems join the current burst, so chains keep the hold count raised.
	/// </summary>
	private void DoTileExtraAction(UnityEngine.GameObject tile)
	{
		if (tile == null)
		{
			return;
		}
		Tile destroyee = tile.GetComponent<Tile>();
		if (destroyee == null)
		{
			return;
		}
		List<UnityEngine.GameObject> affectedTiles = new List<UnityEngine.GameObject>();
		switch (destroyee._power)
		{
		case Tile.TilePower.kHorizontal:
			BattleAchievementTracker.Instance.GemBurstLine++;
			this.GetAffectedTilesForStripedHorizontal(destroyee, affectedTiles);
			break;
		case Tile.TilePower.kVertical:
			BattleAchievementTracker.Instance.GemBurstLine++;
			this.GetAffectedTilesForStripedVertical(destroyee, affectedTiles);
			break;
		case Tile.TilePower.kBomb:
			BattleAchievementTracker.Instance.GemBurstBlaster++;
			this.GetAffectedTilesForBomb(destroyee, affectedTiles);
			break;
		case Tile.TilePower.kBombChild:
			this.GetAffectedTilesForBombChild(destroyee, affectedTiles);
			break;
		case Tile.TilePower.kBombChildBigger:
			this.GetAffectedTilesForBombChildBigger(destroyee, affectedTiles);
			break;
		case Tile.TilePower.kHyper:
			BattleAchievementTracker.Instance.GemBurstHyper++;
			this.HyperAutoActivate();
			break;
		}
	}
	
	private void TransitionPuzzleWaitForMove()
	{
		this.AddPuzzleWaitForMoveWithChecks();
	}
	
	/// <summary>
	/// Input poll while waiting for a move. If all enemies are already dead it locks the board and
	/// goes to the win check. Otherwise it handles swipes first and then tap-tap selection. A valid
	/// pair starts the swap tween, and in normal play it stops polling until the swap resolves. In
	/// blitz mode outside a tutorial sequence, polling continues so the next swap can begin during
	/// animations.
	/// </summary>
	public void UpdatePuzzleWaitForMove()
	{
		if (this.waveManager.AreAllEnemiesDead())
		{
			this.SetGemState(false);
			this.RemoveFunctionFromUpdateFunctionList(new PuzzleMain.PuzzleDelegate(this.UpdatePuzzleWaitForMove));
			this.AddFunctionToTransitionFunctionList(new PuzzleMain.PuzzleDelegate(this.TransitionCheckWin), false);
		}
		else
		{
			if (this.disableInputOnBoard)
			{
				return;
			}
			Vector2 swipeDir = this.swipeController.GetMouseSwipeDirection();
			bool specialGemTriggered = false;
			if (swipeDir.x != 0f || swipeDir.y != 0f)
			{
				if (this._puzzleHint != null && this._puzzleHint.enabled)
				{
					this._puzzleHint.DisplayMatchHint(false);
				}
				UnityEngine.Object.Destroy(this._currentIndicator);
				// The raycast uses the swipe's start point, not the current pointer, so the gem
				// swapped is the one where the drag began.
				RaycastHit2D hit2D = Physics2D.Raycast(this.gemCamera.ScreenToWorldPoint(this.swipeController.swipeStart), Vector2.zero);
				if (hit2D.transform != null)
				{
					Tile firstTile = (hit2D.transform.gameObject.GetComponent(typeof(Tile)) as Tile);
					if (firstTile && !firstTile.IsAnimating() && firstTile.Type != Tile.TileType.kBlocker && firstTile.IsEnabled && !firstTile.InTransition)
					{
						// The swipe direction is added to grid indices, so a unit direction picks
						// one of the four neighbours. Targets off the board return without a swap.
						int currX = (int)swipeDir.x + firstTile._x;
						int currY = (int)swipeDir.y + firstTile._y;
						if (currY < 0 || currY > this.gemArray.GetUpperBound(1))
						{
							return;
						}
						if (currX < 0 || currX > this.gemArray.GetUpperBound(0))
						{
							return;
						}
						// Gems already queued to burst cannot be swapped, since their cells are
						// about to be emptied.
						if (this.IsInAttackingBots(hit2D.transform.gameObject) || this.IsInAttackingBots(this.gemArray[currX, currY]))
						{
							return;
						}
						if (this.gemArray[currX, currY] == null)
						{
							return;
						}
						Tile secondTile = (this.gemArray[currX, currY].GetComponent(typeof(Tile)) as Tile);
						if (!secondTile.IsAnimating() && secondTile.Type != Tile.TileType.kBlocker && !secondTile.InTransition && secondTile.IsEnabled)
						{
							if (this._enableMatching)
							{
								this.selectedGemA = null;
								this.selectedGemB = null;
								this.DoSwapMotionWithCheck(firstTile, secondTile, true);
								if ((this.tutorialController && this.tutorialController.IsTutorialHasSequence()) || !this.enableBlitz)
								{
									this.RemoveFunctionFromUpdateFunctionList(new PuzzleMain.PuzzleDelegate(this.UpdatePuzzleWaitForMove));
								}
							}
							else
							{
								this.DoSwapMotion(firstTile, secondTile);
							}
							return;
						}
					}
				}
			}
			if (Input.GetButtonDown("Fire1"))
			{
				RaycastHit2D hit2D3 = Physics2D.Raycast(this.gemCamera.ScreenToWorldPoint(Input.mousePosition), Vector2.zero);
				if (hit2D3.transform != null)
				{
					Tile tempTile1 = (hit2D3.transform.gameObject.GetComponent(typeof(Tile)) as Tile);
					if (tempTile1 && !tempTile1.IsAnimating() && tempTile1.Type != Tile.TileType.kBlocker && tempTile1.IsEnabled && !tempTile1.InTransition)
					{
						if (this._puzzleHint != null && this._puzzleHint.enabled)
						{
							this._puzzleHint.DisplayMatchHint(false);
						}
						UnityEngine.Object.Destroy(this._currentIndicator);
						// A first tap, or a tap that is not next to the selected gem, becomes the
						// new selection. A tap next to the selection attempts the swap.
						if (this.selectedGemA == null || !this.selectedGemA.GetComponent<Tile>().IsAdjacent(hit2D3.transform.gameObject))
						{
							this.selectedGemA = hit2D3.transform.gameObject;
							this._currentIndicator = (UnityEngine.Object.Instantiate(this._indicator, new UnityEngine.Vector3(hit2D3.transform.gameObject.transform.position.x, hit2D3.transform.gameObject.transform.position.y, -10f), base.transform.rotation) as UnityEngine.GameObject);
							if (this._puzzleHint != null && this._puzzleHint.enabled)
							{
								this._puzzleHint.TimerEnabled = true;
							}
						}
						else
						{
							this.selectedGemB = hit2D3.transform.gameObject;
							Tile tempTile2 = (this.selectedGemB.GetComponent(typeof(Tile)) as Tile);
							bool secondGemIsEnabled = !tempTile2.IsAnimating() && tempTile2.Type != Tile.TileType.kBlocker && !tempTile2.InTransition;
							if (this.IsInAttackingBots(this.selectedGemA) || this.IsInAttackingBots(this.selectedGemB) || this.selectedGemA == this.selectedGemB)
							{
								this.selectedGemA = null;
								this.selectedGemB = null;
								if (this._puzzleHint != null && this._puzzleHint.enabled)
								{
									this._puzzleHint.TimerEnabled = true;
								}
								return;
							}
							if (secondGemIsEnabled)
							{
								Tile t1 = (this.selectedGemA.GetComponent(typeof(Tile)) as Tile);
								Tile t2 = (this.selectedGemB.GetComponent(typeof(Tile)) as Tile);
								if (t1.IsAdjacent(t2))
								{
									specialGemTriggered = this.IsMatchingHyperTile(ref this.selectedGemA, ref this.selectedGemB);
									if (specialGemTriggered)
									{
										this.player.ChargeSkills();
									}
									else if (this.IsSpecialGemsCombined(ref this.selectedGemA, ref this.selectedGemB))
									{
										this.player.ChargeSkills();
									}
									if (this._enableMatching)
									{
										if ((this.tutorialController && this.tutorialController.IsTutorialHasSequence()) || !this.enableBlitz)
										{
											this.RemoveFunctionFromUpdateFunctionList(new PuzzleMain.PuzzleDelegate(this.UpdatePuzzleWaitForMove));
										}
										this.DoSwapMotionWithCheck(t1, t2, true);
									}
									else
									{
										this.DoSwapMotion(t1, t2);
									}
									this.selectedGemA = null;
									this.selectedGemB = null;
								}
								UnityEngine.Object.Destroy(this._currentIndicator);
							}
							else if (this._puzzleHint != null && this._puzzleHint.enabled)
							{
								this._puzzleHint.TimerEnabled = true;
							}
						}
					}
				}
				// A tap also hits enemies through the enemy camera, setting the next attack target
				// even on a frame spent on gems.
				RaycastHit2D hit2D2 = Physics2D.Raycast(this.enemyCamera.ScreenToWorldPoint(Input.mousePosition), Vector2.zero);
				if (hit2D2.transform != null)
				{
					this._targetManager.SetAsNextTarget(hit2D2.transform.gameObject);
				}
			}
		}
	}
	
	private void TransitionCheckForCombo()
	{
		base.StartCoroutine(this.CheckForComboCoroutine());
	}
	
	/// <summary>
	/// Runs after each refill. While a refill task is still running it waits; it then handles, in
	/// order: pending hyper-made targets (two per pass), new matches, leftover bomb children, and a
	/// pending hyper-plus-bomb. Only when none remain does the turn move on to the attack phase.
	/// </summary>
	private IEnumerator CheckForComboCoroutine()
	{
		while (this._gemRegenTask != null && this._gemRegenTask.Running)
		{
			yield return new WaitForFixedUpdate();
		}
		// Hyper-made targets are burst at most two per pass, taken from the front and the back,
		// each pass ending in a refill and a new check. The stripes and bomb children therefore go
		// off in waves instead of all together.
		if (this.hyperGemTargets.Count > 0)
		{
			UnityEngine.GameObject burstTarget = null;
			foreach (UnityEngine.GameObject go in this.hyperGemTargets)
			{
				if (go != null)
				{
					burstTarget = go;
					break;
				}
			}
			// All remaining targets were destroyed, so the attack phase is queued and this pass
			// ends.
			if (burstTarget == null)
			{
				this.hyperGemTargets.Clear();
				this.AddFunctionToTransitionFunctionList(new PuzzleMain.PuzzleDelegate(this.TransitionPreAttackAnim), false);
				yield break;
			}
			this.hyperGemTargets.Remove(burstTarget);
			this.AddToAttackingBots(burstTarget, false);
			if (this.hyperGemTargets.Count > 0)
			{
				UnityEngine.GameObject burstTarget2 = this.hyperGemTargets[this.hyperGemTargets.Count - 1];
				if (burstTarget2)
				{
					this.AddToAttackingBots(burstTarget2, false);
				}
				this.hyperGemTargets.Remove(burstTarget2);
			}
			base.StartCoroutine(this.WaitForTakeOffToFinish());
			yield break;
		}
		List<PuzzleMain.MatchClass> Matches = this.FindMatch(this.gemArray);
		if (Matches.Count > 0)
		{
			this._animHoldCount = 0;
			this.GenerateSpecialGems(Matches, null, null);
			foreach (PuzzleMain.MatchClass mc in Matches)
			{
				foreach (UnityEngine.GameObject go in mc.tileList)
				{
					this.AddToAttackingBots(go, false);
				}
				this.battleManager.RegisterMatch(mc.tileList, true, false);
				this._comboCounter.IncrementCounter();
				this.combosAchieved++;
				BattleAchievementTracker.Instance.ComboCount = this.combosAchieved;
				this.combosThisTurn++;
			}
			this._swappedGemA = null;
			this._swappedGemB = null;
			base.StartCoroutine(this.WaitForTakeOffToFinish());
		}
		else
		{
			// Bomb children left on the board after a bomb burst fire on a later pass.
			// ExtraActionDone is cleared so their blast runs during the burst.
			List<UnityEngine.GameObject> bombChildren = this.FindBombChild();
			if (bombChildren.Count > 0)
			{
				foreach (UnityEngine.GameObject go in bombChildren)
				{
					go.GetComponent<Tile>().ExtraActionDone = false;
					this.AddToAttackingBots(go, false);
				}
				base.StartCoroutine(this.WaitForTakeOffToFinish());
			}
			else if (this.tileHyperCombinedWithBomb != null)
			{
				// A hyper combined with a bomb finally clears every gem of the most common colour,
				// then bursts the stored hyper tile.
				List<UnityEngine.GameObject> mostGem = this.MostNumberOfGems();
				foreach (UnityEngine.GameObject go in mostGem)
				{
					this.AddToAttackingBots(go, false);
				}
				this.battleManager.RegisterMatch(mostGem, false, false);
				this.AddToAttackingBots(this.tileHyperCombinedWithBomb.gameObject, false);
				this.tileHyperCombinedWithBomb = null;
				base.StartCoroutine(this.WaitForTakeOffToFinish());
			}
			else
			{
				this.AddFunctionToTransitionFunctionList(new PuzzleMain.PuzzleDelegate(this.TransitionPreAttackAnim), false);
			}
		}
	}
	
	private void UpdatePuzzleCheckForCombo()
	{
		if (this._swapTweener != null && !this._swapTweener.isComplete)
		{
			return;
		}
	}
	
	/// <summary>
	/// Gate from matching to damage. Waits until every pending burst and chained power has
	/// finished, then queues TransitionBotsAttack.
	/// </summary>
	private IEnumerator WaitForTakeOffToFinish()
	{
		while (this._animHoldCount > 0)
		{
			yield return new WaitForFixedUpdate();
		}
		this.AddFunctionToTransitionFunctionList(new PuzzleMain.PuzzleDelegate(this.TransitionBotsAttack), false);
		yield break;
	}
	
	private void TransitionDualSpecialBotActivation()
	{
		base.StartCoroutine(this.ShowCharacterAnimationThenDoAction());
	}
	
	/// <summary>
	/// Resolves two swapped special gems that are not both hyper. It records achievements, plays a
	/// hero animation with the board blocked until the hero is idle, then clears the combined area.
	/// Both gems are flagged ExtraActionDone so bursting them does not fire their own powers a
	/// second time.
	/// </summary>
	private IEnumerator ShowCharacterAnimationThenDoAction()
	{
		Tile gemATile = (this._swappedGemA.GetComponent(typeof(Tile)) as Tile);
		Tile gemBTile = (this._swappedGemB.GetComponent(typeof(Tile)) as Tile);
		if (gemATile._power == Tile.TilePower.kHyper && gemBTile._power == Tile.TilePower.kHyper)
		{
			yield break;
		}
		switch (gemATile.Power)
		{
		case Tile.TilePower.kHorizontal:
		case Tile.TilePower.kVertical:
			BattleAchievementTracker.Instance.GemBurstLine += 1;
			break;
		case Tile.TilePower.kBomb:
			BattleAchievementTracker.Instance.GemBurstBlaster += 1;
			break;
		}
		switch (gemBTile.Power)
		{
		case Tile.TilePower.kHorizontal:
		case Tile.TilePower.kVertical:
			BattleAchievementTracker.Instance.GemBurstLine += 1;
			break;
		case Tile.TilePower.kBomb:
			BattleAchievementTracker.Instance.GemBurstBlaster += 1;
			break;
		}
		CharacterAnimType animType = CharacterAnimType.Idle;
		if ((gemATile.Power == Tile.TilePower.kVertical || gemATile.Power == Tile.TilePower.kHorizontal) && (gemBTile.Power == Tile.TilePower.kVertical || gemBTile.Power == Tile.TilePower.kHorizontal))
		{
			// Integer Random.Range excludes the upper bound, so these calls always return 1 and 3.
			animType = (CharacterAnimType)Random.Range(1, 2);
		}
		else if ((gemATile._power == Tile.TilePower.kBomb && (gemBTile._power == Tile.TilePower.kHorizontal || gemBTile._power == Tile.TilePower.kVertical)) || (gemBTile._power == Tile.TilePower.kBomb && (gemATile._power == Tile.TilePower.kHorizontal || gemATile._power == Tile.TilePower.kVertical)))
		{
			animType = (CharacterAnimType)Random.Range(3, 4);
		}
		else if (gemATile._power == Tile.TilePower.kBomb && gemBTile._power == Tile.TilePower.kBomb)
		{
			animType = (CharacterAnimType)Random.Range(3, 4);
		}
		PuzzleBlocker.Instance.SetBlockerActive(true, true);
		this.characterMeshController.StartAnimation(animType);
		this.SetGemState(false);
		yield return new WaitForFixedUpdate();
		while (!this.characterMeshController.IsIdle())
		{
			yield return new WaitForFixedUpdate();
		}
		this.SetGemState(true);
		PuzzleBlocker.Instance.SetBlockerActive(false);
		gemATile.ExtraActionDone = true;
		gemBTile.ExtraActionDone = true;
		List<UnityEngine.GameObject> affectedTiles = new List<UnityEngine.GameObject>();
		if ((gemATile.Power == Tile.TilePower.kVertical || gemATile.Power == Tile.TilePower.kHorizontal) && (gemBTile.Power == Tile.TilePower.kVertical || gemBTile.Power == Tile.TilePower.kHorizontal))
		{
			this.GetAffectedTilesForDualStripe(gemATile, gemBTile, affectedTiles);
		}
		else
		{
			// Stripe plus bomb has its own staged animation that queues the refill itself, so the
			// common burst path below is skipped.
			if ((gemATile._power == Tile.TilePower.kBomb && (gemBTile._power == Tile.TilePower.kHorizontal || gemBTile._power == Tile.TilePower.kVertical)) || (gemBTile._power == Tile.TilePower.kBomb && (gemATile._power == Tile.TilePower.kHorizontal || gemATile._power == Tile.TilePower.kVertical)))
			{
				base.StartCoroutine(this.DoAnimForStripeAndBomb(gemATile, gemBTile));
				yield break;
			}
			if (gemATile._power == Tile.TilePower.kBomb && gemBTile._power == Tile.TilePower.kBomb)
			{
				this.GetAffectedTilesForDualBomb(gemATile, gemBTile, affectedTiles);
			}
		}
		if (this._swappedGemA)
		{
			this.AddToAttackingBots(this._swappedGemA, false);
			affectedTiles.Add(this._swappedGemA);
		}
		if (this._swappedGemB)
		{
			this.AddToAttackingBots(this._swappedGemB, false);
			affectedTiles.Add(this._swappedGemB);
		}
		this.battleManager.RegisterMatch(affectedTiles, false, false);
		this._swappedGemA = null;
		this._swappedGemB = null;
		UnityEngine.Object.Destroy(this._currentIndicator);
		base.StartCoroutine(this.WaitForTakeOffToFinish());
		yield break;
	}
	
	private void TransitionHyperBotAnimation()
	{
		base.StartCoroutine(this.ShowCharacterAnimationThenDoActionForHyper());
	}
	
	/// <summary>
	/// Resolves a swap involving a hyper gem. Hyper plus stripe turns every gem of the stripe's
	/// colour into a random stripe. Hyper plus bomb turns them into bomb children. Two hypers clear
	/// the whole board column by column. Hyper plus a plain gem bursts every gem of that gem's
	/// colour. The hyper's own burst is flagged done so it does not also trigger HyperAutoActivate.
	/// </summary>
	private IEnumerator ShowCharacterAnimationThenDoActionForHyper()
	{
		List<UnityEngine.GameObject> matchedTiles = null;
		Tile gemATile = (this._swappedGemA.GetComponent(typeof(Tile)) as Tile);
		Tile gemBTile = (this._swappedGemB.GetComponent(typeof(Tile)) as Tile);
		Tile hyperGem = null;
		Tile otherGem = null;
		if (gemATile.Power == Tile.TilePower.kHyper)
		{
			hyperGem = gemATile;
			otherGem = gemBTile;
		}
		else
		{
			hyperGem = gemBTile;
			otherGem = gemATile;
		}
		CharacterAnimType animType = CharacterAnimType.Idle;
		if (otherGem.Power == Tile.TilePower.kVertical || otherGem.Power == Tile.TilePower.kHorizontal)
		{
			animType = CharacterAnimType.Power1;
			BattleAchievementTracker.Instance.GemBurstLine++;
		}
		else if (otherGem.Power == Tile.TilePower.kBomb)
		{
			animType = CharacterAnimType.Power2;
			BattleAchievementTracker.Instance.GemBurstBlaster++;
		}
		else if (otherGem.Power == Tile.TilePower.kHyper)
		{
			animType = CharacterAnimType.Power2;
		}
		if (animType != CharacterAnimType.Idle)
		{
			PuzzleBlocker.Instance.SetBlockerActive(true, true);
			// Equal powers here means hyper on hyper, which plays the full-screen ultimate
			// animation. OnCompleteUltiAnimation ends the wait, so the animation must call it or
			// this coroutine never resumes.
			if (gemATile.Power == gemBTile.Power)
			{
				this.isUltimateAnimating = true;
				EvbeDor.Service.Get<SoundService>().Play("SFX_ALL_ANIM_1", SoundOpt.None, string.Empty, true, 1f, 1f, 128, 0f, false);
				this.ultimateAnimation.gameObject.SetActive(true);
				yield return new WaitForFixedUpdate();
				while (this.isUltimateAnimating)
				{
					yield return new WaitForFixedUpdate();
				}
			}
			else
			{
				this.characterMeshController.StartAnimation(animType);
				yield return new WaitForFixedUpdate();
				while (!this.characterMeshController.IsIdle())
				{
					yield return new WaitForFixedUpdate();
				}
			}
			PuzzleBlocker.Instance.SetBlockerActive(false);
		}
		this.tileHyperCombinedWithBomb = null;
		this.tileTriggerForHyperStripe = null;
		if (otherGem.Power == hyperGem.Power)
		{
			base.StartCoroutine(this.DoubleHyperActivation(otherGem, hyperGem));
		}
		else if (otherGem.Power == Tile.TilePower.kVertical || otherGem.Power == Tile.TilePower.kHorizontal)
		{
			this.tileTriggerForHyperStripe = otherGem;
			this.hyperGemTargets.Clear();
			for (int i = 0; i <= this.gemArray.GetUpperBound(0); i++)
			{
				for (int j = 0; j <= this.gemArray.GetUpperBound(1); j++)
				{
					Tile tile = this.gemArray[i, j].GetComponent<Tile>();
					if (tile != hyperGem)
					{
						if (otherGem.IsSameColor(tile))
						{
							// Random.Range(0, 99) yields 0..98; even rolls give vertical and odd
							// rolls give horizontal, close to an even split.
							int roll = Random.Range(0, 99);
							UnityEngine.GameObject goNew = this.InstantiateNewGem(new Vector3(tile.transform.position.x, tile.transform.position.y, 0f), tile.X, tile.Y, tile.Type, (roll % 2 != 1) ? Tile.TilePower.kVertical : Tile.TilePower.kHorizontal);
							UnityEngine.Object.Destroy(this.gemArray[i, j]);
							this.gemArray[tile.X, tile.Y] = goNew;
							this.hyperGemTargets.Add(goNew);
						}
					}
				}
			}
			// The hyper's cell becomes empty right away, and the hyper is burst and destroyed
			// shortly after. The converted gems are not burst here; CheckForComboCoroutine bursts
			// them after the refill, two per pass.
			this.gemArray[hyperGem.X, hyperGem.Y] = this.GenerateEmptyCell(hyperGem.gameObject);
			hyperGem.ExtraActionDone = true;
			this.AddToAttackingBots(hyperGem.gameObject, false);
			UnityEngine.Object.Destroy(hyperGem.gameObject, 0.075f);
			while (this._animHoldCount > 0)
			{
				yield return new WaitForFixedUpdate();
			}
			this.AddFunctionToTransitionFunctionList(new PuzzleMain.PuzzleDelegate(this.TransitionRegenBots), false);
		}
		else if (otherGem.Power == Tile.TilePower.kBomb)
		{
			this.hyperGemTargets.Clear();
			for (int k = 0; k <= this.gemArray.GetUpperBound(0); k++)
			{
				for (int l = 0; l <= this.gemArray.GetUpperBound(1); l++)
				{
					Tile tile = this.gemArray[k, l].GetComponent<Tile>();
					if (tile != hyperGem)
					{
						if (otherGem.IsSameColor(tile))
						{
							UnityEngine.GameObject goNew = this.InstantiateNewGem(new Vector3(tile.transform.position.x, tile.transform.position.y, 0f), tile.X, tile.Y, tile.Type, Tile.TilePower.kBombChild);
							this.hyperGemTargets.Add(goNew);
							UnityEngine.Object.Destroy(this.gemArray[k, l]);
							this.gemArray[tile.X, tile.Y] = goNew;
						}
					}
				}
			}
			this.gemArray[hyperGem.X, hyperGem.Y] = this.GenerateEmptyCell(hyperGem.gameObject);
			hyperGem.ExtraActionDone = true;
			this.AddToAttackingBots(hyperGem.gameObject, false);
			UnityEngine.Object.Destroy(hyperGem.gameObject, 0.075f);
			while (this._animHoldCount > 0)
			{
				yield return new WaitForFixedUpdate();
			}
			this.AddFunctionToTransitionFunctionList(new PuzzleMain.PuzzleDelegate(this.TransitionRegenBots), false);
		}
		else
		{
			// Plain colour: MatchHyperTile returns every gem of the target's colour. Only the
			// swapped hyper is marked done, so it does not auto-activate again.
			matchedTiles = this.MatchHyperTile(hyperGem, otherGem);
			foreach (UnityEngine.GameObject go in matchedTiles)
			{
				this.AddToAttackingBots(go, false);
			}
			this.battleManager.RegisterMatch(matchedTiles, false, false);
			if (this._swappedGemA && this._swappedGemA.GetComponent<Tile>()._tileType == Tile.TileType.kHyper)
			{
				this._swappedGemA.GetComponent<Tile>().ExtraActionDone = true;
				this.AddToAttackingBots(this._swappedGemA, false);
			}
			else if (this._swappedGemB && this._swappedGemB.GetComponent<Tile>()._tileType == Tile.TileType.kHyper)
			{
				this._swappedGemB.GetComponent<Tile>().ExtraActionDone = true;
				this.AddToAttackingBots(this._swappedGemB, false);
			}
			this._swappedGemA = null;
			this._swappedGemB = null;
			UnityEngine.Object.Destroy(this._currentIndicator);
			base.StartCoroutine(this.WaitForTakeOffToFinish());
		}
		yield break;
	}
	
	/// <summary>
	/// A hyper gem burst by another power clears the most common colour on the board.
	/// </summary>
	private void HyperAutoActivate()
	{
		List<UnityEngine.GameObject> mostGem = this.MostNumberOfGems();
		foreach (UnityEngine.GameObject go in mostGem)
		{
			this.AddToAttackingBots(go, false);
		}
		this.battleManager.RegisterMatch(mostGem, false, false);
	}
	
	private void UpdateHyperBotAnimation()
	{
	}
	
	/// <summary>
	/// Replaces each burst gem that has CreateEmptyGem with an empty cell, destroys it after 0.125
	/// s and sends trails to the matching hero cards. Special gems are placed only after the
	/// emptying, so they override the empty cells at their pivots. The list is then cleared, so the
	/// swipe checks against _attackingBots no longer block these cells.
	/// </summary>
	private void TransitionBotsAttack()
	{
		for (int i = 0; i < this._attackingBots.Count; i++)
		{
			if (!(this._attackingBots[i] == null))
			{
				Tile t = (this._attackingBots[i].GetComponent(typeof(Tile)) as Tile);
				// Gems whose cell was already given a successor, such as a bomb turned into its
				// child, have CreateEmptyGem false so the successor is not overwritten.
				if (t.CreateEmptyGem)
				{
					this.gemArray[t.X, t.Y] = this.GenerateEmptyCell(this._attackingBots[i]);
				}
				UnityEngine.Object.Destroy(this._attackingBots[i], 0.125f);
				this.AddTrailEffectAfterGemBurstThenUpdateLabel(t);
			}
		}
		this.PlaceSpecialGems();
		this._attackingBots.Clear();
		this.AddFunctionToUpdateFunctionList(new PuzzleMain.PuzzleDelegate(this.UpdateBotsAttack), false);
	}
	
	/// <summary>
	/// Sends a curved trail from the gem to every card of the same type, or to any card whose
	/// IsRallying accepts this type. AP is credited when the trail lands. Duration scales with
	/// distance at 0.075 s per world unit, so a gem 10 units away takes 0.75 s.
	/// </summary>
	private void AddTrailEffectAfterGemBurstThenUpdateLabel(Tile t)
	{
		foreach (PlayerCard playerCard in this.battleManager.PlayerCardsList)
		{
			if (playerCard.Type != t.Type)
			{
				if ((playerCard.IsRallying == null || !playerCard.IsRallying(t.Type)))
				{
					continue;
				}
			}
			UnityEngine.GameObject effect = this.AttachTail(t.gameObject);
			Vector3 UITargetWorldPos = UnityEngine.Camera.main.WorldToScreenPoint(playerCard.GetTrailEffectEndPoint());
			Vector3 targetPos = this.gemCamera.ScreenToWorldPoint(UITargetWorldPos);
			// The control point is halfway to the target, pulled 3 units toward the camera and
			// moved to the gem's x. The curve rises straight from the gem before bending toward
			// the card.
			Vector3 controlPoint = (targetPos - t.gameObject.transform.position) * 0.5f + t.gameObject.transform.position;
			controlPoint += new Vector3(0f, 0f, -3f);
			controlPoint = new Vector3(t.gameObject.transform.position.x, controlPoint.y, controlPoint.z);
			Vector3[] path = new Vector3[]
			{
				t.gameObject.transform.position,
				controlPoint,
				targetPos
			};
			float perUnitDuration = 0.075f;
			float distance = Mathf.Abs((targetPos - t.gameObject.transform.position).magnitude);
			HOTween.To(effect.transform, perUnitDuration * distance, new TweenParms().Prop("position", new PlugVector3Path(path, EaseType.EaseInCubic, false, PathType.Curved)).OnComplete(new TweenDelegate.TweenCallbackWParms(this.OnCompleteTweenUpdateLabel), new object[]
			{
				effect,
				t,
				playerCard
			}));
		}
	}
	
	/// <summary>
	/// Credits AP to the card only when the trail lands, so a card's AP keeps rising after the
	/// burst ends.
	/// </summary>
	private void OnCompleteTweenUpdateLabel(TweenEvent data)
	{
		if (data.parms != null)
		{
			UnityEngine.GameObject effect = (data.parms as object[])[0] as UnityEngine.GameObject;
			UnityEngine.Object.Destroy(effect, 0.075f);
			PlayerCard card = (data.parms as object[])[2] as PlayerCard;
			Tile tile = (data.parms as object[])[1] as Tile;
			card.IncrementAP(tile);
		}
	}
	
	/// <summary>
	/// Creates an empty tile at the replaced gem's position and indices, marked for refill. Returns
	/// null for a null input, which leaves the grid cell null; RegenerateBoard turns null cells
	/// back into empty tiles.
	/// </summary>
	private UnityEngine.GameObject GenerateEmptyCell(UnityEngine.GameObject replacee)
	{
		if (replacee == null)
		{
			return null;
		}
		UnityEngine.GameObject go = UnityEngine.Object.Instantiate(this._emptyGameobject, new Vector3(replacee.transform.position.x, replacee.transform.position.y, 0f), base.transform.rotation) as UnityEngine.GameObject;
		Tile t = go.GetComponent<Tile>();
		Tile replaceeTile = replacee.GetComponent<Tile>();
		t.X = replaceeTile._x;
		t.Y = replaceeTile._y;
		t.ReplaceWithNewGem = true;
		return go;
	}
	
	private UnityEngine.GameObject GenerateEmptyCell(int x, int y)
	{
		UnityEngine.GameObject go = UnityEngine.Object.Instantiate(this._emptyGameobject, this.GetGemPosition(x, y), base.transform.rotation) as UnityEngine.GameObject;
		Tile t = go.GetComponent<Tile>();
		t.X = x;
		t.Y = y;
		t.ReplaceWithNewGem = true;
		return go;
	}
	
	/// <summary>
	/// Waits each frame until all bursts end, then starts the refill.
	/// </summary>
	private void UpdateBotsAttack()
	{
		while (this._animHoldCount > 0)
		{
			return;
		}
		this.AddFunctionToTransitionFunctionList(new PuzzleMain.PuzzleDelegate(this.TransitionRegenBots), false);
		this.RemoveFunctionFromUpdateFunctionList(new PuzzleMain.PuzzleDelegate(this.UpdateBotsAttack));
	}
	
	private void TransitionRegenBots()
	{
		this._gemRegenTask = this.RegenerateBoard();
		this.AddFunctionToUpdateFunctionList(new PuzzleMain.PuzzleDelegate(this.UpdateRegenBots), false);
	}
	
	/// <summary>
	/// Refill pass that returns a task running all the drop tweens, or null if nothing moved.
	/// Steps: mark every tile unmoved; fill null cells with empty tiles; pull the first gem found
	/// above each empty cell down into it; replace remaining empties with new gems spawned above
	/// the board; then drop moved gems row by row. Callers poll Running to know when the board has
	/// settled.
	/// </summary>
	private Task RegenerateBoard()
	{
		foreach (UnityEngine.GameObject go in this.gemArray)
		{
			if (!(go == null))
			{
				Tile t = go.GetComponent<Tile>();
				if (t)
				{
					t.Moved = false;
				}
			}
		}
		for (int i = 0; i <= this.gemArray.GetUpperBound(0); i++)
		{
			for (int j = 0; j <= this.gemArray.GetUpperBound(1); j++)
			{
				UnityEngine.GameObject gem = this.gemArray[i, j];
				if (gem == null)
				{
					UnityEngine.GameObject emptyGo = UnityEngine.Object.Instantiate(this._emptyGameobject, this.GetGemPosition(i, j), base.transform.rotation) as UnityEngine.GameObject;
					Tile t2 = emptyGo.GetComponent<Tile>();
					t2.X = i;
					t2.Y = j;
					this.gemArray[i, j] = emptyGo;
				}
			}
		}
		for (int i = 0; i <= this.gemArray.GetUpperBound(0); i++)
		{
			for (int j = 0; j <= this.gemArray.GetUpperBound(1); j++)
			{
				UnityEngine.GameObject gem = this.gemArray[i, j];
				if (!(gem == null))
				{
					Tile t = gem.GetComponent<Tile>();
					// The kBlocker check cannot fail once Type is kEmpty. It is the inner check on
					// the gem above that keeps blockers from falling.
					if (t != null && t.Type == Tile.TileType.kEmpty && t.Type != Tile.TileType.kBlocker)
					{
						for (int k = j + 1; k <= this.gemArray.GetUpperBound(1); k++)
						{
							Tile tt = this.gemArray[i, k].GetComponent<Tile>();
							if (tt.Type != Tile.TileType.kEmpty && tt.Type != Tile.TileType.kBlocker)
							{
								// A gem still tweening is not pulled down this pass. The empty
								// cell is marked not to be refilled, so a new gem does not take
								// the cell that gem will need.
								if (tt.InTransition)
								{
									t.ReplaceWithNewGem = false;
									break;
								}
								t.ReplaceWithNewGem = true;
								this.gemArray[i, j] = this.gemArray[i, k];
								this.gemArray[i, j].GetComponent<Tile>().SetIndices(i, j);
								this.gemArray[i, j].GetComponent<Tile>().Moved = true;
								// The empty tile moves up to the source cell, where the upward
								// scan meets it again as empty and fills it on a later j. It takes
								// the source cell's indices.
								this.gemArray[i, k] = gem;
								this.gemArray[i, k].GetComponent<Tile>().SetIndices(i, k);
								break;
							}
						}
					}
				}
			}
		}
		for (int i = 0; i < this.gemArray.GetLength(0); i++)
		{
			// Counts refills already made in this column, so new gems stack in spawn rows above
			// the board. With 8 rows and 3 refills, they spawn at rows 8, 9 and 10 and fall in
			// order.
			int noOfEmpty = 0;
			for (int j = 0; j < this.gemArray.GetLength(1); j++)
			{
				if (!(this.gemArray[i, j] == null))
				{
					if (this.gemArray[i, j].GetComponent<Tile>().Type == Tile.TileType.kEmpty && this.gemArray[i, j].GetComponent<Tile>().ReplaceWithNewGem)
					{
						UnityEngine.Object.Destroy(this.gemArray[i, j]);
						if (this.boardSource)
						{
							Transform newGem = this.boardSource.GetGemAtColumn(i);
							if (newGem)
							{
								Tile gemTile = newGem.gameObject.GetComponent<Tile>();
								if (gemTile)
								{
									gemTile.SetGemEnabled(true);
									gemTile.CreateEmptyGem = true;
									gemTile.SetIndices(i, j);
								}
								newGem.parent = this.gemHolder;
								newGem.localScale *= this.aspectRatio.AROffset;
								// Spawn position is above the top row, so GetGemPosition must be
								// able to resolve y indices beyond the grid height.
								newGem.position = this.GetGemPosition(i, this.gemArray.GetLength(1) + noOfEmpty);
								gemTile.SetGemEnabled(this.currentGemState);
								this.gemArray[i, j] = newGem.gameObject;
								if (gemTile.GetComponent<GemMovement>() == null)
								{
									gemTile.gameObject.AddComponent<GemMovement>();
								}
							}
							else
							{
								this.gemArray[i, j] = this.InstantiateRandomGem(this.GetGemPosition(i, this.gemArray.GetLength(1) + noOfEmpty), i, j);
							}
						}
						else
						{
							this.gemArray[i, j] = this.InstantiateRandomGem(this.GetGemPosition(i, this.gemArray.GetLength(1) + noOfEmpty), i, j);
						}
						this.gemArray[i, j].GetComponent<Tile>().Moved = true;
						noOfEmpty++;
					}
				}
			}
		}
		ParallelTasks multiTask = new ParallelTasks(this);
		// Each board row starts its drop 0.05 s after the row below, giving a bottom-up cascade.
		// Row 0 starts at once and row 4 starts after 0.2 s.
		float delayIncrement = 0.05f;
		float currentDelay = 0f;
		for (int k2 = 0; k2 <= this.gemArray.GetUpperBound(1); k2++)
		{
			for (int l = 0; l <= this.gemArray.GetUpperBound(0); l++)
			{
				if (!(this.gemArray[l, k2] == null))
				{
					Tile tile = this.gemArray[l, k2].GetComponent<Tile>();
					if (tile.Moved)
					{
						GemMovement gemMovement = tile.GetComponent<GemMovement>();
						// Gems already falling from an earlier regen keep their running movement
						// instead of getting a second one.
						if (!gemMovement.IsDropping)
						{
							SeriesTasks tasks = new SeriesTasks(this);
							tasks.addTask(this.delayFlow(currentDelay));
							tasks.addTask(gemMovement.generateTask(this.GetGemPosition(l, k2)));
							multiTask.addTask(tasks);
						}
					}
				}
			}
			currentDelay += delayIncrement;
		}
		if (multiTask.taskCnt > 0)
		{
			multiTask.Start();
			return multiTask;
		}
		return null;
	}
	
	private IEnumerator delayFlow(float delay)
	{
		if (delay == 0f)
		{
			yield break;
		}
		float time = 0f;
		while (time < delay)
		{
			time += Time.deltaTime;
			yield return null;
		}
		yield break;
	}
	
	/// <summary>
	/// Older tween-based refill with the same steps as RegenerateBoard, except that new gems all
	/// spawn one row above the board and every moved gem drops in 0.4 s. Returns the last tweener
	/// created, or null if nothing moved.
	/// </summary>
	private Tweener RegenBoard()
	{
		Tweener lastTweener = null;
		foreach (UnityEngine.GameObject go in this.gemArray)
		{
			if (!(go == null))
			{
				Tile t = go.GetComponent<Tile>();
				if (t)
				{
					t.Moved = false;
				}
			}
		}
		for (int i = 0; i <= this.gemArray.GetUpperBound(0); i++)
		{
			for (int j = 0; j <= this.gemArray.GetUpperBound(1); j++)
			{
				UnityEngine.GameObject gem = this.gemArray[i, j];
				if (gem == null)
				{
					UnityEngine.GameObject emptyGo = UnityEngine.Object.Instantiate(this._emptyGameobject, this.GetGemPosition(i, j), base.transform.rotation) as UnityEngine.GameObject;
					Tile t2 = emptyGo.GetComponent<Tile>();
					t2.X = i;
					t2.Y = j;
					this.gemArray[i, j] = emptyGo;
				}
			}
		}
		for (int i = 0; i <= this.gemArray.GetUpperBound(0); i++)
		{
			for (int j = 0; j <= this.gemArray.GetUpperBound(1); j++)
			{
				UnityEngine.GameObject gem = this.gemArray[i, j];
				if (!(gem == null))
				{
					Tile t = gem.GetComponent<Tile>();
					if (t != null && t.Type == Tile.TileType.kEmpty && t.Type != Tile.TileType.kBlocker)
					{
						for (int k = j + 1; k <= this.gemArray.GetUpperBound(1); k++)
						{
							Tile tt = this.gemArray[i, k].GetComponent<Tile>();
							if (tt.Type != Tile.TileType.kEmpty && tt.Type != Tile.TileType.kBlocker)
							{
								if (tt.InTransition)
								{
									t.ReplaceWithNewGem = false;
									break;
								}
								t.ReplaceWithNewGem = true;
								this.gemArray[i, j] = this.gemArray[i, k];
								this.gemArray[i, j].GetComponent<Tile>().SetIndices(i, j);
								this.gemArray[i, j].GetComponent<Tile>().Moved = true;
								this.gemArray[i, k] = gem;
								this.gemArray[i, k].GetComponent<Tile>().SetIndices(i, k);
								break;
							}
						}
					}
				}
			}
		}
		for (int i = 0; i < this.gemArray.GetLength(0); i++)
		{
			for (int j = 0; j < this.gemArray.GetLength(1); j++)
			{
				if (!(this.gemArray[i, j] == null))
				{
					if (this.gemArray[i, j].GetComponent<Tile>().Type == Tile.TileType.kEmpty && this.gemArray[i, j].GetComponent<Tile>().ReplaceWithNewGem)
					{
						UnityEngine.Object.Destroy(this.gemArray[i, j]);
						if (this.boardSource)
						{
							Transform newGem = this.boardSource.GetGemAtColumn(i);
							if (newGem)
							{
								Tile gemTile = newGem.gameObject.GetComponent<Tile>();
								if (gemTile)
								{
									gemTile.SetGemEnabled(true);
									gemTile.CreateEmptyGem = true;
									gemTile.SetIndices(i, j);
								}
								newGem.parent = this.gemHolder;
								newGem.localScale *= this.aspectRatio.AROffset;
								newGem.position = this.GetGemPosition(i, this.gemArray.GetLength(1));
								gemTile.SetGemEnabled(this.currentGemState);
								this.gemArray[i, j] = newGem.gameObject;
							}
							else
							{
								this.gemArray[i, j] = this.InstantiateRandomGem(this.GetGemPosition(i, this.gemArray.GetLength(1)), i, j);
							}
						}
						else
						{
							this.gemArray[i, j] = this.InstantiateRandomGem(this.GetGemPosition(i, this.gemArray.GetLength(1)), i, j);
						}
						this.gemArray[i, j].GetComponent<Tile>().Moved = true;
					}
				}
			}
		}
		for (int k2 = 0; k2 <= this.gemArray.GetUpperBound(0); k2++)
		{
			for (int l = 0; l <= this.gemArray.GetUpperBound(1); l++)
			{
				if (!(this.gemArray[k2, l] == null))
				{
					Tile tile = this.gemArray[k2, l].GetComponent<Tile>();
					if (tile.Moved)
					{
						TweenParms parms = new TweenParms().Prop("position", this.GetGemPosition(k2, l)).Ease(PuzzleConstants.Instance._gemDropEasing);
						lastTweener = (tile.GemTweener = HOTween.To(this.gemArray[k2, l].transform, 0.4f, parms));
					}
				}
			}
		}
		return lastTweener;
	}
	
	/// <summary>
	/// When the refill settles, the board is checked for cascades.
	/// </summary>
	private void UpdateRegenBots()
	{
		if (this._gemRegenTask != null && this._gemRegenTask.Running)
		{
			return;
		}
		this.RemoveFunctionFromUpdateFunctionList(new PuzzleMain.PuzzleDelegate(this.UpdateRegenBots));
		this.AddFunctionToTransitionFunctionList(new PuzzleMain.PuzzleDelegate(this.TransitionCheckForCombo), false);
	}
	
	private void UpdateWait()
	{
	}
	
	private void OnCompleteTweenDestroy(TweenEvent data)
	{
		if (data.parms != null)
		{
			UnityEngine.GameObject effect = (data.parms as object[])[0] as UnityEngine.GameObject;
			UnityEngine.Object.Destroy(effect, 0.075f);
		}
	}
	
	public void AddToAttackingBots(UnityEngine.GameObject obj, bool destroyObjectAfter = false)
	{
		base.StartCoroutine(this.AddToAttackingBotsCO(obj, destroyObjectAfter));
	}
	
	/// <summary>
	/// Bursts one gem: plays its colour sound and particle, waits GemBurstTime, then runs its
	/// special power unless ExtraActionDone is set. _animHoldCount stays raised for the whole
	/// burst, so WaitForTakeOffToFinish and UpdateBotsAttack wait for every burst, including chains
	/// triggered by powers. A gem already queued is ignored, which stops a stripe or bomb from
	/// bursting the same gem twice.
	/// </summary>
	private IEnumerator AddToAttackingBotsCO(UnityEngine.GameObject gem, bool destroyObjectAfter = false)
	{
		if (gem != null && !this._attackingBots.Contains(gem))
		{
			Tile t = (gem.GetComponent(typeof(Tile)) as Tile);
			// With destroyObjectAfter the gem is not added to _attackingBots, so
			// TransitionBotsAttack leaves its cell alone; the gem is destroyed here after the
			// burst instead.
			if (!destroyObjectAfter)
			{
				this._attackingBots.Add(gem);
			}
			// orbBurstSFX and the particle array are indexed by tile type, so the type's int value
			// must lie within both arrays.
			EvbeDor.Service.Get<SoundService>().PlayOnUpdate(this.orbBurstSFX[(int)t.Type]);
			UnityEngine.GameObject effect = UnityEngine.Object.Instantiate(BattlePrefabsManager.Instance._particleMatchEffect[(int)t.Type], gem.transform.position, gem.transform.rotation) as UnityEngine.GameObject;
			this._animHoldCount++;
			yield return new WaitForSeconds(PuzzleConstants.Instance.GemBurstTime);
			if (!t.ExtraActionDone)
			{
				this.DoTileExtraAction(gem);
			}
			yield return new WaitForFixedUpdate();
			this._animHoldCount--;
			if (destroyObjectAfter)
			{
				UnityEngine.Object.Destroy(gem);
			}
		}
		yield break;
	}
	
	/// <summary>
	/// Enemy turn. Counter updates may start damage over time; if any enemy is still taking it, the
	/// enemy phase waits in UpdateWaitForDots.
	/// </summary>
	private void TransitionEnemyAttack()
	{
		this.attackingEnemies.Clear();
		this.enemyAttackNormalSkillList.Clear();
		this.enemyAttackSpecialSkillList.Clear();
		bool hasUnfinishedUpdate = false;
		foreach (EnemyController ec in this.waveManager.CurrentWave)
		{
			if (ec && ec.IsAlive())
			{
				ec.UpdateCounters();
				hasUnfinishedUpdate |= ec.willReceiveMoreDamage;
			}
		}
		if (hasUnfinishedUpdate)
		{
			this.AddFunctionToUpdateFunctionList(new PuzzleMain.PuzzleDelegate(this.UpdateWaitForDots), false);
		}
		else
		{
			this.AddFunctionToTransitionFunctionList(new PuzzleMain.PuzzleDelegate(this.TransitionPopEnemySpecialSkills), false);
		}
	}
	
	private void UpdateWaitForDots()
	{
		foreach (EnemyController ec in this.waveManager.CurrentWave)
		{
			if (ec && ec.IsAlive())
			{
				if (ec.willReceiveMoreDamage)
				{
					return;
				}
			}
		}
		this.RemoveFunctionFromUpdateFunctionList(new PuzzleMain.PuzzleDelegate(this.UpdateWaitForDots));
		this.AddFunctionToTransitionFunctionList(new PuzzleMain.PuzzleDelegate(this.TransitionPopEnemySpecialSkills), false);
	}
	
	/// <summary>
	/// Locks the board, then runs one queued special skill per call; that skill is expected to call
	/// back here. When none remain, the normal skills and attacks run. A dead player drops all
	/// queued enemy skills.
	/// </summary>
	public void TransitionPopEnemySpecialSkills()
	{
		this.PlaceInterruptState();
		if (this.player.GetCurrentHP() <= 0)
		{
			this.enemyAttackSpecialSkillList.Clear();
			this.enemyAttackNormalSkillList.Clear();
		}
		if (this.enemyAttackSpecialSkillList.Count > 0)
		{
			this.enemyAttackSpecialSkillList[0].StartSkill();
			this.enemyAttackSpecialSkillList.RemoveAt(0);
		}
		else
		{
			this.UpdateEnemySpecialSkills();
		}
	}
	
	/// <summary>
	/// Normal skills start 0.5 s apart. Attack polling begins one interval after the last skill:
	/// 1.5 s for two skills.
	/// </summary>
	private void UpdateEnemySpecialSkills()
	{
		bool foundOneSkill = false;
		float currDelay = 0f;
		float delayIncrement = 0.5f;
		foreach (SkillEnemyBase esk in this.enemyAttackNormalSkillList)
		{
			if (esk.Controller && esk.Controller.IsAlive())
			{
				base.StartCoroutine(this.StartSkillWithDelay(esk, currDelay));
				currDelay += delayIncrement;
				foundOneSkill = true;
			}
		}
		foreach (EnemyController ec in this.waveManager.CurrentWave)
		{
			if (ec && ec.IsAlive())
			{
				this.attackingEnemies.Add(ec);
			}
		}
		if (!foundOneSkill)
		{
			this.AddFunctionToUpdateFunctionList(new PuzzleMain.PuzzleDelegate(this.UpdateEnemyAttack), false);
		}
		else
		{
			base.StartCoroutine(this.DelayedAddFunctionToUpdateFunctionList(new PuzzleMain.PuzzleDelegate(this.UpdateEnemyAttack), currDelay + delayIncrement, false));
		}
	}
	
	private IEnumerator StartSkillWithDelay(SkillEnemyBase sk, float delay)
	{
		yield return new WaitForSeconds(delay);
		sk.StartSkill();
		yield break;
	}
	
	/// <summary>
	/// Waits until no enemy in this attack is animating, then checks for defeat 0.5 s later.
	/// </summary>
	private void UpdateEnemyAttack()
	{
		foreach (EnemyController ec in this.attackingEnemies)
		{
			if (ec.IsAttacking())
			{
				return;
			}
		}
		this.RemoveFunctionFromUpdateFunctionList(new PuzzleMain.PuzzleDelegate(this.UpdateEnemyAttack));
		base.StartCoroutine(this.DelayedAddFunctionToTranstitionFunctionList(new PuzzleMain.PuzzleDelegate(this.TransitionCheckLoseState), 0.5f, false));
	}
	
	/// <summary>
	/// Returns null for types outside the trail array.
	/// </summary>
	private UnityEngine.GameObject AttachTail(UnityEngine.GameObject gem)
	{
		int index = (int)(gem.GetComponent(typeof(Tile)) as Tile)._tileType;
		if (index < 0 || index > BattlePrefabsManager.Instance._particleFlyTrail.GetUpperBound(0))
		{
			D.Log("invalid index: " + index, false);
			return null;
		}
		UnityEngine.GameObject effect = UnityEngine.Object.Instantiate(BattlePrefabsManager.Instance._particleFlyTrail[index], gem.transform.position, base.transform.rotation) as UnityEngine.GameObject;
		return effect;
	}
	
	/// <summary>
	/// Rerolls every plain, non-blocker gem without immediate matches. If the hint finds no
	/// possible move, the new gems are not destroyed but replaced by another reset; the old gems
	/// are destroyed. Otherwise each old gem pops out while its replacement pops in, and the last
	/// sequence cleans up and closes the popup.
	/// </summary>
	public void ResetBoard(bool showPopup)
	{
		if (showPopup)
		{
			this.ToggleReshufflePopup();
		}
		UnityEngine.GameObject[,] cells = this.BoardGems;
		List<UnityEngine.GameObject> gemsToReset = new List<UnityEngine.GameObject>();
		for (int i = 0; i <= cells.GetUpperBound(0); i++)
		{
			for (int j = 0; j <= cells.GetUpperBound(1); j++)
			{
				Tile currTile = cells[i, j].GetComponent<Tile>();
				if (currTile.Type != Tile.TileType.kBlocker && currTile.Power == Tile.TilePower.kEmpty)
				{
					gemsToReset.Add(cells[i, j]);
				}
			}
		}
		List<UnityEngine.GameObject> newGems = new List<UnityEngine.GameObject>();
		foreach (UnityEngine.GameObject go in gemsToReset)
		{
			Tile tile = go.GetComponent<Tile>();
			int xIndices = tile.X;
			int yIndices = tile.Y;
			UnityEngine.GameObject newGem = this.InstantiateRandomGemNoCombo(this.GetGemPosition(xIndices, yIndices), xIndices, yIndices);
			newGems.Add(newGem);
			this.gemArray[xIndices, yIndices] = newGem;
		}
		if (this._puzzleHint != null && this._puzzleHint.enabled)
		{
			this._puzzleHint.FindPotentialMatchGroups();
			if (!this._puzzleHint.DoMatchesExist())
			{
				while (gemsToReset.Count > 0)
				{
					UnityEngine.GameObject temp = gemsToReset[gemsToReset.Count - 1];
					gemsToReset.Remove(temp);
					UnityEngine.Object.Destroy(temp);
				}
				newGems.Clear();
				this.ResetBoard(false);
				return;
			}
			this._puzzleHint.TimerEnabled = false;
		}
		if (gemsToReset.Count != newGems.Count)
		{
			D.Warn("Number of Gems to be reset and the number of generated replacement Gems are not equal", false);
		}
		for (int k = 0; k < gemsToReset.Count; k++)
		{
			Sequence mySeq = new Sequence();
			mySeq.Append(HOTween.To(gemsToReset[k].transform, 0.3f, new TweenParms().Prop("localScale", gemsToReset[k].transform.localScale * 1.25f)));
			mySeq.Append(HOTween.To(gemsToReset[k].transform, 0.3f, new TweenParms().Prop("localScale", gemsToReset[k].transform.localScale * 0.01f)));
			mySeq.Append(HOTween.To(newGems[k].transform, 0.3f, new TweenParms().Prop("localScale", newGems[k].transform.localScale * 1.25f)));
			mySeq.Append(HOTween.To(newGems[k].transform, 0.3f, new TweenParms().Prop("localScale", newGems[k].transform.localScale)));
			// Replacements start nearly invisible; the tweens already captured their full scale as
			// the end value.
			newGems[k].transform.localScale *= 0.01f;
			if (k == gemsToReset.Count - 1)
			{
				mySeq.AppendCallback(new TweenDelegate.TweenCallbackWParms(this.onResetBoardAnimationEnd), new object[]
				{
					gemsToReset
				});
			}
			mySeq.Play();
		}
	}
	
	/// <summary>
	/// Destroys the replaced gems once the animation ends and closes the reshuffle popup opened at
	/// the start.
	/// </summary>
	private void onResetBoardAnimationEnd(TweenEvent tweenEventParam)
	{
		List<UnityEngine.GameObject> gemsToReset = (tweenEventParam.parms as object[])[0] as List<UnityEngine.GameObject>;
		while (gemsToReset.Count > 0)
		{
			UnityEngine.GameObject temp = gemsToReset[gemsToReset.Count - 1];
			gemsToReset.Remove(temp);
			UnityEngine.Object.Destroy(temp);
		}
		if (this._puzzleHint != null && this._puzzleHint.enabled)
		{
			this._puzzleHint.TimerEnabled = true;
		}
		this.ToggleReshufflePopup();
	}
	
	private void SetTarget(UnityEngine.GameObject target)
	{
		if (this._crossHair == null)
		{
			this._crossHair = (UnityEngine.Object.Instantiate(this._crossHairAsset, Vector3.zero, base.transform.rotation) as UnityEngine.GameObject);
		}
		if (target)
		{
			this._enemyTarget = target;
			this._crossHair.transform.position = target.transform.position;
		}
	}
	
	private UnityEngine.GameObject GetTarget()
	{
		UnityEngine.GameObject target = null;
		target = this._targetManager.GetNextTarget();
		if (target == null)
		{
			foreach (EnemyController ec in this.waveManager.CurrentWave)
			{
				if (ec == null)
				{
				}
				else
				{
					if (!ec.gameObject.activeInHierarchy)
					{
						continue;
					}
					if (ec.IsAlive())
					{
						target = ec.gameObject;
						break;
					}
				}
			}
		}
		return target;
	}
	
	private IEnumerator DelayedSoundPlay(float delay, AudioClip sfx)
	{
		yield return new WaitForSeconds(delay);
		yield break;
	}
	
	private string[] orbBurstSFX = new string[]
	{
		"SFX_GEM_RED_BURST",
		"SFX_GEM_BLUE_BURST",
		"SFX_GEM_GREEN_BURST",
		"SFX_GEM_YELLOW_BURST",
		"SFX_GEM_PURPLE_BURST",
		"SFX_GEM_HEALING_BURST",
		"SFX_GEM_RED_BURST",
		"SFX_GEM_RED_BURST",
		"SFX_GEM_RED_BURST",
		"SFX_GEM_RED_BURST"
	};
	
	public void ConvertToSpecialGem(Tile.TilePower power, int indexX, int indexY)
	{
		Tile tile = (this.gemArray[indexX, indexY].GetComponent(typeof(Tile)) as Tile);
		UnityEngine.GameObject specialGem = null;
		if (power == Tile.TilePower.kHyper)
		{
			specialGem = this.InstantiateNewGem(tile.transform.position, tile._x, tile._y, Tile.TileType.kHyper, Tile.TilePower.kHyper);
		}
		else
		{
			specialGem = this.InstantiateNewGem(tile.transform.position, tile._x, tile._y, tile._tileType, power);
		}
		this.gemArray[tile._x, tile._y] = specialGem;
		UnityEngine.Object.Destroy(tile.gameObject);
	}
	
	private void ConvertSelectedToHyperGem()
	{
		if (this.selectedGemA == null)
		{
			return;
		}
		Tile t = (this.selectedGemA.GetComponent(typeof(Tile)) as Tile);
		UnityEngine.GameObject newTile = this.InstantiateNewGem(this.selectedGemA.transform.position, t._x, t._y, Tile.TileType.kHyper, Tile.TilePower.kHyper);
		this.gemArray[t._x, t._y] = newTile;
		UnityEngine.Object.Destroy(this.selectedGemA);
		this.selectedGemA = null;
		if (this._currentIndicator)
		{
			UnityEngine.Object.Destroy(this._currentIndicator);
		}
	}
	
	private void ConvertSelectedToHorizontal()
	{
		if (this.selectedGemA == null)
		{
			return;
		}
		Tile t = (this.selectedGemA.GetComponent(typeof(Tile)) as Tile);
		UnityEngine.GameObject newTile = this.InstantiateNewGem(new Vector3(this.selectedGemA.transform.position.x, this.selectedGemA.transform.position.y, 0f), t._x, t._y, t._tileType, Tile.TilePower.kHorizontal);
		this.gemArray[t._x, t._y] = newTile;
		UnityEngine.Object.Destroy(this.selectedGemA);
		this.selectedGemA = null;
		if (this._currentIndicator)
		{
			UnityEngine.Object.Destroy(this._currentIndicator);
		}
	}
	
	private void ConvertSelectedToVertical()
	{
		if (this.selectedGemA == null)
		{
			return;
		}
		Tile t = (this.selectedGemA.GetComponent(typeof(Tile)) as Tile);
		UnityEngine.GameObject newTile = this.InstantiateNewGem(new Vector3(this.selectedGemA.transform.position.x, this.selectedGemA.transform.position.y, 0f), t._x, t._y, t._tileType, Tile.TilePower.kVertical);
		this.gemArray[t._x, t._y] = newTile;
		UnityEngine.Object.Destroy(this.selectedGemA);
		this.selectedGemA = null;
		if (this._currentIndicator)
		{
			UnityEngine.Object.Destroy(this._currentIndicator);
		}
	}
	
	private void ConvertSelectedToBlaster()
	{
		if (this.selectedGemA == null)
		{
			return;
		}
		Tile t = (this.selectedGemA.GetComponent(typeof(Tile)) as Tile);
		UnityEngine.GameObject newTile = this.InstantiateNewGem(new Vector3(this.selectedGemA.transform.position.x, this.selectedGemA.transform.position.y, 0f), t._x, t._y, t._tileType, Tile.TilePower.kBomb);
		this.gemArray[t._x, t._y] = newTile;
		UnityEngine.Object.Destroy(this.selectedGemA);
		this.selectedGemA = null;
		if (this._currentIndicator)
		{
			UnityEngine.Object.Destroy(this._currentIndicator);
		}
	}
	
	private void ConvertSelectedToBlocker()
	{
		if (this.selectedGemA == null)
		{
			return;
		}
		Tile t = (this.selectedGemA.GetComponent(typeof(Tile)) as Tile);
		UnityEngine.GameObject newTile = this.InstantiateNewGem(new Vector3(this.selectedGemA.transform.position.x, this.selectedGemA.transform.position.y, 0f), t._x, t._y, Tile.TileType.kBlocker, Tile.TilePower.kEmpty);
		this.gemArray[t._x, t._y] = newTile;
		UnityEngine.Object.Destroy(this.selectedGemA);
		this.selectedGemA = null;
		if (this._currentIndicator)
		{
			UnityEngine.Object.Destroy(this._currentIndicator);
		}
	}
	
	/// <summary>
	/// True when both gems carry a power.
	/// </summary>
	private bool IsSpecialGemsCombined(ref UnityEngine.GameObject baseObj, ref UnityEngine.GameObject targetObj)
	{
		Tile t1 = (baseObj.GetComponent(typeof(Tile)) as Tile);
		if (t1._power == Tile.TilePower.kEmpty)
		{
			return false;
		}
		Tile t2 = (targetObj.GetComponent(typeof(Tile)) as Tile);
		if (t2._power == Tile.TilePower.kEmpty)
		{
			return false;
		}
		return true;
	}
	
	/// <summary>
	/// Ends the player's combo for the turn, records the best combo, clears dead enemies (reviving
	/// ones revive), then goes to loot if the wave is over or else to the enemy turn.
	/// </summary>
	private void TransitionCheckWin()
	{
		this._comboCounter.ResetCounter();
		if (this.combosThisTurn > this.highestComboAchieved)
		{
			this.highestComboAchieved = this.combosThisTurn;
		}
		this.combosThisTurn = 0;
		this.ClearDeadEnemies();
		if (this.waveManager.AreAllEnemiesDead())
		{
			if (this._skillManager.IsActivatingSkill() || this.IsActivatingSkill)
			{
				this.IsActivatingSkill = false;
			}
			this.AddFunctionToTransitionFunctionList(new PuzzleMain.PuzzleDelegate(this.TransitionFlyLootToHUD), false);
		}
		else
		{
			this.AddFunctionToTransitionFunctionList(new PuzzleMain.PuzzleDelegate(this.TransitionEnemyAttack), false);
			if (this._skillManager.IsActivatingSkill() || this.IsActivatingSkill)
			{
				this.IsActivatingSkill = false;
			}
		}
	}
	
	private void ClearDeadEnemies()
	{
		foreach (EnemyController ec in this.waveManager.CurrentWave)
		{
			if (!ec.gameObject.activeInHierarchy)
			{
			}
			else
			{
				if (ec.IsDead())
				{
					if (!ec.WillRevive())
					{
						ec.TransitionOut();
					}
					else
					{
						ec.PerformRevive();
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Starts a wave. The board is built once, on first entry, as a queued transition. Enemies are
	/// parented to the placement layout chosen by enemy count; layout index is count minus one,
	/// with child slots named "1", "2", and so on. They stay inactive until ShowWaveInfo brings
	/// them in.
	/// </summary>
	private void TransitionWaveStart()
	{
		BattleAchievementTracker.Instance.ResetWaveCounters();
		if (!this.boardInitialized)
		{
			this.AddFunctionToTransitionFunctionList(new PuzzleMain.PuzzleDelegate(this.InitBoard), false);
		}
		if (!this.activeSkillInitialized)
		{
			this.battleManager.InitializeActiveSkills();
			this.activeSkillInitialized = true;
		}
		this.waveManager.GetNextWave();
		int waveCount = this.waveManager.CurrentWave.Count - 1;
		for (int i = 0; i < this.waveManager.CurrentWave.Count; i++)
		{
			this.waveManager.CurrentWave[i].transform.parent = this._enemyPlacement[waveCount].transform.Find((i + 1).ToString()).transform;
			this.waveManager.CurrentWave[i].transform.localPosition = Vector3.zero;
			this.waveManager.CurrentWave[i].transform.localScale = Vector3.one;
			this.waveManager.CurrentWave[i].gameObject.SetActive(false);
		}
		if (this.waveManager.CurrentWaveId == this.waveManager.TotalWaves)
		{
			Transform tmpBossMsg = this._waveLabel.transform.parent.Find("Boss_message");
			if (tmpBossMsg != null)
			{
				this.bossMessage = tmpBossMsg.gameObject;
				this.bossMessage.SetActive(true);
			}
			this.StartTask(this.BossSoundFlow());
		}
		else
		{
			string strLabel = string.Format(Text.Get("BATTLE_WAVE"), this.waveManager.CurrentWaveId, this.waveManager.TotalWaves);
			this._waveLabel.GetComponent<UILabel>().text = strLabel;
			this._waveLabel.gameObject.SetActive(true);
		}
		this.bgController.StartMoving(this.firstStart);
		this.firstStart = false;
		base.StartCoroutine(this.ShowWaveInfo());
		// Progress analytics fire only for players who have left the first tutorial, have not
		// finished the tutorial service, and are on level nodes below 6.
		if (GameUtility.GetGamePlayer() != null && !EvbeDor.Service.Get<TutorialService>().TutorialComplete && GameUtility.GetGamePlayer().tutorialStep != 0 && this.battleData.GetLevelStats().NodeId < 6)
		{
			switch (this.battleData.GetLevelStats().NodeId)
			{
			case 1:
				switch (this.waveManager.CurrentWaveId)
				{
				case 2:
					AnalyticsManager.trackFirstTimeUserQuestExperience(21, "level_1_start_wave_2");
					break;
				case 3:
					AnalyticsManager.trackFirstTimeUserQuestExperience(22, "level_1_start_boss_battle");
					break;
				}
				break;
			case 2:
				switch (this.waveManager.CurrentWaveId)
				{
				case 2:
					AnalyticsManager.trackFirstTimeUserQuestExperience(29, "level_2_start_wave_2");
					break;
				case 3:
					AnalyticsManager.trackFirstTimeUserQuestExperience(30, "level_2_start_boss_battle");
					break;
				}
				break;
			case 3:
				switch (this.waveManager.CurrentWaveId)
				{
				case 2:
					AnalyticsManager.trackFirstTimeUserQuestExperience(37, "level_3_start_wave_2");
					break;
				case 3:
					AnalyticsManager.trackFirstTimeUserQuestExperience(38, "level_3_start_boss_battle");
					break;
				}
				break;
			case 4:
				switch (this.waveManager.CurrentWaveId)
				{
				case 2:
					AnalyticsManager.trackFirstTimeUserQuestExperience(45, "level_4_start_wave_2");
					break;
				case 3:
					AnalyticsManager.trackFirstTimeUserQuestExperience(48, "level_4_start_boss_battle");
					break;
				}
				break;
			case 5:
				switch (this.waveManager.CurrentWaveId)
				{
				case 2:
					AnalyticsManager.trackFirstTimeUserQuestExperience(55, "level_5_start_wave_2");
					break;
				case 3:
					AnalyticsManager.trackFirstTimeUserQuestExperience(56, "level_5_start_wave_3");
					break;
				case 4:
					AnalyticsManager.trackFirstTimeUserQuestExperience(57, "level_5_start_wave_4");
					break;
				case 5:
					AnalyticsManager.trackFirstTimeUserQuestExperience(58, "level_5_start_boss_battle");
					break;
				}
				break;
			}
		}
	}
	
	private IEnumerator BossSoundFlow()
	{
		string bossBGM = null;
		if (this.battleData != null && this.battleData.GetLevelStats() != null)
		{
			string normalBGM = this.battleData.GetLevelStats().GetNormalBattleSound();
			EvbeDor.Service.Get<SoundService>().Stop(normalBGM);
			bossBGM = this.battleData.GetLevelStats().GetBossBattleSound();
		}
		EvbeDor.Service.Get<SoundService>().Play("SFX_BOSS_WARNING-01", SoundOpt.IsBGM, string.Empty, true, 1f, 1f, 128, 0f, false);
		while (EvbeDor.Service.Get<SoundService>().isMusicPlaying("SFX_BOSS_WARNING-01"))
		{
			yield return null;
		}
		EvbeDor.Service.Get<SoundService>().PlayBossBattleBGM(bossBGM);
		yield break;
	}
	
	private void UpdateWaveStart()
	{
	}
	
	/// <summary>
	/// Holds the between-wave flag while the background scrolls, brings enemies in, applies
	/// start-of-wave heals and status effects, and saves wave progress. It then opens the player's
	/// turn. Heal over time is skipped on wave 1.
	/// </summary>
	private IEnumerator ShowWaveInfo()
	{
		this.m_isDoingTransitionBetweenBattle = true;
		this._skillManager.closeSkillComfirmationPopup();
		while (this.bgController.IsMoving())
		{
			yield return new WaitForFixedUpdate();
		}
		this._waveLabel.gameObject.SetActive(false);
		for (int waveIndex = 0; waveIndex < this.waveManager.CurrentWave.Count; waveIndex++)
		{
			this.waveManager.CurrentWave[waveIndex].EnemyTransitionIn();
		}
		yield return new WaitForFixedUpdate();
		if (this.bossMessage != null)
		{
			yield return new WaitForSeconds(1.75f);
			this.bossMessage.SetActive(false);
		}
		StatusEffectHealOnWaveStart[] effectList = this.player.GetComponents<StatusEffectHealOnWaveStart>();
		if (effectList.Length > 0)
		{
			int totalHealAmount = 0;
			foreach (StatusEffectHealOnWaveStart effect in effectList)
			{
				totalHealAmount += effect.GetHealValue();
			}
			this.player.ApplyHeal(totalHealAmount);
			yield return new WaitForSeconds(0.75f);
		}
		this.allEnemiesWillDie = false;
		List<PlayerCard> listPC = this.battleManager.PlayerCardsList;
		foreach (PlayerCard pc in listPC)
		{
			StatusEffectBase[] statusEffect = pc.GetComponents<StatusEffectBase>();
			StatusEffectBase[] array = statusEffect;
			for (int i = 0; i < array.Length; i++)
			{
				StatusEffectBase status = array[i];
				status.OnStartOfWave();
			}
		}
		StatusEffectBase[] statusEffect2 = base.GetComponents<StatusEffectBase>();
		foreach (StatusEffectBase status in statusEffect2)
		{
			status.OnStartOfWave();
		}
		if (this.waveManager.CurrentWaveId != 1)
		{
			this.AddFunctionToTransitionFunctionList(new PuzzleMain.PuzzleDelegate(this.TransitionHealOverTimeUpdate), false);
		}
		base.StartCoroutine(this.DelayForEnemySpawnAtStartOfWaveForEnemySkills());
		yield return new WaitForFixedUpdate();
		this.m_isDoingTransitionBetweenBattle = false;
		if (GameUtility.GetGamePlayer() != null && GameUtility.GetGamePlayer().tutorialStep != 0 && this.battleData != null)
		{
			// Saved wave index is zero-based: wave 3 stores 2.
			this.battleData.curr_wave = this.waveManager.CurrentWaveId - 1;
			this.battleData.hp_wave_start = this.player.GetCurrentHP();
			this.battleData.hp_max = this.player.GetMaxHP();
			GameUtility.GetGamePlayer().IsDirty = true;
		}
		this.StartNewTurn();
		yield break;
	}
	
	private void OnCompleteTweenChangeState(TweenEvent data)
	{
		if (data.parms != null)
		{
			this.NextState = (PuzzleMain.PuzzleState)((int)(data.parms as object[])[0]);
		}
	}
	
	/// <summary>
	/// Runs when a swap tween finishes. If either gem was destroyed during the tween, the survivor
	/// slides back to its cell. Otherwise the grid swap is committed and the result resolved: hyper
	/// combo, two-special combo, normal match, or no match, which swaps back on a first swap. The
	/// isFirstSwap flag separates a player move from the automatic swap-back.
	/// </summary>
	private void OnCompleteSwapAnimationDoComboCheck(TweenEvent data)
	{
		if (data.parms == null)
		{
			return;
		}
		// The checks against null here catch references the tween has cleared. The == checks below
		// use Unity's overloaded equality, which also treats destroyed objects as null.
		if ((data.parms as object[])[0] == null)
		{
			return;
		}
		if ((data.parms as object[])[1] == null)
		{
			return;
		}
		UnityEngine.GameObject gemObjectA = (data.parms as object[])[0] as UnityEngine.GameObject;
		UnityEngine.GameObject gemObjectB = (data.parms as object[])[1] as UnityEngine.GameObject;
		if (gemObjectA == null && gemObjectB == null)
		{
			D.Log("Both gems got destroyed, failing swap", false);
			this.AddFunctionToUpdateFunctionList(new PuzzleMain.PuzzleDelegate(this.UpdatePuzzleWaitForMove), false);
			return;
		}
		if (gemObjectA == null && gemObjectB != null)
		{
			D.Log("GemA got destroyed, failing swap", false);
			this.RevertGemDueToFailedSwap(gemObjectB);
			return;
		}
		if (gemObjectB == null && gemObjectA != null)
		{
			D.Log("GemB got destroyed, failing swap", false);
			this.RevertGemDueToFailedSwap(gemObjectA);
			return;
		}
		bool isFirstSwap = (bool)(data.parms as object[])[2];
		Tile gemTileA = (gemObjectA.GetComponent(typeof(Tile)) as Tile);
		Tile gemTileB = (gemObjectB.GetComponent(typeof(Tile)) as Tile);
		gemTileA.InTransition = false;
		gemTileB.InTransition = false;
		// The grid must hold the swapped gems before any match search, since FindMatch reads
		// gemArray and not the on-screen positions.
		this.DoSwapTile(gemObjectA, gemObjectB);
		bool hasMatches = true;
		bool hyperGemTriggered = this.IsMatchingHyperTile(ref gemObjectA, ref gemObjectB);
		if (hyperGemTriggered)
		{
			BattleAchievementTracker.Instance.GemBurstHyper++;
			this._swappedGemA = gemObjectA;
			this._swappedGemB = gemObjectB;
			this.TransitionHyperBotAnimation();
			this.player.ChargeSkills();
		}
		else if (this.IsSpecialGemsCombined(ref gemObjectA, ref gemObjectB))
		{
			this._swappedGemA = gemObjectA;
			this._swappedGemB = gemObjectB;
			this.TransitionDualSpecialBotActivation();
			this.player.ChargeSkills();
		}
		else
		{
			hasMatches = false;
			List<PuzzleMain.MatchClass> Matches = this.FindMatch(this.gemArray);
			if (Matches.Count > 0)
			{
				// If matches exist but neither swapped gem is in them, the move only uncovered
				// matches elsewhere. The gems are animated back to where they were while those
				// matches still burst.
				bool swapNeedToBeUndoable = true;
				foreach (PuzzleMain.MatchClass mc in Matches)
				{
					if (mc.ContainsGameObject(gemObjectA) || mc.ContainsGameObject(gemObjectB))
					{
						swapNeedToBeUndoable = false;
						break;
					}
				}
				if (swapNeedToBeUndoable)
				{
					this.DoSwapMotionWithCheck(gemTileA, gemTileB, false);
				}
				// The hold count is reset before new bursts are queued, so stale counts from an
				// interrupted sequence cannot stall WaitForTakeOffToFinish.
				this._animHoldCount = 0;
				this.GenerateSpecialGems(Matches, gemObjectA, gemObjectB);
				foreach (PuzzleMain.MatchClass mc in Matches)
				{
					foreach (UnityEngine.GameObject go in mc.tileList)
					{
						this.AddToAttackingBots(go, false);
					}
					this.battleManager.RegisterMatch(mc.tileList, true, false);
					this._comboCounter.IncrementCounter();
					this.combosAchieved++;
					BattleAchievementTracker.Instance.ComboCount = this.combosAchieved;
					this.combosThisTurn++;
				}
				hasMatches = true;
				this.player.ChargeSkills();
				base.StartCoroutine(this.WaitForTakeOffToFinish());
			}
			else if (isFirstSwap)
			{
				this.DoSwapMotionWithCheck(gemTileA, gemTileB, false);
				if (this._puzzleHint != null && this._puzzleHint.enabled)
				{
					this._puzzleHint.TimerEnabled = true;
				}
			}
			this._swappedGemA = null;
			this._swappedGemB = null;
		}
		// Any successful move locks the board and counts as a turn for achievements. Input comes
		// back when the turn reaches TransitionPlayerProcEffects.
		if (hasMatches)
		{
			this.SetGemState(false);
			this.turnsTaken++;
			BattleAchievementTracker.Instance.MoveCount++;
			BattleAchievementTracker.Instance.MovesOnLastWave++;
			if (this.tutorialController && this.tutorialController.IsTutorialHasSequence())
			{
				this.tutorialController.HideTutorialPopup();
			}
		}
		else if (!isFirstSwap && gemTileA != null && gemTileB != null)
		{
			this.AddFunctionToUpdateFunctionList(new PuzzleMain.PuzzleDelegate(this.UpdatePuzzleWaitForMove), false);
		}
	}
	
	private void OnCompleteSwapAnimation(TweenEvent data)
	{
		if (data.parms != null)
		{
			UnityEngine.GameObject gemObjectA = (data.parms as object[])[0] as UnityEngine.GameObject;
			UnityEngine.GameObject gemObjectB = (data.parms as object[])[1] as UnityEngine.GameObject;
			Tile gemTileA = (gemObjectA.GetComponent(typeof(Tile)) as Tile);
			Tile gemTileB = (gemObjectB.GetComponent(typeof(Tile)) as Tile);
			gemTileA.InTransition = false;
			gemTileB.InTransition = false;
			this.DoSwapTile(gemObjectA, gemObjectB);
		}
	}
	
	private void OnCompleteTweenAddToUpdateFunction(TweenEvent data)
	{
		if (data.parms != null)
		{
			this.AddFunctionToTransitionFunctionList((data.parms as object[])[0] as PuzzleMain.PuzzleDelegate, false);
		}
	}
	
	private List<UnityEngine.GameObject> FindBombChild()
	{
		List<UnityEngine.GameObject> ret = new List<UnityEngine.GameObject>();
		foreach (UnityEngine.GameObject go in this.gemArray)
		{
			if (go != null)
			{
				if (go.GetComponent<Tile>().Power == Tile.TilePower.kBombChild || go.GetComponent<Tile>().Power == Tile.TilePower.kBombChildBigger)
				{
					ret.Add(go);
				}
			}
		}
		return ret;
	}
	
	private void TransitionPreAttackAnim()
	{
		this.characterMeshController.TriggerHappySmall();
		base.StartCoroutine(this.UpdateAPMultipliers());
	}
	
	private void UpdatePreAttackAnim()
	{
		while (this._animHoldCount > 0)
		{
			return;
		}
	}
	
	/// <summary>
	/// Player attack. AOE cards use their primary AP against every living enemy; others use primary
	/// plus secondary against the next target not already doomed. Status effects may change
	/// outgoing damage. TestDamage records expected damage, so later cards switch to another
	/// target. Staggered delays of 0.125 s order the hits.
	/// </summary>
	private void TransitionAttackAnim()
	{
		float delay = 0.25f;
		float prevDelay = 0f;
		float delayIncrement = 0.125f;
		this.attackingCards.Clear();
		foreach (EnemyController ec in this.waveManager.CurrentWave)
		{
			ec.ResetTestDamage();
		}
		foreach (PlayerCard pc in this.battleManager.PlayerCardsList)
		{
			if (pc.IsAttackingAll)
			{
				foreach (EnemyController ec in this.waveManager.CurrentWave)
				{
					if (ec == null)
					{
					}
					else
					{
						if (!ec.gameObject.activeInHierarchy)
						{
							continue;
						}
						if (!ec.IsAlive())
						{
							continue;
						}
						if (pc.PrimaryAP > 0)
						{
							int damage = pc.PrimaryAP;
							StatusEffectBase[] statusEffect = pc.gameObject.GetComponents<StatusEffectBase>();
							foreach (StatusEffectBase status in statusEffect)
							{
								damage = status.PreProcessOutGoingDamage(damage);
							}
							ec.TestDamage(damage, pc.Type);
						}
					}
				}
				if (pc.PrimaryAP > 0)
				{
					pc.AttackAOE(pc.PrimaryAP, this.waveManager.CurrentWave, this._AOEPoint.transform);
					this.attackingCards.Add(pc.gameObject);
				}
			}
			else
			{
				UnityEngine.GameObject target = this.GetNextProbablyAliveTarget();
				if (target != null)
				{
					int damage = pc.PrimaryAP + pc.SecondaryAP;
					if (damage > 0)
					{
						StatusEffectBase[] statusEffects = pc.gameObject.GetComponents<StatusEffectBase>();
						foreach (StatusEffectBase status in statusEffects)
						{
							int originalDamage = damage;
							damage = status.PreProcessOutGoingDamage(damage);
							if (originalDamage != damage)
							{
								pc._primaryAPLabel.SetValueWithJump = damage;
							}
						}
						EnemyController ec = target.GetComponent<EnemyController>();
						if (ec != null && ec.IsAlive())
						{
							ec.TestDamage(damage, pc.Type);
							pc.AttackNormal(damage, target, delay, prevDelay);
							this.attackingCards.Add(pc.gameObject);
							prevDelay += delayIncrement;
						}
					}
				}
			}
		}
		// True only if every enemy will be dead and none will revive. StartNewTurn then holds back
		// input, and play moves straight to the win check and loot.
		this.allEnemiesWillDie = true;
		foreach (EnemyController ec in this.waveManager.CurrentWave)
		{
			bool ecDead = false;
			if (!ec.WillRevive())
			{
				if (ec.IsDead() || ec.WillBeDead())
				{
					ecDead = true;
				}
			}
			this.allEnemiesWillDie &= ecDead;
		}
		this.AddFunctionToUpdateFunctionList(new PuzzleMain.PuzzleDelegate(this.UpdateAttackAnim), false);
	}
	
	private UnityEngine.GameObject GetTargetWithOffset(int offset)
	{
		UnityEngine.GameObject target = null;
		target = this._targetManager.GetTargetWithOffset(offset);
		return target;
	}
	
	/// <summary>
	/// Prefers the current target, then other targets by offset, then any living enemy not doomed.
	/// When all are doomed it returns the last enemy checked, or null if the wave is empty.
	/// </summary>
	public UnityEngine.GameObject GetNextProbablyAliveTarget()
	{
		UnityEngine.GameObject target = this.GetTarget();
		if (target != null && !target.GetComponent<EnemyController>().WillBeDead())
		{
			return target;
		}
		for (int i = 1; i < this._targetManager.TargetCount; i++)
		{
			target = this._targetManager.GetTargetWithOffset(i);
			if (!target.GetComponent<EnemyController>().WillBeDead())
			{
				return target;
			}
		}
		foreach (EnemyController ec in this.waveManager.CurrentWave)
		{
			target = ec.gameObject;
			if (!ec.WillBeDead() && ec.IsAlive())
			{
				return target;
			}
		}
		return target;
	}
	
	/// <summary>
	/// Waits for every card's attack and the enemy explosions, then applies heals and resets cards
	/// for the next turn before the win check.
	/// </summary>
	private void UpdateAttackAnim()
	{
		foreach (UnityEngine.GameObject pcGo in this.attackingCards)
		{
			PlayerCard pc = (pcGo.GetComponent(typeof(PlayerCard)) as PlayerCard);
			if (pc && pc.IsAttacking())
			{
				return;
			}
		}
		if (this.psManager && !this.psManager.IsEnemyExplosionsDone())
		{
			return;
		}
		this.battleManager.ApplyHeal(true);
		this.battleManager.ResetForNextTurn();
		this.RemoveFunctionFromUpdateFunctionList(new PuzzleMain.PuzzleDelegate(this.UpdateAttackAnim));
		this.AddFunctionToTransitionFunctionList(new PuzzleMain.PuzzleDelegate(this.TransitionCheckWin), false);
	}
	
	public void ClearDeadAfterSkillCast()
	{
		if (!this.waveManager.AreAllEnemiesDead())
		{
			this.ClearDeadEnemies();
		}
		else
		{
			this.AddFunctionToUpdateFunctionList(new PuzzleMain.PuzzleDelegate(this.UpdateAttackAnim), false);
		}
	}
	
	private IEnumerator UpdateAPMultipliers()
	{
		yield return new WaitForSeconds(0.5f);
		if (this.battleManager.GetComboMultiplier() > 1f)
		{
			this.battleManager.UpdateAPDueToComboCount();
			yield return new WaitForSeconds(0.5f);
		}
		this.AddFunctionToTransitionFunctionList(new PuzzleMain.PuzzleDelegate(this.TransitionAttackAnim), false);
		yield break;
	}
	
	private void TransitionPlayerSkill()
	{
	}
	
	private void UpdatePlayerSkill()
	{
		if (this._skillManager.CurrentState != SkillManager.SkillState.End)
		{
			return;
		}
		this.NextState = PuzzleMain.PuzzleState.PuzzleWaitForMove;
	}
	
	public UnityEngine.GameObject GetObjectUnderTouch()
	{
		UnityEngine.GameObject go = null;
		RaycastHit2D hit2D = Physics2D.Raycast(this.gemCamera.ScreenToWorldPoint(Input.mousePosition), Vector2.zero);
		if (hit2D.transform != null)
		{
			go = hit2D.transform.gameObject;
		}
		return go;
	}
	
	public void DestroyRow(Tile affectedTile)
	{
		List<UnityEngine.GameObject> affectedTiles = new List<UnityEngine.GameObject>();
		for (int k = 0; k <= this.gemArray.GetUpperBound(0); k++)
		{
			UnityEngine.GameObject matchee = this.gemArray[k, affectedTile._y];
			if (matchee.GetComponent<Tile>()._tileType != Tile.TileType.kEmpty)
			{
				this.AddToAttackingBots(matchee, false);
				affectedTiles.Add(matchee);
			}
		}
		this.battleManager.RegisterMatch(affectedTiles, false, false);
		base.StartCoroutine(this.WaitForTakeOffToFinish());
	}
	
	public void DestroyColumn(Tile affectedTile)
	{
		List<UnityEngine.GameObject> affectedTiles = new List<UnityEngine.GameObject>();
		for (int l = 0; l <= this.gemArray.GetUpperBound(1); l++)
		{
			UnityEngine.GameObject matchee = this.gemArray[affectedTile._x, l];
			if (matchee.GetComponent<Tile>()._tileType != Tile.TileType.kEmpty)
			{
				this.AddToAttackingBots(matchee, false);
				affectedTiles.Add(matchee);
			}
		}
		this.battleManager.RegisterMatch(affectedTiles, false, false);
		base.StartCoroutine(this.WaitForTakeOffToFinish());
	}
	
	public void ToggleIGM()
	{
		if (this.tutorialController && this.tutorialController.disableHud)
		{
			return;
		}
		bool isActive = !this._inGameMenu.activeSelf;
		this._inGameMenu.SetActive(isActive);
		PuzzleBlocker.Instance.SetBlockerActive(isActive);
		this.SetGemState(!isActive);
	}
	
	private void OnAndroidBackButton()
	{
		this.ToggleIGM();
	}
	
	public void ToggleReshufflePopup()
	{
		bool isActive = !this._reshufflePopup.activeSelf;
		this._reshufflePopup.SetActive(isActive);
		PuzzleBlocker.Instance.SetBlockerActive(isActive);
	}
	
	public void ToggleHeroSkillBlockerPopup()
	{
		this.ToggleHeroSkillBlockerPopup(null, null);
	}
	
	public void ToggleHeroSkillBlockerPopup(string header, string description)
	{
		bool isActive = !this._heroSkillBlockerPopup.activeSelf;
		this._heroSkillBlockerPopup.SetActive(isActive);
		this._heroSkillBlockerDesc1.text = header;
		this._heroSkillBlockerDesc2.text = description;
		PuzzleBlocker.Instance.SetBlockerActive(isActive);
		this.SetGemState(!isActive);
		if (this._heroSkillBlockerPopup.GetComponentInChildren<GeneralPopupOrganizer>())
		{
			this._heroSkillBlockerPopup.GetComponentInChildren<GeneralPopupOrganizer>().Organize();
		}
	}
	
	/// <summary>
	/// Confirms quitting. The back button is unbound while the popup is open and rebound at end of
	/// frame on cancel, so the same press does not reopen the menu.
	/// </summary>
	private void QuitScene(UnityEngine.GameObject objectClicked)
	{
		ADUtilServiceManager.onAndroidBackClicked -= new System.Action(this.OnAndroidBackButton);
		PopupService popupService = EvbeDor.Service.Get<PopupService>();
		string ok = Text.Get("BUTTON_OK");
		popupService.ShowGeneralPopup(Text.Get("POPUP_BATTLE_QUIT_CONFIRMATION_TITLE"), Text.Get("POPUP_BATTLE_QUIT_CONFIRMATION_DESCRIPTION"), ErrorType.OtherErrors, ok, delegate(object[] action)
		{
			EvbeDor.Service.Get<PopupService>().CloseTopestPopup(false);
			this.QuitScene(false);
		}, Text.Get("BUTTON_CANCEL"), delegate(object[] action)
		{
			EvbeDor.Service.Get<PopupService>().CloseTopestPopup(false);
			base.StartCoroutine(this.AddBackFunctionalityEndOfFrame());
		}, false, false);
	}
	
	private IEnumerator AddBackFunctionalityEndOfFrame()
	{
		yield return new WaitForEndOfFrame();
		ADUtilServiceManager.onAndroidBackClicked += new System.Action(this.OnAndroidBackButton);
		yield break;
	}
	
	public void QuitSceneLose()
	{
		this.QuitScene(false);
	}
	
	/// <summary>
	/// Runs once per scene; later calls return at once. It records analytics and finishes the
	/// battle by branch: event, normal win (tutorial or regular), normal loss, or no battle data.
	/// It then stops battle music and, after a win, plays the victory theme. HOTween.Kill stops
	/// every running tween, so no tween callback fires after quitting starts.
	/// </summary>
	public void QuitScene(bool didWon = true)
	{
		if (this.isQuitSceneCalled)
		{
			return;
		}
		this.isQuitSceneCalled = true;
		this.UnBindBack();
		if (GameUtility.GetGamePlayer() != null && GameUtility.GetGamePlayer().tutorialStep == 0)
		{
			AnalyticsManager.firstSwapTracked = false;
			AnalyticsManager.trackFirstTimeUserQuestExperience(13, "tutorial_mission_succeed");
		}
		HOTween.Kill();
		if (this.battleData != null)
		{
			AnalyticsManager.trackPlayTime(QuestStatus.isEvent, this.battleData.GetLevelStats(), didWon, this.playTimer);
			if (!didWon)
			{
				MLevelStats stats = this.battleData.GetLevelStats();
				List<Unit> selectedFormation = GameUtility.GetGamePlayer().GetSelectedFormation();
				// Progress ratio uses the saved zero-based wave minus one over the level's wave
				// count.
				AnalyticsManager.trackMissionFailed(QuestStatus.isEvent, stats, selectedFormation[0].unit_id, ((float)this.battleData.curr_wave - 1f) / (float)stats.MaxBattleWaveCount, true, 0u);
			}
			if (QuestStatus.isEvent)
			{
				this.battleData.EventCompleted(didWon, this.hud);
				if (!didWon)
				{
					if (this._inGameMenu.activeSelf)
					{
						this._inGameMenu.SetActive(false);
					}
					CyteraBridge.setMoPubKeywords(EvbeDor.Service.Get<QuestService>().GetLastPlayedLevel().NodeId, EvbeDor.Service.Get<QuestService>().GetLatestCompleteLevel().NodeId, PlayerPrefs.GetInt("PLAYER_AGE"), GameUtility.GetGamePlayer().paidUser);
					CyteraBridge.loadPostGameInterstitial();
					EvbeDor.Service.Get<SceneService>().EnterQuestScene();
				}
			}
			else
			{
				bool showPrologue = false;
				if (didWon)
				{
					if (GameUtility.GetGamePlayer().tutorialStep == 0)
					{
						GameUtility.GetGamePlayer().tutorialStep = 1;
						GameUtility.GetGamePlayer().IsDirty = true;
						showPrologue = true;
						this.battleData.TutorialBattleCompleted(this.combosAchieved, this.turnsTaken);
						this.StartTask(this.postPuzzlePrologueFlow());
					}
					else
					{
						BattleAchievementTracker.Instance.HPRatioOnEnd = this.player.GetHPPercentage();
						if (this.tutorialController)
						{
							// Tutorial progress is a bit set; finishing a tutorial node ORs its
							// bit in.
							GameUtility.GetGamePlayer().tutorialStep |= (int)this.tutorialController.currentNode;
							GameUtility.GetGamePlayer().IsDirty = true;
						}
						this.battleData.BattleCompleted(this.combosAchieved, this.turnsTaken);
					}
					if (!showPrologue)
					{
						this.ShowPostBattle();
					}
				}
				else
				{
					this.battleData.BattleDefeated();
					if (this._inGameMenu.activeSelf)
					{
						this._inGameMenu.SetActive(false);
					}
					CyteraBridge.setMoPubKeywords(EvbeDor.Service.Get<QuestService>().GetLastPlayedLevel().NodeId, EvbeDor.Service.Get<QuestService>().GetLatestCompleteLevel().NodeId, PlayerPrefs.GetInt("PLAYER_AGE"), GameUtility.GetGamePlayer().paidUser);
					CyteraBridge.loadPostGameInterstitial();
					EvbeDor.Service.Get<SceneService>().EnterQuestScene();
				}
			}
		}
		else if (GameUtility.GetGamePlayer() != null && GameUtility.GetGamePlayer().tutorialStep == 0)
		{
			GameUtility.GetGamePlayer().tutorialStep = 1;
			GameUtility.GetGamePlayer().IsDirty = true;
			GameUtility.GetGameStateManager().PostGameStateOnS3();
			this.StartTask(this.postPuzzlePrologueFlow());
		}
		else if (this.tutorialController && GameUtility.GetGamePlayer() != null)
		{
			GameUtility.GetGamePlayer().tutorialStep |= (int)this.tutorialController.currentNode;
			GameUtility.GetGamePlayer().IsDirty = true;
			GameUtility.GetGameStateManager().PostGameStateOnS3();
			EvbeDor.Service.Get<SceneService>().EnterQuestScene();
		}
		if (this.battleData != null && this.battleData.GetLevelStats() != null)
		{
			if (EvbeDor.Service.Get<SoundService>().isMusicPlaying(this.battleData.GetLevelStats().GetBossBattleSound()))
			{
				EvbeDor.Service.Get<SoundService>().Stop(this.battleData.GetLevelStats().GetBossBattleSound());
			}
			if (EvbeDor.Service.Get<SoundService>().isMusicPlaying(this.battleData.GetLevelStats().GetNormalBattleSound()))
			{
				EvbeDor.Service.Get<SoundService>().Stop(this.battleData.GetLevelStats().GetNormalBattleSound());
			}
		}
		this._skillManager.closeSkillComfirmationPopup();
		if (didWon)
		{
			EvbeDor.Service.Get<SoundService>().Play("BGM_VICTORY", SoundOpt.FadeIn | SoundOpt.FadeOut | SoundOpt.IsBGM, string.Empty, true, 1f, 1f, 128, 0f, false);
		}
		UnityEngine.Object.Destroy(this.bgController.gameObject, 1f);
	}
	
	/// <summary>
	/// Defeat check after the enemy turn. At zero HP it cancels pending card AP, locks the board,
	/// clears the event mission id and offers the retry popup. Otherwise start-of-turn effects run,
	/// the heal-over-time chain restarts, and the board is reshuffled when no moves remain.
	/// </summary>
	private void TransitionCheckLoseState()
	{
		if (this.player && this.player.GetCurrentHP() <= 0)
		{
			this.FizzleMatches();
			this.player.UpdateCounters();
			PuzzleBlocker.Instance.SetBlockerActive(true);
			this.SetGemState(false);
			this.interruptCombo = true;
			if (GameUtility.GetGamePlayer() != null)
			{
				// The mission id is cleared on defeat and put back from eventMissionId by
				// ShowContinue after a paid retry.
				GameUtility.GetGamePlayer().event_mission_id = 0u;
				GameUtility.GetGamePlayer().IsDirty = true;
			}
			if (this._retryPopup != null)
			{
				this.UnBindBack();
				this.StartTask(this.ShowRetry());
			}
		}
		else
		{
			List<PlayerCard> listPC = this.battleManager.PlayerCardsList;
			foreach (PlayerCard pc in listPC)
			{
				StatusEffectBase[] statusEffect = pc.GetComponents<StatusEffectBase>();
				StatusEffectBase[] array = statusEffect;
				for (int i = 0; i < array.Length; i++)
				{
					StatusEffectBase status = array[i];
					status.OnStartOfTurn();
				}
			}
			StatusEffectBase[] statusEffect2 = base.GetComponents<StatusEffectBase>();
			StatusEffectBase[] array2 = statusEffect2;
			for (int j = 0; j < array2.Length; j++)
			{
				StatusEffectBase status2 = array2[j];
				status2.OnStartOfTurn();
			}
			this.AddFunctionToTransitionFunctionList(new PuzzleMain.PuzzleDelegate(this.TransitionHealOverTimeUpdate), false);
			if (this._puzzleHint != null && this._puzzleHint.enabled)
			{
				this._puzzleHint.FindPotentialMatchGroups();
				if (this.waveManager.AreAllEnemiesDead())
				{
					this._puzzleHint.TimerEnabled = false;
				}
				else if (!this._puzzleHint.DoMatchesExist())
				{
					this.ResetBoard(true);
				}
			}
		}
	}
	
	private void TransitionVictory()
	{
		this._skillManager.closeSkillComfirmationPopup();
		base.StartCoroutine(this.DelayedQuitScene());
	}
	
	private IEnumerator DelayedQuitScene()
	{
		yield return new WaitForSeconds(0.75f);
		if (GameUtility.GetGamePlayer().tutorialStep == 0)
		{
			this.QuitScene(true);
		}
		else
		{
			this.QuitScene(true);
		}
		yield break;
	}
	
	/// <summary>
	/// Sums positive per-turn heals, passes them to the battle manager, then continues to proc
	/// effects. TransitionPlayerProcEffects ends by reopening input unless the in-game menu is
	/// open.
	/// </summary>
	private void TransitionHealOverTimeUpdate()
	{
		StatusEffectHealOverTime[] statusEffect = this.player.GetComponents<StatusEffectHealOverTime>();
		List<int> healValue = new List<int>();
		foreach (StatusEffectHealOverTime status in statusEffect)
		{
			int healAmount = status.GetHealValue();
			if (healAmount > 0)
			{
				healValue.Add(healAmount);
			}
		}
		if (healValue.Count > 0)
		{
			this.battleManager.UpdateHealValue(healValue);
		}
		this.AddFunctionToTransitionFunctionList(new PuzzleMain.PuzzleDelegate(this.TransitionPlayerProcEffects), false);
	}
	
	private void TransitionPlayerProcEffects()
	{
		List<PlayerCard> listPC = this.battleManager.PlayerCardsList;
		foreach (PlayerCard pc in listPC)
		{
			SkillBase[] skills = pc.GetComponents<SkillBase>();
			SkillBase[] array = skills;
			for (int i = 0; i < array.Length; i++)
			{
				SkillBase status = array[i];
				status.PlayProcEffects();
			}
		}
		this.player.UpdateCounters();
		this.UpdateCounters();
		if (!this._inGameMenu.activeSelf)
		{
			this.SetGemState(true);
			PuzzleBlocker.Instance.SetBlockerActive(false);
		}
		if (this.tutorialController)
		{
			this.tutorialController.IncrementTutorialStep(true);
			this.tutorialController.ShowTutorialPopup();
		}
		this.AddFunctionToUpdateFunctionList(new PuzzleMain.PuzzleDelegate(this.UpdatePuzzleWaitForMove), false);
	}
	
	private void UpdateCounters()
	{
		StatusEffectBase[] statusEffect = base.GetComponents<StatusEffectBase>();
		StatusEffectBase[] array = statusEffect;
		for (int i = 0; i < array.Length; i++)
		{
			StatusEffectBase status = array[i];
			status.UpdateCounters();
		}
	}
	
	private void UpdateCheckLoseState()
	{
	}
	
	public void OnLossAversionPressedNo()
	{
		ADUtilServiceManager.onAndroidBackClicked -= new System.Action(this.OnLossAversionPressedNo);
		this._lossAversionPopup.SetActive(false);
		this._retryPopup.SetActive(true);
	}
	
	public void OnLossAversionPressedQuit()
	{
		ADUtilServiceManager.onAndroidBackClicked -= new System.Action(this.OnLossAversionPressedNo);
		this.QuitScene(false);
	}
	
	/// <summary>
	/// Quitting with no loot collected ends the battle at once; otherwise the loss-aversion popup
	/// shows what would be lost.
	/// </summary>
	public void OnPressedRetryNo()
	{
		if (this.battleData != null && this.battleData.coins_gained < 1u && this.battleData.units_gained.Count < 1 && this.battleData.materials_gained.Count < 1)
		{
			this.QuitScene(false);
		}
		else
		{
			base.StartCoroutine(this.ShowLossAversion());
			this._retryPopup.SetActive(false);
		}
	}
	
	/// <summary>
	/// Paid retry: spends one premium currency and revives. Without currency the shop flow runs and
	/// calls this again on purchase. The failure and retry analytics below run on every call,
	/// including the one that only opens the shop.
	/// </summary>
	public void OnPressedRetryYes()
	{
		MLevelStats stats = this.battleData.GetLevelStats();
		if (GameUtility.GetGamePlayer().premium_currency > 0)
		{
			GameUtility.GetGamePlayer().DeductPremiumCurrency(1);
			AnalyticsManager.trackResourceSpending(TrackingConstants.SPEND_EVENT.RETRY_BATTLE, TrackingConstants.RESOURCE_TYPE.PREMIUM_CURRENCY, 1, "retry_battle", 1, QuestStatus.isEvent, stats);
			this.StartTask(this.ShowContinue());
		}
		else
		{
			EvbeDor.Service.Get<IAPService>().launchLocation = "battle";
			EvbeDor.Service.Get<ShopService>().onInsufficientDiamondsInBattle(1, delegate(object[] action)
			{
				this.OnPressedRetryYes();
			}, false, 0, true);
		}
		List<Unit> selectedFormation = GameUtility.GetGamePlayer().GetSelectedFormation();
		AnalyticsManager.trackMissionFailed(QuestStatus.isEvent, stats, selectedFormation[0].unit_id, ((float)this.battleData.curr_wave - 1f) / (float)stats.MaxBattleWaveCount, false, 0u);
		AnalyticsManager.trackMissionRetry(QuestStatus.isEvent, stats, selectedFormation[0].unit_id, (int)QuestStatus.m_currenthID);
	}
	
	public void OnPressedWinOk()
	{
		this._winPopup.SetActive(false);
		this.QuitScene(true);
	}
	
	private void ResetPlayerForRetry()
	{
		this.player.RevivePlayer();
		PuzzleBlocker.Instance.SetBlockerActive(false);
		this.SetGemState(true);
		this.interruptCombo = false;
		this.AddPuzzleWaitForMoveWithChecks();
		if (this._puzzleHint != null && this._puzzleHint.enabled)
		{
			this._puzzleHint.FindPotentialMatchGroups();
		}
	}
	
	public void DropGemsAfterSkillActivation()
	{
		base.StartCoroutine(this.WaitForTakeOffToFinish());
	}
	
	private void OnLevelWasLoaded(int level)
	{
		D.Log("Loaded " + level, false);
	}
	
	private void TransitionEntry()
	{
		base.StartCoroutine(this.SetStateWithDelayCO(PuzzleMain.PuzzleState.WaveStart, 1f));
	}
	
	private IEnumerator SomeDelay(float delay)
	{
		yield return new WaitForSeconds(delay);
		yield break;
	}
	
	/// <summary>
	/// Parks the state in WaitState until the delay ends.
	/// </summary>
	public void SetStateWithDelay(PuzzleMain.PuzzleState nextState, float delay)
	{
		this.NextState = PuzzleMain.PuzzleState.WaitState;
		base.StartCoroutine(this.SetStateWithDelayCO(nextState, delay));
	}
	
	private IEnumerator SetStateWithDelayCO(PuzzleMain.PuzzleState nextState, float delay)
	{
		yield return base.StartCoroutine(this.SomeDelay(delay));
		this.NextState = nextState;
		yield break;
	}
	
	/// <summary>
	/// Waits one frame so enemies that just spawned can queue skills, then clears normal skills and
	/// runs any queued special ones.
	/// </summary>
	private IEnumerator DelayForEnemySpawnAtStartOfWaveForEnemySkills()
	{
		yield return 0;
		this.EnemyAttackNormalSkillList.Clear();
		if (this.enemyAttackSpecialSkillList.Count > 0)
		{
			this.AddFunctionToTransitionFunctionList(new PuzzleMain.PuzzleDelegate(this.TransitionPopEnemySpecialSkills), false);
		}
		yield break;
	}
	
	/// <summary>
	/// Opens the player's turn unless the wave is already won. Tutorial sequences take over input
	/// and show their popup.
	/// </summary>
	private void StartNewTurn()
	{
		if (!this.allEnemiesWillDie)
		{
			this.AddFunctionToUpdateFunctionList(new PuzzleMain.PuzzleDelegate(this.UpdatePuzzleWaitForMove), false);
			this.SetGemState(true);
			if (this.tutorialController && this.tutorialController.IsTutorialHasSequence())
			{
				this.RemoveInput();
				this.tutorialController.ShowTutorialPopup();
			}
			if (this._puzzleHint != null && this._puzzleHint.enabled)
			{
				this._puzzleHint.FindPotentialMatchGroups();
				if (!this._puzzleHint.DoMatchesExist())
				{
					this.ResetBoard(true);
				}
			}
		}
	}
	
	/// <summary>
	/// Bursts the power of every gem of the trigger's colour, then waits 0.5 s before take-off so
	/// the effects can start.
	/// </summary>
	private void TransitionHyperPlusStripeActivation()
	{
		this.RemoveFunctionFromUpdateFunctionList(new PuzzleMain.PuzzleDelegate(this.TransitionHyperPlusStripeActivation));
		List<UnityEngine.GameObject> matchedTiles = new List<UnityEngine.GameObject>();
		foreach (UnityEngine.GameObject go in this.gemArray)
		{
			Tile tile = go.GetComponent<Tile>();
			if (this.tileTriggerForHyperStripe.IsSameColor(tile))
			{
				this.DoTileExtraAction(go);
				matchedTiles.Add(go);
			}
		}
		this.battleManager.RegisterMatch(matchedTiles, false, false);
		base.StartCoroutine(this.WaitForTakeOfWithDelay());
	}
	
	private IEnumerator WaitForTakeOfWithDelay()
	{
		yield return new WaitForSeconds(0.5f);
		base.StartCoroutine(this.WaitForTakeOffToFinish());
		yield break;
	}
	
	private void TransitionHyperPlusBombActivation1()
	{
		base.StartCoroutine(this.WaitForHyperPlusBombInitialActivation());
	}
	
	private IEnumerator WaitForHyperPlusBombInitialActivation()
	{
		while (this._animHoldCount > 0)
		{
			yield return null;
		}
		this.NextState = PuzzleMain.PuzzleState.HyperPlusBombActivationPart2;
		yield break;
	}
	
	private void TransitionHyperPlusBombActivation2()
	{
	}
	
	/// <summary>
	/// Returns all gems of the most numerous of the first six tile types, taking the lowest type on
	/// ties. Types at index 6 and above, such as hyper, are never chosen.
	/// </summary>
	private List<UnityEngine.GameObject> MostNumberOfGems()
	{
		int gemType = 6;
		List<UnityEngine.GameObject>[] gemLists = new List<UnityEngine.GameObject>[gemType];
		for (int i = 0; i < gemType; i++)
		{
			gemLists[i] = new List<UnityEngine.GameObject>();
		}
		foreach (UnityEngine.GameObject go in this.gemArray)
		{
			Tile tile = go.GetComponent<Tile>();
			if (tile && (int)tile.Type < gemType)
			{
				gemLists[(int)tile.Type].Add(go);
			}
		}
		List<UnityEngine.GameObject> target = gemLists[0];
		for (int j = 0; j < gemType; j++)
		{
			if (gemLists[j].Count > target.Count)
			{
				target = gemLists[j];
			}
		}
		return target;
	}
	
	public void ResetPuzzle()
	{
		this.waveManager.ResetWaveManager();
		this._playerHp = this._playerBaseHp;
		this.AddFunctionToTransitionFunctionList(new PuzzleMain.PuzzleDelegate(this.TransitionWaveStart), false);
	}
	
	private void LoseGemBehavior()
	{
	}
	
	/// <summary>
	/// Only adds the input poll when the turn is not doomed, interrupted or input-blocked.
	/// </summary>
	private void AddPuzzleWaitForMoveWithChecks()
	{
		if (!this.allEnemiesWillDie && !this.interruptCombo && !this.disableInputOnBoard)
		{
			this.AddFunctionToUpdateFunctionList(new PuzzleMain.PuzzleDelegate(this.UpdatePuzzleWaitForMove), false);
		}
	}
	
	private void FizzleMatches()
	{
		foreach (PlayerCard pc in this.battleManager.PlayerCardsList)
		{
			pc.Reset();
		}
	}
	
	private bool IsGettingSwap(UnityEngine.GameObject gem)
	{
		bool inSwap = false;
		foreach (PuzzleMain.SwapPair pair in this.swapPairList)
		{
			if (gem == pair.gemA || gem == pair.gemB)
			{
				inSwap = true;
				break;
			}
		}
		return inSwap;
	}
	
	/// <summary>
	/// Sets the enabled state for every gem and stores it, so gems created later use the same
	/// state.
	/// </summary>
	public void SetGemState(bool isEnabled)
	{
		this.currentGemState = isEnabled;
		UnityEngine.GameObject[,] tmpGemArray = this.gemArray;
		int Length = tmpGemArray.GetLength(0);
		int Length2 = tmpGemArray.GetLength(1);
		for (int i = 0; i < Length; i++)
		{
			for (int j = 0; j < Length2; j++)
			{
				UnityEngine.GameObject gem = tmpGemArray[i, j];
				if (!(gem == null))
				{
					Tile tile = gem.GetComponent<Tile>();
					if (tile)
					{
						tile.SetGemEnabled(isEnabled);
					}
				}
			}
		}
	}
	
	public int GetCurrentlyRunningUpdateFunctions()
	{
		return this.updateFunctionList.Count;
	}
	
	/// <summary>
	/// Stops move input until LiftInterruptState. AddPuzzleWaitForMoveWithChecks re-enables input
	/// only when no doom, interrupt or input block is active.
	/// </summary>
	public void PlaceInterruptState()
	{
		this.interruptCombo = true;
		this.RemoveFunctionFromUpdateFunctionList(new PuzzleMain.PuzzleDelegate(this.UpdatePuzzleWaitForMove));
		this.SetGemState(false);
	}
	
	public void LiftInterruptState()
	{
		this.interruptCombo = false;
		this.SetGemState(true);
		this.AddPuzzleWaitForMoveWithChecks();
	}
	
	/// <summary>
	/// Clears the whole row except empties, bomb children and gems reserved as hyper targets, so
	/// they burst on their own passes. StripeActivation gets the row's end cells for the visual
	/// sweep.
	/// </summary>
	private void GetAffectedTilesForStripedHorizontal(Tile powerGem, List<UnityEngine.GameObject> affectedTiles)
	{
		int affectedY = powerGem.Y;
		for (int k = 0; k <= this.gemArray.GetUpperBound(0); k++)
		{
			UnityEngine.GameObject matchee = this.gemArray[k, affectedY];
			if (!this.hyperGemTargets.Contains(matchee))
			{
				Tile t = matchee.GetComponent<Tile>();
				if (t.Type != Tile.TileType.kEmpty && t.Power != Tile.TilePower.kBombChild && t.Power != Tile.TilePower.kBombChildBigger)
				{
					this.AddToAttackingBots(matchee, false);
					affectedTiles.Add(matchee);
				}
			}
		}
		this.battleManager.RegisterMatch(affectedTiles, false, false);
		UnityEngine.GameObject stripEffect = UnityEngine.Object.Instantiate(this._stripeActivationPrefab, powerGem.transform.position, powerGem.transform.rotation) as UnityEngine.GameObject;
		stripEffect.GetComponent<StripeActivation>().Init(this.gemArray[0, powerGem.Y], this.gemArray[this.gemArray.GetUpperBound(0), affectedY], null, null);
	}
	
	private void GetAffectedTilesForStripedVertical(Tile powerGem, List<UnityEngine.GameObject> affectedTiles)
	{
		int affectedX = powerGem.X;
		for (int k = 0; k <= this.gemArray.GetUpperBound(1); k++)
		{
			UnityEngine.GameObject matchee = this.gemArray[affectedX, k];
			Tile t = matchee.GetComponent<Tile>();
			if (!this.hyperGemTargets.Contains(matchee))
			{
				if (t.Type != Tile.TileType.kEmpty && t.Power != Tile.TilePower.kBombChild && t.Power != Tile.TilePower.kBombChildBigger)
				{
					this.AddToAttackingBots(matchee, false);
					affectedTiles.Add(matchee);
				}
			}
		}
		this.battleManager.RegisterMatch(affectedTiles, false, false);
		UnityEngine.GameObject stripEffect = UnityEngine.Object.Instantiate(this._stripeActivationPrefab, powerGem.transform.position, powerGem.transform.rotation) as UnityEngine.GameObject;
		stripEffect.GetComponent<StripeActivation>().Init(null, null, this.gemArray[affectedX, this.gemArray.GetUpperBound(1)], this.gemArray[affectedX, 0]);
	}
	
	/// <summary>
	/// Bomb: bursts the 3x3 around the gem except itself and children, then leaves a bomb child in
	/// its cell. CreateEmptyGem is cleared so the burst of the bomb does not overwrite the child.
	/// The child fires on a later combo pass.
	/// </summary>
	private void GetAffectedTilesForBomb(Tile powerGem, List<UnityEngine.GameObject> affectedTiles)
	{
		for (int k = 0; k <= this.gemArray.GetUpperBound(0); k++)
		{
			if (k >= powerGem.X - 1 && k <= powerGem.X + 1)
			{
				for (int l = 0; l <= this.gemArray.GetUpperBound(1); l++)
				{
					if (l >= powerGem.Y - 1 && l <= powerGem.Y + 1)
					{
						UnityEngine.GameObject matchee = this.gemArray[k, l];
						Tile t = matchee.GetComponent<Tile>();
						if (t.Type != Tile.TileType.kEmpty && t.Power != Tile.TilePower.kBombChild && t.Power != Tile.TilePower.kBombChildBigger)
						{
							if (t.X != powerGem.X || t.Y != powerGem.Y)
							{
								this.AddToAttackingBots(matchee, false);
								affectedTiles.Add(matchee);
							}
						}
					}
				}
			}
		}
		UnityEngine.GameObject go = UnityEngine.Object.Instantiate(BattlePrefabsManager.Instance._bombParticleEffect, powerGem.transform.position + new Vector3(0f, 0f, -0.5f), powerGem.transform.rotation) as UnityEngine.GameObject;
		this.battleManager.RegisterMatch(affectedTiles, false, false);
		UnityEngine.GameObject bombTile = this.InstantiateNewGem(powerGem.transform.position, powerGem.X, powerGem.Y, powerGem.Type, Tile.TilePower.kBombChild);
		powerGem.CreateEmptyGem = false;
		bombTile.GetComponent<Tile>().ExtraActionDone = false;
		this.gemArray[powerGem.X, powerGem.Y] = bombTile;
	}
	
	private void GetAffectedTilesForBombChild(Tile powerGem, List<UnityEngine.GameObject> affectedTiles)
	{
		for (int k = 0; k <= this.gemArray.GetUpperBound(0); k++)
		{
			if (k >= powerGem.X - 1 && k <= powerGem.X + 1)
			{
				for (int l = 0; l <= this.gemArray.GetUpperBound(1); l++)
				{
					if (l >= powerGem.Y - 1 && l <= powerGem.Y + 1)
					{
						UnityEngine.GameObject matchee = this.gemArray[k, l];
						Tile t = matchee.GetComponent<Tile>();
						if (t.Type != Tile.TileType.kEmpty && t.Power != Tile.TilePower.kBombChild && t.Power != Tile.TilePower.kBombChildBigger)
						{
							if (!this.hyperGemTargets.Contains(matchee))
							{
								this.AddToAttackingBots(matchee, false);
								affectedTiles.Add(matchee);
							}
						}
					}
				}
			}
		}
		this.battleManager.RegisterMatch(affectedTiles, false, false);
		UnityEngine.GameObject go = UnityEngine.Object.Instantiate(BattlePrefabsManager.Instance._bombParticleEffect, powerGem.transform.position + new Vector3(0f, 0f, -0.5f), powerGem.transform.rotation) as UnityEngine.GameObject;
	}
	
	/// <summary>
	/// 5x5 blast. Unlike the 3x3 child, this does not skip hyper targets.
	/// </summary>
	private void GetAffectedTilesForBombChildBigger(Tile powerGem, List<UnityEngine.GameObject> affectedTiles)
	{
		for (int k = 0; k <= this.gemArray.GetUpperBound(0); k++)
		{
			if (k >= powerGem.X - 2 && k <= powerGem.X + 2)
			{
				for (int l = 0; l <= this.gemArray.GetUpperBound(1); l++)
				{
					if (l >= powerGem.Y - 2 && l <= powerGem.Y + 2)
					{
						UnityEngine.GameObject matchee = this.gemArray[k, l];
						Tile t = matchee.GetComponent<Tile>();
						if (t.Type != Tile.TileType.kEmpty && t.Power != Tile.TilePower.kBombChild && t.Power != Tile.TilePower.kBombChildBigger)
						{
							this.AddToAttackingBots(matchee, false);
							affectedTiles.Add(matchee);
						}
					}
				}
			}
		}
		this.battleManager.RegisterMatch(affectedTiles, false, false);
	}
	
	/// <summary>
	/// Clears gem A's full row and column; the row loop already lists the crossing cell, so the
	/// column loop skips it when adding. powerGemB is not used.
	/// </summary>
	private void GetAffectedTilesForDualStripe(Tile powerGemA, Tile powerGemB, List<UnityEngine.GameObject> affectedTiles)
	{
		for (int k = 0; k <= this.gemArray.GetUpperBound(0); k++)
		{
			UnityEngine.GameObject matchee = this.gemArray[k, powerGemA.Y];
			if (matchee.GetComponent<Tile>().Type != Tile.TileType.kEmpty)
			{
				this.AddToAttackingBots(matchee, false);
				affectedTiles.Add(matchee);
			}
		}
		for (int l = 0; l <= this.gemArray.GetUpperBound(1); l++)
		{
			UnityEngine.GameObject matchee = this.gemArray[powerGemA.X, l];
			if (matchee.GetComponent<Tile>().Type != Tile.TileType.kEmpty)
			{
				this.AddToAttackingBots(matchee, false);
				if (!affectedTiles.Contains(matchee))
				{
					affectedTiles.Add(matchee);
				}
			}
		}
	}
	
	/// <summary>
	/// Two bombs blast the union of two 5x5 areas. Each bomb becomes a bigger child marked done, so
	/// it bursts later without firing its blast again.
	/// </summary>
	private void GetAffectedTilesForDualBomb(Tile powerGemA, Tile powerGemB, List<UnityEngine.GameObject> affectedTiles)
	{
		for (int k = 0; k <= this.gemArray.GetUpperBound(0); k++)
		{
			if ((k >= powerGemA.X - 2 && k <= powerGemA.X + 2) || (k >= powerGemB.X - 2 && k <= powerGemB.X + 2))
			{
				for (int l = 0; l <= this.gemArray.GetUpperBound(1); l++)
				{
					if ((l >= powerGemA.Y - 2 && l <= powerGemA.Y + 2) || (l >= powerGemB.Y - 2 && l <= powerGemB.Y + 2))
					{
						UnityEngine.GameObject matchee = this.gemArray[k, l];
						Tile t = matchee.GetComponent<Tile>();
						if (t.Type != Tile.TileType.kEmpty && t.Power != Tile.TilePower.kBombChild && t.Power != Tile.TilePower.kBombChildBigger)
						{
							if (!(t == powerGemA) && !(t == powerGemB))
							{
								this.AddToAttackingBots(matchee, false);
								affectedTiles.Add(matchee);
							}
						}
					}
				}
			}
		}
		UnityEngine.GameObject bombTileA = this.InstantiateNewGem(powerGemA.transform.position, powerGemA.X, powerGemA.Y, powerGemA.Type, Tile.TilePower.kBombChildBigger);
		powerGemA.CreateEmptyGem = false;
		bombTileA.GetComponent<Tile>().ExtraActionDone = true;
		this.gemArray[powerGemA.X, powerGemA.Y] = bombTileA;
		UnityEngine.GameObject bombTileB = this.InstantiateNewGem(powerGemB.transform.position, powerGemB.X, powerGemB.Y, powerGemB.Type, Tile.TilePower.kBombChildBigger);
		powerGemB.CreateEmptyGem = false;
		bombTileB.GetComponent<Tile>().ExtraActionDone = true;
		this.gemArray[powerGemB.X, powerGemB.Y] = bombTileB;
	}
	
	/// <summary>
	/// True only while the board waits for a move.
	/// </summary>
	public bool CanPerformAction()
	{
		return this.updateFunctionList.Contains(new PuzzleMain.PuzzleDelegate(this.UpdatePuzzleWaitForMove));
	}
	
	/// <summary>
	/// Unlike RemoveInput and AddInput, this also adds or removes the input poll.
	/// </summary>
	public void SetInputOnBoardEnabled(bool enabled)
	{
		this.disableInputOnBoard = !enabled;
		if (this.disableInputOnBoard)
		{
			this.RemoveFunctionFromUpdateFunctionList(new PuzzleMain.PuzzleDelegate(this.UpdatePuzzleWaitForMove));
		}
		else
		{
			this.AddFunctionToUpdateFunctionList(new PuzzleMain.PuzzleDelegate(this.UpdatePuzzleWaitForMove), false);
		}
	}
	
	private bool IsInAttackingBots(UnityEngine.GameObject checkee)
	{
		return this._attackingBots.Contains(checkee);
	}
	
	/// <summary>
	/// Flies each loot item to its HUD counter. Types 2 and 3 go to the second counter and 4 to
	/// coins; others are dropped at once. The wave ends when the last flight lands.
	/// </summary>
	private void TransitionFlyLootToHUD()
	{
		// With no loot OnLootHandled runs here and the method ends.
		if (this.OnScreenLoot.Count == 0)
		{
			this.OnLootHandled();
			return;
		}
		List<UnityEngine.GameObject> copy = new List<UnityEngine.GameObject>(this.OnScreenLoot);
		bool didFlyAtLeastOneLoot = false;
		foreach (UnityEngine.GameObject go in copy)
		{
			BattleLoot bl = go.GetComponent<BattleLoot>();
			MMasterLoot ml = bl.Loot;
			switch (ml.RewardType)
			{
			case 2:
				bl.MoveLootToObject(this.lootDarumaHUD.gameObject, new BattleLoot.OnMoveLootFinished(this.TransitionGetLoot));
				didFlyAtLeastOneLoot = true;
				break;
			case 3:
				bl.MoveLootToObject(this.lootDarumaHUD.gameObject, new BattleLoot.OnMoveLootFinished(this.TransitionGetLoot));
				didFlyAtLeastOneLoot = true;
				break;
			case 4:
				bl.MoveLootToObject(this.lootCoinsHUD.gameObject, new BattleLoot.OnMoveLootFinished(this.TransitionGetLoot));
				didFlyAtLeastOneLoot = true;
				break;
			default:
				this.OnScreenLoot.Remove(go.gameObject);
				UnityEngine.Object.Destroy(go.gameObject);
				break;
			}
		}
		if (!didFlyAtLeastOneLoot)
		{
			this.OnLootHandled();
		}
	}
	
	/// <summary>
	/// Credits one landed loot item to battle data and bumps its HUD counter. Coins use the level's
	/// money, or the loot's own amount in events. The wave ends when no loot is left on screen.
	/// </summary>
	public void TransitionGetLoot(TweenEvent data)
	{
		if (data.parms == null)
		{
			return;
		}
		BattleLoot bl = (data.parms as object[])[0] as BattleLoot;
		MMasterLoot ml = bl.Loot;
		switch (ml.RewardType)
		{
		case 2:
		{
			MEvolutionMaterial material = this.GetMaterial((uint)ml.EvolveMaterialId);
			if (material != null)
			{
				this.battleData.materials_gained.Add(material);
				if (this.lootDarumaLabelHUD && this.lootDarumaHUD)
				{
					this.lootDarumaLabelHUD.text = (this.battleData.materials_gained.Count + this.battleData.units_gained.Count).ToString();
					this.OnTweenHUD(this.lootDarumaHUD.gameObject);
					this.OnTweenHUD(this.lootDarumaLabelHUD.gameObject);
				}
			}
			break;
		}
		case 3:
		{
			Unit newUnit = new Unit(bl.GetComponent<BattleLoot>().unitIdThatDropped);
			if (newUnit != null)
			{
				this.battleData.units_gained.Add(newUnit);
				if (this.lootDarumaLabelHUD && this.lootDarumaHUD)
				{
					this.lootDarumaLabelHUD.text = (this.battleData.materials_gained.Count + this.battleData.units_gained.Count).ToString();
					this.OnTweenHUD(this.lootDarumaHUD.gameObject);
					this.OnTweenHUD(this.lootDarumaLabelHUD.gameObject);
				}
			}
			break;
		}
		case 4:
		{
			int newCoin = this.battleData.GetLevelStats().Money;
			if (QuestStatus.isEvent)
			{
				newCoin = ml.ln;
			}
			if (newCoin > 0)
			{
				this.battleData.coins_gained += (uint)newCoin;
				if (this.lootCoinsLabelHUD && this.lootCoinsHUD)
				{
					this.lootCoinsLabelHUD.text = this.battleData.coins_gained.ToString();
					this.OnTweenHUD(this.lootCoinsLabelHUD.gameObject);
					this.OnTweenHUD(this.lootCoinsHUD.gameObject);
				}
			}
			break;
		}
		}
		this.OnScreenLoot.Remove(bl.gameObject);
		UnityEngine.Object.Destroy(bl.gameObject);
		GameUtility.GetGamePlayer().IsDirty = true;
		if (this.OnScreenLoot.Count == 0)
		{
			this.OnLootHandled();
		}
	}
	
	/// <summary>
	/// After loot: the next wave starts, or victory if this was the last. Events report progress to
	/// the server between waves.
	/// </summary>
	private void OnLootHandled()
	{
		if (!this.waveManager.IsLastWave())
		{
			this.characterMeshController.TriggerHappyBig();
			this.AddFunctionToTransitionFunctionList(new PuzzleMain.PuzzleDelegate(this.TransitionWaveStart), false);
			if (QuestStatus.isEvent)
			{
				GamePlayer player = GameUtility.GetGamePlayer();
				Dictionary<string, object> data = new Dictionary<string, object>();
				data.Add("event_mission_id", player.event_mission_id);
				data.Add("event_type", player.event_type);
				data.Add("current_wave", this.battleData.curr_wave);
				EvbeDor.Service.Get<ServerService>().EventProgress(data, 0, null);
			}
		}
		else
		{
			this.characterMeshController.TriggerHappyBig();
			this.AddFunctionToTransitionFunctionList(new PuzzleMain.PuzzleDelegate(this.TransitionVictory), false);
		}
	}
	
	private void OnTweenHUD(UnityEngine.GameObject gameObject)
	{
		Sequence mySeq = new Sequence();
		mySeq.Append(HOTween.To(gameObject.transform, 0.25f, new TweenParms().Prop("localScale", gameObject.transform.localScale * 1.25f)));
		mySeq.Append(HOTween.To(gameObject.transform, 0.25f, new TweenParms().Prop("localScale", gameObject.transform.localScale)));
		mySeq.Play();
	}
	
	/// <summary>
	/// Scans the material table and returns the last entry with the given id, or null if none.
	/// </summary>
	public MEvolutionMaterial GetMaterial(uint matid)
	{
		EvbeDor.MetaTable<MEvolutionMaterial> evoTable = GameUtility.GetMetaManager().GetMetaTable("evo_material_list") as EvbeDor.MetaTable<MEvolutionMaterial>;
		MEvolutionMaterial material = null;
		foreach (KeyValuePair<string, MEvolutionMaterial> kvp in evoTable.data)
		{
			if (kvp.Value.ID == matid)
			{
				material = kvp.Value;
			}
		}
		return material;
	}
	
	/// <summary>
	/// Checks whether swapping a and b would match, using a copied grid. Indices are set for the
	/// trial and then written back, so the tiles end with their original indices.
	/// </summary>
	private bool TestIfWillGenerateMatches(UnityEngine.GameObject a, UnityEngine.GameObject b)
	{
		UnityEngine.GameObject[,] tmpCells = new UnityEngine.GameObject[this._gridWidth, this._gridHeight];
		Array.Copy(this.gemArray, tmpCells, this.gemArray.GetLength(0) * this.gemArray.GetLength(1));
		Tile t1 = (a.GetComponent(typeof(Tile)) as Tile);
		Tile t2 = (b.GetComponent(typeof(Tile)) as Tile);
		int aX = t1._x;
		int aY = t1._y;
		int bX = t2._x;
		int bY = t2._y;
		tmpCells[aX, aY] = b;
		tmpCells[aX, aY].GetComponent<Tile>().SetIndices(aX, aY);
		tmpCells[bX, bY] = a;
		tmpCells[bX, bY].GetComponent<Tile>().SetIndices(bX, bY);
		List<PuzzleMain.MatchClass> checkMatches = this.FindMatch(tmpCells);
		tmpCells[aX, aY].GetComponent<Tile>().SetIndices(bX, bY);
		tmpCells[bX, bY].GetComponent<Tile>().SetIndices(aX, aY);
		return checkMatches.Count > 0;
	}
	
	private void RevertGemDueToFailedSwap(UnityEngine.GameObject gemObject)
	{
		Tile gemTile = gemObject.GetComponent<Tile>();
		if (gemTile)
		{
			Vector3 gemPosition = this.GetGemPosition(gemTile.X, gemTile.Y);
			TweenParms parms = new TweenParms().Prop("position", gemPosition).Ease(EaseType.EaseOutQuart).OnComplete(new TweenDelegate.TweenCallbackWParms(this.OnCompleteRevertGem), new object[]
			{
				gemTile
			});
			gemTile.GemTweener = HOTween.To(gemTile.transform, PuzzleConstants.Instance.SwapSpeed, parms);
		}
	}
	
	private void OnCompleteRevertGem(TweenEvent data)
	{
		if (data.parms != null)
		{
			Tile gemTile = (data.parms as object[])[0] as Tile;
			gemTile.InTransition = false;
			this.AddFunctionToUpdateFunctionList(new PuzzleMain.PuzzleDelegate(this.UpdatePuzzleWaitForMove), false);
		}
	}
	
	public void RemoveInput()
	{
		this.disableInputOnBoard = true;
	}
	
	public void AddInput()
	{
		this.disableInputOnBoard = false;
	}
	
	public IEnumerator DisableGemForTime(float elapse)
	{
		this.SetGemState(false);
		yield return new WaitForSeconds(elapse);
		this.SetGemState(true);
		yield break;
	}
	
	private void OnDefeatScreenClicked()
	{
		EvbeDor.Service.Get<SceneService>().EnterQuestScene();
	}
	
	private void InitDefeatComponents()
	{
		if (this.m_retry_label == null)
		{
			this.m_retry_label = this._retryPopup.transform.Find("Anchor Top/Title/Label").gameObject;
		}
		if (this.m_retry_background == null)
		{
			this.m_retry_background = this._retryPopup.transform.Find("Anchor Top/Title/Background").gameObject;
		}
		if (this.m_retry_buttons == null)
		{
			this.m_retry_buttons = this._retryPopup.transform.Find("Anchor Bottom/Buttons").gameObject;
		}
		if (this.m_retry_darkscreen == null)
		{
			this.m_retry_darkscreen = this._retryPopup.transform.Find("DarkScreen").gameObject;
			this.m_retry_darkscreen.GetComponent<BoxCollider>().enabled = false;
		}
	}
	
	private IEnumerator ShowLossAversion()
	{
		ADUtilServiceManager.onAndroidBackClicked += new System.Action(this.OnLossAversionPressedNo);
		this._lossAversionPopup.SetActive(true);
		this._lossAversionPopup.GetComponent<PopulateLossAversion>().Populate();
		yield return null;
		yield break;
	}
	
	/// <summary>
	/// Shows the retry choice with the dark screen clear and not catching taps.
	/// </summary>
	private IEnumerator ShowRetry()
	{
		this.m_retry = true;
		this._retryPopup.SetActive(true);
		this.InitDefeatComponents();
		this.m_retry_label.SetActive(true);
		this.m_retry_background.SetActive(true);
		this.m_retry_label.GetComponent<UILabel>().text = Text.Get("RETRY_DIALOG_HEADER");
		this.m_retry_buttons.SetActive(true);
		this.m_retry_darkscreen.GetComponent<UITexture>().alpha = 0f;
		this.characterMeshController.StartDefeatAnimation();
		yield return null;
		yield break;
	}
	
	/// <summary>
	/// Fades the dark screen to 0.5 alpha at 0.2 per second (about 2.5 s) and only then lets it
	/// catch taps.
	/// </summary>
	private IEnumerator ShowGiveUp()
	{
		this._retryPopup.SetActive(true);
		this.InitDefeatComponents();
		this.m_retry_buttons.SetActive(false);
		this.m_retry_label.SetActive(true);
		this.m_retry_label.GetComponent<UILabel>().text = Text.Get("LOSE_DIALOG_HEADER");
		this.m_retry_background.SetActive(true);
		if (!this.m_retry && !this.characterMeshController.IsNonSelectedHeroAnimPlaying())
		{
			this.characterMeshController.StartDefeatAnimation();
		}
		UITexture tex = this.m_retry_darkscreen.GetComponent<UITexture>();
		float alpha = 0.5f;
		while (tex.alpha < alpha)
		{
			tex.alpha += Time.deltaTime * 0.2f;
			yield return null;
		}
		this.m_retry_darkscreen.GetComponent<BoxCollider>().enabled = true;
		tex.alpha = 0.5f;
		yield return null;
		yield break;
	}
	
	/// <summary>
	/// Revives after paying: plays the revive animation, restores back-button handling and input,
	/// and puts back the event mission id. The board is reshuffled if no moves remain.
	/// </summary>
	private IEnumerator ShowContinue()
	{
		this.m_retry = false;
		this.InitDefeatComponents();
		this.m_retry_darkscreen.GetComponent<BoxCollider>().enabled = false;
		this.m_retry_buttons.SetActive(false);
		this.m_retry_label.SetActive(true);
		this.m_retry_label.GetComponent<UILabel>().text = Text.Get("CONTINUE_DIALOG_HEADER");
		this.m_retry_background.SetActive(true);
		this.characterMeshController.StartReviveAnimation();
		while (!this.characterMeshController.IsIdle())
		{
			yield return new WaitForFixedUpdate();
		}
		this.BindBack();
		this.m_retry_label.SetActive(false);
		this.m_retry_background.SetActive(false);
		this._retryPopup.SetActive(false);
		this.ResetPlayerForRetry();
		GameUtility.GetGamePlayer().event_mission_id = (uint)this.eventMissionId;
		GameUtility.GetGamePlayer().IsDirty = true;
		UnityEngine.GameObject healBarEffects = BattlePrefabsManager.Instance._particleHealBar;
		healBarEffects.GetComponentInChildren<ParticleSystem>().Play();
		if (this._puzzleHint != null && this._puzzleHint.enabled)
		{
			this._puzzleHint.FindPotentialMatchGroups();
			if (!this._puzzleHint.DoMatchesExist())
			{
				this.ResetBoard(true);
			}
		}
		yield return null;
		yield break;
	}
	
	private int gemsInAnimation;
	
	/// <summary>
	/// Stripe plus bomb clears a band three rows tall and then a band three columns wide, both
	/// centred on gem a. Each burst is delayed 0.075 s per cell of distance, giving a sweep outward
	/// from the gem. Each band's tiles are removed only after all its bursts end.
	/// </summary>
	private IEnumerator DoAnimForStripeAndBomb(Tile a, Tile b)
	{
		UnityEngine.GameObject bombEffect = UnityEngine.Object.Instantiate(BattlePrefabsManager.Instance._bombParticleEffect, a.gameObject.transform.position + new UnityEngine.Vector3(0f, 0f, -0.5f), Quaternion.identity) as UnityEngine.GameObject;
		List<UnityEngine.GameObject> affectedTiles = new List<UnityEngine.GameObject>();
		int kRowWidth = 1;
		int yStart = a._y - kRowWidth;
		if (yStart < 0)
		{
			yStart = 0;
		}
		int yEnd = a._y + kRowWidth;
		// Each clamp uses the upper bound of its own axis.
		if (yEnd >= this.TilesYBound())
		{
			yEnd = this.TilesYBound();
		}
		for (int y = yStart; y <= yEnd; y++)
		{
			for (int x = 0; x <= this.gemArray.GetUpperBound(0); x++)
			{
				UnityEngine.GameObject gem = this.gemArray[x, y];
				Tile t = gem.GetComponent<Tile>();
				if (t._tileType == Tile.TileType.kEmpty)
				{
				}
				else
				{
					if (!affectedTiles.Contains(gem))
					{
						float delay = (float)Mathf.Abs(a.X - t.X) * 0.075f;
						base.StartCoroutine(this.AddToAttackingBotSpecial(gem, delay, false, false, true, null));
						affectedTiles.Add(gem);
					}
				}
			}
		}
		this.battleManager.RegisterMatch(affectedTiles, false, false);
		while (this.gemsInAnimation > 0)
		{
			yield return new WaitForFixedUpdate();
		}
		this.DestroyTileThenPutParticles(affectedTiles);
		affectedTiles.Clear();
		int kColWidth = 1;
		int xStart = a._x - kColWidth;
		if (xStart < 0)
		{
			xStart = 0;
		}
		int xEnd = a._x + kColWidth;
		if (xEnd >= this.TilesXBound())
		{
			xEnd = this.TilesXBound();
		}
		for (int x2 = xStart; x2 <= xEnd; x2++)
		{
			for (int y2 = 0; y2 <= this.gemArray.GetUpperBound(1); y2++)
			{
				UnityEngine.GameObject gem = this.gemArray[x2, y2];
				Tile t2 = gem.GetComponent<Tile>();
				if (t2._tileType == Tile.TileType.kEmpty)
				{
				}
				else
				{
					// Column bursts start one step later than row bursts at equal distance; the
					// gem's own row waits 0.075 s.
					float delay2 = (float)(Mathf.Abs(a.Y - t2.Y) + 1) * 0.075f;
					base.StartCoroutine(this.AddToAttackingBotSpecial(gem, delay2, false, false, true, null));
					affectedTiles.Add(gem);
				}
			}
		}
		this.battleManager.RegisterMatch(affectedTiles, false, false);
		while (this.gemsInAnimation > 0)
		{
			yield return new WaitForFixedUpdate();
		}
		this.DestroyTileThenPutParticles(affectedTiles);
		this.AddFunctionToTransitionFunctionList(new PuzzleMain.PuzzleDelegate(this.TransitionRegenBots), false);
		yield break;
	}
	
	/// <summary>
	/// Tracks bursts separately from _animHoldCount via gemsInAnimation, so the staged effects here
	/// wait only on their own gems. The grid position is read before any waiting so it is still
	/// known if the object is destroyed meanwhile.
	/// </summary>
	private IEnumerator AddToAttackingBotSpecial(UnityEngine.GameObject gem, float delay, bool destroyOnEnd = false, bool generateEmpty = false, bool enableExtraAction = false, PuzzleMain.PuzzleDelegate callOnEnd = null)
	{
		this.gemsInAnimation++;
		yield return new WaitForSeconds(delay);
		Tile t = (gem.GetComponent(typeof(Tile)) as Tile);
		int x = t.X;
		int y = t.Y;
		EvbeDor.Service.Get<SoundService>().PlayOnUpdate(this.orbBurstSFX[(int)t.Type]);
		UnityEngine.GameObject effect = UnityEngine.Object.Instantiate(BattlePrefabsManager.Instance._particleMatchEffect[(int)t.Type], gem.transform.position, gem.transform.rotation) as UnityEngine.GameObject;
		this.AddTrailEffectAfterGemBurstThenUpdateLabel(t);
		yield return new WaitForSeconds(PuzzleConstants.Instance.GemBurstTime);
		if (enableExtraAction && !t.ExtraActionDone)
		{
			this.DoTileExtraAction(gem);
		}
		yield return new WaitForEndOfFrame();
		this.gemsInAnimation--;
		if (generateEmpty)
		{
			if (gem)
			{
				this.gemArray[t.X, t.Y] = this.GenerateEmptyCell(gem);
			}
			else
			{
				this.gemArray[x, y] = this.GenerateEmptyCell(x, y);
			}
		}
		if (destroyOnEnd)
		{
			UnityEngine.Object.Destroy(gem);
		}
		if (callOnEnd != null)
		{
			callOnEnd();
		}
		yield break;
	}
	
	/// <summary>
	/// Empties and destroys each tile and sends trails to the matching cards. Unlike
	/// AddTrailEffectAfterGemBurstThenUpdateLabel these trails only play the effect and do not
	/// credit AP.
	/// </summary>
	private void DestroyTileThenPutParticles(List<UnityEngine.GameObject> affectedTiles)
	{
		for (int i = 0; i < affectedTiles.Count; i++)
		{
			if (!(affectedTiles[i] == null))
			{
				Tile t = (affectedTiles[i].GetComponent(typeof(Tile)) as Tile);
				if (t.CreateEmptyGem)
				{
					this.gemArray[t.X, t.Y] = this.GenerateEmptyCell(affectedTiles[i]);
				}
				UnityEngine.Object.Destroy(affectedTiles[i], 0.125f);
				foreach (PlayerCard playerCard in this.battleManager.PlayerCardsList)
				{
					if (playerCard.Type != t.Type)
					{
						if ((playerCard.IsRallying == null || !playerCard.IsRallying(t.Type)))
						{
							continue;
						}
					}
					UnityEngine.GameObject effect = this.AttachTail(t.gameObject);
					Vector3 UITargetWorldPos = UnityEngine.Camera.main.WorldToScreenPoint(playerCard.transform.position);
					Vector3 targetPos = this.gemCamera.ScreenToWorldPoint(UITargetWorldPos);
					Vector3 controlPoint = (targetPos - t.gameObject.transform.position) * 0.5f + t.gameObject.transform.position;
					controlPoint += new Vector3(0f, 0f, -3f);
					controlPoint = new Vector3(t.gameObject.transform.position.x, controlPoint.y, controlPoint.z);
					Vector3[] path = new Vector3[]
					{
						t.gameObject.transform.position,
						controlPoint,
						targetPos
					};
					float perUnitDuration = 0.075f;
					float distance = Mathf.Abs((targetPos - t.gameObject.transform.position).magnitude);
					HOTween.To(effect.transform, perUnitDuration * distance, new TweenParms().Prop("position", new PlugVector3Path(path, EaseType.EaseInCubic, false, PathType.Curved)).OnComplete(new TweenDelegate.TweenCallbackWParms(this.OnCompleteTweenDestroy), new object[]
					{
						effect
					}));
				}
			}
		}
	}
	
	private IEnumerator DoAnimForHyperAndStripe(Tile stripe, Tile hyper)
	{
		yield break;
	}
	
	private bool isUltimateAnimating;
	
	public void OnCompleteUltiAnimation()
	{
		this.isUltimateAnimating = false;
		this.ultimateAnimation.gameObject.SetActive(false);
	}
	
	/// <summary>
	/// Claims every cell, so FindMatch ignores them while the double hyper runs. Then, one column
	/// at a time, it fires trails from the second hyper to each non-empty gem, bottom gem last. It
	/// waits for the column to empty, starts a refill, and does a final refill and combo check.
	/// </summary>
	private IEnumerator DoubleHyperActivation(Tile hyperA, Tile hyperB)
	{
		UnityEngine.GameObject[,] _gemArray = this.gemArray;
		int len = _gemArray.GetLength(0);
		int len2 = _gemArray.GetLength(1);
		for (int i = 0; i < len; i++)
		{
			for (int j = 0; j < len2; j++)
			{
				UnityEngine.GameObject gem = _gemArray[i, j];
				this.doubleHyperGemTarget.Add(gem);
			}
		}
		Vector3 startPosition = hyperB.transform.position;
		float delay = 0f;
		this.battleManager.RegisterMatch(this.doubleHyperGemTarget, true, false);
		BattleAchievementTracker.Instance.GemBurstHyper++;
		BattleAchievementTracker.Instance.GemBurstHyper++;
		for (int col = 0; col < this.gemArray.GetLength(0); col++)
		{
			delay = 0f;
			for (int row = this.gemArray.GetLength(1) - 1; row >= 0; row--)
			{
				UnityEngine.GameObject gem = this.gemArray[col, row];
				Tile t = (gem.GetComponent(typeof(Tile)) as Tile);
				if (t.IsEmpty)
				{
				}
				else
				{
					// Delay grows by 0.1 s per gem down the column, so the top gem is hit at 0.1 s
					// and the gem five cells down at 0.5 s.
					delay += 0.1f;
					base.StartCoroutine(this.ShootGems(delay, startPosition, gem, row == 0));
				}
			}
			yield return base.StartCoroutine(this.WaitForColumnToBeEmpty(col));
			base.StartCoroutine(this.RegenForDoubleHyper());
		}
		this.doubleHyperGemTarget.Clear();
		while (this.regenTask != null && this.regenTask.Running)
		{
			yield return null;
		}
		// xtraDelay is set by RegenForDoubleHyper to the burst time when the last refill found
		// matches, so those bursts finish before the final refill.
		yield return new WaitForSeconds(this.xtraDelay);
		this.regenTask = this.RegenerateBoard();
		while (this.regenTask != null && this.regenTask.Running)
		{
			yield return null;
		}
		this.AddFunctionToTransitionFunctionList(new PuzzleMain.PuzzleDelegate(this.TransitionCheckForCombo), false);
		yield break;
	}
	
	private Task regenTask;
	
	private float xtraDelay;
	
	/// <summary>
	/// Trail duration is 0.1 s per unit of distance. The target then bursts after that same time,
	/// is replaced with an empty cell and is destroyed.
	/// </summary>
	private IEnumerator ShootGems(float delay, Vector3 origin, UnityEngine.GameObject target, bool lastInColumn)
	{
		yield return new WaitForSeconds(delay);
		UnityEngine.GameObject effect = UnityEngine.Object.Instantiate(BattlePrefabsManager.Instance.doubleHyperTrail, origin, target.transform.rotation) as UnityEngine.GameObject;
		float speed = Vector3.Distance(origin, target.transform.position) * 0.1f;
		TweenParms parms = new TweenParms().Prop("position", target.transform.position);
		HOTween.To(effect.transform, speed, parms.OnComplete(new TweenDelegate.TweenCallbackWParms(this.OnCompleteTweenDestroy), new object[]
		{
			effect
		}));
		base.StartCoroutine(this.AddToAttackingBotSpecial(target, speed, true, true, false, null));
		yield break;
	}
	
	/// <summary>
	/// Polls every frame until each cell in the column holds an empty tile. If a burst fails to
	/// empty a cell this never ends.
	/// </summary>
	private IEnumerator WaitForColumnToBeEmpty(int col)
	{
		for (;;)
		{
			bool allEmpty = true;
			for (int row = this.gemArray.GetLength(1) - 1; row >= 0; row--)
			{
				UnityEngine.GameObject gem = this.gemArray[col, row];
				Tile t = (gem.GetComponent(typeof(Tile)) as Tile);
				if (!t.IsEmpty)
				{
					allEmpty = false;
				}
			}
			if (allEmpty)
			{
				break;
			}
			yield return null;
		}
		yield break;
	}
	
	private void StartRegeForDoubleHyper()
	{
		base.StartCoroutine(this.RegenForDoubleHyper());
	}
	
	/// <summary>
	/// Waits for any earlier refill, refills, then bursts new matches with empty-cell generation.
	/// Refills from successive columns run in order, not at the same time.
	/// </summary>
	private IEnumerator RegenForDoubleHyper()
	{
		while (this.regenTask != null && this.regenTask.Running)
		{
			yield return null;
		}
		this.regenTask = this.RegenerateBoard();
		while (this.regenTask != null && this.regenTask.Running)
		{
			yield return null;
		}
		List<PuzzleMain.MatchClass> Matches = this.FindMatch(this.gemArray);
		this.xtraDelay = 0f;
		if (Matches.Count > 0)
		{
			this.GenerateSpecialGems(Matches, null, null);
			foreach (PuzzleMain.MatchClass mc in Matches)
			{
				this.xtraDelay = PuzzleConstants.Instance.GemBurstTime;
				foreach (UnityEngine.GameObject go in mc.tileList)
				{
					base.StartCoroutine(this.AddToAttackingBotSpecial(go, 0f, true, true, false, null));
				}
				this.battleManager.RegisterMatch(mc.tileList, true, false);
				this._comboCounter.IncrementCounter();
				this.combosAchieved++;
				BattleAchievementTracker.Instance.ComboCount = this.combosAchieved;
				this.combosThisTurn++;
			}
		}
		yield break;
	}
	
	public void ShowPostBattle()
	{
		this.postBattleHandler.transform.root.gameObject.SetActive(true);
		this.postBattleHandler.InitPostBattle();
		this.postBattleHandler.SetHUD(this.hud);
		this.StartTask(this.postBattleHandler.LaunchVictory());
	}
	
	public void BindBack()
	{
		ADUtilServiceManager.onAndroidBackClicked += new System.Action(this.OnAndroidBackButton);
	}
	
	public void UnBindBack()
	{
		ADUtilServiceManager.onAndroidBackClicked -= new System.Action(this.OnAndroidBackButton);
	}
}
