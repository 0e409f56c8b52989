/*
 * Turns matched puzzle tiles into attack points for one party card, shows them on a count label,
 * and delivers the attack as a projectile, a head-butt by the card's avatar, or delayed area
 * damage. ProcessMatchedTiles and the label helpers build up PrimaryAP and IsAttackingAll. The
 * attack methods launch HOTween tweens whose completion callbacks apply damage through
 * EnemyController and BattleManager and then call Reset. Reset clears the per-turn state, so that
 * state lives only from tile processing until the next hit lands. Awake must find the "primary_ap"
 * label before any label method runs, and head-butts need an avatar from Start or RefreshAvatar.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Holoville.HOTween;

public class PlayerCard : MonoBehaviour
{
    public Unit.enumClassType _classType;
    /// <summary>
    /// Tile colour this card matches and attacks with. (int)_type indexes the laser, AOE and
    /// head-butt prefab lists and the five-entry sound arrays, so it must stay in 0–4 for the
    /// sounds to play.
    /// </summary>
    public Tile.TileType _type;
    /// <summary>
    /// Base stats before modifiers. Awake zeroes all three, so they must be assigned after Awake
    /// (HP through BaseHP) or every GetActual* method returns 0.
    /// </summary>
    public SecureInt _baseAP;
    public SecureInt _baseHP;
    public SecureInt _baseRP;

    public BattleManager battleManager;

    public int _leaderSkill;
    public bool _isLeader;

    /// <summary>
    /// Running attack total for this turn: ProcessMatchedTiles adds to it on each call, and only
    /// Reset clears it.
    /// </summary>
    int _primaryAP;
    int _secondaryAP;
    public int _currentRP;

    public CountEffect _primaryAPLabel;
    public CountEffect _secondaryAPLabel;
    public CountEffect _recoveryLabel;

    public bool IsAttackingAll { get; set; }

    /// <summary>
    /// Last projectile tween and head-butt sequence. IsAttacking polls both, and each new attack
    /// overwrites the previous reference.
    /// </summary>
    Tweener _attackTweener;

    bool IsAOEAttacking = false;

    Sequence attackSequence;

    public int _skillId;

    public Unit unit;

    AvatarDisplayController avatar;

    public Unit.enumClassType ClassType
    {
        get
        {
            return _classType;
        }
    }

    public Tile.TileType Type
    {
        get
        {
            return _type;
        }
    }

    public int PrimaryAP
    {
        get
        {
            return _primaryAP;
        }
        set
        {
            _primaryAP = value;
        }
    }
	
    public int SecondaryAP
    {
        get
        {
            return _secondaryAP;
        }
        set
        {
            _secondaryAP = value;
        }
    }

    public int CurrentRP
    {
        get
        {
            return _currentRP;
        }
        set
        {
            _currentRP = value;
        }
    }


    public int SkillId
    {
        get
        {
            return _skillId;
        }
        set
        {
            _skillId = value;
        }
    }

    public int BaseHP
    {
        get
        {
            return (int)_baseHP;
        }
        set
        {
            _baseHP = value;
        }
    }

    public int GetActualAP()
    {
	// The modifier is a fraction added on top of the base. For example, base 30 with APModifier
	// 0.5 gives 30 + floor(15) = 45, and a modifier of 0 returns the base unchanged.
	return (int)_baseAP + Mathf.FloorToInt((int)_baseAP * APModifier);
    }

    public int GetActualMaxHP()
    {
	return (int)_baseHP + Mathf.FloorToInt((int)_baseHP * HPModifier);
    }

    public int GetActualRP()
    {
	return (int)_baseRP + Mathf.FloorToInt((int)_baseRP * RPModifier);
    }

    public float APModifier { get; set; }
    public float HPModifier { get; set; }
    public float DefenseModifier { get; set; }
    public float DamageModifier { get; set; }
    public float RPModifier { get; set; }


    void Awake()
    {    
        _baseAP = 0;
        _baseHP = 0;
        _baseRP = 0;

        // Needs a direct child named "primary_ap" carrying a CountEffect; without it, GetComponent
        // is called on null and Awake throws.
        _primaryAPLabel = transform.Find("primary_ap").GetComponent<CountEffect>();
    
        battleManager = FindObjectOfType(typeof(BattleManager)) as BattleManager;
        puzzle = FindObjectOfType(typeof(PuzzleMain)) as PuzzleMain;
    }
	
    void Start()
    {
        Reset();
	
        // Fake-data mode spawns avatar 0 here; otherwise the avatar comes only from RefreshAvatar.
        if (PuzzleConstants.Instance.UseFakeData)
        {
            avatar = AvatarDisplayController.InstantiateAvatar(0, Type, _isLeader);
		
            // Setting transform.parent keeps the world scale, so the prefab's local scale is saved
            // here and restored after reparenting.
            Vector3 scale = avatar.transform.localScale;
            avatar.transform.parent = this.transform;
            avatar.transform.localPosition = new Vector3(0.0f, 0.0f, 0.0f);
		
            avatar.transform.localScale = scale;
		
            avatar.SetSkill();
        }
    }

    /// <summary>
    /// Clears the turn's AP, RP, modifiers, AOE flag and rally delegate, and hides and resets the
    /// three labels. It runs after each hit lands and from PlayerController.UpdateCounters.
    /// </summary>
    public void Reset()
    {
        PrimaryAP = 0;
        SecondaryAP = 0;
        CurrentRP = 0;
        RPModifier = 0;
        APModifier = 0;
        HPModifier = 0;
        DamageModifier = 0.0f;
        IsAttackingAll = false;
        IsRallying = null;

        if (_primaryAPLabel != null)
        {
            _primaryAPLabel.gameObject.SetActive(false);
            _primaryAPLabel.Reset();
        }

        if (_secondaryAPLabel != null)
        {
            _secondaryAPLabel.gameObject.SetActive(false);
            _secondaryAPLabel.Reset();
        }

        if (_recoveryLabel != null)
        {
            _recoveryLabel.gameObject.SetActive(false);
            _recoveryLabel.Reset();
        }
    }

    /// <summary>
    /// Counts tiles of this card's type, plus any type the rally delegate accepts, as matches.
    /// Non-matching pink tiles count as RP matches. Each match is worth a third of the actual AP
    /// and each RP match a third of the actual RP.
    /// </summary>
    public void ProcessMatchedTiles(List<GameObject> matchedTiles, bool allowAOE, out int accumulatedRP, bool updateLabel = true)
    {
        int matches = 0;
	
        int rpMatches = 0;

        int otherMatches = 0; //Total tiles that don't match this card

        float percentDamageTaken = 0.0f;

        foreach (GameObject obj in matchedTiles)
        {
            Tile t = obj.GetComponent<Tile>();
            // While IsRallying is set, every tile type it returns true for counts as this card's
            // own.
            if (t.Type == _type || (IsRallying != null && IsRallying(t.Type)))
            {
                matches++;
            }
            else
            {
                otherMatches++;

                // A pink tile only yields RP for cards of another type; a pink card counts it as a
                // normal match instead.
                if (t.Type == Tile.TileType.kPink)
                {
                    rpMatches++;
                    percentDamageTaken += 0.33f;
                }
            }
        }

        // Five or more matches with allowAOE set flag an area attack; exactly four does not. The
        // flag is never cleared here, only by Reset.
        if (matches > 4 && allowAOE)
        {
            IsAttackingAll = true;
        }

        // For example, 2 matches with actual AP 25 gives floor(16.67) = 16.
        int apAmount = Mathf.FloorToInt(0.33333333f * matches * GetActualAP());
        int rpAmount = Mathf.FloorToInt(0.33333333f * rpMatches * GetActualRP());

        PrimaryAP += apAmount;
        // Only this call's RP is returned. CurrentRP is not changed here.
        accumulatedRP = rpAmount;

        if (updateLabel && _primaryAPLabel != null && PrimaryAP > 0)
        {
            _primaryAPLabel.gameObject.SetActive(true);
            _primaryAPLabel.GetComponentInChildren<UILabel>().color = PuzzleConstants.Instance.GetDamageLabelColor(_type);
            // The label counts up from its current value by this call's amount rather than jumping
            // to PrimaryAP.
            int currentValue = System.Convert.ToInt32(_primaryAPLabel.Value);
            _primaryAPLabel.Value = currentValue + apAmount;
        }
    }

    public void IncrementAP(Tile t)
    {
        // Adds one third of the actual AP to the label value alone, and only once PrimaryAP is
        // already positive.
        int apAmount = Mathf.FloorToInt(0.33333333f * GetActualAP());
	if (_primaryAPLabel != null && PrimaryAP > 0)
	{
	    _primaryAPLabel.gameObject.SetActive(true);
	    _primaryAPLabel.GetComponentInChildren<UILabel>().color = PuzzleConstants.Instance.GetDamageLabelColor(_type);
	    int currentValue = System.Convert.ToInt32(_primaryAPLabel.Value);
	    _primaryAPLabel.Value = currentValue + apAmount;
	}
    }

    public void RefreshAPLabels()
    {
	// Sets the label straight to PrimaryAP whenever the two differ.
	if (_primaryAPLabel != null && PrimaryAP > 0 && PrimaryAP != _primaryAPLabel.Value)
	{
	    _primaryAPLabel.gameObject.SetActive(true);
	    _primaryAPLabel.GetComponentInChildren<UILabel>().color = PuzzleConstants.Instance.GetDamageLabelColor(_type);
	    _primaryAPLabel.Value = PrimaryAP;
	}
    }

    Vector3 CalculatePositionInCardCamera(GameObject target)
    {
        // The target must carry an EnemyController. Its screen-space centre is turned into a world
        // point through the puzzle camera so both share one space.
        Vector3 pos = target.GetComponent<EnemyController>().GetEnemyCenterScreen();

        return battleManager.PuzzleCamera.ScreenToWorldPoint(pos);
    }

    public void AttackHeadButt(int damageValue, GameObject target, float delay)
    {
        float damageCountDelay = 0.25f;

        attackSequence = new Sequence(new SequenceParms());

        // Durations scale with the distance to the target, so farther enemies take proportionally
        // longer to reach and to return from.
        float attackDuration = Vector3.Distance(CalculatePositionInCardCamera(target), avatar.transform.position) * PuzzleConstants.Instance._headButtAttackSpeed;
        float returnDuration = Vector3.Distance(CalculatePositionInCardCamera(target), avatar.transform.position) * PuzzleConstants.Instance._headButtReturnSpeed;

        // The callback parameters are Damage, an object to destroy (null here) and the target. The
        // Damage is built once, when the sequence is created.
        attackSequence.Append(HOTween.To(avatar.transform, attackDuration, new TweenParms().Prop("position", CalculatePositionInCardCamera(target)).Ease(PuzzleConstants.Instance._headButtAttackEasing).Delay(delay).OnComplete(OnCompleteTweenAddExplodeParticlesAfterHeadButt, new Damage(damageValue, false), null, target)));
        // The return position is read now, before the tween moves the avatar, so the avatar comes
        // back to where it started.
        attackSequence.Append(HOTween.To(avatar.transform, returnDuration, new TweenParms().Prop("position", avatar.transform.position).Ease(PuzzleConstants.Instance._headButtReturnEasing)));

        attackSequence.Play();
    }

    public void AttackNormal(int damageValue, GameObject target)
    {
        float damageCountDelay = 0.25f;

        // Launches the type's laser prefab from the card and flies it to the target in a fixed
        // 0.25 seconds. Damage is applied only on arrival.
        GameObject newAttackObject = Instantiate(BattlePrefabsManager.Instance.ParticleLasers[(int)_type], this.transform.position, this.transform.rotation) as GameObject;

        _attackTweener =
	HOTween.To(newAttackObject.transform, damageCountDelay, 
	    new TweenParms()
			.Prop("position", CalculatePositionInCardCamera(target))
			.OnComplete(OnCompleteTweenAddExplodeParticles, new Damage(damageValue, false), newAttackObject, target));
    }

    public void AttackNormal(int damageValue, GameObject target, float flightDuration, float delay)
    {
	// The sound uses the same delay as the attack, so it plays when the tween starts moving.
	EvbeDor.Service.Get<SoundService>().Play(singleAttackSFX[(int)_type], SoundOpt.None, singleAttackSFX[(int)_type], true, 1f, 1f, 128, delay, false);

        // With head-butts enabled no projectile is spawned; the avatar itself flies to the target.
        if(PuzzleConstants.Instance._useHeadButt)
        {
            AttackHeadButt(damageValue, target, delay);
            return;
        }

        GameObject newAttackObject = Instantiate(BattlePrefabsManager.Instance.ParticleLasers[(int)_type], this.transform.position, this.transform.rotation) as GameObject;

        _attackTweener =
	HOTween.To(newAttackObject.transform, flightDuration, 
		   new TweenParms()
		   .Prop("position", CalculatePositionInCardCamera(target))
		   .Delay(delay)
                    .OnComplete(OnCompleteTweenAddExplodeParticles, new Damage(damageValue, false, Type), newAttackObject, target));
    }

    /// <summary>
    /// Indexed by (int)_type, so their order must follow the tile type order.
    /// </summary>
    string[] singleAttackSFX =
    {
	"SFX_ATTACK_RED_SINGLE", "SFX_ATTACK_BLUE_SINGLE", "SFX_ATTACK_GREEN_SINGLE",
	"SFX_ATTACK_YELLOW_SINGLE", "SFX_ATTACK_PURPLE_SINGLE"
    };

    string[] multiAttackSFX =
    {
	"SFX_ATTACK_RED_MULTI", "SFX_ATTACK_BLUE_MULTI", "SFX_ATTACK_GREEN_MULTI",
	"SFX_ATTACK_YELLOW_MULTI", "SFX_ATTACK_PURPLE_MULTI"
    };

    public void AttackAOE(int damageValue, List<EnemyController> targets, Transform location)
    {
	EvbeDor.Service.Get<SoundService>().Play(multiAttackSFX[(int)_type], SoundOpt.None, multiAttackSFX[(int)_type], true, 1f, 1f, 128, 0f, false);

        // The effect is parented to the given location and reset to zero local position and unit
        // scale, so it sits on that transform whatever prefab offsets exist.
        GameObject particleObject = Instantiate(BattlePrefabsManager.Instance._particleAOEAttack[(int)_type], Vector3.zero, Quaternion.identity) as GameObject;
        particleObject.transform.parent = location;
        particleObject.transform.localPosition = Vector3.zero;
        particleObject.transform.localScale = Vector3.one;

        // Keeps IsAttacking true through the one-second wait before damage is dealt.
        IsAOEAttacking = true;

        StartCoroutine(AssignDamageDirectlyWithDelay(damageValue, targets));
    }

    IEnumerator AssignDamageDirectlyWithDelay(int damageValue, List<EnemyController> targets)
    {
        // The damage waits one second so it lands after the area effect starts.
        yield return new WaitForSeconds (1.0f);

        foreach (EnemyController ec in targets)
        {
            // Enemies that were destroyed, deactivated or killed during the wait are skipped, so
            // each live target is damaged once.
            if(ec == null){
                continue;}
            if(!ec.gameObject.activeInHierarchy){
                continue;}
            if(!ec.IsAlive()){
                continue;}

            ec.ReceiveDamage(new Damage(damageValue, false, Type), false, true);
            battleManager.RegisterDamageToMob(ec, this, new Damage(damageValue, false, Type));
        }
        IsAOEAttacking = false;
        // Reset runs only after every target is handled, clearing the turn's AP and the AOE flag
        // together.
        Reset();
    }

    /// <summary>
    /// True while area damage is pending or the last head-butt sequence or projectile tween is
    /// still running.
    /// </summary>
    public bool IsAttacking()
    {
        if (IsAOEAttacking)
            return true;

        if (attackSequence != null && !attackSequence.isComplete)
            return true;

        if (_attackTweener == null)
        {
            return false;
        }

        if (_attackTweener.isComplete)
        {
            return false;
        }
        else
        {
            return true;
        }
    }

    void OnCompleteTweenAddExplodeParticles(TweenEvent data)
    {
        if (data.parms != null)
        {
	    // The parameters are Damage at 0, the projectile at 1 and the target at 2, in the order
	    // the OnComplete calls pass them.
	    Damage damage = ((object[])data.parms)[0] as Damage;
            GameObject attackObject = ((object[])data.parms)[2] as GameObject;

            // With no target the projectile is still destroyed and the card reset, so a missed hit
            // leaves no stray object behind.
            if (attackObject == null)
            {
                if (((object[])data.parms)[1] != null)
                {
                    Destroy(((object[])data.parms)[1] as GameObject);
                }
                Reset();
                return;
            }

            EnemyController target = attackObject.GetComponent<EnemyController>();

            // A target without an EnemyController ends the callback here, before the projectile is
            // destroyed and before Reset.
            if (target == null)
                return;

            target.ReceiveDamage(damage, false, true);
            battleManager.RegisterDamageToMob(target, this, damage);

            if (((object[])data.parms)[1] != null)
            {
                Destroy(((object[])data.parms)[1] as GameObject);
            }
        }

        Reset();
    }

    void OnCompleteTweenAddExplodeParticlesAfterHeadButt(TweenEvent data)
    {
        if (data.parms != null)
        {
	    Damage damage = ((object[])data.parms)[0] as Damage;
            GameObject attackObject = ((object[])data.parms)[2] as GameObject;

            if (attackObject == null)
            {
                // Returns before Reset, so the card keeps its AP when there is no target.
                return;
            }

            EnemyController target = attackObject.GetComponent<EnemyController>();

            if (target == null)
                return;

            //Implode particles at impaact location (not at Mob's sprite which will be moving towards the Card)
            GameObject explodeParticle = Instantiate(BattlePrefabsManager.Instance._particleHeadButt[(int)_type], CalculatePositionInCardCamera(attackObject), this.transform.rotation) as GameObject;

            target.ReceiveDamage(damage, false, true);
            battleManager.RegisterDamageToMob(target, this, damage);

            if (((object[])data.parms)[1] != null)
            {
                Destroy(((object[])data.parms)[1] as GameObject);
            }
        }

        Reset();
    }

    public void UpdateCounters()
    {
        // Ticks every status effect on this card and the first SkillBase found on it.
        // PlayerController calls this right after Reset.
        StatusEffectBase[] statusEffects = this.GetComponents<StatusEffectBase>() as StatusEffectBase[];
        foreach (StatusEffectBase s in statusEffects)
        {
            s.UpdateCounters();
        }

        SkillBase skillBase = this.GetComponent<SkillBase>() as SkillBase;
        if (skillBase != null)
        {
            skillBase.UpdateCounters();
        }
    }

    public void RefreshAvatar()
    {
        // Builds the avatar from the assigned unit and replaces the avatar reference, keeping its
        // local scale the same way Start does.
        avatar = AvatarDisplayController.InstantiateAvatar(unit, Type, _isLeader);

        Vector3 scale = avatar.transform.localScale;
        avatar.transform.parent = this.transform;
        avatar.transform.localPosition = new Vector3(0.0f, 0.0f, 0.0f);

        avatar.transform.localScale = scale;

        avatar.SetSkill();
    }

    public void ChargeSkill()
    {
        // Charges only the skill chosen by GetNonLeaderSkillBase; if none is found, nothing
        // happens.
        SkillBase nonLeaderSkillBase = GetNonLeaderSkillBase();
        if (nonLeaderSkillBase != null)
        {
            nonLeaderSkillBase.ChargeSkill();
        }
    }

    public void InitializeLeaderSkill()
    {
        if (unit == null)
            return;

        // A Leadership value of 0 means no skill is cast. Convert.ToUInt32 throws
        // OverflowException on a negative value.
        _leaderSkill = unit.getMetaUnit().Leadership;

        if (_leaderSkill != 0)
        {
            // Needs a scene object named "MainGameObject" that carries a SkillManager.
            GameObject gameObj = GameObject.Find("MainGameObject") as GameObject;
            SkillManager sk = gameObj.GetComponent<SkillManager>() as SkillManager;
            sk.UseSkillWithCaster((uint) System.Convert.ToUInt32(_leaderSkill), this.gameObject);
        }
    }

    public void InitializeActiveSkill()
    {
        if (unit != null)
        {
            // Without a unit, any _skillId already set on the card is used unchanged.
            _skillId = unit.GetActiveSkillID();
        }
        if (_skillId != 0)
        {
            GameObject gameObj = GameObject.Find("MainGameObject") as GameObject;
            SkillManager sk = gameObj.GetComponent<SkillManager>() as SkillManager;
            SkillBase newSkill = sk.AttachSkillToCaster((uint)System.Convert.ToUInt32(_skillId), this.gameObject, true);
            if (unit != null)
            {
                // The skill's charge requirement comes from the unit's cooldown at its skill
                // level; without a unit, the attached skill keeps its own value.
                newSkill.energyToCharge = unit.GetActiveSkillCooldownWithSkillLevel();
            }
        }
    }

    public SkillBase GetNonLeaderSkillBase()
    {
        SkillBase[] skillBases = this.GetComponents<SkillBase>();

        SkillBase retVal = null;

        foreach (SkillBase skillBase in skillBases)
        {
            if (skillBase.MUnitMasterSkill != null)
            {
                // Skills whose IDs fall in 10000–19999 are skipped, as are skills with no master
                // data. When several remain, the last one in component order is returned.
                if ((skillBase.MUnitMasterSkill.ID >= 10000u) && (skillBase.MUnitMasterSkill.ID < 20000u))
                {
                    continue;
                }
                else
                {
                    retVal = skillBase;
                }
            }
        }

        return retVal;
    }

    void Update()
    {
        // Input is ignored while the tutorial blocks the board.
        if (puzzle.Tutorial && puzzle.Tutorial.IsTutorialBlocking())
            return;

        if(Input.GetButton("Fire1"))
        {
            // A zero-direction 2D raycast returns the collider under the pointer. Because
            // GetButton holds every frame, the quick view is requested each frame while the button
            // is down.
            RaycastHit2D hitSomething = Physics2D.Raycast(Camera.main.ScreenToWorldPoint(Input.mousePosition), Vector2.zero);
            if (hitSomething.transform != null && hitSomething.transform.gameObject == this.gameObject)
            {
                UnitQuickView.Instance.ShowMe(this);
            }
        }
    }

    public Vector3 GetTrailEffectEndPoint()
    {
        // Relies on the label that Awake found.
        return _primaryAPLabel.transform.position;
    }

    public delegate bool IsRallyingDelegate(Tile.TileType tileType);
    /// <summary>
    /// Set from outside to let extra tile types count as matches; Reset sets it back to null.
    /// </summary>
    public IsRallyingDelegate IsRallying;

    PuzzleMain puzzle;

}
