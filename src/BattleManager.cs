/*
 * Coordinates one battle scene: it fills the squad card slots, then feeds each match through
 * RegisterMatch, where cards turn tiles into attack and recovery and every tile type matched three
 * or more times counts as one combo. Recovery collects in a shared per-turn total shown on an
 * animated label. Leader and combo scaling multiply card attack and that total, and ApplyHeal
 * passes the total to the player. ResetForNextTurn must run between turns to clear matched tiles,
 * refresh the cached per-combo bonus and zero the counters. Damage in both directions plays
 * feedback and reaches status effects, and skill energy is saved and restored by slot index.
 */
using UnityEngine;
using System.Collections;

using System.Collections.Generic;
using EvbeDor;

public class BattleManager : MonoBehaviour
{
	public const float LEADERSKILL_CAST_TIME = 1f;

	public PuzzleMain	_puzzleObject;

	// Keep track of combos
	private int _currentTurn;
	/// <summary>
	/// Counts tile types that reached three or more tiles in a single RegisterMatch call during
	/// this turn. ResetForNextTurn sets it back to zero.
	/// </summary>
	[Tooltip("Number of combos made")]
	public int _currentBonusCount;
	/// <summary>
	/// Base per-combo bonus. UpdatePerComboBonus copies it into perComboBonusCached and adds status
	/// effect bonuses, and GetComboMultiplier reads only the cached value.
	/// </summary>
	[Tooltip("The addtional bonus per combo made, 0.1 for 10%")]
	public float _perComboBonus;

	[SerializeField]
	public GameObject[] _playerCards;

	/// <summary>
	/// Multiplier for the secondary damage, i.e., 0.1 for 10%
	/// </summary>
	[Tooltip("Multiplier for the secondary damage, i.e., 0.1 for 10%")]
	public float 			_secondaryDamageMultiplier = 0.1f;
    public float _gemOverThreeBonus = 0.33f;
    public float SecondaryDamageMultiplier
    {
        get { return _secondaryDamageMultiplier; }
    }
    private bool enableSecondaryDamage;
    public bool EnableSecondaryDamage
    {
        get { return enableSecondaryDamage; }
        set { enableSecondaryDamage = value; }
    }
    List<PlayerCard> playerCardsList = new List<PlayerCard>();
    public List<PlayerCard> PlayerCardsList
    {
        get { return playerCardsList; }
    }

	public GameObject _healingPoint;
	public GameObject _attackPoint;

	/// <summary>
	/// Tiles matched this turn, keyed by a position value built from grid coordinates. The first
	/// type stored for a position is kept until ResetForNextTurn clears the dictionary.
	/// </summary>
	private Dictionary<int, Tile.TileType> _matchedTiles = new Dictionary<int, Tile.TileType>();

	/// <summary>
	/// Element multipliers read as [(int)attackerType, (int)defenderType] by
	/// GetAttackElementMultiplier. A cast value outside 0..8 throws IndexOutOfRangeException.
	/// </summary>
	private float[,] strengthTable = new float[,]{
		{1.0f, 0.5f, 2.0f, 1.0f, 1.0f, 1.0f, 1.0f, 1.0f, 1.0f}, // eRED
		{2.0f, 1.0f, 0.5f, 1.0f, 1.0f, 1.0f, 1.0f, 1.0f, 1.0f}, // eBLUE
		{0.5f, 2.0f, 1.0f, 1.0f, 1.0f, 1.0f, 1.0f, 1.0f, 1.0f}, // eGREEN
		{1.0f, 1.0f, 1.0f, 1.0f, 2.0f, 1.0f, 1.0f, 1.0f, 1.0f}, // ePURPLE
		{1.0f, 1.0f, 1.0f, 2.0f, 1.0f, 1.0f, 1.0f, 1.0f, 1.0f}, // eYELLOW
		{1.0f, 1.0f, 1.0f, 1.0f, 1.0f, 1.0f, 1.0f, 1.0f, 1.0f}, // eLIGHT
		{1.0f, 1.0f, 1.0f, 1.0f, 1.0f, 1.0f, 1.0f, 1.0f, 1.0f}, // eDARK
		{1.0f, 1.0f, 1.0f, 1.0f, 1.0f, 1.0f, 1.0f, 1.0f, 1.0f}, // eNEUTRAL
		{1.0f, 1.0f, 1.0f, 1.0f, 1.0f, 1.0f, 1.0f, 1.0f, 1.0f}, // eNONE
	};

    public Camera EnemyCamera;
    public Camera PuzzleCamera;

