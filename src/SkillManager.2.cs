/*
 * Drives skill casting in the puzzle scene through a two-step state machine and runs the hero
 * skill button. Callers request a state by writing _nextState. Update commits it on one frame and
 * runs that state's per-frame work from the next, where UserInput repeatedly sends the chosen
 * SkillData entry's FunctionName as a message to this GameObject. Skills are attached as
 * components by class name, taken from skillIDToSkillName with SkillCastGeneric as fallback. For
 * the hero skill, AttachHeroSkill picks a skill ID per hero, UseHeroSkill puts hero-specific,
 * board, power and tutorial checks before the confirmation dialog, and OnTurnsCounterChange swaps
 * the hero-power count for a turns-left display while the effect lasts.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using MiniJSON;
using System;
using Holoville.HOTween;

public class SkillManager : MonoBehaviour
{
    /// <summary>
    /// Phases of a cast; IsActivatingSkill treats None and End as idle and every other value as a
    /// cast in progress.
    /// </summary>
    public enum SkillState : int
    {
        None = 0,
        Confirm,
        UserInput,
        GemAnimation,
        AttackAnimation,
        CastingAnimation,
        CastingAnimationEnd,
        End
    }
    public enum TargetType : int
    {
        enumTargetTypeNone = 0,
        enumTargetTypeGroupMember = 1,
        enumTargetTypeSingleEnemy = 2,
        enumTargetTypeAllEnemies = 3,
        enumTargetTypeSinglePlayer = 4,
        enumTargetTypeBoard = 5
    };

    /// <summary>
    /// Values are explicit and not contiguous, so stored ints must match these numbers rather than
    /// declaration order.
    /// </summary>
    public enum TargetEffectType : int
    {
        enumTargetEffectTypeGreen = 3,
        enumTargetEffectTypePink = 4,
        enumTargetEffectTypeRed = 5,
        enumTargetEffectTypeBlue = 6,
        enumTargetEffectTypePurple = 7,
        enumTargetEffectTypeYellow = 8,
        enumTargetEffectTypeTypeI = 10,
        enumTargetEffectTypeTypeII = 11,
        enumTargetEffectTypeTypeIII = 12,
        enumTargetEffectTypeTypeIV = 13,
        enumTargetEffectTypeTypeV = 14,
        enumTargetEffectTypeTypeVI = 15,
        enumTargetEffectTypeAllElements = 99
    };

    private PuzzleMain _puzzleMain;
    /// <summary>
    /// Committed phase; Update copies a pending _nextState into it.
    /// </summary>
    public SkillManager.SkillState _state;
    /// <summary>
    /// Pending request written by StartSkill, the button handlers and the input routines; None
    /// means no request, so None itself can never be requested through it.
    /// </summary>
    private SkillManager.SkillState _nextState;
    /// <summary>
    /// Key into _skillData for the cast in progress, set by either StartSkill overload.
    /// </summary>
    private int _skillId;
    public UIPanel _heroSkillPanel;
    public GameObject _heroSkillIconNode;
    public UILabel _heroSkillAmountLeftLabel;
    /// <summary>
    /// Captured in Start before any tween runs, so the show and hide sequences can scale the count
    /// label back to its real size.
    /// </summary>
    private Vector3 _heroSkillAmountLeftLabelOriginalScale;

    public GameObject heroActivatedSkill;
    public UILabel heroActivatedSkillTurnsLabel;
    public GameObject heroSkillTurnsLabelPos1;
    public GameObject heroSkillTurnsLabelPos2;
    public UISprite heroActivatedSkillSprite;
    /// <summary>
    /// Real scale of the active-skill indicator, captured in Start before the indicator is shrunk
    /// to 1%.
    /// </summary>
    private Vector3 heroActivedSkillOriginalScale;
    /// <summary>
    /// The one running show or hide sequence; EnableHeroSkillButton kills it before building a new
    /// one, so two sequences never tween the same transforms.
    /// </summary>
    private Sequence activatedSkillSequence;

    /// <summary>
    /// Card casting the current ally skill: StartSkill(int) clears it, StartSkill(PlayerCard) sets
    /// it, and DealDamageToTarget attacks through it.
    /// </summary>
    private PlayerCard _caster;
    private TutorialController tutorialController;

    public GameObject _skillConfirmPopup;
    public Dictionary<int, SkillData> SkillDataDict
    {
        get { return _skillData; }
    }

    /// <summary>
    /// Maps hero skill IDs to the SkillBase class name that AttachSkillToCaster adds; IDs not
    /// listed here use SkillCastGeneric.
    /// </summary>
    private  Dictionary<uint,string> skillIDToSkillName =new Dictionary<uint, string>();
    
	public SkillManager.SkillState CurrentState
    {
        get { return _state; }
        private set { _state = value; }
    }
    public SkillManager.SkillState NextState
    {
        get { return _nextState; }
        set { _nextState = value; }
    }

    public bool ActivatingSkill
    {
        get;
        set;
    }

    /// <summary>
    /// Cleared by SetHeroSkillEnabled; UseHeroSkill returns early while it is false.
    /// </summary>
    private bool isHeroSkillEnabled = true;
    /// <summary>
    /// Read only by OnButtonPressedCancel, which ignores presses while it is false.
    /// </summary>
    public bool isCancelEnabled = true;

    /// <summary>
    /// False while the hero skill's effect counts down turns; OnTurnsCounterChange and
    /// EnableHeroSkillButton keep it in step with which label is shown.
    /// </summary>
    private bool heroSkillButtonEnabled = true;

    /// <summary>
    /// Subscribes to hero power changes and to the static shop-popup close callback; OnDisable
    /// removes both, so the static event stops calling a disabled manager. If no player exists yet,
    /// the label gets no live updates.
    /// </summary>
    void OnEnable()
    {
        GamePlayer gamePlayer = GameUtility.GetGamePlayer();

        if ( gamePlayer != null )
        {
            gamePlayer.OnHeroPowerAmountChanged += UpdateHeroTokenLabel;
        }

        ShopBuyHeroPowerPopupHandler.closeCallback += OnBuyHeroPowerClosedClicked;
    }

    void OnDisable()
    {
        GamePlayer gamePlayer = GameUtility.GetGamePlayer();

        if ( gamePlayer != null )
        {
            gamePlayer.OnHeroPowerAmountChanged -= UpdateHeroTokenLabel;
        }
        ShopBuyHeroPowerPopupHandler.closeCallback -= OnBuyHeroPowerClosedClicked;
    }

    /// <summary>
    /// Order matters here. Original scales are read before the indicator is shrunk to 1%, so it
    /// starts hidden. skillIDToSkillName is filled before AttachHeroSkill, which would otherwise
    /// fall back to SkillCastGeneric for 30009.
    /// </summary>
    void Start () 
    {
        ActivatingSkill = false;

        _state = SkillState.None;
        _puzzleMain = gameObject.GetComponent<PuzzleMain>();

        tutorialController = FindObjectOfType(typeof(TutorialController)) as TutorialController;

        _heroSkillAmountLeftLabelOriginalScale = _heroSkillAmountLeftLabel.transform.localScale;

        heroActivedSkillOriginalScale = heroActivatedSkill.transform.localScale;
        heroActivatedSkill.transform.localScale *= 0.01f;
        heroActivatedSkillSprite.spriteName = GetHeroSkillSpriteName( );

        // Sparse ID table used by StartSkill and UpdateWaitForUserInput; a lookup of an ID missing
        // here throws KeyNotFoundException.
        _skillData.Add(  1, new SkillData(  1, "StatusEffectIncreaseStats"   , string.Empty, string.Empty ) );
        _skillData.Add(  2, new SkillData(  2, "StatusEffectHealOverTime"    , string.Empty, string.Empty ) );
        _skillData.Add(  3, new SkillData(  3, "StatusEffectGravity"         , string.Empty, string.Empty ) );
        _skillData.Add(  4, new SkillData(  4, "StatusEffectDirectDamage"    , string.Empty, string.Empty ) );
        _skillData.Add( 14, new SkillData( 14, "StatusEffectLeechOnDeath"    , string.Empty, string.Empty ) );
        _skillData.Add( 15, new SkillData( 15, "StatusEffectHealOnWaveStart" , string.Empty, string.Empty ) );
        _skillData.Add( 16, new SkillData( 16, "StatusEffectImmunity"        , string.Empty, string.Empty ) );
        _skillData.Add( 17, new SkillData( 17, "StatusEffectTwilight"        , string.Empty, string.Empty ) );
        _skillData.Add( 23, new SkillData( 23, "StatusEffectOnHitRecoverHP"  , string.Empty, string.Empty ) );
        _skillData.Add( 24, new SkillData( 24, "StatusEffectEnemyColorChange", string.Empty, string.Empty ) );
        _skillData.Add( 26, new SkillData( 26, "StatusEffectReflect"         , string.Empty, string.Empty ) );
        _skillData.Add( 27, new SkillData( 27, "StatusEffectSingleToMulti"   , string.Empty, string.Empty ) );
        _skillData.Add( 34, new SkillData( 34, "StatusEffectPreventDeath"    , string.Empty, string.Empty ) );
        _skillData.Add( 35, new SkillData( 35, "StatusEffectConvertGems"     , string.Empty, string.Empty ) );
        _skillData.Add( 37, new SkillData( 37, "StatusEffectIncreaseComboBonus" , string.Empty, string.Empty ) );
        _skillData.Add( 38, new SkillData( 38, "StatusEffectIncAtkViaMoreThanGemBurst", string.Empty, string.Empty ) );
        _skillData.Add( 39, new SkillData( 39, "StatusEffectIncAtkViaTotalGemBurst", string.Empty, string.Empty ) );
        _skillData.Add( 42, new SkillData( 42, "StatusEffectDelayTurns"      , string.Empty, string.Empty ) );
        _skillData.Add( 43, new SkillData( 43, "StatusEffectRally"           , string.Empty, string.Empty ) );
        _skillData.Add( 44, new SkillData( 44, "StatusEffectInstantKill"     , string.Empty, string.Empty ) );
        _skillData.Add( 46, new SkillData( 46, "StatusEffectRefreshActiveSkills", string.Empty, string.Empty ) );
        _skillData.Add( 47, new SkillData( 47, "StatusEffectDOT"             , string.Empty, string.Empty ) );

        // IDs 30001 through 30009 all map to the same hero cast class; a repeated key would make
        // Add throw.
        skillIDToSkillName.Add(30001, "SkillHeroCastGeneric");
        skillIDToSkillName.Add(30002, "SkillHeroCastGeneric");
        skillIDToSkillName.Add(30003, "SkillHeroCastGeneric");
        skillIDToSkillName.Add(30004, "SkillHeroCastGeneric");
        skillIDToSkillName.Add(30005, "SkillHeroCastGeneric");
        skillIDToSkillName.Add(30006, "SkillHeroCastGeneric");
        skillIDToSkillName.Add(30007, "SkillHeroCastGeneric");
        skillIDToSkillName.Add(30008, "SkillHeroCastGeneric");

		
		skillIDToSkillName.Add(30009, "SkillHeroCastGeneric");
		
        AttachHeroSkill();

        // Fills the count label once now rather than waiting for an OnHeroPowerAmountChanged
        // event.
        UpdateHeroTokenLabel(GameUtility.GetGamePlayer());
    }

    /// <summary>
    /// Returns at once until Start has found PuzzleMain on this GameObject, so no state runs
    /// without the puzzle.
    /// </summary>
    void Update () 
    {
        if (_puzzleMain == null)
        {
            return;
        }
        // A pending request is committed and the frame ends, so the new state's work starts on the
        // next frame. For example, OnButtonPressedUse sets UserInput, the next Update makes it
        // current, and only the Update after that first calls UpdateWaitForUserInput.
        if (_nextState != SkillState.None)
        {
            SkillState temp = _nextState;
            _state = _nextState;
            _nextState = SkillState.None;
            switch (temp)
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
        switch (_state)
        {
        case SkillState.None:
            break;
        case SkillState.Confirm:
            break;    
        case SkillState.UserInput:
                // Runs every frame in UserInput, so the messaged routine is polled until it
                // requests another state.
                UpdateWaitForUserInput();
                break;
           
        case SkillState.GemAnimation:
            break;
        case SkillState.AttackAnimation:
            break;
            
        case SkillState.CastingAnimation:
                break;
            case SkillState.CastingAnimationEnd:
                // CastingAnimationEnd lasts one frame before returning to None; End holds until a
                // new request arrives.
                _state = SkillState.None;
                break;
            case SkillState.End:
                break;
        }
    }
    
    /// <summary>
    /// Fills the confirmation popup's name and description from _skillData when the popup and its
    /// labels exist, then requests Confirm for the next Update. The lookup happens only when a
    /// label is found, so an unknown id throws here only in that case.
    /// </summary>
    public void StartSkill(int id)
    {
        _skillId = id;
        
        if (_skillConfirmPopup != null)
        {
            _skillConfirmPopup.SetActive(true);
            Transform name = _skillConfirmPopup.transform.Find("LabelSkillName");
            if (name != null)
            {
                UILabel label = name.gameObject.GetComponent<UILabel>();
                if (label != null)
                {
                    label.text = _skillData[id].Name;
                }
            }
            Transform description = _skillConfirmPopup.transform.Find("LabelDescription");
            if (description != null)
            {
                UILabel label = description.gameObject.GetComponent<UILabel>();
                if (label != null)
                {
                    label.text = _skillData[id].Description;
                }
            }

        }
        
        _nextState = SkillState.Confirm;
        _caster = null;
    }
    
    /// <summary>
    /// Same flow as the id overload, but takes the id from the caster and keeps the caster for
    /// routines such as DealDamageToTarget.
    /// </summary>
    public void StartSkill(PlayerCard caster)
    {
        _caster = caster;
        _skillId = _caster.SkillId;

        if (_skillConfirmPopup != null)
        {
            _skillConfirmPopup.SetActive(true);
            Transform name = _skillConfirmPopup.transform.Find("LabelSkillName");
            if (name != null)
            {
                UILabel label = name.gameObject.GetComponent<UILabel>();
                if (label != null)
                {
                    label.text = _skillData[_skillId].Name;
                }
            }
            Transform description = _skillConfirmPopup.transform.Find("LabelDescription");
            if (description != null)
            {
                UILabel label = description.gameObject.GetComponent<UILabel>();
                if (label != null)
                {
                    label.text = _skillData[_skillId].Description;
                }
            }

        }
        
        _nextState = SkillState.Confirm;
    }
    /// <summary>
    /// Delegates to the hero panel's SkillBase and does nothing if none is attached.
    /// </summary>
    public void closeSkillComfirmationPopup()
    {
        SkillBase skill = _heroSkillPanel.GetComponent<SkillBase>();
        if (skill != null)
        {
            skill.closeConformationDialog();
        }
    }

    /// <summary>
    /// Hides the popup and moves on to UserInput, where the skill's routine starts being messaged
    /// every frame.
    /// </summary>
    public void OnButtonPressedUse()
    {
        if (_skillConfirmPopup != null)
        {
            _skillConfirmPopup.SetActive(false);
        }
        
        _nextState = SkillState.UserInput;
    }
    
    /// <summary>
    /// Requests End, which IsActivatingSkill reports as idle once Update commits it.
    /// </summary>
    public void OnButtonPressedCancel()
    {
        if (isCancelEnabled == false)
        {
            return;
        }
        
        if (_skillConfirmPopup != null)
        {
            _skillConfirmPopup.SetActive(false);
        }
        _nextState = SkillState.End;
    }
	
    
    /// <summary>
    /// SendMessage calls the named method on the components of this GameObject; Unity logs an error
    /// when none has it.
    /// </summary>
    private void UpdateWaitForUserInput()
    {
        gameObject.SendMessage(_skillData[_skillId].FunctionName);
    }
    
    public bool IsActivatingSkill()
    {
        if ((_state == SkillState.None) || (_state == SkillState.End))
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// IsActivatingSkill keeps returning true until the next Update commits End.
    /// </summary>
    public void EndSkillCast()
    {
        _nextState = SkillState.End;
    }

    /// <summary>
    /// Attaches the skill without a confirmation popup; the returned component is not kept.
    /// </summary>
    public void UseSkillWithCaster(uint skillID, GameObject casterObject)
    {
        bool showConfirmationPopup = false;
        SkillBase skillCast = AttachSkillToCaster(skillID, casterObject, showConfirmationPopup);
    }

    /// <summary>
    /// Adding by class name creates a new component on every call, and the named class must derive
    /// from SkillBase for the cast to give an object to initialize. Example: 30002 resolves to
    /// SkillHeroCastGeneric, while an ID such as 12 resolves to SkillCastGeneric.
    /// </summary>
    public SkillBase AttachSkillToCaster(uint skillID, GameObject casterObject, bool showConfirmationPopup = true)
    {
        string skillScript = "";

        if (!skillIDToSkillName.ContainsKey(skillID))
        {
            skillScript = "SkillCastGeneric";
        }
        else
        {
            skillScript = skillIDToSkillName[skillID];
        }

        SkillBase skill = casterObject.AddComponent( skillScript ) as SkillBase;
        skill.initializeWithSkillID(skillID,showConfirmationPopup);
        
        return skill;
    }

    /// <summary>
    /// Uses the default hero (skill 30009) unless the player exists with a nonzero tutorialStep, in
    /// which case the hero comes from QuestStatus.m_currenthID; values no case matches also fall to
    /// 30009.
    /// </summary>
    public void AttachHeroSkill( )
    {
        Hero hero = Hero.Hiro;
        
        if (GameUtility.GetGamePlayer() != null)
        {
            if (GameUtility.GetGamePlayer().tutorialStep != 0)
            {
                hero = (Hero)System.Convert.ToInt32(QuestStatus.m_currenthID);
            }
        }

        switch (hero)
        {
            case Hero.Hiro:
            default:
                AttachSkillToCaster(30009,_heroSkillPanel.gameObject);
                break;
            case Hero.HoneyLemon:
                AttachSkillToCaster(30002, _heroSkillPanel.gameObject);
                break;
            case Hero.Fred:
                AttachSkillToCaster(30008, _heroSkillPanel.gameObject);
                break;
            case Hero.GoGoTamago:
                AttachSkillToCaster(30007, _heroSkillPanel.gameObject);
                break;
            case Hero.WasabiNoGinger:
                AttachSkillToCaster(30005, _heroSkillPanel.gameObject);
                break;
            case Hero.Baymax:
                AttachSkillToCaster(30006, _heroSkillPanel.gameObject);
                break;
        }

        // Routes a confirmed cast to OnHeroSkillUsed, which charges one hero power.
        SkillBase skillBase = _heroSkillPanel.GetComponent<SkillBase> ();
        skillBase.skillCastFromConfirmationDialogDelegate = OnHeroSkillUsed;
    }
    
    /// <summary>
    /// Checks run in this order, and each can end the call: hero restrictions (which may show their
    /// own blocker popup), the enabled flag, battle transition, gem lock, hero power and tutorial.
    /// Only then does the panel's SkillBase open its dialog, and power is deducted after
    /// confirmation through OnHeroSkillUsed.
    /// </summary>
    public void UseHeroSkill( )
    {
        if ( !CheckHeroSkillRestrictions() )
        {
            return;
        }
        
        if (!isHeroSkillEnabled)
        {
            return;
        }

        // separate checking of tranisition, instead of adding doanimating checking to SkillManager ActivatingSkill
        // ActivatingSkill is only for ally skills
        // puzzleMain is completely disabled when transitioning and won't reach here
        if (GetComponent<PuzzleMain>().isDoingTransitionBetweenBattle)
        {
            return;
        }
        
        // using this check to see if gems are locked or unlocked
        if (!GetComponent<PuzzleMain>().areALLGemsEnabled)
        {
            return;
        }

        // check hero power
        if ( GameUtility.GetGamePlayer().hero_power == 0 )
        {
			// With no hero power, the board is blocked and gems are disabled while the shop popup
			// is up; OnBuyHeroPowerClosedClicked reverses both when the popup closes.
			PuzzleBlocker.Instance.SetBlockerActive(true);
			_puzzleMain.SetGemState(false);

			_puzzleMain.UnBindBack();

            EvbeDor.Service.Get<PopupService>().ShowShopBuyHeroPowerPopup();
            return;
        }

        if (tutorialController)
        {
            if (tutorialController.disableHeroSkill)
            {
                return;
            }
            
            if (tutorialController.IsTutorialHasSequence())
            {
                tutorialController.HideTutorialPopup();
            }
        }

        SkillBase skillBase = _heroSkillPanel.GetComponent<SkillBase>();
        if (skillBase != null)
        {
            skillBase.LaunchConfirmationDialog(true);
        }
    }

	/// <summary>
	/// Force-ends a sequenced tutorial if the player still has no hero power after the shop closes;
	/// the blocker and gem state are restored in every case.
	/// </summary>
	private void OnBuyHeroPowerClosedClicked( object[] param )
	{
        if (_puzzleMain.Tutorial != null && _puzzleMain.Tutorial.IsTutorialHasSequence() &&
            GameUtility.GetGamePlayer().hero_power == 0)
        {
            _puzzleMain.Tutorial.ForceEndTutorial();
        }
        
        PuzzleBlocker.Instance.SetBlockerActive(false);
        _puzzleMain.SetGemState(true);
	}
	
    /// <summary>
    /// Per-frame input routine. On a Fire1 press over a Tile it destroys that tile's row and
    /// requests AttackAnimation; presses over nothing or over a non-tile are ignored and it keeps
    /// waiting.
    /// </summary>
    private void DestroyRowInput()
    {
        if (Input.GetButtonDown("Fire1"))
        {
            GameObject objectUnderTouch = _puzzleMain.GetObjectUnderTouch();
            if (objectUnderTouch == null)
            {
                return;
            }
            Tile t = objectUnderTouch.GetComponent<Tile>();
            if (t == null)
            {
                return;
            }
            _puzzleMain.DestroyRow(t);
            _nextState = SkillState.AttackAnimation;
        }
    }

    /// <summary>
    /// Column counterpart of DestroyRowInput, with the same input rules.
    /// </summary>
    private void DestroyColumnInput()
    {
        if (Input.GetButtonDown("Fire1"))
        {
            GameObject objectUnderTouch = _puzzleMain.GetObjectUnderTouch();
            if (objectUnderTouch == null)
            {
                return;
            }
            Tile t = objectUnderTouch.GetComponent<Tile>();
            if (t == null)
            {
                return;
            }
            _puzzleMain.DestroyColumn(t);
            _nextState = SkillState.AttackAnimation;
        }
    }

    /// <summary>
    /// On a Fire1 press over an enemy, has _caster attack it with a fixed 1000. Unlike the board
    /// routines it requests no next state, so UserInput stays active.
    /// </summary>
    private void DealDamageToTarget()
    {
        if (Input.GetButtonDown("Fire1"))
        {
            GameObject objectUnderTouch = _puzzleMain.GetObjectUnderTouch();
            if (objectUnderTouch == null)
            {
                return;
            }
            EnemyController e = objectUnderTouch.GetComponent<EnemyController>();
            if (e == null)
            {
                return;
            }
            _caster.AttackNormal(1000, objectUnderTouch);
        }
    }

    /// <summary>
    /// Ignores its argument and reads hero_power from GameUtility's player, so it works both as the
    /// event handler and from Start.
    /// </summary>
    private void UpdateHeroTokenLabel( GamePlayer gamePlayer )
    {
        if ( GameUtility.GetGamePlayer() != null )
        {
            _heroSkillAmountLeftLabel.text = GameUtility.GetGamePlayer().hero_power.ToString( );
        }
    }

    /// <summary>
    /// A count of zero clears the label instead of showing 0.
    /// </summary>
    private void UpdateHeroSkillTurnsLeftLabel( int turnsLeft )
    {
        if (turnsLeft == 0)
        {
            heroActivatedSkillTurnsLabel.text = string.Empty;
        }
        else
        {
            heroActivatedSkillTurnsLabel.text = turnsLeft.ToString( );
        }
    }

    /// <summary>
    /// Confirmation-dialog callback set in AttachHeroSkill; charges one hero power and counts the
    /// use for battle achievements.
    /// </summary>
    private void OnHeroSkillUsed()
    {
        GameUtility.GetGamePlayer().DeductHeroPower( 1 );
        BattleAchievementTracker.Instance.HeroSkillsUsed++;
    }
    public void OnHeroSkillExpired()
    {
        EnableHeroSkillButton( true );
    }

    /// <summary>
    /// Switches the display only on transitions. For example, counts 3, 2, 1, 0 starting with the
    /// button enabled disable it at 3, only relabel at 2 and 1, and re-enable it with a cleared
    /// label at 0; repeated values never restart the animation.
    /// </summary>
    public void OnTurnsCounterChange( int counter )
    {
        if ( counter > 0 && heroSkillButtonEnabled )
        {
            EnableHeroSkillButton( false );
            UpdateHeroSkillTurnsLeftLabel( counter );
        }
        else if ( counter == 0 && !heroSkillButtonEnabled )
        {
            EnableHeroSkillButton( true );
            UpdateHeroSkillTurnsLeftLabel( counter );
        }
        else
        {
            UpdateHeroSkillTurnsLeftLabel( counter );
        }
    }

    /// <summary>
    /// Kills any running sequence first, so it cannot fight the new one over the same scales and
    /// alpha.
    /// </summary>
    private void EnableHeroSkillButton( bool isEnable )
    {
        heroSkillButtonEnabled = isEnable;

        if ( activatedSkillSequence != null )
        {
            activatedSkillSequence.Kill();
            activatedSkillSequence = null;
        }

        if ( isEnable )
        {
            // Enable: shrinks the indicator to 1% over one second, snaps the count label's alpha
            // back to 1, then grows the count label to its original scale; the panel's SkillBase
            // becomes Idle.
            activatedSkillSequence = new Sequence();

            Tweener turnsDisappearAnimation = HOTween.To( heroActivatedSkill.transform, 1, new TweenParms().Prop( "localScale", heroActivedSkillOriginalScale * 0.01f ).Ease( EaseType.EaseInElastic ) );
            Tweener turnsCounterShowAgain = HOTween.To( _heroSkillAmountLeftLabel, 0.0f, new TweenParms().Prop( "alpha", 1.0f ) );
            Tweener countShowAnimation  = HOTween.To( _heroSkillAmountLeftLabel.transform, 1, new TweenParms().Prop( "localScale", _heroSkillAmountLeftLabelOriginalScale ).Ease( EaseType.EaseOutElastic ) );
            

            activatedSkillSequence.Append( turnsDisappearAnimation );
            activatedSkillSequence.Append( turnsCounterShowAgain );
            activatedSkillSequence.Append( countShowAnimation );

            activatedSkillSequence.Play();

            _heroSkillPanel.GetComponent<SkillBase>().state = SkillBase.State.Idle;
        }
        else
        {
            // Disable: the reverse, hiding the count label and growing the indicator, with
            // SkillBase set to FullyCharged while turns count down.
            activatedSkillSequence = new Sequence();
        
            Tweener countDisappearAnimation = HOTween.To( _heroSkillAmountLeftLabel.transform, 1, new TweenParms().Prop( "localScale", _heroSkillAmountLeftLabelOriginalScale * 0.01f ).Ease( EaseType.EaseInElastic ) );
            Tweener countHideAgain = HOTween.To( _heroSkillAmountLeftLabel, 0.0f, new TweenParms().Prop( "alpha",0 ));
            Tweener turnsShowAnimation  = HOTween.To( heroActivatedSkill.transform, 1, new TweenParms().Prop( "localScale", heroActivedSkillOriginalScale ).Ease( EaseType.EaseOutElastic ) );

            activatedSkillSequence.Append( countDisappearAnimation );
            activatedSkillSequence.Append( countHideAgain );
            activatedSkillSequence.Append( turnsShowAnimation );

            activatedSkillSequence.Play();

            _heroSkillPanel.GetComponent<SkillBase>().state = SkillBase.State.FullyCharged;
        }
    }

    /// <summary>
    /// Hides the panel's first child UILabel and sets the flag that makes UseHeroSkill return
    /// early.
    /// </summary>
    public void SetHeroSkillEnabled ( bool isEnabled )
    {
        UILabel label = _heroSkillPanel.GetComponentInChildren<UILabel>();
        label.gameObject.SetActive(isEnabled);
        isHeroSkillEnabled = isEnabled;
    }
    /// <summary>
    /// Has side effects besides the return value. It shows the sprite and puts the turns label at
    /// the second position with scale 36; one hero case then hides the sprite, returns an empty
    /// name and moves the label to the first position with scale 42.
    /// </summary>
    public string GetHeroSkillSpriteName( )
    {
        Hero hero = (Hero)System.Convert.ToInt32(QuestStatus.m_currenthID);

        string spriteName = string.Empty;
        heroActivatedSkillSprite.gameObject.SetActive( true );
        heroActivatedSkillTurnsLabel.transform.position = heroSkillTurnsLabelPos2.transform.position;
        heroActivatedSkillTurnsLabel.transform.localScale = new Vector3(36,36,1);

        switch (hero)
        {
            case Hero.Hiro:
            default:
                spriteName = "AoE";
                break;
            case Hero.HoneyLemon:
                
                spriteName = "icon_chance_reduce_damage";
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
        }

        return spriteName;
    }

    /// <summary>
    /// Returns whether the hero skill may be used now and shows a blocker popup for the two scan
    /// cases and the active-effect case when it may not; the remaining cases just return
    /// heroSkillButtonEnabled, with no popup.
    /// </summary>
    private bool CheckHeroSkillRestrictions()
    {
        Hero hero = (Hero)System.Convert.ToInt32(QuestStatus.m_currenthID);

        bool enabled;
        
        switch (hero)
        {
            case Hero.Hiro:
            default:
                enabled = heroSkillButtonEnabled;
                break;
            case Hero.HoneyLemon:
                
                enabled = heroSkillButtonEnabled;
                break;
            case Hero.Fred:
                // Allowed as soon as any enemy in the wave has no StatusEffectDOT, or has one
                // whose caster lacks SkillHeroCastGeneric; refused, with a popup, only when every
                // enemy carries only hero-cast DOTs or the wave is empty.
                foreach (EnemyController ec in _puzzleMain.waveManager.CurrentWave)
                {
                    StatusEffectDOT[] dots = ec.GetComponents<StatusEffectDOT>();
                    
                    if (dots == null || dots.Length == 0)
                    {
                        return true;
                    }
                    
                    foreach (StatusEffectDOT statusEffectDot in dots)
                    {
                        SkillHeroCastGeneric result = statusEffectDot.SkillCaster.GetComponent<SkillHeroCastGeneric>();
                        if (result != null)
                        {
                            continue;
                        }

                        return true;
                    }
                }

                string header = Text.Get("FRED_SKL_RESTRICT_HEADER", TextSubjectVerbAgreement.SINGULAR);
				string desc = Text.Get("FRED_SKL_RESTRICT_DESC", TextSubjectVerbAgreement.SINGULAR);
				_puzzleMain.ToggleHeroSkillBlockerPopup(header, desc);
                return false;
            
            case Hero.GoGoTamago:

                // Allowed if any SkillCastGeneric on any player card is Charging with an
                // energyToCharge other than 1; otherwise a popup is shown and the skill is
                // refused.
                List<PlayerCard> cards = _puzzleMain.player.playerCardsList;

                foreach (PlayerCard playerCard in cards)
                {
                    SkillCastGeneric[] skills = playerCard.GetComponents<SkillCastGeneric>();

                    foreach (SkillCastGeneric skill in skills)
                    {
                        if (skill.energyToCharge == 1)
                        {
                            continue;
                        }
                        
                        if (skill.state == SkillBase.State.Charging)
                        {
                            return true;
                        }
                    }
                }

                string gogoHeader = Text.Get("GOGO_SKL_RESTRICT_HEADER", TextSubjectVerbAgreement.SINGULAR);
                string gogoDesc = Text.Get("GOGO_SKL_RESTRICT_DESC", TextSubjectVerbAgreement.SINGULAR);
                _puzzleMain.ToggleHeroSkillBlockerPopup(gogoHeader, gogoDesc);
                return false;
            case Hero.WasabiNoGinger:
                enabled = heroSkillButtonEnabled;
                break;
            case Hero.Baymax:

                // While the effect is active, the popup header is built from the turns label's
                // text; int.Parse needs that text to be a number, which OnTurnsCounterChange
                // provides while the button is disabled.
                if ( !heroSkillButtonEnabled )
                {
                    string restrictDesc = Text.Get("HERO_SKL_ACTIVE_DESC", TextSubjectVerbAgreement.SINGULAR);
                    string restrictHeader = string.Format( Text.Get("HERO_SKL_ACTIVE_HEADER", int.Parse(heroActivatedSkillTurnsLabel.text)), heroActivatedSkillTurnsLabel.text );
                    _puzzleMain.ToggleHeroSkillBlockerPopup(restrictHeader, restrictDesc);
                    return false;
                }
                else
                {
                    enabled = true;
                }

                break;
        }

        return enabled;
    }
    
    /// <summary>
    /// Filled in Start and empty until then.
    /// </summary>
    private Dictionary<int,SkillData> _skillData = new Dictionary<int, SkillData>();
}
