/*
 * Turns gameplay events into quoted CSV rows and hands them to AnalyticsFileManager, one file kind
 * per event type. Most rows begin with a UTC timestamp and the player key and are appended, so
 * each call adds one line to today's file. Install and view counts differ: the install row is
 * written once, guarded by a PlayerPrefs flag, and view counts keep one row per trackpoint that is
 * rewritten in place. Counts and the last login time persist in PlayerPrefs between sessions.
 */
using JsonFx.Json;

using System.Text;
using System.Collections.Generic;
using UnityEngine;

// Tracking class for collecting user interactions. For any data to be added/removed from the analytics file, only this class needs to be modified.
namespace EvbeDor.Analytics
{
	public static class EvbeDorTracking
	{
		/// <summary>
		/// Per-trackpoint counts for the current day, loaded from encrypted PlayerPrefs JSON on
		/// first use.
		/// </summary>
		private static System.Collections.Generic.Dictionary<string, int> s_ViewCounts;

		static EvbeDorTracking()
		{
		}

		/// <summary>
		/// Raises the trackpoint's count and rewrites its row through Modify, with the trackpoint
		/// as the tag, so a third view today leaves one row showing 3. The file and PlayerPrefs are
		/// both updated on every call.
		/// </summary>
		public static void TrackViewCount(string trackpoint)
		{
			
			if (s_ViewCounts == null)
			{
				if (PlayerPrefs.HasKey("clicks_count"))
				{
					s_ViewCounts = JsonReader.Deserialize<Dictionary<string, int>>(UnityExtensions.EncryptionExtensions.Decrypt(PlayerPrefs.GetString("clicks_count")));
					
					// The stored date decides the reset: if it is not today, counts start again
					// from zero and today's date is stored.
					if (!(AnalyticsFileManager.getStringForDate()).Equals(PlayerPrefs.GetString("DATE")))
					{	
						s_ViewCounts.Clear();
						PlayerPrefs.SetString("DATE",AnalyticsFileManager.getStringForDate());
					}
				}
				else
				{
					// With nothing stored yet, counting starts empty and today's date is recorded.
					s_ViewCounts = new Dictionary<string, int>();
					PlayerPrefs.SetString("DATE",AnalyticsFileManager.getStringForDate());
				}
			}
			else if (!(AnalyticsFileManager.getStringForDate()).Equals(PlayerPrefs.GetString("DATE")))
			{
				s_ViewCounts.Clear();
				PlayerPrefs.SetString("DATE",AnalyticsFileManager.getStringForDate());
			}
			
			
			int count = 0;
			// TryGetValue leaves count at 0 for an unseen trackpoint, so its first view counts as
			// 1.
			s_ViewCounts.TryGetValue(trackpoint, out count);
			count++;
			s_ViewCounts[trackpoint] = count;
			
			string data = quote(AnalyticsFileManager.getStringForDate()) + "," + quote(EvbeDorUtilities.getPlayerKey()) + "," + quote(trackpoint) + "," + quote(count.ToString());
			
			AnalyticsFileManager.Modify("clicks_count", trackpoint, data);
			PlayerPrefs.SetString("clicks_count", UnityExtensions.EncryptionExtensions.Encrypt(JsonWriter.Serialize(s_ViewCounts)));
			
			PlayerPrefs.Save();
		}
		
		public static void TrackInstall()
		{
			// GetInt returns -1 when the key is absent, so this runs only once per install; the
			// flag is set before the row is written.
			if (PlayerPrefs.GetInt("new_install", -1) < 0)
			{
				PlayerPrefs.SetInt("new_install", 1);
				
				string data = quote(AnalyticsFileManager.getStringForTime()) + "," + quote(EvbeDorUtilities.getPlayerKey()) + "," + quote(EvbeDorUtilities.CurrentDevicePlatform()) + "," + quote(SystemInfo.deviceModel) + "," + quote(SystemInfo.operatingSystem) + "," + quote(Application.systemLanguage.ToString());
				// Save overwrites, giving the single-row new_install file that upload sends even
				// on the day it is written.
				AnalyticsFileManager.Save("new_install", data);
				
				// The first login is recorded together with the install.
				TrackLogin();
			}
		}
		