	private CharacterMeshController characterMeshController;
	/// <summary>
	/// Per-combo bonus including status effect additions, refreshed only in ResetForNextTurn. Until
	/// that first runs it stays at the field default of zero.
	/// </summary>
	private float perComboBonusCached;
	private bool fromResume;

	public PlayerController GetPlayer()
	{
		return player;
	}
    public bool restoringFromSave;
	/// <summary>
	/// True only when battle data marks a resumed battle that is not a quest battle. Start reads it
	/// to decide whether to run Init.
	/// </summary>
	void Awake()
	{
		restoringFromSave = GameUtility.GetGamePlayer() != null && GameUtility.GetGamePlayer().battleData != null && GameUtility.GetGamePlayer().battleData.resumingBattle &&
			!GameUtility.GetGamePlayer().battleData.resumingQuestBattle;
	}
	void Start()
	{
		// When restoring from a save, Start does not run Init.
		if (!restoringFromSave)
		{
			Init();
		}
	}
	/// <summary>
	/// Setup order matters: the cards must be configured before playerCardsList is built from the
	/// active ones, and the heal label and its original scale must be captured before any
	/// UpdateHealValue call, because the scale pulse animates back to that scale.
	/// </summary>
	public void Init()
	{
		// Setup the vignette so that it always fullscreens.
		Vector3 tmpScale = vignette.transform.localScale;
		// The width matches the root screen. The height keeps the vignette's margin below the
		// designed height: a designed height of 960, an original y of 900 and a screen height of
		// 1136 give 1136 - 60 = 1076.
		tmpScale.x = EvbeDorUtilities.RootScreenWidth();
		tmpScale.y = EvbeDorUtilities.RootScreenHeight() - (EvbeDorUtilities.designedHeight - tmpScale.y);
		vignette.transform.localScale = tmpScale;
		Vector3 tmpPos = vignette.transform.localPosition;
		tmpPos.y = EvbeDorUtilities.RootScreenHeight();
		vignette.transform.localPosition = tmpPos;
		vignette.gameObject.SetActive(false);

		if(GameUtility.GetGamePlayer()!=null)
		{
			// A tutorial step of zero gets the fixed tutorial squad. Any other step loads the
			// saved formation. With no game player, the cards keep their scene setup.
			if(GameUtility.GetGamePlayer().tutorialStep == 0)
			{
				InitializeTutorialCards();
			}
			else
			{
				InitializePlayerCards();
			}
		}
		// Keep track of combos
		_currentBonusCount = 0;

		player	= FindObjectOfType(typeof(PlayerController)) as PlayerController;

		playerCardsList.Clear();
		// Only slots that are active in the hierarchy and hold a unit take part in the battle
		// loops that use PlayerCardsList.
		foreach( GameObject c in _playerCards)
        {
            if (c && c.activeInHierarchy)
            {
                PlayerCard card = c.GetComponent<PlayerCard>();
                if (card.unit != null)
                {
                    playerCardsList.Add(card);
                }
                else
				D.Log("not adding"); 
            }
 		}

		player.Init();

		{
			UILabelAsNumber[] comboLabels = _healingPoint.GetComponentsInChildren<UILabelAsNumber>(true);
			// Only the first UILabelAsNumber found, inactive children included, becomes the heal
			// label.
			foreach (UILabelAsNumber p in comboLabels) {
				healLabel = p;
				break;
			}
			{
				UILabel[] healPointLabels = _healingPoint.GetComponentsInChildren<UILabel>(true);
				// Only the first UILabel under the healing point is recolored.
				foreach (UILabel p in healPointLabels) {
					p.color = PuzzleConstants.Instance.HealToPlayerColor;
					break;
				}
				healLabelOriginalScale = healLabel.transform.localScale;
				_healingPoint.SetActive(false);
				characterMeshController = FindObjectOfType(typeof(CharacterMeshController)) as CharacterMeshController;
				gameObject.AddComponent<RuntimeParticlesManager>();
			}
		}
	}

	// Update is called once per frame
	void Update()
	{
	}

