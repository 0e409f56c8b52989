/*
 * Holds the party's shared HP pool, built from the base HP of every card plus status-effect
 * bonuses, or restored from saved battle data. Incoming damage passes through status effects
 * before it is taken, and heals and HP changes are clamped to the pool's limits. Start needs a
 * BattleManager on the same object and copies its card list before InitPlayer sums HP over it.
 * UpdateCounters clears the modifiers before any effect ticks, so effects can apply them again.
 */
using UnityEngine;
using System.Collections.Generic;

public class PlayerController : MonoBehaviour
{
    int baseHP;
    int currentHP;
    int maxHP;

    BattleManager battleManager;
    PuzzleMain puzzle;

    public float APModifier { get; set; }
    public float HPModifier { get; set; }
    public float RPModifier { get; set; }
    public float DamageModifier { get; set; }
    public int LastDamageDealtToPlayer { get; set; }

    HPBar hpBar;

    public StatusEffectsIconTray statusEffectsIconTray;

    /// <summary>
    /// Keeps track of all the units that have been looted in this wave
    /// </summary>
    public List<MUnit> unitsLooted = new List<MUnit>();
    public List<MMaterial> materialsLooted = new List<MMaterial>();
    public SecureInt goldLooted = 0;

    public List<PlayerCard> playerCardsList = new List<PlayerCard>();

    // Use this for initialization
    void Start()
    {
        RPModifier = 0.0f;
        APModifier = 0.0f;
        HPModifier = 0.0f;
        DamageModifier = 0.0f;

        puzzle = FindObjectOfType(typeof(PuzzleMain)) as PuzzleMain;
        
        // The card list is copied here, so cards added to BattleManager later are not included.
        battleManager = this.GetComponent<BattleManager>();
        foreach (PlayerCard cards in battleManager.PlayerCardsList)
        {
            playerCardsList.Add(cards);
        }

        InitPlayer();

        statusEffectsIconTray = puzzle._boardSprite.GetComponentInChildren<StatusEffectsIconTray>();
        hpBar = FindObjectOfType(typeof(HPBar)) as HPBar;
    }

    public void UpdateCounters()
    {
        // Modifiers are cleared first so each status effect's tick can set them fresh.
        ResetModifiers();
        StatusEffectBase[] statusEffects = this.GetComponents<StatusEffectBase>() as StatusEffectBase[];
        foreach (StatusEffectBase s in statusEffects)
        {
            s.UpdateCounters();
        }

        foreach (PlayerCard card in playerCardsList)
        {
            // Each card is reset before its own effects tick.
            card.Reset();
            card.UpdateCounters();
        }
    }

    void InitPlayer()
    {
        baseHP = 0;
        StatusEffectBase[] statusEffects = this.GetComponents<StatusEffectBase>() as StatusEffectBase[];

        // For example, cards with 100, 120 and 80 HP plus one effect adding 10 per card give 330.
        foreach (PlayerCard card in playerCardsList)
        {
            baseHP += card.BaseHP;

            foreach (StatusEffectBase s in statusEffects)
            {
                baseHP += s.GetExtraHP(card);
            }
        }
        currentHP = maxHP = baseHP;

        // Saved HP is used only outside tutorial step 0 and when the saved wave-start HP is
        // positive. Max and base then take the saved maximum.
        if (GameUtility.GetGamePlayer() != null
            && GameUtility.GetGamePlayer().tutorialStep != 0
            && GameUtility.GetGamePlayer().battleData != null
            && GameUtility.GetGamePlayer().battleData.hp_wave_start > 0)
        {
            D.Log("Restoring: " + GameUtility.GetGamePlayer().battleData.ToString(), false);
            currentHP = GameUtility.GetGamePlayer().battleData.hp_wave_start;
            baseHP = maxHP = GameUtility.GetGamePlayer().battleData.hp_max;
        }
    }

    public void RevivePlayer()
    {
        // Restores to baseHP, which ChangeCurrentAndMaxHP keeps equal to the latest maximum.
        currentHP = maxHP = baseHP;
    }

    void ResetModifiers()
    {
        RPModifier = 0.0f;
        APModifier = 0.0f;
        HPModifier = 0.0f;
        DamageModifier = 0.0f;
    }

    public int GetCurrentHP()
    {
        return currentHP;
    }

    public int GetMaxHP()
    {
        return maxHP;
    }

    public float GetHPPercentage()
    {
        if (maxHP == 0)
        {
            return 0.0f;
        }
        else
        {
            return ((float)currentHP / (float)maxHP);
        }
    }

    /// <summary>
    /// Causes a certain amount of damage to the player and returns the current HP
    /// </summary>
    /// <param name="damageValue">The amount of damage dealt</param>
    public int DealDamage(int damageValue, GameObject dealer)
    {
        // Effects see the damage only when there is a dealer. Each receives the previous effect's
        // output, so the order of the components matters.
        if (dealer != null)
        {
            StatusEffectBase[] statusEffects = this.GetComponents<StatusEffectBase>() as StatusEffectBase[];
            foreach (StatusEffectBase s in statusEffects)
            {
                damageValue = s.PreProcessIncomingDamage(damageValue, dealer);
            }
        }

        // Records the damage after status effects have changed it.
        LastDamageDealtToPlayer = damageValue;

        currentHP -= damageValue;
        // For example, 50 HP taking 70 damage ends at 0, never negative.
        if (currentHP < 0)
        {
            currentHP = 0;
        }
        return currentHP;
    }

    public void ChangeCurrentAndMaxHP(int modifier)
    {
        maxHP += modifier;
        currentHP += modifier;
        // baseHP follows the new maximum so a revive fills to it. For example, max 300 and current
        // 40 with modifier -50 gives max 250 and current 1, since -10 is raised to the floor of 1.
        baseHP = Mathf.Max(maxHP, 1);

        if (maxHP < 1)
        {
            maxHP = 1;
        }

        if (currentHP < 1)
        {
            currentHP = 1;
        }

        // Needs the HPBar that Start looked up.
        hpBar.RefreshHPTexts(false);
    }

    /// <summary>
    /// Applies a heal to the player HP and return the current HP
    /// </summary>
    /// <param name="healValue">The amount to heal for</param>
    public int ApplyHeal(int healValue)
    {
        currentHP += healValue;
        if (currentHP > maxHP)
        {
            currentHP = maxHP;
        }

        // Particles and sound play for any nonzero heal, including a negative value that lowers
        // HP.
        if(healValue != 0)
        {
            GameObject particleObj = BattlePrefabsManager.Instance._particleHealBar;
            particleObj.GetComponentInChildren<ParticleSystem>().Play();
            EvbeDor.Service.Get<SoundService>().Play("SFX023_Heals", SoundOpt.None, string.Empty, true, 1f, 1f, 128, 0f, false);
        }

        return currentHP;
    }

    /// <summary>
    /// Triggers card special charging
    /// </summary>
    public void ChargeSkills()
    {
        foreach (PlayerCard card in playerCardsList)
        {
            card.ChargeSkill();
        }
    }

    public bool IsHealEffectShowing()
    {
        GameObject particleObj = BattlePrefabsManager.Instance._particleHealBar;
        // ParticleSystem.IsAlive stays true while the heal bar's effect is emitting or still has
        // live particles.
        return particleObj.GetComponentInChildren<ParticleSystem>().IsAlive();
    }
}
