/*
 * Builds and sends one HTTP request per call to two backends: account calls go to the GalnovoLive
 * server, and game calls go to the game server base URL. Each method joins a base URL with an
 * endpoint constant from EvbeDorDomain and builds a body. It hands both to the HttpService got
 * from Service.Get, together with the caller's tag, a ServerType and an optional callback, then
 * returns the HttpTask at once without waiting for a reply. Account calls start from
 * EvbeDorUtilities.GetDeviceAndTokenParams and send that string dictionary as an escaped query
 * string, while game calls pass an object dictionary, or nothing, through
 * EvbeDorUtilities.GetPostData. The class keeps no state of its own, so any order needed between
 * calls, such as signing in before game requests, is left to the callers and to the helpers.
 */
using System.Collections.Generic;
using UnityEngine;
using JsonFx.Json;

//***BaseSDKModification
namespace EvbeDor
{
	/// <summary>
	/// Every public method here is a thin request builder that returns the HttpTask without
	/// waiting, so results reach the caller only through the callback or the task, matched by the
	/// tag the caller chose.
	/// </summary>
	public class ServerService : CSingleton
	{
		/// <summary>
		/// The constructor sets nothing; every method reads what it needs from EvbeDorDomain,
		/// EvbeDorUtilities and Service on each call.
		/// </summary>
		public ServerService()
		{

		}

		/// <summary>
		/// Signs in with a GalnovoLive user name and password, using the same URL template that
		/// BindNetworkOnGalnovoLive uses for Facebook.
		/// </summary>
		public HttpTask LoginToGalnovoLive (string networkType, string userName, string password, int tag, GalnovoAction callback = null)
		{
			// The second format argument is fixed at "0", the slot that BindNetworkOnGalnovoLive
			// fills from deleteToken, so this request always builds the URL the same way as a bind
			// call with deleteToken set to false.
			string url = EvbeDorDomain.UrlGalnovoLiveServer + string.Format(EvbeDorDomain.BindToGalnovoLiveForFacebookUrl, networkType, "0");
			Dictionary<string, string> apiParams = EvbeDorUtilities.GetDeviceAndTokenParams();
			// Dictionary.Add throws ArgumentException if GetDeviceAndTokenParams already returned
			// a "username" or "password" key, so those names must stay out of the shared device
			// parameters.
			apiParams.Add ("username", userName);
			apiParams.Add ("password", password);

			// The string dictionary becomes one escaped query string, which is sent as the POST
			// body rather than appended to the URL.
			string escapedQueryStr = EvbeDorUtilities.EscapeQueryStringFromDictionary(apiParams);

			D.Log("================================================================================"
			          +"    URL :"+url.ToString());
			HttpTask task = Service.Get<HttpService>().POST(
							url,
							escapedQueryStr,
							tag,
			                ServerType.GalnovoLive,
							callback,
							true, true);
			return task;
		}
		/// <summary>
		/// Signs in through a social network token instead of a password, posting to the same
		/// Facebook-style URL with "0" in its second slot.
		/// </summary>
		public HttpTask LoginToGalnovoLiveForNetwork (string networkType, string networkAccessToken, string networkUserId, int tag, GalnovoAction callback = null)
		{


			string url = EvbeDorDomain.UrlGalnovoLiveServer + string.Format(EvbeDorDomain.BindToGalnovoLiveForFacebookUrl, networkType, "0");
			// The user id and token are joined with a pipe, so id "42" and token "abc" give
			// "42|abc"; any pipe inside the id would make the split on the other side ambiguous.
			string networkInfo = networkUserId + "|" + networkAccessToken;
			// The key is built from the network name, so a networkType of "net" gives the key
			// "net_access_info" and each network gets its own parameter.
			string networkInfoParam = networkType + "_access_info";
			Dictionary<string, string> apiParams = EvbeDorUtilities.GetDeviceAndTokenParams();
			apiParams.Add (networkInfoParam, networkInfo);

			string escapedQueryStr = EvbeDorUtilities.EscapeQueryStringFromDictionary(apiParams);

			D.Log("********************************************************************************"
			          +"   URL :"+url.ToString());
			HttpTask task = Service.Get<HttpService>().POST(
							url,
							escapedQueryStr,
							tag,
			                ServerType.GalnovoLive,
							callback,
							true, true);
			return task;

		}

		/// <summary>
		/// Asks the GalnovoLive server to reset the password of the given user name; only the
		/// device parameters and the user name are sent.
		/// </summary>
		public HttpTask ResetGalnovoLivePassword( string userName, int tag, GalnovoAction callback = null)
		{
			string url = EvbeDorDomain.UrlGalnovoLiveServer + EvbeDorDomain.ResetPasswordUrl;
			Dictionary<string, string> apiParams = EvbeDorUtilities.GetDeviceAndTokenParams();
			apiParams.Add ("username", userName);

			string escapedQueryStr = EvbeDorUtilities.EscapeQueryStringFromDictionary(apiParams);

			D.Log("URL :"+url.ToString());
			D.Log("escapedQueryStr :"+escapedQueryStr.ToString());
			HttpTask task = Service.Get<HttpService>().POST(
							url,
							escapedQueryStr,
							tag,
			                ServerType.GalnovoLive,
							callback,
							true, true);
			return task;
		}

		/// <summary>
		/// Guest sign-in sends only the device and token parameters, with no user name or password.
		/// </summary>
		public HttpTask LoginToGalnovoLiveAsGuest(int tag, GalnovoAction callback = null )
		{
			string url = EvbeDorDomain.UrlGalnovoLiveServer + EvbeDorDomain.GuestLoginUrl;
			Dictionary<string, string> apiParams = EvbeDorUtilities.GetDeviceAndTokenParams();

			string escapedQueryStr = EvbeDorUtilities.EscapeQueryStringFromDictionary(apiParams);

			D.Log("URL :"+url.ToString());
			D.Log("escapedQueryStr :"+escapedQueryStr.ToString());
			// Unlike the other GalnovoLive calls, this one passes false as the first of the two
			// trailing flags to POST.
			HttpTask task = Service.Get<HttpService>().POST(
							url,
							escapedQueryStr,
							tag,
			                ServerType.GalnovoLive,
							callback,
							false, true);
			return task;

		}