	/// <summary>
	/// Each card first converts the matched tiles itself; any positive recovery it returns is added
	/// to the turn total and animated. The method then counts tiles per type. Every type with at
	/// least three tiles adds one combo and notifies status effects on all cards and on every enemy
	/// in the current wave. For example, 4 red, 3 blue and 2 green tiles add two combos.
	/// </summary>
	public void RegisterMatch(List<GameObject> matchedTiles, bool allowAOE = true, bool updateLabel = true)
	{
		int width = _puzzleObject._gridWidth;
		int height = _puzzleObject._gridHeight;

		Dictionary<Tile.TileType, int> gemsBurst = new Dictionary<Tile.TileType, int>();

		int count = 0;
        foreach (PlayerCard p in PlayerCardsList)
        {
			int retval = 0;
			p.ProcessMatchedTiles(matchedTiles, allowAOE, out retval, updateLabel);
			if (retval > 0)
			{
				currentRP += retval;
				UpdateHealValue(currentRP);
			}
        }

		foreach (GameObject g in matchedTiles)
		{
			Tile t = g.GetComponent<Tile>();
			// The key is x * height + y, and a position that is already recorded keeps its first
			// type.
			int pos = t._x * height + t._y;
			if(!_matchedTiles.ContainsKey(pos))
			{
				_matchedTiles.Add(pos, t.Type);
			}
			if(gemsBurst.ContainsKey(t.Type))
			{
				gemsBurst[t.Type] = 1 + gemsBurst[t.Type];
			}
			else
			{
				gemsBurst.Add(t.Type, 1);
			}
		}
        // check burst trigger
		foreach(KeyValuePair<Tile.TileType, int> gemBurstPair in gemsBurst)
		{
			// The threshold applies per call, so three tiles of one type split across two calls
			// never count as a combo.
			if(gemBurstPair.Value >= 3)
			{
				_currentBonusCount++;
                // gem buff check
                foreach (PlayerCard p in playerCardsList)
                {
                    StatusEffectBase[] gemBuffs = p.GetComponents<StatusEffectBase>();
                    foreach (StatusEffectBase gemBuff in gemBuffs)
                    {
                        gemBuff.CheckMatchedGems(gemBurstPair);
                    }
                }
                // normal mob check
                foreach (EnemyController enemy in _puzzleObject.waveManager._currentWave)
                {
                    StatusEffectBase[] mobDebuffs = enemy.GetComponents<StatusEffectBase>();
                    foreach (StatusEffectBase mobDebuff in mobDebuffs)
                    {
                        mobDebuff.CheckMatchedGems(gemBurstPair);
                    }
                }
			}
		}

		// Achievement totals count every tile of these types, including bursts below the combo
		// threshold.
		if(gemsBurst.ContainsKey(Tile.TileType.kRed)) { BattleAchievementTracker.Instance.GemBurstRed += gemsBurst[Tile.TileType.kRed]; }
		if(gemsBurst.ContainsKey(Tile.TileType.kBlue)) { BattleAchievementTracker.Instance.GemBurstBlue += gemsBurst[Tile.TileType.kBlue]; }
		if(gemsBurst.ContainsKey(Tile.TileType.kGreen)) { BattleAchievementTracker.Instance.GemBurstGreen += gemsBurst[Tile.TileType.kGreen]; }
		if(gemsBurst.ContainsKey(Tile.TileType.kYellow)) { BattleAchievementTracker.Instance.GemBurstYellow += gemsBurst[Tile.TileType.kYellow]; }
		if(gemsBurst.ContainsKey(Tile.TileType.kPurple)) { BattleAchievementTracker.Instance.GemBurstPurple += gemsBurst[Tile.TileType.kPurple]; }
		if(gemsBurst.ContainsKey(Tile.TileType.kHealing)) { BattleAchievementTracker.Instance.GemBurstHeal += gemsBurst[Tile.TileType.kHealing]; }
	}

	/// <summary>
	/// The per-combo bonus is refreshed here, so status effect changes during a turn only affect
	/// the combo multiplier from the next turn on. The label is set directly, with no tween.
	/// </summary>
	public void ResetForNextTurn()
	{
		_matchedTiles.Clear();
		UpdatePerComboBonus();
		_currentBonusCount = 0;
		currentRP = 0;
		if (healLabel) healLabel.IntValue = currentRP;
	}

    /// <summary>
    /// Calculated as (combos - 1) * cached bonus + 1. For example, 4 combos with a cached bonus
    /// of 0.1 give 3 * 0.1 + 1 = 1.3, and zero combos give 1 minus the bonus.
    /// </summary>
    public float GetComboMultiplier()
    {
        return (_currentBonusCount - 1) * perComboBonusCached + 1.0f;
    }

