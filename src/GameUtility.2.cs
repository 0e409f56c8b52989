/*
 * Static helpers shared by the game's screens. Each call looks up what it needs through
 * EvbeDor.Service.Get or GameLoader.Instance, so nothing is cached, and the only state kept
 * between calls is the isErrorShowing flag. The unit detail launchers request a popup and then
 * show the top HUD while hiding the bottom one. The damage, text, number and screen-ratio helpers
 * are pure calculations on fixed tables and constants. The check methods show a popup or open the
 * shop and return true when the caller should stop, and false when it may go on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using EvbeDor;
using Facebook.MiniJSON;
using GalnovoAssetBundles;
using UnityExtensions;
using NativeExtension;

public class GameUtility
{
	/// <summary>
	/// Open / Close UI HUD
	/// </summary>
	/// <param name="bOpen">If set to <c>true</c> b open.</param>
	public static void OpenHUD(bool bOpen, HUDService.HUDType type = HUDService.HUDType.Both)
	{
        // Forwards both arguments unchanged, so callers need not fetch HUDService themselves; type
        // defaults to Both.
        HUDService hudSrvc = EvbeDor.Service.Get<HUDService>();
        hudSrvc.OpenHUD(bOpen, type);
	}

    /// <summary>
    /// Shows details for a unit known only by unit_id: a throwaway Unit with ID 0 and is_locked set
    /// is built, given XP for the requested level, and handed to the popup.
    /// </summary>
    public static void LaunchUnitDetailDisplay(uint unit_id, int level, GalnovoAction callback = null, bool _openHUDAfterExtraAction = false, bool showlock = true)
    {
        Unit newUnit = new Unit()
        {
            ID = 0,
            unit_id = unit_id,
            is_locked = true
        };

        if (level > 1)
        {
            // XP is granted rather than a level being set directly. The amount is whatever
            // GetLevelXP returns for level - 1, so a level of 1 or below adds nothing and the unit
            // keeps its starting XP.
            newUnit.AddXP((int)newUnit.GetLevelXP(level - 1));
        }

        EvbeDor.Service.Get<PopupService>().ShowUnitDetail(newUnit, callback, _openHUDAfterExtraAction, showlock);  // Default to show the unit_detail.

        // Every launcher does this after the popup request: the top HUD is shown and the bottom
        // HUD is hidden while the detail view is open.
        OpenHUD(true, HUDService.HUDType.Top);
        OpenHUD(false, HUDService.HUDType.Bottom);
    }

    /// <summary>
    /// Overload for an existing unit; null returns before any popup or HUD change. The popup
    /// receives a new Unit constructed from the argument, not the caller's instance.
    /// </summary>
    public static void LaunchUnitDetailDisplay(Unit unit, GalnovoAction callback = null, bool _openHUDAfterExtraAction = false, bool showlock = true)
    {
        if (unit == null)
        {
            return;
        }

        Unit newUnit = new Unit(unit);

        EvbeDor.Service.Get<PopupService>().ShowUnitDetail(newUnit, callback, _openHUDAfterExtraAction, showlock);  // Default to show the unit_detail.

        OpenHUD(true, HUDService.HUDType.Top);
        OpenHUD(false, HUDService.HUDType.Bottom);
    }

    public static void LaunchUnitDetailDisplaySwipe(GalnovoAction callback = null, bool _openHUDAfterExtraAction = false)
    {
        // Passes no unit at all, only the callback and HUD flag, then sets the HUD the same way as
        // the other launchers.
        EvbeDor.Service.Get<PopupService>().ShowUnitDetailSwipe(callback, _openHUDAfterExtraAction);  // Default to show the unit_detail.

        OpenHUD(true, HUDService.HUDType.Top);
        OpenHUD(false, HUDService.HUDType.Bottom);
    }

	/// <summary>
	/// Calculates the demage for one hit (non-tap) hit.
	/// </summary>
	/// <returns>The single hit demage.</returns>
	/// <param name="comboHitNumber">Hit number.</param>
	/// <param name="level">Level.</param>
	public static int CalculateSingleHitDemage(int comboHitNumber, int level)
	{
		// Per-level damage added in each level band: hit[i] applies to levels above level_table[i
		// - 1]. That gives 5 per level from 1 to 8, 10 per level from 8 to 10 and 20 per level
		// above 10.
		int[] hit = {0, 5, 10, 20};
		// Base damage by combo hit index: it falls by 5 per hit from 50, and index 0 gives 0.
		int[] damage = { 0, 50, 45, 40, 35, 30, 25, 20, 15, 10, 5 };
		int[] level_table = { 1, 8, 10, 13 };
		
		// Combo numbers past the end of the table use its last entry, so hit 15 deals the same
		// base 5 as hit 10.
		int tempDemage = comboHitNumber < damage.Length ? damage[comboHitNumber] : damage[damage.Length -1];
		int step = 0;
		
		// Calculate demage prefix
		for (int i = level_table.Length - 2; i >=0 ; --i)
		{
			// Scans from level_table[2] downward, so step ends as 3 for levels above 10, 2 above
			// 8, 1 above 1 and 0 otherwise.
			if (level > level_table[i])
			{
				step = i + 1;
				break;
			}
		}
		
		if (step > 0)
		{
			// Calculate demage increment
			int tempLevel = level;
			int tempDemageIncrement = 0;
			// Walks down from the level's band, charging each band for the levels it covers and
			// then lowering tempLevel to that band's floor. Example, level 12 with comboHitNumber
			// 2: step is 3; (12-10)*20 = 40, (10-8)*10 = 20, (8-1)*5 = 35; the 95 added to base 45
			// gives 140.
			for (int i = step; i > 0; --i)
			{
				int multiplyLevel = tempLevel - level_table[i - 1];
				tempDemageIncrement += (multiplyLevel * hit[i]);
				tempLevel = level_table[i - 1];
			}
			
			// Combine
			tempDemage += tempDemageIncrement;
		}
		
		D.Log("CalculateSingleHitDemage Result  " + tempDemage);
		
		return tempDemage;
	}
	
	/// <summary>
	/// Calculates the demage for multi hit (tap) hit.
	/// </summary>
	/// <returns>The multi hit demage.</returns>
	/// <param name="comboHitNumber">Hit number.</param>
	/// <param name="level">Level.</param>
	public static int CalculateMultiHitDemage(int comboHitNumber, int level)
	{
		// Same band scheme as the single-hit version with smaller rates: 3, 6 and 9 per level in
		// the bands above 1, 8 and 10.
		int[] hit = {0, 3, 6, 9};
		// Base table starts at 30 and falls by 3 per combo hit.
		int[] damage = { 0, 30, 27, 24, 21, 18, 15, 12, 9, 6, 3 };
		int[] level_table = { 1, 8, 10, 13 };
		
		// Combo numbers of 11 or more use the last base, 3.
		int tempDemage = comboHitNumber < damage.Length ? damage[comboHitNumber] : damage[damage.Length -1];
		int step = 0;
		
		// Calculate demage prefix
		for (int i = level_table.Length - 2; i >=0 ; --i)
		{
			if (level > level_table[i])
			{
				step = i + 1;
				break;
			}
		}
		
		if (step > 0)
		{
			// Calculate demage increment
			int tempLevel = level;
			int tempDemageIncrement = 0;
			// Example, level 9 with comboHitNumber 0: step is 2; (9-8)*6 = 6 plus (8-1)*3 = 21,
			// added to base 0, gives 27.
			for (int i = step; i > 0; --i)
			{
				int multiplyLevel = tempLevel - level_table[i - 1];
				tempDemageIncrement += (multiplyLevel * hit[i]);
				tempLevel = level_table[i - 1];
			}
			
			// Combine
			tempDemage += tempDemageIncrement;
		}
		
		D.Log("CalculateMultiHitDemage Result  " + tempDemage);
		
		return tempDemage;
	}
	/// <summary>
	/// Pads the unit identifier with leading zeros to four digits
	/// </summary>
	/// <returns>The prefab name.</returns>
	/// <param name="unitId">Unit identifier.</param>
	public static string formatPrefabName(uint unitId)
	{
		// Zero-pads to four characters, so 42 becomes "0042". Ids of five or more digits give a
		// negative count, the loop does nothing, and the number comes back unpadded.
		string result = unitId.ToString();
		int zerosNeeded = (4 - result.Length);
		for (int i = 0; i < zerosNeeded; ++i)
		{
			result = result.Insert(0, "0");
		}
		
		return result;
	}
	public static string formatPrefabName(string prefabName)
	{
		// Same padding for a name already in text form; an empty string becomes "0000". Only the
		// length is checked, so non-digit text is padded too.
		int zerosNeeded = (4 - prefabName.Length);
		for (int i = 0; i < zerosNeeded; ++i)
		{
			prefabName = prefabName.Insert(0, "0");
		}
		
		return prefabName;
	}
	/// <summary>
	/// Endless stream of values picked uniformly with repetition. Callers must bound it, for
	/// example with Take, or the loop never ends.
	/// </summary>
	public static IEnumerable<TValue> RandomValues<TKey, TValue>(IDictionary<TKey, TValue> dict)
	{
		System.Random rand = new System.Random();
		// The iterator body runs on the first MoveNext, so values and size are captured then, and
		// later dictionary changes are not seen. An empty dictionary makes the first pick throw,
		// because Next(0) returns 0 and the list has no index 0.
		List<TValue> values = Enumerable.ToList(dict.Values);
		int size = dict.Count;
		while(true)
		{
			yield return values[rand.Next(size)];
		}
	}
	
	public static Vector3 calculateTouchPositionFromScreenPoint(Vector2 screenPoint)
	{
		// Casts a ray from UICamera.currentCamera through the screen point and intersects it with
		// the z = 0 plane (normal Vector3.back through the origin). The result is the world
		// position the touch lands on in that plane.
		Ray screenRay = UICamera.currentCamera.ScreenPointToRay(new Vector3(screenPoint.x, screenPoint.y));
		float distance = 0;
		Plane aPlane = new Plane(Vector3.back, Vector3.zero);
		Vector3 touchPosition = Vector3.zero;
		// When the ray is parallel to the plane or points away from it, Raycast fails and
		// Vector3.zero is returned.
		if (aPlane.Raycast(screenRay, out distance))
		{
			touchPosition = screenRay.GetPoint(distance);
		}
		return touchPosition;
	}

	// Same as GetIconThumbnailTextureForUnitID(unit.unit_id) but if icon thumbnail doesn't exist return the default add icon.
	public static Texture GetIconThumbnailTextureForUnit(Unit unit)
	{
		// A null unit and a unit without a thumbnail both fall back to the btn_add texture, each
		// after its own warning.
		Texture icon_thumbnail_texture = null;

		if(unit != null)
		{
			icon_thumbnail_texture = unit.GetIconThumbnailTexture();
		}

		if(icon_thumbnail_texture == null)
		{
			if(unit == null)
			{
				D.Warn("[GetIconThumbnailTextureForUnit] Unit is null");
			}
			else
			{
				D.Warn("[GetIconThumbnailTextureForUnit] No thumbnail for unitID " + unit.unit_id);
			}

			icon_thumbnail_texture = Resources.Load<Texture>("Textures/UnitThumbNails/btn_add");
		}

		return icon_thumbnail_texture;
	}

	// Left here for backwards compatibility, but in general shouldn't be used.
	// Instead, use GetIconThumbnailTextureForUnit.
	public static Texture GetIconThumbnailTextureForUnitID(uint unit_id)
	{
		// The id is formatted with D4, so 7 loads "Textures/UnitThumbNails/0007", matching
		// formatPrefabName for ids below 10000.
		Texture icon_thumbnail_texture = Resources.Load<Texture>("Textures/UnitThumbNails/" + unit_id.ToString("D4"));;

		if(icon_thumbnail_texture == null)
		{
			D.Warn("[GetIconThumbnailTextureForUnit] No thumbnail for unitID " + unit_id);
			icon_thumbnail_texture = Resources.Load<Texture>("Textures/UnitThumbNails/btn_add");
		}

		return icon_thumbnail_texture;
	}

	/// <summary>
	/// Compares two unit elements by their rank in the order red, blue, green, purple, yellow.
	/// </summary>
	/// <returns>-1 if a ranks higher than b. 1 if a ranks lower than b. 0 if a and b have the same element or either is not ranked.</returns>
	/// <param name="a">The first element.</param>
	/// <param name="b">The second element.</param>
	public static int CompareUnitElement(MUnit.enumUnitElement a, MUnit.enumUnitElement b)
	{
		//If the values are not in the list, return 0
		Dictionary<MUnit.enumUnitElement, int> elementMatrix = new Dictionary<MUnit.enumUnitElement, int>
		{
			{MUnit.enumUnitElement.eRED, 1},
			{MUnit.enumUnitElement.eBLUE, 2},
			{MUnit.enumUnitElement.eGREEN, 3},
			{MUnit.enumUnitElement.ePURPLE, 4},
			{MUnit.enumUnitElement.eYELLOW, 5}
		};
		// Any element outside the five ranked ones returns 0 against every other element.
		if (!elementMatrix.ContainsKey(a) || !elementMatrix.ContainsKey(b))
		{
			return 0;
		}
		
		if (elementMatrix[a] == elementMatrix[b])
		{
			return 0;
		}
		
		// A larger table number returns -1, so CompareUnitElement(eYELLOW, eRED) is -1, and as a
		// Sort comparison eYELLOW goes before eRED.
		if (elementMatrix[a] > elementMatrix[b])
		{
			return -1;
		}
		
		if (elementMatrix[a] < elementMatrix[b])
		{
			return 1;
		}
		
		return 0;
	}
	
	/// <summary>
	/// Convert a SkillManager.TargetEffectType to a Tile.TileType, for instances where matching by tile type is required
	/// </summary>
	/// <param name="targetEffectType">The SkillManager.TargetEffectType</param>
	/// <returns>A Tile.TileType associated with the target effect type</returns>
	public static Tile.TileType ConvertTargetEffectTypeToTileType(SkillManager.TargetEffectType targetEffectType)
	{
		// Unlisted target types and enumTargetEffectTypeAllElements both come back as kEmpty, the
		// value set before the switch.
		Tile.TileType ret = Tile.TileType.kEmpty;
		
		switch (targetEffectType)
		{
		case SkillManager.TargetEffectType.enumTargetEffectTypeBlue:
			ret = Tile.TileType.kBlue;
			break;
		case SkillManager.TargetEffectType.enumTargetEffectTypeGreen:
			ret = Tile.TileType.kGreen;
			break;
		case SkillManager.TargetEffectType.enumTargetEffectTypePink:
			ret = Tile.TileType.kPink;
			break;
		case SkillManager.TargetEffectType.enumTargetEffectTypePurple:
			ret = Tile.TileType.kPurple;
			break;
		case SkillManager.TargetEffectType.enumTargetEffectTypeRed:
			ret = Tile.TileType.kRed;
			break;
		case SkillManager.TargetEffectType.enumTargetEffectTypeYellow:
			ret = Tile.TileType.kYellow;
			break;
		case SkillManager.TargetEffectType.enumTargetEffectTypeAllElements:
			ret = Tile.TileType.kEmpty;
			break;
		}
		
		return ret;
	}

    /// <summary>
    /// Pre-order walk that assigns the layer to obj and then to every descendant through the child
    /// transforms.
    /// </summary>
    public static void SetLayerRecursively(GameObject obj, BH6Constants.GameLayer layer)
    {
        obj.layer = (int)layer;
        foreach (Transform child in obj.transform)
        {
            SetLayerRecursively(child.gameObject, layer);
        }
    }

    public static void DisableAllFx(GameObject _object)
    {
    }

    public static void OnEnableAllFx(GameObject _object)
    {
    }

    public static void AddTaggedChildRecursively(List<GameObject> container, GameObject prefab, string tag)
    {
        // Only descendants are tested, never prefab itself. Matches are appended in depth-first
        // order and the container is not cleared, so existing entries stay and the same object can
        // appear twice.
        foreach (Transform child in prefab.transform)
        {
            if (child.tag.Equals(tag))
            {
                container.Add(child.gameObject);
            }
            AddTaggedChildRecursively(container, child.gameObject, tag);
        }
    }
    public static void SetFX(bool value, GameObject prefab, string tag)
    {
        // Every tagged descendant at any depth is set active or inactive; the root's own state is
        // untouched. Transform enumeration includes inactive children, so passing true can
        // re-enable objects that an earlier false call switched off.
        List<GameObject> gameObjectList = new List<GameObject>();
        AddTaggedChildRecursively(gameObjectList, prefab, tag);
        foreach (GameObject thiz in gameObjectList)
        {
            thiz.SetActive(value);
        }
    }
    /// <summary>
    /// Reads the anchor-point CSV through AssetService from the resource folder
    /// Textures/UnitUIFrame/, not from a file path, and maps each unit key to its position and
    /// scale.
    /// </summary>
    public static Dictionary<uint, CustomAnchorPoint> LoadAnchorPointFromDisk()
    {
        Dictionary<uint, CustomAnchorPoint> toReturn = new Dictionary<uint, CustomAnchorPoint>();

        TextAsset res = EvbeDor.Service.Get<AssetService>().LoadFromResource("Textures/UnitUIFrame/", "UI_AnchorPoint") as TextAsset;

        List<List<string>> csvParsed = res.text.Parse();
        // Row 0 is skipped as the header. Each later row needs at least five columns: key, x, y,
        // scaleX, scaleY. A short row, or a cell that uint.Parse or float.Parse rejects, throws
        // and ends the whole load.
        for (int i = 1; i < csvParsed.Count; i++)
        {
            uint key = uint.Parse(csvParsed[i][0].Trim());
            CustomAnchorPoint value = new CustomAnchorPoint();
            value.x = float.Parse(csvParsed[i][1].Trim());
            value.y = float.Parse(csvParsed[i][2].Trim());
            value.scaleX = float.Parse(csvParsed[i][3].Trim());
            value.scaleY = float.Parse(csvParsed[i][4].Trim());

            // On a repeated key the first row wins; later rows with that key are only warned about
            // and dropped.
            if (toReturn.ContainsKey(key))
            {
                D.Warn("Similar Key Detected. Ensure CSV does not contain duplicate keys");
            }
            else
            {
                toReturn.Add(key, value);
            }
        }

        return toReturn;
    }

    /// <summary>
    /// We recommend using this getter in order to get the game player object as a GamePlayer type
    /// rather than the base class MBaseGamePlayer
    /// </summary>
    /// <returns></returns>
    public static GamePlayer GetGamePlayer()
    {
        // Direct cast, so an InvalidCastException is thrown if the state manager's player is not a
        // GamePlayer; null passes through as null.
        return (GamePlayer)EvbeDor.GameLoader.Instance.GameStateManager.GamePlayer;
    }

    /// <summary>
    /// We recommend using this getter in order to get the game meta object as a GameMetaManager type
    /// rather than the base class MBaseMetaDataManager
    /// </summary>
    /// <returns></returns>
    public static GameMetaManager GetMetaManager()
    {
        // Same cast rule as GetGamePlayer, applied to the metadata manager.
        return (GameMetaManager)EvbeDor.GameLoader.Instance.MetaDataManager;
    }

    /// <summary>
    /// Mainly used to initialize sub-managers in SXS test infra
    /// </summary>
    public static EvbeDor.GameStateManager GetGameStateManager()
    {
        return EvbeDor.GameLoader.Instance.GameStateManager;
    }

    /// <summary>
    /// returns the uniqueID of the current game player
    /// </summary>
    /// <returns></returns>
    public static uint GetUniqueID()
    {
        return GetGamePlayer().GetUniqueID;
    }

    /// <summary>
    /// returns the time difference in s between Game Server and Client
    /// </summary>
    /// <returns></returns>
    public static double GetCurrentServerTimeDiff()
    {
        return GetGamePlayer().server_time_difference;
    }

    /// <summary>
    /// Turns a timestamp into a relative-age string in the largest whole unit, measured against
    /// EvbeDorUtilities.CurrentTimeStamp().
    /// </summary>
    public static string ConvertLongToDateText(long time, bool login_time = true)
    {
        string ret;
        long timePassed = EvbeDorUtilities.CurrentTimeStamp() - time;
        // With login_time, a time in the future counts as 0 elapsed. Otherwise the absolute
        // difference is used, so a future time shows how far ahead it is.
        if (login_time)
        {
            timePassed = (timePassed < 0) ? 0 : timePassed;
        }
        else
        {
            timePassed = Math.Abs(timePassed);
        }

        // Each branch tests whether at least one whole unit has passed, from years down to hours.
        // Integer division truncates, so two and a half HOUR_IN_SECONDS reads as 2 with the HOURS
        // text. The plural key is used only when the count is above 1.
        if (timePassed / BH6Constants.YEAR_IN_SECONDS > 0)
        {
            long temp = timePassed / BH6Constants.YEAR_IN_SECONDS;
            ret = temp > 1 ? temp.ToString() + " " + Text.Get("YEARS") : temp.ToString() + " " + Text.Get("YEAR");
        }
        else if (timePassed / BH6Constants.MONTH_IN_SECONDS > 0)
        {
            long temp = timePassed / BH6Constants.MONTH_IN_SECONDS;
            ret = temp > 1 ? temp.ToString() + " " + Text.Get("MONTHS") : temp.ToString() + " " + Text.Get("MONTH");
        }
        else if (timePassed / BH6Constants.WEEK_IN_SECONDS > 0)
        {
            long temp = timePassed / BH6Constants.WEEK_IN_SECONDS;
            ret = temp > 1 ? temp.ToString() + " " + Text.Get("WEEKS") : temp.ToString() + " " + Text.Get("WEEK");
        }
        else if (timePassed / BH6Constants.DAY_IN_SECONDS > 0)
        {
            long temp = timePassed / BH6Constants.DAY_IN_SECONDS;
            ret = temp > 1 ? temp.ToString() + " " + Text.Get("DAYS") : temp.ToString() + " " + Text.Get("DAY");

        }
        else if (timePassed / BH6Constants.HOUR_IN_SECONDS > 0)
        {
            long temp = timePassed / BH6Constants.HOUR_IN_SECONDS;
            ret = temp > 1 ? temp.ToString() + " " + Text.Get("HOURS") : temp.ToString() + " " + Text.Get("HOUR");
        }
        else
        {
            // Below one HOUR_IN_SECONDS the count is whole minutes with the MINS text, even for 1,
            // and anything under a minute shows 0.
            ret = (timePassed / BH6Constants.MINUTE_IN_SECONDS).ToString() + " " + Text.Get("MINS");
        }
        return ret;
    }


    /// <summary>
    /// frees up memory by unloading all other prefabs except squad prefabs
    /// being used or to-be-used 
    /// </summary>
    public static void UnloadOtherPrefabs()
    {
        
        UnitAssetService uas = EvbeDor.Service.Get<UnitAssetService>();
        // Without a UnitAssetService nothing is unloaded.
        if (uas != null)
        {

            List<uint> squadIDs = LoadSquadOnlyList();
            foreach (uint ii in squadIDs)
                D.Log("dont remove " + ii);
            // The leader of QuestStatus.m_currentaID is also kept, when there is one, even if it
            // is not in any squad list.
            if (QuestStatus.m_currentaID != null && QuestStatus.m_currentaID.leader != null)
                squadIDs.Add(QuestStatus.m_currentaID.leader.unit_id);

            List<uint> loadedIDs = uas.getAssetKeys();
            foreach (uint id in loadedIDs)
            {
                // Every loaded asset key not in the keep list has its PREFAB asset cleared; no
                // other asset type is passed to Clear here.
                if (!squadIDs.Contains(id))
                {
                    uas.Clear(id, UnitBundleLoader.UNIT_ASSET_TYPE.PREFAB);
                   
                }
            }
        }
    }

    /// <summary>
    /// For a given player, this returns the list of unit IDs from all his main
    /// and sub squads. This can be utilized in various functions but will specifically
    /// be used to determine what unit prefabs NOT to clear up memory
    /// </summary>
    /// <returns>List of squad unit IDs that are currently being used by player</returns>
    public static List<uint> LoadSquadOnlyList()
    {
        // IDs are added without duplicates, in this order: all non-null units of the selected
        // formation first, then one id from each other formation.
        List<uint> squadOnlyList = new List<uint>();
        GamePlayer player = GetGamePlayer();

        //MAIN squad
        List<Unit> mainSquad = player.GetSelectedFormation();
        if (mainSquad != null && mainSquad.Count > 0)
        {
            foreach (Unit unit in mainSquad)
            {
                if (unit != null && !squadOnlyList.Contains(unit.unit_id))
                {
                    squadOnlyList.Add(unit.unit_id);
                }
            }
        }

        //ALL SQUADS INCLUDING MAIN
        List<List<int>> formations = player.formations;
        if (formations != null)
        {
            for (int i = 0; i < formations.Count; i++)
            {
                //dont worry I know player.GetSelectedFormation() is a repeat
                if (i == player.curr_formation_id)
                {
                    // The selected formation was already handled in full above.
                    continue;
                }
                if (formations[i].Count > 0)
                {
                    // Only element 0 of each other formation's unit list is kept, not the whole
                    // squad. A null list stops the scan, so formations after it add nothing.
                    List<Unit> otherSquad = player.GetActiveFormation(i);
                    if (otherSquad == null)
                        break;
                    if (!squadOnlyList.Contains(otherSquad[0].unit_id))
                    {
                        squadOnlyList.Add(otherSquad[0].unit_id);
                    }
                }
            }
        }

        return squadOnlyList;
    }

    public static string ShortenNumberString(int value)
    {
        // Integer division truncates: 1,250,000 gives "1M", 999,999 gives "999K", and 999 stays
        // "999". Negative values never pass the > 0 tests, so -5000 comes back as "-5000".
        int valueM = value / 1000000;
        if (valueM > 0)
        {
            return valueM.ToString() + "M";
        }
        int valueK = value / 1000;
        if (valueK > 0)
        {
            return valueK.ToString() + "K";
        }
        return value.ToString();
    }

    public static string TruncateString(string originalString, int lengthToDisplay)
    {
        // The result is lengthToDisplay characters plus "...": ("abcdef", 3) gives "abc...". A
        // string at or under the limit is returned unchanged, with no dots.
        if (originalString.Length <= lengthToDisplay)
        {
            return originalString;
        }

        string truncatedString = originalString.Substring(0, lengthToDisplay);
        truncatedString += "...";

        return truncatedString;
    }

    public static string CleanText(string originalText)
    {
        // The keys are the escape text itself, a backslash followed by u and four hex digits, not
        // the characters. Only text that still carries the escape spelled out is changed, each to
        // a plain hyphen or space.
        Dictionary<string, string> UnicodeToText = new Dictionary<string, string>()
        {
            {"\\u2013", "-"},
            {"\\u00a0", " "},
        };

        string cleanedText = originalText;
        foreach (KeyValuePair<string, string> entry in UnicodeToText)
        {
            cleanedText = cleanedText.Replace(entry.Key, entry.Value);
        }
        return cleanedText;
    }
	
	public static bool isWideScreen()
	{
        float screenWidth = UnityEngine.Screen.width;
        float screenHeight = UnityEngine.Screen.height;
        // Height over width, so portrait screens give values above 1 and landscape screens values
        // below 1.
        float heightWidthRatio = screenHeight/screenWidth;

		// The threshold is the midpoint of 4:3 and 16:9, about 1.556. A 1080x1920 screen gives
		// 1.778 and counts as wide, a 1536x2048 screen gives 1.333 and does not, and any landscape
		// size returns false.
		float ratio4_3 = 4f/3f;
		float ratio16_9 = 16f/9f;

		// The wide ratio is between 4:3 and 16:9 ratios. theWidthIsBigger direction is a bit counter intuitive.
		//The farther apart these are, the more length the graphics will be stretched.
		return heightWidthRatio > (ratio4_3 + ratio16_9)/2f;
	}
	
	public static void setBossScale(GameObject boss, bool isBoss)
	{
		if(boss == null)
		{
			return;
		}
		
		if(isBoss && isWideScreen())
		{
			// Height is the full y extent of the boss's widget bounds, measured relative to its
			// own transform.
			Bounds bounds = NGUIMath.CalculateRelativeWidgetBounds(boss.transform, boss.transform, true);
			float height = bounds.extents.y * 2f;
			// Only the y of the lerp result is used. It runs from WIDE_SCREEN_BOSS_MAX_SCALE at
			// MIN_BOSS_HEIGHT down to WIDE_SCREEN_BOSS_MIN_SCALE at MAX_BOSS_HEIGHT, so taller
			// bosses shrink more. Vector3.Lerp clamps t to 0..1, so heights outside the range take
			// the end scale; a boss halfway between gets the average of the two scales.
			Vector3 newScale = Vector3.Lerp(new Vector3(BH6Constants.MIN_BOSS_HEIGHT,BH6Constants.WIDE_SCREEN_BOSS_MAX_SCALE,0)
			                                ,new Vector3(BH6Constants.MAX_BOSS_HEIGHT,BH6Constants.WIDE_SCREEN_BOSS_MIN_SCALE,0)
			                                ,(height - BH6Constants.MIN_BOSS_HEIGHT)/(BH6Constants.MAX_BOSS_HEIGHT - BH6Constants.MIN_BOSS_HEIGHT));

			float scaleMagnitude = newScale.y;
			// The same factor goes on x and y; z stays 1.
			boss.transform.localScale = new Vector3(scaleMagnitude,scaleMagnitude,1);
		}
		else
		{
			// Non-bosses and non-wide screens are reset to unit scale, which undoes any earlier
			// wide-screen shrink.
			boss.transform.localScale = Vector3.one;
		}
	}
	
    //Every possible reason why you would be showing an error message.
    private static bool isErrorShowing = false;
    /// <summary>
    /// isErrorShowing is shared by all callers. It is true from the moment one of the three
    /// blocking codes opens a popup until that popup's OK action runs. Returns true when the code
    /// was handled here.
    /// </summary>
    public static bool HandleErrorMessage(StatusCode code)
    {
        if (isErrorShowing)
        {
            // While the popup is up, further blocking codes are only logged and still reported as
            // handled, so no second popup stacks; other codes return false.
            if (code == EvbeDor.StatusCode.UNKNOWN || code == EvbeDor.StatusCode.UNKNOW_ERROR || code == EvbeDor.StatusCode.MAINTANCE_MODE)
            {
                D.Error("Error Message: " + code);
                return true;
            }

            return false;
        }
        // Any other code leaves the flag false and falls through to return false without a popup.
        isErrorShowing = code == EvbeDor.StatusCode.UNKNOWN || code == EvbeDor.StatusCode.UNKNOW_ERROR || code == EvbeDor.StatusCode.MAINTANCE_MODE;

        if (code == EvbeDor.StatusCode.UNKNOWN || code == EvbeDor.StatusCode.UNKNOW_ERROR)
        {
            EvbeDor.Service.Get<PopupService>().ShowGeneralPopup(Text.Get("SERVER_ERROR_TITLE"), Text.Get("SERVER_ERROR_MSG"), ErrorType.OtherErrors, Text.Get("BUTTON_OK"),
            new GalnovoAction(
                (object[] action) =>
                {
                    // Clearing the flag in the OK action lets the next blocking code show a new
                    // popup.
                    isErrorShowing = false;
                }), "", null, true, true);
            return true;
        }
        else if (code == EvbeDor.StatusCode.MAINTANCE_MODE)
        {
            EvbeDor.Service.Get<PopupService>().ShowGeneralPopup(Text.Get("SERVER_ERROR_TITLE"), Text.Get("SERVER_MAINTENANCE_MSG"), ErrorType.OtherErrors, Text.Get("BUTTON_OK"),
            new GalnovoAction(
                (object[] action) =>
                {
                    isErrorShowing = false;
                }), "", null, true, true);
            return true;
        }

        return false;
    }
	
	public static bool HasMissingResource()
	{
		// True only when the service exists, GetFullPackage returns a list, and
		// GetMissingResources returns a non-empty list; a null at any step yields false.
		ResourceService resourceService = EvbeDor.Service.Get<ResourceService>();
		if(resourceService != null)
		{
			List<EvbeDor.MBaseObject> objectList = resourceService.GetFullPackage();
			if(objectList != null)
			{
				List<Dictionary<string, object>> results = resourceService.GetMissingResources(objectList);  //done locally yay
				if (results != null && results.Count > 0)
				{
					return true;
				}
			}
		}
		
		return false;
	}
		
	/// <summary>
	/// Same missing-resource test as HasMissingResource, but on a hit it also shows the download
	/// prompt and returns true, telling the caller to stop.
	/// </summary>
	public static bool CheckForDLC()
	{
		ResourceService resourceService = EvbeDor.Service.Get<ResourceService>();
		if (resourceService != null)
		{
			List<EvbeDor.MBaseObject> objectList = resourceService.GetFullPackage();
			if (objectList != null)
			{
				List<Dictionary<string, object>> results = resourceService.GetMissingResources(objectList);  //done locally yay
				if (results != null && results.Count > 0)
				{
                    AnalyticsManager.trackDLCPopup();
					EvbeDor.Service.Get<PopupService>().ShowGeneralPopup2(Text.Get("DLC_TITLE"), Text.Get("DLC_MESSAGE"), ErrorType.OtherErrors, Text.Get("DLC_BUTTON"),
			    		new GalnovoAction(
				        (object[] action) =>
					    {
                            // Confirming without a network closes the top popup and shows the
                            // offline message. With a network it records the confirm and goes to
                            // the start scene.
                            if (EvbeDor.EvbeDorUtilities.IsNetworkNotAvailable())
                            {
                                EvbeDor.Service.Get<PopupService>().CloseTopestPopup(false);
                                EvbeDor.Service.Get<PopupService>().ShowNetworkUnAvailable();
                            }
                            else
                            {
                                AnalyticsManager.trackDLCConfirmDownload();
                                EvbeDor.Service.Get<SceneService>().EnterStartScene();
                            }
					    }), "Later",
					    new GalnovoAction(
					    (object[] action) =>
                        {
                            // The second button records the cancel and closes the top popup.
                            AnalyticsManager.trackDLCCancelDownload();
					        EvbeDor.Service.Get<PopupService>().CloseTopestPopup(false);
					    }), false);
					return true;
				}
			}
		}
		return false;
	}

    public static void changeLayerRecursively(Transform targetTrans, int layer)
    {
        // Same effect as SetLayerRecursively, but it takes a Transform and a raw int layer and
        // walks the children by index.
        targetTrans.gameObject.layer = layer;

        for (int i = 0; i < targetTrans.childCount; ++i)
        {
            Transform child = targetTrans.GetChild(i);
            child.gameObject.layer = layer;
            changeLayerRecursively(child, layer);
        }
    }

    /// <summary>
    /// Returns true when a popup was shown here and the caller must not open the gacha; false means
    /// it may proceed.
    /// </summary>
    public static bool CheckGachaComplete()
    {
        bool checkFlag = true;
        TutorialService tutorialService = EvbeDor.Service.Get<TutorialService>();
        // After the full tutorial only the network matters: with no network the offline popup is
        // shown and true is returned at once.
        if (EvbeDor.Service.Get<TutorialService>().TutorialComplete)
        {
            checkFlag = false;
            if (EvbeDor.EvbeDorUtilities.IsNetworkNotAvailable())
            {
                EvbeDor.Service.Get<PopupService>().ShowNetworkUnAvailable();
                return true;
            }
        }
        else if (!EvbeDor.Service.Get<TutorialService>().HasCompleteGachaTutorial())
        {
            // Before the tutorial is complete, the gacha is allowed only if its tutorial step can
            // start now; otherwise checkFlag stays true.
            if (EvbeDor.Service.Get<TutorialService>().CanStartGachaTutorial())
            {
                checkFlag = false;
            }
        }
        else
        {
            checkFlag = false;
        }

        // The no-entry popup appears only when the tutorial is not complete, the gacha tutorial is
        // neither done nor startable, and TutorialStarted is false.
        if (!tutorialService.TutorialStarted && checkFlag)
        {
            EvbeDor.Service.Get<PopupService>().ShowGeneralPopup(Text.Get(""), Text.Get("POPUP_TUTORIAL_GACHA_NO_ENTRY"), ErrorType.OtherErrors, Text.Get("BUTTON_OK"),
            new GalnovoAction(
            (object[] action) =>
            {
                EvbeDor.Service.Get<PopupService>().CloseTopestPopup(false);
            }), "",
            null, false, false);
            return true;
        }
        else
        {
            return false;
        }
    }

    public static bool CheckTutorialComplete()
    {
        TutorialService tutorialService = EvbeDor.Service.Get<TutorialService>();
        // Shows the content-lock popup and returns true only when the tutorial has neither started
        // nor completed.
        if (!tutorialService.TutorialStarted && !EvbeDor.Service.Get<TutorialService>().TutorialComplete)
        {
            EvbeDor.Service.Get<PopupService>().ShowGeneralPopup(Text.Get("CONTENT_LOCK_TITLE"), Text.Get("CONTENT_LOCK_MESSAGE"), ErrorType.OtherErrors, Text.Get("CONTENT_LOCK_BUTTON"),
            new GalnovoAction(
            (object[] action) =>
            {
                EvbeDor.Service.Get<PopupService>().CloseTopestPopup(false);
            }), "",
            null, false, false);
            return true;
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// Runs the pre-battle checks in the order energy, unit inventory, team cost, and stops at the
    /// first failure, returning true after showing the shop or a popup. False means the battle may
    /// start.
    /// </summary>
    public static bool BattleReqCheck(int energy_req, out bool m_launchShop)
    {
        m_launchShop = false;
        GamePlayer player = GetGamePlayer();
        if (player.GetEnergy() < energy_req)
        {
            EvbeDor.Service.Get<ShopService>().OnShopButtonEnergy(Text.Get("QUEST_INSUFFICIENT_ENERGY"));
            m_launchShop = true;
            return true;
        }
        // Inventory fails only when the unit count exceeds the cap; being exactly at the cap
        // passes.
        if (player.units.Count > player.GetTotalUnitInventoryCapacityCap())
        {
            EvbeDor.Service.Get<ShopService>().ShopButtonIncreaseUnitInventoryCapacity(Text.Get("QUEST_INSUFFICIENT_UNIT_INVENTORY"));
            m_launchShop = true;
            return true;
        }
        // Team cost fails when the selected formation costs more than team_capacity_cap. This is
        // the only failure that shows a plain popup, so m_launchShop stays false here.
        if (player.team_capacity_cap < player.GetSelectedFormationCost())
        {
            EvbeDor.Service.Get<PopupService>().ShowGeneralPopup(Text.Get("QUEST_INSUFFICIENT_TEAMCOST_TITLE"), Text.Get("QUEST_INSUFFICIENT_TEAMCOST"), ErrorType.OtherErrors, Text.Get("BUTTON_OK"),
            new GalnovoAction(
            (object[] action) =>
            {
                EvbeDor.Service.Get<PopupService>().CloseTopestPopup(false);
            }), "",
            null, false, false);
            return true;
        }
        return false;
    }
}
