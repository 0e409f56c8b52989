/*
 * Drives one party card in battle. Matched tiles become attack power and recovery points, which
 * the card spends on a laser or head-butt at one enemy, or on a hit against every enemy. Damage
 * lands in tween or coroutine callbacks, which report it to the battle manager and then call
 * Reset, so stored AP lasts only until the attack resolves. Reset also clears the modifiers, the
 * rally delegate and the leader-skill flag, so callers must set them again after each attack or
 * turn. The card also charges and attaches its skills, builds its avatar and opens a quick view
 * when tapped.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Holoville.HOTween;
using JsonFx;

public class PlayerCard : MonoBehaviour
{
	public int slotNumber;
	public Unit.enumClassType _classType;
	public Tile.TileType _type;
	public int _baseAP;
	public int _baseHP;
	public int _baseRP;
	public BattleManager battleManager;
	public int _leaderSkill;
	public bool _isLeader;
	int _primaryAP;
	int _secondaryAP;
	public int _currentRP;
	public CountEffect _primaryAPLabel;
	bool _isAttackingAll;
	bool IsAOEAttacking;
	Tweener _attackTweener;
	Sequence attackSequence;
	public int _skillId;
	public Unit unit;
	AvatarDisplayController avatar;
	/// <summary>
	/// Lets a caller make extra tile types count as matches for this card; Reset sets it back to
	/// null.
	/// </summary>
	public delegate bool IsRallyingDelegate(Tile.TileType tileType);

	public IsRallyingDelegate IsRallying;

	public Unit.enumClassType ClassType { get {return _classType;} }
	public Tile.TileType Type { get {return _type;} }
	/// <summary>
	/// Attack power collected from matches this turn; Reset zeroes it after each landed attack.
	/// </summary>
	public int PrimaryAP { get {return _primaryAP;} set{_primaryAP = value;} }
	public int SecondaryAP { get {return _secondaryAP;} set{_secondaryAP = value;} }
	public int CurrentRP { get {return _currentRP;} set{_currentRP = value;} }
	public bool IsAttackingAll { get {return _isAttackingAll;} set{_isAttackingAll = value;} }
	public int SkillId { get {return _skillId;} set{_skillId = value;} }
	public int BaseHP { get {return _baseHP;} set{_baseHP = value;} }

	/// <summary>
	/// Adds the modifier as a fraction of the base, rounded down: base 100 with APModifier 0.25
	/// gives 100 + 25 = 125. The HP and RP versions below follow the same rule.
	/// </summary>
	public int GetActualAP(){
		return _baseAP + Mathf.FloorToInt(_baseAP*APModifier);
	}
	public int GetActualMaxHP(){
		return _baseHP + Mathf.FloorToInt(_baseHP*HPModifier);
	}
	public int GetActualRP(){
		return _baseRP + Mathf.FloorToInt(_baseRP*RPModifier);
	}
	
	/// <summary>
	/// Fractional bonuses: 0 adds nothing, 0.5 adds half the base stat.
	/// </summary>
	public float APModifier {get;set;}
	public float HPModifier {get;set;}
	public float DefenseModifier {get;set;}
	public float DamageModifier {get;set;}
	public float RPModifier {get;set;}
	public bool isLeaderSkillApplied = false;
	 private PuzzleMain puzzle;
	/// <summary>
	/// The label is found by the child name "primary_ap"; if it is missing here, Reset looks again.
	/// </summary>
	void Awake(){
		_primaryAPLabel = transform.Find ("primary_ap").GetComponent <CountEffect>();
		battleManager = FindObjectOfType(typeof(BattleManager)) as BattleManager;
		puzzle = FindObjectOfType (typeof(PuzzleMain)) as PuzzleMain;
	}

	void Start(){
		// A card restored from a save keeps its loaded state, so neither Reset nor the avatar
		// setup runs.
		if(battleManager && battleManager.restoringFromSave){
			return;
		}

		Reset ();
	    
		// With fake data the stats are zeroed and the avatar is built from id 0 instead of from a
		// unit.
		if(PuzzleConstants.Instance.UseFakeData){
			_baseAP = 0;
			_baseHP = 0 ;
			_baseRP = 0;
			avatar = AvatarDisplayController.InstantiateAvatar(0, Type, _isLeader );
			// Parenting keeps world scale, so the prefab's own local scale is saved and put back.
			Vector3 originalLocalScale = avatar.transform.localScale;
			avatar.transform.parent = transform;
			avatar.transform.localPosition = new Vector3(0,0,0);
			avatar.transform.localScale = originalLocalScale;
			avatar.SetSkill();

		}
	}
	
	/// <summary>
	/// With every base at zero, each GetActual value is zero whatever the modifiers.
	/// </summary>
	public void SetUnused() {
	  _baseAP = 0;
	  _baseHP = 0;
	  _baseRP = 0;

	}
	
	public void Reset () {
		_primaryAP = 0;
		_secondaryAP = 0;
		_currentRP = 0;			
		
		RPModifier = 0;
		APModifier = 0;
		HPModifier = 0;
		DamageModifier = 0;		
		
		IsAttackingAll = false;
		IsRallying = null;
		
		if(_primaryAPLabel == null){
			_primaryAPLabel = transform.Find ("primary_ap").GetComponent <CountEffect>();
		}
		
		if(_primaryAPLabel != null){
			_primaryAPLabel.gameObject.SetActive (false);
			_primaryAPLabel.Reset ();
		}

		isLeaderSkillApplied = false;
	}
	
	/// <summary>
	/// Counts unlocked tiles of the card's type or a rallied type as matches, and non-matching
	/// healing tiles for recovery; each counted tile is worth a third of the actual stat. Example:
	/// four matches at an actual AP of 120 give floor(0.33333334 × 4 × 120) = 160 added to
	/// PrimaryAP. accumulatedRP returns only this call's recovery and is not stored on the card.
	/// </summary>
	public void ProcessMatchedTiles(List<GameObject> matchedTiles, bool allowAOE, 
			out int accumulatedRP, bool updateLabel = true) {
		
		int matchingCount = 0;
		int healingCount = 0;
		int totalTilesCount = 0;
		float totalPercentage = 0f;
				
		foreach(GameObject tempTile in matchedTiles) {
			var tileObj = tempTile.GetComponent <Tile>();
			
			if(tileObj.IsLocked()) {
				continue;
			}
			
			if(tileObj.Type == _type || (IsRallying != null && IsRallying(tileObj.Type))) {
				matchingCount++;	
			} else {
				totalTilesCount++;	
				// A healing tile that is also this card's type was already counted as a match
				// above, so it adds AP and no RP.
				if(tileObj.Type == Tile.TileType.kHealing) {
					healingCount++;
					totalPercentage += 0.33f;
				}
			}
		}
		
		// Five or more matches flag an attack on all enemies, but only when the caller allows it;
		// only Reset clears the flag.
		if(matchingCount > 4) {
			if(allowAOE) {
				IsAttackingAll = true;	
			}
		}
		
		var calculatedAP = Mathf.FloorToInt(0.33333334f * matchingCount * GetActualAP());
		var localRP = Mathf.FloorToInt(0.33333334f * healingCount * GetActualRP());
		
		_primaryAP += calculatedAP;
		accumulatedRP = localRP;
		
		
		// The label shows only once some AP exists, and it adds this call's amount to the shown
		// value rather than showing the total.
		if(updateLabel && (_primaryAPLabel != null && _primaryAP > 0)) {
			_primaryAPLabel.gameObject.SetActive (true);
			_primaryAPLabel.GetComponentInChildren<UILabel>().color = PuzzleConstants.Instance.GetDamageLabelColor(_type);
			
			var currentValue = Convert.ToInt32(_primaryAPLabel.Value);
			_primaryAPLabel.Value = currentValue + calculatedAP;
		}
	}
	
	/// <summary>
	/// Adds one tile's worth, a third of actual AP, to the label only; PrimaryAP is unchanged, and
	/// RefreshAPLabels later sets the label to the stored total.
	/// </summary>
	public void IncrementAP(Tile t, bool updateLabel = true)
	{
		var calculatedAP = Mathf.FloorToInt(0.33333334f * GetActualAP());
		
		if(updateLabel && (_primaryAPLabel != null && _primaryAP > 0)) {
			_primaryAPLabel.gameObject.SetActive (true);	
			// Passing true includes inactive labels, so hidden children are colored too.
			foreach(UILabel label in _primaryAPLabel.GetComponentsInChildren<UILabel>(true))
			{
				label.color = PuzzleConstants.Instance.GetDamageLabelColor(_type);
			}
			
			var currentValue = Convert.ToInt32(_primaryAPLabel.Value);
			_primaryAPLabel.Value = currentValue +calculatedAP;
		}
	}
	
	public void RefreshAPLabels()
	{
		// Does nothing when no AP exists or the label already shows the stored total.
		if(_primaryAPLabel != null && _primaryAP >0 && _primaryAP != _primaryAPLabel.Value){					
			_primaryAPLabel.gameObject.SetActive (true);
			
			foreach(UILabel label in _primaryAPLabel.GetComponentsInChildren<UILabel>(true))
			{
				label.color = PuzzleConstants.Instance.GetDamageLabelColor(_type);
			}
			
			_primaryAPLabel.Value = _primaryAP;
		}
	}
	
	/// <summary>
	/// Enemies report their center in screen space; this maps it into world space through the
	/// puzzle camera so tweens can aim at it.
	/// </summary>
	private Vector3 CalculatePositionInCardCamera(GameObject target){
		var targetWorldPosition = target.GetComponent <EnemyController>().GetEnemyCenterScreen();
		return battleManager.PuzzleCamera.ScreenToWorldPoint(targetWorldPosition);	
		
	}
	
	/// <summary>
	/// Flies the avatar to the enemy, applies damage on arrival, then flies it back; both flight
	/// times scale with distance.
	/// </summary>
	public void AttackHeadButt(int damageValue, GameObject target, float delay) {
		attackSequence = new Sequence(new SequenceParms());	
		
		float flightDurationAttack = Vector3.Distance(CalculatePositionInCardCamera(target), avatar.transform.position)
			*PuzzleConstants.Instance._headButtAttackSpeed;
		
		float flightDurationReturn = Vector3.Distance(CalculatePositionInCardCamera(target), avatar.transform.position)
			*PuzzleConstants.Instance._headButtReturnSpeed;
		
		attackSequence.Append (HOTween.To (avatar.transform, flightDurationAttack, 
			 new TweenParms ().Prop ("position", CalculatePositionInCardCamera(target))
			.Ease (PuzzleConstants.Instance._headButtAttackEasing)
			.Delay(delay)
			.OnComplete(OnCompleteTweenAddExplodeParticlesAfterHeadButt, 
			new Damage(damageValue, false), (GameObject) null, target) ));
		
		// The return target is the avatar's position read now, before the sequence plays, so it
		// goes back to where it started.
		attackSequence.Append (HOTween.To (avatar.transform, flightDurationReturn, new TweenParms ().Prop ("position", avatar.transform.position)
			.Ease (PuzzleConstants.Instance._headButtReturnEasing)
			));
		      
		   attackSequence.Play();
		
	}
	
	public void AttackNormal(int damageValue, GameObject target) {
		const float flightSpeed = 0.25f;
		
		GameObject laserTemp = Instantiate(BattlePrefabsManager.Instance.ParticleLasers[(int)_type], 
			transform.position, transform.rotation) as GameObject;	

		 // The constant is handed to HOTween as the tween's duration.
		 _attackTweener = HOTween.To (laserTemp.transform, flightSpeed, new TweenParms ()
			.Prop ("position", CalculatePositionInCardCamera(target))
			.OnComplete(OnCompleteTweenAddExplodeParticles, new Damage(damageValue, false), laserTemp, target) ); 
	}
	
	/// <summary>
	/// damageType kEmpty stands for the card's own type. The sound gets the same delay as the
	/// flight, so both start together.
	/// </summary>
	public void AttackNormal(int damageValue, GameObject target, float flightDuration, float delay, Tile.TileType damageType = Tile.TileType.kEmpty) {
		EvbeDor.Service.Get<SoundService>().Play(singleAttackSFX[(int)_type], 
			SoundOpt.None, 
			singleAttackSFX[(int)_type], 
			true,
			1f, 1f, 128, delay, false);
		
		if(PuzzleConstants.Instance._useHeadButt){
			AttackHeadButt(damageValue, target, delay);		
			
		} else {
			
			if(damageType == Tile.TileType.kEmpty)
				damageType = Type;
		
		GameObject laserTemp = Instantiate(BattlePrefabsManager.Instance.ParticleLasers[(int)_type], 
			transform.position, transform.rotation) as GameObject;	

		 _attackTweener = HOTween.To (laserTemp.transform, flightDuration, new TweenParms ()
			.Prop ("position", CalculatePositionInCardCamera(target))
			.Delay(delay)
			.OnComplete(OnCompleteTweenAddExplodeParticles,
			new Damage(damageValue, false, damageType), laserTemp, target) );   
		}
	}
	
	
	/// <summary>
	/// Indexed by the card's tile type, so that type's value must lie within the five entries; the
	/// same holds for the multi-hit sounds.
	/// </summary>
	private string[] singleAttackSFX =  new string[]{"SFX_ATTACK_RED_SINGLE", "SFX_ATTACK_BLUE_SINGLE","SFX_ATTACK_GREEN_SINGLE", 
		"SFX_ATTACK_YELLOW_SINGLE", "SFX_ATTACK_PURPLE_SINGLE"} ; 
	
	private string[]  multiAttackSFX =  new string[]{"SFX_ATTACK_RED_MULTI", "SFX_ATTACK_BLUE_MULTI","SFX_ATTACK_GREEN_MULTI", 
		"SFX_ATTACK_YELLOW_MULTI", "SFX_ATTACK_PURPLE_MULTI"} ;
	
	/// <summary>
	/// Spawns the area effect under the given transform and sets IsAOEAttacking until the delayed
	/// damage pass ends, so IsAttacking stays true for that second.
	/// </summary>
	public void AttackAOE(int damageValue, List<EnemyController> targets, Transform location, Tile.TileType damageType = Tile.TileType.kEmpty){
		EvbeDor.Service.Get<SoundService>().Play(multiAttackSFX[(int)_type], 
			SoundOpt.None, 
			multiAttackSFX[(int)_type], 
			true,
			1f, 1f, 128, 0f, false);
		
		GameObject laserTemp = Instantiate(BattlePrefabsManager.Instance._particleAOEAttack[(int)_type], 
			Vector3.zero, Quaternion.identity) as GameObject;
		laserTemp.transform.parent = location;
		laserTemp.transform.localPosition = Vector3.zero;
		laserTemp.transform.localScale = Vector3.one;
		
		IsAOEAttacking = true;
		StartCoroutine (AssignDamageDirectlyWithDelay(damageValue, targets, damageType));
	}
	
	/// <summary>
	/// After one second, hits each enemy that still exists, is active and is alive, using the
	/// card's type when none was given. Each hit goes to the battle manager, and Reset runs once
	/// after the whole list.
	/// </summary>
	private IEnumerator AssignDamageDirectlyWithDelay(int damageValue, List<EnemyController> targets, Tile.TileType damageType) {
		yield return new WaitForSeconds (1f);
		
		foreach(EnemyController ec in targets) {
			if(ec == null) continue;
			
			if(!ec.gameObject.activeInHierarchy)
				continue;
			
			if(!ec.IsAlive())
				continue;
			
			if(damageType != Tile.TileType.kEmpty)
			{
				ec.ReceiveDamage(new Damage(damageValue, false, damageType), false, true);
				battleManager.RegisterDamageToMob(ec, this, new Damage(damageValue, false, damageType));
			}
			else 
			{
				ec.ReceiveDamage(new Damage(damageValue, false, Type), false, true);
				battleManager.RegisterDamageToMob(ec, this, new Damage(damageValue, false, Type));
			}
			
		}	
		
		IsAOEAttacking = false;
		Reset();
	}
	
	/// <summary>
	/// True while an area attack is pending, the last head-butt sequence or the last laser tweener
	/// is unfinished; with no attack made yet it is false.
	/// </summary>
	public bool IsAttacking(){
		if(IsAOEAttacking)
			return true;
		
		if(attackSequence != null && !attackSequence.isComplete)
			return true;
		
		if(_attackTweener == null)
			return false;
		
		if(_attackTweener.isComplete) {
			return false;
		}
		
		return true;
	}
	
	/// <summary>
	/// parms holds the damage, the projectile object or null, and the target. A missing target or
	/// enemy controller returns before Reset, so the stored AP then stays.
	/// </summary>
	private void OnCompleteTweenAddExplodeParticles(TweenEvent data) {		
		if(data.parms != null) {
			var damageValue = (data.parms[0] as Damage);	
			var target = data.parms[2] as GameObject;		
			
			if(target == null) {
				if(data.parms[1] != null)
					Destroy(data.parms[1] as GameObject);
				return;
			}
			
			var enemyController = target.GetComponent <EnemyController>();
			if(enemyController == null) {
				if(data.parms[1] != null)
					Destroy(data.parms[1] as GameObject);
				return;
			}
			
			enemyController.ReceiveDamage(damageValue, false, true);
			
			battleManager.RegisterDamageToMob(enemyController, this, damageValue);
			
			if(data.parms[1] != null)
				Destroy(data.parms[1] as GameObject);
		}

        Reset();		
	}
	
	/// <summary>
	/// Same steps as the laser callback, plus a hit particle spawned at the enemy; head-butts pass
	/// null as the projectile.
	/// </summary>
	private void OnCompleteTweenAddExplodeParticlesAfterHeadButt(TweenEvent data) {		
		if(data.parms != null) {
			var damageValue = (data.parms[0] as Damage);	
			var target = data.parms[2] as GameObject;		
			
			if(target == null) {
				return;
			}
			
			var enemyController = target.GetComponent <EnemyController>();
			if(enemyController == null)
				return;
			
			var explodeParticlesGameObject = Instantiate(BattlePrefabsManager.Instance._particleHeadButt[(int)_type],
				CalculatePositionInCardCamera(target), transform.rotation) as GameObject;
			
			enemyController.ReceiveDamage(damageValue, false, true);
			
			battleManager.RegisterDamageToMob(enemyController, this, damageValue);
			
			if(data.parms[1] != null)
				Destroy(data.parms[1] as GameObject);
		}
		
		Reset();		
	}
	
	/// <summary>
	/// Ticks every status effect on this card and its skill component, if one exists.
	/// </summary>
	public void UpdateCounters()
	{
		var skillEffects = GetComponents<StatusEffectBase>();
		foreach(var skillEffect in skillEffects)
		{
			skillEffect.UpdateCounters();
		}
		var skill = GetComponent<SkillBase>();
		if(skill != null)
			skill.UpdateCounters();
	}
	
	/// <summary>
	/// Builds the avatar from the assigned unit, so unit must be set first.
	/// </summary>
	public void RefreshAvatar()
	{
		avatar = AvatarDisplayController.InstantiateAvatar(unit, Type, _isLeader );
		Vector3 originalLocalScale = avatar.transform.localScale;
		avatar.transform.parent = transform;
		avatar.transform.localPosition = new Vector3(0, 0, 0);
		avatar.transform.localScale = originalLocalScale;
		avatar.SetSkill();
	}
	
	/// <summary>
	/// Charges only the non-leader skill; with none attached nothing happens.
	/// </summary>
	public void ChargeSkill()
	{
		var skill = GetNonLeaderSkillBase();
		if(skill != null)
		{
			skill.ChargeSkill();
		}
	}
	
	/// <summary>
	/// Casts the unit's leadership skill through the SkillManager on "MainGameObject"; a value of 0
	/// casts nothing but still sets the flag. Reset clears the flag, so a call after Reset casts
	/// again.
	/// </summary>
	public void InitializeLeaderSkill()
	{
		if(unit == null || isLeaderSkillApplied == true)
			return;

		_leaderSkill = unit.getMetaUnit().Leadership;
		if(_leaderSkill != 0)
		{
			var gameObject = GameObject.Find ("MainGameObject");
			var sm = gameObject.GetComponent<SkillManager>();
			sm.UseSkillWithCaster(	Convert.ToUInt32(_leaderSkill), this.gameObject);
		}

		isLeaderSkillApplied = true;
	}
	
	/// <summary>
	/// Takes the skill id from the unit when one is set, otherwise keeps the serialized value; a
	/// non-zero id attaches the skill and reads its charge target from the unit when one is set.
	/// </summary>
	public void InitializeActiveSkill()
	{

		if(unit != null)
		{
			_skillId = unit.GetActiveSkillID();
		}
		var gameObject = GameObject.Find ("MainGameObject");
		var sm = gameObject.GetComponent<SkillManager>();
		if(_skillId != 0)
		{
			var activeSkill = sm.AttachSkillToCaster(Convert.ToUInt32(_skillId), this.gameObject, true);
			if(unit != null)
			{
				activeSkill.energyToCharge = unit.GetActiveSkillCooldownWithSkillLevel();
				D.Log(string.Format("{0} cooldown", unit.GetActiveSkillCooldownWithSkillLevel()));
			}
		}
	}
	
	/// <summary>
	/// Skips skills with no master data and ids from 10000 up to 19999; when several remain, the
	/// last one found wins.
	/// </summary>
	public SkillBase GetNonLeaderSkillBase()
	{
		var skills = GetComponents<SkillBase>();
		SkillBase activeSkill = null;
		foreach(var skill in skills)
		{
			if(skill.MUnitMasterSkill != null)
			{
				if(10000 <= skill.MUnitMasterSkill.ID && skill.MUnitMasterSkill.ID < 20000)
					continue;
				
				activeSkill = skill;
			}
		}
		
		return activeSkill;
	}
	
	void Update(){
		if(puzzle.Tutorial && puzzle.Tutorial.IsTutorialBlocking()){
			return;
		}
		
	   // Runs every frame the button is held, so the quick view is requested repeatedly while
	   // pressing; cards without a unit ignore taps.
	   if(Input.GetButton("Fire1"))
			if(unit != null)
		{
			// A zero-length 2D raycast at the pointer's world point finds the collider under it.
			var ray = Physics2D.Raycast((Vector2)Camera.main.ScreenToWorldPoint(Input.mousePosition), Vector2.zero);
			if(ray.transform != null && ray.transform.gameObject == gameObject) {
				UnitQuickView.Instance.ShowMe(this);	
			}
        }
    }
	
	/// <summary>
	/// Trail effects end at the AP label, where the number is shown.
	/// </summary>
	public Vector3 GetTrailEffectEndPoint()
	{
		return _primaryAPLabel.transform.position;
	}
}