	/// <summary>
	/// Multiplies each card's positive PrimaryAP by the leader attack multiplier and rounds down,
	/// so 151 * 1.5 = 226.5 becomes 226. The shared recovery total is scaled only when the leader
	/// recovery multiplier is above one. The sound plays even when nothing changed.
	/// </summary>
	public void UpdateAPDueToLeaderSkill()
	{
		foreach (GameObject o in _playerCards)
		{
			PlayerCard p = o.GetComponent<PlayerCard>();
			if (p != null)
			{
				bool shouldUpdate = false;
				if (p.PrimaryAP > 0)
				{
					p.PrimaryAP = Mathf.FloorToInt(p.PrimaryAP * _leaderSkillAPMultiplier);
					shouldUpdate = true;
				}
				if (shouldUpdate)
				{
					p.RefreshAPLabels();
				}
			}
		}
		// A zero total stays zero, so the label is not animated in that case.
		if (_leaderSkillRPMultiplier > 1.0f && currentRP > 0)
		{
			currentRP = Mathf.FloorToInt(currentRP * _leaderSkillRPMultiplier);
			UpdateHealValue(currentRP);
		}
		Service.Get<SoundService>().Play("SFX_COMBO_SURGE");
	}
    public void UpdateAPDueToComboCount()
    {
		// The multiplier is read once here and applied to every card. The repeated
		// GetComboMultiplier calls in the conditions return the same value, because nothing
		// between them changes the combo count or the cached bonus.
		float clampedComboMultiplier = GetComboMultiplier();
        foreach (GameObject o in _playerCards)
        {
            PlayerCard p = o.GetComponent<PlayerCard>();
            if (p != null)
            {
                bool shouldUpdate = false;
                // Attack, each card's own recovery, and the shared recovery total are scaled
                // separately, and each is rounded down. Zero values are left unchanged.
                if (GetComboMultiplier() > 1.0f && p.PrimaryAP > 0)
                {
                    p.PrimaryAP = Mathf.FloorToInt(p.PrimaryAP * clampedComboMultiplier);
                    shouldUpdate = true;
                }
                if (GetComboMultiplier() > 1.0f && p.CurrentRP > 0)
                {
                    p.CurrentRP = Mathf.FloorToInt(p.CurrentRP * clampedComboMultiplier);
                    shouldUpdate = true;
                }
                if (shouldUpdate)
                {
                    p.RefreshAPLabels();
                }
            }
        }
        if (GetComboMultiplier() > 1.0f && currentRP > 0)
        {
            currentRP = Mathf.FloorToInt(currentRP * clampedComboMultiplier);
            UpdateHealValue(currentRP);
        }
		Service.Get<SoundService>().Play("SFX_COMBO_SURGE");
    }

	/// <summary>
	/// The whole turn's recovery goes to the player in one call and the total is then zeroed, so a
	/// second call heals nothing until more recovery builds up. Passing false keeps the healing
	/// point visible.
	/// </summary>
	public void ApplyHeal(bool hideHealPoint = true)
	{
		if (player)
		{
			player.ApplyHeal(currentRP);
		}

		_healingPoint.SetActive(!hideHealPoint);

		currentRP = 0;
	}

	int currentRP;
	private UnityEngine.Vector3 healLabelOriginalScale;
	private UILabelAsNumber healLabel;
	Holoville.HOTween.Tweener healCountTweener;
	/// <summary>
	/// Any earlier count tween and scale pulse are killed first, so two animations never drive the
	/// label at once. The healing point is shown even when there is no label to animate.
	/// </summary>
	public void UpdateHealValue(int value)
	{
		_healingPoint.SetActive(true);
		if (healLabel == null)
		{
			return;
		}
		if (healCountTweener != null)
		{
			healCountTweener.Kill();
		}
		// Counts the label up to the new value over 0.5 seconds, then the label doubles in size
		// and returns to its original scale in 0.25 seconds each.
		healCountTweener = Holoville.HOTween.HOTween.To(healLabel, 0.5f,
			new Holoville.HOTween.TweenParms().Prop("IntValue", new Holoville.HOTween.Plugins.PlugInt(value))
		);
		if (healScaleSequence != null)
		{
			healScaleSequence.Kill();
		}
		healScaleSequence = new Holoville.HOTween.Sequence(new Holoville.HOTween.SequenceParms());
		healScaleSequence.Append(Holoville.HOTween.HOTween.To(healLabel.transform, 0.25f,
			new Holoville.HOTween.TweenParms().Prop("localScale", healLabelOriginalScale * 2.0f)));
		healScaleSequence.Append(Holoville.HOTween.HOTween.To(healLabel.transform, 0.25f,
			new Holoville.HOTween.TweenParms().Prop("localScale", healLabelOriginalScale)));
		healScaleSequence.Play();
	}

