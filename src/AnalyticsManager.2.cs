/*
 * Turns game events into analytics records. Each public method builds a string-keyed context
 * dictionary and hands it to DMOAnalytics, either as a game action through LogGameAction or as a
 * named event through LogAnalyticsEventWithContext, and many first call the matching
 * EvbeDorTracking method. Mission methods fill "level" with the mission ID for quests and the
 * mission's NodeId otherwise, and other methods read the latest completed quest level from
 * QuestService. Only the login, page view, navigation, payment and currency methods check for a
 * player key before sending to DMOAnalytics; the others send whatever getPlayerKey returns. The
 * one piece of shared state used here is ftueTracker, which the three first-time-user methods
 * overwrite.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using EvbeDor.Analytics;
using Cytera.DMOAnalytics;

/// <summary>
/// Static entry point that records each player event, usually to both the EvbeDor tracker and
/// DMOAnalytics. Most events carry the player key under "player_id".
/// </summary>
public static class AnalyticsManager
{
	/// <summary>
	/// Holds the step number most recently sent by any of the three first-time-user methods. Team,
	/// gacha and quest steps share this one field, so after trackFirstTimeUserGachaExperience(2,
	/// ...) it reads 2, whatever quest step was sent before.
	/// </summary>
	public static int ftueTracker;
	public static bool firstSwapTracked = false;

	public static void trackLogin()
	{
		EvbeDor.Analytics.EvbeDorTracking.TrackLogin();

		// Nothing goes to DMOAnalytics until a player key exists and a game player is loaded. The
		// body below reads the player many times and would fail without that player. The
		// EvbeDor login is recorded either way.
		if(!string.IsNullOrEmpty(EvbeDor.EvbeDorUtilities.getPlayerKey()) && GameUtility.GetGamePlayer() != null)
		{	
				Dictionary<string, string> softCurrency = new Dictionary<string, string>();
				softCurrency.Add("ally_points", GameUtility.GetGamePlayer().social_currency.ToString());
				softCurrency.Add("gold", GameUtility.GetGamePlayer().resources["resource1"].ToString());
	
				Dictionary<string, string> hardCurrency = new Dictionary<string, string>();
				hardCurrency.Add("prisms", GameUtility.GetGamePlayer().premium_currency.ToString());
	
				Dictionary<string, object> context = new Dictionary<string, object>();
				context.Add("player_id", EvbeDor.EvbeDorUtilities.getPlayerKey());

				// The user_id and user_id_domain fields are added only when FB.IsLoggedIn is true.
				// The domain here is "Facebook", while trackFacebookLogin sends "fb" for the same
				// field.
				if (FB.IsLoggedIn)
				{
					context.Add("user_id", FB.UserId);
					context.Add("user_id_domain", "Facebook");
				}

				// "level" is the NodeId of the latest completed quest level and "score" is the
				// player's level, so both values are read fresh at login time.
				context.Add("level", EvbeDor.Service.Get<QuestService>().GetLatestCompleteLevel().NodeId);
				context.Add("score", GameUtility.GetGamePlayer().level);
				context.Add("soft_currency", softCurrency);
				context.Add("hard_currency", hardCurrency);			
	
				DMOAnalytics.SharedAnalytics.LogAnalyticsEventWithContext("player_info", context);
		}		
	}
	
	/// <summary>
	/// Maps a (node, step) pair from the tutorial to a numbered first-time-user step with a
	/// readable name. Pairs not listed here reach EvbeDor only. The numbers sent are not
	/// contiguous; for example, node 0 step 2 becomes "5_first_move_succeed".
	/// </summary>
	public static void trackTutorial(int node, int step)
	{
		EvbeDor.Analytics.EvbeDorTracking.TrackTutorial(node, step);	
		// The outer switch picks the tutorial node and the inner one the step. Nodes 0 to 5 go to
		// the quest context, 6 to 8 to the team context and 9 to the lucky_cat context. A step not
		// listed falls through the inner switch, so no DMOAnalytics event is sent; node 0 step 3
		// and node 9 step 2 are examples.
		switch(node)
		{
			case 0:
				switch(step)
				{
					case 2:
						trackFirstTimeUserQuestExperience(5, "first_move_succeed");
						break;
					case 4:
						trackFirstTimeUserQuestExperience(6, "second_move_succeed");
						break;
					case 5:
						trackFirstTimeUserQuestExperience(7, "health_bar_tutorial_done");
						break;
					case 6:
						trackFirstTimeUserQuestExperience(8, "turn_counter_tutorial_1");
						break;
					case 7:
						trackFirstTimeUserQuestExperience(9, "turn_counter_tutorial_2");
						break;
					case 8:
						trackFirstTimeUserQuestExperience(10, "third_move_succeed");
						break;
					case 9:
						trackFirstTimeUserQuestExperience(11, "heart_tutorial_move_done");
						break;
					
				}
			break;
			case 1:
				switch(step)
				{
					case 0:
						trackFirstTimeUserQuestExperience(19, "level_1_start_wave_1");
						break;
					case 1:
						trackFirstTimeUserQuestExperience(20, "match_4_tutorial_done");
						break;
				}
			break;
			case 2:
				switch(step)
				{
					case 1:
						trackFirstTimeUserQuestExperience(28, "match_shape_tutorial_done");
						break;
				
				}
			break;
			
			case 3:
				switch(step)
				{
					case 1:
						trackFirstTimeUserQuestExperience(36, "match_5_tutorial_done");
						break;
				
				}
			break;
			
			case 4:
				switch(step)
				{
					case 1:
					trackFirstTimeUserQuestExperience(44, "combine_specials_tutorial_done");
						break;
					case 3:
						trackFirstTimeUserQuestExperience(46, "activate_bot_skill_done");
						break;
					
					case 4:
						trackFirstTimeUserQuestExperience(47, "use_skill_confirm_use");
						break;
								
				}
			break;
			
			case 5:
				switch(step)
				{
					case 2:
						trackFirstTimeUserQuestExperience(54, "use_hero_powerup");
						break;
				
				}
			break;
			
			//Bot tutorial
			case 6:
				switch(step)
				{
					case 1:
						trackFirstTimeUserTeamExperience(4, "free_slot_tapped");
						break;
					
					case 2:
						trackFirstTimeUserTeamExperience(5, "pipebot_added_to_team");
						break;
				
				}
			break;
			
			case 7:
				switch(step)
				{
					case 0:
						trackFirstTimeUserTeamExperience(8, "confirmed_newbot_received");
						break;
					
					case 1:
						trackFirstTimeUserTeamExperience(9, "pipebot_selected");
						break;
				
					case 2:
						trackFirstTimeUserTeamExperience(10, "fuse_bot_selected");
						break;
				
					case 3:
						trackFirstTimeUserTeamExperience(11, "level_up_pressed");
						break;
				
				}
			break;
			
			case 8:
				switch(step)
				{
					case 1:
						trackFirstTimeUserTeamExperience(13, "pipe_selected");
						break;
					case 2:
						trackFirstTimeUserTeamExperience(15, "evolve_activated");
						break;
				
				}
			break;
			
			//Lucky Cat (gacha)
			
			case 9:
				switch(step)
				{
					case 0:
						trackFirstTimeUserGachaExperience(1, "enter_lucky_cat_tab");
						break;
					
					case 1:
						trackFirstTimeUserGachaExperience(2, "prism_selected");
						break;
				
					case 3:
						trackFirstTimeUserGachaExperience(6, "returned_to_map");
						break;
				
				}
			break;
			
			
		}
	}
	
	/// <summary>
	/// Stores the step in ftueTracker, then sends a game action whose type joins the step number
	/// and name with an underscore. For example, (4, "free_slot_tapped") gives "4_free_slot_tapped"
	/// under context "team". No player key check is made.
	/// </summary>
	public static void trackFirstTimeUserTeamExperience(int step, string step_name)
	{
		ftueTracker = step;
		Dictionary<string, object> context = new Dictionary<string, object>();
		context.Add("action", "ftue");
		context.Add("type", step + "_" + step_name);
		context.Add("context", "team");
		context.Add("player_id", EvbeDor.EvbeDorUtilities.getPlayerKey());
		DMOAnalytics.SharedAnalytics.LogGameAction(context);
	}
	
	/// <summary>
	/// Builds the same record as trackFirstTimeUserTeamExperience but with context "lucky_cat", and
	/// it also overwrites ftueTracker.
	/// </summary>
	public static void trackFirstTimeUserGachaExperience(int step, string step_name)
	{
		ftueTracker = step;
		Dictionary<string, object> context = new Dictionary<string, object>();
		context.Add("action", "ftue");
		context.Add("type", step + "_" + step_name);
		context.Add("context", "lucky_cat");
		context.Add("player_id", EvbeDor.EvbeDorUtilities.getPlayerKey());
		DMOAnalytics.SharedAnalytics.LogGameAction(context);
	}
	
	/// <summary>
	/// Builds the same record as the team version with context "ftue", which is also the action
	/// value. trackTutorial sends its quest steps through this method.
	/// </summary>
	public static void trackFirstTimeUserQuestExperience(int step, string step_name)
	{
		ftueTracker = step;
		Dictionary<string, object> context = new Dictionary<string, object>();
		context.Add("action", "ftue");
		context.Add("type", step + "_" + step_name);
		context.Add("context", "ftue");
		context.Add("player_id", EvbeDor.EvbeDorUtilities.getPlayerKey());
		DMOAnalytics.SharedAnalytics.LogGameAction(context);
	}
	

	
	/// <summary>
	/// mission must not be null, because both branches of the level choice read it. "type" carries
	/// the new level, and "context" carries the leader ID as text.
	/// </summary>
	public static void trackPlayerLevelUp(bool isQuest, MLevelStats mission, uint leaderID, int level)
	{
		Dictionary<string, object> context = new Dictionary<string, object>();
		context.Add("action","level_up");
		context.Add("type", level);
		context.Add("level", (int)(isQuest ? mission.ID : (uint)mission.NodeId));
		context.Add("context", leaderID.ToString());
		context.Add("player_id", EvbeDor.EvbeDorUtilities.getPlayerKey());
		
		DMOAnalytics.SharedAnalytics.LogGameAction(context);
		
	}
	
	/// <summary>
	/// Goes only to EvbeDor. DMOAnalytics gets its level-up data from trackPlayerLevelUp.
	/// </summary>
	public static void trackPlayerLevel(int previousLevel, int currentLevel, int expGained)
	{
		EvbeDor.Analytics.EvbeDorTracking.TrackPlayerLevel(previousLevel, currentLevel, expGained);
	}
	
	/// <summary>
	/// EvbeDor records every view. The page_view event goes to DMOAnalytics only when a player key
	/// exists.
	/// </summary>
	public static void trackViewCount(string location)
	{
		EvbeDor.Analytics.EvbeDorTracking.TrackViewCount(location);
		
		if(!string.IsNullOrEmpty(EvbeDor.EvbeDorUtilities.getPlayerKey()))
		{		
			Dictionary<string, object> context = new Dictionary<string, object>();
			context.Add("player_id", EvbeDor.EvbeDorUtilities.getPlayerKey());
			context.Add("location", location);
	
			DMOAnalytics.SharedAnalytics.LogAnalyticsEventWithContext("page_view", context);
		}
	}
	
	/// <summary>
	/// Ages under 13 give "no_pass" and 13 or over give "pass". For example, 12 gives no_pass and
	/// 13 gives pass. The raw age is also sent as "type".
	/// </summary>
	public static void trackAge(int age)
	{
		bool passed = true;
		
		if(age < 13)
		{
			passed = false;
		}
		
		Dictionary<string, object> context = new Dictionary<string, object>();
		context.Add("action", passed ? "pass" : "no_pass");
		context.Add("type", age);
		context.Add("context", "age_gate");
		context.Add("player_id", EvbeDor.EvbeDorUtilities.getPlayerKey());
		
		DMOAnalytics.SharedAnalytics.LogGameAction(context);
	}
	
	/// <summary>
	/// Sent to DMOAnalytics only, with no player key check, so the player_id field may be empty.
	/// </summary>
	public static void trackPlayPressed()
	{			
		Dictionary<string, object> context = new Dictionary<string, object>();
		context.Add("action", "press_play");
		context.Add("context", "hub");
		context.Add("player_id", EvbeDor.EvbeDorUtilities.getPlayerKey());
		
		DMOAnalytics.SharedAnalytics.LogGameAction(context);
	}
	
	/// <summary>
	/// Goes only to DMOAnalytics, and nothing is sent when the player key is null or empty.
	/// </summary>
	public static void trackNavigate(string buttonPressed, string fromLocation, string toLocation)
	{
		if(!string.IsNullOrEmpty(EvbeDor.EvbeDorUtilities.getPlayerKey()))
		{		
			Dictionary<string, object> context = new Dictionary<string, object>();
			context.Add("player_id", EvbeDor.EvbeDorUtilities.getPlayerKey());
			context.Add("button_pressed", buttonPressed);
			context.Add("from_location", fromLocation);
			context.Add("to_location", toLocation);
	
			DMOAnalytics.SharedAnalytics.LogAnalyticsEventWithContext("navigation_action", context);
		}
	}
	
	/// <summary>
	/// Sent whether or not a player key exists, with the domain written as "fb".
	/// </summary>
	public static void trackFacebookLogin(string userID)
	{				
		Dictionary<string, object> context = new Dictionary<string, object>();
		context.Add("user_id", userID); //UserID from Facebook
		context.Add("user_id_domain", "fb");
		context.Add("player_id", EvbeDor.EvbeDorUtilities.getPlayerKey());
	
		DMOAnalytics.SharedAnalytics.LogAnalyticsEventWithContext("user_info", context);
		
	}
	
	/// <summary>
	/// The full purchase, including amount, goes to EvbeDor. The DMOAnalytics event requires a
	/// player key and records one unit of the product.
	/// </summary>
	public static void trackPayment(string currency, string locale, float price, string productId, int amount, string launchLocation)
	{
		EvbeDor.Analytics.EvbeDorTracking.TrackPayment(productId, amount, locale, currency, price);
		
		if(!string.IsNullOrEmpty(EvbeDor.EvbeDorUtilities.getPlayerKey()))
		{	
			Dictionary<string, object> item = new Dictionary<string, object>();
			item.Add("item_id", productId);
			item.Add("item_count", 1);
			
			Dictionary<string, object> context = new Dictionary<string, object>();
			context.Add("player_id", EvbeDor.EvbeDorUtilities.getPlayerKey());
			context.Add("currency", currency);
			context.Add("locale", locale);
			// The price is formatted to two decimals with a leading minus, so 4.99 becomes
			// "-4.99". ToString("F2") uses the current culture, so the decimal separator follows
			// the device settings.
			context.Add("amount_paid", "-" + price.ToString("F2"));
			context.Add("item", item);
			// Every product is recorded as a consumable prism_pack, whatever productId names.
			context.Add("type", "prism_pack");
			context.Add("subtype", "consumable");
			context.Add("level", EvbeDor.Service.Get<QuestService>().GetLatestCompleteLevel().NodeId);
			context.Add("context", launchLocation);
			
			DMOAnalytics.SharedAnalytics.LogAnalyticsEventWithContext("payment_action", context);
		}
	}
	
	/// <summary>
	/// Delegates with isQuest false and no mission, so the level field falls back to the latest
	/// completed quest level.
	/// </summary>
	public static void trackResourceEarning(TrackingConstants.EARN_EVENT eventEarned, TrackingConstants.RESOURCE_TYPE resourceType, int earnValue, bool bought)
	{
		trackResourceEarning(eventEarned, resourceType, earnValue, bought, false, null);
	}
	
	/// <summary>
	/// Goes only to DMOAnalytics. No EvbeDor call is made for earnings.
	/// </summary>
	public static void trackResourceEarning(TrackingConstants.EARN_EVENT eventEarned, TrackingConstants.RESOURCE_TYPE resourceType, int earnValue, bool bought, bool isQuest, MLevelStats mission)
	{		
		if(!string.IsNullOrEmpty(EvbeDor.EvbeDorUtilities.getPlayerKey()))
		{	
			Dictionary<string, object> context = new Dictionary<string, object>();
			context.Add("player_id", EvbeDor.EvbeDorUtilities.getPlayerKey());
			context.Add("amount", earnValue);
		
			// Only the three listed resource types add currency, item and balance. Any other type
			// sends the event without them. The balance is the player's value when the call is
			// made.
			switch(resourceType)
			{
				case TrackingConstants.RESOURCE_TYPE.PREMIUM_CURRENCY:
					context.Add("currency", "prisms");
					context.Add("item", "prisms");
					context.Add("balance", GameUtility.GetGamePlayer().premium_currency);
					break;
				
				case TrackingConstants.RESOURCE_TYPE.GOLD:
					context.Add("currency", "coins");
					context.Add("item", "coins");
					context.Add("balance", GameUtility.GetGamePlayer().resources["resource1"]);
					break;
				
				case TrackingConstants.RESOURCE_TYPE.SOCIAL_POINTS:
					context.Add("currency", "ally_points");
					context.Add("item", "ally_points");
					context.Add("balance", GameUtility.GetGamePlayer().social_currency);
					break;
				
			}
			
			// bought true gives "buy" and false gives "earn". The enum name of the earn event is
			// sent as "context".
			context.Add("type", bought ? "buy" : "earn");
			context.Add("context", eventEarned.ToString());
			context.Add("subtype", "consumable");			
			
			// With a mission, the level is its ID for quests or its NodeId otherwise. Without one,
			// the latest completed quest level is used.
			if(null != mission)
			{
				context.Add("level", (int)(isQuest ? mission.ID : (uint)mission.NodeId));
			}
			else
			{
				context.Add("level", EvbeDor.Service.Get<QuestService>().GetLatestCompleteLevel().NodeId);
			}
			
			DMOAnalytics.SharedAnalytics.LogAnalyticsEventWithContext("in_app_currency_action", context);
		}
	}
	
	/// <summary>
	/// Delegates with isQuest false and no mission, so the level comes from QuestService.
	/// </summary>
	public static void trackResourceSpending(TrackingConstants.SPEND_EVENT eventSpent, TrackingConstants.RESOURCE_TYPE resourceType, int spentValue, string boughtItemID, int boughtAmount)
	{
		trackResourceSpending(eventSpent, resourceType, spentValue, boughtItemID, boughtAmount, false, null);
	}
	
	public static void trackResourceSpending(TrackingConstants.SPEND_EVENT eventSpent, TrackingConstants.RESOURCE_TYPE resourceType, int spentValue, string boughtItemID, int boughtAmount, bool isQuest, MLevelStats mission)
	{
		// EvbeDor records every spend. DMOAnalytics records it only when a player key exists.
		EvbeDor.Analytics.EvbeDorTracking.TrackResourceSpending(eventSpent, resourceType, spentValue);
	
		if(!string.IsNullOrEmpty(EvbeDor.EvbeDorUtilities.getPlayerKey()))
		{	
			Dictionary<string, object> context = new Dictionary<string, object>();
			context.Add("player_id", EvbeDor.EvbeDorUtilities.getPlayerKey());
			// The amount is sent negated, so spending 50 coins is recorded as -50.
			// trackResourceEarning sends positive amounts to the same event name.
			context.Add("amount", -spentValue);
			
			switch(resourceType)
			{
				
				case TrackingConstants.RESOURCE_TYPE.PREMIUM_CURRENCY:
					context.Add("currency", "prisms");
					context.Add("balance", GameUtility.GetGamePlayer().premium_currency);
					context.Add("type", "use");
					break;
				
				case TrackingConstants.RESOURCE_TYPE.GOLD:
					context.Add("currency", "coins");
					context.Add("balance", GameUtility.GetGamePlayer().resources["resource1"]);
					context.Add("type", "use");
					break;
				
				case TrackingConstants.RESOURCE_TYPE.SOCIAL_POINTS:
					context.Add("currency", "ally_points");
					context.Add("balance", GameUtility.GetGamePlayer().social_currency);
					context.Add("type", "use");
					break;
				
			}
			
			context.Add("context", eventSpent.ToString());
			context.Add("subtype", "consumable");
			
			// The bought item is attached only when boughtAmount is positive. A spend with nothing
			// received, or with 0 received, has no "item" entry.
			if(boughtAmount > 0)
			{
				Dictionary<string, object> item = new Dictionary<string, object>();
				item.Add("item_id", boughtItemID);
				item.Add("item_count", boughtAmount);
				
				context.Add("item", item);
			}

			if(null != mission)
			{
				context.Add("level", (int)(isQuest ? mission.ID : (uint)mission.NodeId));
			}
			else
			{
				context.Add("level", EvbeDor.Service.Get<QuestService>().GetLatestCompleteLevel().NodeId);
			}
			DMOAnalytics.SharedAnalytics.LogAnalyticsEventWithContext("in_app_currency_action", context);
		}
	}
	
	/// <summary>
	/// Each uint is converted through its decimal text, so any ID above int.MaxValue makes
	/// int.Parse throw OverflowException before EvbeDor is called.
	/// </summary>
	public static void trackUnit(uint unitID, uint unitUID, TrackingConstants.AREA area, int amountChanged)
	{
		EvbeDor.Analytics.EvbeDorTracking.TrackUnits(int.Parse(unitID.ToString()), int.Parse(unitUID.ToString()), area, amountChanged);
	}
	
	/// <summary>
	/// Uses the same text-based conversion as trackUnit, with the same overflow rule, and sends to
	/// EvbeDor only.
	/// </summary>
	public static void trackItems(uint itemID, uint itemUID, TrackingConstants.ITEM_TYPE type, TrackingConstants.AREA areaChanged, int amountChanged)
	{
		EvbeDor.Analytics.EvbeDorTracking.TrackItems(int.Parse(itemID.ToString()), int.Parse(itemUID.ToString()), type, areaChanged, amountChanged);
	}
	
	/// <summary>
	/// mission must not be null, because the level is read from it without a check. No player key
	/// check is made.
	/// </summary>
	public static void trackOutOfEnergy(bool isQuest, MLevelStats mission)
	{
		Dictionary<string, object> context = new Dictionary<string, object>();
		context.Add("action", "out_of_energy");
		context.Add("level", (int)(isQuest ? mission.ID : (uint)mission.NodeId));
		context.Add("context", "battle");
		context.Add("player_id", EvbeDor.EvbeDorUtilities.getPlayerKey());
		
		DMOAnalytics.SharedAnalytics.LogGameAction(context);
	}
	
	public static void trackMissionEnter(bool isQuest, MLevelStats mission, uint heroID, SocialPlayer ally, uint unit1ID, uint unit2ID, uint unit3ID, uint unit4ID, uint unit5ID)
	{
        // The ally and its leader must not be null. Their values feed both the EvbeDor call
        // and the "type" and "message" fields.
        EvbeDor.Analytics.EvbeDorTracking.TrackMissionEnter((int)mission.ID, (int)ally.leader.ID, (int)unit1ID, (int)unit2ID, (int)unit3ID, (int)unit4ID, (int) unit5ID);	
		
		Dictionary<string, object> context = new Dictionary<string, object>();
		context.Add("action", "game_start");
		// "type" records whether the ally's playerKey is on the game player's friend list, so a
		// game player must be loaded.
		context.Add("type", GameUtility.GetGamePlayer().IsFriend(ally.playerKey) ? "ally_is_friend" : "ally_no_friend");
		// "message" lists the five unit IDs in slot order, then the ally leader ID. For example,
		// units 101, 102, 0, 0, 0 with leader 7 give "101,102,0,0,0,7".
		context.Add("message", string.Concat(unit1ID, ",", unit2ID, ",", unit3ID, ",", unit4ID, ",", unit5ID, ",", ally.leader.ID));
		context.Add("level", (int)(isQuest ? mission.ID : (uint)mission.NodeId));
		// The hero ID is cast to Hero and sent as its text in "context".
		context.Add("context", ((Hero) ((int) heroID)).ToString());
		context.Add("player_id", EvbeDor.EvbeDorUtilities.getPlayerKey());
		
		DMOAnalytics.SharedAnalytics.LogGameAction(context);
	}
	
	/// <summary>
	/// EvbeDor always receives mission.ID, while the DMOAnalytics level follows the isQuest choice.
	/// The reward gold is converted to uint, then int, for EvbeDor only.
	/// </summary>
	public static void trackMissionSuccess(bool isQuest, MLevelStats mission, uint leaderID, int hpPercent, string hpLeftOverTotal, int xpGained, SecureUInt rewardGold)
	{
		EvbeDor.Analytics.EvbeDorTracking.TrackMissionExit((int)mission.ID, true, (int)(uint)rewardGold);
		
		Dictionary<string, object> context = new Dictionary<string, object>();
		context.Add("action", "success");
		context.Add("type", hpPercent);
		context.Add("message", hpLeftOverTotal);
		context.Add("level", (int)(isQuest ? mission.ID : (uint)mission.NodeId));
		context.Add("context", leaderID.ToString());
		context.Add("player_id", EvbeDor.EvbeDorUtilities.getPlayerKey());
		
		DMOAnalytics.SharedAnalytics.LogGameAction(context);
	}
	
	public static void trackMissionFailed(bool isQuest, MLevelStats mission, uint leaderID, float percentageCompleted, bool giveup, SecureUInt rewardGold)
	{		
		EvbeDor.Analytics.EvbeDorTracking.TrackMissionExit((int)mission.ID, false, (int)(uint)rewardGold);
		
		Dictionary<string, object> context = new Dictionary<string, object>();
		context.Add("action", "fail");
		// The completion percentage is widened to double. giveup true is sent as "hard" and false
		// as "soft".
		context.Add("type", System.Convert.ToDouble(percentageCompleted));
		context.Add("message", giveup ? "hard" : "soft");
		context.Add("level", (int)(isQuest ? mission.ID : (uint)mission.NodeId));
		context.Add("context", leaderID.ToString());
		context.Add("player_id", EvbeDor.EvbeDorUtilities.getPlayerKey());
		
		DMOAnalytics.SharedAnalytics.LogGameAction(context);
	}
	
	/// <summary>
	/// A retry is logged as action "extender", with the hero's text as "type" and the leader as
	/// "context".
	/// </summary>
	public static void trackMissionRetry(bool isQuest, MLevelStats mission, uint leaderID, int heroID)
	{
		Dictionary<string, object> context = new Dictionary<string, object>();
		context.Add("action", "extender");
		context.Add("type", ((Hero) heroID).ToString());
		context.Add("level", (int)(isQuest ? mission.ID : (uint)mission.NodeId));
		context.Add("context", leaderID.ToString());
		context.Add("player_id", EvbeDor.EvbeDorUtilities.getPlayerKey());
		
		DMOAnalytics.SharedAnalytics.LogGameAction(context);
	}
	
	public static void trackMissionUnitsGained(bool isQuest, MLevelStats mission, uint leaderID, List<Unit> units)
	{
		// The highest tier starts at 0, so a set of units whose tiers are all 0 or less reports 0.
		int largestTierGained = 0;		
		string unitIDS = string.Empty;
		
		foreach (Unit unit in units)
		{
			if(unit==null)
				continue;
			unitIDS += unit.unit_id + ",";
			int tier = unit.getMetaUnit().RarityTier;
			if(tier > largestTierGained)
			{
				largestTierGained = tier;
			}
		}
		
		// Null entries are skipped and the trailing comma is removed. For example, units 12, null
		// and 40 give "12,40" with no ending comma.
		unitIDS = unitIDS.TrimEnd(',');
		
		// When the list is empty or holds only nulls, the string is empty and no event is sent.
		if(unitIDS.Length > 0)
		{
			Dictionary<string, object> context = new Dictionary<string, object>();
			context.Add("action", "bots_gained");
			context.Add("type", unitIDS); //"unit_id,unit_id,unit_id..."
			context.Add("message", largestTierGained); //Largest Rarity Tier
			context.Add("level", (int)(isQuest ? mission.ID : (uint)mission.NodeId));
			context.Add("context", leaderID.ToString());
			context.Add("player_id", EvbeDor.EvbeDorUtilities.getPlayerKey());
			
			DMOAnalytics.SharedAnalytics.LogGameAction(context);
		}
	}
	
	/// <summary>
	/// Follows the same pattern as trackMissionUnitsGained, joining material IDs with commas and
	/// skipping nulls. Nothing is sent when no material remains.
	/// </summary>
	public static void trackMissionMaterialsGained(bool isQuest, MLevelStats mission, uint leaderID, List<MEvolutionMaterial> materials)
	{		
		string itemList = string.Empty;
		
		foreach (MEvolutionMaterial item in materials)
		{
			if(item==null)
				continue;
			itemList += item.ID + ",";
		}
		
		itemList = itemList.TrimEnd(',');
		
		if(itemList.Length > 0)
		{
			Dictionary<string, object> context = new Dictionary<string, object>();
			context.Add("action", "materials_gained");
			context.Add("type", itemList); //"item_id,item_id,item_id..."
			context.Add("level", (int)(isQuest ? mission.ID : (uint)mission.NodeId));
			context.Add("context", leaderID.ToString());
			context.Add("player_id", EvbeDor.EvbeDorUtilities.getPlayerKey());
			
			DMOAnalytics.SharedAnalytics.LogGameAction(context);
		}
	}
	
	/// <summary>
	/// The number of uses goes in "message", and the hero's text goes in "context".
	/// </summary>
	public static void trackMissionHeroSkillsUsed(bool isQuest, MLevelStats mission, int heroID, int count)
	{
		Dictionary<string, object> context = new Dictionary<string, object>();
		context.Add("action", "use_hero_skill");
		context.Add("message", count);
		context.Add("level", (int)(isQuest ? mission.ID : (uint)mission.NodeId));
		context.Add("context", ((Hero) heroID).ToString());
		context.Add("player_id", EvbeDor.EvbeDorUtilities.getPlayerKey());
		
		DMOAnalytics.SharedAnalytics.LogGameAction(context);
	}
	
	/// <summary>
	/// Same shape as trackMissionHeroSkillsUsed, but the context is the unit ID as text.
	/// </summary>
	public static void trackMissionUnitSkillsUsed(bool isQuest, MLevelStats mission, uint unitID, int count)
	{
		Dictionary<string, object> context = new Dictionary<string, object>();
		context.Add("action", "use_bot_skill");
		context.Add("message", count);
		context.Add("level", (int)(isQuest ? mission.ID : (uint)mission.NodeId));
		context.Add("context", unitID.ToString());
		context.Add("player_id", EvbeDor.EvbeDorUtilities.getPlayerKey());
		
		DMOAnalytics.SharedAnalytics.LogGameAction(context);
	}
	
	public static void trackMissionStarGrading(bool isQuest, MLevelStats mission, StarGrading grading)
	{
		// Star one always counts, so the rating starts at 1 and the pattern at "1_". Two and three
		// each add a digit. Two stars without three gives rating 2 and "1_1_0", and three without
		// two gives rating 2 and "1_0_1".
		int starRating = 1;
		string specificity = "1_";
		
		if(grading.STAR_TWO)
		{
			starRating++;
			specificity += "1_";
		}
		else
		{
			specificity += "0_";
		}
		
		if(grading.STAR_THREE)
		{
			starRating++;
			specificity += "1";
		}
		else
		{
			specificity += "0";
		}

				
		Dictionary<string, object> context = new Dictionary<string, object>();
		context.Add("action", "star_rating");
		context.Add("type", starRating); // 1, 2, or 3
		context.Add("message", specificity);
		context.Add("level", (int)(isQuest ? mission.ID : (uint)mission.NodeId));
		context.Add("context", "star_rating");
		context.Add("player_id", EvbeDor.EvbeDorUtilities.getPlayerKey());
		
		DMOAnalytics.SharedAnalytics.LogGameAction(context);
	}
	
	/// <summary>
	/// The quantity is carried in the "level" field, and premium chooses between the prism and ally
	/// action names.
	/// </summary>
	public static void trackGachaActivate(bool premium, string eventName, int quantity)
	{
		Dictionary<string, object> context = new Dictionary<string, object>();
		context.Add("action", premium ? "prism_activate" : "ally_activate");
		context.Add("type", eventName);
		context.Add("level", quantity);
		context.Add("context", "lucky_cat");
		context.Add("player_id", EvbeDor.EvbeDorUtilities.getPlayerKey());
		
		DMOAnalytics.SharedAnalytics.LogGameAction(context);
	}
	
	/// <summary>
	/// unit must not be null. Its rarity tier goes in "level", and "message" is always "Bot".
	/// </summary>
	public static void trackGachaReward(bool premium, Unit unit)
	{
		Dictionary<string, object> context = new Dictionary<string, object>();
		context.Add("action", premium ? "prism_reward" : "ally_reward");
		context.Add("type", unit.unit_id);
		context.Add("message", "Bot");
		context.Add("level", unit.getMetaUnit().RarityTier);
		context.Add("context", "lucky_cat");
		context.Add("player_id", EvbeDor.EvbeDorUtilities.getPlayerKey());
		
		DMOAnalytics.SharedAnalytics.LogGameAction(context);
	}
	
	public static void trackUnitEvolution(Unit unit, uint resultantUnitID, List<uint> materialsUsed)
	{
		// Material IDs are converted through their text for EvbeDor, so any ID above int.MaxValue
		// throws OverflowException.
		List<int> materials = new List<int>();
		foreach(uint mat in materialsUsed)
		{
			materials.Add(int.Parse(mat.ToString()));
		}
		EvbeDor.Analytics.EvbeDorTracking.TrackUnitEvolution((int)unit.ID, int.Parse(resultantUnitID.ToString()), materials);
		
		Dictionary<string, object> context = new Dictionary<string, object>();
		context.Add("action", "evolve");
		context.Add("type", (int)unit.ID);
		context.Add("level", unit.getMetaUnit().RarityTier + 1); //type + 1 = what it was evolved into
		context.Add("context", "team");
		context.Add("player_id", EvbeDor.EvbeDorUtilities.getPlayerKey());
		
		DMOAnalytics.SharedAnalytics.LogGameAction(context);
	}
	
	/// <summary>
	/// The multiplier is sent as a double in "message". "level" is unit.level as read when the call
	/// is made, and the experience is converted through text for EvbeDor.
	/// </summary>
	public static void trackUnitFusion(Unit unit, float multiplier, uint exp, List<uint> materialsUsed)
	{
		List<int> materials = new List<int>();
		foreach(uint mat in materialsUsed)
		{
			materials.Add(int.Parse(mat.ToString()));
		}
		EvbeDor.Analytics.EvbeDorTracking.TrackUnitFusion((int)unit.ID, int.Parse(exp.ToString()), materials);
		
		Dictionary<string, object> context = new Dictionary<string, object>();
		context.Add("action", "level_up");
		context.Add("type", (int)unit.ID);
		context.Add("message", System.Convert.ToDouble(multiplier));
		context.Add("level", unit.level);
		context.Add("context", "team");
		context.Add("player_id", EvbeDor.EvbeDorUtilities.getPlayerKey());
		
		DMOAnalytics.SharedAnalytics.LogGameAction(context);
	}
	
	/// <summary>
	/// The leader ID goes in "type" as a uint, not as text as in the mission methods.
	/// </summary>
	public static void trackEditTeam(uint leaderID, int botsChanged)
	{
		Dictionary<string, object> context = new Dictionary<string, object>();
		context.Add("action", "edit_team");
		context.Add("type", leaderID);
		context.Add("level", botsChanged); //how many bots changed
		context.Add("context", "team");
		context.Add("player_id", EvbeDor.EvbeDorUtilities.getPlayerKey());
		
		DMOAnalytics.SharedAnalytics.LogGameAction(context);
	}
	
	/// <summary>
	/// The channel is always "in_game", whatever way the request was made.
	/// </summary>
	public static void trackFriendRequestAccepted(string friendID)
	{
		Dictionary<string, object> context = new Dictionary<string, object>();
		context.Add("action", "friend_request_accepted");
		context.Add("type", "in_game"); //channel of accepted request 
		context.Add("message", friendID);//friend id
		context.Add("context", "social");
		context.Add("player_id", EvbeDor.EvbeDorUtilities.getPlayerKey());
		
		DMOAnalytics.SharedAnalytics.LogGameAction(context);
	}
	
	/// <summary>
	/// Nothing at all is sent when mission is null. The elapsed time is widened to double.
	/// </summary>
	public static void trackPlayTime(bool isQuest, MLevelStats mission, bool success, float elapsedTime)
	{
		if(null != mission)
		{	
			Dictionary<string, object> context = new Dictionary<string, object>();
			context.Add("context", success ? "success" : "fail");
			context.Add("level", (int)(isQuest ? mission.ID : (uint)mission.NodeId));
			context.Add("elapsed_time", System.Convert.ToDouble(elapsedTime));
			context.Add("player_id", EvbeDor.EvbeDorUtilities.getPlayerKey());
			
			DMOAnalytics.SharedAnalytics.LogAnalyticsEventWithContext("step_timing", context);
		}
	}
	
	/// <summary>
	/// Uses action "ftue" but does not change ftueTracker. The chosen unit ID is sent as "type".
	/// </summary>
	public static void trackStarterBotSelection(uint unit_id)
	{
		Dictionary<string, object> context = new Dictionary<string, object>();
		context.Add("action", "ftue");
		context.Add("type", unit_id);
		context.Add("context", "starter_bot");
		context.Add("player_id", EvbeDor.EvbeDorUtilities.getPlayerKey());
		
		DMOAnalytics.SharedAnalytics.LogGameAction(context);
	}
	
	/// <summary>
	/// The three DLC methods differ only in their action value. Each reads the latest completed
	/// quest level from QuestService and makes no player key check.
	/// </summary>
	public static void trackDLCPopup()
	{
		Dictionary<string, object> context = new Dictionary<string, object>();
		context.Add("action", "display_popup");
		context.Add("context", "DLC");
		context.Add("level", EvbeDor.Service.Get<QuestService>().GetLatestCompleteLevel().NodeId);
		context.Add("player_id", EvbeDor.EvbeDorUtilities.getPlayerKey());
		
		DMOAnalytics.SharedAnalytics.LogGameAction(context);
	}

	public static void trackDLCConfirmDownload()
	{
		Dictionary<string, object> context = new Dictionary<string, object>();
		context.Add("action", "accept_download");
		context.Add("context", "DLC");
		context.Add("level", EvbeDor.Service.Get<QuestService>().GetLatestCompleteLevel().NodeId);
		context.Add("player_id", EvbeDor.EvbeDorUtilities.getPlayerKey());
		
		DMOAnalytics.SharedAnalytics.LogGameAction(context);
	}
	
	public static void trackDLCCancelDownload()
	{
		Dictionary<string, object> context = new Dictionary<string, object>();
		context.Add("action", "dismiss_download");
		context.Add("context", "DLC");
		context.Add("level", EvbeDor.Service.Get<QuestService>().GetLatestCompleteLevel().NodeId);
		context.Add("player_id", EvbeDor.EvbeDorUtilities.getPlayerKey());

		DMOAnalytics.SharedAnalytics.LogGameAction(context);
	}

	/// <summary>
	/// Sends fixed placement, creative and type values with no player_id, unlike the other events.
	/// </summary>
	public static void trackMoreCyteraButtonPressed()
	{
		Dictionary<string, object> context = new Dictionary<string, object>();
		context.Add("placement", "More_Cytera");
		context.Add("creative", "Main_Button");
		context.Add("type", "Impression");
		
		DMOAnalytics.SharedAnalytics.LogAnalyticsEventWithContext("ad_action", context);
	}
}
