/*
 * Acts as a static registry of server addresses. UrlGalnovoLiveServer picks the base address from
 * the selected ServerType, and ClientAppKey and GameServerBaseUrl are mutable settings that start
 * as empty strings. Every other property returns a fixed string: three are absolute page
 * addresses, and the rest are relative endpoint paths. Most paths end in "?" so a query string can
 * follow directly, and a few carry {0}/{1} placeholders that must be filled with string.Format
 * before use. Nothing here builds a request; callers combine a base address, a path and the
 * parameters themselves.
 */
using UnityEngine;

namespace EvbeDor
{
	public sealed class EvbeDorDomain
	{
		/// <summary>
		/// Starts as Live, so UrlGalnovoLiveServer returns the production address until
		/// ConnectServer is changed.
		/// </summary>
		private static ServerType s_serverType = ServerType.Live;
		
		/// <summary>
		/// Both fields are set from the same BH6Constants value, so Development and Live currently
		/// resolve to the same address.
		/// </summary>
		private static string s_urlGalnovoLiveDevelopment = BH6Constants.GAME_SERVER_URL;
		private static string s_urlGalnovoLiveProduction = BH6Constants.GAME_SERVER_URL;
		
		private static string s_clientAppKey = string.Empty;
		
		private static string s_gameServerBaseUrl = string.Empty;
		
		/// <summary>
		/// Only Development and Live map to an address; Staging and Test are accepted values but
		/// make UrlGalnovoLiveServer return an empty string.
		/// </summary>
		public enum ServerType{
			Development,
			Staging,
			Live,
			Test
		}
		
		/// <summary>
		/// The value is worked out on each read, so changing ConnectServer takes effect on the next
		/// access. Example: ConnectServer = Test gives string.Empty, and ConnectServer = Live gives
		/// the production field.
		/// </summary>
		public static string UrlGalnovoLiveServer
		{
			get{
				if(	s_serverType == ServerType.Live)
				{
					// Formatting with "{0}" returns the field's text unchanged, and a null field
					// becomes an empty string instead of null.
					return string.Format("{0}", s_urlGalnovoLiveProduction);
				}else if(	s_serverType == ServerType.Development)
				{
					return string.Format("{0}", s_urlGalnovoLiveDevelopment);
				}else{
					return string.Empty;
				}
			}
		}
		
		/// <summary>
		/// Selects which branch UrlGalnovoLiveServer takes; no other member reads it.
		/// </summary>
		public static ServerType ConnectServer
		{
			get{return s_serverType;}
			set{s_serverType = value;}
		}
		
		/// <summary>
		/// Initialised to string.Empty rather than null, so reading it before it is set gives ""
		/// and not a null reference.
		/// </summary>
		public static string ClientAppKey
		{
			get{return s_clientAppKey;}
			set{s_clientAppKey = value;}
		}
		
		/// <summary>
		/// Stored separately from UrlGalnovoLiveServer; nothing here keeps the two in step.
		/// </summary>
		public static string GameServerBaseUrl
		{
			get{return s_gameServerBaseUrl;}
			set{s_gameServerBaseUrl = value;}
		}
		
		/// <summary>
		/// These three are full absolute addresses, unlike the relative endpoint paths below.
		/// </summary>
		public static string GalnovoPageUrl
		{
			get{return "http://www.publisher.example";}
		}
		
		public static string GalnovoTermsUrl
		{
			get{return "http://www.publisher.example/terms.html";}
		}
		
		public static string GalnovoPolicyUrl
		{
			get{return "http://www.publisher.example/policy.html";}
		}
		
		public static string ResetPasswordUrl
		{
			get{return "accounts/generate_reset_password_link/";}
		}
		
		/// <summary>
		/// The trailing "?" lets query parameters be appended directly after the path.
		/// </summary>
		public static string GuestLoginUrl
		{
			get{return "accounts/login/guest/?";}
		}
		
		public  static string CheckGuestAccount
		{
			get{return "accounts/guest/get/";}
		}
		
		/// <summary>
		/// Needs two arguments: {0} fills a path segment and {1} the delete_guest_acc value.
		/// Example: string.Format(url, "x", "1") gives
		/// "accounts/x/bind_or_login/?delete_guest_acc=1".
		/// </summary>
		public static string BindToGalnovoLiveForFacebookUrl
		{
			get{return "accounts/{0}/bind_or_login/?delete_guest_acc={1}";}
		}
		
