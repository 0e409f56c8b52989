/*
 * Holds one purchasable item read from short keys in a dictionary. The getters expose id, name,
 * price, amount and one product id, and ToDict writes all seven fields back under the same keys.
 */
using System;
using System.Collections.Generic;
using Facebook.MiniJSON;
using EvbeDor;

public class IAPObject
{
    public uint _id;
    public string _nm;
    public string _p;
    public int _a;
    public string _pid_ios;
    public string _pid_gp;
    public string _pid_a;

    public IAPObject() { }
    
    public IAPObject(Dictionary<string, object> dictionary) : this(new DictionaryExtended(dictionary))
	{
	}

    public IAPObject(DictionaryExtended info)
    {
        // Convert.ToUInt32 accepts any convertible boxed number, such as long or double; a value
        // it cannot convert, or one outside the uint range, throws.
        _id = System.Convert.ToUInt32(info.Get<object>("_id"));
        _nm = info.Get<string>("_nm");
        _p = info.Get<string>("_p");
        _a = info.Get<int>("_a");
        _pid_ios = info.Get<string>("_pid_ios");
        _pid_gp = info.Get<string>("_pid_gp");
        _pid_a = info.Get<string>("_pid_a");
    }

    public uint ID
    {
        get
        {
            return _id;
        }
    }

    public string Name
    {
        get
        {
            return _nm;
        }
    }

    public string Price
    {
        get
        {
            return _p;
        }
    }

    public int Amount
    {
        get
        {
            return _a;
        }
    }

    /// <summary>
    /// Returns only _pid_gp; _pid_ios and _pid_a are filled and written by ToDict but have no
    /// getter.
    /// </summary>
    public string ProductID
    {
        get
        {
            return _pid_gp;
        }
    }

    public Dictionary<string, object> ToDict()
    {
        Dictionary<string, object> dict = new Dictionary<string, object>();

        dict.Add("_id", _id);
        dict.Add("_nm", _nm);
        dict.Add("_p", _p);
        dict.Add("_a", _a);
        dict.Add("_pid_ios", _pid_ios);
        dict.Add("_pid_gp", _pid_gp);
        dict.Add("_pid_a", _pid_a);

        return dict;
    }

    public string GetFileName()
    {
        return "Gacha";
    }
}
