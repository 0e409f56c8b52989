/*
 * Static helpers that game screens call for unit detail popups, HUD visibility, combo damage, text
 * and number formatting, thumbnails, layer and effect toggling, asset unloading, and entry checks
 * before battles, gacha and events. Every method reaches shared game objects through Service.Get
 * or GameLoader.Instance instead of holding references, so they work only once those services and
 * the loader exist. The check methods share one convention: they return true when they blocked the
 * action, usually after showing a popup, and false when the caller may go on. The only state kept
 * here is the isErrorShowing flag, which HandleErrorMessage sets and its error popups' OK
 * callbacks clear.
 */
using EvbeDor;
using EvbeDor.Analytics;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityExtensions;

public class GameUtility
{
	static GameUtility()
	{
	}

	/// <summary>
	/// Forwards to HUDService; the unit detail launchers below use it to show the top bar and hide
	/// the bottom bar around a detail popup.
	/// </summary>
	public static void OpenHUD(bool bOpen, HUDService.HUDType type = HUDService.HUDType.Both)
	{
		HUDService hudSrvc = Service.Get<HUDService>();
		hudSrvc.OpenHUD(bOpen, type);
	}

	/// <summary>
	/// Shows details for a unit given only its type id, by building a throwaway Unit with ID 0 and
	/// is_locked true instead of looking one up in the inventory.
	/// </summary>
	public static void LaunchUnitDetailDisplay(uint unit_id, int level, GalnovoAction callback = null, bool _openHUDAfterExtraAction = false, bool showlock = true)
	{
		Unit unit = new Unit()
		{
			ID = 0,
			unit_id = unit_id,
			is_locked = true
		};
		// Levels of 1 or below keep the new unit's starting XP; higher levels add the XP that
		// GetLevelXP reports for level - 1, so level 5 adds GetLevelXP(4).
		if (level > 1)
		{
			unit.AddXP((int)unit.GetLevelXP(level - 1));
		}
		PopupService popupService = Service.Get<PopupService>();
		popupService.ShowUnitDetail(unit, callback, _openHUDAfterExtraAction, showlock);
		// After the popup opens, the top bar is shown and the bottom bar hidden; all three
		// launchers repeat this pair.
		OpenHUD(true, HUDService.HUDType.Top);
		OpenHUD(false, HUDService.HUDType.Bottom);
	}

	/// <summary>
	/// Overload for an existing unit; a null unit returns before any popup or HUD change.
	/// </summary>
	public static void LaunchUnitDetailDisplay(Unit unit, GalnovoAction callback = null, bool _openHUDAfterExtraAction = false, bool showlock = true)
	{
		if (unit == null)
		{
			return;
		}
		// The popup receives a new Unit built from the argument, not the argument itself.
		Unit unitCopy = new Unit(unit);
		PopupService popupService = Service.Get<PopupService>();
		popupService.ShowUnitDetail(unitCopy, callback, _openHUDAfterExtraAction, showlock);
		OpenHUD(true, HUDService.HUDType.Top);
		OpenHUD(false, HUDService.HUDType.Bottom);
	}

	/// <summary>
	/// Opens the swipeable detail view, which takes no unit here, with the same HUD split as the
	/// other launchers.
	/// </summary>
	public static void LaunchUnitDetailDisplaySwipe(GalnovoAction callback = null, bool _openHUDAfterExtraAction = false)
	{
		PopupService popupService = Service.Get<PopupService>();
		popupService.ShowUnitDetailSwipe(callback, _openHUDAfterExtraAction);
		OpenHUD(true, HUDService.HUDType.Top);
		OpenHUD(false, HUDService.HUDType.Bottom);
	}

	/// <summary>
	/// Returns per-hit damage for a single-hit combo: a base picked by combo position plus a
	/// piecewise-linear bonus for level.
	/// </summary>
	public static int CalculateSingleHitDemage(int comboHitNumber, int level)
	{
		// Bonus per level gained inside each band; deltas[j] applies to the levels above
		// list[j-1], and deltas[0] is never read.
		List<int> deltas = new List<int>(new int[]
		{
			0,
			5,
			10,
			20
		});
		// Base damage by combo hit number: index 0 gives 0 and hit 1 gives 50, falling by 5 per
		// hit; any hit number of 11 or more uses the last entry, 5. A negative hit number throws.
		List<int> values = new List<int>(new int[]
		{
			0,
			50,
			45,
			40,
			35,
			30,
			25,
			20,
			15,
			10,
			5
		});
		// Band edges in levels. The search loop starts at Count - 2, so 13 is never compared and
		// levels above 13 keep earning the last band's delta.
		List<int> levelEdges = new List<int>(new int[]
		{
			1,
			8,
			10,
			13
		});
		int damage = (comboHitNumber >= values.Count) ? values[values.Count - 1] : values[comboHitNumber];
		int bandCount = 0;
		// Finds the highest edge the level is strictly above and stores its index + 1 as the band
		// count; level 1 or lower leaves bandCount at 0, so only the base counts. Level 12 stops at i =
		// 2 (12 > 10), giving bandCount = 3.
		for (int i = levelEdges.Count - 2; i >= 0; i--)
		{
			if (level > levelEdges[i])
			{
				bandCount = i + 1;
				break;
			}
		}
		if (bandCount > 0)
		{
			int bandTop = level;
			int bandBonus = 0;
			// Walks from the top band down, adding the levels in each band times that band's
			// delta. For level 12: (12-10)*20 = 40, (10-8)*10 = 20, (8-1)*5 = 35, total 95; combo
			// 2 has base 45, so the result is 140.
			for (int j = bandCount; j > 0; j--)
			{
				int levelsInBand = bandTop - levelEdges[j - 1];
				bandBonus += levelsInBand * deltas[j];
				bandTop = levelEdges[j - 1];
			}
			damage += bandBonus;
		}
		D.Log("CalculateSingleHitDemage Result  " + damage);
		return damage;
	}