		public static void TrackLogin()
		{
			string currentLoginTime = AnalyticsFileManager.getStringForTime();
			// Null when no login was stored; quote turns it into an empty quoted field.
			string lastLoginTime = PlayerPrefs.GetString("LastLoginTime", null);
			
			// Without a loaded player no row is written, but LastLoginTime still moves forward.
			Player player = GameLoader.Instance.GameStateManager.GamePlayer;
			if (player != null)
			{
				string resource = string.Empty;
				
				// resource stays empty when the player lacks resource1, so the column count stays
				// the same.
				if (player.resources.ContainsKey("resource1"))
				{
					resource = player.resources["resource1"].ToString(); 
				}
			
                // Hardcoding server app id to 2, since this is not applicable to us anymore but have to include it otherwise formatting will be wrong on CMS
                byte tempAppId = 2;
			
				// Two literal zero columns and the app id keep the row at fifteen fields.
				string data = quote(currentLoginTime) + "," + quote(lastLoginTime) + "," + quote(EvbeDorUtilities.getPlayerKey()) + "," + quote(player.name) + "," + quote(((int)player.account_type).ToString()) + "," + quote(player.level.ToString()) + "," + quote(player.exp.ToString()) + "," + quote(player.social_id) + "," + quote(player.social_type.ToString()) + "," + quote(player.galnovoLiveUserID) + "," + quote(player.premium_currency_total.ToString()) + "," + quote(resource) + "," + quote("0") + "," + quote("0") + "," + quote(tempAppId.ToString());
				AnalyticsFileManager.Append("login", data);
			}
			
			
			PlayerPrefs.SetString("LastLoginTime", currentLoginTime);
			PlayerPrefs.Save();
		}
		
		public static void TrackTutorial(int node, int tutorialStep)
		{
			string data = quote(AnalyticsFileManager.getStringForTime()) + "," + quote(EvbeDorUtilities.getPlayerKey()) + "," + quote(node.ToString()) + "," + quote(tutorialStep.ToString());
			AnalyticsFileManager.Append("tutorial", data);
		}
		
		public static void TrackPlayerLevel(int previousLevel, int currentLevel, int expGained)
		{
			string data = quote(AnalyticsFileManager.getStringForTime()) + "," + quote(EvbeDorUtilities.getPlayerKey()) + "," + quote(previousLevel.ToString()) + "," + quote(currentLevel.ToString()) + "," + quote(expGained.ToString());
			AnalyticsFileManager.Append("player_level_ups", data);
		}
		
		public static void TrackResourceSpending(TrackingConstants.SPEND_EVENT eventSpent, TrackingConstants.RESOURCE_TYPE resourceType, TrackingConstants.RESOURCE_SUB_TYPE resourceSubType, int valueSpent)
		{
			// Enum arguments are written as their integer values.
			string data = quote(AnalyticsFileManager.getStringForTime()) + "," + quote(EvbeDorUtilities.getPlayerKey()) + "," + quote(((int)eventSpent).ToString()) + "," + quote(((int)resourceType).ToString()) + "," + quote(valueSpent.ToString()) + "," + quote(((int)resourceSubType).ToString());
			AnalyticsFileManager.Append("spendings", data);
		}
		
