/*
 * Defines a boss enemy as a mob unit, built from a dictionary or from a formula with unit and
 * group IDs. It looks its group up in the "boss_group" metadata and reports "boss_group" as its
 * file name.
 */
using Debug = UnityEngine.Debug;
using System.Collections.Generic;
using Random = System.Random;
using System;
using System.Security.Cryptography;
using UnityEngine;
using EvbeDor;

public class BossUnit : MobUnit
{
    #region Constructors
    public BossUnit() { }  // empty constructor
    public BossUnit(Dictionary<string, object> dictionary) : this(new DictionaryExtended(dictionary)) { }
    public BossUnit(DictionaryExtended info) : base(info)
    {
        // Called only after the base constructor has run on the same info.
        FromDict(info);
    }

    public BossUnit(string formula, uint unitId, uint groupId) : base(formula, unitId, groupId)
    { }

    #endregion
    #region Overrides
    public override MMobGroup GetMobGroup()
    {
        return (MMobGroup)EvbeDor.GameLoader.Instance.MetaDataManager.GetMetaObject(gi, "boss_group");
    }

    public override string GetFileName()
    {
        return "boss_group";
    }
    #endregion
}