	/// <summary>
	/// Same band walk as CalculateSingleHitDemage with smaller tables. Combo 2 at level 12 gives
	/// base 27 plus (12-10)*9 + (10-8)*6 + (8-1)*3 = 18 + 12 + 21 = 51, so 78.
	/// </summary>
	public static int CalculateMultiHitDemage(int comboHitNumber, int level)
	{
		List<int> deltas = new List<int>(new int[]
		{
			0,
			3,
			6,
			9
		});
		// Base by hit number: 30 for hit 1, falling by 3 per hit to 3, which also covers every hit
		// number of 11 or more.
		List<int> values = new List<int>(new int[]
		{
			0,
			30,
			27,
			24,
			21,
			18,
			15,
			12,
			9,
			6,
			3
		});
		List<int> levelEdges = new List<int>(new int[]
		{
			1,
			8,
			10,
			13
		});
		int damage = (comboHitNumber >= values.Count) ? values[values.Count - 1] : values[comboHitNumber];
		int bandCount = 0;
		for (int i = levelEdges.Count - 2; i >= 0; i--)
		{
			if (level > levelEdges[i])
			{
				bandCount = i + 1;
				break;
			}
		}
		if (bandCount > 0)
		{
			int bandTop = level;
			int bandBonus = 0;
			for (int j = bandCount; j > 0; j--)
			{
				int levelsInBand = bandTop - levelEdges[j - 1];
				bandBonus += levelsInBand * deltas[j];
				bandTop = levelEdges[j - 1];
			}
			damage += bandBonus;
		}
		D.Log("CalculateMultiHitDemage Result  " + damage);
		return damage;
	}

	/// <summary>
	/// Left-pads the id with zeros to four characters, the same form as the "D4" names used for
	/// thumbnails: 42 becomes "0042", and ids of five or more digits come back unchanged.
	/// </summary>
	public static string formatPrefabName(uint unitId)
	{
		string prefabName = unitId.ToString();
		int padCount = 4 - prefabName.Length;
		for (int i = 0; i < padCount; i++)
		{
			prefabName = prefabName.Insert(0, "0");
		}
		return prefabName;
	}

	/// <summary>
	/// String overload with the same padding: "7" becomes "0007", and names of four or more
	/// characters pass through. A null name throws on the Length read.
	/// </summary>
	public static string formatPrefabName(string prefabName)
	{
		int padCount = 4 - prefabName.Length;
		for (int i = 0; i < padCount; i++)
		{
			prefabName = prefabName.Insert(0, "0");
		}
		return prefabName;
	}

	/// <summary>
	/// Projects a screen point through NGUI's current event camera onto the plane z = 0 and returns
	/// the hit point.
	/// </summary>
	public static Vector3 calculateTouchPositionFromScreenPoint(Vector2 screenPoint)
	{
		Ray ray = UICamera.currentCamera.ScreenPointToRay(screenPoint);
		float distance = 0f;
		Plane plane = new Plane(Vector3.back, Vector3.zero);
		Vector3 result = Vector3.zero;
		// Raycast fails when the ray runs parallel to the plane or points away from it; the result
		// then stays Vector3.zero, which callers cannot tell apart from a real hit at the origin.
		if (plane.Raycast(ray, out distance))
		{
			result = ray.GetPoint(distance);
		}
		return result;
	}

	/// <summary>
	/// Uses the unit's own thumbnail. When the unit is null or has none, it logs a warning and
	/// loads the btn_add texture from Resources as a fallback.
	/// </summary>
	public static Texture GetIconThumbnailTextureForUnit(Unit unit)
	{
		Texture texture = null;
		if (unit != null)
		{
			texture = unit.GetIconThumbnailTexture();
		}
		if (texture == null)
		{
			if (unit == null)
			{
				D.Warn("[GetIconThumbnailTextureForUnit] Unit is null");
			}
			else
			{
				D.Warn("[GetIconThumbnailTextureForUnit] No thumbnail for unitID " + unit.unit_id);
			}
			texture = Resources.Load<Texture>("Textures/UnitThumbNails/btn_add");
		}
		return texture;
	}

	/// <summary>
	/// Loads by path with the id zero-padded to four digits ("D4": 12 becomes "0012"), and falls
	/// back to btn_add like the Unit overload.
	/// </summary>
	public static Texture GetIconThumbnailTextureForUnitID(uint unit_id)
	{
		Texture texture = Resources.Load<Texture>("Textures/UnitThumbNails/" + unit_id.ToString("D4"));
		if (texture == null)
		{
			D.Warn("[GetIconThumbnailTextureForUnit] No thumbnail for unitID " + unit_id);
			texture = Resources.Load<Texture>("Textures/UnitThumbNails/btn_add");
		}
		return texture;
	}

	/// <summary>
	/// Comparison for sorting by element. Ranks run from red 1 to yellow 5, and a higher rank sorts
	/// first, so a sort with this comparison orders yellow, purple, green, blue, red. Elements
	/// missing from the table compare equal to everything. The table is rebuilt on each call.
	/// </summary>
	public static int CompareUnitElement(MUnit.enumUnitElement a, MUnit.enumUnitElement b)
	{
		Dictionary<MUnit.enumUnitElement, int> elementRanks = new Dictionary<MUnit.enumUnitElement, int>();
		elementRanks.Add(MUnit.enumUnitElement.eRED, 1);
		elementRanks.Add(MUnit.enumUnitElement.eBLUE, 2);
		elementRanks.Add(MUnit.enumUnitElement.eGREEN, 3);
		elementRanks.Add(MUnit.enumUnitElement.ePURPLE, 4);
		elementRanks.Add(MUnit.enumUnitElement.eYELLOW, 5);
		if (!elementRanks.ContainsKey(a) || !elementRanks.ContainsKey(b))
		{
			return 0;
		}
		if (elementRanks[a] == elementRanks[b])
		{
			return 0;
		}
		// A larger rank for a returns -1, so a sorts before b; eYELLOW (5) against eRED (1) gives
		// -1.
		if (elementRanks[a] > elementRanks[b])
		{
			return -1;
		}
		if (elementRanks[a] < elementRanks[b])
		{
			return 1;
		}
		return 0;
	}

