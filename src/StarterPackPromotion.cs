/*
 * Starter pack promotion that adds a prism cost cda and a purchase duration d, in minutes, to the
 * base pack fields. FromDict and ToDict extend the base under the keys "cda" and "d". The getters
 * hand single values to display code.
 */
using System.Collections.Generic;
using UnityEngine;
using EvbeDor;

/// <summary>
/// Defines the Starter Pack Promotion event.
/// </summary>
public class StarterPackPromotion : PackPromotion
{
    /// <summary>
    /// The prism costs for next pack.
    /// </summary>
    public int cda;

    /// <summary>
    /// Backing store for d; the property converts with explicit SecureInt casts on each read and
    /// write.
    /// </summary>
    private SecureInt _d;
    /// <summary>
    /// Duration to purchase Starter Promotion. In minutes.
    /// </summary>
    /// <value>The d.</value>
    public int d
    {
        get
        {
            return (int)_d;
        }
        set
        {
            _d = (SecureInt)value;
        }
    }

    /// <summary>
    /// Init after json is deserialized. 
    /// Creates an way of assigning variables to their respective json pair.
    /// </summary>
    /// <param name="info">Info.</param>
    public override void FromDict(DictionaryExtended info)
    {
        base.FromDict(info);
        cda = info.Get<int>("cda");
        // Assigned through the d property, so the value is stored in SecureInt form.
        d = info.Get<int>("d");
    }
    /// <summary>
    /// Creates the propery dictionary to serialize
    /// </summary>
    public override Dictionary<string, object> ToDict()
    {
        Dictionary<string, object> result = base.ToDict();
        result.Add("cda", this.cda);
        result.Add("d", this.d);
        return result;
    }

    /// <summary>
    /// The pack number.
    /// </summary>
    public int getPackNumber()
    {
        return dpi;
    }
    /// <summary>
    /// Prism/Diamond cost.
    /// </summary>
    public int getCurrentPrismCost()
    {
        return cda;
    }
    /// <summary>
    /// Will the amount of diamonds for this pack.
    /// </summary>
    public int getPromoDiamondAmount()
    {
        return pda;
    }
    /// <summary>
    /// The promotion duration, in minutes.
    /// </summary>
    public int getPromotionDuration()
    {
        // The value is in minutes, so callers working in seconds must multiply by 60.
        return d;
    }
    /// <summary>
    /// Used for debugging purposes.
    /// </summary>
    public override string ToString()
    {
        // Base description first, then this pack's two fields.
        return base.ToString() + " " + string.Format("[StarterPackPromotion: d={0} cda={1}]",
            d, cda);
    }
}