	Holoville.HOTween.Sequence healCountSequence;
	Holoville.HOTween.Sequence healScaleSequence;
	/// <summary>
	/// Rebuilds the turn total as a running sum. For [100, 50], the label counts to 100 and then to
	/// 150, pulsing once per step. When the count sequence finishes, the list is passed to
	/// OnCompleteHealCount, which applies the heal.
	/// </summary>
	public void UpdateHealValue(List<int> healValueList)
	{
		_healingPoint.SetActive(true);
		if (healLabel == null)
		{
			return;
		}

		if (healCountSequence != null)
		{
			healCountSequence.Kill();
		}
		if (healScaleSequence != null)
		{
			healScaleSequence.Kill();
		}
		// The list is passed as the completion callback's parameter, which is what makes
		// OnCompleteHealCount apply the heal.
		healCountSequence = new Holoville.HOTween.Sequence(new Holoville.HOTween.SequenceParms().OnComplete(OnCompleteHealCount, healValueList));
		healScaleSequence = new Holoville.HOTween.Sequence(new Holoville.HOTween.SequenceParms());
		UILabel healLab = healLabel.gameObject.GetComponent<UILabel>();
		// Any recovery collected earlier this turn is replaced by the sum of the list, not added
		// to it.
		currentRP = 0;
		foreach (int healValue in healValueList)
		{
			currentRP += healValue;
			healCountSequence.Append(Holoville.HOTween.HOTween.To(healLabel, 0.5f,
				new Holoville.HOTween.TweenParms().Prop("IntValue", new Holoville.HOTween.Plugins.PlugInt(currentRP))
				));

			healScaleSequence.Append(Holoville.HOTween.HOTween.To (healLabel.transform, 0.25f,
				new Holoville.HOTween.TweenParms().Prop("localScale", healLabelOriginalScale * 2.0f)));
			healScaleSequence.Append(Holoville.HOTween.HOTween.To(healLabel.transform, 0.25f,
				new Holoville.HOTween.TweenParms().Prop("localScale", healLabelOriginalScale)));
		}
		healCountSequence.Play();
		healScaleSequence.Play();
	}

	public float GetAttackElementMultiplier(Tile.TileType attackerType, Tile.TileType defenderType)
	{
		return strengthTable[(int)attackerType, (int)defenderType];
	}

	#region APPLY_GIVE_DAMAGE
	Holoville.HOTween.Sequence hitSequence;
	/// <summary>
	/// Any running hit flash is cut off and restarted. The vignette fades to white and then to
	/// transparent over 0.5 seconds and is then hidden. The damage itself reaches the player at
	/// once, not after the flash.
	/// </summary>
	public void DealDamageToPlayer(Damage damage, EnemyController dealer)
	{
		if(hitSequence!=null)
		{
			hitSequence.Kill();
			hitSequence = null;
		}
		vignette.gameObject.SetActive(true);
		hitSequence = new Holoville.HOTween.Sequence(new Holoville.HOTween.SequenceParms());
		hitSequence.Append(Holoville.HOTween.HOTween.To(vignette, 0.25f, new Holoville.HOTween.TweenParms().Prop("color", new Holoville.HOTween.Plugins.Core.PlugColor(Color.white))));
		hitSequence.Append(Holoville.HOTween.HOTween.To(vignette, 0.25f, new Holoville.HOTween.TweenParms().Prop("color", new Holoville.HOTween.Plugins.Core.PlugColor(new Color(1, 1, 1, 0)))));
		// Hides the vignette at the end so that the transparent overlay does not stay active.
		hitSequence.AppendCallback(disableVignette);
		hitSequence.Play();
		player.DealDamage(damage.Value, dealer.gameObject);

		if (characterMeshController)
		{
			characterMeshController.TriggerHit();
		}
	}

	void disableVignette()
	{
		vignette.gameObject.SetActive(false);
	}
	#endregion
	
	/// <summary>
	/// Status effects are read only from this manager's own GameObject. Their additional bonuses
	/// are summed onto the base value.
	/// </summary>
	void UpdatePerComboBonus()
	{
		perComboBonusCached = _perComboBonus;
		StatusEffectBase[] statusEffects = GetComponents<StatusEffectBase>();
		foreach (StatusEffectBase status in statusEffects)
		{
			perComboBonusCached += status.GetAdditionalPerComboBonus();
		}
	}

