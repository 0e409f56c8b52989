/*
 * Holds a shop bundle's trigger type, value and duration, read from and written to a dictionary
 * under the keys "tt", "tv" and "dur" and exposed through read-only properties.
 */
using System;
using System.Collections.Generic;
using EvbeDor;

[Serializable]
public class BundleTrigger : StateObject
{
    #region Variables
    public int tv;
    public int dur;
    public int tt;
    #endregion

    #region Constructors
    public BundleTrigger() { }  // empty constructor 
    public BundleTrigger(Dictionary<string, object> dictionary) : this(new DictionaryExtended(dictionary)) { }
    public BundleTrigger(DictionaryExtended info) : base(info)
    {
        tv = info.Get<int>("tv");
        dur = info.Get<int>("dur");
        tt = info.Get<int>("tt");
    }
    #endregion

    #region Overrides
    public override Dictionary<string, object> ToDict()
    {
        Dictionary<string, object> dict = base.ToDict();
        dict.Add("tv", tv);
        dict.Add("dur", dur);
        dict.Add("tt", tt);

        return dict;
    }

    public override string GetFileName()
    {
        return "BundleTrigger";
    }
    #endregion

    #region Properties
    /// <summary>
    /// BundleObject casts this to BundleTriggerType and acts only on Level and Mission.
    /// </summary>
    public int TriggerType { get { return tt; } }
    /// <summary>
    /// In hours: BundleObject multiplies it by 3600 and adds the result to the recorded start time.
    /// </summary>
    public int Duration { get { return dur; } }
    /// <summary>
    /// Compared with the player's level or a completed level's LocationId, depending on
    /// TriggerType.
    /// </summary>
    public int TriggerValue { get { return tv; } }
    #endregion

}
