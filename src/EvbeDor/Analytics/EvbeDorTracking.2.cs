/*
 * Turns game events into CSV rows and stores them through AnalyticsFileManager, one file per event
 * name per day. Most methods build a row beginning with the UTC time and the player key, quote
 * every field and append it to that event's file. View counts are kept per trackpoint for the
 * current date in an encrypted JSON dictionary in PlayerPrefs. They are written with Modify, so
 * each trackpoint has one row holding its latest count. The install row is written once per set of
 * saved preferences and is followed by a login row.
 */
using System.Collections.Generic;
using System.Text;
using JsonFx.Json;
using UnityEngine;
using UnityExtensions;

namespace EvbeDor.Analytics
{
	public static class EvbeDorTracking
	{
		/// <summary>
		/// Loaded on the first TrackViewCount call and cleared whenever the stored date differs
		/// from today.
		/// </summary>
		private static Dictionary<string, int> s_ViewCounts = null;

		/// <summary>
		/// Adds one to the trackpoint's count for today and rewrites its row. A third view writes
		/// the date, player key, trackpoint and "3" over the row that held "2".
		/// </summary>
		public static void TrackViewCount(string trackpoint)
		{
			#region Initialize
			if (s_ViewCounts == null)
			{
				if (PlayerPrefs.HasKey ("clicks_count")) {
					// The saved counts are encrypted JSON, and the matching Serialize and Encrypt
					// calls run at the end of this method.
					s_ViewCounts = JsonReader.Deserialize<Dictionary<string, int>>(EncryptionExtensions.Decrypt(PlayerPrefs.GetString ("clicks_count")));	

					// If s_ViewCounts were from a previous date, clear it!
					if (! AnalyticsFileManager.getStringForDate ().Equals (PlayerPrefs.GetString ("DATE"))) {
						s_ViewCounts.Clear ();
						// The stored DATE is only updated when the day changes and when there is no
						// saved data, so it marks the day the counts belong to.
						PlayerPrefs.SetString ("DATE", AnalyticsFileManager.getStringForDate ());
					}
				}
				else {
					s_ViewCounts = new Dictionary<string, int>();
					PlayerPrefs.SetString ("DATE", AnalyticsFileManager.getStringForDate ());
				}
			}
            #endregion

			// If the day changed while running, start the counts over for the new date.
			if (! AnalyticsFileManager.getStringForDate ().Equals (PlayerPrefs.GetString ("DATE"))) {
				s_ViewCounts.Clear ();
				PlayerPrefs.SetString ("DATE", AnalyticsFileManager.getStringForDate ());
			}

			int count = 0;
			// TryGetValue leaves count at 0 for a new trackpoint, so its first view records 1.
			s_ViewCounts.TryGetValue (trackpoint, out count);
			count++;

			s_ViewCounts [trackpoint] = count;

            // Uses the same date as the file's folder, so a new day's counts go to a new file.
            string item = quote(AnalyticsFileManager.getStringForDate())
                + "," + quote(EvbeDorUtilities.getPlayerKey())
                + "," + quote(trackpoint)
                + "," + quote(count.ToString());

            // The trackpoint is the tag, so Modify replaces the line already holding it instead of
            // adding a second row.
            AnalyticsFileManager.Modify ("clicks_count", trackpoint, item); 
			// Saved after every call, so counts survive a restart on the same day.
			PlayerPrefs.SetString ("clicks_count", EncryptionExtensions.Encrypt(JsonWriter.Serialize (s_ViewCounts)));
            PlayerPrefs.Save();
        }

		public static void TrackInstall()
		{
            // A missing key reads as -1. Setting it to 1 makes every later call skip, as long as
            // the preferences are kept.
            if (PlayerPrefs.GetInt("new_install", -1) < 0) {
				PlayerPrefs.SetInt("new_install", 1);

                string item = quote(AnalyticsFileManager.getStringForTime())
                    + "," + quote(EvbeDorUtilities.getPlayerKey())
                    + "," + quote(EvbeDorUtilities.CurrentDevicePlatform())
                    + "," + quote(SystemInfo.deviceModel)
                    + "," + quote(SystemInfo.operatingSystem)
                    + "," + quote(Application.systemLanguage.ToString());

                // Save overwrites the day's new_install file with this one row, and uploads send
                // new_install files even for the current day. The PlayerPrefs.Save inside
                // TrackLogin also persists the flag set above.
                AnalyticsFileManager.Save ("new_install", item);
				
                // Tracking login here to ensure a proper date for "huge bullets" players
                TrackLogin ();
            }
        }

