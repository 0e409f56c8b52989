/*
 * Drives skill casting for a match-three battle. A two-step state machine moves from a
 * confirmation popup to per-frame input handling, where the current skill's handler is called by
 * name through SendMessage. Skill components are added at run time by type name, either from a
 * fixed hero table or a generic fallback, and the hero panel gets its skill in Start. Using the
 * hero skill first runs a per-hero restriction check. It then opens either the hero power shop,
 * when power is zero, or the skill's confirmation dialog, whose cast callback spends one power. A
 * turns counter switches the hero button between two tweened looks, and the shop's static close
 * event restores the board.
 */
using UnityEngine;
using System.Collections.Generic;
using Holoville.HOTween;

public class SkillManager : MonoBehaviour
{
	/// <summary>
	/// Update only does work in two states: in UserInput it calls the skill's handler every frame,
	/// and in CastingAnimationEnd it falls back to None. The other states hold until some caller
	/// requests another state.
	/// </summary>
	public enum SkillState
	{
		None,
		Confirm, // confirming dialog
		UserInput, // waiting for user input
		GemAnimation, // animating tile updates
		AttackAnimation, // attack animation in progress for all units
		CastingAnimation,
		CastingAnimationEnd,
		End,
	}
	

	public enum TargetEffectType
	{
		enumTargetEffectTypeGreen 			= 3,
		enumTargetEffectTypePink			= 4,
		enumTargetEffectTypeRed				= 5,
		enumTargetEffectTypeBlue			= 6,
		enumTargetEffectTypePurple			= 7,
		enumTargetEffectTypeYellow			= 8,
		enumTargetEffectTypeTypeI			= 10,
		enumTargetEffectTypeTypeII			= 11,
		enumTargetEffectTypeTypeIII			= 12,
		enumTargetEffectTypeTypeIV			= 13,
		enumTargetEffectTypeTypeV			= 14,
		enumTargetEffectTypeTypeVI			= 15,
		enumTargetEffectTypeStasis 			= 41,		// freeze 
		enumTargetEffectTypeEncrypt 		= 42,		// shuffle 
		enumTargetEffectTypeEncryptStasis 	= 43,		// shuffle + freeze
		enumTargetEffectTypeAllElements 	= 99,		// all
	}
	
	public enum TargetType
	{
		enumTargetTypeNone				= 0,
		enumTargetTypeGroupMember		= 1,
		enumTargetTypeSingleEnemy		= 2,
		enumTargetTypeAllEnemies		= 3,
		enumTargetTypeSinglePlayer		= 4,
		enumTargetTypeBoard				= 5,
	}
			
	private PuzzleMain _puzzleMain = null;
	/// <summary>
	/// Public fields are serialized and shown in the inspector; writing this one directly skips the
	/// one-frame hand-off that NextState goes through.
	/// </summary>
	public SkillState _state = SkillState.None;
	/// <summary>
	/// Pending state: Update copies it into _state on the next frame and resets it to None, so None
	/// here means that no change has been requested.
	/// </summary>
	private SkillState _nextState = SkillState.None;
	/// <summary>
	/// Key into _skillData for the skill being cast; it stays -1 until a StartSkill overload runs.
	/// </summary>
	int _skillId = -1;

	/// <summary>
	/// Filled once in Start. StartSkill and UpdateWaitForUserInput index it directly, so an id that
	/// was not registered there throws KeyNotFoundException.
	/// </summary>
	private Dictionary<int, SkillData> _skillData = new Dictionary<int, SkillData>();						// skill definition -> skill data
	
	public UIPanel _heroSkillPanel = null;								// button that activates hero skill
	public GameObject _heroSkillIconNode = null;						// icon node inside of button
	public UILabel _heroSkillAmountLeftLabel = null;					// number label indicating how many uses are available
	private Vector3 _heroSkillAmountLeftLabelOriginalScale;				// animation original scale of number label
	public GameObject heroActivatedSkill;								// animation when no skill left
	public UILabel heroActivatedSkillTurnsLabel; 						// temporary lbl that shows turns left
	public GameObject heroSkillTurnsLabelPos1;							// temporary pos 
	public GameObject heroSkillTurnsLabelPos2;
	public UISprite heroActivatedSkillSprite;
	/// <summary>
	/// Captured in Start before the node is shrunk, so the grow tween in EnableHeroSkillButton has
	/// a full-size target.
	/// </summary>
	private Vector3 heroActivedSkillOriginalScale;						// animation original scale of activated skill
	/// <summary>
	/// Only one sequence exists at a time; EnableHeroSkillButton kills the previous one before
	/// building the next.
	/// </summary>
	private Sequence activatedSkillSequence;							// animation sequence
	/// <summary>
	/// Maps skill IDs to the component type name that AttachSkillToCaster adds; IDs missing here
	/// get SkillCastGeneric.
	/// </summary>
	private Dictionary<uint, string> skillIDToSkillName = new Dictionary<uint, string>();
	/// <summary>
	/// Gate set by SetHeroSkillEnabled and checked in UseHeroSkill after the per-hero restrictions.
	/// </summary>
	private bool isHeroSkillEnabled = true;
	