		/// <summary>
		/// Sends the same device-only parameters as the guest sign-in, but to the guest-account
		/// check endpoint and with both trailing flags true.
		/// </summary>
		public HttpTask CheckGuestAccount(int tag, GalnovoAction callback = null)
		{
			string url = EvbeDorDomain.UrlGalnovoLiveServer + EvbeDorDomain.CheckGuestAccount;
			Dictionary<string, string> apiParams = EvbeDorUtilities.GetDeviceAndTokenParams();

			string escapedQueryStr = EvbeDorUtilities.EscapeQueryStringFromDictionary(apiParams);

			D.Log("URL :"+url.ToString());
			D.Log("escapedQueryStr :"+escapedQueryStr.ToString());
			HttpTask task = Service.Get<HttpService>().POST(
							url,
							escapedQueryStr,
							tag,
			                ServerType.GalnovoLive,
							callback,
							true, true);
			return task;

		}

		/// <summary>
		/// Creates an account from a user name and password; the URL comes from the non-Facebook
		/// bind template, which takes only the network type.
		/// </summary>
		public HttpTask SignUpToGalnovoLive (string networkType, string userName, string password, int tag, GalnovoAction callback = null)
		{
			string url = EvbeDorDomain.UrlGalnovoLiveServer + string.Format(EvbeDorDomain.BindToGalnovoLiveForNetworkUrl, networkType);
			Dictionary<string, string> apiParams = EvbeDorUtilities.GetDeviceAndTokenParams();
			apiParams.Add ("username", userName);
			apiParams.Add ("password", password);

			string escapedQueryStr = EvbeDorUtilities.EscapeQueryStringFromDictionary(apiParams);

			D.Log("URL :"+url.ToString());
			HttpTask task = Service.Get<HttpService>().POST(
							url,
							escapedQueryStr,
							tag,
			                ServerType.GalnovoLive,
							callback,
							true, true);
			return task;

		}

		/// <summary>
		/// Binds an account or network to GalnovoLive. Two separate comparisons choose the URL
		/// template and the body, so the caller must pass networkType in the exact string form that
		/// EvbeDorUtilities.GetNetwork returns.
		/// </summary>
		public HttpTask BindNetworkOnGalnovoLive (
			string networkAccessToken,
			string networkType,
			string networkUserId,
			string userName,
			string password,
			bool deleteToken,
			int tag,
			GalnovoAction callback = null)
		{
			string url;
			// Only the Facebook network uses the two-slot template; every other network,
			// GalnovoLive included, goes to the one-slot template below.
			if(networkType == EvbeDorUtilities.GetNetwork(NetworkType.Facebook))
			{
				// deleteToken becomes 1 or 0 and is placed in the second URL slot; for any network
				// other than Facebook, deleteToken is ignored.
				int isDeleteAccessToken = deleteToken ? 1 : 0;
				url = EvbeDorDomain.UrlGalnovoLiveServer + string.Format(
					EvbeDorDomain.BindToGalnovoLiveForFacebookUrl,
					networkType,
					isDeleteAccessToken);
			}
			else
			{
				url = EvbeDorDomain.UrlGalnovoLiveServer + string.Format(
					EvbeDorDomain.BindToGalnovoLiveForNetworkUrl,
					networkType);
			}

			Dictionary<string, string> apiParams = EvbeDorUtilities.GetDeviceAndTokenParams();

			// For the GalnovoLive network, the user name and password are sent and the token and
			// user id are ignored; for every other network it is the reverse.
			if(networkType == EvbeDorUtilities.GetNetwork(NetworkType.GalnovoLive))
			{
				apiParams.Add ("username", userName);
				apiParams.Add ("password", password);
			}
			else
			{
				// Same "userId|token" value under a "<networkType>_access_info" key as in
				// LoginToGalnovoLiveForNetwork, so both calls present network credentials in one
				// format.
				string networkInfo = networkUserId + "|" + networkAccessToken;
				string networkInfoParam = networkType + "_access_info";
				apiParams.Add (networkInfoParam, networkInfo);
			}

			string escapedQueryStr = EvbeDorUtilities.EscapeQueryStringFromDictionary(apiParams);

			D.Log("URL :"+url.ToString());
			HttpTask task = Service.Get<HttpService>().POST(
							url,
							escapedQueryStr,
							tag,
			                ServerType.GalnovoLive,
							callback,
							true, true);

			return task;
		}

		/// <summary>
		/// Posts only the device and token parameters, so any user info the server updates must
		/// come from what GetDeviceAndTokenParams returns.
		/// </summary>
		public HttpTask UpdateGalnovoLiveUserInfo( int tag, GalnovoAction callback = null )
		{
			string url = EvbeDorDomain.UrlGalnovoLiveServer +
				EvbeDorDomain.UpdateGalnovoLiveUserInfo;

			Dictionary<string, string> apiParams = EvbeDorUtilities.GetDeviceAndTokenParams();

			string escapedQueryStr = EvbeDorUtilities.EscapeQueryStringFromDictionary(apiParams);
			HttpTask task = Service.Get<HttpService>().POST(
							url,
							escapedQueryStr,
							tag,
			                ServerType.GalnovoLive,
							callback,
							true, true);
			return task;
		}///***NA_NotificationTest

		/// <summary>
		/// Registers a push device token. All values travel inside the URL built by string.Format,
		/// and the POST body is an empty string.
		/// </summary>
		public HttpTask RegisterGalnovoLiveDeviceToken (string deviceToken, int tag = 0, GalnovoAction callback= null)
		{
			Dictionary<string, object> accessInfoDict = EvbeDorUtilities.GetGalnovoAccessInfo();
			// An empty access-info dictionary gives a null token, which string.Format writes as an
			// empty string; a dictionary that has entries but no "galnovoAccessToken" key makes
			// the indexer throw KeyNotFoundException.
			string galnovoAccessToken = (accessInfoDict.Count == 0) ? null : accessInfoDict["galnovoAccessToken"].ToString();

			// The values are inserted into the URL template as given; only the template decides
			// where each of the four values goes.
			string remoteUrl = EvbeDorDomain.UrlGalnovoLiveServer + string.Format(EvbeDorDomain.GetGalnovoLiveDeviceTokenRegisterUrl,
					EvbeDorDomain.ClientAppKey,
					galnovoAccessToken,
					EvbeDorUtilities.Platform,
					deviceToken
			);
			HttpTask task = Service.Get<HttpService>().POST(remoteUrl,
			                                                string.Empty,
			                                                tag,
			                                                ServerType.GalnovoLive,
			                                                callback, true, true);
			return task;
		}

