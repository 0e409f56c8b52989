/*
 * Drives one battle skill from charging to casting. Matches add energy until the skill is fully
 * charged. A tap on the skill's own collider then opens a shared confirmation popup whose Use and
 * Exit buttons call StartSkill or CancelSkill back on this object. Leader skills, and skills set
 * up without the popup, cast themselves once from Update instead. The Apply methods attach a
 * status-effect component, named by the skill data, to enemies, party cards, the player or the
 * board. Those effects report their targets back into lists, which the next frames turn into
 * particles, a trigger sound and tray icons before the lists are cleared.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using EvbeDor;
public abstract class SkillBase : MonoBehaviour
{
    protected SkillManager skillManager;
    protected BattleManager battleManager;
    protected PuzzleMain puzzle;
    protected MasterSkillListLocal masterSkillListLocal;
    
    public BattleManager BattleManager
    {
        get
        {
            return battleManager;
        }
    }

    /// <summary>
    /// Only Charging, FullyCharged and WaitingForInput are set here; Update opens the popup only in
    /// FullyCharged, and CancelSkill returns to that state so the skill can be tapped again.
    /// </summary>
    public State state;
    protected GameObject confirmationPopup;
    public SkillData skillData;
    protected CharacterMeshController animator;
    protected MUnitMasterSkill mUnitMasterSkill;
    protected List< StatusEffectBase > statusEffectList = new List< StatusEffectBase >();
    protected List< GameObject > targetList = new List< GameObject >();
    protected List< GameObject > targetProcList = new List< GameObject >();
    protected List< GameObject > targetProcListImmediate = new List< GameObject >();
    protected Dictionary< GameObject, StatusEffectBase > targetProcToStatusEffectDict = new Dictionary< GameObject, StatusEffectBase >();
    protected Dictionary< GameObject, StatusEffectBase > targetProcToStatusEffectImmediateDict = new Dictionary< GameObject, StatusEffectBase >();
    /// <summary>
    /// Grows by one per ChargeSkill call, is not capped at energyToCharge, and is zeroed only by
    /// ResetSkill.
    /// </summary>
    public int currentEnergy;
    /// <summary>
    /// When false, Update casts the skill once by itself and never opens the popup;
    /// initializeWithSkillID sets it.
    /// </summary>
    protected bool showConfirmationPopup = true;
    public int energyToCharge = 1;
    protected bool isAutoCasted;
    protected bool isLeaderSkillApplied;
    protected bool tempIsHeroSkill;
    /// <summary>
    /// -1 marks "not drawn yet"; the getter draws lazily and keeps the value until the setter
    /// replaces it.
    /// </summary>
    private int skillRandomGeneratedNum = -1;

    public int SkillRandomGeneratedNum
    {
        get
        {
            if (skillRandomGeneratedNum == -1)
            {
                // Unity's integer Range excludes the maximum, so the drawn value is 1 to 99
                // inclusive; once drawn, every later read returns the same number.
                skillRandomGeneratedNum = UnityEngine.Random.Range(1, 100);
            }
            return skillRandomGeneratedNum;
        }
        set
        {
            skillRandomGeneratedNum = value;
        }
    }

    public MUnitMasterSkill MUnitMasterSkill
    {
        get
        {
            return mUnitMasterSkill;
        }
        set
        {
            mUnitMasterSkill = value;
        }
    }

    protected List< MSkillSubGroup > listOfPendingSkillSubgroup = new List< MSkillSubGroup >();
    
    public delegate void SkillCastFromConfirmationDialogDelegate();
    /// <summary>
    /// When set, StartSkill invokes it first, and the Apply methods take the Target of its first
    /// invocation as a SkillManager to hook expiry and turn-counter callbacks onto new status
    /// effects.
    /// </summary>
    public SkillCastFromConfirmationDialogDelegate skillCastFromConfirmationDialogDelegate;

    public enum State
    {
        Idle = 0,
        Charging = 1,
        FullyCharged = 2,
        WaitingForConfirm = 3,
        WaitingForInput = 4,
        Animation = 5,
        AnimationCharacter = 6,
        End = 7,
    }

    protected abstract void ApplySkill();
    
    // Use this for initialization
    public virtual void Start()
    {
        // Scene singletons are resolved here, so puzzle, skillManager and battleManager are null
        // until Start has run; Update and the popup code dereference them without checks.
        skillManager = FindObjectOfType(typeof(SkillManager)) as SkillManager;
        puzzle = FindObjectOfType(typeof(PuzzleMain)) as PuzzleMain;
        battleManager = FindObjectOfType(typeof(BattleManager)) as BattleManager;
        animator = FindObjectOfType(typeof(CharacterMeshController)) as CharacterMeshController;

		// initializeWithSkillID may already have found the local list before Start, so it is only
		// searched for when still missing.
		if (masterSkillListLocal == null)
		{
			masterSkillListLocal = FindObjectOfType(typeof(MasterSkillListLocal)) as MasterSkillListLocal;
		}
        // Start always forces Charging, so an InstantChargeSkill call made before Start is
        // overwritten.
        state = State.Charging;
    }


    protected Holoville.HOTween.Sequence bounceSequence;
    public virtual void Update()
    {
        // Auto-cast path: runs StartSkill and the cast effect exactly once, guarded by both
        // isAutoCasted and isLeaderSkillApplied.
        if (!showConfirmationPopup && !isAutoCasted)
        {
            //skill bar is not displayed
            if (!isLeaderSkillApplied)
            {
                isAutoCasted = true;
                StartSkill();
                StartCoroutine(PlayCastEffect());
                isLeaderSkillApplied = true;
            }
        }
        else if (targetList.Count > 0 || statusEffectList.Count > 0)
        {
            if (!isLeaderSkill())
            {
                StartCoroutine(PlayCastEffect());
            }
        }

        // Immediate procs are played in the same frame they are reported, without the heal-effect
        // delay used by PlayProcEffect.
        if (targetProcListImmediate.Count > 0)
        {
            PlayProcEffectImmediate();
        }

        // Leader skills stop here and never react to taps, so they can only be cast by the
        // auto-cast path above.
        if (mUnitMasterSkill != null && isLeaderSkill())
        {
            return;
        }

        // A tap counts only when the board accepts actions, the skill is FullyCharged, Fire1 went
        // down this frame, and the SkillManager is waiting for a match.
        if (puzzle && puzzle.CanPerformAction() && state == State.FullyCharged && Input.GetButtonDown("Fire1")
            && skillManager.CurrentState == SkillManager.SkillState.None)
        {
            // A zero-direction 2D raycast at the pointer's world position returns the collider
            // under the pointer; only a hit on this skill's own object opens the popup.
            RaycastHit2D hit = Physics2D.Raycast(Camera.main.ScreenToWorldPoint(Input.mousePosition), Vector2.zero);
            if (hit.transform != null && hit.transform.gameObject == gameObject)
            {
                if (puzzle.Tutorial && puzzle.Tutorial.IsTutorialBlocking())
                {
                    return;
                }

                LaunchConfirmationDialog(false);
            }
        }
    }

    /// <summary>
    /// Looks the skill up in the meta database table first and falls back to the scene's local
    /// list. On any failure it returns early, so skillData and showConfirmationPopup keep their
    /// previous values.
    /// </summary>
    public void initializeWithSkillID( uint skillID, bool showConfirmationPopup = true )
    {
        GameMetaManager metaDatabase = GameUtility.GetMetaManager();
        if( metaDatabase == null )
        {
            return;
        }

        mUnitMasterSkill = metaDatabase.GetMetaObject(skillID, "unit_master_skills") as MUnitMasterSkill;

        if ( mUnitMasterSkill == null )
        {
            if (masterSkillListLocal == null)
            {
                masterSkillListLocal = FindObjectOfType(typeof(MasterSkillListLocal)) as MasterSkillListLocal;
                if (masterSkillListLocal == null)
                {
                    return;
                }
            }
            mUnitMasterSkill = masterSkillListLocal.GetMasterSkill(skillID);
            if (mUnitMasterSkill == null)
            {
                return;
            }
        }

        this.showConfirmationPopup = showConfirmationPopup;
        // Only the name and description are filled in; the leading 0 and empty string are passed
        // as they stand.
        skillData = new SkillData(0, string.Empty, mUnitMasterSkill.SkillName, mUnitMasterSkill.SkillDescription);
    }
 
	public virtual void UpdateCounters()
	{

	}

    /// <summary>
    /// Shows the popup and locks the board: the blocker is raised, gems are disabled and the back
    /// button is rerouted to CancelSkill until StartSkill, CancelSkill or closeConformationDialog
    /// undoes it.
    /// </summary>
    public void LaunchConfirmationDialog(bool isHeroSkill)
    {
        // Remembered so CancelSkill can refuse to cancel a hero skill during a tutorial sequence.
        tempIsHeroSkill = isHeroSkill;
        Service.Get<SoundService>().Play(Sound.ButtonClick, SoundOpt.None, string.Empty, true, 1f, 1f, 128, 0f, false);

        BattlePrefabsManager instance = FindObjectOfType(typeof(BattlePrefabsManager)) as BattlePrefabsManager;
        if( instance == null ) return;

        if (isHeroSkill == false)
            confirmationPopup = instance._skillConfirmPopup;
        else
            confirmationPopup = instance._heroSkillConfirmPopup;
        if (confirmationPopup == null) return;

        SetDialogBox();

        confirmationPopup.SetActive(true);

        PuzzleBlocker.Instance.SetBlockerActive(true);
        puzzle.SetGemState(false);
        
        puzzle.UnBindBack();
        // The subscription must be removed again on close, or repeated launches would call
        // CancelSkill several times per back press.
        ADUtilServiceManager.onAndroidBackClicked += CancelSkill;

        Transform useButton = confirmationPopup.transform.Find("ContentContainer/ButtonUse");
        if (useButton)
        {
            UIButtonMessage useButtonMessage = useButton.gameObject.GetComponent<UIButtonMessage>();
            useButtonMessage.target = gameObject;
            // The button calls by method name through a message, so renaming StartSkill or
            // CancelSkill silently breaks the popup.
            useButtonMessage.functionName = "StartSkill";
        }
        

        Transform cancelButton = confirmationPopup.transform.Find("ContentContainer/ButtonExit");
        if (cancelButton)
        {
            UIButtonMessage cancelButtonMessage = cancelButton.gameObject.GetComponent<UIButtonMessage>();
            cancelButtonMessage.target = gameObject;
            cancelButtonMessage.functionName = "CancelSkill";
        }

        // In a tutorial sequence the popup advances the tutorial step, and a hero skill's Exit
        // button is disabled and greyed so the player must confirm.
        if (puzzle.Tutorial && puzzle.Tutorial.IsTutorialHasSequence())
        {
            puzzle.Tutorial.HideTutorialPopup("TapSkill");
            puzzle.Tutorial.IncrementTutorialStep(true);
            puzzle.Tutorial.ShowTutorialPopup();
            
            if(isHeroSkill == true && cancelButton)
            {
                cancelButton.collider.enabled = false;
                foreach (Transform t in cancelButton.GetChild(0))
                {
                    if (t.GetComponent<UISlicedSprite>())
                    {
                        t.GetComponent<UISlicedSprite>().color = Color.gray;
                    }
                    else if (t.GetComponent<UILabel>())
                    {
                        t.GetComponent<UILabel>().color = Color.gray;
                    }
                }
            }
        }
        else if(cancelButton)
        {
            cancelButton.collider.enabled = true;
            foreach (Transform t in cancelButton.GetChild(0))
            {
                if (t.GetComponent<UISlicedSprite>())
                {
                    t.GetComponent<UISlicedSprite>().color = Color.white;
                }
                else if (t.GetComponent<UILabel>())
                {
                    t.GetComponent<UILabel>().color = Color.white;
                }
            }
        }
        
        if (confirmationPopup.GetComponentInChildren<GeneralPopupOrganizer>())
        {
            confirmationPopup.GetComponentInChildren<GeneralPopupOrganizer>().Organize();
        }
    }
    
    /// <summary>
    /// Undoes the board lock only if the popup is actually open, but moves to WaitingForInput
    /// either way.
    /// </summary>
    public void closeConformationDialog()
    {
        if (confirmationPopup && confirmationPopup.activeSelf)
        {
            confirmationPopup.SetActive(false);

            PuzzleBlocker.Instance.SetBlockerActive(false);
            puzzle.SetGemState(true);

            ADUtilServiceManager.onAndroidBackClicked -= CancelSkill;
            puzzle.BindBack();
        }
        state = State.WaitingForInput;
    }
    
    /// <summary>
    /// Reached from the Use button, from Update's auto-cast, or from subclasses. Whenever it runs,
    /// the skill ends in WaitingForInput and the puzzle is flagged as activating a skill.
    /// </summary>
    public virtual void StartSkill()
    {
        if (skillCastFromConfirmationDialogDelegate != null)
        {
            skillCastFromConfirmationDialogDelegate();
            // When the delegate is set, the back-button handler is removed and the back button
            // rebound here.
            ADUtilServiceManager.onAndroidBackClicked -= CancelSkill;
            if (puzzle)
            {
                puzzle.BindBack();
            }
        }

        puzzle.IsActivatingSkill = true;

        if (confirmationPopup)
        {
            if (puzzle.Tutorial && puzzle.Tutorial.IsTutorialHasSequence())
            {
                puzzle.Tutorial.HideTutorialPopup("ConfirmSkill");
                puzzle.Tutorial.IncrementTutorialStep(true);
            }

            confirmationPopup.SetActive(false);
            PuzzleBlocker.Instance.SetBlockerActive(false);
            puzzle.SetGemState(true);
            ADUtilServiceManager.onAndroidBackClicked -= CancelSkill;
            if (skillCastFromConfirmationDialogDelegate == null)
            {
                puzzle.BindBack();
            }
            // Achievement counts are only recorded for skills that sit on a PlayerCard and went
            // through the popup.
            PlayerCard playerCard = GetComponent<PlayerCard>();

            if (playerCard != null)
            {
                BattleAchievementTracker.Instance.AddSkillUse(playerCard.unit.unit_id);
                BattleAchievementTracker.Instance.UnitSkillsUsed++;
            }

        }

        state = State.WaitingForInput;
    }
    
    public virtual void CancelSkill()
    {
        // When the SkillManager disables cancelling, the popup stays open and the state is left
        // unchanged.
        if (!skillManager.isCancelEnabled)
        {
            return;
        }

        if (confirmationPopup)
        {
            if (puzzle.Tutorial && puzzle.Tutorial.IsTutorialHasSequence())
            {
                // A hero skill inside a tutorial sequence cannot be cancelled; it returns before
                // the popup is hidden, matching the greyed Exit button.
                if (tempIsHeroSkill == true)
                    return;

                puzzle.Tutorial.HideTutorialPopup("ConfirmSkill");
                puzzle.Tutorial.IncrementTutorialStep(false);
            }

            confirmationPopup.SetActive(false);
            PuzzleBlocker.Instance.SetBlockerActive(false);
            puzzle.SetGemState(true);

            ADUtilServiceManager.onAndroidBackClicked -= CancelSkill;
            puzzle.BindBack();
        }
        // Returning to FullyCharged keeps the collected energy, so the next tap reopens the popup.
        state = State.FullyCharged;
    }

    public virtual void ResetSkill() 
    { 
        state = State.Charging; 
        currentEnergy = 0; 
    }

    /// <summary>
    /// Fills the popup from skillData and activates it; it relies on skillData having been set by
    /// initializeWithSkillID.
    /// </summary>
    public virtual void SetDialogBox()
    {
        if (confirmationPopup != null)
        {
            confirmationPopup.SetActive(true);

            Transform labelSkillName = confirmationPopup.transform.Find("ContentContainer/LabelSkillName");
            if (labelSkillName != null)
            {
                UILabel skillNameLabel;
                skillNameLabel = labelSkillName.gameObject.GetComponent<UILabel>();
                if (skillNameLabel != null)
                {
                    skillNameLabel.text = skillData.Name.ToUpper();
                }
            }


            Transform label = confirmationPopup.transform.Find("ContentContainer/LabelDescription");
            if (label != null)
            {
                UILabel descriptionLabel;
                descriptionLabel = label.gameObject.GetComponent<UILabel>();
                if (descriptionLabel != null)
                {
                    descriptionLabel.text = skillData.Description;
                }
            }

            //Hero Name
            Transform label_heroName = confirmationPopup.transform.Find("ContentContainer/HeroName");
            if (label_heroName != null)
            {
                // Hiro is shown when there is no game player or its tutorialStep is 0; otherwise
                // the hero comes from the player's battle data.
                Hero replaceHero = Hero.Hiro;
                if( GameUtility.GetGamePlayer() != null && GameUtility.GetGamePlayer().tutorialStep != 0 )
                {
                    replaceHero = (Hero)GameUtility.GetGamePlayer().battleData.heroID;
                }
                QuestService questService = Service.Get<QuestService>();
                MHero mHero = questService.GetHero( (uint)replaceHero );
                if ( mHero != null ) 
                {
                    UILabel heroNameLabel;
                    heroNameLabel = label_heroName.gameObject.GetComponent<UILabel>();
                    if (heroNameLabel != null)
                    {
                        heroNameLabel.text = Text.Get( mHero.Name, TextSubjectVerbAgreement.SINGULAR ).ToUpper();
                    }
                }
            }

        }
    }
    
    /// <summary>
    /// Example: 3 of 4 energy gives 0.75. The result can exceed 1 because energy keeps counting,
    /// and energyToCharge 0 gives float infinity, or NaN when energy is also 0.
    /// </summary>
    public virtual float SkillChargePercentage()
    {
        return currentEnergy / (float)energyToCharge;
    }

    /// <summary>
    /// Only Charging moves to FullyCharged. With energyToCharge 3, the third call flips the state;
    /// calls in any other state just raise the count.
    /// </summary>
    public void ChargeSkill()
    {
        currentEnergy++;
        if (currentEnergy >= energyToCharge && state == State.Charging)
            state = State.FullyCharged;
    }
    /// <summary>
    /// Unlike ChargeSkill, this sets FullyCharged from any state.
    /// </summary>
    public void InstantChargeSkill()
    {
        currentEnergy = energyToCharge;
        state = State.FullyCharged;
    }
    
    /// <summary>
    /// Applies to every enemy of the wave that is current at call time; enemies that spawn later
    /// get nothing.
    /// </summary>
    public void ApplyStatusEffectToAllEnemies(SkillData skillData, MSkillSubGroup skillSubGroup)
    {
        List<EnemyController> listToApply = puzzle.waveManager.CurrentWave;
        foreach (EnemyController enemyController in listToApply)
        {
            ApplyStatusEffectToEnemy(skillData, skillSubGroup, enemyController);
        }
    }

    /// <summary>
    /// The component type is chosen by name from skillData.FunctionName. A component that is not a
    /// StatusEffectBase throws on the cast and the method returns, leaving skillSubGroup unset.
    /// </summary>
    public virtual void ApplyStatusEffectToEnemy(SkillData skillData, MSkillSubGroup skillSubGroup, EnemyController enemyController)
    {
        StatusEffectBase statusEffectBase = null;

        try
        {
            statusEffectBase = (StatusEffectBase)enemyController.gameObject.AddComponent(skillData.FunctionName);
            statusEffectBase.SkillCaster = this;

            if (skillCastFromConfirmationDialogDelegate != null)
            {
                SkillManager skillManager = skillCastFromConfirmationDialogDelegate.GetInvocationList()[0].Target as SkillManager;
                if (skillManager != null)
                {
                    statusEffectBase.onStatusEffectUnloaded = skillManager.OnHeroSkillExpired;
                    statusEffectBase.onTurnsCounterChange = skillManager.OnTurnsCounterChange;
                }
            }
        }
        catch (InvalidCastException)
        {
            return;
        }

        // Assigned after AddComponent, so the effect's Awake and OnEnable run before skillSubGroup
        // is available.
        statusEffectBase.skillSubGroup = skillSubGroup;
    }

    /// <summary>
    /// Same pattern as ApplyStatusEffectToEnemy, attached to the battle manager's player object.
    /// </summary>
    public void ApplyStatusEffectToPlayerController(SkillData skillData, MSkillSubGroup skillSubGroup)
    {
        StatusEffectBase statusEffectBase = null;

        try
        {
            statusEffectBase = (StatusEffectBase)battleManager.GetPlayer().gameObject.AddComponent(skillData.FunctionName);
            statusEffectBase.SkillCaster = this;

            if (skillCastFromConfirmationDialogDelegate != null)
            {
                SkillManager skillManager = skillCastFromConfirmationDialogDelegate.GetInvocationList()[0].Target as SkillManager;
                if (skillManager != null)
                {
                    statusEffectBase.onStatusEffectUnloaded = skillManager.OnHeroSkillExpired;
                    statusEffectBase.onTurnsCounterChange = skillManager.OnTurnsCounterChange;
                }
            }
        }
        catch (InvalidCastException)
        {
            return;
        }

        statusEffectBase.skillSubGroup = skillSubGroup;
    }

    /// <summary>
    /// Applies one separate component to every card in the party list.
    /// </summary>
    public void ApplyStatusEffectToGroupMember(SkillData skillData, MSkillSubGroup skillSubGroup)
    {
        List<PlayerCard> listToApply = battleManager.PlayerCardsList;
        foreach (PlayerCard playerCard in listToApply)
        {
            ApplyStatusEffectToPlayer(skillData, skillSubGroup, playerCard);
        }
    }

    public void ApplyStatusEffectToPlayer(SkillData skillData, MSkillSubGroup skillSubGroup, PlayerCard playercard)
    {
        StatusEffectBase statusEffectBase = null;

        try
        {
            statusEffectBase = (StatusEffectBase)playercard.gameObject.AddComponent(skillData.FunctionName);
            statusEffectBase.SkillCaster = this;

            if (skillCastFromConfirmationDialogDelegate != null)
            {
                SkillManager skillManager = skillCastFromConfirmationDialogDelegate.GetInvocationList()[0].Target as SkillManager;
                if (skillManager != null)
                {
                    statusEffectBase.onStatusEffectUnloaded = skillManager.OnHeroSkillExpired;
                    statusEffectBase.onTurnsCounterChange = skillManager.OnTurnsCounterChange;
                }
            }
        }
        catch (InvalidCastException)
        {
            return;
        }

        statusEffectBase.skillSubGroup = skillSubGroup;
    }

    /// <summary>
    /// Attaches to the puzzle board object itself, so the effect exists once for the whole board.
    /// </summary>
    public void ApplyStatusEffectToBoard(SkillData skillData, MSkillSubGroup skillSubGroup)
    {
        StatusEffectBase statusEffectBase = null;


        try
        {
            statusEffectBase = (StatusEffectBase)puzzle.gameObject.AddComponent(skillData.FunctionName);
            statusEffectBase.SkillCaster = this;

            if (skillCastFromConfirmationDialogDelegate != null)
            {
                SkillManager skillManager = skillCastFromConfirmationDialogDelegate.GetInvocationList()[0].Target as SkillManager;
                if (skillManager != null)
                {
                    statusEffectBase.onStatusEffectUnloaded = skillManager.OnHeroSkillExpired;
                    statusEffectBase.onTurnsCounterChange = skillManager.OnTurnsCounterChange;
                }
            }
        }
        catch (InvalidCastException)
        {
            return;
        }

        statusEffectBase.skillSubGroup = skillSubGroup;
    }

    /// <summary>
    /// Keeps the list and dictionary paired one-to-one: a target is stored once, and a later effect
    /// on the same object is ignored, so the first effect decides whether it plays.
    /// </summary>
    public void AddToTargetProcListImmediate(StatusEffectBase statusEffect)
    {
        if (targetProcListImmediate == null) return;

        if (!targetProcListImmediate.Contains(statusEffect.gameObject))
        {
            targetProcListImmediate.Add(statusEffect.gameObject);
            targetProcToStatusEffectImmediateDict.Add(statusEffect.gameObject, statusEffect);
        }
    }

    private void ClearTargetProcListImmediate()
    {
        if (targetProcListImmediate == null) return;
        targetProcListImmediate.Clear();
        if (targetProcToStatusEffectImmediateDict == null) return;
        targetProcToStatusEffectImmediateDict.Clear();
    }

    /// <summary>
    /// Same pairing rule as the immediate list; PlayProcEffect looks every listed object up in the
    /// dictionary, which only works because both are added together here.
    /// </summary>
    public void AddToTargetProcList(StatusEffectBase statusEffect)
    {
        if (targetProcList == null) return;

        if (!targetProcList.Contains(statusEffect.gameObject))
        {
            targetProcList.Add(statusEffect.gameObject);
            targetProcToStatusEffectDict.Add(statusEffect.gameObject, statusEffect);
        }
    }

    private void ClearTargetProcList()
    {
        if (targetProcList == null) return;
        targetProcList.Clear();
        if (targetProcToStatusEffectDict == null) return;
        targetProcToStatusEffectDict.Clear();
    }

    /// <summary>
    /// The target is deduplicated here, but the effect is always passed on, since
    /// AddStatusEffectToList applies its own duplicate rule.
    /// </summary>
    public void AddToTargetList(StatusEffectBase statusEffect)
    {
        if (targetList == null)
            return;

        if (!targetList.Contains(statusEffect.gameObject))
        {
            targetList.Add(statusEffect.gameObject);
        }

        AddStatusEffectToList(statusEffect);
    }

    private void ClearPlayerTargetList()
    {
        if (targetList == null)
            return;

        targetList.Clear();
    }

    /// <summary>
    /// Spawns a particle on each card target. Enemy, player or board targets get no particle and do
    /// not trigger the sound.
    /// </summary>
    protected virtual void StartPlayerStatusFX()
    {
        bool isBounceNeeded = false;
        foreach (GameObject targetGo in targetList)
        {
            PlayerCard pc = targetGo.GetComponent<PlayerCard>();
            if (pc != null)
            {
                GameObject projectile = Instantiate(BattlePrefabsManager.Instance._particlePlayerGenericSkill[0], pc.transform.position, pc.transform.rotation) as GameObject;
                // Setting the parent keeps world scale by rewriting localScale, so the prefab's
                // own local scale is restored afterwards to size the particle relative to the
                // card.
                Vector3 localScaleBeforeParenting = projectile.transform.localScale;
                projectile.transform.parent = pc.transform;
                projectile.transform.localPosition = Vector3.zero;
                projectile.transform.localScale = localScaleBeforeParenting;
                isBounceNeeded = true;
            }
        }

        if (targetList.Count > 0)
        {
            if (isBounceNeeded == true)
            {
                BounceCaster();
            }
        }
        
        // Icons are added for collected effects even when there were no card targets;
        // AddStatusEffectIcon also empties the list.
        if (statusEffectList.Count > 0)
        {
            AddStatusEffectIcon();
        }

        
    }

    /// <summary>
    /// Despite its name it only plays the skill-trigger sound.
    /// </summary>
    void BounceCaster()
    {
        Service.Get<SoundService>().Play("SFX112_Active_Skill_trigger", SoundOpt.None, string.Empty, true, 1f, 1f, 128, 0f, false);
    }
    

    IEnumerator PlayCastEffect()
    {
        // Waits one frame so effects that report in the same frame are gathered before the lists
        // are shown and cleared.
        yield return 0;
        StartPlayerStatusFX();
        ClearPlayerTargetList();
    }

    IEnumerator PlayProcEffect()
    {
        // Delays half a second while the player's heal effect is showing.
        if (battleManager.GetPlayer().IsHealEffectShowing())
        {
            yield return new WaitForSeconds(0.5f);
        }

        foreach (GameObject go in targetProcList)
        {
            StatusEffectBase status = targetProcToStatusEffectDict[go];
            // A null or non-playing effect skips only its own target, and the sound below still
            // plays.
            if (status == null || !status.ToPlayEffectForProc) continue;

            PlayerCard pc = go.GetComponent<PlayerCard>();
            if (pc != null)
            {
                GameObject projectile = (GameObject)Instantiate(BattlePrefabsManager.Instance._particlePlayerGenericSkill[0], pc.transform.position, pc.transform.rotation);
                Vector3 localScaleBeforeParenting = projectile.transform.localScale;
                projectile.transform.parent = pc.transform;
                projectile.transform.localPosition = Vector3.zero;
                projectile.transform.localScale = localScaleBeforeParenting;
            }   
        }

        // Plays the sound whenever any target was listed, whether or not a particle was spawned.
        if (targetProcList.Count > 0)
        {
            BounceCaster();
        }

        ClearTargetProcList();
    }

    void PlayProcEffectImmediate()
    {
        foreach (GameObject go in targetProcListImmediate)
        {
            StatusEffectBase status = targetProcToStatusEffectImmediateDict[go];
            if (status == null || !status.ToPlayEffectForProc) continue;

            PlayerCard pc = go.GetComponent<PlayerCard>();
            if (pc != null)
            {
                GameObject projectile = (GameObject)Instantiate(BattlePrefabsManager.Instance._particlePlayerGenericSkill[0], pc.transform.position, pc.transform.rotation);
                Vector3 localScaleBeforeParenting = projectile.transform.localScale;
                projectile.transform.parent = pc.transform;
                projectile.transform.localPosition = Vector3.zero;
                projectile.transform.localScale = localScaleBeforeParenting;
            }
        }

        if (targetProcListImmediate.Count > 0)
        {
            BounceCaster();
        }

        ClearTargetProcListImmediate();
    }

    /// <summary>
    /// True only for IDs from 10000 up to 19999: 10500 is true, 9999 and 20000 are false. Assumes
    /// mUnitMasterSkill is set.
    /// </summary>
    public bool isLeaderSkill()
    {
        if (mUnitMasterSkill.ID >= 10000 && mUnitMasterSkill.ID < 20000)
        {
            return true;
        }
        return false;
    }
    
    /// <summary>
    /// Effects without an EnemyAssignee are unique per SkillTypeId, so several cards hit by one
    /// type give one entry. Effects with an assignee are unique per type and object, so two enemies
    /// hit by one type give two entries. The check uses the assignee of the stored entry, not of
    /// the new one.
    /// </summary>
    public void AddStatusEffectToList(StatusEffectBase statusEffectBase)
    {
        bool found = false;
        foreach (StatusEffectBase go in statusEffectList)
        {
            if (go.EnemyAssignee == null)
            {
                if (go.skillSubGroup.SkillTypeId == statusEffectBase.skillSubGroup.SkillTypeId)
                {
                    found = true;
                    break;
                }
            }
            else
            {
                if (go.skillSubGroup.SkillTypeId == statusEffectBase.skillSubGroup.SkillTypeId &&
                    go.gameObject == statusEffectBase.gameObject)
                {
                    found = true;
                    break;
                }
            }
        }
        if (!found)
        {
            statusEffectList.Add(statusEffectBase);
        }
    }

    /// <summary>
    /// Leader skills get no tray icons, but the list is cleared in both cases so it does not keep
    /// triggering Update.
    /// </summary>
    private void AddStatusEffectIcon()
    {
        if (!isLeaderSkill())
        {
            foreach (StatusEffectBase go in statusEffectList)
            {
                go.AddIconOnTray(string.Empty);
            }
        }

        statusEffectList.Clear();
    }

    /// <summary>
    /// Public entry for showing collected procs; the coroutine is started only when there is at
    /// least one target.
    /// </summary>
    public void PlayProcEffects()
    {
        if (targetProcList.Count > 0)
        {
            StartCoroutine(PlayProcEffect());
        }
    }

}