	public bool ActivatingSkill { get; set;}
	
	/// <summary>
	/// Set by StartSkill(PlayerCard) and cleared to null by StartSkill(int); DealDamageToTarget
	/// needs it to be non-null.
	/// </summary>
	private PlayerCard _caster;															// current caster
	
	private TutorialController tutorialController;
	public GameObject _skillConfirmPopup; // this handler controls the confirmation dialog (requiring caster card to glow, after clicking "use" on a skill) 

	/// <summary>
	/// When false, OnButtonPressedCancel returns at once and the confirmation popup stays open.
	/// </summary>
	public bool isCancelEnabled = true;
	
	public Dictionary<int, SkillData> SkillDataDict{ get { return _skillData; } }
	
	public SkillState CurrentState{
		get { return _state; }
		private set { _state = value; }
	}
	
	/// <summary>
	/// External code can request a state here; the change takes effect on the next Update.
	/// </summary>
	public SkillState NextState{
		get { return _nextState; }
		set { _nextState = value; }
	}

	/// <summary>
	/// The subscriptions made here are removed in OnDisable. The shop close callback is static, so
	/// leaving it attached would keep calling into this component after it is disabled.
	/// </summary>
	void OnEnable()
	{
		// If no GamePlayer exists yet, the label is refreshed only by the direct
		// UpdateHeroTokenLabel call in Start.
		GamePlayer gamePlayer = GameUtility.GetGamePlayer();
		if (gamePlayer != null) {
			gamePlayer.OnHeroPowerAmountChanged += UpdateHeroTokenLabel;
		}
		
		ShopBuyHeroPowerPopupHandler.closeCallback += OnBuyHeroPowerClosedClicked;
	}
	
	void OnDisable()
	{
		GamePlayer gamePlayer = GameUtility.GetGamePlayer();
		if (gamePlayer != null) {
			gamePlayer.OnHeroPowerAmountChanged -= UpdateHeroTokenLabel;
		}
		
		ShopBuyHeroPowerPopupHandler.closeCallback -= OnBuyHeroPowerClosedClicked;
	}
	