	/// <summary>
	/// Maps a skill's target effect to the tile type it acts on. Pink maps to kHealing and
	/// EncryptStasis to kAllBlockers; AllElements and any unlisted value both give kEmpty.
	/// </summary>
	public static Tile.TileType ConvertTargetEffectTypeToTileType(SkillManager.TargetEffectType targetEffectType)
	{
		Tile.TileType result = Tile.TileType.kEmpty;
		switch (targetEffectType)
		{
		case SkillManager.TargetEffectType.enumTargetEffectTypeBlue:
		{
			result = Tile.TileType.kBlue;
			break;
		}
		case SkillManager.TargetEffectType.enumTargetEffectTypeGreen:
		{
			result = Tile.TileType.kGreen;
			break;
		}
		case SkillManager.TargetEffectType.enumTargetEffectTypePink:
		{
			result = Tile.TileType.kHealing;
			break;
		}
		case SkillManager.TargetEffectType.enumTargetEffectTypePurple:
		{
			result = Tile.TileType.kPurple;
			break;
		}
		case SkillManager.TargetEffectType.enumTargetEffectTypeRed:
		{
			result = Tile.TileType.kRed;
			break;
		}
		case SkillManager.TargetEffectType.enumTargetEffectTypeYellow:
		{
			result = Tile.TileType.kYellow;
			break;
		}
		case SkillManager.TargetEffectType.enumTargetEffectTypeAllElements:
		{
			result = Tile.TileType.kEmpty;
			break;
		}
		case SkillManager.TargetEffectType.enumTargetEffectTypeEncrypt:
		{
			result = Tile.TileType.kEncrypt;
			break;
		}
		case SkillManager.TargetEffectType.enumTargetEffectTypeStasis:
		{
			result = Tile.TileType.kStasis;
			break;
		}
		case SkillManager.TargetEffectType.enumTargetEffectTypeEncryptStasis:
		{
			result = Tile.TileType.kAllBlockers;
			break;
		}
		}
		return result;
	}

	/// <summary>
	/// Sets the layer on obj and then, through recursion, on every descendant, depth first, casting
	/// the enum to the int Unity stores.
	/// </summary>
	public static void SetLayerRecursively(GameObject obj, BH6Constants.GameLayer layer)
	{
		obj.layer = (int)layer;
		foreach (Transform transform in obj.transform)
		{
			GameUtility.SetLayerRecursively(transform.gameObject, layer);
		}
	}

	public static void DisableAllFx(GameObject _object)
	{
	}

	public static void OnEnableAllFx(GameObject _object)
	{
	}

	/// <summary>
	/// Appends every descendant of prefab whose tag equals tag, in depth-first pre-order; prefab
	/// itself is not tested. The container is not cleared, so repeated calls add duplicates.
	/// </summary>
	public static void AddTaggedChildRecursively(List<GameObject> container, GameObject prefab, string tag)
	{
		foreach (Transform transform in prefab.transform)
		{
			if (transform.tag == tag)
			{
				container.Add(transform.gameObject);
			}
			// Recursion runs for every child whether or not it matched, so tagged objects nested
			// under untagged ones are still found.
			GameUtility.AddTaggedChildRecursively(container, transform.gameObject, tag);
		}
	}

	/// <summary>
	/// Sets the active state on every tagged descendant of prefab and leaves prefab itself as it
	/// is.
	/// </summary>
	public static void SetFX(bool value, GameObject prefab, string tag)
	{
		List<GameObject> taggedChildren = new List<GameObject>();
		GameUtility.AddTaggedChildRecursively(taggedChildren, prefab, tag);
		foreach (GameObject gameObject in taggedChildren)
		{
			gameObject.SetActive(value);
		}
	}

	/// <summary>
	/// Reads the UI_AnchorPoint text asset as rows of cells and builds a map from unit id to anchor
	/// position and scale.
	/// </summary>
	public static Dictionary<uint, CustomAnchorPoint> LoadAnchorPointFromDisk()
	{
		Dictionary<uint, CustomAnchorPoint> anchorPoints = new Dictionary<uint, CustomAnchorPoint>();
		// If the loaded asset is missing or is not a TextAsset, the as cast yields null and the
		// next line throws.
		TextAsset textAsset = Service.Get<AssetService>().LoadFromResource("Textures/UnitUIFrame/", "UI_AnchorPoint") as TextAsset;
		List<List<string>> rows = textAsset.text.Parse();
		// Row 0 is skipped as a header. The columns are id, x, y, scaleX, scaleY; a short row or
		// an unparsable cell throws, and float.Parse uses the current culture's decimal separator.
		for (int i = 1; i < rows.Count; i++)
		{
			uint key = uint.Parse(rows[i][0].Trim());
			CustomAnchorPoint customAnchorPoint = default(CustomAnchorPoint);
			customAnchorPoint.x = float.Parse(rows[i][1].Trim());
			customAnchorPoint.y = float.Parse(rows[i][2].Trim());
			customAnchorPoint.scaleX = float.Parse(rows[i][3].Trim());
			customAnchorPoint.scaleY = float.Parse(rows[i][4].Trim());
			// When ids repeat, the first row wins and later ones are only logged.
			if (anchorPoints.ContainsKey(key))
			{
				D.Warn("Similar Key Detected. Ensure CSV does not contain duplicate keys");
			}
			else
			{
				anchorPoints.Add(key, customAnchorPoint);
			}
		}
		return anchorPoints;
	}

	/// <summary>
	/// Casts the loader's player to GamePlayer, so a different runtime type throws
	/// InvalidCastException; GetMetaManager does the same for the metadata manager.
	/// </summary>
	public static GamePlayer GetGamePlayer()
	{
		return (GamePlayer)GameLoader.Instance.GameStateManager.GamePlayer;
	}

	public static GameMetaManager GetMetaManager()
	{
		return (GameMetaManager)GameLoader.Instance.MetaDataManager;
	}

	public static GameStateManager GetGameStateManager()
	{
		return GameLoader.Instance.GameStateManager;
	}

	public static uint GetUniqueID()
	{
		return GameUtility.GetGamePlayer().GetUniqueID;
	}

	public static double GetCurrentServerTimeDiff()
	{
		return GameUtility.GetGamePlayer().server_time_difference;
	}

