/*
 * Runs the player side of a match-puzzle battle: Start sizes the hit vignette, fills the card
 * slots from a fixed starter set or the saved formation, and collects the active cards into
 * playerCardsList. During a turn, RegisterMatch passes matched tiles to each card, adds their heal
 * values into the shared currentRP pool and counts element groups of three or more as combos.
 * UpdateAPDueToComboCount and UpdateAPDueToLeaderSkill then scale card attack and recovery, and
 * ApplyHeal hands the pool to the PlayerController. ResetForNextTurn clears the per-turn state and
 * re-reads the per-combo bonus from status effects. Damage to enemies runs through four layers of
 * status effects, and HOTween tweens animate the heal counter and the hit flash, each new one
 * killing the previous one stored in the same field.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Holoville.HOTween;
using Holoville.HOTween.Plugins;
using Holoville.HOTween.Plugins.Core;
using EvbeDor;
using MoonUtils;
using Messages;
using MiniJSON;

public class BattleManager : MonoBehaviour
{
	public const float LEADERSKILL_CAST_TIME = 1.0f;

	public PuzzleMain _puzzleObject;			//	reference to the main puzzle process

	private int _currentTurn;
	/// <summary>
	/// Combo count for the current turn: raised once per element with three or more tiles in a
	/// single RegisterMatch call, and zeroed by ResetForNextTurn.
	/// </summary>
	[Tooltip("Number of combos made")]
	public int _currentBonusCount;

	[Tooltip("The addtional bonus per combo made, 0.1 for 10%")]
	public float _perComboBonus;
	
	[SerializeField] private GameObject[] _playerCards;
	public GameObject _healingPoint;
	public GameObject _attackPoint;

	public float _leaderSkillAPMultiplier;
	public float _leaderSkillRPMultiplier;

	public Camera EnemyCamera;
	public Camera PuzzleCamera;

	/// <summary>
	/// Holds only the cards whose objects were active after slot setup in Start; status-effect
	/// passes and match processing iterate this list, not _playerCards.
	/// </summary>
	private List<PlayerCard> playerCardsList = new List<PlayerCard>();
	private List<PlayerCard> leaderList;
	private List<int> currentFormation;
	
	// stores the list of matched tiles
	private Dictionary<int, Tile.TileType> _matchedTiles = new Dictionary<int,Tile.TileType>();
	
	// defines the strength relationships 
	private float[,] strengthTable = new float[,] {
		{1.0f,0.5f,2.0f, 1.0f, 1.0f, 1.0f, 1.0f, 1.0f, 1.0f},  // RED
		{2.0f,1.0f,0.5f, 1.0f ,1.0f, 1.0f, 1.0f, 1.0f, 1.0f},  // BLUE
		{0.5f,2.0f,1.0f, 1.0f, 1.0f, 1.0f, 1.0f, 1.0f, 1.0f},  // GREEN
		{1.0f,1.0f,1.0f, 1.0f, 2.0f, 1.0f, 1.0f, 1.0f, 1.0f},  // PURPLE
		{1.0f,1.0f,1.0f, 2.0f, 1.0f, 1.0f, 1.0f, 1.0f, 1.0f},  // YELLOW
		{1.0f,1.0f,1.0f, 1.0f, 1.0f, 1.0f, 1.0f, 1.0f, 1.0f},  // PINK
		{1.0f,1.0f,1.0f, 1.0f, 1.0f, 1.0f, 1.0f, 1.0f, 1.0f},  // NONE
		{1.0f,1.0f,1.0f, 1.0f, 1.0f, 1.0f, 1.0f, 1.0f, 1.0f},  // TARGET
		{1.0f,1.0f,1.0f, 1.0f, 1.0f, 1.0f, 1.0f, 1.0f, 1.0f}   // NOT USED
	};
	private CharacterMeshController characterMeshController;

	private bool enableSecondaryDamage = false;
	[Tooltip("Multiplier for the secondary damage, i.e., 0.1 for 10%")]
	public float _secondaryDamageMultiplier = 0.1f;			//	multiplier for the secondary damage, i.e. 0.1 for 10%

	public float _gemOverThreeBonus = 0.33f;

	private PlayerController player;

	/// <summary>
	/// Shared heal pool for the turn: summed from card heal values, scaled by combo and leader
	/// multipliers, and zeroed by ApplyHeal and ResetForNextTurn.
	/// </summary>
	private int currentRP;
	
	public PlayerController GetPlayer() {
		return player;
	}

	public bool EnableSecondaryDamage {
		get {
			return enableSecondaryDamage;
		}
		set {
			enableSecondaryDamage = value;
		}
	}

	public List<PlayerCard> PlayerCardsList {
		get { return playerCardsList; }
	}

	public float SecondaryDamageMultiplier {
		get { return _secondaryDamageMultiplier; }
	}
	
	[SerializeField] private UISprite vignette;

	// Use this for initialization
	void Start () {
		// Stretches the vignette to the full root screen width, and grows its height by however
		// much the screen is taller than the designed height.
		var localScaleVignette = vignette.transform.localScale;
		localScaleVignette.x = EvbeDorUtilities.RootScreenWidth();
		localScaleVignette.y = EvbeDorUtilities.RootScreenHeight() - (EvbeDorUtilities.designedHeight - localScaleVignette.y);
		vignette.transform.localScale = localScaleVignette;
		
		var localPositionVignette = vignette.transform.localPosition;
		localPositionVignette.y = EvbeDorUtilities.RootScreenHeight();
		vignette.transform.localPosition = localPositionVignette;
		
		vignette.gameObject.SetActive(false);
		
		// Initialize all player cards
		if (GameUtility.GetGamePlayer() != null)
		{
			if(GameUtility.GetGamePlayer().tutorialStep == 0)
			{
				InitializeTutorialCards();
			}	
			else
			{
				InitializePlayerCards();
			}
		}
		
		_currentBonusCount = 0;
		player = FindObjectOfType(typeof(PlayerController)) as PlayerController;
		
		// Create the player cards list
		foreach (GameObject playerCardObject in _playerCards)
		{
			if(playerCardObject.activeInHierarchy)
			{
				PlayerCard pc = playerCardObject.GetComponent<PlayerCard>();
				playerCardsList.Add(pc);
			}
		}
		
		// Only the first UILabelAsNumber under the heal point is kept, and the search includes
		// inactive children, so it is found even while the heal point is hidden.
		UILabelAsNumber[] comboLabels = _healingPoint.GetComponentsInChildren<UILabelAsNumber>(true);
		foreach (UILabelAsNumber iL in comboLabels)
		{
			healLabel = iL;
			break;
		}
		
		UILabel[] healPointLabels = _healingPoint.GetComponentsInChildren<UILabel>(true);
		foreach (UILabel health in healPointLabels)
		{
			health.color = PuzzleConstants.Instance.HealToPlayerColor;
			break;
		}
		
		// The resting scale is stored so each heal pulse can scale up to twice this size and
		// return to exactly it.
		healLabelOriginalScale = healLabel.transform.localScale;
		_healingPoint.SetActive(false);

		characterMeshController = FindObjectOfType(typeof(CharacterMeshController)) as CharacterMeshController;

		gameObject.AddComponent<RuntimeParticlesManager>();
	}
	
	// Update is called once per frame
	void Update () {
	
	}
	
	// register all matched tiles
	public void RegisterMatch(List<GameObject> matchedTiles, bool allowAOE, bool updateLabel = true)
	{
		// used to count number of tiles per element
		Dictionary<Tile.TileType, int> matchedTilesCountDictionary = new Dictionary<Tile.TileType, int>();
		
		// Grid height is the stride of the tile key below, so a tile at x=2, y=3 on a 6-high grid
		// gets key 15.
		int width = _puzzleObject._gridWidth;
		int height = _puzzleObject._gridHeight;
		
		foreach(PlayerCard playerCard in PlayerCardsList)
		{
			int damageOrHealValue = 0;
			playerCard.ProcessMatchedTiles(matchedTiles, allowAOE, out damageOrHealValue, updateLabel);
			// Only positive values reach the pool, and the label is animated to the running total
			// after each card rather than once at the end.
			if ( damageOrHealValue > 0 )
			{
				currentRP += damageOrHealValue;
				UpdateHealValue(currentRP);
			}
		}
		
		// in addition, also play any broadcasting effect.
		foreach (GameObject tileObject in matchedTiles)
		{
			Tile tile= tileObject.GetComponent<Tile>();	

			int tileIndex = tile._x*height + tile._y;
			// A tile already registered this turn keeps its first element; later matches of the
			// same position are not re-added.
			if (!_matchedTiles.ContainsKey(tileIndex))
			{
				_matchedTiles.Add(tileIndex, tile.Type);
			}
			if (matchedTilesCountDictionary.ContainsKey(tile.Type))
			{
				matchedTilesCountDictionary[tile.Type] = 1 + matchedTilesCountDictionary[tile.Type];
			}
			else
				matchedTilesCountDictionary.Add(tile.Type, 1);
		}
		
		// Example: a call with 3 red and 4 blue tiles adds 2 to the combo count and notifies every
		// status effect on each card and on each enemy of the current wave once per element; 2
		// pink tiles add nothing.
		foreach (KeyValuePair<Tile.TileType, int> tilepair in matchedTilesCountDictionary)
		{
			if (tilepair.Value >= 3)
			{
				_currentBonusCount++;

                foreach (PlayerCard playerCard in playerCardsList)
                {
                    StatusEffectBase[] statuses = playerCard.GetComponents<StatusEffectBase>();
                    foreach(StatusEffectBase statusEffect in statuses)
                    {
                        statusEffect.CheckMatchedGems(tilepair);
                    }
                }
				foreach ( EnemyController mob in _puzzleObject.waveManager._currentWave )
				{
					StatusEffectBase[] statuses = mob.GetComponents<StatusEffectBase>();
					foreach(StatusEffectBase statusEffect in statuses)
					{
						statusEffect.CheckMatchedGems(tilepair);
					}
				}
			}
		}

		// Achievement counters receive every matched tile, including groups smaller than three;
		// pink tiles count toward the heal counter.
		if (matchedTilesCountDictionary.ContainsKey(Tile.TileType.kRed))
			BattleAchievementTracker.Instance.GemBurstRed += matchedTilesCountDictionary[Tile.TileType.kRed];
		if (matchedTilesCountDictionary.ContainsKey(Tile.TileType.kBlue))
			BattleAchievementTracker.Instance.GemBurstBlue += matchedTilesCountDictionary[Tile.TileType.kBlue];
		if (matchedTilesCountDictionary.ContainsKey(Tile.TileType.kGreen))
			BattleAchievementTracker.Instance.GemBurstGreen += matchedTilesCountDictionary[Tile.TileType.kGreen];
		if (matchedTilesCountDictionary.ContainsKey(Tile.TileType.kYellow))
			BattleAchievementTracker.Instance.GemBurstYellow += matchedTilesCountDictionary[Tile.TileType.kYellow];
		if (matchedTilesCountDictionary.ContainsKey(Tile.TileType.kPurple))
			BattleAchievementTracker.Instance.GemBurstPurple += matchedTilesCountDictionary[Tile.TileType.kPurple];
		if (matchedTilesCountDictionary.ContainsKey(Tile.TileType.kPink))
			BattleAchievementTracker.Instance.GemBurstHeal += matchedTilesCountDictionary[Tile.TileType.kPink];
	}
	
	// clears all data to be retreived for the next turn
	public void ResetForNextTurn()
	{
		_matchedTiles.Clear();
		// Must run before the count is zeroed; it caches the bonus that GetComboMultiplier uses
		// until the next reset, so before the first reset the cached bonus is 0 and the multiplier
		// stays 1.
		UpdatePerComboBonus();
		_currentBonusCount = 0;	
		currentRP = 0;
		if ( healLabel )
			healLabel.IntValue = currentRP;
	}

	public float GetComboMultiplier()
	{
		// Example: 3 combos with a cached bonus of 0.1 give (3 - 1) * 0.1 + 1 = 1.2; one combo
		// gives 1, and zero combos give 1 minus the bonus.
		return (((float)_currentBonusCount - 1.0f) * perComboBonusCached) + 1.0f;
	}

	private float perComboBonusCached;
	private void UpdatePerComboBonus()
	{
		// The inspector value is the base, and each status effect on this object adds its own
		// extra per-combo bonus on top.
		perComboBonusCached = _perComboBonus;
		StatusEffectBase[] statuses = GetComponents<StatusEffectBase>();
		foreach(StatusEffectBase statusEffect in statuses)
		{
			perComboBonusCached += statusEffect.GetAdditionalPerComboBonus();
		}
	}
	
	// update AP for the player, this is part of the leader skill
	public void UpdateAPDueToLeaderSkill()
	{
		foreach (GameObject playerCardObject in _playerCards)
		{
			PlayerCard playerCard = playerCardObject.GetComponent<PlayerCard>();
			if(playerCard != null)
			{
				bool updated = false;
				// Only primary attack is scaled here, floored after multiplying; for example 150
				// AP with a 1.5 multiplier becomes 225, and cards at 0 AP are left as they are.
				if(playerCard.PrimaryAP > 0)
				{
					playerCard.PrimaryAP = Mathf.FloorToInt((float)playerCard.PrimaryAP * _leaderSkillAPMultiplier);
					updated = true;
				}
				
				if(updated)
				{
					playerCard.RefreshAPLabels();
				}
			}
		}
		// The pool is scaled only by a multiplier above 1, so a leader skill can never shrink the
		// turn's healing; the sound plays either way.
		if (_leaderSkillRPMultiplier > 1.0f && currentRP > 0)
		{
			currentRP = Mathf.FloorToInt(((float)currentRP * _leaderSkillRPMultiplier));
			UpdateHealValue(currentRP);
		}
		Service.Get<SoundService>().Play("SFX_COMBO_SURGE");
	}
		
	public void UpdateAPDueToComboCount()
	{
		float comboMultiplier = GetComboMultiplier();
		// update player card
		foreach (GameObject playerCardObject in _playerCards)
		{
			PlayerCard playerCard = playerCardObject.GetComponent<PlayerCard>();
			if(playerCard != null)
			{
				bool updated = false;
				// Each card value is floored separately, so 101 AP at a 1.2 multiplier becomes
				// 121, not 121.2.
				if(playerCard.PrimaryAP > 0)
				{
					playerCard.PrimaryAP = Mathf.FloorToInt((float)playerCard.PrimaryAP * comboMultiplier);
					updated = true;
				}
				
				// Card recovery is scaled by the multiplier whatever its size, including values
				// below 1 when no combo was made, unlike the shared pool below.
				if(playerCard.CurrentRP > 0)
				{
					playerCard.CurrentRP = Mathf.FloorToInt((float)playerCard.CurrentRP * comboMultiplier);
					updated = true;
				}
				
				// also update card labels
				if(updated)
				{
					playerCard.RefreshAPLabels();
				}
			}
		}
		
		// The shared pool is only scaled up; a multiplier of 1 or less leaves it and the heal
		// label untouched.
		if (GetComboMultiplier() > 1.0f && currentRP > 0)
		{
			currentRP = Mathf.FloorToInt(((float)currentRP * comboMultiplier));
			UpdateHealValue(currentRP);
		}
		Service.Get<SoundService>().Play("SFX_COMBO_SURGE");
	}
	
	public void ApplyHeal(bool hideHealPoint = true)
	{
        if ((bool)player)
        {
            // The player receives the whole pool in one call; the pool is zeroed afterwards so a
            // second call heals nothing until more heal is registered.
            player.ApplyHeal(currentRP);
        }
        _healingPoint.SetActive(!hideHealPoint);
        currentRP = 0;
	}

	UILabelAsNumber healLabel;
	Vector3 healLabelOriginalScale;
	/// <summary>
	/// Tween and sequences stored so a new heal animation can kill the running one before starting,
	/// instead of two tweens writing the same label.
	/// </summary>
	Tweener healCountTweener;
	Sequence healCountSequence;
	Sequence healScaleSequence;
	public void UpdateHealValue(int value)
	{
		// The heal point is shown even when no label was found, in which case nothing is animated.
		_healingPoint.SetActive(true);
		
		if (healLabel == null)
			return;
		
		if (healCountTweener != null)
			healCountTweener.Kill();
		// Counts the label from its current value up to the new total over 0.5 seconds, while the
		// scale sequence below pulses for the same 0.5 seconds in total.
		healCountTweener = HOTween.To(healLabel, 0.5f, new TweenParms().Prop("IntValue", new PlugInt(value)));
		
		if (healScaleSequence != null)
			healScaleSequence.Kill();
		healScaleSequence = new Sequence(new SequenceParms());
		healScaleSequence.Append(HOTween.To(healLabel.transform, 0.25f, new TweenParms().Prop("localScale", healLabelOriginalScale * 2f)));
		healScaleSequence.Append(HOTween.To(healLabel.transform, 0.25f, new TweenParms().Prop("localScale", healLabelOriginalScale)));
		healScaleSequence.Play();
	}

	public void UpdateHealValue(List<int> healValueList)
	{
		_healingPoint.SetActive(true);
		
		if (healLabel == null)
			return;
		
		if (healCountSequence != null)
			healCountSequence.Kill();
		if (healScaleSequence != null)
			healScaleSequence.Kill();

		// The heal list is passed to the completion callback, which then applies the summed heal
		// once the count animation ends.
		healCountSequence = new Sequence(new SequenceParms().OnComplete(OnCompleteHealCount, healValueList));
		healScaleSequence = new Sequence(new SequenceParms());

		UILabel healLabelCached = healLabel.gameObject.GetComponent<UILabel>();

        // The pool is rebuilt from the list alone, discarding any value it held before.
        currentRP = 0;
		foreach (int healValue in healValueList)
		{
			currentRP += healValue;	
            BattleAchievementTracker.Instance.IncrementHealCounter(healValue);
            // Example: a list of 100 and 50 counts the label to 100, then to 150, with one 0.5
            // second pulse per entry, leaving currentRP at 150.
            healCountSequence.Append(HOTween.To(healLabel, 0.5f, new TweenParms().Prop("IntValue", new PlugInt(currentRP))));
			healScaleSequence.Append(HOTween.To(healLabel.transform, 0.25f, new TweenParms().Prop("localScale", healLabelOriginalScale * 2f)));
			healScaleSequence.Append(HOTween.To(healLabel.transform, 0.25f, new TweenParms().Prop("localScale", healLabelOriginalScale)));
		}
		
		healCountSequence.Play();
		healScaleSequence.Play();

	}
	
	// get the cross element action damage multiplyer
	public float GetAttackElementMultiplier(Tile.TileType attackerType, Tile.TileType defenderType)
	{
		// Row is the attacker and column the defender, indexed by the integer value of each
		// TileType, so the row labels of strengthTable hold only if the enum follows that order;
		// red against green reads 2.0 and red against blue 0.5.
		float multilplier = 1.0f;
		
		// get the strength table
		multilplier = strengthTable[(int)attackerType, (int)defenderType];
		
		return multilplier;
	}
	
	// called when player is attacked by the enemy
	Sequence hitSequence;
	public void DealDamageToPlayer(Damage damage, EnemyController dealer)
	{
		// A hit during a running flash restarts it from the beginning instead of running two
		// flashes on the same vignette.
		if(hitSequence != null)
		{
			hitSequence.Kill();
			hitSequence = null;
		}
		vignette.gameObject.SetActive(true);
		hitSequence = new Sequence(new SequenceParms());
		// Flashes the vignette to opaque white and back to transparent over 0.5 seconds in total,
		// then hides it through disableVignette.
		hitSequence.Append(HOTween.To(vignette,0.25f,new TweenParms().Prop("color",new PlugColor(Color.white) )));
		hitSequence.Append(HOTween.To(vignette,0.25f,new TweenParms().Prop("color",new PlugColor(new Color(1f,1f,1f,0f))) ));
		hitSequence.AppendCallback(disableVignette);
		hitSequence.Play();	
		// Damage is applied at once, without waiting for the flash to finish.
		player.DealDamage(damage.Value,dealer.gameObject);
		if(characterMeshController)
		{
			characterMeshController.TriggerHit();
		}
	}
	
	void disableVignette()
	{
		vignette.gameObject.SetActive(false);
	}
	
	/// <summary>
	/// Tracks only the list-based heal count; a single-value UpdateHealValue tween is not checked
	/// here.
	/// </summary>
	public bool IsHealSequenceComplete()
	{
		if (healCountSequence == null)
			return true;
		if (healCountSequence.isComplete)
			return true;
		return false;
	}
	
	public IEnumerator HideHealLabelWithDelay(float delay)
	{
		yield return new WaitForSeconds(delay);
		_healingPoint.SetActive(false);
	}
	
	/// <summary>
	/// Runs when the list-based count sequence ends; it applies the heal but keeps the heal point
	/// visible for another half second before hiding it.
	/// </summary>
	void OnCompleteHealCount(TweenEvent data)
	{
		if (data.parms != null)
		{
			ApplyHeal(false);
			_healingPoint.SetActive(true);
			
			StartCoroutine(HideHealLabelWithDelay(0.5f));
		}
	}

	public void RegisterDamageToMob(EnemyController target, PlayerCard dealer, Damage damage)
	{
		// Any missing argument skips every pass, so no status effect sees the damage.
		if(target == null || dealer == null || damage == null)
			return;
		
		// first pass = event registry based on user status. pass in the damage object
		StatusEffectBase[] statuses = GetComponents<StatusEffectBase>();
		// The same Damage object passes through four layers in a fixed order: effects on this
		// manager, on the player, on each active card, then on the puzzle object.
		foreach(StatusEffectBase statusEffect in statuses)
		{
			statusEffect.OnRegisterDamageToMob(target, dealer, damage);
		}
		
		// second pass = leader effect based on all user status
		statuses = player.GetComponents<StatusEffectBase>();
		foreach(StatusEffectBase statusEffect in statuses)
		{
			statusEffect.OnRegisterDamageToMob(target, dealer, damage);
		}
		
		// third pass = attack effect this type of damage
		foreach(PlayerCard activeCard in playerCardsList)
		{
			statuses = activeCard.GetComponents<StatusEffectBase>();
			foreach(StatusEffectBase statusEffect in statuses)
			{
				statusEffect.OnRegisterDamageToMob(target, dealer, damage);
			}
		}

		// fourth pass = event based on puzzle status, i.e. a field buff such as +All damage 50%
		statuses = _puzzleObject.GetComponents<StatusEffectBase>();
		foreach(StatusEffectBase statusEffect in statuses)
		{
			statusEffect.OnRegisterDamageToMob(target, dealer, damage);
		}
	}
	
	/// <summary>
	/// Pink and any other unlisted element map to kEmpty, so such cards have an empty tile type.
	/// </summary>
	public Tile.TileType ConvertUnitElementTypeToTileType(MUnit.enumUnitElement unitElement)
	{
		Tile.TileType convertedTileType;
		switch (unitElement)
		{
		case MUnit.enumUnitElement.eBLUE:
			convertedTileType = Tile.TileType.kBlue;
			break;
		case MUnit.enumUnitElement.eRED:
			convertedTileType = Tile.TileType.kRed;
			break; 
		case MUnit.enumUnitElement.eGREEN:
			convertedTileType = Tile.TileType.kGreen;
			break;
		case MUnit.enumUnitElement.ePURPLE:
			convertedTileType = Tile.TileType.kPurple;
			break;
		case MUnit.enumUnitElement.eYELLOW:
			convertedTileType = Tile.TileType.kYellow;
			break;
		default:
			convertedTileType = Tile.TileType.kEmpty;
			break;
		}
		
		return convertedTileType;
	}
	
	/// <summary>
	/// kEmpty, pink and every other unlisted tile type map to eNoElement.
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
	
	void InitializeTutorialCards()
	{
		int currentSlot = 0;
		foreach (GameObject playerCardObject in _playerCards)
		{
			// Slots 0 to 2 get fixed units with equal stats, slot 0 being the red leader; every
			// further slot is deactivated.
			if(currentSlot == 0)
			{
				playerCardObject.SetActive(true);
				PlayerCard pc = playerCardObject.GetComponent<PlayerCard>();
				pc.unit = new Unit(213);
				pc._type = Tile.TileType.kRed;
				pc._baseAP = 200;
				pc._baseHP = 750;
				pc._baseRP = 250;
				pc._isLeader = true;
				pc.RefreshAvatar();
			}
			else if(currentSlot == 1)
			{
				playerCardObject.SetActive(true);
				PlayerCard pc = playerCardObject.GetComponent<PlayerCard>();
				pc.unit = new Unit(216);			
				pc._type = Tile.TileType.kGreen;
				pc._baseAP = 200;
				pc._baseHP = 750;
				pc._baseRP = 250;
				pc._isLeader = false;
				pc.RefreshAvatar();
			}				
			else if(currentSlot == 2)
			{
				playerCardObject.SetActive(true);
				PlayerCard pc = playerCardObject.GetComponent<PlayerCard>();
				pc.unit = new Unit(219);
				pc._type = Tile.TileType.kBlue;
				pc._baseAP = 200;
				pc._baseHP = 750;
				pc._baseRP = 250;
				pc._isLeader = false;
				pc.RefreshAvatar();
			}
			else
				playerCardObject.SetActive(false);
			currentSlot++;
		}		
	}
	
	// Store the full formation (including leader)
	public void InitializePlayerCards()
	{
        GamePlayer gamePlayer = GameUtility.GetGamePlayer();

        int currentFormationId = gamePlayer.curr_formation_id;
        // The formation is a list of unit ids looked up in gamePlayer.units by their string form;
        // an id of 0 marks an empty slot.
        currentFormation = gamePlayer.formations[currentFormationId];

		// push player cards
		int currentSlot = 0;
		foreach (GameObject playerCardObject in _playerCards)
		{	
			Unit unit = null;
			
			// Only slots 0 to 4 read the formation for emptiness; slot 5 is never disabled by it.
			if(currentSlot < 5 && currentFormation[currentSlot] == 0)
			{
				playerCardObject.SetActive(false);
			}
			else
			{
				bool isLeader = false;
				// Slot 5 takes its unit from the current quest status and is flagged as a leader,
				// like slot 0.
				if(currentSlot == 5)
				{
					unit = QuestStatus.m_currentaID.leader;
					isLeader = true;
				}
				else
				{
					unit = gamePlayer.units[currentFormation[currentSlot].ToString()];
					isLeader = (currentSlot == 0);
				}
				
				// A missing unit disables the card; currentSlot still advances so every later
				// card reads its own formation entry.
				if (unit == null)
				{
					playerCardObject.SetActive(false);
					currentSlot += 1;
					continue;
				}
				
				PlayerCard pc = playerCardObject.GetComponent<PlayerCard>();
				MUnit metaUnit = unit.getMetaUnit();
				MUnit.enumUnitElement unitElement = metaUnit.UnitElement;
				pc.unit = unit;
				pc._classType = unit.GetClassType();
				pc._type = ConvertUnitElementTypeToTileType(unitElement);

				// Base stats come from the unit's totals, which PlayerCard reads through its own
				// fields after RefreshAvatar.
				pc._baseAP = (SecureInt)unit.GetTotalAttack();
                pc._baseHP = (SecureInt)unit.GetTotalHP();
                pc._baseRP = (SecureInt)unit.GetTotalRecovery();
				pc._isLeader = isLeader;
				pc.RefreshAvatar();
			}
			currentSlot += 1;
		}
	}
	
	public void InitializeLeaderSkills()
	{
		// Leader skills come from slots 0 and 5 only, whether or not their objects are active.
		leaderList = new List<PlayerCard>();
		for(int i=0; i < _playerCards.Length; i++)
		{
			if(i == 0 || i == 5)
			{
				GameObject playerCardObject = _playerCards[i];
				PlayerCard pc = playerCardObject.GetComponent<PlayerCard>();
				leaderList.Add(pc);	
			}
		}

		if (leaderList.Count > 0)
		{
			StartCoroutine(InitializeLeaderSkillWithDelay(leaderList));
		}
	}
	
	IEnumerator InitializeLeaderSkillWithDelay(List<PlayerCard> pcLeaderList)
	{
		foreach(PlayerCard pc in pcLeaderList)
		{
			pc.InitializeLeaderSkill();
			// Leader skills are cast one at a time, LEADERSKILL_CAST_TIME seconds apart, and
			// start-of-wave events fire only after the last one.
			yield return new WaitForSeconds(LEADERSKILL_CAST_TIME);
		}

		// Trigger all OnStartOfWaveEvents
		List<PlayerCard> listPC = PlayerCardsList;
		// Start-of-wave events reach only cards in playerCardsList, so deactivated slots receive
		// none.
		foreach (PlayerCard pc in listPC)
		{
			StatusEffectBase[] statusEffect = pc.GetComponents<StatusEffectBase>();
			foreach (StatusEffectBase status in statusEffect)
			{
				status.OnStartOfWave();
			}
		}
	}
	
	public void InitializeActiveSkills()
	{
		for(int i=0; i < _playerCards.Length; i++)
		{
			GameObject playerCardObject = _playerCards[i];
			PlayerCard pc = playerCardObject.GetComponent<PlayerCard>();
			// Every slot is initialized, including cards deactivated during setup.
			pc.InitializeActiveSkill();
		}
	}
}