	#region BATTLE_CALLS
	/// <summary>
	/// Only the list-based heal sequence is checked; a single-value heal tween never makes this
	/// return false. It also returns true when no such sequence has been started.
	/// </summary>
	public bool IsHealSequenceComplete()
	{
		if (healCountSequence == null)
		{
			return true;
		}
		if (healCountSequence.isComplete)
		{
			return true;
		}
		return false;
	}
	public IEnumerator HideHealLabelWithDelay(float delay)
	{
		yield return new WaitForSeconds(delay);
		_healingPoint.SetActive(false);
	}
	void OnCompleteHealCount(Holoville.HOTween.TweenEvent data)
	{
		// Parameters are present only when the sequence came from the list-based UpdateHealValue.
		// In that case the heal is applied with the point kept visible, and the point is hidden
		// 0.5 seconds later.
		if (data.parms != null)
		{
			ApplyHeal(false);
			_healingPoint.SetActive(true);
			StartCoroutine(HideHealLabelWithDelay(0.5f));
		}
	}

	/// <summary>
	/// Returns without notifying anyone if any argument is null. Otherwise the same damage is
	/// passed to status effects in a fixed order: this manager, the player, each battle card, then
	/// the puzzle object.
	/// </summary>
	public void RegisterDamageToMob(EnemyController target, PlayerCard dealer, Damage damage)
	{
		if (target == null || dealer == null || damage == null)
		{
			return;
		}
        StatusEffectBase[] statusEffect = GetComponents<StatusEffectBase>();
        foreach (StatusEffectBase status in statusEffect)
        {
            status.OnRegisterDamageToMob(target, dealer, damage);
        }
        statusEffect = GetPlayer().GetComponents<StatusEffectBase>();
        foreach (StatusEffectBase status in statusEffect)
        {
            status.OnRegisterDamageToMob(target, dealer, damage);
        }
        foreach (PlayerCard p in PlayerCardsList)
        {
            statusEffect = p.GetComponents<StatusEffectBase>();
            foreach (StatusEffectBase status in statusEffect)
            {
                status.OnRegisterDamageToMob(target, dealer, damage);
            }
        }
        statusEffect = _puzzleObject.GetComponents<StatusEffectBase>();
        foreach (StatusEffectBase status in statusEffect)
        {
            status.OnRegisterDamageToMob(target, dealer, damage);
        }
	}

	/// <summary>
	/// Only the five colored elements have tile types. Every other element maps to kEmpty.
	/// </summary>
	public Tile.TileType ConvertUnitElementTypeToTileType(MUnit.enumUnitElement unitElement)
	{
		Tile.TileType retval;
		switch (unitElement)
		{
			case MUnit.enumUnitElement.eBLUE:
			retval = Tile.TileType.kBlue;
			break;

			case MUnit.enumUnitElement.eRED:
			retval = Tile.TileType.kRed;
			break;

			case MUnit.enumUnitElement.eGREEN:
			retval = Tile.TileType.kGreen;
			break;

			case MUnit.enumUnitElement.ePURPLE:
			retval = Tile.TileType.kPurple;
			break;

			case MUnit.enumUnitElement.eYELLOW:
			retval = Tile.TileType.kYellow;
			break;

			default:
			retval = Tile.TileType.kEmpty;
			break;
		}

		return retval;
	}

	/// <summary>
	/// The reverse of the mapping above. Any non-colored tile, including healing, maps to
	/// eNoElement.
	/// </summary>
	public MUnit.enumUnitElement ConvertUnitTileTypeToUnitElementType(Tile.TileType unitTileType)
	{
		switch (unitTileType)
		{
			case Tile.TileType.kBlue:
			return MUnit.enumUnitElement.eBLUE;

			case Tile.TileType.kRed:
            return MUnit.enumUnitElement.eRED;

			case Tile.TileType.kGreen:
            return MUnit.enumUnitElement.eGREEN;

			case Tile.TileType.kPurple:
            return MUnit.enumUnitElement.ePURPLE;

			case Tile.TileType.kYellow:
            return MUnit.enumUnitElement.eYELLOW;

			default:
			return MUnit.enumUnitElement.eNoElement;
		
		}
	}

	private PlayerController player;
	public float _leaderSkillAPMultiplier;
	public float _leaderSkillRPMultiplier;

    [SerializeField]
    private UISprite vignette;
	#endregion