	// Use this for initialization
	void Start () {
		ActivatingSkill = false;
		_state = SkillState.None;
		// PuzzleMain must sit on the same GameObject; while it is null, Update does nothing.
		_puzzleMain = GetComponent<PuzzleMain>();
		tutorialController = (TutorialController) GameObject.FindObjectOfType(typeof(TutorialController));
		
		// Both original scales are read before the activated node is shrunk to 1% below; otherwise
		// the tweens would restore it to the shrunk size.
		_heroSkillAmountLeftLabelOriginalScale = _heroSkillAmountLeftLabel.transform.localScale;
		heroActivedSkillOriginalScale = heroActivatedSkill.transform.localScale;
		
		heroActivatedSkill.transform.localScale *= 0.01f;
		// GetHeroSkillSpriteName also moves and rescales the turns label and toggles the sprite,
		// so those references must be assigned before Start.
		heroActivatedSkillSprite.spriteName = GetHeroSkillSpriteName();
		
		// IDs are sparse (1–4, 8, 14–17, 23, 24, 26, 27, 34, 35, 37–39, 42–44, 46–55).
		// Dictionary.Add throws on a repeated key, so each id may appear only once, though ids 35
		// and 52 register the same string.
		int id = 0;
		id = 1;
		_skillData.Add( id, new SkillData( id, "StatusEffectIncreaseStats", string.Empty, string.Empty ) );
		
		id = 2;
		_skillData.Add( id, new SkillData( id, "StatusEffectHealOverTime", string.Empty, string.Empty ) );
		
		id = 3;
		_skillData.Add( id, new SkillData( id, "StatusEffectGravity", string.Empty, string.Empty ) );
		
		id = 4;
		_skillData.Add( id, new SkillData( id, "StatusEffectDirectDamage", string.Empty, string.Empty ) );
		
		id = 8;
		_skillData.Add( id, new SkillData( id, "StatusEffectRevive", string.Empty, string.Empty ) );
		
		id = 14;
		_skillData.Add( id, new SkillData( id, "StatusEffectLeechOnDeath", string.Empty, string.Empty ) );
		
		id = 15;
		_skillData.Add( id, new SkillData( id, "StatusEffectHealOnWaveStart", string.Empty, string.Empty ) );
		
		id = 16;
		_skillData.Add( id, new SkillData( id, "StatusEffectImmunity", string.Empty, string.Empty ) );
		
		id = 17;
		_skillData.Add( id, new SkillData( id, "StatusEffectTwilight", string.Empty, string.Empty ) );
		
		id = 23;
		_skillData.Add( id, new SkillData( id, "StatusEffectOnHitRecoverHP", string.Empty, string.Empty ) );
		
		id = 24;
		_skillData.Add( id, new SkillData( id, "StatusEffectEnemyColorChange", string.Empty, string.Empty ) );
		
		id = 26;
		_skillData.Add( id, new SkillData( id, "StatusEffectReflect", string.Empty, string.Empty ) );
		
		id = 27;
		_skillData.Add( id, new SkillData( id, "StatusEffectSingleToMulti", string.Empty, string.Empty ) );
		
		id = 34;
		_skillData.Add( id, new SkillData( id, "StatusEffectPreventDeath", string.Empty, string.Empty ) );
				
		id = 35;
		_skillData.Add( id, new SkillData( id, "StatusEffectConvertGems", string.Empty, string.Empty ) );

		id = 37;
		_skillData.Add( id, new SkillData( id, "StatusEffectIncreaseComboBonus", string.Empty, string.Empty ) );

		id = 38;
		_skillData.Add( id, new SkillData( id, "StatusEffectIncAtkViaMoreThanGemBurst", string.Empty, string.Empty ) );

		id = 39;
		_skillData.Add( id, new SkillData( id, "StatusEffectIncAtkViaTotalGemBurst", string.Empty, string.Empty ) );
		
		id = 42;
		_skillData.Add( id, new SkillData( id, "StatusEffectDelayTurns", string.Empty, string.Empty ) );
		
		id = 43;
		_skillData.Add( id, new SkillData( id, "StatusEffectRally", string.Empty, string.Empty ) );
		
		id = 44;
		_skillData.Add( id, new SkillData( id, "StatusEffectInstantKill", string.Empty, string.Empty ) );
		
		id = 46;
		_skillData.Add( id, new SkillData( id, "StatusEffectRefreshActiveSkills", string.Empty, string.Empty ) );
		
		id = 47;
		_skillData.Add( id, new SkillData( id, "StatusEffectDOT", string.Empty, string.Empty ) );

		id = 48;
		_skillData.Add( id, new SkillData( id, "StatusEffectBlitz", string.Empty, string.Empty ) );

		id = 49;
		_skillData.Add( id, new SkillData( id, "StatusEffectPowerCellGenerator", string.Empty, string.Empty ) );

		id = 50;
		_skillData.Add( id, new SkillData( id, "StatusEffectConvertToPowerGems", string.Empty, string.Empty ) );

		id = 51;
		_skillData.Add( id, new SkillData( id, "StatusEffectAssimilate", string.Empty, string.Empty ) );

		id = 52;
		_skillData.Add( id, new SkillData( id, "StatusEffectConvertGems", string.Empty, string.Empty ) );

		id = 53;
		_skillData.Add( id, new SkillData( id, "StatusEffectTapToConvertGems", string.Empty, string.Empty ) );

		id = 54;
		_skillData.Add( id, new SkillData( id, "StatusEffectIncreaseStatsByColor", string.Empty, string.Empty ) );

		id = 55;
		_skillData.Add( id, new SkillData( id, "StatusEffectMultiColorDamage", string.Empty, string.Empty ) );
		
		// Twelve hero IDs all resolve to the same component type; AttachHeroSkill picks only some
		// of them.
		skillIDToSkillName.Add(30001, "SkillHeroCastGeneric");
		skillIDToSkillName.Add(30002, "SkillHeroCastGeneric");
		skillIDToSkillName.Add(30003, "SkillHeroCastGeneric");
		skillIDToSkillName.Add(30004, "SkillHeroCastGeneric");
		skillIDToSkillName.Add(30005, "SkillHeroCastGeneric");
		skillIDToSkillName.Add(30006, "SkillHeroCastGeneric");
		skillIDToSkillName.Add(30007, "SkillHeroCastGeneric");
		skillIDToSkillName.Add(30008, "SkillHeroCastGeneric");
		skillIDToSkillName.Add(30009, "SkillHeroCastGeneric");
		skillIDToSkillName.Add(30010, "SkillHeroCastGeneric");
		skillIDToSkillName.Add(30011, "SkillHeroCastGeneric");
		skillIDToSkillName.Add(30012, "SkillHeroCastGeneric");
		
		// Runs after both tables are filled, because AttachSkillToCaster looks up
		// skillIDToSkillName.
		AttachHeroSkill();
		
		UpdateHeroTokenLabel(GameUtility.GetGamePlayer()); //hero token label value update
	}
	