		public static void TrackLogin()
		{
			string currentLoginTime = AnalyticsFileManager.getStringForTime();		
			// Null on the first login, which quote writes as an empty field.
			string lastLoginTime = PlayerPrefs.GetString("LastLoginTime", null);

            // Without a loaded player no row is written, but LastLoginTime is still updated below.
            Player player = GameLoader.Instance.GameStateManager.GamePlayer;

			if (player != null){

				string essenceValue = string.Empty;

				// Left empty when the player has no resource1 entry.
				if(player.resources.ContainsKey("resource1"))
					essenceValue = player.resources["resource1"].ToString();
				byte geo = 2;

				// Fifteen quoted fields, from the login time and previous login through the
				// player's details and stats to two fixed zeros and geo.
				string item = quote(currentLoginTime) 
					+ "," + quote(lastLoginTime)
						+ "," + quote(EvbeDorUtilities.getPlayerKey())
							+ "," + quote(player.name)
								+ "," + quote(((int)player.account_type).ToString ())
									+ "," + quote(player.level.ToString())
										+ "," + quote(player.exp.ToString())
										+ "," + quote(player.social_id)
										+ "," + quote(player.social_type.ToString())
										+ "," + quote(player.galnovoLiveUserID)
										+ "," + quote(player.premium_currency.ToString ())
										+ "," + quote(essenceValue)
										+ "," + quote("0")
										+ "," + quote("0")
										+ "," + quote(geo.ToString());
				
			            AnalyticsFileManager.Append("login", item);
			}
			PlayerPrefs.SetString("LastLoginTime", currentLoginTime);
            PlayerPrefs.Save();
        }

        public static void TrackTutorial(int node, int tutorialStep)
        {
            string item = quote(AnalyticsFileManager.getStringForTime())
                + "," + quote(EvbeDorUtilities.getPlayerKey())
                + "," + quote(node.ToString())
                + "," + quote(tutorialStep.ToString());

            AnalyticsFileManager.Append("tutorial", item);
        }
        
        public static void TrackPlayerLevel(int previousLevel, int currentLevel, int expGained)
        {
            string item = quote(AnalyticsFileManager.getStringForTime())
                + "," + quote(EvbeDorUtilities.getPlayerKey())
                + "," + quote(previousLevel.ToString())
                + "," + quote(currentLevel.ToString())
                + "," + quote(expGained.ToString());

            AnalyticsFileManager.Append("player_level_ups", item);
        }
        
        /// <summary>
        /// Enums are written as their integer values, so reading the file needs the
        /// TrackingConstants numbering.
        /// </summary>
        public static void TrackResourceSpending(TrackingConstants.SPEND_EVENT eventSpent, TrackingConstants.RESOURCE_TYPE resourceType, int valueSpent)
        {
            string item = quote(AnalyticsFileManager.getStringForTime())
                + "," + quote(EvbeDorUtilities.getPlayerKey())
                + "," + quote(((int)eventSpent).ToString())
                + "," + quote(((int)resourceType).ToString())
                + "," + quote(valueSpent.ToString());

            AnalyticsFileManager.Append("spendings", item);
        }

        public static void TrackUnits(int unitID, int unitUID, TrackingConstants.AREA areaChanged, int amountChanged)
		{
            string item = quote(AnalyticsFileManager.getStringForTime()) 
                + "," + quote(EvbeDorUtilities.getPlayerKey()) 
                + "," + quote(unitID.ToString())
                + "," + quote(unitUID.ToString())
                + "," + quote(((int)areaChanged).ToString())
                + "," + quote(amountChanged.ToString());

            AnalyticsFileManager.Append("units", item);
        }

        /// <summary>
        /// Material ids are joined with semicolons and the trailing one is trimmed: 4, 7 and 7
        /// become 4;7;7, and an empty list gives an empty field. Semicolons keep the list inside
        /// one CSV column.
        /// </summary>
        public static void TrackUnitEvolution(int originalUnitID, int resultantUnitID, List<int> materialsUsed)
        {
            StringBuilder builder = new StringBuilder();
            foreach (int unitID in materialsUsed)
            {
                builder.Append(unitID);
                builder.Append(";");
            }

            string materials = builder.ToString().TrimEnd(new char[] { ';' });

            string item = quote(AnalyticsFileManager.getStringForTime())
                + "," + quote(EvbeDorUtilities.getPlayerKey())
                + "," + quote(originalUnitID.ToString())
                + "," + quote(resultantUnitID.ToString())
                + "," + quote(materials);

            AnalyticsFileManager.Append("units_evolution", item);
        }
        