		/// <summary>
		/// The only GET in the class. It has no body, targets ServerType.GameServer rather than
		/// EvbeDor, and passes false for both trailing flags.
		/// </summary>
		public HttpTask GetTime(int tag, GalnovoAction callback = null)
		{
			string url = EvbeDorDomain.GameServerBaseUrl +
				EvbeDorDomain.GetTimeUrl;
			HttpTask task = Service.Get<HttpService>().GET(
							url,
							tag,
							ServerType.GameServer,
							callback,
							false , false );
			return task;
		}

		/// <summary>
		/// Game-server login that posts the caller's time value; the three flags given to
		/// GetPostData differ from its default overload used elsewhere.
		/// </summary>
		public HttpTask Login(int tag, long time, GalnovoAction callback = null)
		{
			string url = EvbeDorDomain.GameServerBaseUrl +
				EvbeDorDomain.LoginUrl;
			Dictionary<string, object> postData = new Dictionary<string, object>();
			// time is added as a long, so it is serialized as a number rather than as a string.
			postData.Add("time",time);
			string m_strPostData = EvbeDorUtilities.GetPostData(postData, true, false , false );

			// Both trailing flags are false here, unlike the account calls above, which pass true
			// for both.
			HttpTask task = Service.Get<HttpService>().POST(
							url,
							m_strPostData,
							tag,
			                ServerType.EvbeDor,
							callback ,
							false,
							false);
			return task;
		}

		/// <summary>
		/// Connect and Session build the same body, from no data and three true flags, and both
		/// pass a third trailing true to POST, the same slot that QuestComplete and GetEventData
		/// fill from bWaitMeta.
		/// </summary>
		public HttpTask Connect(int tag = 0, GalnovoAction callback = null)
		{
			string url = EvbeDorDomain.GameServerBaseUrl +
				EvbeDorDomain.ConnectUrl;

			string m_strPostData = EvbeDorUtilities.GetPostData(null, true, true , true );

			HttpTask task = Service.Get<HttpService>().POST(
							url,
							m_strPostData,
							tag,
			                ServerType.EvbeDor,
							callback,
							false,
							false , true );
			return task;
		}

		/// <summary>
		/// Identical in body and flags to Connect; only the endpoint constant differs.
		/// </summary>
		public HttpTask Session(int tag, GalnovoAction callback = null)
		{
			string url = EvbeDorDomain.GameServerBaseUrl +
				EvbeDorDomain.SessionUrl;

			string m_strPostData = EvbeDorUtilities.GetPostData(null, true, true , true );

			HttpTask task = Service.Get<HttpService>().POST(
							url,
							m_strPostData,
							tag,
			                ServerType.EvbeDor,
							callback,
							false, false , true );
			return task;
		}

		/// <summary>
		/// Links a social account to the current player by name, social id and social type.
		/// </summary>
		public HttpTask MapSocial(string name, string social_id, TYPE_SOCIAL social_type, int tag, GalnovoAction callback = null)
		{
			string url = EvbeDorDomain.GameServerBaseUrl +
				EvbeDorDomain.MapSocialUrl;
			Dictionary<string, object> postData = new Dictionary<string, object>();
			postData.Add("name",name);
			postData.Add("social_id",social_id);
			// The enum is cast to byte so the social type goes out as a small number; every social
			// call in this class uses the same cast, and the server sees the same value for each.
			postData.Add("social_type",(byte)social_type);
			// Unlike MigrateSocial and GetBySocial, this call passes explicit flags (false, true,
			// false) instead of using the default GetPostData overload.
			string m_strPostData = EvbeDorUtilities.GetPostData(postData, false, true, false);
			HttpTask task = Service.Get<HttpService>().POST(
							url,
							m_strPostData,
							tag,
			                ServerType.EvbeDor,
							callback);
			return task;
		}

		/// <summary>
		/// Same three fields as MapSocial, but built with the default GetPostData overload and sent
		/// to the migrate endpoint.
		/// </summary>
		public HttpTask MigrateSocial(string name, string social_id, TYPE_SOCIAL social_type, int tag, GalnovoAction callback = null)
		{
			string url = EvbeDorDomain.GameServerBaseUrl +
				EvbeDorDomain.MigrateSocialUrl;
			Dictionary<string, object> postData = new Dictionary<string, object>();
			postData.Add("name",name);
			postData.Add("social_id",social_id);
			postData.Add("social_type",(byte)social_type);
			string m_strPostData = EvbeDorUtilities.GetPostData(postData);
			HttpTask task = Service.Get<HttpService>().POST(
							url,
							m_strPostData,
							tag,
			                ServerType.EvbeDor,
							callback);
			return task;
		}

		/// <summary>
		/// Looks a player up by social id and type; only those two fields go into the body.
		/// </summary>
		public HttpTask GetBySocial(string name, string social_id, TYPE_SOCIAL social_type, int tag, GalnovoAction callback = null)
		{
			string url = EvbeDorDomain.GameServerBaseUrl +
				EvbeDorDomain.GetBySocialUrl;
			Dictionary<string, object> postData = new Dictionary<string, object>();
			postData.Add("social_id",social_id);
			postData.Add("social_type",(byte)social_type);
			string m_strPostData = EvbeDorUtilities.GetPostData(postData);
			HttpTask task = Service.Get<HttpService>().POST(
							url,
							m_strPostData,
							tag,
			                ServerType.EvbeDor,
							callback);
			return task;
		}