	// Update is called once per frame
	void Update () 
	{
		if( _puzzleMain == null ) // don't continue if cannot find UI
			return;
		
		// check for next state change
		if( NextState != SkillState.None )
		{
			// A requested state is applied here and the frame ends, so the new state's per-frame
			// work starts one frame later. Example: OnButtonPressedUse requests UserInput; frame N
			// stores it, and frame N+1 makes the first SendMessage call.
			SkillState prevState = _nextState;
			_state = _nextState;
			_nextState = SkillState.None;
			
			// entering new state
			switch( prevState )
			{
			case SkillState.None:
				break;
			case SkillState.Confirm:
				break;
			case SkillState.UserInput:
				break;
			case SkillState.GemAnimation:
				break;
			case SkillState.AttackAnimation:
				break;
			case SkillState.CastingAnimation:
				break;
			case SkillState.CastingAnimationEnd:
				break;	
			}
			return;
		}
		
		// update current state
		switch( _state )
		{
		case SkillState.None:
			break;
			
		case SkillState.Confirm: // waiting for confirm 
			break;
			
		case SkillState.UserInput: // waiting input
			// Runs every frame while the state is UserInput, so the handler must poll input itself
			// and request the next state.
			UpdateWaitForUserInput();
			break;
			
		case SkillState.GemAnimation:
			break;
			
		case SkillState.AttackAnimation:
			break;
						
		case SkillState.CastingAnimation:
			break;
			
		case SkillState.CastingAnimationEnd:
			// Set directly rather than through NextState, so None is reached in this same frame.
			_state = SkillState.None;
			break;
			
		case SkillState.End: // deal damage
			break;
		}
	}
	
	/// <summary>
	/// Fills the popup's name and description from _skillData and requests Confirm. Labels are
	/// found by child name, and a missing child or label is skipped. _caster is cleared, so skills
	/// started by id run without a caster card.
	/// </summary>
	public void StartSkill( int id )
	{
		_skillId = id;
			
		if( _skillConfirmPopup != null )
		{
			_skillConfirmPopup.SetActive( true );
			Transform transformSkillName = _skillConfirmPopup.transform.Find( "LabelSkillName" );
			
			if( transformSkillName != null )
			{
				UILabel labelSkillName =  transformSkillName.gameObject.GetComponent< UILabel >();
				
				if( labelSkillName != null )
				{
					labelSkillName.text = _skillData[id].Name;
				}
			}
			
			Transform transformDescription = _skillConfirmPopup.transform.Find( "LabelDescription" );
			
			if( transformDescription != null )
			{
				UILabel labelDescription =  transformDescription.gameObject.GetComponent< UILabel >();
				
				if( labelDescription != null )
				{
					labelDescription.text = _skillData[id].Description;
				}
			}
		}
		
		_nextState = SkillState.Confirm;
		_caster = null;
	}
	
	/// <summary>
	/// Works like the id overload, but takes the skill id from the caster card and keeps the card
	/// as _caster.
	/// </summary>
	public void StartSkill( PlayerCard caster )
	{
		_caster = caster;
		_skillId = _caster.SkillId;
				
		if( _skillConfirmPopup != null )
		{
			_skillConfirmPopup.SetActive( true );
			Transform transformSkillName = _skillConfirmPopup.transform.Find( "LabelSkillName" );
			
			if( transformSkillName != null )
			{
				UILabel labelSkillName =  transformSkillName.gameObject.GetComponent< UILabel >();
				
				if( labelSkillName != null )
				{
					labelSkillName.text = _skillData[_skillId].Name;
				}
			}
			
			Transform transformDescription = _skillConfirmPopup.transform.Find( "LabelDescription" );
			
			if( transformDescription != null )
			{
				UILabel labelDescription =  transformDescription.gameObject.GetComponent< UILabel >();
				
				if( labelDescription != null )
				{
					labelDescription.text = _skillData[_skillId].Description;
				}
			}
		}
		
		_nextState = SkillState.Confirm;
	}
	
	/// <summary>
	/// Passes the call to the SkillBase on the hero panel; does nothing if none is attached.
	/// </summary>
	public void closeSkillComfirmationPopup() {
		SkillBase skillBase = _heroSkillPanel.GetComponent<SkillBase>();
		if (skillBase != null) {
			skillBase.closeConformationDialog();
		}	
	}

	/// <summary>
	/// Hides the popup and requests UserInput, which starts the per-frame calls to the skill's
	/// handler.
	/// </summary>
	public void OnButtonPressedUse()
	{
		if( _skillConfirmPopup != null )
		{
			_skillConfirmPopup.SetActive( false );
		}
		
		_nextState = SkillState.UserInput;
	}
	
	/// <summary>
	/// Requests End, which IsActivatingSkill treats as idle; nothing in this class moves out of End
	/// on its own.
	/// </summary>
	public void OnButtonPressedCancel()
	{
		if (!isCancelEnabled) {
			return;
		}
		if( _skillConfirmPopup != null )
		{
			_skillConfirmPopup.SetActive( false );
		}
		
		_nextState = SkillState.End;
	}

	/// <summary>
	/// Calls the method named by the skill's FunctionName on every component of this GameObject;
	/// with default options, Unity logs an error when no component has such a method. This repeats
	/// every frame until the handler changes state.
	/// </summary>
	void UpdateWaitForUserInput() // wait for user to input
	{
		// use reflection to call dynamic function
		gameObject.SendMessage( _skillData[_skillId].FunctionName );
	}
	
	/// <summary>
	/// NextState is not considered. Right after StartSkill, before the next Update, this still
	/// returns false because _state has not yet left None.
	/// </summary>
	public bool IsActivatingSkill()
	{
		if( _state != SkillState.None && _state != SkillState.End )
			return true;
		
		return false;
	}

