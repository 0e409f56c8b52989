/*
 * Sends player events to up to three analytics sinks: FB app events (only once the SDK reports it
 * is initialized), EvbeDorTracking, and DMOAnalytics.SharedAnalytics. Every method is static
 * and fire-and-forget. Each one builds a fresh string-keyed dictionary, fills it with event
 * fields, and hands it to LogGameAction (generic "action"/"type"/"level"/"context"/"message" rows)
 * or to LogAnalyticsEventWithContext (named events with their own keys). Several DMO sends are
 * skipped when getPlayerKey() returns null or empty. The only shared state is two static fields;
 * the three first-time-user helpers overwrite ftueTracker in whatever order the game calls them.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using EvbeDor.Analytics;
using Cytera.DMOAnalytics;
using EvbeDor;

public static class AnalyticsManager
{
    public static bool firstSwapTracked;
    /// <summary>
    /// Holds the step number of the most recent first-time-user event from any of the three ftue
    /// helpers, whatever its context. A team step such as 5 therefore overwrites an earlier quest
    /// step such as 11. Stays 0 until one of those helpers runs.
    /// </summary>
    public static int ftueTracker;

    /// <summary>
    /// An explicit static constructor, even an empty one, makes the runtime initialize this type on
    /// first member access rather than at an earlier point of its own choosing.
    /// </summary>
    static AnalyticsManager()
    {
    }

    /// <summary>
    /// Logs a session start to all three sinks. The FB event and EvbeDorTracking always fire,
    /// but the DMO "player_info" snapshot is sent only once a player key and a game player both
    /// exist. Calling this before the player has loaded therefore records the login without the
    /// currency snapshot.
    /// </summary>
    public static void trackLogin()
    {
        // FB calls are skipped entirely rather than queued when the SDK is not initialized yet.
        if (FB.IsInitialized)
        {
            FB.AppEvents.LogEvent(
                "fb_mobile_activate_app"
            );
        }
	
		EvbeDor.Analytics.EvbeDorTracking.TrackLogin();

        // Both checks are needed: the block below reads the player key and dereferences
        // GetGamePlayer() several times.
        if (!string.IsNullOrEmpty(EvbeDor.EvbeDorUtilities.getPlayerKey()) && GameUtility.GetGamePlayer() != null)
        {
            // Balances are stored as strings in nested dictionaries, unlike the numeric balances
            // that trackResourceEarning and trackResourceSpending send.
            Dictionary<string, string> soft_currency = new Dictionary<string,string>();
            soft_currency.Add("silver", GameUtility.GetGamePlayer().social_currency.ToString());
            soft_currency.Add("gold", GameUtility.GetGamePlayer().resources["resource1"].ToString());

            Dictionary<string, string> hard_currency = new Dictionary<string,string>();
            hard_currency.Add("gems", GameUtility.GetGamePlayer().premium_currency_total.ToString());

            Dictionary<string, object> parameters = new Dictionary<string,object>();
            parameters.Add("player_id", EvbeDor.EvbeDorUtilities.getPlayerKey());
            // The FB user id and its domain are attached only while FB reports a logged-in user,
            // so anonymous sessions send "player_info" without these two keys.
            if(FB.IsLoggedIn)
            {
                parameters.Add("user_id", FB.UserId);
                parameters.Add("user_id_domain", "Facebook");
            }
            // "level" is the node id of the latest completed level from QuestService, while
            // "score" below carries the player's level number.
            parameters.Add("level", EvbeDor.Service.Get<QuestService>().GetLatestCompleteLevel().NodeId);
            parameters.Add("score", GameUtility.GetGamePlayer().level);
            parameters.Add("soft_currency", soft_currency);
            parameters.Add("hard_currency", hard_currency);

            DMOAnalytics.SharedAnalytics.LogAnalyticsEventWithContext("player_info", parameters);
        }
    }

    /// <summary>
    /// Forwards every tutorial (node, step) pair to EvbeDorTracking. A fixed subset of pairs
    /// is also translated into a numbered DMO ftue event. Pairs not listed below, for example node
    /// 0 step 3 or any node above 9, reach only EvbeDorTracking.
    /// </summary>
    public static void trackTutorial(int node, int step)
    {
        // Runs before the switch, so it records every step, including those with no DMO mapping.
        EvbeDorTracking.TrackTutorial(node, step);

		// The outer switch picks the node and the inner switch picks the step. Each mapped pair
		// chooses a helper, which sets the DMO context ("ftue", "team" or "lucky_cat"), and a
		// fixed funnel step number, which is not the tutorial step. Numbers restart for each
		// context: quest steps run 5–11, 19, 20, 28, 36, 44, 46, 47 and 54, while team steps reuse
		// 4–15.
		switch (node)
		{
			case 0: //Tutorial Quest.
			
				switch (step)
				{
					// Example: trackTutorial(0, 2) logs a DMO game action with type
					// "5_first_move_succeed" and context "ftue", and sets ftueTracker to 5.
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
			case 1: //First Battle Quest.
			
				switch (step)
				{
					case 0:
						trackFirstTimeUserQuestExperience(19, "level_1_start_wave_1");					
						break;
					case 1:
						trackFirstTimeUserQuestExperience(20, "match_4_tutorial_done");					
						break;
				}
			
				break;
			case 2: //Second Battle Quest.
			
				switch (step)
				{
					case 1:
						trackFirstTimeUserQuestExperience(28, "match_shape_tutorial_done");					
						break;
				}
			
				break;
			case 3: //Third Battle Quest.
			
				switch (step)
				{
					case 1:
						trackFirstTimeUserQuestExperience(36, "match_5_tutorial_done");					
						break;
				}
			
				break;
			case 4:
			
				switch (step)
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
			
				switch (step)
				{
					case 2:
						trackFirstTimeUserQuestExperience(54, "use_hero_powerup");					
						break;
				}
			
				break;
			// Nodes 6 to 8 report through the team helper, so their events carry context "team"
			// instead of "ftue".
			case 6: //View add team slot.
			
				switch (step)
				{
					case 1:
						trackFirstTimeUserTeamExperience(4, "free_slot_tapped");					
						break;
					case 2:
						trackFirstTimeUserTeamExperience(5, "pipebot_added_to_team");					
						break;
				}
			
				break;
			case 7: //Starter Bot
			
				switch (step)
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
			case 8: //Evolve First Unit
			
				switch (step)
				{
					case 1:
						trackFirstTimeUserTeamExperience(13, "pipe_selected");					
						break;
					case 2:
						trackFirstTimeUserTeamExperience(15, "evolve_activated");					
						break;
				}
			
				break;
			// Node 9 reports through the gacha helper with context "lucky_cat". Step 2 has no case
			// and so produces no DMO event.
			case 9:
			
				switch (step)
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
    /// Only FB receives this event, with a value of 0. The player key is used as the content id and
    /// success is always true. When the SDK is not initialized, nothing is logged anywhere.
    /// </summary>
    public static void trackTutorialComplete()
    {
        Dictionary<string, object> dic = new Dictionary<string, object>();
        dic[AppEventParameterName.ContentID] = EvbeDorUtilities.getPlayerKey();
        dic[AppEventParameterName.Success] = true;
        if (FB.IsInitialized)
        {
            FB.AppEvents.LogEvent(
                AppEventName.CompletedTutorial,
                0,
                dic
            );
        }
    }

    /// <summary>
    /// The three ftue helpers differ only in the "context" value ("team", "lucky_cat", "ftue").
    /// Each one records the step in ftueTracker before sending, and none of them checks the player
    /// key.
    /// </summary>
    public static void trackFirstTimeUserTeamExperience(int step, string step_name)
    {
        // The shared tracker is overwritten unconditionally, even with a lower step number than
        // before.
        ftueTracker = step;
        Dictionary<string, object> dictionary = new Dictionary<string, object>();
        dictionary.Add("action", "ftue");
        // The type is the step number and the name joined by an underscore, e.g. step 9 with
        // "pipebot_selected" gives "9_pipebot_selected".
        dictionary.Add("type", step + "_" + step_name);
        dictionary.Add("context", "team");
        dictionary.Add("player_id", EvbeDor.EvbeDorUtilities.getPlayerKey());
        DMOAnalytics.SharedAnalytics.LogGameAction(dictionary);
    }

    /// <summary>
    /// Same as the team helper, but with context "lucky_cat"; trackTutorial uses it for node 9.
    /// </summary>
    public static void trackFirstTimeUserGachaExperience(int step, string step_name)
    {
        ftueTracker = step;
        Dictionary<string, object> dictionary = new Dictionary<string, object>();
        dictionary.Add("action", "ftue");
        dictionary.Add("type", step + "_" + step_name);
        dictionary.Add("context", "lucky_cat");
        dictionary.Add("player_id", EvbeDor.EvbeDorUtilities.getPlayerKey());
        DMOAnalytics.SharedAnalytics.LogGameAction(dictionary);
    }

    /// <summary>
    /// Same as the team helper, but with context "ftue"; trackTutorial uses it for the battle
    /// tutorial nodes 0 to 5.
    /// </summary>
    public static void trackFirstTimeUserQuestExperience(int step, string step_name)
    {
        ftueTracker = step;
        Dictionary<string, object> dictionary = new Dictionary<string, object>();
        dictionary.Add("action", "ftue");
        dictionary.Add("type", step + "_" + step_name);
        dictionary.Add("context", "ftue");
        dictionary.Add("player_id", EvbeDor.EvbeDorUtilities.getPlayerKey());
        DMOAnalytics.SharedAnalytics.LogGameAction(dictionary);
    }

    /// <summary>
    /// Sends the new player level to FB as AchievedLevel with value 0, and to DMO as a "level_up"
    /// action. In the DMO row, "type" carries the player level, "level" carries the mission where
    /// it happened and "context" carries the leader id as text. The mission must not be null
    /// because it is dereferenced.
    /// </summary>
    public static void trackPlayerLevelUp(bool isQuest, MLevelStats mission, uint leaderID, int level)
    {
        Dictionary<string, object> dic = new Dictionary<string, object>();
        dic[AppEventParameterName.Level] = level;
        if(FB.IsInitialized)
        {
            FB.AppEvents.LogEvent(
                AppEventName.AchievedLevel,
                0,
                dic
            );
        }

        Dictionary<string, object> parameters = new Dictionary<string,object>();
        parameters.Add("action", "level_up");
        parameters.Add("type", level);
        // Quests report mission.ID and other missions report NodeId. The uint is cast to int
        // unchecked, so a value above int.MaxValue would arrive negative. Every mission-based
        // method below uses this same selection.
        parameters.Add("level", (int) (isQuest ? mission.ID : (uint) mission.NodeId));
        parameters.Add("context", leaderID.ToString());
        parameters.Add("player_id", EvbeDor.EvbeDorUtilities.getPlayerKey());

        DMOAnalytics.SharedAnalytics.LogGameAction(parameters);
    }

    /// <summary>
    /// Forwards only to EvbeDorTracking; neither FB nor DMO receives this event.
    /// </summary>
    public static void trackPlayerLevel(int previousLevel, int currentLevel, int expGained)
    {
		EvbeDor.Analytics.EvbeDorTracking.TrackPlayerLevel(previousLevel, currentLevel, expGained);        
    }

    /// <summary>
    /// EvbeDorTracking always gets the view. DMO gets a "page_view" event only when a player
    /// key exists.
    /// </summary>
    public static void trackViewCount(string location)
    {
        EvbeDor.Analytics.EvbeDorTracking.TrackViewCount(location);

        if (!string.IsNullOrEmpty(EvbeDor.EvbeDorUtilities.getPlayerKey()))
        {
            Dictionary<string, object> parameters = new Dictionary<string,object>();
            parameters.Add("player_id", EvbeDor.EvbeDorUtilities.getPlayerKey());
            parameters.Add("location", location);

            DMOAnalytics.SharedAnalytics.LogAnalyticsEventWithContext("page_view", parameters);
        }
    }

    /// <summary>
    /// Logs the age-gate result as a DMO action, with the entered age in "type" and "pass" or
    /// "no_pass" in "action". It does not check the player key, so it can be sent before one is
    /// assigned.
    /// </summary>
    public static void trackAge(int age)
    {
        bool passed = true;

        // The threshold is strict: an age of 12 gives "no_pass" and an age of 13 gives "pass".
        if(age < 13)
            passed = false;

        Dictionary<string, object> parameters = new Dictionary<string,object>();
        parameters.Add("action", passed ? "pass" : "no_pass");
        parameters.Add("type", age);
        parameters.Add("context", "age_gate");
        parameters.Add("player_id", EvbeDor.EvbeDorUtilities.getPlayerKey());

        DMOAnalytics.SharedAnalytics.LogGameAction(parameters);
    }

    /// <summary>
    /// Sent whether or not a player key exists; in that case "player_id" carries whatever
    /// getPlayerKey() returns.
    /// </summary>
    public static void trackPlayPressed()
    {
        Dictionary<string, object> parameters = new Dictionary<string,object>();
        parameters.Add("action", "press_play");
        parameters.Add("context", "hub");
        parameters.Add("player_id", EvbeDor.EvbeDorUtilities.getPlayerKey());

        DMOAnalytics.SharedAnalytics.LogGameAction(parameters);
    }

    /// <summary>
    /// DMO-only "navigation_action" event with the button and the two locations, sent only when a
    /// player key exists.
    /// </summary>
    public static void trackNavigate(string buttonPressed, string fromLocation, string toLocation)
    {
        if(!string.IsNullOrEmpty(EvbeDor.EvbeDorUtilities.getPlayerKey()))
        {
            Dictionary<string, object> parameters = new Dictionary<string,object>();
            parameters.Add("player_id", EvbeDor.EvbeDorUtilities.getPlayerKey());
            parameters.Add("button_pressed", buttonPressed);
            parameters.Add("from_location", fromLocation);
            parameters.Add("to_location", toLocation);

            DMOAnalytics.SharedAnalytics.LogAnalyticsEventWithContext("navigation_action", parameters);
        }
    }

    /// <summary>
    /// Sends a DMO "user_info" event that pairs the given FB user id with the player key. The
    /// domain here is "fb", while trackLogin sends "Facebook".
    /// </summary>
    public static void trackFacebookLogin(string userID)
    {
        Dictionary<string, object> parameters = new Dictionary<string, object>();
        parameters.Add("user_id", userID);
        parameters.Add("user_id_domain", "fb");
        parameters.Add("player_id", EvbeDor.EvbeDorUtilities.getPlayerKey());

        DMOAnalytics.SharedAnalytics.LogAnalyticsEventWithContext("user_info", parameters);
    }

    /// <summary>
    /// Records a real-money purchase in all three sinks. FB receives price as the event value and
    /// amount as NumItems. EvbeDorTracking receives the raw values. DMO receives a
    /// "payment_action" only when a player key exists.
    /// </summary>
    public static void trackPayment(string currency, string locale, float price, string productId, int amount, string launchLocation)
    {
        Dictionary<string, object> dic = new Dictionary<string, object>();
        dic[AppEventParameterName.ContentID] = productId;
        dic[AppEventParameterName.ContentType] = "Prism Packs";
        dic[AppEventParameterName.Currency] = currency;
        dic[AppEventParameterName.NumItems] = amount;
        // Only the FB Purchased event depends on SDK initialization; the other two sinks are still
        // called when it is not initialized.
        if(FB.IsInitialized)
        {
            FB.AppEvents.LogEvent(
                AppEventName.Purchased,
                price,
                dic
            );
        }

		EvbeDor.Analytics.EvbeDorTracking.TrackPayment(productId, amount, locale, currency, price);

        if (!string.IsNullOrEmpty(EvbeDor.EvbeDorUtilities.getPlayerKey()))
        {
            Dictionary<string, object> item = new Dictionary<string,object>();
            item.Add("item_id", productId);
            // The DMO item count is always 1, whatever amount was passed; the amount reaches only
            // FB and EvbeDorTracking.
            item.Add("item_count", 1);

            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters.Add("player_id", EvbeDor.EvbeDorUtilities.getPlayerKey());
            parameters.Add("currency", currency);
            parameters.Add("locale", locale);
            // The price is sent as text with a leading minus and two decimals, e.g. 4.99f becomes
            // "-4.99".
            parameters.Add("amount_paid", "-" + price.ToString("F2"));
            parameters.Add("item", item);
            parameters.Add("type", "prism_pack");
            parameters.Add("subtype", "consumable");
            parameters.Add("level", EvbeDor.Service.Get<QuestService>().GetLatestCompleteLevel().NodeId);
            parameters.Add("context", launchLocation);

            DMOAnalytics.SharedAnalytics.LogAnalyticsEventWithContext("payment_action", parameters);
        }
    }

	/// <summary>
	/// Overload from AnalyticsManager.2.cs for callers with no sub type: DEFAULT, all of earnValue earned.
	/// </summary>
	public static void trackResourceEarning(TrackingConstants.EARN_EVENT eventEarned, TrackingConstants.RESOURCE_TYPE resourceType, int earnValue, bool bought)
	{
		trackResourceEarning(eventEarned, resourceType, TrackingConstants.RESOURCE_SUB_TYPE.DEFAULT, earnValue, bought, earnValue);
	}

    /// <summary>
    /// The shortest overload fills the promo and purchase fields with zero or empty values and uses
    /// the DEFAULT inbox type. It then chains into the overload below, which adds isEvent = false
    /// and a null mission.
    /// </summary>
    public static void trackResourceEarning(TrackingConstants.EARN_EVENT eventEarned, TrackingConstants.RESOURCE_TYPE resourceType, TrackingConstants.RESOURCE_SUB_TYPE resourceSubType, int earnValue, bool bought, int actualValueEarnt)
    {
        trackResourceEarning(eventEarned, resourceType, resourceSubType, earnValue, bought, actualValueEarnt, 0, string.Empty, 0, 0, TrackingConstants.INBOX_TYPE.DEFAULT);			
    }

	/// <summary>
	/// Middle overload: it keeps the promo and pack details but uses no mission, so "level" falls
	/// back to the latest completed quest node.
	/// </summary>
	public static void trackResourceEarning(TrackingConstants.EARN_EVENT eventEarned, TrackingConstants.RESOURCE_TYPE resourceType, TrackingConstants.RESOURCE_SUB_TYPE resourceSubType, int earnValue, bool bought, int actualValueEarnt, int firstTimePurchased, string diamondPackID, long promoDateStart, long promoDateEnd, TrackingConstants.INBOX_TYPE inboxType)
    {
        trackResourceEarning(eventEarned, resourceType, resourceSubType, earnValue, bought, actualValueEarnt, firstTimePurchased, diamondPackID, promoDateStart, promoDateEnd, inboxType, false, null);
    }

	/// <summary>
	/// Records currency gained. EvbeDorTracking receives the full argument set, and DMO
	/// receives an "in_app_currency_action" with the amount, the currency name and the current
	/// balance. Callers of the shorter overloads always pass through this method.
	/// </summary>
	public static void trackResourceEarning(TrackingConstants.EARN_EVENT eventEarned, TrackingConstants.RESOURCE_TYPE resourceType, TrackingConstants.RESOURCE_SUB_TYPE resourceSubType, int earnValue, bool bought, int actualValueEarnt, int firstTimePurchased, string diamondPackID, long promoDateStart, long promoDateEnd, TrackingConstants.INBOX_TYPE inboxType, bool isEvent, MLevelStats mission)
    {
        // Skipped only when both values are zero. For example, earnValue 0 with actualValueEarnt 5
        // is still logged, although DMO then reports an amount of 0.
        if (earnValue == 0 && actualValueEarnt == 0) 
            return;
		
		// The fifth argument passed on is isEvent, not bought; bought is used only for the DMO
		// "type" below.
		EvbeDor.Analytics.EvbeDorTracking.TrackResourceEarning(eventEarned, resourceType, resourceSubType, earnValue, isEvent, actualValueEarnt, firstTimePurchased, diamondPackID, promoDateStart, promoDateEnd, inboxType);

		if (!string.IsNullOrEmpty(EvbeDor.EvbeDorUtilities.getPlayerKey()))
        {
			Dictionary<string, object> parameters = new Dictionary<string,object>();
			parameters.Add("player_id", EvbeDor.EvbeDorUtilities.getPlayerKey());
            // DMO's "amount" is earnValue; actualValueEarnt goes only to EvbeDorTracking.
            parameters.Add("amount", earnValue);
            
            // Maps the resource type to a DMO currency name and reads that balance from the game
            // player as it is when this runs. Any other resource type adds neither "currency" nor
            // "balance", and the event is still sent.
            switch(resourceType)
            {
                case TrackingConstants.RESOURCE_TYPE.PREMIUM_CURRENCY:
                    parameters.Add("currency", "prisms");
					parameters.Add("balance", GameUtility.GetGamePlayer().premium_currency_total);
                    break;
                case TrackingConstants.RESOURCE_TYPE.GOLD:
                    parameters.Add("currency", "coins");
					parameters.Add("balance", GameUtility.GetGamePlayer().resources["resource1"]);
                    break;
                case TrackingConstants.RESOURCE_TYPE.SOCIAL_POINTS:
                    parameters.Add("currency", "ally_points");
					parameters.Add("balance", GameUtility.GetGamePlayer().social_currency);
                    break;
            }
            
            // bought == true gives "buy" and false gives "earn".
            parameters.Add("type", (bought == false ? "earn" : "buy"));
			parameters.Add("context", eventEarned.ToString());
			parameters.Add("subtype", "consumable");
			// With a mission, quests and events report mission.ID and others report NodeId;
			// without one, the latest completed quest node is used. Here isEvent decides the
			// choice rather than an isQuest flag.
			if (mission != null)
				parameters.Add("level", (int) (isEvent ? mission.ID : (uint) mission.NodeId));
			else
				parameters.Add("level", EvbeDor.Service.Get<QuestService>().GetLatestCompleteLevel().NodeId);
            
			DMOAnalytics.SharedAnalytics.LogAnalyticsEventWithContext("in_app_currency_action", parameters);
        }
    }

    /// <summary>
    /// Convenience overload with no mission. Its "level" falls back to the latest completed quest
    /// node.
    /// </summary>
    public static void trackResourceSpending(TrackingConstants.SPEND_EVENT eventSpent, TrackingConstants.RESOURCE_TYPE resourceType, TrackingConstants.RESOURCE_SUB_TYPE resourceSubType, int spentValue, string boughtItemID, int boughtAmount)
    {
        trackResourceSpending(eventSpent, resourceType, resourceSubType, spentValue, boughtItemID, boughtAmount, false, null);
    }

    /// <summary>
    /// Records currency spent. EvbeDorTracking receives only the event, the types and the
    /// value, while DMO receives an "in_app_currency_action" with a negative amount, balance,
    /// subtype and an optional bought item.
    /// </summary>
    public static void trackResourceSpending(TrackingConstants.SPEND_EVENT eventSpent, TrackingConstants.RESOURCE_TYPE resourceType, TrackingConstants.RESOURCE_SUB_TYPE resourceSubType, int spentValue, string boughtItemID, int boughtAmount, bool isQuest, MLevelStats mission)
    {
        EvbeDor.Analytics.EvbeDorTracking.TrackResourceSpending(eventSpent, resourceType, resourceSubType, spentValue);
		
		if (!string.IsNullOrEmpty(EvbeDor.EvbeDorUtilities.getPlayerKey()))
        {
			Dictionary<string, object> parameters = new Dictionary<string,object>();
            parameters.Add("player_id", EvbeDor.EvbeDorUtilities.getPlayerKey());
			// Spending is reported as a negative amount, e.g. spentValue 50 is sent as -50. This
			// is how DMO rows for spending differ from earning rows, which share the same event
			// name.
			parameters.Add("amount", -spentValue);
            
            switch(resourceType)
            {
                case TrackingConstants.RESOURCE_TYPE.PREMIUM_CURRENCY:
                    parameters.Add("currency", "prisms");
					parameters.Add("balance", GameUtility.GetGamePlayer().premium_currency_total);
                    parameters.Add("type", "use");
                    break;
                case TrackingConstants.RESOURCE_TYPE.GOLD:
                    parameters.Add("currency", "coins");
					parameters.Add("balance", GameUtility.GetGamePlayer().resources["resource1"]);
                    parameters.Add("type", "use");
                    break;
                case TrackingConstants.RESOURCE_TYPE.SOCIAL_POINTS:
                    parameters.Add("currency", "ally_points");
					parameters.Add("balance", GameUtility.GetGamePlayer().social_currency);
                    parameters.Add("type", "use");
                    break;
            }

			parameters.Add("context", eventSpent.ToString());
						
			// These three spend events are tagged "durable"; every other spend is "consumable".
			if (eventSpent == TrackingConstants.SPEND_EVENT.PREMIUM_GACHA || eventSpent == TrackingConstants.SPEND_EVENT.EXTEND_UNIT_INVENTORY || eventSpent == TrackingConstants.SPEND_EVENT.EXTEND_FRIEND_LIST)
			{
				parameters.Add("subtype", "durable");
			}
			else
			{
				parameters.Add("subtype", "consumable");
			}
            
			// The item sub-dictionary is attached only when something was bought. A boughtAmount
			// of 0 or less leaves "item" out, and boughtItemID is then ignored.
			if (boughtAmount > 0)
			{
				Dictionary<string, object> item = new Dictionary<string, object>();
				item.Add("item_id", boughtItemID);
				item.Add("item_count", boughtAmount);			
				parameters.Add("item", item);
			}
			
			if (mission != null)
				parameters.Add("level", (int) (isQuest ? mission.ID : (uint) mission.NodeId));
			else
				parameters.Add("level", EvbeDor.Service.Get<QuestService>().GetLatestCompleteLevel().NodeId);

            DMOAnalytics.SharedAnalytics.LogAnalyticsEventWithContext("in_app_currency_action", parameters);
        }
    }

    /// <summary>
    /// Converts the uint ids to int by formatting and parsing them, so an id above int.MaxValue
    /// throws OverflowException before anything is tracked.
    /// </summary>
    public static void trackUnit(uint unitID, uint unitUID, TrackingConstants.AREA area, int amountChanged)
    {
        EvbeDorTracking.TrackUnits(int.Parse(unitID.ToString()), int.Parse(unitUID.ToString()), area, amountChanged);        
    }

    /// <summary>
    /// Same text-based uint-to-int conversion as trackUnit, forwarded only to EvbeDorTracking.
    /// </summary>
    public static void trackItems(uint itemID, uint itemUID, TrackingConstants.ITEM_TYPE type, TrackingConstants.AREA areaChanged, int amountChanged)
    {
        EvbeDorTracking.TrackItems(int.Parse(itemID.ToString()), int.Parse(itemUID.ToString()), type, areaChanged, amountChanged);        
    }

    /// <summary>
    /// DMO-only "out_of_energy" action; the mission must be non-null because its id is read.
    /// </summary>
    public static void trackOutOfEnergy(bool isQuest, MLevelStats mission)
    {
        Dictionary<string, object> parameters = new Dictionary<string,object>();
        parameters.Add("action", "out_of_energy");
        parameters.Add("level", (int) (isQuest ? mission.ID : (uint) mission.NodeId));
        parameters.Add("context", "battle");
        parameters.Add("player_id", EvbeDor.EvbeDorUtilities.getPlayerKey());

        DMOAnalytics.SharedAnalytics.LogGameAction(parameters);
    }

    /// <summary>
    /// Records a battle start. EvbeDorTracking receives the mission id, the ally leader and
    /// the five unit ids, and DMO receives a "game_start" action. The mission, the ally and its
    /// leader are all dereferenced, so none of them may be null.
    /// </summary>
    public static void trackMissionEnter(bool isQuest, MLevelStats mission, uint heroID, SocialPlayer ally, uint unit1ID, uint unit2ID, uint unit3ID, uint unit4ID, uint unit5ID)
    {
        // heroID is not passed here; it appears only in the DMO context below.
        EvbeDorTracking.TrackMissionEnter(mission.ID, (int)ally.leader.ID, (int)unit1ID, (int)unit2ID, (int)unit3ID, (int)unit4ID, (int)unit5ID);

        Dictionary<string, object> parameters = new Dictionary<string,object>();
        parameters.Add("action", "game_start");
        // In this row "type" is the selected formation's cost and "message" is the player's level.
        parameters.Add("type", GameUtility.GetGamePlayer().GetSelectedFormationCost());
        parameters.Add("message", GameUtility.GetGamePlayer().level);
        parameters.Add("level", (int) (isQuest ? mission.ID : (uint) mission.NodeId));
        // Casts the id to the Hero enum and sends its name. An id with no matching member prints
        // as the number itself.
        parameters.Add("context", ((Hero) (int) heroID).ToString());
        parameters.Add("player_id", EvbeDor.EvbeDorUtilities.getPlayerKey());

        DMOAnalytics.SharedAnalytics.LogGameAction(parameters);
    }

    /// <summary>
    /// Records a win. EvbeDorTracking receives the mission id, true and the gold reward, and
    /// DMO receives a "success" action whose "type" is hpPercent and whose "message" is the
    /// formation cost.
    /// </summary>
    public static void trackMissionSuccess(bool isQuest, MLevelStats mission, uint leaderID, int hpPercent, string hpLeftOverTotal, int xpGained, SecureUInt rewardGold)
    {
        // SecureUInt is first converted to uint and then cast to int.
        EvbeDorTracking.TrackMissionExit(mission.ID, true, (int)((uint) rewardGold));

        Dictionary<string, object> parameters = new Dictionary<string,object>();
        parameters.Add("action", "success");
        parameters.Add("type", hpPercent);
        parameters.Add("message", GameUtility.GetGamePlayer().GetSelectedFormationCost());
        parameters.Add("level", (int) (isQuest ? mission.ID : (uint) mission.NodeId));
        parameters.Add("context", leaderID.ToString());
        parameters.Add("player_id", EvbeDor.EvbeDorUtilities.getPlayerKey());

        DMOAnalytics.SharedAnalytics.LogGameAction(parameters);
    }

    /// <summary>
    /// The mirror of trackMissionSuccess for a loss, with false passed to EvbeDorTracking and
    /// "fail" sent to DMO.
    /// </summary>
    public static void trackMissionFailed(bool isQuest, MLevelStats mission, uint leaderID, float percentageCompleted, bool giveup, SecureUInt rewardGold)
    {
        EvbeDorTracking.TrackMissionExit(mission.ID, false, (int)((uint) rewardGold));

        Dictionary<string, object> parameters = new Dictionary<string,object>();
        parameters.Add("action", "fail");
        // The float is widened to double, so the value can carry extra digits: 0.1f arrives as
        // about 0.100000001490116.
        parameters.Add("type", Convert.ToDouble(percentageCompleted));
        parameters.Add("message", GameUtility.GetGamePlayer().GetSelectedFormationCost());
        parameters.Add("level", (int) (isQuest ? mission.ID : (uint) mission.NodeId));
        parameters.Add("context", leaderID.ToString());
        parameters.Add("player_id", EvbeDor.EvbeDorUtilities.getPlayerKey());

        DMOAnalytics.SharedAnalytics.LogGameAction(parameters);
    }

    /// <summary>
    /// A retry sends two DMO actions in this order: "extender", with the hero name as its type,
    /// then "fail_soft", with the completion percentage. Neither is sent to EvbeDorTracking.
    /// </summary>
    public static void trackMissionRetry(bool isQuest, MLevelStats mission, uint leaderID, int heroID, float percentageCompleted)
    {
        Dictionary<string, object> parameters = new Dictionary<string, object>();
        parameters.Add("action", "extender");
        parameters.Add("type", ((Hero) heroID).ToString());
        parameters.Add("level", (int) (isQuest ? mission.ID : (uint) mission.NodeId));
		parameters.Add("context", leaderID.ToString());
        parameters.Add("player_id", EvbeDor.EvbeDorUtilities.getPlayerKey());

        DMOAnalytics.SharedAnalytics.LogGameAction(parameters);

		// A new dictionary is built for the second event, because calling Add on keys already in
		// the first one would throw ArgumentException.
		parameters = new Dictionary<string, object>();
		parameters.Add("action", "fail_soft");
        parameters.Add("type", Convert.ToDouble(percentageCompleted));
        parameters.Add("message", GameUtility.GetGamePlayer().GetSelectedFormationCost());
        parameters.Add("level", (int) (isQuest ? mission.ID : (uint) mission.NodeId));
		parameters.Add("context", leaderID.ToString());
        parameters.Add("player_id", EvbeDor.EvbeDorUtilities.getPlayerKey());
        
        DMOAnalytics.SharedAnalytics.LogGameAction(parameters);
    }

    /// <summary>
    /// Groups the gained units by unit_id and sends one "bots_gained" action per distinct id, with
    /// the count in "context" and the rarity tier in "message". Null entries are ignored, and an
    /// empty list sends nothing.
    /// </summary>
    public static void trackMissionUnitsGained(bool isQuest, MLevelStats mission, uint leaderID, List<Unit> units)
    {
        Dictionary<uint, int> unitIDs = new Dictionary<uint,int>();
        Dictionary<uint, int> unitRarity = new Dictionary<uint,int>();

        foreach(Unit unit in units)
        {
            if(unit != null)
            {
                // Rarity is read from the first unit seen with each id. Example: ids [7, 7, 9]
                // give id 7 with a count of 2 and id 9 with a count of 1.
                if(!unitIDs.ContainsKey(unit.unit_id))
                {
                    unitIDs[unit.unit_id] = 1;
                    unitRarity[unit.unit_id] = unit.getMetaUnit().RarityTier;
                }
                else
                    unitIDs[unit.unit_id]++;
            }
        }

		// Dictionary enumeration order is not guaranteed, so the per-id events may arrive in any
		// order.
		foreach (KeyValuePair<uint, int> unitPair in unitIDs)
        {
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters.Add("action", "bots_gained");
            parameters.Add("type", unitPair.Key);
            parameters.Add("message", unitRarity[unitPair.Key]);
            parameters.Add("level", (int) (isQuest ? mission.ID : (uint) mission.NodeId));
            parameters.Add("context", unitPair.Value);
			parameters.Add("player_id", EvbeDor.EvbeDorUtilities.getPlayerKey());
            
            DMOAnalytics.SharedAnalytics.LogGameAction(parameters);
        }
    }

    /// <summary>
    /// Same grouping as trackMissionUnitsGained, keyed by material ID, with no rarity. leaderID is
    /// not sent.
    /// </summary>
    public static void trackMissionMaterialsGained(bool isQuest, MLevelStats mission, uint leaderID, List<MEvolutionMaterial> materials)
    {
        Dictionary<uint, int> materialIDs = new Dictionary<uint,int>();

        foreach(MEvolutionMaterial material in materials)
        {
            if(material != null)
            {
                if(!materialIDs.ContainsKey(material.ID))
                    materialIDs[material.ID] = 1;
                else
                    materialIDs[material.ID]++;
            }
        }
        
        foreach (KeyValuePair<uint, int> materialPair in materialIDs)
        {
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters.Add("action", "materials_gained");
            parameters.Add("type", materialPair.Key);
            parameters.Add("level", (int) (isQuest ? mission.ID : (uint) mission.NodeId));
            parameters.Add("context", materialPair.Value);
			parameters.Add("player_id", EvbeDor.EvbeDorUtilities.getPlayerKey());
            
            DMOAnalytics.SharedAnalytics.LogGameAction(parameters);
        }
    }

    /// <summary>
    /// "message" carries the number of hero skill uses and "context" carries the hero name from the
    /// Hero enum.
    /// </summary>
    public static void trackMissionHeroSkillsUsed(bool isQuest, MLevelStats mission, int heroID, int count)
    {
        Dictionary<string, object> parameters = new Dictionary<string,object>();
        parameters.Add("action", "use_hero_skill");
        parameters.Add("message", count);
        parameters.Add("level", (int) (isQuest ? mission.ID : (uint) mission.NodeId));
        parameters.Add("context", ((Hero) heroID).ToString());
        parameters.Add("player_id", EvbeDor.EvbeDorUtilities.getPlayerKey());

        DMOAnalytics.SharedAnalytics.LogGameAction(parameters);
    }

    /// <summary>
    /// "message" carries the number of unit skill uses and "context" carries the unit id as text.
    /// </summary>
    public static void trackMissionUnitSkillsUsed(bool isQuest, MLevelStats mission, uint unitID, int count)
    {
        Dictionary<string, object> parameters = new Dictionary<string,object>();
        parameters.Add("action", "use_bot_skill");
        parameters.Add("message", count);
        parameters.Add("level", (int) (isQuest ? mission.ID : (uint) mission.NodeId));
        parameters.Add("context", unitID.ToString());
        parameters.Add("player_id", EvbeDor.EvbeDorUtilities.getPlayerKey());
        
        DMOAnalytics.SharedAnalytics.LogGameAction(parameters);
    }

    /// <summary>
    /// The first star is always counted. The two optional stars add to the count and fill positions
    /// in an underscore-separated flag string.
    /// </summary>
    public static void trackMissionStarGrading(bool isQuest, MLevelStats mission, StarGrading grading)
    {
        // Example: STAR_TWO true and STAR_THREE false give type 2 and message "1_1_0"; neither
        // flag set gives 1 and "1_0_0".
        int starCount = 1;
        string starString = "1_";

        if(grading.STAR_TWO)
        {
            starCount++;
            starString += "1_";
        }
        else
        {
            starString += "0_";
        }
        if(grading.STAR_THREE)
        {
            starCount++;
            starString += "1";
        }
        else
        {
            starString += "0";
        }
        
        Dictionary<string, object> parameters = new Dictionary<string,object>();
        parameters.Add("action", "star_rating");
        parameters.Add("type", starCount);
        parameters.Add("message", starString);
        parameters.Add("level", (int) (isQuest ? mission.ID : (uint) mission.NodeId));
        parameters.Add("context", "star_rating");
        parameters.Add("player_id", EvbeDor.EvbeDorUtilities.getPlayerKey());
        
        DMOAnalytics.SharedAnalytics.LogGameAction(parameters);
    }

    /// <summary>
    /// The action prefix depends on premium ("prism_activate" or "ally_activate"), and "level"
    /// carries the quantity, not a mission.
    /// </summary>
    public static void trackGachaActivate(bool premium, string eventName, int quantity)
    {
        Dictionary<string, object> parameters = new Dictionary<string,object>();
        parameters.Add("action", premium == false ? "ally_activate" : "prism_activate");
        parameters.Add("type", eventName);
        parameters.Add("level", quantity);
        parameters.Add("context", "lucky_cat");
        parameters.Add("player_id", EvbeDor.EvbeDorUtilities.getPlayerKey());
        
        DMOAnalytics.SharedAnalytics.LogGameAction(parameters);
    }

    /// <summary>
    /// Logs a single gacha unit result; "level" carries its rarity tier. The unit must be non-null.
    /// </summary>
    public static void trackGachaReward(bool premium, Unit unit)
    {
        Dictionary<string, object> parameters = new Dictionary<string,object>();
        parameters.Add("action", premium == false ? "ally_reward" : "prism_reward");
        parameters.Add("type", unit.unit_id);
        parameters.Add("message", "Bot");
        parameters.Add("level", unit.getMetaUnit().RarityTier);
        parameters.Add("context", "lucky_cat");
        parameters.Add("player_id", EvbeDor.EvbeDorUtilities.getPlayerKey());
        
        DMOAnalytics.SharedAnalytics.LogGameAction(parameters);
    }
    
    /// <summary>
    /// Records an evolution. EvbeDorTracking receives the source unit, the resulting unit id
    /// and the material ids, and DMO receives an "evolve" action.
    /// </summary>
    public static void trackUnitEvolution(Unit unit, uint resultantUnitID, List<uint> materialsUsed)
    {
        List<int> materials = new List<int>();
        foreach(uint material in materialsUsed)
        {
            // Each uint material id is formatted and parsed to int, so any id above int.MaxValue
            // throws before tracking starts.
            materials.Add(int.Parse(material.ToString()));   
        }
        EvbeDorTracking.TrackUnitEvolution((int)unit.ID, int.Parse(resultantUnitID.ToString()), materials);
        
        Dictionary<string, object> parameters = new Dictionary<string,object>();
        parameters.Add("action", "evolve");
        parameters.Add("type", (int) unit.ID);
        // Reports the unit's current rarity tier plus one, e.g. tier 3 is sent as 4.
        parameters.Add("level", unit.getMetaUnit().RarityTier + 1);
        parameters.Add("context", "team");
        parameters.Add("player_id", EvbeDor.EvbeDorUtilities.getPlayerKey());
        
        DMOAnalytics.SharedAnalytics.LogGameAction(parameters);
    }

    /// <summary>
    /// Records a fusion, which DMO logs as "level_up" in the "team" context with the multiplier
    /// widened to double. "level" carries unit.level as it is when this is called.
    /// </summary>
    public static void trackUnitFusion(Unit unit, float multiplier, uint exp, List<uint> materialsUsed)
    {
        List<int> materials = new List<int>();
        foreach(uint material in materialsUsed)
        {
            materials.Add(int.Parse(material.ToString()));   
        }
        EvbeDorTracking.TrackUnitFusion((int)unit.ID, int.Parse(exp.ToString()), materials);
        
        Dictionary<string, object> parameters = new Dictionary<string,object>();
        parameters.Add("action", "level_up");
        parameters.Add("type", (int) unit.ID);
        parameters.Add("message", Convert.ToDouble(multiplier));
        parameters.Add("level", unit.level);
        parameters.Add("context", "team");
        parameters.Add("player_id", EvbeDor.EvbeDorUtilities.getPlayerKey());
        
        DMOAnalytics.SharedAnalytics.LogGameAction(parameters);
    }

    /// <summary>
    /// "type" carries the leader id and "level" carries the number of bots changed.
    /// </summary>
    public static void trackEditTeam(uint leaderID, int botsChanged)
    {
        Dictionary<string, object> parameters = new Dictionary<string,object>();
        parameters.Add("action", "edit_team");
        parameters.Add("type", leaderID);
        parameters.Add("level", botsChanged);
        parameters.Add("context", "team");
        parameters.Add("player_id", EvbeDor.EvbeDorUtilities.getPlayerKey());

        DMOAnalytics.SharedAnalytics.LogGameAction(parameters);
    }

    /// <summary>
    /// The friend id goes in "message"; the type is always "in_game".
    /// </summary>
    public static void trackFriendRequestAccepted(string friendID)
    {
        Dictionary<string, object> parameters = new Dictionary<string, object>();
        parameters.Add("action", "friend_request_accepted");
        parameters.Add("type", "in_game");
        parameters.Add("message", friendID);
        parameters.Add("context", "social");
        parameters.Add("player_id", EvbeDor.EvbeDorUtilities.getPlayerKey());

        DMOAnalytics.SharedAnalytics.LogGameAction(parameters);
    }

    /// <summary>
    /// Sends a DMO "step_timing" event with the mission id in "location" and the elapsed time as a
    /// double. A null mission sends nothing.
    /// </summary>
    public static void trackPlayTime(bool isQuest, MLevelStats mission, bool success, float elapsedTime)
    {
        if(mission != null)
        {
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters.Add("context", success ? "success" : "fail");
            parameters.Add("location", (int) (isQuest ? mission.ID : (uint)mission.NodeId));
            parameters.Add("elapsed_time", Convert.ToDouble(elapsedTime));
            parameters.Add("player_id", EvbeDor.EvbeDorUtilities.getPlayerKey());

            DMOAnalytics.SharedAnalytics.LogAnalyticsEventWithContext("step_timing", parameters);
        }
    }

    /// <summary>
    /// Logged as an "ftue" action but sent directly, so unlike the ftue helpers it leaves
    /// ftueTracker unchanged.
    /// </summary>
    public static void trackStarterBotSelection(uint unit_id)
    {
        Dictionary<string, object> parameters = new Dictionary<string, object>();
        parameters.Add("action", "ftue");
        parameters.Add("type", unit_id);
        parameters.Add("context", "starter_bot");
        parameters.Add("player_id", EvbeDor.EvbeDorUtilities.getPlayerKey());

        DMOAnalytics.SharedAnalytics.LogGameAction(parameters);
    }

    /// <summary>
    /// The DLC methods differ only in their "action" value, and each one tags the event with the
    /// latest completed quest node.
    /// </summary>
    public static void trackDLCPopup()
    {
		Dictionary<string, object> parameters = new Dictionary<string, object>();
        parameters.Add("action", "display_popup");
        parameters.Add("context", "DLC");
        parameters.Add("level", EvbeDor.Service.Get<QuestService>().GetLatestCompleteLevel().NodeId);
        parameters.Add("player_id", EvbeDor.EvbeDorUtilities.getPlayerKey());

        DMOAnalytics.SharedAnalytics.LogGameAction(parameters);
    }

    /// <summary>
    /// "accept_download": the player agreed to the download offered by the popup.
    /// </summary>
    public static void trackDLCConfirmDownload()
    {
		Dictionary<string, object> parameters = new Dictionary<string, object>();
        parameters.Add("action", "accept_download");
        parameters.Add("context", "DLC");
        parameters.Add("level", EvbeDor.Service.Get<QuestService>().GetLatestCompleteLevel().NodeId);
        parameters.Add("player_id", EvbeDor.EvbeDorUtilities.getPlayerKey());

        DMOAnalytics.SharedAnalytics.LogGameAction(parameters);
    }

    /// <summary>
    /// "dismiss_download": the player declined the download.
    /// </summary>
    public static void trackDLCCancelDownload()
    {
		Dictionary<string, object> parameters = new Dictionary<string, object>();
        parameters.Add("action", "dismiss_download");
        parameters.Add("context", "DLC");
        parameters.Add("level", EvbeDor.Service.Get<QuestService>().GetLatestCompleteLevel().NodeId);
        parameters.Add("player_id", EvbeDor.EvbeDorUtilities.getPlayerKey());

        DMOAnalytics.SharedAnalytics.LogGameAction(parameters);
    }
	
	/// <summary>
	/// This "ad_action" event carries fixed values only and no player id, unlike the other events
	/// here.
	/// </summary>
	public static void trackMoreCyteraButtonPressed()
	{
		// placement: More_Cytera 
		// creative: Main_Button 
		// type: Impression
		
		Dictionary<string, object> parameters = new Dictionary<string, object>();
		parameters.Add("placement", "More_Cytera");
        parameters.Add("creative", "Main_Button");
        parameters.Add("type", "Impression");        

        DMOAnalytics.SharedAnalytics.LogAnalyticsEventWithContext("ad_action", parameters);
	}

    /// <summary>
    /// "finished_download": same shape as the other DLC events.
    /// </summary>
    public static void trackDLCCompleteDownload()
    {
        Dictionary<string, object> parameters = new Dictionary<string, object>();
        parameters.Add("action", "finished_download");
        parameters.Add("context", "DLC");
        parameters.Add("level", EvbeDor.Service.Get<QuestService>().GetLatestCompleteLevel().NodeId);
        parameters.Add("player_id", EvbeDor.EvbeDorUtilities.getPlayerKey());

		DMOAnalytics.SharedAnalytics.LogGameAction(parameters);
    }
}
