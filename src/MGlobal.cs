/*
 * Row of "dlc_global_assets" with no fields of its own. It only reports which global downloadable
 * asset to fetch and at which version for the current device type.
 */
using System.Collections.Generic;
using EvbeDor;

public class MGlobal : MBaseObject {

	public MGlobal (){ }

	public override void FromDict(DictionaryExtended info) 
	{ 
		base.FromDict(info); 
	}

	public override Dictionary< string, object> ToDict() 
	{ 
		Dictionary< string, object> info = base.ToDict(); 

		return info; 
	} 

	public override string getTableName()
	{
		return "dlc_global_assets";
	}

	public override Dictionary< string, Dictionary< string, int >> GetResourceListAndVersions()
	{
		Dictionary< string, Dictionary< string, int >> ret = new Dictionary<string, Dictionary<string, int>>();
		// Only the key "g" is queried. The asset name comes from sub-key "k", and the version
		// comes from the current device's type key.
		string[] assetNames = { "g"};

		for( int n=0; n<assetNames.Length; ++n)
		{
			string assetName = GetAssetNameForKey( assetNames[ n], "k");
			Dictionary< string, int > assetNameAndVersion = new Dictionary<string, int>();
			// A key whose asset name is null or empty adds nothing, so the result can be an empty
			// dictionary.
			if( !string.IsNullOrEmpty( assetName ) )
			{
				int version = GetAssetVersionForKey( assetNames[ n], EvbeDorUtilities.GetDeviceTypeKey() );
				assetNameAndVersion.Add( assetName, version );
				ret.Add(  assetNames[ n], assetNameAndVersion );
			}
		}
		return ret;
	}
}