	/// <summary>
	/// Requests End like cancel does, but without the isCancelEnabled check and without touching
	/// the popup.
	/// </summary>
	public void EndSkillCast()
	{
		_nextState = SkillState.End;
	}
	
	//new functions of skill casting
	public void UseSkillWithCaster(uint skillID, GameObject casterObject) {
		bool showConfirmationPopup = false; //by pass confirmation popup
		SkillBase skillObject = AttachSkillToCaster(skillID, casterObject, showConfirmationPopup);
	}
	
	/// <summary>
	/// Picks the component type by name, adds it, and initializes it with the ID as soon as
	/// AddComponent returns, before Unity calls its Start. Example: ID 30002 adds
	/// SkillHeroCastGeneric, while an ID absent from the table, such as 40000, adds
	/// SkillCastGeneric.
	/// </summary>
	public SkillBase AttachSkillToCaster(uint skillID, GameObject casterObject, bool showConfirmationPopup = true) {
		string skillName;
		if (!skillIDToSkillName.ContainsKey(skillID)) {
			skillName = "SkillCastGeneric";
		} else {
			skillName = skillIDToSkillName[skillID];	
		}
		SkillBase skillObject = casterObject.AddComponent(skillName) as SkillBase;
		skillObject.initializeWithSkillID(skillID, showConfirmationPopup);
		return skillObject;
	}
	
	/// <summary>
	/// Adds the talent effect and returns it without calling initializeWithSkillID.
	/// </summary>
	public SkillBase AttachTalent(GameObject targetObject) {
		SkillBase skillObject = targetObject.AddComponent("StatusEffectTalentBonus") as SkillBase;		
		return skillObject;
	}
	
	//hardcoded ID for hero skills
	public void AttachHeroSkill() {
		// Hero.Hiro is used unless a player with battleData exists and tutorialStep is not 0, so
		// at step 0 the panel always gets ID 30009.
		Hero currentHero = Hero.Hiro;
		if (GameUtility.GetGamePlayer() != null &&
			GameUtility.GetGamePlayer().tutorialStep != 0 &&
			GameUtility.GetGamePlayer().battleData != null) 
		{
			currentHero = (Hero)(GameUtility.GetGamePlayer().battleData.heroID);	
		}
		switch (currentHero) {
		case Hero.Hiro:
			AttachSkillToCaster(30009, _heroSkillPanel.gameObject); //Hiro 30009
			break;
		case Hero.HoneyLemon:
			AttachSkillToCaster(30002, _heroSkillPanel.gameObject); //Honey Lemon 30002
			break;
		case Hero.Fred:
			AttachSkillToCaster(30008, _heroSkillPanel.gameObject); //Fred 30008
			break;
		case Hero.GoGoTamago:
			AttachSkillToCaster(30007, _heroSkillPanel.gameObject); //Go Go 30007
			break;
		case Hero.WasabiNoGinger:
			AttachSkillToCaster(30005, _heroSkillPanel.gameObject); //Wasabi 30005  
			break;
		case Hero.Baymax:
			AttachSkillToCaster(30006, _heroSkillPanel.gameObject); //Baymax 30006
			break;
		default:
			AttachSkillToCaster(30009, _heroSkillPanel.gameObject);
			break;
		}
		// Takes the first SkillBase on the panel and makes its confirm callback spend the hero
		// power.
		SkillBase heroSkillObj = _heroSkillPanel.GetComponent<SkillBase>();
		heroSkillObj.skillCastFromConfirmationDialogDelegate = OnHeroSkillUsed;
	}

	/// <summary>
	/// Checks run in order, and any failure returns silently, except the per-hero restriction
	/// check, which may show a blocker popup first. Power is not spent here; OnHeroSkillUsed spends
	/// it when the dialog actually casts.
	/// </summary>
	public void UseHeroSkill() {
		if(!CheckHeroSkillRestrictions()) {
			return;
		}
		
		if( isHeroSkillEnabled == false )		// disable hero skill during charging underscore effect
			return;
		if( base.GetComponent<PuzzleMain>().isDoingTransitionBetweenBattle )
			return;
		if( !base.GetComponent<PuzzleMain>().areALLGemsEnabled )
			return;
		
		// With no power left, the board is blocked and the shop popup opens;
		// OnBuyHeroPowerClosedClicked lifts the blocker and re-enables the gems when the popup
		// closes.
		if (GameUtility.GetGamePlayer().hero_power == 0) {
			PuzzleBlocker.Instance.SetBlockerActive(true);
			_puzzleMain.SetGemState(false);
			_puzzleMain.UnBindBack();
			EvbeDor.Service.Get<PopupService>().ShowShopBuyHeroPowerPopup();
		} else {
			// tutorialController can be null; when present, it can refuse the skill or have its
			// popup hidden before the dialog opens.
			if (tutorialController) {
				if( tutorialController.disableHeroSkill )
					return;

				if (tutorialController.IsTutorialHasSequence()){
					tutorialController.HideTutorialPopup();	
				}
				
			}
			SkillBase skillBase = _heroSkillPanel.GetComponent<SkillBase>();
			if (skillBase != null) {
				skillBase.LaunchConfirmationDialog(true);
			}
		}
	}
	