	/// <summary>
	/// Turns a timestamp into one count of its largest unit of elapsed time, such as "3 DAYS", with
	/// the unit word localized through Text.Get. Division truncates, so 90000 seconds reads as 1
	/// DAY and 1300000 as 2 WEEKS.
	/// </summary>
	public static string ConvertLongToDateText(long time, bool login_time = true)
	{
		long elapsed = EvbeDorUtilities.CurrentTimeStamp() - time;
		// For login times, a timestamp in the future clamps to 0 and gives "0 SEC". Otherwise the
		// absolute gap is used, so times the same distance ahead and behind read the same.
		if (login_time)
		{
			elapsed = (elapsed >= 0L) ? elapsed : 0L;
		}
		else
		{
			elapsed = Math.Abs(elapsed);
		}
		string result;
		// Thresholds are in seconds: 31536000 is 365 days and 2628000 is a twelfth of that,
		// followed by 604800, 86400, 3600 and 60 for weeks, days, hours and minutes.
		if (elapsed / BH6Constants.YEAR_IN_SECONDS > 0L)
		{
			// Each unit uses its singular key for a count of exactly 1 and its plural key above
			// that.
			if (elapsed / BH6Constants.YEAR_IN_SECONDS <= 1L)
			{
				result = elapsed / BH6Constants.YEAR_IN_SECONDS + " " + Text.Get("YEAR", TextSubjectVerbAgreement.SINGULAR);
			}
			else
			{
				result = elapsed / BH6Constants.YEAR_IN_SECONDS + " " + Text.Get("YEARS", TextSubjectVerbAgreement.SINGULAR);
			}
		}
		else if (elapsed / BH6Constants.MONTH_IN_SECONDS > 0L)
		{
			if (elapsed / BH6Constants.MONTH_IN_SECONDS <= 1L)
			{
				result = elapsed / BH6Constants.MONTH_IN_SECONDS + " " + Text.Get("MONTH", TextSubjectVerbAgreement.SINGULAR);
			}
			else
			{
				result = elapsed / BH6Constants.MONTH_IN_SECONDS + " " + Text.Get("MONTHS", TextSubjectVerbAgreement.SINGULAR);
			}
		}
		else if (elapsed / BH6Constants.WEEK_IN_SECONDS > 0L)
		{
			if (elapsed / BH6Constants.WEEK_IN_SECONDS <= 1L)
			{
				result = elapsed / BH6Constants.WEEK_IN_SECONDS + " " + Text.Get("WEEK", TextSubjectVerbAgreement.SINGULAR);
			}
			else
			{
				result = elapsed / BH6Constants.WEEK_IN_SECONDS + " " + Text.Get("WEEKS", TextSubjectVerbAgreement.SINGULAR);
			}
		}
		else if (elapsed / BH6Constants.DAY_IN_SECONDS > 0L)
		{
			if (elapsed / BH6Constants.DAY_IN_SECONDS <= 1L)
			{
				result = elapsed / BH6Constants.DAY_IN_SECONDS + " " + Text.Get("DAY", TextSubjectVerbAgreement.SINGULAR);
			}
			else
			{
				result = elapsed / BH6Constants.DAY_IN_SECONDS + " " + Text.Get("DAYS", TextSubjectVerbAgreement.SINGULAR);
			}
		}
		else if (elapsed / BH6Constants.HOUR_IN_SECONDS > 0L)
		{
			if (elapsed / BH6Constants.HOUR_IN_SECONDS <= 1L)
			{
				result = elapsed / BH6Constants.HOUR_IN_SECONDS + " " + Text.Get("HOUR", TextSubjectVerbAgreement.SINGULAR);
			}
			else
			{
				result = elapsed / BH6Constants.HOUR_IN_SECONDS + " " + Text.Get("HOURS", TextSubjectVerbAgreement.SINGULAR);
			}
		}
		else if (elapsed / BH6Constants.MINUTE_IN_SECONDS > 0L)
		{
			if (elapsed / BH6Constants.MINUTE_IN_SECONDS > 1L)
			{
				result = elapsed / BH6Constants.MINUTE_IN_SECONDS + " " + Text.Get("MINS", TextSubjectVerbAgreement.SINGULAR);
			}
			else
			{
				result = elapsed / BH6Constants.MINUTE_IN_SECONDS + " " + Text.Get("MIN", TextSubjectVerbAgreement.SINGULAR);
			}
		}
		else if (elapsed <= 1L)
		{
			result = elapsed + " " + Text.Get("SEC", TextSubjectVerbAgreement.SINGULAR);
		}
		else
		{
			result = elapsed + " " + Text.Get("SECS", TextSubjectVerbAgreement.SINGULAR);
		}
		return result;
	}

	/// <summary>
	/// Frees cached unit prefabs except those in the player's formations and, while battleData
	/// exists, the ally leader's unit. Nothing happens when UnitAssetService is not registered.
	/// </summary>
	public static void UnloadOtherPrefabs()
	{
		UnitAssetService unitAssetService = Service.Get<UnitAssetService>();
		if (unitAssetService != null)
		{
			List<uint> keepIds = GameUtility.LoadSquadOnlyList();
			foreach (uint unitId in keepIds)
			{
				D.Log("dont remove " + unitId.ToString());
			}
			// Outside a battle the ally leader is not added to the keep list, so that unit's
			// prefab is cleared like any other unlisted one.
			if (GameUtility.GetGamePlayer() != null && GameUtility.GetGamePlayer().battleData != null)
			{
				SocialPlayer ally = GameUtility.GetGamePlayer().battleData.ally;
				if (ally != null && ally.leader != null)
				{
					keepIds.Add(ally.leader.unit_id);
				}
			}
			List<uint> assetKeys = unitAssetService.getAssetKeys();
			foreach (uint assetKey in assetKeys)
			{
				// Only the PREFAB asset type is cleared for each unlisted unit id; other asset
				// types stay cached.
				if (!keepIds.Contains(assetKey))
				{
					unitAssetService.Clear(assetKey, UnitBundleLoader.UNIT_ASSET_TYPE.PREFAB);
				}
			}
		}
	}

	/// <summary>
	/// Lists the unit ids to keep loaded: every unit of the selected formation plus the first unit
	/// of each other non-empty formation, without duplicates.
	/// </summary>
	public static List<uint> LoadSquadOnlyList()
	{
		List<uint> squadUnitIds = new List<uint>();
		GamePlayer gamePlayer = GameUtility.GetGamePlayer();
		List<Unit> selectedFormation = gamePlayer.GetSelectedFormation();
		if (selectedFormation != null && selectedFormation.Count > 0)
		{
			foreach (Unit unit in selectedFormation)
			{
				if (unit != null && !squadUnitIds.Contains(unit.unit_id))
				{
					squadUnitIds.Add(unit.unit_id);
				}
			}
		}
		List<List<int>> formations = gamePlayer.formations;
		if (formations != null)
		{
			for (int i = 0; i < formations.Count; i++)
			{
				// The selected formation was already added in full above, so it is skipped by
				// index.
				if (i != gamePlayer.curr_formation_id)
				{
					if (formations[i].Count > 0)
					{
						List<Unit> activeFormation = gamePlayer.GetActiveFormation(i);
						// A null formation ends the whole scan, so formations after it add no ids.
						if (activeFormation == null)
						{
							break;
						}
						if (!squadUnitIds.Contains(activeFormation[0].unit_id))
						{
							squadUnitIds.Add(activeFormation[0].unit_id);
						}
					}
				}
			}
		}
		return squadUnitIds;
	}

