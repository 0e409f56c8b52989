/*
 * Describes an enemy unit built from a regular unit record plus a mob group id and four stat
 * multipliers. The multipliers come either from a '^'-separated formula string or from a saved
 * dictionary, and the overridden HP, attack, defence and recovery totals scale the unit metadata's
 * hm, am, dm and rm values by them. An optional reward item travels with the mob through FromDict
 * and ToDict.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

using EvbeDor;
using UnityEngine;

public class MobUnit : Unit
{
    public uint gi; // Mob group
    public uint gmi; // Mob ID
    private float hp_mul;
    private float attack_mul;
    private float def_mul;
    private float recovery_mul;
    private string level_mod;

    public RewardItem reward_item;

    public MobUnit(Dictionary<string, object> dictionary) : this(new DictionaryExtended(dictionary)) {}

    /// <summary>
    /// Reads the mob-specific fields and the reward through FromDict after the base constructor has
    /// run.
    /// </summary>
    public MobUnit(DictionaryExtended info) : base(info)
    {
        FromDict(info);
    }

    public MobUnit()
    {
    }

    /// <summary>
    /// The formula needs at least four '^'-separated numbers in the order hp, attack, defence,
    /// recovery: "1.5^2^1^0.8" gives hp_mul 1.5 and recovery_mul 0.8, while fewer parts throw
    /// IndexOutOfRangeException. The whole string is also kept as level_mod.
    /// </summary>
    public MobUnit(string formula, uint unitId, uint groupId)
    {
        unit_id = unitId;
        gi = groupId;

        string[] formulaSplit = formula.Split( '^' );
        level_mod = formula;
        // Convert.ToSingle parses using the invariant culture's decimal separator.
        hp_mul = Convert.ToSingle( formulaSplit[0], CultureInfo.InvariantCulture ); ;
        attack_mul = Convert.ToSingle( formulaSplit[1], CultureInfo.InvariantCulture );
        def_mul = Convert.ToSingle( formulaSplit[2], CultureInfo.InvariantCulture );
        recovery_mul = Convert.ToSingle( formulaSplit[3], CultureInfo.InvariantCulture );  
        
        D.Log( string.Format( "Unit id is {0} and hp_gained is {1} and attack_gained is {2} and def_gained is {3} and recovery_gained is {4}"
        ,unitId, hp_mul, attack_mul, def_mul, recovery_mul ), debug : false );
    }

    public override void FromDict(DictionaryExtended info)
    {
        base.FromDict(info);
        gi = Convert.ToUInt32(info.Get<object>("gi"));
        gmi = Convert.ToUInt32(info.Get<object>("gmi"));
        hp_mul = Convert.ToSingle(info.Get<System.Object>("hp_mul"));
        attack_mul = Convert.ToSingle(info.Get<System.Object>("attack_mul"));
        def_mul = Convert.ToSingle(info.Get<System.Object>("def_mul"));
        recovery_mul = Convert.ToSingle(info.Get<System.Object>("recovery_mul"));
        level_mod = info.Get<string>("level_mod");

        // reward_item is replaced only when the dictionary holds one; otherwise any existing value
        // is kept.
        Dictionary<string, object> reward = info.Get<System.Collections.Generic.Dictionary<string, object> >("reward_item");
        if(reward != null)
        {
            this.reward_item = new RewardItem();
            reward_item.FromDict(new DictionaryExtended(reward));
        }
    }

    public override Dictionary<string, object> ToDict()
    {
        Dictionary<string, object> result = base.ToDict();
        result.Add("gi", gi);
        result.Add("gmi", gmi);
        result.Add("hp_mul", hp_mul);
        result.Add("attack_mul", attack_mul);
        result.Add("def_mul", def_mul);
        result.Add("recovery_mul", recovery_mul);
        result.Add("level_mod", level_mod);
        // The key is left out entirely when there is no reward, which matches the null check in
        // FromDict.
        if(reward_item != null) {
            result.Add("reward_item", reward_item.ToDict());
        }

        return result;
    }

    /// <summary>
    /// Looks the group up on every call; nothing is cached.
    /// </summary>
    public virtual MMobGroup GetMobGroup()
    {
        return (MMobGroup)GameLoader.Instance.MetaDataManager.GetMetaObject(gi, "mob_group");
    }

    #region Overrides

    /// <summary>
    /// Multiplies the metadata value by the multiplier and rounds to the nearest integer, e.g. hm
    /// 250 with hp_mul 1.5 gives 375.
    /// </summary>
    public override int GetTotalHP()
    {
        return Mathf.RoundToInt(getMetaUnit().hm * hp_mul);
    }

    public override int GetTotalAttack()
    {
        return Mathf.RoundToInt(getMetaUnit().am * attack_mul);
    }

    public override int GetTotalDef()
    {
        return Mathf.RoundToInt(getMetaUnit().dm * def_mul);
    }

    public override int GetTotalRecovery()
    {
        return Mathf.RoundToInt(getMetaUnit().rm * recovery_mul);
    }

    public override string GetFileName()
    {
        return "mob_group";
    }
    #endregion
    public RewardItem GetReward()
    {
        return reward_item;
    }

    /// <summary>
    /// Prints ID, not unit_id, unlike the message built in the formula constructor.
    /// </summary>
    public override string ToString()
    {
        return string.Format("Unit id is {0} and hp_gained is {1} and attack_gained is {2} and def_gained is {3} and recovery_gained is {4}"
            , ID, hp_mul, attack_mul, def_mul, recovery_mul);
    }

    public string GetLevelModifier()
    {
        return level_mod;
    }
}