		/// <summary>
		/// Sends only what the default GetPostData adds, with no request-specific fields.
		/// </summary>
		public HttpTask MigrateDevice(int tag, GalnovoAction callback = null)
		{
			string url = EvbeDorDomain.GameServerBaseUrl +
				EvbeDorDomain.MigrateDeviceUrl;
			string m_strPostData = EvbeDorUtilities.GetPostData();
			HttpTask task = Service.Get<HttpService>().POST(
							url,
							m_strPostData,
							tag,
			                ServerType.EvbeDor,
							callback);
			return task;
		}

		/// <summary>
		/// Sends added and removed friend keys in one request; each list is optional.
		/// </summary>
		public HttpTask UpdateFriends (List<string> addedFriends, List<string> deletedFriends, int tag, GalnovoAction callback = null)
		{
			string url = EvbeDorDomain.GameServerBaseUrl +
				EvbeDorDomain.GetFriendUpdateUrl;

			// When both lists are null the data is null, so GetPostData gets nothing to add. If
			// either list is present a dictionary is created, which also keeps the Add calls below
			// from running on null.
			Dictionary<string, object> postData = (addedFriends == null && deletedFriends == null) ?
				null : new Dictionary<string, object>();

			// Only the lists that were given are added, so added ["a"] with deleted null sends
			// add_friend_key only and omits del_friend_key. An empty list is still sent.
			if(addedFriends != null){
				postData.Add("add_friend_key",addedFriends);
			}

			if(deletedFriends != null){
				postData.Add("del_friend_key", deletedFriends);
			}

			string m_strPostData = EvbeDorUtilities.GetPostData(postData);
			HttpTask task = Service.Get<HttpService>().POST(
							url,
							m_strPostData,
							tag,
			                ServerType.EvbeDor,
							callback);
			return task;
		}

		/// <summary>
		/// Fetches strangers using only the default post data.
		/// </summary>
		public HttpTask GetStrangers(int tag, GalnovoAction callback = null)
		{
			string url = EvbeDorDomain.GameServerBaseUrl +
				EvbeDorDomain.GetStrangersUrl; //***NA_GIFTCOUNT modify
			string m_strPostData = EvbeDorUtilities.GetPostData();
			HttpTask task = Service.Get<HttpService>().POST(
							url,
							m_strPostData,
							tag,
			                ServerType.EvbeDor,
							callback);
			return task;
		}

		/// <summary>
		/// Requests friend requests with a count and a time value, sent as friend_request_number
		/// and friend_request_time.
		/// </summary>
		public HttpTask GetFriendRequests(uint count, long lastExpiryTime, int tag, GalnovoAction callback = null)
		{
			string url = EvbeDorDomain.GameServerBaseUrl +
				EvbeDorDomain.GetFriendRequestsUrl;
			Dictionary<string, object> postData = new Dictionary<string, object>();
			postData.Add("friend_request_number",count);
			postData.Add("friend_request_time",lastExpiryTime);
			string m_strPostData = EvbeDorUtilities.GetPostData(postData);
			HttpTask task = Service.Get<HttpService>().POST(
							url,
							m_strPostData,
							tag,
			                ServerType.EvbeDor,
							callback);
			return task;
		}

		/// <summary>
		/// Searches by one player key, sent under friend_key.
		/// </summary>
		public HttpTask SearchFriendByPlayerKey(string playerKey, int tag, GalnovoAction callback = null)
		{
			string url = EvbeDorDomain.GameServerBaseUrl +
				EvbeDorDomain.GetFriendSearchPlayerKeyUrl;
			Dictionary<string, object> postData = new Dictionary<string, object>();
			postData.Add("friend_key",playerKey);
			string m_strPostData = EvbeDorUtilities.GetPostData(postData);
			HttpTask task = Service.Get<HttpService>().POST(
							url,
							m_strPostData,
							tag,
			                ServerType.EvbeDor,
							callback);
			return task;
		}

		/// <summary>
		/// Searches by social id and type, with the type cast to byte as in MapSocial.
		/// </summary>
		public HttpTask SearchFriendBySocialID(string socialId, TYPE_SOCIAL social_type, int tag, GalnovoAction callback = null)
		{
			string url = EvbeDorDomain.GameServerBaseUrl +
				EvbeDorDomain.GetFriendSearchSocialIdUrl;
			Dictionary<string, object> postData = new Dictionary<string, object>();
			postData.Add("social_id",socialId);
			postData.Add("social_type",(byte)social_type);
			string m_strPostData = EvbeDorUtilities.GetPostData(postData);
			HttpTask task = Service.Get<HttpService>().POST(
							url,
							m_strPostData,
							tag,
			                ServerType.EvbeDor,
							callback);
			return task;
		}

		/// <summary>
		/// Sends the code under the key "code"; the result is delivered through the callback or the
		/// returned task.
		/// </summary>
		public HttpTask RedeemCode(string code, int tag, GalnovoAction callback = null)
		{
			string url = EvbeDorDomain.GameServerBaseUrl +
				EvbeDorDomain.RedeemCodeURL;
			Dictionary<string, object> postData = new Dictionary<string, object>();
			postData.Add("code",code);
			string m_strPostData = EvbeDorUtilities.GetPostData(postData);
			HttpTask task = Service.Get<HttpService>().POST(
							url,
							m_strPostData,
							tag,
			                ServerType.EvbeDor,
							callback);
			return task;
		}

		/// <summary>
		/// Requests in-app purchase packages with a fixed payment_type of 2, the same value
		/// VerifyReceipt sends.
		/// </summary>
		public HttpTask GetIAPPackages(int tag, GalnovoAction callback = null)
		{
			string url = EvbeDorDomain.GameServerBaseUrl +
				EvbeDorDomain.GetIAPPackagesUrl;
			Dictionary<string, object> postData = new Dictionary<string, object>();
			postData.Add("payment_type", 2);
			string m_strPostData = EvbeDorUtilities.GetPostData(postData);
			HttpTask task = Service.Get<HttpService>().POST(
							url,
							m_strPostData,
							tag,
			                ServerType.EvbeDor,
							callback);
			return task;
		}