		public static void TrackResourceEarning(TrackingConstants.EARN_EVENT eventEarn, TrackingConstants.RESOURCE_TYPE resourceType, TrackingConstants.RESOURCE_SUB_TYPE resourceSubType, int valueEarnt, bool isEvent, int actualValueEarnt, 
			int firstTimePurchased, string diamondPackID, long promoDateStart, long promoDateEnd, TrackingConstants.INBOX_TYPE inboxType)
		{
			// A battle earning is logged as EVENT_BATTLE when isEvent is set; other event kinds
			// pass through unchanged.
			if (eventEarn == TrackingConstants.EARN_EVENT.BATTLE)
			{
				if (isEvent)
				{
					eventEarn = TrackingConstants.EARN_EVENT.EVENT_BATTLE;
				}
				else
				{
					eventEarn = TrackingConstants.EARN_EVENT.BATTLE;
				}
			}
			
			// Zero timestamps and a missing pack id become empty unquoted fields; the commas still
			// keep their column positions.
			string promoStartDate = (promoDateStart != 0) ? quote(AnalyticsFileManager.getStringForTime(promoDateStart)) : string.Empty;
			string promoEndDate = (promoDateEnd != 0) ? quote(AnalyticsFileManager.getStringForTime(promoDateEnd)) : string.Empty;
			string diamondPackIdString = !string.IsNullOrEmpty(diamondPackID) ? quote(diamondPackID) : string.Empty;
			
			string data = quote(AnalyticsFileManager.getStringForTime()) + "," + quote(EvbeDorUtilities.getPlayerKey()) + "," + quote(((int)eventEarn).ToString()) + "," + quote(((int)resourceType).ToString()) + "," 
				+ quote(valueEarnt.ToString()) + "," + quote(((int)resourceSubType).ToString()) + "," + quote(firstTimePurchased.ToString()) + "," + diamondPackIdString + "," 
				+ quote(actualValueEarnt.ToString()) + "," + promoStartDate + "," + promoEndDate + "," + quote(((int)inboxType).ToString());
			
			AnalyticsFileManager.Append("earnings", data);
		}
		
		public static void TrackUnits(int unitID, int unitUID, TrackingConstants.AREA areaChanged, int amountChanged)
		{
			string data = quote(AnalyticsFileManager.getStringForTime()) + "," + quote(EvbeDorUtilities.getPlayerKey()) + "," + quote(unitID.ToString()) + "," + quote(unitUID.ToString()) + "," + quote(((int)areaChanged).ToString()) + "," + quote(amountChanged.ToString());
			AnalyticsFileManager.Append("units", data);
		}
		
		public static void TrackUnitEvolution(int originalUnitID, int resultantUnitID, List<int> materialsUsed)
		{
			// Material ids are joined with semicolons so the list stays one CSV field, e.g. 4, 7,
			// 9 gives 4;7;9 and an empty list gives an empty field.
			StringBuilder materialsLog = new StringBuilder();

			foreach (int materialID in materialsUsed)
			{
				materialsLog.Append(materialID);
				materialsLog.Append(";");
			}

			// TrimEnd drops the separator left after the last id.
			string finalMaterials = materialsLog.ToString().TrimEnd(';');
			string data = quote(AnalyticsFileManager.getStringForTime()) + "," + quote(EvbeDorUtilities.getPlayerKey()) + "," + quote(originalUnitID.ToString()) + "," + quote(resultantUnitID.ToString()) + "," + quote(finalMaterials);
			AnalyticsFileManager.Append("units_evolution", data);
		}
		
		public static void TrackUnitFusion(int unitID, int exp, List<int> materialsUsed)
		{
			// Same semicolon joining as TrackUnitEvolution.
			StringBuilder materialsLog = new StringBuilder();

			foreach (int materialID in materialsUsed)
			{
				materialsLog.Append(materialID);
				materialsLog.Append(";");
			}

			string finalMaterials = materialsLog.ToString().TrimEnd(';');
			string data = quote(AnalyticsFileManager.getStringForTime()) + "," + quote(EvbeDorUtilities.getPlayerKey()) + "," + quote(unitID.ToString()) + "," + quote(exp.ToString()) + "," + quote(finalMaterials);
			AnalyticsFileManager.Append("units_fusion", data);
		}
		
