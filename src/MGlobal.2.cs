/*
 * A dlc_global_assets row with no fields of its own. Its override of GetResourceListAndVersions
 * reports one asset name and version for each global asset type.
 */
using System.Collections.Generic;
using EvbeDor;

public class MGlobal : EvbeDor.MBaseObject
{
	public MGlobal()
	{
	}

	public override void FromDict( EvbeDor.DictionaryExtended info )
	{
		base.FromDict(info);
	}

	public override System.Collections.Generic.Dictionary< string, object > ToDict( )
	{
		System.Collections.Generic.Dictionary< string, object > dict = base.ToDict();
		return dict;
	}

	public override string getTableName() { return "dlc_global_assets"; }

	public override Dictionary<string, Dictionary<string, int>> GetResourceListAndVersions( )
	{
		Dictionary<string, Dictionary<string, int>> resourceList = new Dictionary<string, Dictionary<string, int>>();
		
		// Only one type, "g", is listed, so the result has at most one entry.
		string[] globalAssetTypes = new string[] { "g" };
		
		for (int i = 0; i < globalAssetTypes.Length; ++i)
		{
			string asset = GetAssetNameForKey(globalAssetTypes[i], "k");
			Dictionary<string, int> assetDict = new Dictionary<string, int>();
			// A type with no asset name is left out entirely, so the method can return an empty
			// dictionary; otherwise the version is looked up with the device-type key.
			if (!string.IsNullOrEmpty(asset))
			{
				int version = GetAssetVersionForKey(globalAssetTypes[i], EvbeDorUtilities.GetDeviceTypeKey());
				assetDict.Add(asset, version);
				resourceList.Add(globalAssetTypes[i], assetDict);
			}
		}
		
		return resourceList;
	}
}