		/// <summary>
		/// Sends a store purchase for server-side receipt checking; the pack id, currency, price
		/// and transaction id are taken from appstoreItem.
		/// </summary>
		public HttpTask VerifyReceipt(bool firstTimePromo,  /// added first time purchase flag
			AppstoreItem appstoreItem, int tag, GalnovoAction callback = null)
		{
			string url = EvbeDorDomain.GameServerBaseUrl +
				EvbeDorDomain.VerifyPaymentUrl;
			Dictionary<string, object> postData = new Dictionary<string, object>();
			postData.Add ("payment_type", 2);

			// The transaction is wrapped as {"PaymentTransaction": ...}, serialized with JsonFx,
			// turned into UTF-8 bytes and then Base64, so the whole receipt travels as one text
			// field in receipt_data.
			Dictionary<string, object> ParentData = new Dictionary<string, object>();
			ParentData.Add("PaymentTransaction",appstoreItem.PaymentTransaction.ToDict());
			postData.Add("receipt_data",
			             EvbeDorUtilities.EncodeBytesToBase64(
							System.Text.Encoding.UTF8.GetBytes(
								JsonWriter.Serialize(
									ParentData))));

			int bFirstTimePromo = firstTimePromo ? 1 : 0;
			// itemId must be a decimal integer string: "12" is sent as 12, while a value such as
			// "pack12" makes int.Parse throw FormatException before any request is sent.
			postData.Add("pack_id",int.Parse(appstoreItem.itemId));
			postData.Add("currency_type",appstoreItem.currency);
			postData.Add("currency_paid",appstoreItem.price);
			// The transaction id is also sent on its own, beside the copy inside the encoded
			// receipt.
			postData.Add("transaction_id",appstoreItem.PaymentTransaction.transactionIdentifier);
			// The first-purchase flag goes out as 1 or 0 rather than as a boolean.
			postData.Add("eligible_first_time_promo",bFirstTimePromo);   /// added first time purchase flag
			string m_strPostData = EvbeDorUtilities.GetPostData(postData);
			HttpTask task = Service.Get<HttpService>().POST(
							url,
							m_strPostData,
							tag,
			                ServerType.EvbeDor,
							callback);
			return task;
		}

		/// <summary>
		/// Fetches gacha data using only the default post data.
		/// </summary>
		public HttpTask GetGachaData(int tag, GalnovoAction callback = null)
		{
			string url = EvbeDorDomain.GameServerBaseUrl +
				EvbeDorDomain.GetGachaDataUrl;
			string m_strPostData = EvbeDorUtilities.GetPostData();
			HttpTask task = Service.Get<HttpService>().POST(
							url,
							m_strPostData,
							tag,
			                ServerType.EvbeDor,
							callback);
			return task;
		}

		/// <summary>
		/// Performs a gacha pull. It posts to DoGachaOnlineUrl with the same three fields as
		/// DoGachaOnline, so the two methods send identical requests.
		/// </summary>
		public HttpTask DoGacha (int gachaID, bool playerHasDLC, int gachaSeq, int tag, GalnovoAction callback = null)
		{
			string url = EvbeDorDomain.GameServerBaseUrl +
				EvbeDorDomain.DoGachaOnlineUrl;
			Dictionary<string, object> postData = new Dictionary<string, object>();
			postData.Add("gacha_type_id",gachaID);
			// playerHasDLC is sent as gacha_state 1 when true and 0 when false.
			postData.Add("gacha_state", (playerHasDLC) ? 1 : 0);
			postData.Add("gacha_seq",gachaSeq);
			string m_strPostData = EvbeDorUtilities.GetPostData(postData);
			HttpTask task = Service.Get<HttpService>().POST(
							url,
							m_strPostData,
							tag,
			                ServerType.EvbeDor,
							callback);
			return task;
		}

		//***NA_OfflineBanner
		public HttpTask DoGachaOnline (int gachaID, bool playerHasDLC, int gachaSeq, int tag, GalnovoAction callback = null)
		{
			// Same URL and body as DoGacha; the only difference between the two is the method name
			// callers use.
			string url = EvbeDorDomain.GameServerBaseUrl +
				EvbeDorDomain.DoGachaOnlineUrl;
			Dictionary<string, object> postData = new Dictionary<string, object>();
			postData.Add("gacha_type_id",gachaID);
			postData.Add("gacha_state", (playerHasDLC) ? 1 : 0);
			postData.Add("gacha_seq",gachaSeq);
			string m_strPostData = EvbeDorUtilities.GetPostData(postData);
			HttpTask task = Service.Get<HttpService>().POST(
							url,
							m_strPostData,
							tag,
			                ServerType.EvbeDor,
							callback);
			return task;
		}
		//***NA_OfflineBanner

		public HttpTask GetInboxData(int tag, GalnovoAction callback = null)
		{
			// Fetches inbox data with only the default post data.
			string url = EvbeDorDomain.GameServerBaseUrl +
				EvbeDorDomain.GetInboxDataUrl;
			string m_strPostData = EvbeDorUtilities.GetPostData();
			HttpTask task = Service.Get<HttpService>().POST(
							url,
							m_strPostData,
							tag,
			                ServerType.EvbeDor,
							callback);
			return task;
		}

		/// <summary>
		/// The caller builds the whole gift dictionary; this method only adds what GetPostData
		/// appends and chooses the endpoint.
		/// </summary>
		public HttpTask SendInboxGift(Dictionary<string, object> api_params, int tag, GalnovoAction callback = null)
		{
			string url = EvbeDorDomain.GameServerBaseUrl +
				EvbeDorDomain.GetInboxSendGiftUrl;
			string postData = EvbeDorUtilities.GetPostData(api_params);
			HttpTask task = Service.Get<HttpService>().POST(
							url,
							postData,
							tag,
			                ServerType.EvbeDor,
							callback);
			return task;
		}

