/*
 * Base behaviour for a charge-and-cast skill in the puzzle battle. Energy from ChargeSkill moves
 * the skill from Charging to FullyCharged. A tap on its own collider then opens a confirmation
 * popup, and StartSkill or CancelSkill closes it and gives input back to the board.
 * ApplyStatusEffectTo* methods attach status-effect components by type name to enemies, players or
 * the board. Those effects report back through AddToTarget* methods, which fill target lists.
 * Update and PlayProcEffects empty those lists by spawning particles, playing a sound and adding
 * tray icons.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Holoville.HOTween;
using EvbeDor;

public abstract class SkillBase : MonoBehaviour
{
	/// <summary>
	/// Of the methods below, only Start, ResetSkill, ChargeSkill, InstantChargeSkill,
	/// closeConformationDialog, StartSkill and CancelSkill assign a state. Between them they use
	/// only Charging, FullyCharged and WaitingForInput.
	/// </summary>
	public enum State
	{
		Idle,
		Charging,
		FullyCharged,
		WaitingForConfirm,
		WaitingForInput,
		Animation,
		AnimationCharacter,
		End
	}

	/// <summary>
	/// Invoked first by StartSkill. If the first invocation target is a SkillManager, every status
	/// effect this skill attaches gets that manager's expiry and turn-counter callbacks.
	/// </summary>
	public delegate void SkillCastFromConfirmationDialogDelegate();

	protected SkillManager skillManager;

	protected BattleManager battleManager;

	protected PuzzleMain puzzle;

	protected MasterSkillListLocal masterSkillListLocal;

	public SkillBase.State state;

	protected GameObject confirmationPopup;

	public SkillData skillData;

	protected CharacterMeshController animator;

	protected MUnitMasterSkill mUnitMasterSkill;

	public int currentEnergy;

	/// <summary>
	/// Defaults to true. initializeWithSkillID can set it to false, which makes Update cast the
	/// skill once by itself without a popup.
	/// </summary>
	protected bool showConfirmationPopup;

	protected List<StatusEffectBase> statusEffectList;

	/// <summary>
	/// Together with isLeaderSkillApplied, this makes the popup-less auto-cast in Update run only
	/// once.
	/// </summary>
	protected bool isAutoCasted;

	protected bool isLeaderSkillApplied;

	/// <summary>
	/// GameObjects queued by AddToTargetList. PlayCastEffect empties it one frame after Update
	/// starts that coroutine.
	/// </summary>
	protected List<GameObject> targetList;

	/// <summary>
	/// Kept in step with targetProcToStatusEffectDict: AddToTargetProcList adds a key to both, and
	/// ClearTargetProcList clears both. The proc effect looks each listed object up in the
	/// dictionary.
	/// </summary>
	protected List<GameObject> targetProcList;

	/// <summary>
	/// Same pairing as targetProcList, but Update empties it in the same frame through
	/// PlayProcEffectImmediate.
	/// </summary>
	protected List<GameObject> targetProcListImmediate;

	protected Dictionary<GameObject, StatusEffectBase> targetProcToStatusEffectDict;

	protected Dictionary<GameObject, StatusEffectBase> targetProcToStatusEffectImmediateDict;

	protected Sequence bounceSequence;

	/// <summary>
	/// Divisor for SkillChargePercentage and the threshold in ChargeSkill; defaults to 1.
	/// </summary>
	public int energyToCharge;

	public SkillBase.SkillCastFromConfirmationDialogDelegate skillCastFromConfirmationDialogDelegate;

	/// <summary>
	/// -1 marks "not yet rolled"; the getter replaces it on first read.
	/// </summary>
	private int skillRandomGeneratedNum;

	protected List<MSkillSubGroup> listOfPendingSkillSubgroup;

	public BattleManager BattleManager
	{
		get
		{
			return this.battleManager;
		}
	}

	public int SkillRandomGeneratedNum
	{
		get
		{
			// Random.Range with int arguments excludes the maximum, so the roll is 1 to 99. The
			// value then stays fixed until the setter stores -1 again or another value.
			if (this.skillRandomGeneratedNum == -1)
			{
				this.skillRandomGeneratedNum = UnityEngine.Random.Range(1, 0x64);
			}
			return this.skillRandomGeneratedNum;
		}
		set
		{
			this.skillRandomGeneratedNum = value;
		}
	}

	public MUnitMasterSkill MUnitMasterSkill
	{
		get
		{
			return this.mUnitMasterSkill;
		}
		set
		{
			this.mUnitMasterSkill = value;
		}
	}

	/// <summary>
	/// Allocates every collection up front, so the null checks in the Add/Clear helpers only matter
	/// if a subclass nulls a field.
	/// </summary>
	protected SkillBase()
	{
		this.statusEffectList = new List<StatusEffectBase>();
		this.showConfirmationPopup = true;
		this.targetList = new List<GameObject>();
		this.targetProcList = new List<GameObject>();
		this.targetProcListImmediate = new List<GameObject>();
		this.targetProcToStatusEffectDict = new Dictionary<GameObject, StatusEffectBase>();
		this.targetProcToStatusEffectImmediateDict = new Dictionary<GameObject, StatusEffectBase>();
		this.energyToCharge = 1;
		this.skillRandomGeneratedNum = -1;
		this.listOfPendingSkillSubgroup = new List<MSkillSubGroup>();
	}

	protected abstract void ApplySkill();

	/// <summary>
	/// Looks up scene-wide managers by type. masterSkillListLocal is kept if initializeWithSkillID
	/// already found it. Setting Charging here overwrites any state assigned before Start, such as
	/// by InstantChargeSkill.
	/// </summary>
	public virtual void Start()
	{
		this.skillManager = (UnityEngine.Object.FindObjectOfType(typeof(SkillManager)) as SkillManager);
		this.puzzle = (UnityEngine.Object.FindObjectOfType(typeof(PuzzleMain)) as PuzzleMain);
		this.battleManager = (UnityEngine.Object.FindObjectOfType(typeof(BattleManager)) as BattleManager);
		this.animator = (UnityEngine.Object.FindObjectOfType(typeof(CharacterMeshController)) as CharacterMeshController);
		if (this.masterSkillListLocal == null)
		{
			this.masterSkillListLocal = (UnityEngine.Object.FindObjectOfType(typeof(MasterSkillListLocal)) as MasterSkillListLocal);
		}
		this.state = SkillBase.State.Charging;
	}

	public virtual void Update()
	{
		// One-shot auto-cast for skills initialized without a popup: it runs StartSkill and the
		// cast effect the first time Update sees this state.
		if (!this.showConfirmationPopup && !this.isAutoCasted)
		{
			if (!this.isLeaderSkillApplied)
			{
				this.isAutoCasted = true;
				this.StartSkill();
				base.StartCoroutine(this.PlayCastEffect());
				this.isLeaderSkillApplied = true;
			}
		}
		else if (this.targetList.Count > 0 || this.statusEffectList.Count > 0)
		{
			// Once the popup path is in use, queued targets or status effects get a cast effect
			// each frame they are non-empty, except for leader skills.
			if (!this.isLeaderSkill())
			{
				base.StartCoroutine(this.PlayCastEffect());
			}
		}
		// Immediate procs are drained in the same frame, unlike targetProcList, which waits for
		// PlayProcEffects.
		if (this.targetProcListImmediate.Count > 0)
		{
			this.PlayProcEffectImmediate();
		}
		// Leader skills never react to taps; everything below handles opening the popup manually.
		if (this.mUnitMasterSkill != null && this.isLeaderSkill())
		{
			return;
		}
		// The popup opens only when the board accepts actions, the skill is FullyCharged, the
		// primary button was pressed this frame and the SkillManager is Idle.
		if (this.puzzle.CanPerformAction() && this.state == SkillBase.State.FullyCharged && Input.GetButtonDown("Fire1") && this.skillManager.CurrentState == SkillManager.State.Idle)
		{
			// A 2D raycast with a zero direction returns the collider under the converted screen
			// point, so only a tap on this object's own collider counts.
			RaycastHit2D raycastHit2D = Physics2D.Raycast(Camera.main.ScreenToWorldPoint(Input.mousePosition), Vector2.zero);
			if (raycastHit2D.transform != null && raycastHit2D.transform.gameObject == base.gameObject)
			{
				if (this.puzzle.Tutorial && this.puzzle.Tutorial.IsTutorialBlocking())
				{
					return;
				}
				this.LaunchConfirmationDialog(false);
			}
		}
	}

	/// <summary>
	/// Resolves the master skill from the meta manager first and falls back to the local list. If
	/// neither has the ID, or there is no meta manager, it returns before setting
	/// showConfirmationPopup or skillData. The ulong cast widens the uint without a sign change.
	/// </summary>
	public void initializeWithSkillID(uint skillID, bool showConfirmationPopup = true)
	{
		GameMetaManager metaManager = GameUtility.GetMetaManager();
		if (metaManager == null)
		{
			return;
		}
		this.mUnitMasterSkill = (metaManager.GetMetaObject((long)((ulong)skillID), "unit_master_skills") as MUnitMasterSkill);
		if (this.mUnitMasterSkill == null)
		{
			if (this.masterSkillListLocal == null)
			{
				this.masterSkillListLocal = (UnityEngine.Object.FindObjectOfType(typeof(MasterSkillListLocal)) as MasterSkillListLocal);
			}
			this.mUnitMasterSkill = this.masterSkillListLocal.GetMasterSkill(skillID);
			if (this.mUnitMasterSkill == null)
			{
				return;
			}
		}
		this.showConfirmationPopup = showConfirmationPopup;
		this.skillData = new SkillData(0, string.Empty, this.mUnitMasterSkill.SkillName, this.mUnitMasterSkill.SkillDescription);
	}

	public virtual void UpdateCounters()
	{
	}

	/// <summary>
	/// Picks the unit or hero popup from BattlePrefabsManager, fills its labels, shows it, blocks
	/// the board and routes the Android back key to CancelSkill. The buttons call StartSkill and
	/// CancelSkill by method name through UIButtonMessage, so renaming those methods breaks the
	/// buttons silently.
	/// </summary>
	public void LaunchConfirmationDialog(bool isHeroSkill)
	{
		Service.Get<SoundService>().Play(Sound.ButtonClick, SoundOpt.None, string.Empty, true, 1f, 1f, 128, 0f, false);
		BattlePrefabsManager battlePrefabsManager = UnityEngine.Object.FindObjectOfType(typeof(BattlePrefabsManager)) as BattlePrefabsManager;
		if (battlePrefabsManager == null)
		{
			return;
		}
		if (!isHeroSkill)
		{
			this.confirmationPopup = battlePrefabsManager._skillConfirmPopup;
		}
		else
		{
			this.confirmationPopup = battlePrefabsManager._heroSkillConfirmPopup;
		}
		if (this.confirmationPopup == null)
		{
			return;
		}
		// SetDialogBox also activates the popup and reads skillData, so skillData must have been
		// set by initializeWithSkillID.
		this.SetDialogBox();
		this.confirmationPopup.SetActive(true);
		if (this.puzzle.Tutorial && this.puzzle.Tutorial.IsTutorialHasSequence())
		{
			this.puzzle.Tutorial.HideTutorialPopup("TapSkill");
			this.puzzle.Tutorial.IncrementTutorialStep(true);
			this.puzzle.Tutorial.ShowTutorialPopup();
		}
		PuzzleBlocker.Instance.SetBlockerActive(true);
		this.puzzle.SetGemState(false);
		this.puzzle.UnBindBack();
		// Every exit path (close, start, cancel) removes this handler again with an equal
		// delegate, meaning the same target and method. Delegate.Remove matches it, and does
		// nothing if it is already gone.
		ADUtilServiceManager.onAndroidBackClicked = (Action)Delegate.Combine(ADUtilServiceManager.onAndroidBackClicked, new Action(this.CancelSkill));
		Transform useButton = this.confirmationPopup.transform.Find("ContentContainer/ButtonUse");
		if (useButton)
		{
			UIButtonMessage useButtonMessage = useButton.gameObject.GetComponent<UIButtonMessage>();
			useButtonMessage.target = base.gameObject;
			useButtonMessage.functionName = "StartSkill";
		}
		Transform cancelButton = this.confirmationPopup.transform.Find("ContentContainer/ButtonExit");
		if (cancelButton)
		{
			UIButtonMessage cancelButtonMessage = cancelButton.gameObject.GetComponent<UIButtonMessage>();
			cancelButtonMessage.target = base.gameObject;
			cancelButtonMessage.functionName = "CancelSkill";
		}
		// GetComponentInChildren also returns a component on the popup root itself.
		if (this.confirmationPopup.GetComponentInChildren<GeneralPopupOrganizer>())
		{
			this.confirmationPopup.GetComponentInChildren<GeneralPopupOrganizer>().Organize();
		}
	}

	/// <summary>
	/// UI teardown happens only if the popup is currently shown, but the state becomes
	/// WaitingForInput either way.
	/// </summary>
	public void closeConformationDialog()
	{
		if (this.confirmationPopup && this.confirmationPopup.activeSelf)
		{
			this.confirmationPopup.SetActive(false);
			PuzzleBlocker.Instance.SetBlockerActive(false);
			this.puzzle.SetGemState(true);
			ADUtilServiceManager.onAndroidBackClicked = (Action)Delegate.Remove(ADUtilServiceManager.onAndroidBackClicked, new Action(this.CancelSkill));
			this.puzzle.BindBack();
		}
		this.state = SkillBase.State.WaitingForInput;
	}

	/// <summary>
	/// The delegate branch handles casts started from elsewhere. Its BindBack call is why the popup
	/// branch below skips BindBack when the delegate is set.
	/// </summary>
	public virtual void StartSkill()
	{
		if (this.skillCastFromConfirmationDialogDelegate != null)
		{
			this.skillCastFromConfirmationDialogDelegate();
			ADUtilServiceManager.onAndroidBackClicked = (Action)Delegate.Remove(ADUtilServiceManager.onAndroidBackClicked, new Action(this.CancelSkill));
			if (this.puzzle)
			{
				this.puzzle.BindBack();
			}
		}
		// Switches the puzzle to skill activation before the popup is torn down, and whether or
		// not one was shown.
		this.puzzle.NextState = PuzzleMain.PuzzleState.SkillActivation;
		this.puzzle.IsActivatingSkill = true;
		if (this.confirmationPopup)
		{
			if (this.puzzle.Tutorial && this.puzzle.Tutorial.IsTutorialHasSequence())
			{
				this.puzzle.Tutorial.HideTutorialPopup("ConfirmSkill");
				this.puzzle.Tutorial.IncrementTutorialStep(true);
			}
			this.confirmationPopup.SetActive(false);
			PuzzleBlocker.Instance.SetBlockerActive(false);
			this.puzzle.SetGemState(true);
			ADUtilServiceManager.onAndroidBackClicked = (Action)Delegate.Remove(ADUtilServiceManager.onAndroidBackClicked, new Action(this.CancelSkill));
			if (this.skillCastFromConfirmationDialogDelegate == null)
			{
				this.puzzle.BindBack();
			}
			// Skill-use statistics are recorded only when a popup was involved and this object
			// carries a PlayerCard.
			PlayerCard playerCard = base.GetComponent<PlayerCard>();
			if (playerCard != null)
			{
				BattleAchievementTracker.Instance.AddSkillUse(playerCard.unit.unit_id);
				BattleAchievementTracker.Instance.UnitSkillsUsed++;
			}
		}
		this.state = SkillBase.State.WaitingForInput;
	}

	/// <summary>
	/// Does nothing while the SkillManager disables cancelling. Otherwise it hides the popup and
	/// returns to FullyCharged, so another tap can reopen it.
	/// </summary>
	public virtual void CancelSkill()
	{
		if (!this.skillManager.isCancelEnabled)
		{
			return;
		}
		if (this.confirmationPopup)
		{
			if (this.puzzle.Tutorial && this.puzzle.Tutorial.IsTutorialHasSequence())
			{
				this.puzzle.Tutorial.HideTutorialPopup("ConfirmSkill");
				this.puzzle.Tutorial.IncrementTutorialStep(false);
			}
			this.confirmationPopup.SetActive(false);
			PuzzleBlocker.Instance.SetBlockerActive(false);
			this.puzzle.SetGemState(true);
			ADUtilServiceManager.onAndroidBackClicked = (Action)Delegate.Remove(ADUtilServiceManager.onAndroidBackClicked, new Action(this.CancelSkill));
			this.puzzle.BindBack();
		}
		this.state = SkillBase.State.FullyCharged;
	}

	public virtual void ResetSkill()
	{
		this.state = SkillBase.State.Charging;
		this.currentEnergy = 0;
	}

	/// <summary>
	/// Each label is looked up by child path and skipped if missing. For the hero name, the default
	/// Hero.Hiro is replaced by the current quest hero ID whenever the player's tutorial step is
	/// not TutorialStatus_Invalid.
	/// </summary>
	public virtual void SetDialogBox()
	{
		if (this.confirmationPopup != null)
		{
			this.confirmationPopup.SetActive(true);
			Transform labelSkillName = this.confirmationPopup.transform.Find("ContentContainer/LabelSkillName");
			if (labelSkillName != null)
			{
				UILabel skillNameLabel = labelSkillName.gameObject.GetComponent<UILabel>();
				if (skillNameLabel != null)
				{
					skillNameLabel.text = this.skillData.Name.ToUpper();
				}
			}
			Transform label = this.confirmationPopup.transform.Find("ContentContainer/LabelDescription");
			if (label != null)
			{
				UILabel descriptionLabel = label.gameObject.GetComponent<UILabel>();
				if (descriptionLabel != null)
				{
					descriptionLabel.text = this.skillData.Description;
				}
			}
			Transform label_heroName = this.confirmationPopup.transform.Find("ContentContainer/HeroName");
			if (label_heroName != null)
			{
				Hero hero = Hero.Hiro;
				if (GameUtility.GetGamePlayer() != null && GameUtility.GetGamePlayer().tutorialStep != TutorialStatus.TutorialStatus_Invalid)
				{
					hero = (Hero)Convert.ToInt32(QuestStatus.m_currenthID);
				}
				MHero mHero = Service.Get<QuestService>().GetHero((uint)hero);
				if (mHero != null)
				{
					UILabel heroNameLabel = label_heroName.gameObject.GetComponent<UILabel>();
					if (heroNameLabel != null)
					{
						heroNameLabel.text = Text.Get(mHero.Name, TextSubjectVerbAgreement.SINGULAR).ToUpper();
					}
				}
			}
		}
	}

	/// <summary>
	/// Example: 2 of 4 energy gives 0.5. The value is not clamped, so 5 of 4 gives 1.25. Float
	/// division by a zero energyToCharge does not throw.
	/// </summary>
	public virtual float SkillChargePercentage()
	{
		return (float)this.currentEnergy / (float)this.energyToCharge;
	}

	/// <summary>
	/// Energy keeps rising past the threshold, and only a skill still in Charging is promoted. For
	/// example, with energyToCharge 3, the third call sets FullyCharged and a fourth leaves energy
	/// at 4.
	/// </summary>
	public void ChargeSkill()
	{
		this.currentEnergy++;
		if (this.currentEnergy >= this.energyToCharge && this.state == SkillBase.State.Charging)
		{
			this.state = SkillBase.State.FullyCharged;
		}
	}

	/// <summary>
	/// Forces FullyCharged from any state, including WaitingForInput.
	/// </summary>
	public void InstantChargeSkill()
	{
		this.currentEnergy = this.energyToCharge;
		this.state = SkillBase.State.FullyCharged;
	}

	/// <summary>
	/// Applies the effect to each enemy in the wave manager's current wave list at the moment of
	/// the call.
	/// </summary>
	public void ApplyStatusEffectToAllEnemies(SkillData skillData, MSkillSubGroup skillSubGroup)
	{
		List<EnemyController> currentWave = this.puzzle.waveManager.CurrentWave;
		foreach (EnemyController enemyController in currentWave)
		{
			this.ApplyStatusEffectToEnemy(skillData, skillSubGroup, enemyController);
		}
	}

	/// <summary>
	/// FunctionName is used as a component type name. If the added component is not a
	/// StatusEffectBase, the cast throws InvalidCastException. The method then returns early,
	/// leaving that component on the enemy without a skillSubGroup.
	/// </summary>
	public virtual void ApplyStatusEffectToEnemy(SkillData skillData, MSkillSubGroup skillSubGroup, EnemyController enemyController)
	{
		StatusEffectBase statusEffectBase = null;
		try
		{
			statusEffectBase = (StatusEffectBase)enemyController.gameObject.AddComponent(skillData.FunctionName);
			statusEffectBase.SkillCaster = this;
			if (this.skillCastFromConfirmationDialogDelegate != null)
			{
				// Only the first invocation target is checked, so a SkillManager added to the
				// delegate later gets no callbacks.
				SkillManager skillManager = this.skillCastFromConfirmationDialogDelegate.GetInvocationList()[0].Target as SkillManager;
				if (skillManager != null)
				{
					statusEffectBase.onStatusEffectUnloaded = new StatusEffectBase.OnStatusEffectUnloaded(skillManager.OnHeroSkillExpired);
					statusEffectBase.onTurnsCounterChange = new StatusEffectBase.OnTurnsCounterChange(skillManager.OnTurnsCounterChange);
				}
			}
		}
		catch (InvalidCastException)
		{
			return;
		}
		// Assigned only after the component and callbacks are in place.
		statusEffectBase.skillSubGroup = skillSubGroup;
	}

	/// <summary>
	/// Same pattern as ApplyStatusEffectToEnemy, with the player object from BattleManager as host.
	/// </summary>
	public void ApplyStatusEffectToPlayerController(SkillData skillData, MSkillSubGroup skillSubGroup)
	{
		StatusEffectBase statusEffectBase = null;
		try
		{
			statusEffectBase = (StatusEffectBase)this.battleManager.GetPlayer().gameObject.AddComponent(skillData.FunctionName);
			statusEffectBase.SkillCaster = this;
			if (this.skillCastFromConfirmationDialogDelegate != null)
			{
				SkillManager skillManager = this.skillCastFromConfirmationDialogDelegate.GetInvocationList()[0].Target as SkillManager;
				if (skillManager != null)
				{
					statusEffectBase.onStatusEffectUnloaded = new StatusEffectBase.OnStatusEffectUnloaded(skillManager.OnHeroSkillExpired);
					statusEffectBase.onTurnsCounterChange = new StatusEffectBase.OnTurnsCounterChange(skillManager.OnTurnsCounterChange);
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
	/// Applies one component per card in BattleManager.PlayerCardsList.
	/// </summary>
	public void ApplyStatusEffectToGroupMember(SkillData skillData, MSkillSubGroup skillSubGroup)
	{
		List<PlayerCard> playerCardsList = this.battleManager.PlayerCardsList;
		foreach (PlayerCard playerCard in playerCardsList)
		{
			this.ApplyStatusEffectToPlayer(skillData, skillSubGroup, playerCard);
		}
	}

	/// <summary>
	/// Same add-by-name, cast and callback wiring as ApplyStatusEffectToEnemy, with the given card
	/// as host.
	/// </summary>
	public void ApplyStatusEffectToPlayer(SkillData skillData, MSkillSubGroup skillSubGroup, PlayerCard playercard)
	{
		StatusEffectBase statusEffectBase = null;
		try
		{
			statusEffectBase = (StatusEffectBase)playercard.gameObject.AddComponent(skillData.FunctionName);
			statusEffectBase.SkillCaster = this;
			if (this.skillCastFromConfirmationDialogDelegate != null)
			{
				SkillManager skillManager = this.skillCastFromConfirmationDialogDelegate.GetInvocationList()[0].Target as SkillManager;
				if (skillManager != null)
				{
					statusEffectBase.onStatusEffectUnloaded = new StatusEffectBase.OnStatusEffectUnloaded(skillManager.OnHeroSkillExpired);
					statusEffectBase.onTurnsCounterChange = new StatusEffectBase.OnTurnsCounterChange(skillManager.OnTurnsCounterChange);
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
	/// Same pattern again, hosting the effect on the PuzzleMain object.
	/// </summary>
	public void ApplyStatusEffectToBoard(SkillData skillData, MSkillSubGroup skillSubGroup)
	{
		StatusEffectBase statusEffectBase = null;
		try
		{
			statusEffectBase = (StatusEffectBase)this.puzzle.gameObject.AddComponent(skillData.FunctionName);
			statusEffectBase.SkillCaster = this;
			if (this.skillCastFromConfirmationDialogDelegate != null)
			{
				SkillManager skillManager = this.skillCastFromConfirmationDialogDelegate.GetInvocationList()[0].Target as SkillManager;
				if (skillManager != null)
				{
					statusEffectBase.onStatusEffectUnloaded = new StatusEffectBase.OnStatusEffectUnloaded(skillManager.OnHeroSkillExpired);
					statusEffectBase.onTurnsCounterChange = new StatusEffectBase.OnTurnsCounterChange(skillManager.OnTurnsCounterChange);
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
	/// Deduplicates by GameObject, so a second effect on the same object is ignored and the first
	/// one's ToPlayEffectForProc decides. The Contains check also keeps Dictionary.Add from
	/// throwing on a duplicate key.
	/// </summary>
	public void AddToTargetProcListImmediate(StatusEffectBase statusEffect)
	{
		if (this.targetProcListImmediate == null)
		{
			return;
		}
		if (!this.targetProcListImmediate.Contains(statusEffect.gameObject))
		{
			this.targetProcListImmediate.Add(statusEffect.gameObject);
			this.targetProcToStatusEffectImmediateDict.Add(statusEffect.gameObject, statusEffect);
		}
	}

	private void ClearTargetProcListImmediate()
	{
		if (this.targetProcListImmediate == null)
		{
			return;
		}
		this.targetProcListImmediate.Clear();
		if (this.targetProcToStatusEffectImmediateDict == null)
		{
			return;
		}
		this.targetProcToStatusEffectImmediateDict.Clear();
	}

	/// <summary>
	/// Same rules as the immediate variant. These entries wait until PlayProcEffects is called.
	/// </summary>
	public void AddToTargetProcList(StatusEffectBase statusEffect)
	{
		if (this.targetProcList == null)
		{
			return;
		}
		if (!this.targetProcList.Contains(statusEffect.gameObject))
		{
			this.targetProcList.Add(statusEffect.gameObject);
			this.targetProcToStatusEffectDict.Add(statusEffect.gameObject, statusEffect);
		}
	}

	private void ClearTargetProcList()
	{
		if (this.targetProcList == null)
		{
			return;
		}
		this.targetProcList.Clear();
		if (this.targetProcToStatusEffectDict == null)
		{
			return;
		}
		this.targetProcToStatusEffectDict.Clear();
	}

	/// <summary>
	/// The object is listed once, but the status effect still goes through AddStatusEffectToList's
	/// own duplicate check.
	/// </summary>
	public void AddToTargetList(StatusEffectBase statusEffect)
	{
		if (this.targetList == null)
		{
			return;
		}
		if (!this.targetList.Contains(statusEffect.gameObject))
		{
			this.targetList.Add(statusEffect.gameObject);
		}
		this.AddStatusEffectToList(statusEffect);
	}

	private void ClearPlayerTargetList()
	{
		if (this.targetList == null)
		{
			return;
		}
		this.targetList.Clear();
	}

	/// <summary>
	/// Spawns one particle per target that has a PlayerCard. Targets without one add nothing here,
	/// though their status effects still get icons.
	/// </summary>
	protected virtual void StartPlayerStatusFX()
	{
		bool isBounceNeeded = false;
		foreach (GameObject targetGo in this.targetList)
		{
			PlayerCard pc = targetGo.GetComponent<PlayerCard>();
			if (pc != null)
			{
				GameObject projectile = UnityEngine.Object.Instantiate(BattlePrefabsManager.Instance._particlePlayerGenericSkill[0], pc.transform.position, pc.transform.rotation) as GameObject;
				// The prefab's scale is captured before reparenting and restored afterwards. The
				// local position is zeroed, so the particle sits at the card's origin at its own
				// size.
				Vector3 localScale = projectile.transform.localScale;
				projectile.transform.parent = pc.transform;
				projectile.transform.localPosition = Vector3.zero;
				projectile.transform.localScale = localScale;
				isBounceNeeded = true;
			}
		}
		// The trigger sound plays only if at least one target was a player card.
		if (this.targetList.Count > 0 && isBounceNeeded)
		{
			this.BounceCaster();
		}
		if (this.statusEffectList.Count > 0)
		{
			this.AddStatusEffectIcon();
		}
	}

	/// <summary>
	/// Only plays the active-skill trigger sound; no tween is started here.
	/// </summary>
	private void BounceCaster()
	{
		Service.Get<SoundService>().Play("SFX112_Active_Skill_trigger", SoundOpt.None, string.Empty, true, 1f, 1f, 128, 0f, false);
	}

	/// <summary>
	/// Waits one frame before playing the effects and then clears targetList. statusEffectList is
	/// cleared inside StartPlayerStatusFX through AddStatusEffectIcon.
	/// </summary>
	private IEnumerator PlayCastEffect()
	{
		yield return 0;
		this.StartPlayerStatusFX();
		this.ClearPlayerTargetList();
		yield break;
	}

	/// <summary>
	/// Delays half a second if the player's heal effect is showing. Entries that are null or have
	/// ToPlayEffectForProc false are skipped, but the sound still plays whenever the list is
	/// non-empty.
	/// </summary>
	private IEnumerator PlayProcEffect()
	{
		if (this.battleManager.GetPlayer().IsHealEffectShowing())
		{
			yield return new WaitForSeconds(0.5f);
		}
		foreach (GameObject go in this.targetProcList)
		{
			StatusEffectBase statusEffectBase = this.targetProcToStatusEffectDict[go];
			if (statusEffectBase == null || !statusEffectBase.ToPlayEffectForProc)
			{
				continue;
			}
			PlayerCard pc = go.GetComponent<PlayerCard>();
			if (pc != null)
			{
				GameObject projectile = UnityEngine.Object.Instantiate(BattlePrefabsManager.Instance._particlePlayerGenericSkill[0], pc.transform.position, pc.transform.rotation) as GameObject;
				Vector3 localScale = projectile.transform.localScale;
				projectile.transform.parent = pc.transform;
				projectile.transform.localPosition = Vector3.zero;
				projectile.transform.localScale = localScale;
			}
		}
		if (this.targetProcList.Count > 0)
		{
			this.BounceCaster();
		}
		this.ClearTargetProcList();
		yield break;
	}

	/// <summary>
	/// Synchronous twin of PlayProcEffect with no heal delay, clearing its own list and dictionary
	/// at the end.
	/// </summary>
	private void PlayProcEffectImmediate()
	{
		foreach (GameObject go in this.targetProcListImmediate)
		{
			StatusEffectBase statusEffectBase = this.targetProcToStatusEffectImmediateDict[go];
			if (statusEffectBase == null || !statusEffectBase.ToPlayEffectForProc)
			{
				continue;
			}
			PlayerCard pc = go.GetComponent<PlayerCard>();
			if (pc != null)
			{
				GameObject projectile = UnityEngine.Object.Instantiate(BattlePrefabsManager.Instance._particlePlayerGenericSkill[0], pc.transform.position, pc.transform.rotation) as GameObject;
				Vector3 localScale = projectile.transform.localScale;
				projectile.transform.parent = pc.transform;
				projectile.transform.localPosition = Vector3.zero;
				projectile.transform.localScale = localScale;
			}
		}
		if (this.targetProcListImmediate.Count > 0)
		{
			this.BounceCaster();
		}
		this.ClearTargetProcListImmediate();
	}

	/// <summary>
	/// The ID band decides leader status: 10500 is a leader skill, while 9999 and 20000 are not.
	/// mUnitMasterSkill must be set, or this throws.
	/// </summary>
	public bool isLeaderSkill()
	{
		long skillId = (long)((ulong)this.mUnitMasterSkill.ID);
		return 10000L <= skillId && skillId < 20000L;
	}

	/// <summary>
	/// The duplicate test depends on the existing entry. If that entry has no EnemyAssignee, any
	/// effect with the same SkillTypeId counts as a duplicate. Otherwise the SkillTypeId and the
	/// host GameObject must both match. So two enemy-assigned effects of one type on different
	/// enemies are both kept.
	/// </summary>
	public void AddStatusEffectToList(StatusEffectBase statusEffectBase)
	{
		bool found = false;
		foreach (StatusEffectBase go in this.statusEffectList)
		{
			if (go.EnemyAssignee == null)
			{
				if (go.skillSubGroup.SkillTypeId == statusEffectBase.skillSubGroup.SkillTypeId)
				{
					found = true;
					break;
				}
			}
			else if (go.skillSubGroup.SkillTypeId == statusEffectBase.skillSubGroup.SkillTypeId && go.gameObject == statusEffectBase.gameObject)
			{
				found = true;
				break;
			}
		}
		if (!found)
		{
			this.statusEffectList.Add(statusEffectBase);
		}
	}

	/// <summary>
	/// Leader skills get no tray icons, but the list is cleared in both cases.
	/// </summary>
	private void AddStatusEffectIcon()
	{
		if (!this.isLeaderSkill())
		{
			foreach (StatusEffectBase go in this.statusEffectList)
			{
				go.AddIconOnTray(string.Empty);
			}
		}
		this.statusEffectList.Clear();
	}

	/// <summary>
	/// Public trigger for queued procs. Nothing starts when the list is empty, so
	/// ClearTargetProcList runs only via the coroutine.
	/// </summary>
	public void PlayProcEffects()
	{
		if (this.targetProcList.Count > 0)
		{
			base.StartCoroutine(this.PlayProcEffect());
		}
	}
}
