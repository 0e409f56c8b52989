/*
 * Keeps the party's single health pool. It starts as the sum of card base HP plus bonuses from
 * battle status effects, or comes from saved battle data. Incoming damage passes through those
 * effects before it is subtracted, and healing is capped at the maximum. Each turn the controller
 * also resets modifiers and ticks effect and card counters. Init must run first, since it fills
 * the card list and finds the HP bar.
 */
using UnityEngine;
using System.Collections.Generic;

public class PlayerController : MonoBehaviour
{
	int baseHP;
	int _currentHP;
	int maxHP;
	BattleManager battleManager;
	PuzzleMain puzzle;
	HPBar hpBar;
	public StatusEffectsIconTray statusEffectsIconTray;
	public List<MUnit> unitsLooted = new List<MUnit>();
	public List<MMaterial> materialsLooted = new List<MMaterial>();
	public SecureInt goldLooted = (SecureInt)0;
	public List<PlayerCard> playerCardsList = new List<PlayerCard>();
	/// <summary>
	/// Every change is logged.
	/// </summary>
	int currentHP{
		get{
			return _currentHP;
		}
		set{
			_currentHP = value;
			D.Log("currentHP: " + _currentHP);
		}
	}

    public float APModifier {get;set;}
    public float HPModifier {get;set;}
    public float RPModifier {get;set;}
    public float DamageModifier {get;set;}
	public int LastDamageDealtToPlayer{get;set;}

	void Awake(){
		puzzle = FindObjectOfType(typeof(PuzzleMain)) as PuzzleMain;
		battleManager = FindObjectOfType(typeof(BattleManager)) as BattleManager;
	}

	void Start(){
	}
	
	
	public void Init(){
		RPModifier = 0;
		APModifier = 0;
		HPModifier = 0;
		DamageModifier = 0;
		playerCardsList.Clear();
		// Copies the battle manager's cards so that InitPlayer, run next, can sum their HP.
		foreach(PlayerCard card in battleManager.PlayerCardsList){
			playerCardsList.Add(card);
		}

		InitPlayer ();
		
		statusEffectsIconTray = puzzle._boardSprite.GetComponentInChildren <StatusEffectsIconTray>();
		hpBar = FindObjectOfType (typeof(HPBar)) as HPBar;
	}

	public void UpdateCounters(){
		// Modifiers are zeroed before effects tick, and each card is Reset before its own counters
		// tick.
		ResetModifiers();
		var skillEffects = battleManager.GetComponents<StatusEffectBase>();
		foreach(var skillEffect in skillEffects)
		{
			skillEffect.UpdateCounters();
		}
		foreach(PlayerCard card in playerCardsList){
			card.Reset();
			card.UpdateCounters();
		}
	}
	
	void InitPlayer(){
		if(battleManager.restoringFromSave){
			return;
		}
		baseHP = 0;
		var skillEffects = battleManager.GetComponents<StatusEffectBase>();
		foreach(PlayerCard card in playerCardsList){
			baseHP += card.BaseHP;
			foreach(var skillEffect in skillEffects)
			{
				baseHP += skillEffect.GetExtraHP(card);	
			}
		}
		
		currentHP = maxHP = baseHP;
		
		// Saved data wins when a player exists, the tutorial step is not 0 and a wave-start HP
		// above 0 was stored.
		if(GameUtility.GetGamePlayer() != null && GameUtility.GetGamePlayer().tutorialStep != 0 && GameUtility.GetGamePlayer().battleData != null && GameUtility.GetGamePlayer().battleData.hp_wave_start > 0)
		{
			D.Log("Restoring: " + GameUtility.GetGamePlayer().battleData.ToString());
			currentHP = GameUtility.GetGamePlayer().battleData.hp_wave_start;
			baseHP = maxHP = GameUtility.GetGamePlayer().battleData.hp_max;
		}
	}
	
	public void RevivePlayer () {
		currentHP = maxHP = baseHP;
	}
	
	void ResetModifiers(){
		RPModifier = 0;
		APModifier = 0;
		HPModifier = 0;
		DamageModifier = 0;		
	}
	
    public int GetCurrentHP () {
        return currentHP;
    }

	public int GetMaxHP () {
		return maxHP ;
	}
	
	public float GetHPPercentage() {
		// Guards the division; 450 of 1200 gives 0.375.
		if(maxHP==0) return 0;
		return (float)currentHP / (float)maxHP;
	}
	
	/// <summary>
	/// With a dealer, each battle status effect may change the damage in turn; a null dealer skips
	/// them. Example: 100 HP taking 130 goes to -30 and is clamped to 0, while
	/// LastDamageDealtToPlayer keeps 130.
	/// </summary>
	public int DealDamage(int damageValue, GameObject dealer){
		if(dealer != null)
		{
			var skillEffects = battleManager.GetComponents<StatusEffectBase>();
		
			foreach(var skillEffect in skillEffects)
			{
				damageValue = skillEffect.PreProcessIncomingDamage(damageValue, dealer);
			}
		}
		
        currentHP -= damageValue;
		LastDamageDealtToPlayer = damageValue;
		
		if (currentHP < 0){
			currentHP = 0;
		}

	    return currentHP;
	}
	
	/// <summary>
	/// Moves current and max by the same amount and keeps both at least 1, so this alone never
	/// empties the pool.
	/// </summary>
	public void ChangeCurrentAndMaxHP(int modifier) {
		maxHP += modifier;
		currentHP += modifier;
		baseHP = Mathf.Max(maxHP, 1);
		if(maxHP < 1)
			maxHP = 1;
		
		if(currentHP < 1)
			currentHP = 1;
		
		hpBar.RefreshHPTexts(false);
	}
	
	/// <summary>
	/// Heals count toward achievements even when capped; the particle and sound play for any
	/// non-zero value.
	/// </summary>
	public int ApplyHeal(int healValue) {
		BattleAchievementTracker.Instance.IncrementHealCounter(healValue);
		currentHP += healValue;
		
		if(currentHP > maxHP) {
			currentHP = maxHP;
		}
		
		if(healValue != 0) {
			var healParticle = BattlePrefabsManager.Instance._particleHealBar;
			healParticle.GetComponentInChildren<ParticleSystem>().Play();
			EvbeDor.Service.Get<SoundService>().Play("SFX023_Heals", 
				SoundOpt.None, string.Empty, true,
				1f, 1f, 128, 0f, false);
		}
		
	   return currentHP;	
	}
	
	public void ChargeSkills()
	{
		foreach(PlayerCard card in playerCardsList){
			card.ChargeSkill();
		}
	}
	
	public bool IsHealEffectShowing()
	{
		var healParticle = BattlePrefabsManager.Instance._particleHealBar;
		return (healParticle.GetComponentInChildren<ParticleSystem>().IsAlive());
	}
}