	/// <summary>
	/// Shortens a count to M or K with up to decimalPlaces fractional digits; values under 1000
	/// come back as plain digits.
	/// </summary>
	public static string ShortenNumberString(int value, int decimalPlaces)
	{
		string format = string.Empty;
		// Builds a format such as "{0:0.##}" for decimalPlaces 2. The '#' digits drop trailing
		// zeros, so 1500000 gives "1.5M", not "1.50M".
		if (decimalPlaces != 0)
		{
			format = "{0:0.";
			for (int i = 0; i < decimalPlaces; i++)
			{
				format += "#";
			}
			format += "}";
		}
		// Negative values never pass the floor checks and come back unchanged, so -5000 gives
		// "-5000".
		float millions = (float)value / 1000000f;
		if (Mathf.FloorToInt(millions) > 0)
		{
			// With zero decimal places the value is floored, while the format path rounds: 1999999
			// gives "1M" with 0 places but "2M" with 1.
			if (decimalPlaces == 0)
			{
				int wholeMillions = Mathf.FloorToInt(millions);
				return wholeMillions.ToString() + "M";
			}
			format += "M";
			return string.Format(format, millions);
		}
		else
		{
			float thousands = (float)value / 1000f;
			if (Mathf.FloorToInt(thousands) > 0)
			{
				if (decimalPlaces == 0)
				{
					return Mathf.FloorToInt(thousands).ToString() + "K";
				}
				format += "K";
				return string.Format(format, thousands);
			}
			else
			{
				return value.ToString();
			}
		}
	}

	/// <summary>
	/// Cuts the string to lengthToDisplay characters and appends "...", so the result is three
	/// characters longer than the limit: "abcdef" with 3 gives "abc...". A negative length throws
	/// from Substring.
	/// </summary>
	public static string TruncateString(string originalString, int lengthToDisplay)
	{
		if (originalString.Length <= lengthToDisplay)
		{
			return originalString;
		}
		string truncated = originalString.Substring(0, lengthToDisplay);
		truncated += "...";
		return truncated;
	}

	/// <summary>
	/// The doubled backslash keeps these keys as literal text: a backslash, a u and four hex
	/// digits. Only that escape text is replaced, and the actual characters are left alone.
	/// </summary>
	public static string CleanText(string originalText)
	{
		Dictionary<string, string> replacements = new Dictionary<string, string>();
		replacements.Add("\\u2013", "-");
		replacements.Add("\\u00a0", " ");
		string cleaned = originalText;
		foreach (KeyValuePair<string, string> keyValuePair in replacements)
		{
			cleaned = cleaned.Replace(keyValuePair.Key, keyValuePair.Value);
		}
		return cleaned;
	}

	/// <summary>
	/// Compares height over width against the midpoint of 1.3333 and 1.7778, about 1.556. A 1080 by
	/// 2340 screen gives 2.17 and counts as wide, while 768 by 1024 gives 1.33 and does not. Any
	/// landscape size gives a ratio below 1 and returns false.
	/// </summary>
	public static bool isWideScreen()
	{
		float width = (float)Screen.width;
		float height = (float)Screen.height;
		float aspect = height / width;
		float fourByThree = 1.33333337f;
		float sixteenByNine = 1.77777779f;
		return aspect > (fourByThree + sixteenByNine) / 2f;
	}

	/// <summary>
	/// On wide screens a boss is scaled by its measured height. Everything else, including bosses
	/// on narrower screens, is reset to scale 1.
	/// </summary>
	public static void setBossScale(GameObject boss, bool isBoss)
	{
		if (boss == null)
		{
			return;
		}
		if (isBoss && GameUtility.isWideScreen())
		{
			// Measures the boss's widget bounds relative to its own transform and doubles the
			// half-height extent to get the full height.
			Bounds bounds = NGUIMath.CalculateRelativeWidgetBounds(boss.transform, boss.transform, true);
			float bossHeight = bounds.extents.y * 2f;
			// Lerps between (MIN_BOSS_HEIGHT, max scale) and (MAX_BOSS_HEIGHT, min scale) and
			// keeps only y. This gives a linear height-to-scale map in which taller bosses shrink
			// more. Vector3.Lerp clamps t to 0..1, so heights outside the range take the end
			// scales.
			Vector3 heightToScale = Vector3.Lerp(new Vector3(BH6Constants.MIN_BOSS_HEIGHT, BH6Constants.WIDE_SCREEN_BOSS_MAX_SCALE, 0f), new Vector3(BH6Constants.MAX_BOSS_HEIGHT, BH6Constants.WIDE_SCREEN_BOSS_MIN_SCALE, 0f), (bossHeight - BH6Constants.MIN_BOSS_HEIGHT) / (BH6Constants.MAX_BOSS_HEIGHT - BH6Constants.MIN_BOSS_HEIGHT));
			float scale = heightToScale.y;
			// Scales x and y equally and leaves z at 1.
			boss.transform.localScale = new Vector3(scale, scale, 1f);
		}
		else
		{
			boss.transform.localScale = Vector3.one;
		}
	}