        /// <summary>
        /// Builds the material column the same way as TrackUnitEvolution.
        /// </summary>
        public static void TrackUnitFusion(int unitID, int exp, List<int> materialsUsed)
        {
            StringBuilder builder = new StringBuilder();
            foreach (int unitID2 in materialsUsed)
            {
                builder.Append(unitID2);
                builder.Append(";");
            }
            
            string materials = builder.ToString().TrimEnd(new char[] { ';' });
            
            string item = quote(AnalyticsFileManager.getStringForTime())
                + "," + quote(EvbeDorUtilities.getPlayerKey())
                + "," + quote(unitID.ToString())
                + "," + quote(exp.ToString())
                + "," + quote(materials);
            
            AnalyticsFileManager.Append("units_fusion", item);
        }
        
        public static void TrackMissionEnter(int missionID, int allyUnitID, int unit1ID, int unit2ID, int unit3ID, int unit4ID, int unit5ID)
        {
            string item = quote(AnalyticsFileManager.getStringForTime())
                + "," + quote(EvbeDorUtilities.getPlayerKey())
                + "," + quote(missionID.ToString())
                + "," + quote(allyUnitID.ToString())
                + "," + quote(unit1ID.ToString())
                + "," + quote(unit2ID.ToString())
                + "," + quote(unit3ID.ToString())
                + "," + quote(unit4ID.ToString())
                + "," + quote(unit5ID.ToString());
            
            AnalyticsFileManager.Append("mission_enter", item);
        }

        /// <summary>
        /// The outcome is written as 1 or 0.
        /// </summary>
        public static void TrackMissionExit(int missionID, bool success, int rewardGold)
        {
            string successFlag = (success)? "1" : "0";
            string item = quote(AnalyticsFileManager.getStringForTime())
                + "," + quote(EvbeDorUtilities.getPlayerKey())
                + "," + quote(missionID.ToString())
                + "," + quote(successFlag)
                + "," + quote(rewardGold.ToString());

            AnalyticsFileManager.Append("mission_exit", item);
        }
        
        public static void TrackItems(int itemID, int itemUID, TrackingConstants.ITEM_TYPE type, TrackingConstants.AREA areaChanged, int amountChanged)
        {
            string item = quote(AnalyticsFileManager.getStringForTime())
                + "," + quote(EvbeDorUtilities.getPlayerKey())
                + "," + quote(itemID.ToString())
                + "," + quote(itemUID.ToString())
                + "," + quote(((int)type).ToString())
                + "," + quote(((int)areaChanged).ToString())
                + "," + quote(amountChanged.ToString());
            
            AnalyticsFileManager.Append("items", item);
        }

        /// <summary>
        /// Material column built as in TrackUnitEvolution, placed before the output id.
        /// </summary>
        public static void TrackCrafting(List<int> materialsUsed, int output)
        {
            StringBuilder builder = new StringBuilder();
            foreach (int unitID in materialsUsed)
            {
                builder.Append(unitID);
                builder.Append(";");
            }

            string materials = builder.ToString().TrimEnd(new char[] { ';' });

            string item = quote(AnalyticsFileManager.getStringForTime())
                + "," + quote(EvbeDorUtilities.getPlayerKey())
                + "," + quote(materials)
                + "," + quote(output.ToString());
            
            AnalyticsFileManager.Append("crafting", item);
        }

        public static void TrackUnitEquipment(int unitID, bool attach)
        {
            // Written as 1 when attach is true, otherwise 0.
            string attachEvent = (attach) ? "1" : "0";
            string item = quote(AnalyticsFileManager.getStringForTime())
                + "," + quote(EvbeDorUtilities.getPlayerKey())
                + "," + quote(unitID.ToString())
                + "," + quote(attachEvent);

            AnalyticsFileManager.Append("equ_unit_attach", item);
        }

        public static void TrackBuildingUpgrade(int buildingID, int buildingLevel)
        {
            string item = quote(AnalyticsFileManager.getStringForTime())
                + "," + quote(EvbeDorUtilities.getPlayerKey())
                + "," + quote(buildingID.ToString())
                + "," + quote(buildingLevel.ToString());

            AnalyticsFileManager.Append("building_upgrades", item);
        }

        public static void TrackPayment(string productID, int amount, string locale, string currency, float price)
        {
            string item = quote(AnalyticsFileManager.getStringForTime())
                + "," + quote(EvbeDorUtilities.getPlayerKey())
                + "," + quote(productID)
                + "," + quote(amount.ToString())
                + "," + quote(locale)
                + "," + quote(currency)
                + "," + quote(price.ToString());

            AnalyticsFileManager.Append("payment", item);
        }

        /// <summary>
        /// Wraps the value in double quotes; any quotes inside the value are doubled.
        /// </summary>
        private static string quote(string item)
        {
            // A null value becomes an empty quoted field, and a"b is written as "a""b".
            return "\"" + (item ?? string.Empty).Replace("\"", "\"\"") + "\"";
        }
    }
}