	private void InitializeTutorialCards()
	{
		// Slot 0 is the red leader and slots 1 and 2 are green and blue members, all with the same
		// base stats. Any further slots are deactivated.
		int i = 0;
		foreach(GameObject o in _playerCards)
		{
			if(i==0)
			{
				o.SetActive(true);
				PlayerCard pc = o.GetComponent<PlayerCard>();
				pc.unit = new Unit(213);
				pc._type = Tile.TileType.kRed;
				pc._baseAP = 200;
				pc._baseHP = 750;
				pc._baseRP = 250;
				pc._isLeader = true;
				pc.RefreshAvatar();
			}
			else if(i == 1)
			{
				o.SetActive(true);
				PlayerCard pc = o.GetComponent<PlayerCard>();
				pc.unit = new Unit(216);
				pc._type = Tile.TileType.kGreen;
				pc._baseAP = 200;
				pc._baseHP = 750;
				pc._baseRP = 250;
				pc._isLeader = false;
				pc.RefreshAvatar();
			}
			else if(i == 2)
			{
				o.SetActive(true);
				PlayerCard pc = o.GetComponent<PlayerCard>();
				pc.unit = new Unit(219);
				pc._type = Tile.TileType.kBlue;
				pc._baseAP = 200;
				pc._baseHP = 750;
				pc._baseRP = 250;
				pc._isLeader = false;
				pc.RefreshAvatar();
			}
			else
			{
				o.SetActive(false);
			}
			i++;
		}
	}
	#region INIT_PLAYER_CARDS

	/// <summary>
	/// Keeps each card's current unit and only refreshes and resets cards that hold one. Cards with
	/// no unit are left untouched.
	/// </summary>
	public void InitializePlayerCardsOnResume()
	{
		foreach(GameObject o in _playerCards)
		{
			if(o)
			{
				PlayerCard pc = o.GetComponent<PlayerCard>();
				if(pc.unit!=null)
				{
					pc.RefreshAvatar();
					pc.Reset();
				}
			}
		}
	}
    List<int> currentFormation;
    /// <summary>
    /// Slots 0 to 4 come from the current formation, where an id of 0 leaves the slot reset and
    /// empty. Slot 5 takes the ally leader from battle data. Units are looked up by id as a string,
    /// and slots 0 and 5 are marked as leaders.
    /// </summary>
    public void InitializePlayerCards()
    {
        GamePlayer player = GameUtility.GetGamePlayer();
        int formationId = player.curr_formation_id;
        currentFormation = player.formations[formationId];
        int i = 0;

        foreach (GameObject o in _playerCards)
        {
            Unit unit = null;
            PlayerCard pc = o.GetComponent<PlayerCard>();
            pc.Reset();
            // For an empty formation entry, the card keeps only the Reset above.
            if (i < 5 && currentFormation[i] == 0)
            {
            }
            else
            {
                bool isLeader = false;
                if (i == 5)
                {
                    unit = player.battleData.ally.leader;
                    isLeader = true;
                }
                else
                {
                    unit = player.units[currentFormation[i].ToString()];
                    isLeader = (i == 0);
                }
                // A missing unit marks the card unused and skips to the next slot; the index
                // still advances.
                if (unit == null)
                {
                    pc.SetUnused();
                    i++;
                    continue;
                }
                MUnit meta = unit.getMetaUnit();
                MUnit.enumUnitElement element = meta.UnitElement;

                pc.unit = unit;
                pc._classType = unit.GetClassType();
                pc._type = this.ConvertUnitElementTypeToTileType(element);
                pc._baseAP = unit.GetTotalAttack();
                pc._baseHP = unit.GetTotalHP();
                pc._baseRP = unit.GetTotalRecovery();
                pc._isLeader = isLeader;
                pc.RefreshAvatar();

            }
            i++;
        }
    }
    #endregion

	private List<PlayerCard> leaderList;

	/// <summary>
	/// Leaders are the cards in slots 0 and 5; slot 5 is added only when the array has at least six
	/// entries.
	/// </summary>
	public void InitializeLeaderSkills()
	{
		leaderList = new List<PlayerCard>();
		for(int i=0;i<_playerCards.Length;i++)
		{
			if (i==0 || i == 5)
			{
				GameObject o = _playerCards[i];
				PlayerCard pc = o.GetComponent<PlayerCard>();
				leaderList.Add(pc);
			}
		}
		if (leaderList.Count > 0)
		{
			StartCoroutine(InitializeLeaderSkillWithDelay(leaderList));
		}
	}
	public bool leaderSkillInitialized = false;

	/// <summary>
	/// The flag is set before any skill runs, so it shows that the sequence has started, not that
	/// it has finished. Each leader skill is followed by a one-second wait, and only after all of
	/// them do the battle cards' status effects receive OnStartOfWave.
	/// </summary>
	IEnumerator InitializeLeaderSkillWithDelay(List<PlayerCard> pcLeaderList)
	{
		leaderSkillInitialized = true;
		foreach(PlayerCard pc in pcLeaderList)
		{
			pc.InitializeLeaderSkill();
			yield return new WaitForSeconds(BattleManager.LEADERSKILL_CAST_TIME);
		}
		List<PlayerCard> listPC = PlayerCardsList;
		foreach (PlayerCard pc in listPC)
		{
			StatusEffectBase[] statusEffect = pc.GetComponents<StatusEffectBase>();
			foreach (StatusEffectBase status in statusEffect)
			{
				status.OnStartOfWave();
			}
		}
	}

