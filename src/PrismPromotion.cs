/*
 * Prism pack promotion built on the base pack fields. It adds the current cost cda, snd, the
 * percentage nodpd, the start and end times sd and ed, and a one-time purchase flag ib. FromDict
 * and ToDict call the base first and then handle these keys. The getters return single fields for
 * display code.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using EvbeDor;

/// <summary>
/// Pack Data that is associated to Prism Pack
/// </summary>
public class PrismPromotion : PackPromotion
{
    /// <summary>
    /// Current diamond/prism cost.
    /// </summary>
    public int cda;
    /// <summary>
    /// Number of diamond until the next pack.
    /// </summary>
    public int snd;
    /// <summary>
    /// Held as a SecureInt like the base pda; the nodpd property converts on each read and write.
    /// </summary>
    private SecureInt _nodpd;
    /// <summary>
    /// Starts in seconds. Not used.
    /// </summary>
    public double sd;
    /// <summary>
    /// Ends in seconds. Not used.
    /// </summary>
    public double ed;
    /// <summary>
    /// Raw flag exactly as stored in the record; it is read and set through IB.
    /// </summary>
    private int ib;

    /// <summary>
    /// Number of percentage for the following pack items (equipment, skillet books, etc)
    /// </summary>
    public int nodpd
    {
        get
        {
            return (int)_nodpd;
        }
        set
        {
            _nodpd = (SecureInt)value;
        }
    }

    /// <summary>
    /// Is Purchasabe. Marks of it is a one-time offer.
    /// </summary>
    public bool IB
    {
        get
        {
            // Only exactly 1 counts as true, so ib 2 or -1 reads as false.
            return ib == 1;
        }
        set
        {
            // Setting stores only 0 or 1, so a value set here round-trips through ToDict and
            // FromDict.
            ib = value ? 1 : 0;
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
        snd = info.Get<int>("snd");
        nodpd = info.Get<int>("nodpd");
        ed = Convert.ToDouble(info.Get<object>("ed"));
        sd = Convert.ToDouble(info.Get<object>("sd"));
        // ib is read raw, so any stored number is kept and only IB interprets it.
        ib = info.Get<int>("ib");
    }
    /// <summary>
    /// Creates the propery dictionary to serialize
    /// </summary>
    public override Dictionary<string, object> ToDict()
    {
        Dictionary<string, object> result = base.ToDict();
        result.Add("cda", this.cda);
        result.Add("snd", this.snd);
        result.Add("nodpd", this.nodpd);
        result.Add("sd", this.sd);
        result.Add("ed", this.ed);
        // Writes the raw ib rather than IB, keeping the numeric shape FromDict reads.
        result.Add("ib", this.ib);
        return result;
    }

    /// <summary>
    /// Not used.
    /// </summary>
    void Start()
    {
    }
    /// <summary>
    /// Not used.
    /// </summary>
    void Update()
    {
    }

    /// <summary>
    /// The pack number.
    /// </summary>
    public int getPackNumber()
    {
        return dpi;
    }
    /// <summary>
    /// Current diamond/prism cost.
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
    /// Starts in seconds. Not used.
    /// </summary>
    public double getStartTime()
    {
        return sd;
    }
    /// <summary>
    /// Ends in seconds. Not used.
    /// </summary>
    public double getEndTime()
    {
        return ed;
    }
    /// <summary>
    /// Used for debugging purposes.
    /// </summary>
    public override string ToString()
    {
        // Prefixes the base description, so one line shows both the base and the prism fields.
        return base.ToString() + " " + string.Format("[PrismPromotion: cda={0}, snd={1}, nodpd={2}, sd={3}, ed={4}, IB={5}]",
            cda, snd, nodpd, sd, ed, IB
        );
    }
}