		public static void TrackMissionEnter(uint missionID, int allyUnitID, int unit1ID, int unit2ID, int unit3ID, int unit4ID, int unit5ID)
		{
			string data = quote(AnalyticsFileManager.getStringForTime()) + "," + quote(EvbeDorUtilities.getPlayerKey()) + "," + quote(missionID.ToString()) + "," + quote(allyUnitID.ToString()) + "," + quote(unit1ID.ToString()) + "," + quote(unit2ID.ToString()) + "," + quote(unit3ID.ToString()) + "," + quote(unit4ID.ToString()) + "," + quote(unit5ID.ToString());
			AnalyticsFileManager.Append("mission_enter", data);
		}
		
		public static void TrackMissionExit(uint missionID, bool success, int rewardGold)
		{
			// Booleans are written as 1 or 0.
			string status = success ? "1" : "0";
			
			string data = quote(AnalyticsFileManager.getStringForTime()) + "," + quote(EvbeDorUtilities.getPlayerKey()) + "," + quote(missionID.ToString()) + "," + quote(status) + "," + quote(rewardGold.ToString());
			AnalyticsFileManager.Append("mission_exit", data);
		}
		
		public static void TrackItems(int itemID, int itemUID, TrackingConstants.ITEM_TYPE type, TrackingConstants.AREA areaChanged, int amountChanged)
		{
			string data = quote(AnalyticsFileManager.getStringForTime()) + "," + quote(EvbeDorUtilities.getPlayerKey()) + "," + quote(itemID.ToString()) + "," + quote(itemUID.ToString()) + "," + quote(((int)type).ToString()) + "," + quote(((int)areaChanged).ToString()) + "," + quote(amountChanged.ToString());
			AnalyticsFileManager.Append("items", data);
		}

		public static void TrackCrafting(List<int> materialsUsed, int output)
		{
			// Same semicolon joining as TrackUnitEvolution.
			StringBuilder materialsLog = new StringBuilder();

			foreach (int materialID in materialsUsed)
			{
				materialsLog.Append(materialID);
				materialsLog.Append(";");
			}

			string finalMaterials = materialsLog.ToString().TrimEnd(';');
			string data = quote(AnalyticsFileManager.getStringForTime()) + "," + quote(EvbeDorUtilities.getPlayerKey()) + "," + quote(finalMaterials) + "," + quote(output.ToString());
			AnalyticsFileManager.Append("crafting", data);
		}

		public static void TrackUnitEquipment(int unitID, bool attach)
		{
			// Attach is written as 1, detach as 0.
			string attachEvent = attach ? "1" : "0";
			string data = quote(AnalyticsFileManager.getStringForTime()) + "," + quote(EvbeDorUtilities.getPlayerKey()) + "," + quote(unitID.ToString()) + "," + quote(attachEvent);
			AnalyticsFileManager.Append("equ_unit_attach", data);
		}
		
		public static void TrackBuildingUpgrade(int buildingID, int buildingLevel)
		{
			string data = quote(AnalyticsFileManager.getStringForTime()) + "," + quote(EvbeDorUtilities.getPlayerKey()) + "," + quote(buildingID.ToString()) + "," + quote(buildingLevel.ToString());
			AnalyticsFileManager.Append("building_upgrades", data);
		}
		
		public static void TrackPayment(string productID, int amount, string locale, string currency, float price)
		{
			// price goes through float.ToString with no culture given, so its decimal separator
			// follows the device's current culture.
			string data = quote(AnalyticsFileManager.getStringForTime()) + "," + quote(EvbeDorUtilities.getPlayerKey()) + "," + quote(productID) + "," + quote(amount.ToString()) + "," 
				+ quote(locale) + "," + quote(currency) + "," + quote(price.ToString());
			
			AnalyticsFileManager.Append("payment", data);
		}

		/// <summary>
		/// Adds surrounding double quotes and doubles any double quote inside; a null item
		/// gives an empty quoted field.
		/// </summary>
		private static string quote(string item)
		{
			return "\"" + (item ?? string.Empty).Replace("\"", "\"\"") + "\"";
		}
	}
}
