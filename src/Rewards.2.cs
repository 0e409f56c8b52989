/*
 * Tracks a level's star result: three completion conditions and the best star count so far, saved
 * under the same keys it loads and linked lazily to level reward metadata. UpdateStars merges new
 * results into the conditions, and CalculateStars then raises the star count from them.
 */
using System;
using System.Collections.Generic;

using EvbeDor;


public class Rewards : StateObject
{
    public uint levelId;
    public int stars;
    public bool cond1;
    public bool cond2;
    public bool cond3;
    
    #region Constructors

    public Rewards() { }

    public Rewards(uint i_id) 
    {
        levelId = i_id;    
    }

    public Rewards(uint i_id, bool _cond1, bool _cond2, bool _cond3) 
    {
        levelId = i_id;
        cond1 = _cond1;
        cond2 = _cond2;
        cond3 = _cond3;
    }

    public Rewards(Dictionary<string,object> dictionary) : this( new DictionaryExtended( dictionary ) ) { }

    public Rewards(DictionaryExtended info)
    {
        levelId = Convert.ToUInt32(info.Get<object>("levelId"));
        stars = info.Get<int>("stars");
        cond1 = info.Get<bool>("cond1");
        cond2 = info.Get<bool>("cond2");
        cond3 = info.Get<bool>("cond3");
    }
    #endregion

    #region Get-Set Methods

    /// <summary>
    /// Conditions only ever turn on: a condition met before stays met even if this run misses it.
    /// </summary>
    public void UpdateStars(bool _cond1, bool _cond2, bool _cond3)
    {
        cond1 = _cond1 || cond1;
        cond2 = _cond2 || cond2;
        cond3 = _cond3 || cond3;
    }

    /// <summary>
    /// Counts the met conditions and stores the count only when it beats the saved one, returning
    /// whether it did; with stars 2 and only cond1 and cond3 met, the count is 2, so nothing
    /// changes and false is returned.
    /// </summary>
    public bool CalculateStars()
    {
        bool starChanged = false;

        int newStars = 0;
        if (cond1) 
        {
            newStars += 1;
        }
        if (cond2) 
        {
            newStars += 1;
        }
        if (cond3) 
        {
            newStars += 1;
        }

        if (newStars > stars)
        {
            starChanged = true;
            stars = newStars;
        }

        return starChanged;
    }

    #endregion

    #region Overrides

    public override Dictionary<string, object> ToDict()
    {
        Dictionary<string, object> dictionary = base.ToDict();
        dictionary.Add("levelId", levelId);
        dictionary.Add("stars", stars);
        dictionary.Add("cond1", cond1);
        dictionary.Add("cond2", cond2);
        dictionary.Add("cond3", cond3);

        return dictionary;
    }

    /// <summary>
    /// Loads the metadata once and keeps it in _ref.
    /// </summary>
    public MLevelReward getMetaUnit()
    {
        if(_ref == null) {
            _ref = GameLoader.Instance.MetaDataManager.GetMetaObject(levelId, "level_rewards");
        }
        return (MLevelReward)_ref;
    }

    #endregion

    public override string GetFileName()
    {
        return GetType().Name;
    }
}