		/// <summary>
		/// Reports which inbox messages were viewed and which were claimed, as four id lists kept
		/// apart by broadcast versus player messages.
		/// </summary>
		public HttpTask UpdateServerInboxData(List<int> viewedInboxBroadcast, List<int> viewedInboxPlayer, List<int> claimedInboxBroadcast, List<int> claimedInboxPlayer,
			int tag, GalnovoAction callback = null)
		{
			string url = EvbeDorDomain.GameServerBaseUrl +
				EvbeDorDomain.UpdateServerInboxDataUrl;
			// All four keys are always added, even when a list is null, so the server always
			// receives the same four fields.
			Dictionary<string, object> postData = new Dictionary<string, object>();
			postData.Add("viewed_broadcast_message", viewedInboxBroadcast);
			postData.Add("viewed_player_message",viewedInboxPlayer);
			postData.Add("claimed_broadcast_message",claimedInboxBroadcast);
			postData.Add("claimed_player_message",claimedInboxPlayer);
			string postDataStr = EvbeDorUtilities.GetPostData(postData);

			HttpTask task = Service.Get<HttpService>().POST(
							url,
							postDataStr,
							tag,
			                ServerType.EvbeDor,
							callback);
			return task;
		}

		public HttpTask ClaimInboxGems(bool isBroadCast, int msgId, int tag, GalnovoAction callback = null)
		{
			string url = EvbeDorDomain.GameServerBaseUrl +
				EvbeDorDomain.ClaimInboxGemUrl;
			Dictionary<string, object> postData = new Dictionary<string, object>();
			// is_broadcast is sent as the string "1" or "0", unlike the other flags in this class,
			// which are sent as the integers 1 or 0.
			postData.Add("is_broadcast", (isBroadCast==true)?"1":"0");
			postData.Add("message_id", msgId);

			string postDataStr = EvbeDorUtilities.GetPostData(postData);

			HttpTask task = Service.Get<HttpService>().POST(
							url,
							postDataStr,
							tag,
			                ServerType.EvbeDor,
							callback);
			return task;
		}

		/// <summary>
		/// Sends caller-built quest results; bWaitMeta is forwarded as the third trailing POST
		/// argument, which defaults to false.
		/// </summary>
		public HttpTask QuestComplete(Dictionary<string, object> api_params, int tag, GalnovoAction callback = null ,bool bWaitMeta=false)
		{
			string url = EvbeDorDomain.GameServerBaseUrl +
				EvbeDorDomain.QuestCompleteUrl;

			string postData = EvbeDorUtilities.GetPostData(api_params);

			HttpTask task = Service.Get<HttpService>().POST(
							url,
							postData,
							tag,
			                ServerType.EvbeDor,
							callback,
			                false, false, bWaitMeta);
			return task;
		}

		/// <summary>
		/// Tags of GetEventData requests.
		/// </summary>
		public enum EventDataType { ALL_EVENTS }

		/// <summary>
		/// Fetches event data with default post data and forwards bWaitMeta like QuestComplete.
		/// </summary>
		public HttpTask GetEventData(int tag, GalnovoAction callback = null ,bool bWaitMeta=false)
		{
			string url = EvbeDorDomain.GameServerBaseUrl +
				EvbeDorDomain.GetEventMainUrl;

			string m_strPostData = EvbeDorUtilities.GetPostData();
			HttpTask task = Service.Get<HttpService>().POST(
							url,
							m_strPostData,
							tag,
			                ServerType.EvbeDor,
							callback,
			                false, false, bWaitMeta);
			return task;
		}

		/// <summary>
		/// Starts an event with a caller-built dictionary; StartEvent, ContinueEvent, EventProgress
		/// and EventEnd differ only in endpoint and in the extra POST flag EventEnd passes.
		/// </summary>
		public HttpTask StartEvent(Dictionary<string, object> api_params, int tag, GalnovoAction callback = null)
		{
			string url = EvbeDorDomain.GameServerBaseUrl +
				EvbeDorDomain.GetStartEventUrl;

			string postData = EvbeDorUtilities.GetPostData(api_params);

			HttpTask task = Service.Get<HttpService>().POST(
							url,
							postData,
							tag,
			                ServerType.EvbeDor,
							callback);
			return task;
		}

		/// <summary>
		/// Same shape as StartEvent, sent to the continue-event endpoint.
		/// </summary>
		public HttpTask ContinueEvent(Dictionary<string, object> api_params, int tag, GalnovoAction callback = null)
		{
			string url = EvbeDorDomain.GameServerBaseUrl +
				EvbeDorDomain.GetContinueEventUrl;

			string postData = EvbeDorUtilities.GetPostData(api_params);

			HttpTask task = Service.Get<HttpService>().POST(
							url,
							postData,
							tag,
			                ServerType.EvbeDor,
							callback);
			return task;
		}

		/// <summary>
		/// Same shape as StartEvent, sent to the event-progress endpoint.
		/// </summary>
		public HttpTask EventProgress(Dictionary<string, object> api_params, int tag, GalnovoAction callback = null)
		{
			string url = EvbeDorDomain.GameServerBaseUrl +
				EvbeDorDomain.GetEventProgressUrl;

			string postData = EvbeDorUtilities.GetPostData(api_params);

			HttpTask task = Service.Get<HttpService>().POST(
							url,
							postData,
							tag,
			                ServerType.EvbeDor,
							callback);
			return task;
		}

		/// <summary>
		/// Ends an event; unlike the other event calls, it passes one extra true to POST.
		/// </summary>
		public HttpTask EventEnd(Dictionary<string, object> api_params, int tag, GalnovoAction callback = null)
		{
			string url = EvbeDorDomain.GameServerBaseUrl +
				EvbeDorDomain.GetEventEndUrl;

			string postData = EvbeDorUtilities.GetPostData(api_params);

			HttpTask task = Service.Get<HttpService>().POST(
				url,
				postData,
				tag,
				ServerType.EvbeDor,
				callback,
				true);
			return task;
		}

		/// <summary>
		/// Refills arena energy with default post data; it passes two trailing true flags, while
		/// the quest energy refill below passes none.
		/// </summary>
		public HttpTask RefillArenaEnergy(int tag, GalnovoAction callback = null)
		{
			string url = EvbeDorDomain.GameServerBaseUrl +
				EvbeDorDomain.GetRefillEnergyUrl;

			string postData = EvbeDorUtilities.GetPostData();

			HttpTask task = Service.Get<HttpService>().POST(
				url,
				postData,
				tag,
				ServerType.EvbeDor,
				callback,
				true,
				true );


			return task;
		}

