/*
 * An evolution material with a name text ID and a stack limit, loaded from evo_material_list.
 * GetMaterialTexture loads the material's thumbnail by its ID. The static GetMaterial finds a
 * material by ID in the meta manager's table.
 */
using System.Collections.Generic;
using UnityEngine;
using EvbeDor;

public class MEvolutionMaterial : EvbeDor.MBaseObject
{
	public string _nm; // The text string name like "EVOL_MATERIAL_EARTH_COMMON"
	public int sl;
	
	public MEvolutionMaterial()
	{
	}

	public override void FromDict( EvbeDor.DictionaryExtended info )
	{
		base.FromDict(info);
		this._nm = info.Get<string>("_nm");
		this.sl = info.Get<int>("sl");
	}

	public override System.Collections.Generic.Dictionary< string, object > ToDict( )
	{
		System.Collections.Generic.Dictionary< string, object > dict = base.ToDict();
		dict.Add("_nm", _nm);
		dict.Add("sl", sl);
		return dict;
	}

	public string MaterialName
	{
		get { return this._nm; }
	}

	public int StackLimit
	{
		get { return this.sl; }
	}

	public Texture GetMaterialTexture()
	{
		// The path is built from the ID, so ID 12 loads Textures/EvolveMatThumbnails/12;
		// Resources.Load returns null when no asset exists at that path.
		return Resources.Load<Texture>("Textures/" + "EvolveMatThumbnails" + "/" + ID.ToString());
	}
	
	public override string getTableName() { return "evo_material_list"; }
	
	public static MEvolutionMaterial GetMaterial( uint matid )
	{
		MetaTable<MEvolutionMaterial> materialTable = (MetaTable<MEvolutionMaterial>)GameUtility.GetMetaManager().GetMetaTable("evo_material_list");
		MEvolutionMaterial material = null; 
		// The method scans every entry instead of doing a keyed lookup. If several entries share
		// the ID, the last one iterated wins, and null is returned when none match.
		foreach( KeyValuePair<string, MEvolutionMaterial> kv in materialTable.data ) 
		{
		 	if( kv.Value.ID == matid )
			{
				material = kv.Value;
			}
		}		
		return material;
	}
}