	/// <summary>
	/// Runs on every close of the shop popup. If a tutorial sequence is active and the player still
	/// has zero power, the tutorial is ended, since UseHeroSkill would keep opening the shop
	/// instead of the dialog.
	/// </summary>
	void OnBuyHeroPowerClosedClicked(params object[] param) {
		if (_puzzleMain.Tutorial != null
			&& _puzzleMain.Tutorial.IsTutorialHasSequence()
			&& GameUtility.GetGamePlayer().hero_power == 0) {
			//force end tutorial
			_puzzleMain.Tutorial.ForceEndTutorial();
		}
		
		PuzzleBlocker.Instance.SetBlockerActive(false);
		_puzzleMain.SetGemState(true);
	}
	
	/// <summary>
	/// Skill input handler. On the frame the Fire1 button goes down, a tile under the touch has its
	/// row destroyed and AttackAnimation is requested; touches on non-tiles are ignored, and
	/// polling continues on the next frame.
	/// </summary>
	void DestroyRowInput()
	{
		if (Input.GetButtonDown("Fire1"))
		{
            GameObject objectUnderTouch = _puzzleMain.GetObjectUnderTouch();
			if( objectUnderTouch == null ) // not a valid tile
				return;
			
			Tile tile = objectUnderTouch.GetComponent<Tile>();
			if( tile == null ) // not a valid tile
				return;
			
			_puzzleMain.DestroyRow( tile );
			_nextState = SkillState.AttackAnimation;
			
		}
	}
	
	/// <summary>
	/// Same as DestroyRowInput, but destroys the tile's column.
	/// </summary>
	void DestroyColumnInput()
	{
		if (Input.GetButtonDown("Fire1"))
		{
            GameObject objectUnderTouch = _puzzleMain.GetObjectUnderTouch();
			if( objectUnderTouch == null ) // not a valid tile
				return;

			Tile tile = objectUnderTouch.GetComponent<Tile>();
			if( tile == null ) // not a valid tile
				return;
			
			_puzzleMain.DestroyColumn( tile );
			_nextState = SkillState.AttackAnimation;
		}
	}

	/// <summary>
	/// Reacts only to touches on an object with an EnemyController, attacking it through _caster
	/// with a value of 1000; _caster must be non-null.
	/// </summary>
	void DealDamageToTarget()
	{
		if ( Input.GetButtonDown("Fire1") )
		{
            GameObject objectUnderTouch = _puzzleMain.GetObjectUnderTouch();
			if( objectUnderTouch == null ) // not a valid tile
				return;
			
			EnemyController target = objectUnderTouch.GetComponent<EnemyController>();
			if( target == null ) // not a valid tile
				return;
			
			_caster.AttackNormal( 1000, objectUnderTouch ); // deal strong damage
		}
	}
	
	/// <summary>
	/// Ignores its argument and reads hero_power from the current GamePlayer; if none exists, the
	/// label keeps its old text.
	/// </summary>
	void UpdateHeroTokenLabel(GamePlayer gamePlayer) {
		if (GameUtility.GetGamePlayer() != null) {
			_heroSkillAmountLeftLabel.text = GameUtility.GetGamePlayer().hero_power.ToString();
		}
		
	}
	
	/// <summary>
	/// Zero clears the label rather than showing 0, which is why CheckHeroSkillRestrictions parses
	/// it only while the button is disabled.
	/// </summary>
	void UpdateHeroSkillTurnsLeftLabel(int turnsLeft) {
		if (turnsLeft != 0) {
			heroActivatedSkillTurnsLabel.text = turnsLeft.ToString();
		} else {
			heroActivatedSkillTurnsLabel.text = string.Empty;	
		}
	
	}
	
	/// <summary>
	/// Set as the hero SkillBase's confirmation callback in AttachHeroSkill; spends exactly one
	/// hero power and counts the use.
	/// </summary>
	void OnHeroSkillUsed() {
		GameUtility.GetGamePlayer().DeductHeroPower(1);
		
		BattleAchievementTracker.Instance.HeroSkillsUsed++;
	}
	
	/// <summary>
	/// Always re-enables, which restarts the enable tween, and leaves the turns label unchanged.
	/// </summary>
	public void OnHeroSkillExpired() {
		EnableHeroSkillButton(true);
	}
	
	/// <summary>
	/// The enabled flag guards each switch, so a tween plays only on a change. Example: counter 3
	/// while enabled disables the button and shows 3; then 2 just shows 2; then 0 while disabled
	/// re-enables the button and clears the label; 0 while enabled only clears it.
	/// </summary>
	public void OnTurnsCounterChange(int counter) {
		if (counter > 0 && heroSkillButtonEnabled == true) {
			EnableHeroSkillButton(false);
			UpdateHeroSkillTurnsLeftLabel(counter);
			
		} else if (counter == 0 && heroSkillButtonEnabled == false) {
			EnableHeroSkillButton(true);
			UpdateHeroSkillTurnsLeftLabel(counter);
		} else {
			UpdateHeroSkillTurnsLeftLabel(counter);
		}
	}
	