		/// <summary>
		/// {0} fills one path segment; there is no trailing "?", so any query must be added with
		/// its own separator.
		/// </summary>
		public static string BindToGalnovoLiveForNetworkUrl
		{
			get{return "accounts/bind/{0}/";}
		}

		public static string UpdateGalnovoLiveUserInfo
		{
			get{return "accounts/game_user/update/";}
		}
		
		public static string VerifyReceiptUrl
		{
			get{return "wallet/android_verify_receipt_and_topup/?";}
		}
		
		/// <summary>
		/// Four placeholders, filled in order as ak, token, platform_type and device_token; all
		/// four must be supplied to string.Format.
		/// </summary>
		public static string GetGalnovoLiveDeviceTokenRegisterUrl
		{
			get{return "push_notification/bind_device/?ak={0}&token={1}&platform_type={2}&device_token={3}";}
		}
		/// <summary>
		/// Only {0} to {2} are format placeholders here, so string.Format needs three arguments and
		/// leaves the rest of the text as written.
		/// </summary>
		public static string  GetPushNotificationRegisterUrl 
		{
			get{return "push_notification/bind_device/?ak={0}&token={1}&platform_type={2}&device_token=%@";}
		}
		
		/// <summary>
		/// {0} fills the path segment before upload_image.
		/// </summary>
		public static string GetUploadedImageUrl
		{
			get{return "sns_agent/{0}/upload_image/";}
		}
		
		public static string GetTimeUrl
		{
			// Paths from here on share the "base/" prefix and end in "?", ready for a query
			// string.
			get{return "base/time/?";}
		}
		
		#region Login
		public static string LoginUrl
		{
			get{return "base/player/login/?";}
		}
		
		public static string ConnectUrl
		{
			get{return "base/player/connect/?";}
		}
		
		public static string MapSocialUrl
		{
			get{return "base/player/map_social/?";}
		}
		
		public static string MigrateSocialUrl
		{
			get{return "base/player/migrate_social/?";}
		}
		public static string GetBySocialUrl
		{
			get{return "base/player/get_by_social/?";}
		}
		public static string RedeemCodeURL
		{
			get{return "base/player/redeem_code/?";}
		}
		
		public static string MigrateDeviceUrl
		{
			get{return "base/player/migrate_device/?";}
		}
		#endregion
		
		public static string GetWorldUrl
		{
			get{return "base/quest/worlds/?";}
		}
		
		public static string GetBattleUrl
		{
			get{return "base/quest/worlds/?";}
		}
		
		/// <summary>
		/// Arena endpoints grouped under base/arena/; each returns a fixed relative path.
		/// </summary>
		public static string GetMainArenaUrl
		{
			get{return "base/arena/main/?";}
		}
		public static string GetRefillEnergyUrl
		{
			get{return "base/arena/reover_arena_energy_full/?";}
		}
		
		public static string GetArenaUrl
		{
			get{return "base/arena/get_arena_matching/?";}
		}
		
		public static string GetStartBattleUrl
		{
			get{return "base/arena/start_battle/?";}
		}
		
		public static string GetEndBattleUrl
		{
			get{return "base/arena/end_battle/?";}
		}
		
		public static string GetBattleRecordUrl
		{
			get{return "base/arena/record/?";}
		}
		
		/// <summary>
		/// The friend and overall rankings are separate endpoints, not one path with a parameter.
		/// </summary>
		public static string GetArenaFriendRankingUrl
		{
			get{return "base/arena/get_arena_friends_ranking/?";}
		}
		public static string GetArenaOverallRankingUrl
		{
			get{return "base/arena/get_arena_overall_ranking/?";}
		}
		
		public static string GetRankingRewardListUrl
		{
			get{return "base/arena/ranking_reward_list/?";}
		}
		
		/// <summary>
		/// Friend endpoints share the base/friend/ prefix.
		/// </summary>
		public static string GetFriendUpdateUrl
		{
			get{return "base/friend/update/?";}
		}
		
		public static string GetStrangersUrl
		{
			get{return "base/friend/get_stranger/?";}
		}
		