    /// <summary>
    /// Skills are created fresh only when not restoring from a save, but energy is always loaded
    /// from battle data. It is loaded by slot index, the same index SavePlayerSkillState writes, so
    /// cardEnergy needs an entry for every slot.
    /// </summary>
    public void InitializeActiveSkills()
    {
        GamePlayer player = GameUtility.GetGamePlayer();
        if (player == null)
        {
            return;
        }
        BattleData battleData = player.battleData;
        for (int i = 0; i != _playerCards.Length; i++)
        {
            GameObject o = _playerCards[i];
            if (!o)
            {
                continue;
            }
            PlayerCard pc = o.GetComponent<PlayerCard>();
			if (!restoringFromSave)
			{
            	pc.InitializeActiveSkill();
			}

			SkillCastGeneric skill = pc.GetComponent<SkillCastGeneric>();
            if (skill)
            {
                skill.currentEnergy = battleData.cardEnergy[i];
                D.Log(string.Format("{0} cooldown", skill.energyToCharge));
            }
        }
    }

    /// <summary>
    /// Writes each slot's current energy back under its slot index, so InitializeActiveSkills can
    /// restore it. Slots without a skill keep their stored value.
    /// </summary>
    public void SavePlayerSkillState()
    {
        GamePlayer player = GameUtility.GetGamePlayer();
        BattleData battleData = player.battleData;
        for (int i = 0; i != _playerCards.Length; i++)
        {
            GameObject o = _playerCards[i];
            PlayerCard pc = o.GetComponent<PlayerCard>();
            SkillCastGeneric skill = pc.GetComponent<SkillCastGeneric>();
            if (skill)
            {
                battleData.cardEnergy[i] = skill.currentEnergy;
            }
        }

    }
    /// <summary>
    /// Reads a semicolon-separated list of integer element values and converts each to a tile type.
    /// It then counts the distinct card colors that match any entry. It succeeds when that count is
    /// at least the number of entries: for entries A;B and a squad with two A cards and one B card,
    /// the matched colors are [A, B], so it returns true.
    /// </summary>
    public bool IsSquadContainsSelectedColor(string colors)
    {
        if (colors == null || colors == string.Empty)
        {
            D.Warn("Checking Squad containing selected color. Parameter passed is invalid.");
            return false;
        }
        char[] delimiter = new char[]{';'};
        string[] colorArr = colors.Split(delimiter, System.StringSplitOptions.RemoveEmptyEntries);
		List<Tile.TileType> matchedColor = new List<Tile.TileType>();
        foreach (PlayerCard p in PlayerCardsList)
        {
            bool ret = false;
            for (int i = 0; i != colorArr.Length; i++ )
            {
                // int.Parse throws FormatException on an entry that is not an integer.
                Tile.TileType color = this.ConvertUnitElementTypeToTileType((MUnit.enumUnitElement)int.Parse(colorArr[i]));
                if (p.Type == color)
                {
                    ret = true;
                }
            }
			if (ret)
			{
				// A color already counted from an earlier card is not counted again.
				for (int i = 0; i < matchedColor.Count; i++)
				{
					if (p.Type == matchedColor[i])
					{
						ret = false;
					}
				}
				if (ret)
				{
					matchedColor.Add(p.Type);
				}
			}
        }
		if (matchedColor.Count >= colorArr.Length)
		{
			D.Log("Squad requirement fulfilled for color " + colors);
			return true;
		}
		D.Log("Squad requirement not fulfilled. Only " + matchedColor.Count + " color matched.");
		return false;
    }
	/// <summary>
	/// Counts the distinct tile types among the battle cards, which is 0 for an empty squad.
	/// </summary>
	public int DifferentColorCount()
	{
		List<Tile.TileType> colorUsed = new List<Tile.TileType>();
		foreach(PlayerCard p in PlayerCardsList)
		{
			bool containsColor = false;
			for (int i = 0; i < colorUsed.Count; i++)
			{
				if (p.Type == colorUsed[i])
				{
					containsColor = true;
				}
			}
			if (!containsColor)
			{
				colorUsed.Add(p.Type);
			}
		}
		return colorUsed.Count;
	}
}