	/// <summary>
	/// Shows at most one connection or maintenance popup at a time, guarded by isErrorShowing.
	/// Returns true when the code was handled here, either by a new popup or by a logged duplicate,
	/// and false when the caller should deal with it.
	/// </summary>
	public static bool HandleErrorMessage(StatusCode code)
	{
		if (GameUtility.isErrorShowing)
		{
			// While a popup is open, the three handled codes are only logged, so repeated failures
			// do not stack popups.
			if (code != StatusCode.UNKNOWN && code != StatusCode.UNKNOW_ERROR && code != StatusCode.MAINTANCE_MODE)
			{
				return false;
			}
			D.Error("Error Message: " + code);
			return true;
		}
		else
		{
			GameUtility.isErrorShowing = code == StatusCode.UNKNOWN || code == StatusCode.UNKNOW_ERROR || code == StatusCode.MAINTANCE_MODE;
			if (code == StatusCode.UNKNOWN || code == StatusCode.UNKNOW_ERROR)
			{
				PopupService popupService = Service.Get<PopupService>();
				string okText = Text.Get("BUTTON_OK", TextSubjectVerbAgreement.SINGULAR);
				string title = Text.Get("ERRORMSG_CONNECTIONTITLE_01", TextSubjectVerbAgreement.SINGULAR);
				string message = Text.Get("ERRORMSG_CONNECTIONBODY_01", TextSubjectVerbAgreement.SINGULAR);
				ErrorType type = ErrorType.OtherErrors;
				// Closing the popup clears the flag, the only way back to showing a new error
				// popup.
				popupService.ShowGeneralPopup(title, message, type, okText, new GalnovoAction(delegate(object[] action)
				{
					GameUtility.isErrorShowing = false;
				}), string.Empty, null, true, true);
				return true;
			}
			if (code == StatusCode.MAINTANCE_MODE)
			{
				PopupService popupService2 = Service.Get<PopupService>();
				string okText2 = Text.Get("BUTTON_OK", TextSubjectVerbAgreement.SINGULAR);
				string title2 = Text.Get("SERVER_ERROR_TITLE", TextSubjectVerbAgreement.SINGULAR);
				string message2 = Text.Get("SERVER_MAINTENANCE_MSG", TextSubjectVerbAgreement.SINGULAR);
				ErrorType type2 = ErrorType.OtherErrors;
				popupService2.ShowGeneralPopup(title2, message2, type2, okText2, new GalnovoAction(delegate(object[] action)
				{
					GameUtility.isErrorShowing = false;
				}), string.Empty, null, true, true);
				return true;
			}
			return false;
		}
	}