		/// <summary>
		/// Fetches shop data with default post data and one extra true flag, like EventEnd.
		/// </summary>
		public HttpTask GetShopData(int tag, GalnovoAction callback = null)
		{
			string url = EvbeDorDomain.GameServerBaseUrl +
				EvbeDorDomain.GetShopUrl;

			string postData = EvbeDorUtilities.GetPostData();

			HttpTask task = Service.Get<HttpService>().POST(
				url,
				postData,
				tag,
				ServerType.EvbeDor,
				callback,
				true);

			return task;
		}

		/// <summary>
		/// Acknowledges a shop subscription for a diamond pack and a sales promo, stamped with an
		/// estimate of the server's current time.
		/// </summary>
		public HttpTask SendShopSubscriptionAck(int tag, int diamondPackID, int salesPromoID, GalnovoAction callback = null)
		{
			string url = EvbeDorDomain.GameServerBaseUrl +
				EvbeDorDomain.GetSubscriptionAckUrl;

			Dictionary<string, object> postData = new Dictionary<string, object>();
			postData.Add ("diamond_pack_id", diamondPackID);
			postData.Add ("sales_promo_id", salesPromoID);
			// The stamp is the stored server time difference plus the local time; a difference of
			// 30 and a local time of 1000 give 1030, in whatever unit the two helpers share.
			double ackTime = EvbeDorUtilities.GetCurrentServerTimeDiff()
				+ EvbeDorUtilities.GetCurrentTime();
			postData.Add ("ack_time", ackTime);

			string postDataStr = EvbeDorUtilities.GetPostData(postData);

			HttpTask task = Service.Get<HttpService>().POST(
				url,
				postDataStr,
				tag,
				ServerType.EvbeDor,
				callback,
				true);
			return task;
		}///***NA_DiamondPack
		//***NA_DTempEnergy
		public HttpTask RefillQuestEnergy(int tag, GalnovoAction callback = null)
		{
			string url = EvbeDorDomain.GameServerBaseUrl +
				EvbeDorDomain.GetQuestEnergyRefillUrl;

			string postData = EvbeDorUtilities.GetPostData();

			HttpTask task = Service.Get<HttpService>().POST(
				url,
				postData,
				tag,
				ServerType.EvbeDor,
				callback);


			return task;
		}
		///***NA_DTempEnergy

		//***NA_DRetryBattle
		public HttpTask RetryBattle(int tag, GalnovoAction callback = null)
		{
			string url = EvbeDorDomain.GameServerBaseUrl +
				EvbeDorDomain.GetRetryBattleUrl;

			string postData = EvbeDorUtilities.GetPostData ();

			HttpTask task = Service.Get<HttpService> ().POST (
				url,
				postData,
				tag,
				ServerType.EvbeDor,
				callback);
		
			return task;
		}
		//***NA_DRetryBattle

		//***NA_ItemExtension modify
		public HttpTask InventoryExtensionPurchase(int tag, uint itemIndex, GalnovoAction callback = null)
		{
			string url = EvbeDorDomain.GameServerBaseUrl +
				EvbeDorDomain.GetInventoryExtensionPurchaseUrl;

			Dictionary<string, object> postData = new Dictionary<string, object>();
			// itemIndex is a uint, so it can never be negative, and it is sent as a number.
			postData.Add("purchase_id", itemIndex);
			string m_strPostData = EvbeDorUtilities.GetPostData(postData);

			HttpTask task = Service.Get<HttpService>().POST(
							url,
							m_strPostData,
							tag,
			                ServerType.EvbeDor,
							callback);
			return task;
		}
		//***NA_ItemExtension modify
		//***NA_HeroPowerPurchase modify
		public HttpTask FriendExtensionPurchase(int tag, uint itemIndex, GalnovoAction callback = null)
		{
			string url = EvbeDorDomain.GameServerBaseUrl +
				EvbeDorDomain.GetFriendExtensionPurchaseUrl;

			Dictionary<string, object> postData = new Dictionary<string, object>();
			postData.Add("purchase_id", itemIndex);
			string m_strPostData = EvbeDorUtilities.GetPostData(postData);

			HttpTask task = Service.Get<HttpService>().POST(
							url,
							m_strPostData,
							tag,
			                ServerType.EvbeDor,
							callback);
			return task;
		}
		//***NA_HeroPowerPurchase modify
		//***NA_HeroPowerPurchase modify
		public HttpTask ItemExtensionPurchase(int tag, uint itemIndex, GalnovoAction callback = null)
		{
			string url = EvbeDorDomain.GameServerBaseUrl +
				EvbeDorDomain.GetItemExtensionPurchaseUrl;

			Dictionary<string, object> postData = new Dictionary<string, object>();
			postData.Add("purchase_id", itemIndex);
			string m_strPostData = EvbeDorUtilities.GetPostData(postData);

			HttpTask task = Service.Get<HttpService>().POST(
							url,
							m_strPostData,
							tag,
			                ServerType.EvbeDor,
							callback);
			return task;
		}
		//***NA_HeroPowerPurchase modify
		//***NA_HeroPowerPurchase modify
		public HttpTask HeroPowerPurchase(int tag, uint itemIndex, GalnovoAction callback = null)
		{
			string url = EvbeDorDomain.GameServerBaseUrl +
				EvbeDorDomain.GetHeroPurchaseUrl;

			Dictionary<string, object> postData = new Dictionary<string, object>();
			postData.Add("purchase_id", itemIndex);
			string m_strPostData = EvbeDorUtilities.GetPostData(postData);

			HttpTask task = Service.Get<HttpService>().POST(
							url,
							m_strPostData,
							tag,
			                ServerType.EvbeDor,
							callback);
			return task;
		}
		//***NA_HeroPowerPurchase modify
		//***NA_BundlePurchase modify
		public HttpTask BundlePurchase(int tag, int bundleID, BundleType bundleType, GalnovoAction callback = null)
		{
			string url = EvbeDorDomain.GameServerBaseUrl +
				EvbeDorDomain.GetBundlePurchaseUrl;

			Dictionary<string, object> postData = new Dictionary<string, object>();
			postData.Add("bundle_id", bundleID);
			// The BundleType enum is cast to int, so the server receives the enum's numeric value,
			// not its name.
			postData.Add("bundle_type", (int)bundleType);
			string m_strPostData = EvbeDorUtilities.GetPostData(postData);

			HttpTask task = Service.Get<HttpService>().POST(
							url,
							m_strPostData,
							tag,
			                ServerType.EvbeDor,
							callback);
			return task;
		}
		//***NA_BundlePurchase modify