	/// <summary>
	/// Tracks which look is shown. It becomes false only on a positive turns counter, which also
	/// puts that number in the turns label.
	/// </summary>
	private bool heroSkillButtonEnabled = true;
	/// <summary>
	/// Each branch builds a three-step sequence whose tweens play one after another: a 1 s elastic
	/// shrink to 1%, an instant alpha change on the count label, then a 1 s elastic grow to the
	/// stored scale, about 2 s in all. Enabling hides the activated node and restores the count;
	/// disabling does the reverse.
	/// </summary>
	private void EnableHeroSkillButton(bool isEnable) {
		heroSkillButtonEnabled = isEnable;
		
		if (activatedSkillSequence != null) {
			activatedSkillSequence.Kill();
			activatedSkillSequence = null;
		}
		
		if (isEnable) {
			activatedSkillSequence = new Sequence();
			
			activatedSkillSequence.Append(HOTween.To(heroActivatedSkill.transform, 1f,
													 new TweenParms()
														.Prop("localScale", heroActivedSkillOriginalScale*0.01f)
														.Ease(EaseType.EaseInElastic)
													)
										 );
			
			activatedSkillSequence.Append(HOTween.To(_heroSkillAmountLeftLabel, 0f,
													new TweenParms()
													.Prop("alpha", 1f)
													)
										);
			
			activatedSkillSequence.Append(HOTween.To(_heroSkillAmountLeftLabel.transform, 1f,
													new TweenParms()
													.Prop ("localScale", _heroSkillAmountLeftLabelOriginalScale)
													.Ease(EaseType.EaseOutElastic)
													)
										);
			activatedSkillSequence.Play();
			// The SkillBase state is set at once, not after the tween finishes.
			_heroSkillPanel.GetComponent<SkillBase>().state = SkillBase.State.Idle;	

		} else {
			activatedSkillSequence = new Sequence();
			activatedSkillSequence.Append(HOTween.To(_heroSkillAmountLeftLabel.transform, 1f,
													new TweenParms()
													.Prop("localScale", _heroSkillAmountLeftLabelOriginalScale*0.01f)
													.Ease(EaseType.EaseInElastic)
													)
										);
			
			activatedSkillSequence.Append(HOTween.To(_heroSkillAmountLeftLabel, 0f,
													new TweenParms()
													.Prop("alpha", 0)
													)
										);
			
			activatedSkillSequence.Append(HOTween.To(heroActivatedSkill.transform, 1f,
													new TweenParms()
													.Prop ("localScale", heroActivedSkillOriginalScale)
													.Ease(EaseType.EaseOutElastic)
													)
										);
			activatedSkillSequence.Play();
			_heroSkillPanel.GetComponent<SkillBase>().state = SkillBase.State.FullyCharged;	
		}
		
	}
	
	/// <summary>
	/// Shows or hides the first UILabel found under the panel and sets the flag that UseHeroSkill
	/// checks; SkillBase state is not changed.
	/// </summary>
	public void SetHeroSkillEnabled(bool isEnabled) {
		UILabel alert = _heroSkillPanel.GetComponentInChildren<UILabel>();
		alert.gameObject.SetActive(isEnabled);
		isHeroSkillEnabled = isEnabled;
	}
	
	/// <summary>
	/// Besides returning the sprite name, this activates the sprite and moves the turns label to
	/// the second position at scale 36. Only Hero.Fred hides the sprite and uses the first position
	/// at scale 42. It reads battleData.heroID whatever tutorialStep is.
	/// </summary>
	public string GetHeroSkillSpriteName() {
		Hero currentHero = Hero.Hiro;
		if (GameUtility.GetGamePlayer() != null
			&& GameUtility.GetGamePlayer().battleData != null) 
		{
			currentHero = (Hero)(GameUtility.GetGamePlayer().battleData.heroID);	
		}
		string spriteName = string.Empty;
		heroActivatedSkillSprite.gameObject.SetActive(true);
		heroActivatedSkillTurnsLabel.transform.position = heroSkillTurnsLabelPos2.transform.position;
		heroActivatedSkillTurnsLabel.transform.localScale = new Vector3(36,36,1);
		switch (currentHero) {
		case Hero.Hiro:
			spriteName = "AoE";
			break;
		case Hero.HoneyLemon:
			spriteName = "match3power";
			// Only this case activates heroActivatedSkill here.
			heroActivatedSkill.SetActive(true);
			break;
		case Hero.Fred:
			spriteName = string.Empty;
			heroActivatedSkillSprite.gameObject.SetActive(false);
			heroActivatedSkillTurnsLabel.transform.position = heroSkillTurnsLabelPos1.transform.position;
			heroActivatedSkillTurnsLabel.transform.localScale = new Vector3(42,42,1);
			break;
		case Hero.GoGoTamago:
			spriteName = "enemy_counter/st_icon";
			break;
		case Hero.WasabiNoGinger:
			spriteName = "attack_up";
			break;
		case Hero.Baymax:
			spriteName = "icon_recover_HP";
			break;
		default:
			spriteName = string.Empty;
			break;
		}
		return spriteName;
	}
	