	/// <summary>
	/// Returns true when ResourceService reports any missing resources for the full package; a
	/// missing service, package or result list gives false.
	/// </summary>
	public static bool HasMissingResource()
	{
		ResourceService resourceService = Service.Get<ResourceService>();
		if (resourceService != null)
		{
			List<MBaseObject> fullPackage = resourceService.GetFullPackage();
			if (fullPackage != null)
			{
				List<Dictionary<string, object>> missingResources = resourceService.GetMissingResources(fullPackage);
				if (missingResources != null && missingResources.Count > 0)
				{
					return true;
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Same check as HasMissingResource, optionally followed by a download prompt. The return value
	/// reports missing content whether or not the prompt was shown, so passing false makes it a
	/// silent check, as BattleReqCheck uses it.
	/// </summary>
	public static bool CheckForDLC(bool promptForDownload = true)
	{
		ResourceService resourceService = Service.Get<ResourceService>();
		if (resourceService != null)
		{
			List<MBaseObject> fullPackage = resourceService.GetFullPackage();
			if (fullPackage != null)
			{
				List<Dictionary<string, object>> missingResources = resourceService.GetMissingResources(fullPackage);
				if (missingResources != null && missingResources.Count > 0)
				{
					if (promptForDownload)
					{
						AnalyticsManager.trackDLCPopup();
						PopupService popupService = Service.Get<PopupService>();
						string data = Text.Get("DLC_BUTTON", TextSubjectVerbAgreement.SINGULAR);
						string title = Text.Get("DLC_TITLE", TextSubjectVerbAgreement.SINGULAR);
						string message = Text.Get("DLC_MESSAGE", TextSubjectVerbAgreement.SINGULAR);
						ErrorType type = ErrorType.OtherErrors;
						GalnovoAction leftButtonCallback = new GalnovoAction(delegate(object[] action)
						{
							// Offline, the confirm button closes the prompt and shows the network
							// notice instead; online, it records the confirmation and enters the
							// start scene.
							if (EvbeDorUtilities.IsNetworkNotAvailable())
							{
								Service.Get<PopupService>().CloseTopestPopup(false);
								Service.Get<PopupService>().ShowNetworkUnAvailable(null);
							}
							else
							{
								AnalyticsManager.trackDLCConfirmDownload();
								Service.Get<SceneService>().EnterStartScene();
							}
						});
						string data3 = "Later";
						popupService.ShowGeneralPopup2(title, message, type, data, leftButtonCallback, data3, new GalnovoAction(delegate(object[] action)
						{
							AnalyticsManager.trackDLCCancelDownload();
							Service.Get<PopupService>().CloseTopestPopup(false);
						}), false);
					}
					return true;
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Sets the layer on the target and all its descendants, walking children by index.
	/// </summary>
	public static void changeLayerRecursively(Transform targetTrans, int layer)
	{
		targetTrans.gameObject.layer = layer;
		for (int i = 0; i < targetTrans.childCount; i++)
		{
			Transform child = targetTrans.GetChild(i);
			child.gameObject.layer = layer;
			GameUtility.changeLayerRecursively(child, layer);
		}
	}

	/// <summary>
	/// Returns true when gacha entry is blocked. blocked starts true and is cleared when the
	/// full tutorial is done, when the gacha tutorial is done, or when that tutorial can start now.
	/// </summary>
	public static bool CheckGachaComplete()
	{
		bool blocked = true;
		TutorialService tutorialService = Service.Get<TutorialService>();
		if (Service.Get<TutorialService>().TutorialComplete)
		{
			blocked = false;
			// Even with the tutorial complete, being offline blocks entry at once with the network
			// popup.
			if (EvbeDorUtilities.IsNetworkNotAvailable())
			{
				Service.Get<PopupService>().ShowNetworkUnAvailable(null);
				return true;
			}
		}
		else if (!Service.Get<TutorialService>().HasCompleteGachaTutorial())
		{
			if (Service.Get<TutorialService>().CanStartGachaTutorial())
			{
				blocked = false;
			}
		}
		else
		{
			blocked = false;
		}
		// While a tutorial is running no popup shows and false is returned, even if blocked is still
		// set, so the running tutorial can open gacha.
		if (!tutorialService.TutorialStarted)
		{
			if (blocked)
			{
				PopupService popupService = Service.Get<PopupService>();
				string data = Text.Get("BUTTON_OK", TextSubjectVerbAgreement.SINGULAR);
				string title = Text.Get(string.Empty, TextSubjectVerbAgreement.SINGULAR);
				string message = Text.Get("POPUP_TUTORIAL_GACHA_NO_ENTRY", TextSubjectVerbAgreement.SINGULAR);
				ErrorType type = ErrorType.OtherErrors;
				popupService.ShowGeneralPopup(title, message, type, data, new GalnovoAction(delegate(object[] action)
				{
					Service.Get<PopupService>().CloseTopestPopup(false);
				}), string.Empty, null, false, false);
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Returns true and shows the content-lock popup only when the tutorial is neither running nor
	/// complete.
	/// </summary>
	public static bool CheckTutorialComplete()
	{
		TutorialService tutorialService = Service.Get<TutorialService>();
		if (!tutorialService.TutorialStarted && !Service.Get<TutorialService>().TutorialComplete)
		{
			PopupService popupService = Service.Get<PopupService>();
			string data = Text.Get("CONTENT_LOCK_BUTTON", TextSubjectVerbAgreement.SINGULAR);
			string title = Text.Get("CONTENT_LOCK_TITLE", TextSubjectVerbAgreement.SINGULAR);
			string message = Text.Get("CONTENT_LOCK_MESSAGE", TextSubjectVerbAgreement.SINGULAR);
			ErrorType type = ErrorType.OtherErrors;
			popupService.ShowGeneralPopup(title, message, type, data, new GalnovoAction(delegate(object[] action)
			{
				Service.Get<PopupService>().CloseTopestPopup(false);
			}), string.Empty, null, false, false);
			return true;
		}
		return false;
	}

	/// <summary>
	/// Runs the pre-battle checks in order and stops at the first failure, returning true when the
	/// battle must not start. m_launchShop tells the caller whether a shop screen was opened.
	/// </summary>
	public static bool BattleReqCheck(int energy_req, out bool m_launchShop)
	{
		m_launchShop = false;
		GamePlayer gamePlayer = GameUtility.GetGamePlayer();
		// Both conditions must hold, so if the cap is too low but stored energy still covers the
		// cost, this check passes. A requirement of 30 with max 25 and energy 10 shows this popup;
		// max 40 with energy 10 falls through to the refill path.
		if (gamePlayer.GetMaxEnergy() < energy_req && gamePlayer.GetEnergy() < energy_req)
		{
			Debug.Log("NOT ENOUGH MAX ENERGY");
			PopupService popupService = Service.Get<PopupService>();
			string data = Text.Get("BUTTON_OK", TextSubjectVerbAgreement.SINGULAR);
			string title = Text.Get("QUEST_INSUFFICIENT_ENERGY", TextSubjectVerbAgreement.SINGULAR);
			string message = Text.Get("QUEST_INSUFFICIENT_ENERY_MESSAGE", TextSubjectVerbAgreement.SINGULAR);
			ErrorType type = ErrorType.OtherErrors;
			popupService.ShowGeneralPopup(title, message, type, data, new GalnovoAction(delegate(object[] action)
			{
				Service.Get<PopupService>().CloseTopestPopup(false);
			}), string.Empty, null, false, false);
			return true;
		}
		if (gamePlayer.GetEnergy() < energy_req)
		{
			MInAppPurchasePackData latestCashBundle = Service.Get<IAPService>().GetLatestCashBundle(CashBundleTriggerType.OUT_OF_ENERGY);
			// A cash bundle is offered only when one exists, no content is missing and the
			// tutorial is done; otherwise the energy shop opens and m_launchShop is set. The
			// bundle path leaves m_launchShop false.
			if (latestCashBundle != null && !GameUtility.CheckForDLC(false) && Service.Get<TutorialService>().TutorialComplete)
			{
				Service.Get<PopupService>().ShowCashBundlePopup(latestCashBundle);
			}
			else
			{
				Service.Get<ShopService>().OnShopButtonEnergy(Text.Get("QUEST_INSUFFICIENT_ENERGY", TextSubjectVerbAgreement.SINGULAR));
				m_launchShop = true;
			}
			return true;
		}
		// The test is strictly greater, so an inventory exactly at capacity passes.
		if (gamePlayer.units.Count > gamePlayer.GetTotalUnitInventoryCapacityCap())
		{
			Service.Get<ShopService>().ShopButtonIncreaseUnitInventoryCapacity(Text.Get("QUEST_INSUFFICIENT_UNIT_INVENTORY", TextSubjectVerbAgreement.SINGULAR));
			m_launchShop = true;
			return true;
		}
		// Fails when the selected formation's cost exceeds the team capacity cap.
		if (gamePlayer.team_capacity_cap < gamePlayer.GetSelectedFormationCost())
		{
			PopupService popupService2 = Service.Get<PopupService>();
			string data3 = Text.Get("BUTTON_OK", TextSubjectVerbAgreement.SINGULAR);
			string title2 = Text.Get("QUEST_INSUFFICIENT_TEAMCOST_TITLE", TextSubjectVerbAgreement.SINGULAR);
			string message2 = Text.Get("QUEST_INSUFFICIENT_TEAMCOST", TextSubjectVerbAgreement.SINGULAR);
			ErrorType type2 = ErrorType.OtherErrors;
			popupService2.ShowGeneralPopup(title2, message2, type2, data3, new GalnovoAction(delegate(object[] action)
			{
				Service.Get<PopupService>().CloseTopestPopup(false);
			}), string.Empty, null, false, false);
			return true;
		}
		return false;
	}

	/// <summary>
	/// Reads bits 1 and 2 of the flags. Both set is tested first, so it is not reported as FREE: 3
	/// or 7 gives PAID_AND_FREE, 2 gives PAID, and 0 or 4 gives DEFAULT.
	/// </summary>
	public static TrackingConstants.RESOURCE_SUB_TYPE ConvertPremiumCurrencySubType(int premiumCurrencySubType)
	{
		if ((premiumCurrencySubType & 3) == 3)
		{
			return TrackingConstants.RESOURCE_SUB_TYPE.PAID_AND_FREE;
		}
		if ((premiumCurrencySubType & 1) == 1)
		{
			return TrackingConstants.RESOURCE_SUB_TYPE.FREE;
		}
		if ((premiumCurrencySubType & 2) == 2)
		{
			return TrackingConstants.RESOURCE_SUB_TYPE.PAID;
		}
		return TrackingConstants.RESOURCE_SUB_TYPE.DEFAULT;
	}

	/// <summary>
	/// Routes an inbox link to its screen. Event and Gacha links unlock once any completed level
	/// has a LevelId of 5 or more. Web and Message links need inbox_object; without it, as with an
	/// unlisted link type, nothing happens.
	/// </summary>
	public static void ProcessLink(InboxBroadcastLinkType link, InboxObject inbox_object = null)
	{
		bool contentUnlocked = false;
		foreach (MLevelStats mlevelStats in Service.Get<QuestService>().CompletedLevels)
		{
			if (mlevelStats.LevelId >= 5)
			{
				contentUnlocked = true;
				break;
			}
		}
		if (link == InboxBroadcastLinkType.Main)
		{
			Service.Get<HUDService>().BackToQuest();
			Service.Get<PopupService>().CloseAllPopups();
		}
		else if (link == InboxBroadcastLinkType.Event)
		{
			// Missing content is checked only with the tutorial complete and the network up; then
			// the download prompt replaces the event screen and the method returns.
			if (Service.Get<TutorialService>().TutorialComplete && !EvbeDorUtilities.IsNetworkNotAvailable())
			{
				ResourceService resourceService = Service.Get<ResourceService>();
				List<MBaseObject> fullPackage = resourceService.GetFullPackage();
				List<Dictionary<string, object>> missingResources = resourceService.GetMissingResources(fullPackage);
				if (missingResources.Count > 0)
				{
					AnalyticsManager.trackDLCPopup();
					PopupService popupService = Service.Get<PopupService>();
					string data = Text.Get("DLC_BUTTON", TextSubjectVerbAgreement.SINGULAR);
					string title = Text.Get("DLC_TITLE", TextSubjectVerbAgreement.SINGULAR);
					string message = Text.Get("DLC_MESSAGE", TextSubjectVerbAgreement.SINGULAR);
					ErrorType type = ErrorType.OtherErrors;
					GalnovoAction leftButtonCallback = new GalnovoAction(delegate(object[] action)
					{
						AnalyticsManager.trackDLCConfirmDownload();
						Service.Get<SceneService>().EnterStartScene();
					});
					string data3 = Text.Get("BUTTON_LATER", TextSubjectVerbAgreement.SINGULAR);
					popupService.ShowGeneralPopup2(title, message, type, data, leftButtonCallback, data3, new GalnovoAction(delegate(object[] action)
					{
						AnalyticsManager.trackDLCCancelDownload();
						Service.Get<PopupService>().CloseTopestPopup(false);
					}), false);
					return;
				}
			}
			// The offline check comes before the unlock check, so the event list opens only when
			// online and unlocked.
			if (EvbeDorUtilities.IsNetworkNotAvailable())
			{
				Service.Get<PopupService>().ShowErrorPopup(Text.Get("EVENT_OFFLINE_TITLE", TextSubjectVerbAgreement.SINGULAR), Text.Get("EVENT_OFFLINE_MSG", TextSubjectVerbAgreement.SINGULAR), ErrorType.OtherErrors, Text.Get("BUTTON_OK", TextSubjectVerbAgreement.SINGULAR), null, false, false);
			}
			else if (contentUnlocked)
			{
				Service.Get<HUDService>().BackToQuest();
				Service.Get<PopupService>().CloseAllPopups();
				Service.Get<PopupService>().ShowSpecialEvents();
			}
			else
			{
				Service.Get<PopupService>().ShowErrorPopup(Text.Get("QUEST_EVENT_EXPIRED_TITLE", TextSubjectVerbAgreement.SINGULAR), Text.Get("EVENT_LOCK_MESSAGE", TextSubjectVerbAgreement.SINGULAR), ErrorType.OtherErrors, Text.Get("BUTTON_OK", TextSubjectVerbAgreement.SINGULAR), null, false, false);
			}
		}
		else if (link == InboxBroadcastLinkType.Gacha)
		{
			if (contentUnlocked)
			{
				Service.Get<PopupService>().CloseTopestPopup(false);
				Service.Get<PopupService>().ShowGachaPopup();
				Service.Get<HUDService>().TriggerGacha();
			}
			else
			{
				Service.Get<PopupService>().ShowErrorPopup(Text.Get("CONTENT_LOCK_TITLE", TextSubjectVerbAgreement.SINGULAR), Text.Get("POPUP_TUTORIAL_GACHA_NO_ENTRY", TextSubjectVerbAgreement.SINGULAR), ErrorType.OtherErrors, Text.Get("BUTTON_OK", TextSubjectVerbAgreement.SINGULAR), null, false, false);
			}
		}
		else if (link == InboxBroadcastLinkType.Bundle)
		{
			// Bundle and Premium differ only in the ShopState passed, opening the bundle-only or
			// the purchase-only shop.
			Service.Get<PopupService>().CloseTopestPopup(false);
			Service.Get<PopupService>().ShowShopPopup(ShopState.ShopStateBundleOnly, HUDHandler.HUDTabs.QuestTab);
			Service.Get<HUDService>().TriggerShop();
			Service.Get<HUDService>().SetHUDTitle(Text.Get("HUD_SHOP", TextSubjectVerbAgreement.SINGULAR));
		}
		else if (link == InboxBroadcastLinkType.Premium)
		{
			Service.Get<PopupService>().CloseTopestPopup(false);
			Service.Get<PopupService>().ShowShopPopup(ShopState.ShopStateIAPOnly, HUDHandler.HUDTabs.QuestTab);
			Service.Get<HUDService>().TriggerShop();
			Service.Get<HUDService>().SetHUDTitle(Text.Get("HUD_SHOP", TextSubjectVerbAgreement.SINGULAR));
		}
		else if (link == InboxBroadcastLinkType.Web && inbox_object != null)
		{
			Application.OpenURL(inbox_object.URL);
		}
		else if (link == InboxBroadcastLinkType.Message && inbox_object != null)
		{
			Service.Get<PopupService>().ShowInboxDetailPopup(inbox_object);
		}
	}

	/// <summary>
	/// Yields random values from dict forever, with repeats, so callers must stop it themselves,
	/// for example with Take. The values are copied into a list when enumeration starts, so later
	/// changes to dict are not seen. An empty dict throws on the first value because index 0 is out
	/// of range.
	/// </summary>
	public static IEnumerable<TValue> RandomValues<TKey, TValue>(IDictionary<TKey, TValue> dict)
	{
		System.Random random = new System.Random();
		List<TValue> values = dict.Values.ToList<TValue>();
		int count = dict.Count;
		while (true)
		{
			yield return values[random.Next(count)];
		}
	}

	/// <summary>
	/// Set by HandleErrorMessage when it starts handling a code and cleared only by its popups' OK
	/// callbacks; while it is true, later handled codes are just logged.
	/// </summary>
	private static bool isErrorShowing;
}
