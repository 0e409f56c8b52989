/*
 * Loads a unit's prefab, thumbnail and circle image from its per-device bundle, named "u" plus the
 * unit ID. The items go into a shared UnitAssetCollection keyed by unit ID and asset type.
 * loadUnitResource picks the items with a bit mask and runs the base loader's steps on m_mono.
 * getUnitResource then reads by type for the unit loaded last.
 */
using System.Collections;
using UnityEngine;
using UnityExtensions;
using EvbeDor;

public class UnitBundleLoader : BundlerLoader
{
	public UnitBundleLoader()
	{
		m_unitAssets = new UnitAssetCollection();
	}
	
	public UnitBundleLoader(MonoBehaviour mono, UnitAssetCollection unitAssets)
	{
		m_mono = mono;
		m_unitAssets = unitAssets;
	}

	// unit asset types
	public static readonly string PREFAB = "p";
	public static readonly string ATLAS = "a";
	public static readonly string ATLAS_MAT = "m";
	public static readonly string ATLAS_TEX = "at";
	public static readonly string THUMBNAIL = "t";
	public static readonly string CIRCLE = "c";

	public enum UNIT_ASSET_TYPE
	{
		PREFAB  = 2,
		THUMB = 4,
		NB = 7,
		CIRCLE = 8,
		/// <summary>
		/// ALL is 2 | 4 | 7 | 8 = 15; NB (7) carries bits 1, 2 and 4, so passing it selects the
		/// prefab and the thumbnail.
		/// </summary>
		ALL = PREFAB | THUMB | NB | CIRCLE,
	}	

	// folders
	private static readonly string m_folder = "units/" + EvbeDorUtilities.GetDeviceTypeKey() + "/";
	
	protected UnitAssetCollection m_unitAssets;

	protected MonoBehaviour m_mono;

	protected uint m_unitID;

	protected override void saveResouce(string key, Object asset)
	{
		m_unitAssets.setAsset(m_unitID, getTypeFromKey(key), asset);
	}

	public override void clear()
	{
		m_unitID = 0;
		m_url = string.Empty;
		m_unitAssets.clear();
	}

	public IEnumerator loadUnitResource(uint unitID, int unitBundleOption = (int)UnitBundleLoader.UNIT_ASSET_TYPE.ALL,  bool overWrite = false, bool isAsync=false)
	{
		// overWrite is reset here, so each item loads only when the collection lacks it.
		overWrite = false;
		m_unitID = unitID;
		string subPath = m_folder + "u" + m_unitID.ToString();

		yield return m_mono.StartTask(SetURL(subPath)).UntilDone;
        D.Warn("===load unit---- bundle from " + m_url);

		yield return m_mono.StartTask(loadBundleFlow()).UntilDone;

		// The bits are tested by literal value: 2 for the prefab, 4 for the thumbnail and 8 for
		// the circle; no bit selects NB.
		if ((unitBundleOption & 2) != 0)
		{
			if (overWrite || (false == m_unitAssets.doesExist(unitID, UnitBundleLoader.UNIT_ASSET_TYPE.PREFAB)))
			{
                // Keys are a type letter plus the ID padded to four digits, so unit 61 gives
                // "p0061"; IDs above 9999 get more digits.
                yield return m_mono.StartTask(loadAssetFlow(PREFAB + unitID.ToString("D4"),isAsync)).UntilDone;
				D.Log("Loading prefab " + unitID);
			}
		}

		if ((unitBundleOption & 4) != 0)
		{
			if (overWrite || (false == m_unitAssets.doesExist(unitID, UnitBundleLoader.UNIT_ASSET_TYPE.THUMB)))
			{
                yield return m_mono.StartTask(loadAssetFlow(THUMBNAIL + unitID.ToString("D4"), isAsync)).UntilDone;
				D.Log("Loading thumbnail" + unitID);
			}
		}

		if ((unitBundleOption & 8) != 0)
		{
			if (overWrite || (false == m_unitAssets.doesExist(unitID, UnitBundleLoader.UNIT_ASSET_TYPE.CIRCLE)))
			{
                yield return m_mono.StartTask(loadAssetFlow(CIRCLE + unitID.ToString("D4"), isAsync)).UntilDone;
				D.Log("Loading circle thumbnail" + unitID);
			}
		}
		
		yield return m_mono.StartTask(unloadAssetFlow()).UntilDone;
		yield return null;
	}

	public Object getUnitResource(UnitBundleLoader.UNIT_ASSET_TYPE type)
	{
		if (m_unitAssets == null)
		{
			return null;
		}
		else
		{
			return m_unitAssets.getAsset(m_unitID, type);
		}
	}

	private UnitBundleLoader.UNIT_ASSET_TYPE getTypeFromKey(string key)
	{
		// Only the first letter is read, so "t0061" maps to THUMB; any first letter other than t
		// or c, including those of the atlas keys, maps to PREFAB.
		switch (key[0])
		{
		case 'p':
			return UnitBundleLoader.UNIT_ASSET_TYPE.PREFAB;
		case 't':
				return UnitBundleLoader.UNIT_ASSET_TYPE.THUMB;
		case 'c':
				return UnitBundleLoader.UNIT_ASSET_TYPE.CIRCLE;
		default:
			return UnitBundleLoader.UNIT_ASSET_TYPE.PREFAB;
		}
	}
}