		public HttpTask GetS3GameStateAuthenticationDetails(bool forceRefresh = false, GalnovoAction callback = null)
		{
			string url = EvbeDorDomain.GameServerBaseUrl +
				EvbeDorDomain.GetS3GameStateAuthenticationUrl;

			string m_strPostData;
			// With forceRefresh, force_refresh 1 is added using the default flags; without it, no
			// data is sent and the flags (true, false, false) are used instead.
			if(forceRefresh)
			{
				Dictionary<string, object> postData = new Dictionary<string, object>();
				postData.Add("force_refresh",1);
				m_strPostData = EvbeDorUtilities.GetPostData(postData);
			}
			else
			{
				m_strPostData = EvbeDorUtilities.GetPostData(null, true, false, false);
			}
			HttpTask task = Service.Get<HttpService>().POST(
							url,
							m_strPostData,0,
			                ServerType.EvbeDor,
							callback);
			return task;
		}

		/// <summary>
		/// Counterpart of the game-state call for the CMS endpoint, also fixed to tag 0.
		/// </summary>
		public HttpTask GetS3CMSAuthenticationDetails(bool forceRefresh = false, GalnovoAction callback = null)
		{
			string url = EvbeDorDomain.GameServerBaseUrl +
				EvbeDorDomain.GetS3CMSAuthenticationUrl;

			string m_strPostData;
			// Here the flag use is reversed from the game-state call: the forced request passes
			// (true, false) and the unforced one uses the default overload.
			if(forceRefresh)
			{
				Dictionary<string, object> postData = new Dictionary<string, object>();
				postData.Add("force_refresh",1);
				m_strPostData = EvbeDorUtilities.GetPostData(postData,true,false);
			}
			else
			{
				m_strPostData = EvbeDorUtilities.GetPostData();
			}

			HttpTask task = Service.Get<HttpService>().POST(
							url,
							m_strPostData,
							0,
			                ServerType.EvbeDor,
							callback);
			return task;
		}

		//***NA_BundleSale
		public HttpTask GetBundleData(int tag, GalnovoAction callback = null)
		{
			string url = EvbeDorDomain.GameServerBaseUrl +
				EvbeDorDomain.GetBundleURL;

			string m_strPostData = EvbeDorUtilities.GetPostData();
			HttpTask task = Service.Get<HttpService>().POST(
							url,
							m_strPostData,
							tag,
							ServerType.EvbeDor,
							callback);
			return task;
		}
		//***NA_BundleSale


		//***NA_DailyBonus - added code
		public HttpTask GetDailyLoginReward(int tag = 0, GalnovoAction callback = null)
		{
			string url = EvbeDorDomain.GameServerBaseUrl +
				EvbeDorDomain.GetDailyLoginUrl;

			string postData = EvbeDorUtilities.GetPostData();

			HttpTask task = Service.Get<HttpService>().POST(
				url,
				postData,
				tag,
				ServerType.EvbeDor,
				callback);

			return task;
		}
		//***NA_DailyBonus - added code


		public HttpTask CheatAddGem(int amount, int tag, GalnovoAction callback = null)
		{
			string url = EvbeDorDomain.GameServerBaseUrl +
				EvbeDorDomain.CheatAddGemUrl;

			Dictionary<string, object> postData = new Dictionary<string, object>();
			postData.Add("amount",amount);
			string m_strPostData = EvbeDorUtilities.GetPostData(postData);

			HttpTask task = Service.Get<HttpService>().POST(
							url,
							m_strPostData,
							tag,
			                ServerType.EvbeDor,
							callback);
			return task;
		}

		//***NA_PlayerTalent
		public HttpTask GetPlayerTalent(int tag, GalnovoAction callback = null)
		{
			string url = EvbeDorDomain.GameServerBaseUrl +
				EvbeDorDomain.GetPlayerTalentUrl;

			string postData = EvbeDorUtilities.GetPostData();

			HttpTask task = Service.Get<HttpService>().POST(
				url,
				postData,
				tag,
				ServerType.EvbeDor,
				callback);

			return task;
		}

		/// <summary>
		/// Sends one talent id to upgrade under talent_id.
		/// </summary>
		public HttpTask UpgradePlayerTalent(int talentId, int tag, GalnovoAction callback = null)
		{
			string url = EvbeDorDomain.GameServerBaseUrl +
				EvbeDorDomain.UpgradePlayerTalentUrl;

			Dictionary<string, object> postData = new Dictionary<string, object>();
			postData.Add("talent_id",talentId);
			string postDataStr = EvbeDorUtilities.GetPostData(postData);

			HttpTask task = Service.Get<HttpService>().POST(
				url,
				postDataStr,
				tag,
				ServerType.EvbeDor,
				callback);

			return task;
		}

		/// <summary>
		/// Refills talent points with default post data and no request-specific fields.
		/// </summary>
		public HttpTask RefillPlayerTalentPoint(int tag, GalnovoAction callback = null)
		{
			string url = EvbeDorDomain.GameServerBaseUrl +
				EvbeDorDomain.GetPlayerTalentRefillUrl;

			string postData = EvbeDorUtilities.GetPostData();

			HttpTask task = Service.Get<HttpService>().POST(
				url,
				postData,
				tag,
				ServerType.EvbeDor,
				callback);

			return task;
		}
		//***NA_PlayerTalent

	}
}
