/// <summary>
/// Record for the "unit_xp" table mapping modifier keys to XP values. FromDict converts each stored
/// value with Convert.ToUInt32, which throws on negative or non-numeric entries, and leaves mod_xps
/// untouched when the key is absent. ToDict writes mod_xps only when it is set. GetXP looks the
/// modifier up by its decimal string, so GetXP(3) reads key "3", and returns 0 when the map or key
/// is missing.
/// </summary>
public class MUnitLevel : EvbeDor.MBaseObject
{
    public System.Collections.Generic.Dictionary<string, uint> mod_xps;

    public MUnitLevel () { }

    public override void FromDict (EvbeDor.DictionaryExtended info)
    {
        base.FromDict (info);
        
        System.Collections.Generic.Dictionary<string, object> _mod_xps = info.Get<System.Collections.Generic.Dictionary<string, object>>("mod_xps");
        if(_mod_xps != null)
        {
            mod_xps = new System.Collections.Generic.Dictionary<string, uint>();
            foreach(System.Collections.Generic.KeyValuePair<string, object> mod_xp_pair in _mod_xps)
            {
                mod_xps.Add (mod_xp_pair.Key, System.Convert.ToUInt32 (mod_xp_pair.Value));
            }
        }
    }

    public override System.Collections.Generic.Dictionary<string, object> ToDict ()
    {
        System.Collections.Generic.Dictionary<string, object> data = base.ToDict ();
        if (mod_xps != null) 
        {
            data.Add ("mod_xps", mod_xps);
        }
        return data;
    }

    public override string getTableName()
    {
        return "unit_xp";
    }

    public uint GetXP(int xp_mod)
    {
        string xp_mod_str = xp_mod.ToString ();
        if (mod_xps != null && mod_xps.ContainsKey (xp_mod_str)) {
            return mod_xps [xp_mod_str];
        }
        return 0;
    }
}
