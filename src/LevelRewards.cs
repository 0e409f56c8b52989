/*
 * Holds the rewards for a level: unit and material id lists as strings plus primary currency,
 * gold, hero power and social point amounts. FromDict rebuilds every list from scratch and ToDict
 * writes each field back under the same key it was read from.
 */
using System;
using System.Collections.Generic;

using EvbeDor;

#region LevelRewards Class
public class LevelRewards : StateObject
{
    public List<string> units;
    public int primary_currency;
    public int gold;
    public int hero_power;
    public List<string> evo_materials;
    public List<string> material_ids;
    public int social_points;

    public List<string> GetEvoMaterials()
    {
        return evo_materials;
    }

    public List<string> GetUnits()
    {
        return units;
    }

    /// <summary>
    /// Returns primary_currency under another name.
    /// </summary>
    public int GetDiamonds()
    {
        return primary_currency;
    }

    public int GetGold()
    {
        return gold;
    }

    public override void FromDict(DictionaryExtended info)
    {
        base.FromDict(info);

        // Each list is reset to empty first; if its key is missing or not a string array, the
        // exception is swallowed and the list stays empty, so none of the three lists is null
        // after FromDict.
        units = new List<string>();
        try
        {
            string[] _temp = info.Get<string[]>("units");
            for(int index = 0; index < _temp.GetLength(0); index++) {
                units.Add(_temp[index]);
            }
        }
        catch(Exception) { }


        primary_currency = info.Get<int>("primary_currency");
        gold = info.Get<int>("gold");
        hero_power = info.Get<int>("hero_power");
        social_points = info.Get<int>("social_points");


        evo_materials = new List<string>();
        try
        {
            string[] _temp = info.Get<string[]>("evo_materials");
            for( int index = 0; index < _temp.GetLength(0); index++ )
            {
                evo_materials.Add( _temp[index] );
            }
        }
        catch( Exception )
        {
        }

        material_ids = new List<string>();
        try
        {
            string[] _temp = info.Get<string[]>( "material_ids" );
            for( int index = 0; index < _temp.GetLength( 0 ); index++ )
            {
                material_ids.Add( _temp[index] );
            }
        }
        catch( Exception )
        {
        }

    }

    public override Dictionary<string, object> ToDict()
    {
        Dictionary<string, object> dictionary = base.ToDict();
        dictionary.Add( "units", units );
        dictionary.Add( "primary_currency", primary_currency );
        dictionary.Add( "gold", gold );
        dictionary.Add( "hero_power", hero_power );
        dictionary.Add( "evo_materials", evo_materials );
        dictionary.Add( "material_ids", material_ids );
        dictionary.Add( "social_points", social_points );
        return dictionary;
    }

    /// <summary>
    /// Uses the runtime type name, so a subclass reports its own name.
    /// </summary>
    public override string GetFileName()
    {
        return GetType().Name;
    }
}
#endregion /Level Rewards Class
