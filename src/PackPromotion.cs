/*
 * Base shop promotion record shared by prism and starter packs. It carries the id, the pack number
 * dpi and the diamond amount pda. FromDict reads them from a key-value record and ToDict writes
 * them back under the same keys. Subclasses override both, call the base first, and then add their
 * own keys.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using EvbeDor;

/// <summary>
/// Defines all values that are the same no matter the Type.
/// </summary>
public class PackPromotion
{
    public TimeSpan timespan;

    public int _id;
    /// <summary>
    /// The pack number.
    /// </summary>
    public int dpi;
    /// <summary>
    /// Backing store for pda. The property converts to and from int with explicit SecureInt casts
    /// on every access.
    /// </summary>
    private SecureInt _pda;
    /// <summary>
    /// Will the amount of diamonds for this pack.
    /// </summary>
    public int pda
    {
        get
        {
            return (int)_pda;
        }
        set
        {
            _pda = (SecureInt)value;
        }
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
    /// Init after json is deserialized. 
    /// Creates an way of assigning variables to their respective json pair.
    /// </summary>
    /// <param name="info">Info.</param>
    public virtual void FromDict(DictionaryExtended info)
    {
        // Assigning through the pda property stores the value in its SecureInt form.
        this.pda = info.Get<int>("pda");
        this.dpi = info.Get<int>("dpi");
        _id = info.Get<int>("_id");
    }
    /// <summary>
    /// Creates the propery dictionary to serialize
    /// </summary>
    public virtual Dictionary<string, object> ToDict()
    {
        Dictionary<string, object> result = new Dictionary<string, object>();
        result.Add("pda", this.pda);
        result.Add("dpi", this.dpi);
        result.Add("_id", this._id);
        return result;
    }
    /// <summary>
    /// Used for debugging purposes.
    /// </summary>
    public override string ToString()
    {
        return string.Format("[PackPromotion: id={0} dpi={1} pda={2}]",
            _id, dpi, pda
        );
    }
}