	/// <summary>
	/// Returns whether the hero skill may be used now, with a rule per hero. Hiro, WasabiNoGinger
	/// and the default case only check the button flag and show nothing; the other heroes show a
	/// blocker popup when they refuse. It needs a GamePlayer with battleData.
	/// </summary>
	private bool CheckHeroSkillRestrictions() {
		Hero currentHero = (Hero)(GameUtility.GetGamePlayer().battleData.heroID);
		switch (currentHero) {
		case Hero.Hiro:
			return heroSkillButtonEnabled;
		case Hero.HoneyLemon:
			// Whenever the flag is false, the turns label holds a positive count, so int.Parse
			// sees a number. The count selects the text form, and the label text is then formatted
			// into it.
			if (!heroSkillButtonEnabled) {
				//just for English
				string info = Text.Get("HERO_SKL_ACTIVE_DESC", TextSubjectVerbAgreement.SINGULAR);
				string title = string.Format(Text.Get("HERO_SKL_ACTIVE_HEADER", int.Parse(heroActivatedSkillTurnsLabel.text)),
				                             heroActivatedSkillTurnsLabel.text);
				_puzzleMain.ToggleHeroSkillBlockerPopup(title, info);
				return false;
			}
			return true;
		case Hero.Fred:
			// Allowed if any enemy in the wave has no DOT, or has a DOT whose caster lacks
			// SkillHeroCastGeneric. Example: two enemies that each have only a hero-cast DOT reach
			// the popup; if the second also had a DOT from another caster, this returns true. An
			// empty wave also reaches the popup.
			List<EnemyController> currentWave = _puzzleMain.waveManager.CurrentWave;
			foreach (EnemyController enemy in currentWave) {
				StatusEffectDOT[] dotArray = enemy.GetComponents<StatusEffectDOT>();
				if (dotArray == null || dotArray.Length == 0) {
					return true; //at least one enemy doesn't have DOT applied
				}
				foreach (StatusEffectDOT dot in dotArray) {
					SkillHeroCastGeneric fredSkill = dot.SkillCaster.GetComponent<SkillHeroCastGeneric>();
					if (fredSkill != null) {
						//that the enemy is affected by a Fred skill
						continue;	
					}
					return true; //affected by another DOT that is not from hero skill
				}
			}
			//else there is a fred temporary DOT
			string title1 = Text.Get("FRED_SKL_RESTRICT_HEADER", TextSubjectVerbAgreement.SINGULAR);
			string info1 = Text.Get("FRED_SKL_RESTRICT_DESC", TextSubjectVerbAgreement.SINGULAR);
			_puzzleMain.ToggleHeroSkillBlockerPopup(title1, info1);
			return false;
		case Hero.GoGoTamago:
			// Allowed only if some party member has a SkillCastGeneric in the Charging state, not
			// counting those with energyToCharge 1; an empty party, or one with no charging skill,
			// gets the popup.
			List<PlayerCard> party = _puzzleMain.player.playerCardsList;
			foreach (PlayerCard partyMember in party) {
				SkillCastGeneric[] capacities = partyMember.GetComponents<SkillCastGeneric>();
				foreach (SkillCastGeneric capacity in capacities) {
					if (capacity.energyToCharge == 1) { // filter out hero capacities
						continue;
						}
					if (capacity.state == SkillBase.State.Charging) {
						return true; // at least one member has a charging skill
					}
				}
			}
			string title2 = Text.Get("GOGO_SKL_RESTRICT_HEADER", TextSubjectVerbAgreement.SINGULAR);
			string info2 = Text.Get("GOGO_SKL_RESTRICT_DESC", TextSubjectVerbAgreement.SINGULAR);
			_puzzleMain.ToggleHeroSkillBlockerPopup(title2, info2);
			return false;
		case Hero.WasabiNoGinger:
			return heroSkillButtonEnabled;
		case Hero.Baymax:
			// Same rule and popup as Hero.HoneyLemon.
			if (!heroSkillButtonEnabled) {
				//just for English
				string info4 = Text.Get("HERO_SKL_ACTIVE_DESC", TextSubjectVerbAgreement.SINGULAR);
				string title4 = string.Format(Text.Get("HERO_SKL_ACTIVE_HEADER", int.Parse(heroActivatedSkillTurnsLabel.text)),
				                             heroActivatedSkillTurnsLabel.text);
				_puzzleMain.ToggleHeroSkillBlockerPopup(title4, info4);
				return false;
			}
			return true;
		default:
			return heroSkillButtonEnabled;
		}
	}
}