		public static string GetFriendRequestsUrl
		{
			get{return  "base/friend/get_request/?";}
		}
		
		public static string GetFriendSearchPlayerKeyUrl
		{
			get{return "base/friend/search_by_playerkey/?";}
		}
		
		public static string GetFriendSearchSocialIdUrl
		{
			get{return "base/friend/search_by_socialid/?";}
		}
		
		/// <summary>
		/// These endpoints return temporary storage keys; GameStateManager requests the game-state
		/// one through ServerService.
		/// </summary>
		public static string GetS3CMSAuthenticationUrl
		{
			get{return "base/aws/get_cms_temp_key/?";}
		}
		
		public static string GetS3GameStateAuthenticationUrl
		{
			get{return "base/aws/get_game_state_temp_key/?";}
		}
		
		//--------------------------
		// Gacha / Roulette URLS
		//--------------------------
		
		public static string GetGachaDataUrl
		{
			get{return "base/gacha/main/?";}
		}
		
		public static string DoGachaUrl
		{
			get{return "base/gacha/do/?";}
		}
		
		public static string GetInboxDataUrl
		{
			get{return "base/inbox/main/?";}
		}
		
		public static string GetInboxSendGiftUrl
		{
			get{return "base/inbox/send_player/?";}
		}
		
		public static string UpdateServerInboxDataUrl
		{
			get{return "base/inbox/update/?";}
		}
		public static string GetEventMainUrl
		{
			get{return "base/event/main/?";}
		}
		
		public static string GetStartEventUrl
		{
			get{return "base/event/start/?";}
		}
		
		public static string GetContinueEventUrl
		{
			get{return "base/event/continue/?";}
		}
		
		public static string GetEventProgressUrl
		{
			get{return "base/event/progress/?";}
		}
		
		public static string GetEventEndUrl
		{
			get{return "base/event/end/?";}
		}
		
		//--------------------------
		// Shop URLS
		//--------------------------
		public static string GetShopUrl
		{
			get{return "base/shop/main/?";}
		}
		
		public static string GetBundleURL
		{
			get{return "base/bundle/main/?";}
		}
		
		//--------------------------
		// Daily Login URLS
		//--------------------------
		
		public static string GetDailyLoginUrl
		{
			get{return "base/daily_login/main_bonus/?";}
		}
		
		public static string GetDailyLoginMainUrl
		{
			get{return "base/daily_login/main/?";}
		}
		
		//--------------------------
		// Session, quest, purchase and talent URLS
		//--------------------------
		public static string SessionUrl { get{return "base/player/session/?";} }
		public static string QuestCompleteUrl { get{return "base/quest/complete/?";} }
		public static string GetQuestEnergyRefillUrl { get{return "base/quest/refill_energy/?";} }
		public static string GetRetryBattleUrl { get{return "base/quest/retry_battle/?";} }
		public static string DoGachaOnlineUrl { get{return "base/gacha/do_online/?";} }
		public static string ClaimInboxGemUrl { get{return "base/inbox/claim_gem/?";} }
		public static string GetIAPPackagesUrl { get{return "base/shop/iap_packages/?";} }
		public static string VerifyPaymentUrl { get{return "base/shop/verify_payment/?";} }
		public static string GetSubscriptionAckUrl { get{return "base/shop/subscription_ack/?";} }
		public static string GetInventoryExtensionPurchaseUrl { get{return "base/shop/inventory_extension/?";} }
		public static string GetFriendExtensionPurchaseUrl { get{return "base/shop/friend_extension/?";} }
		public static string GetItemExtensionPurchaseUrl { get{return "base/shop/item_extension/?";} }
		public static string GetHeroPurchaseUrl { get{return "base/shop/hero_power/?";} }
		public static string GetBundlePurchaseUrl { get{return "base/bundle/purchase/?";} }
		public static string GetPlayerTalentUrl { get{return "base/talent/main/?";} }
		public static string UpgradePlayerTalentUrl { get{return "base/talent/upgrade/?";} }
		public static string GetPlayerTalentRefillUrl { get{return "base/talent/refill/?";} }
		public static string CheatAddGemUrl { get{return "base/cheat/add_gem/?";} }
	}
}
