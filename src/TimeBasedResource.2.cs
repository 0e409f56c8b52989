/*
 * Models a resource that refills by one unit every fill_time seconds up to max_value. Regeneration
 * is applied lazily by CheckValueIncreament whenever the value is read, added to or spent, and
 * last_save_time marks the point from which the next unit is counted. Any change flags the game
 * player dirty.
 */
using System;
using System.Collections.Generic;

using EvbeDor;

#region TimeBasedResource Class
public class TimeBasedResource : StateObject
{
    public int fill_time;   // Fill time in second
    public int value;
    public int max_value;
    public int unit;// To decide whether resource is countable , value = 1 and 100 etc.
    public double last_save_time; // Last update time stamp 
    
    public TimeBasedResource() {}

    public TimeBasedResource(System.Collections.Generic.Dictionary<string, object> dictionary) : this(new DictionaryExtended(dictionary)) {}

    public TimeBasedResource(DictionaryExtended info) : base(info)
    {
        fill_time = info.Get<int>("fill_time");
        value = info.Get<int>("value");
        max_value = info.Get<int>("max_value");
        unit = info.Get<int>("unit");
        last_save_time = Convert.ToDouble(info.Get<System.Object>("last_save_time"));
    }
    public override Dictionary<string, object> ToDict()
    {
        Dictionary<string, object> dictionary = base.ToDict();
        dictionary.Add("fill_time", fill_time);
        dictionary.Add("value", value);
        dictionary.Add("max_value", max_value);
        dictionary.Add("unit", unit);
        dictionary.Add("last_save_time", last_save_time);
        return dictionary;
    }

    /// <summary>
    /// Reading the value first applies any regeneration that is due, so the getter can change
    /// state.
    /// </summary>
    public int Value
    {
        get
        {
            CheckValueIncreament();
            return value;
        }
    }

    public int MaxValue
    {
        get { return max_value; }
    }

    /// <summary>
    /// When full, regeneration is paused, so last_save_time is reset to now before spending;
    /// otherwise the time already accrued is first turned into value. If the value is too small,
    /// nothing changes and false is returned.
    /// </summary>
    public bool DeductValue(int val)
    {
        if(value >= val)
        {
            if(value >= max_value)
            {
                last_save_time = EvbeDorUtilities.GetCurrentTime();
            }
            else {
                CheckValueIncreament();
            }
            value -= val;
            GameUtility.GetGamePlayer().IsDirty = true;
            return true;
        }
        return false;
    }


    /// <summary>
    /// Not capped: adding can push value past max_value, and regeneration then stays off until it
    /// drops below.
    /// </summary>
    public bool AddValue(int val)
    {
        CheckValueIncreament();
        value += val;
        GameUtility.GetGamePlayer().IsDirty = true;
        return true;
    }

    public override string GetFileName()
    {
        return GetType().Name;
    }

    private void CheckValueIncreament()
    {
        if(value<max_value)
        {
            double currentTime = EvbeDorUtilities.GetCurrentTime();
            int elapsedTime = (int)(currentTime - last_save_time);
            // Example: fill_time 300, value 2, max_value 5 and 700 seconds elapsed give 2 units,
            // so value becomes 4 and last_save_time moves to now minus the 100 leftover seconds,
            // carrying partial progress over.
            if( elapsedTime > 0 && elapsedTime >= fill_time)
            {
                int toIncrement = elapsedTime/fill_time;
                int modCheckValue = elapsedTime % fill_time;
                value += toIncrement;
                if(value > max_value)
                    value = max_value;
                last_save_time = currentTime - modCheckValue;
                GameUtility.GetGamePlayer().IsDirty = true;
            }
        }
    }
}
#endregion /TimeBasedResource Class
