using System.Collections.Generic;
using UnityEngine;
using EvbeDor;
using JsonFx.Json;

namespace EvbeDor
{
    /// <summary>
    /// サーバとの通信を担うクラスです
    /// サーバ通信に関するAPI名、パラメータを集約し、ゲーム側のコードをクリアにすることを目的としております。
    /// </summary>
    public class ServerService : CSingleton
    {
        /// <summary>
        /// Login to GalnovoLive Server using email and password
        /// </summary>
        /// <param name="tag">A tag identifying this request. This tag will be passed to callback method</param>
        /// <param name="networkType">Link for which you wnant to login.
        /// e.g., Facebook, Twitter</param>
        /// <param name="userName">Email id</param>
        /// <param name="password">GalnovoLive password</param>
        /// <param name="callback">Callback method which will be called with respose data</param>
        /// <returns>HttpTask for login at GalnovoLive server</returns>
        public HttpTask LoginToGalnovoLive(string networkType, string userName, string password, int tag, GalnovoAction callback = null)
        {
            // The second slot of BindToGalnovoLiveForFacebookUrl holds the delete-token flag,
            // which BindNetworkOnGalnovoLive fills with 1 or 0. Passing "0" here means an email
            // login never asks the server to delete a stored network token.
            string apiUrl = EvbeDorDomain.UrlGalnovoLiveServer + string.Format(EvbeDorDomain.BindToGalnovoLiveForFacebookUrl, networkType, "0");
			
			// GetDeviceAndTokenParams supplies the common device and token fields. Dictionary.Add
			// throws ArgumentException if a key added below is already among them, so new keys
			// must not clash with those.
			Dictionary<string,string> api_params = EvbeDorUtilities.GetDeviceAndTokenParams();
			api_params.Add("username", userName);
			api_params.Add("password", password);
			// Galnovo Live endpoints take the fields as an escaped query string. Only
			// VerifyReceipt sends JSON instead.
			string escapedQueryStr = EvbeDorUtilities.EscapeQueryStringFromDictionary(api_params);
			
			
            D.Log("================================================================================    URL :" + apiUrl.ToString());
            HttpTask task = Service.Get<HttpService>().POST(apiUrl, escapedQueryStr, tag, ServerType.GalnovoLive, callback, true, true, false);
			
            return task;
        }

        /// <summary>
        /// Login to GalnovoLive Server using third party network access key
        /// </summary>
        /// <param name="tag">A tag identifying this request. This tag will be passed to callback method</param>
        /// <param name="networkType">Link for which you wnant to login.
        /// e.g., Facebook, Twitter</param>
        /// <param name="networkAccessToken">Network (third party e.g., Facebook) access key</param>
        /// <param name="networkUserId">Network (third party e.g., Facebook) userid</param>
        /// <param name="callback">Callback method which will be called with respose data</param>
        /// <returns>HttpTask for login at GalnovoLive server</returns>
        public HttpTask LoginToGalnovoLiveForNetwork(string networkType, string networkAccessToken, string networkUserId, int tag, GalnovoAction callback = null)
        {
            // This uses the same Facebook bind URL with delete flag "0" as the email login, so
            // only the body differs between the two calls.
            string apiUrl = EvbeDorDomain.UrlGalnovoLiveServer + string.Format(EvbeDorDomain.BindToGalnovoLiveForFacebookUrl, networkType, "0");

            // User id and token are joined by a pipe under a key named after the network. For
            // example, networkType "x", user "42" and token "t" give x_access_info=42|t.
            string networkTokenParamValue = (networkUserId + "|" + networkAccessToken);
			string networkTokenParamKey = (networkType + "_access_info");

            Dictionary<string, string> api_params = EvbeDorUtilities.GetDeviceAndTokenParams();
            api_params.Add(networkTokenParamKey, networkTokenParamValue);
            string escapedQueryStr = EvbeDorUtilities.EscapeQueryStringFromDictionary(api_params);


			D.Log("********************************************************************************   URL :" + apiUrl.ToString());
			HttpTask task = Service.Get<HttpService>().POST(apiUrl, escapedQueryStr, tag, ServerType.GalnovoLive, callback, true, true, false);

            return task;
        } 

        /// <summary>
        /// Resets GalnovoLive Server password. New password is sent on registered email
        /// </summary>
        /// <param name="tag">A tag identifying this request. This tag will be passed to callback method</param>
        /// <param name="userName">Email id</param>
        /// <param name="callback">Callback method which will be called with respose data</param>
        /// <returns>HttpTask for login at GalnovoLive server</returns>
        public HttpTask ResetGalnovoLivePassword(string userName, int tag, GalnovoAction callback = null)
        {
            string apiUrl = EvbeDorDomain.UrlGalnovoLiveServer + EvbeDorDomain.ResetPasswordUrl;

            Dictionary<string, string> api_params = EvbeDorUtilities.GetDeviceAndTokenParams();
            api_params.Add("username", userName);
            string escapedQueryStr = EvbeDorUtilities.EscapeQueryStringFromDictionary(api_params);


            D.Log("URL :" + apiUrl.ToString());
			D.Log("escapedQueryStr :" + escapedQueryStr.ToString());
            HttpTask task = Service.Get<HttpService>().POST(apiUrl, escapedQueryStr, tag, ServerType.GalnovoLive, callback, true, true, false);

            return task;
        }

        /// <summary>
        /// Login to GalnovoLive Server as guest
        /// </summary>
        /// <param name="tag">A tag identifying this request. This tag will be passed to callback method</param>
        /// <param name="callback">Callback method which will be called with respose data</param>
        /// <returns>HttpTask for login at GalnovoLive server</returns>
        public HttpTask LoginToGalnovoLiveAsGuest(int tag, GalnovoAction callback = null)
        {
			// No credentials are sent; the request carries only the common device and token
			// fields.
			string apiUrl = EvbeDorDomain.UrlGalnovoLiveServer + EvbeDorDomain.GuestLoginUrl;
			
			Dictionary<string,string> api_params = EvbeDorUtilities.GetDeviceAndTokenParams();
			string escapedQueryStr = EvbeDorUtilities.EscapeQueryStringFromDictionary(api_params);
			
			
			D.Log("URL :" + apiUrl.ToString());
			D.Log("escapedQueryStr :" + escapedQueryStr.ToString());
			// Unlike the other Galnovo Live calls, the first flag after the callback is false
			// here.
			HttpTask task = Service.Get<HttpService>().POST(apiUrl, escapedQueryStr, tag, ServerType.GalnovoLive, callback, false, true, false);
			
			return task;
			
        }
        /// <summary>
        /// Check whether Guest account exists or not
        /// </summary>
        /// <param name="tag">A tag identifying this request. This tag will be passed to callback method</param>
        /// <param name="callback">Callback method which will be called with respose data</param>
        /// <returns>HttpTask for login at GalnovoLive server</returns>
        public HttpTask CheckGuestAccount(int tag, GalnovoAction callback = null)
        {
            // The body is built the same way as the guest login, from the common fields alone.
            string apiUrl = EvbeDorDomain.UrlGalnovoLiveServer + EvbeDorDomain.CheckGuestAccount;

            Dictionary<string, string> api_params = EvbeDorUtilities.GetDeviceAndTokenParams();
            string escapedQueryStr = EvbeDorUtilities.EscapeQueryStringFromDictionary(api_params);


            D.Log("URL :" + apiUrl.ToString());
			D.Log("escapedQueryStr :" + escapedQueryStr.ToString());
            HttpTask task = Service.Get<HttpService>().POST(apiUrl, escapedQueryStr, tag, ServerType.GalnovoLive, callback, true, true, false);

            return task;

        }

        /// <summary>
        /// SignUp to GalnovoLive Server
        /// </summary>
        /// <param name="tag">A tag identifying this request. This tag will be passed to callback method</param>
        /// <param name="networkType">Link for which you wnant to login.
        /// e.g., Facebook, Twitter</param>
        /// <param name="userName">Email id</param>
        /// <param name="password">GalnovoLive password</param>
        /// <param name="callback">Callback method which will be called with respose data</param>
        /// <returns>HttpTask for registering user at GalnovoLive server</returns>
        public HttpTask SignUpToGalnovoLive(string networkType, string userName, string password, int tag, GalnovoAction callback = null)
        {
            // Sign-up uses the network URL, which has no delete-token slot. Email login uses the
            // Facebook URL instead.
            string apiUrl = EvbeDorDomain.UrlGalnovoLiveServer + string.Format(EvbeDorDomain.BindToGalnovoLiveForNetworkUrl, networkType);

            Dictionary<string, string> api_params = EvbeDorUtilities.GetDeviceAndTokenParams();
            api_params.Add("username", userName);
            api_params.Add("password", password);
            string escapedQueryStr = EvbeDorUtilities.EscapeQueryStringFromDictionary(api_params);

            D.Log("URL :" + apiUrl.ToString());
			HttpTask task = Service.Get<HttpService>().POST(apiUrl, escapedQueryStr, tag, ServerType.GalnovoLive, callback,  true, true, false);

            return task;
        }

        /// <summary>
        /// Bind to GalnovoLive Server with third party network access key or GalnovoLive username/password
        /// </summary>
        /// <param name="tag">A tag identifying this request. This tag will be passed to callback method</param>
        /// <param name="networkType">Link for which you wnant to login.
        /// e.g., Facebook, Twitter</param>
        /// <param name="networkAccessToken">Network (third party e.g., Facebook) access key</param>
        /// <param name="networkUserId">Network (third party e.g., Facebook) userid</param>
        /// <param name="userName">Email id</param>
        /// <param name="password">GalnovoLive password</param>
        /// <param name="deleteToken">Whether to delete previous(of same network type) network token from server</param>
        /// <param name="callback">Callback method which will be called with respose data</param>
        /// <returns>HttpTask for binding galnovo account with third party network at GalnovoLive server</returns>
        public HttpTask BindNetworkOnGalnovoLive(string networkAccessToken, string networkType, string networkUserId, string userName, string password, bool deleteToken, int tag, GalnovoAction callback = null)
        {
            string apiUrl;
            // Only Facebook binds go to the URL that carries a delete-token flag. For every other
            // network deleteToken is ignored.
            if (networkType == EvbeDorUtilities.GetNetwork(NetworkType.Facebook))
            {
                // The flag is written into the URL, so it becomes 1 or 0 rather than the bool text
                // True or False.
                int bDeleteToken = (deleteToken == true) ? 1 : 0;
                apiUrl = EvbeDorDomain.UrlGalnovoLiveServer + string.Format(EvbeDorDomain.BindToGalnovoLiveForFacebookUrl,networkType,bDeleteToken);
            }
            else
            {
                apiUrl = EvbeDorDomain.UrlGalnovoLiveServer + string.Format(EvbeDorDomain.BindToGalnovoLiveForNetworkUrl,networkType);
            }

            Dictionary<string, string> api_params = EvbeDorUtilities.GetDeviceAndTokenParams();
            // A GalnovoLive bind sends username and password and ignores the network id and
            // token. Any other network sends <network>_access_info and ignores userName and
            // password.
            if (networkType == EvbeDorUtilities.GetNetwork(NetworkType.GalnovoLive))
            {
                api_params.Add("username", userName);
                api_params.Add("password", password);
            }
            else
            {
                string networkTokenParamValue = (networkUserId + "|" + networkAccessToken);
                string networkTokenParamKey = (networkType + "_access_info");
                api_params.Add(networkTokenParamKey,networkTokenParamValue);
            }
            string escapedQueryStr = EvbeDorUtilities.EscapeQueryStringFromDictionary(api_params);

            D.Log("URL :" + apiUrl.ToString());
			HttpTask task = Service.Get<HttpService>().POST(apiUrl, escapedQueryStr, tag, ServerType.GalnovoLive, callback, true, true, false);

            return task;
        }

        /// <summary>
        /// Update User device and core information to GalnovoLive server
        /// </summary>
        /// <param name="tag">A tag identifying this request. This tag will be passed to callback method</param>
        /// <param name="callback">Callback method which will be called with respose data</param>
        /// <returns>HttpTask for updating galnovo live user device and core information at GalnovoLive server</returns>
        public HttpTask UpdateGalnovoLiveUserInfo(int tag, GalnovoAction callback = null)
        {
            string apiUrl = EvbeDorDomain.UrlGalnovoLiveServer + EvbeDorDomain.UpdateGalnovoLiveUserInfo;

            Dictionary<string, string> api_params = EvbeDorUtilities.GetDeviceAndTokenParams();
            // No fields beyond the common device and token ones are sent.
            string escapedQueryStr = EvbeDorUtilities.EscapeQueryStringFromDictionary(api_params);

			HttpTask task = Service.Get<HttpService>().POST(apiUrl, escapedQueryStr, tag, ServerType.GalnovoLive, callback,  true, true, false);

            return task;
        }
		
		/// <summary>
		/// Sends a store purchase for server verification. appstoreItem and its PaymentTransaction
		/// are both dereferenced, so neither may be null. There is no tag parameter, and the
		/// request always goes out with tag 0.
		/// </summary>
		public HttpTask VerifyReceipt(AppstoreItem appstoreItem, GalnovoAction callback = null){
			
			string apiUrl = EvbeDorDomain.UrlGalnovoLiveServer + EvbeDorDomain.VerifyReceiptUrl;

            Dictionary<string, string> api_params = EvbeDorUtilities.GetDeviceAndTokenParams();
			
			// Null or empty fields are left out of the body entirely rather than sent empty.
			if(!string.IsNullOrEmpty(appstoreItem.productId)){
				api_params.Add("productId", appstoreItem.productId);
			}
			if(!string.IsNullOrEmpty(appstoreItem.itemId)){
				api_params.Add("referenceId", appstoreItem.itemId);
			}
			if(!string.IsNullOrEmpty(appstoreItem.PaymentTransaction.transactionIdentifier)){
                api_params.Add("transactionId", appstoreItem.PaymentTransaction.transactionIdentifier);
			}
			// gameUserId is added only once a game player with a non-empty id exists. A
			// verification made before that goes without it.
			if(GameLoader.Instance.GameStateManager.GamePlayer != null && !string.IsNullOrEmpty(GameLoader.Instance.GameStateManager.GamePlayer.game_user_id)){
                api_params.Add("gameUserId", GameLoader.Instance.GameStateManager.GamePlayer.game_user_id);
			}
			if(!string.IsNullOrEmpty(appstoreItem.PaymentTransaction.transactionReceipt)){
                api_params.Add("receipt", appstoreItem.PaymentTransaction.transactionReceipt);
			}
			if(!string.IsNullOrEmpty(appstoreItem.PaymentTransaction.transactionSignature)){
				api_params.Add("signature", appstoreItem.PaymentTransaction.transactionSignature);
			}
			
			
			// This is the one Galnovo Live call whose body is JSON rather than an escaped query
			// string.
			string postData = JsonWriter.Serialize(api_params);
			D.Log(postData);
			
			HttpTask task = Service.Get<HttpService>().POST(apiUrl, postData, 0, ServerType.GalnovoLive, callback, true, true, false);
			
			return task;
		}

        #region Push Notification

        public HttpTask RegisterGalnovoLiveDeviceToken(string deviceToken, int tag, GalnovoAction callback=null)
        {
            Dictionary<string, object> galnovoLiveUserInfo = EvbeDorUtilities.GetGalnovoAccessInfo();
            // With no stored access info the token is null, and string.Format writes null as an
            // empty segment. When info exists it must contain the galnovoAccessToken key, or the
            // lookup throws KeyNotFoundException.
            string galnovoAccessToken = (galnovoLiveUserInfo.Count == 0) ? null : galnovoLiveUserInfo["galnovoAccessToken"].ToString();

            // App key, access token, platform and device token all travel in the URL, and the POST
            // body is empty.
            string url = EvbeDorDomain.UrlGalnovoLiveServer + 
                string.Format(EvbeDorDomain.GetGalnovoLiveDeviceTokenRegisterUrl, EvbeDorDomain.ClientAppKey, galnovoAccessToken, EvbeDorUtilities.Platform, deviceToken);
            
            D.Log("ADUtilService---->remote url is " + EvbeDorDomain.UrlGalnovoLiveServer);
            
            HttpTask task = Service.Get<HttpService>().POST(url,string.Empty, tag, ServerType.GalnovoLive,callback,  true , true , false);
            return task;
        }

        #endregion

        //------------------------------------------------------------------------------
        // EvbeDor server API call
        //------------------------------------------------------------------------------
        #region EvbeDor API 
        public HttpTask GetTime(int tag, GalnovoAction callback = null)
        {
            string apiUrl = EvbeDorDomain.GameServerBaseUrl + EvbeDorDomain.GetTimeUrl;
            // This is the only GET request here, and it targets ServerType.GameServer rather than
            // EvbeDor.
            HttpTask task = Service.Get<HttpService>().GET(apiUrl, tag, ServerType.GameServer ,callback,  false , false , false);
            return task;
        }

        public HttpTask Login(int tag, long time, GalnovoAction callback = null)
        {
			string apiUrl = EvbeDorDomain.GameServerBaseUrl + EvbeDorDomain.LoginUrl;
			
			Dictionary<string, object> api_params = new Dictionary<string, object>();
            api_params.Add("time", time);
            // The second and third GetPostData flags are true and false here. Most EvbeDor calls
            // pass true and true.
            string escapedQueryStr = EvbeDorUtilities.GetPostData(api_params, true, false, false);

            HttpTask task = Service.Get<HttpService>().POST(apiUrl, escapedQueryStr, tag, ServerType.EvbeDor, callback,  false , false , false);

            return task;
        }
		
		
		
		public HttpTask Connect(int tag, GalnovoAction callback = null)
        {
            string apiUrl = EvbeDorDomain.GameServerBaseUrl + EvbeDorDomain.ConnectUrl;
			
			// Connect is the only call that passes true for the last GetPostData flag and for the
			// last POST flag.
			string escapedQueryStr = EvbeDorUtilities.GetPostData(null, true, true, true);
			
			
            HttpTask task = Service.Get<HttpService>().POST(apiUrl, escapedQueryStr, tag, ServerType.EvbeDor, callback,  false , false , true);

            return task;
        }
        /// <summary>
        /// Maps a social account(Facebook, twitter, galnovo etc.) to the player's current GalnovoUID ('map' to get, 'migrate' to update)
        /// Be sure to Login/Connect to EvbeDor first
        /// </summary>
        public HttpTask MapSocial(string name, string social_id, TYPE_SOCIAL social_type, int tag, GalnovoAction callback = null)
        {
            string apiUrl = EvbeDorDomain.GameServerBaseUrl + EvbeDorDomain.MapSocialUrl;

            Dictionary<string, object> api_params = new Dictionary<string, object>();
            api_params.Add("name", name);
            api_params.Add("social_id", social_id);
            // The enum goes out as its numeric value cast to byte. An underlying value above 255
            // would wrap in the default unchecked context.
            api_params.Add("social_type", (byte)social_type);
            // MapSocial passes false as the first GetPostData flag where MigrateSocial passes
            // true. Otherwise the two requests are built the same way.
            string escapedQueryStr = EvbeDorUtilities.GetPostData(api_params, false, true, false);
            HttpTask task = Service.Get<HttpService>().POST(apiUrl, escapedQueryStr, tag, ServerType.EvbeDor, callback,  false , false , false);

            return task;

        }
        
		public HttpTask MigrateSocial(string name, string social_id, TYPE_SOCIAL social_type, int tag, GalnovoAction callback = null)
        {
            string apiUrl = EvbeDorDomain.GameServerBaseUrl+EvbeDorDomain.MigrateSocialUrl;

            Dictionary<string, object> api_params = new Dictionary<string, object>();
            api_params.Add("name", name);
            api_params.Add("social_id", social_id);
            api_params.Add("social_type", (byte)social_type);
            string escapedQueryStr = EvbeDorUtilities.GetPostData(api_params, true, true, false);
            HttpTask task = Service.Get<HttpService>().POST(apiUrl, escapedQueryStr, tag, ServerType.EvbeDor, callback,  false , false , false);

            return task;
        }
        
		public HttpTask GetBySocial(string name, string social_id, TYPE_SOCIAL social_type, int tag, GalnovoAction callback = null)
        {
            string apiUrl = EvbeDorDomain.GameServerBaseUrl+EvbeDorDomain.GetBySocialUrl;
            Dictionary<string, object> api_params = new Dictionary<string, object>();
            api_params.Add("social_id", social_id);
            api_params.Add("social_type", (byte)social_type);
            string escapedQueryStr = EvbeDorUtilities.GetPostData(api_params, true, true, false);
            HttpTask task = Service.Get<HttpService>().POST(apiUrl, escapedQueryStr, tag, ServerType.EvbeDor, callback,  false , false , false);

            return task;

        }

        /// <summary>
        /// Migrates the current device to the current player ('map' to get, 'migrate' to update)
        /// Note this will login to evbedor if there is no session
        /// </summary>
        public HttpTask MigrateDevice(int tag, GalnovoAction callback = null)
        {
            string apiUrl = EvbeDorDomain.GameServerBaseUrl + EvbeDorDomain.MigrateDeviceUrl;

            // Sends no fields of its own; the body is whatever GetPostData builds from null.
            string escapedQueryStr = EvbeDorUtilities.GetPostData(null, true, true, false);
            HttpTask task = Service.Get<HttpService>().POST(apiUrl, escapedQueryStr, tag, ServerType.EvbeDor, callback,  false , false , false);
            return task;
        }

        public HttpTask UpdateFriends(List<string> addedFriends, List<string> deletedFriends, int tag, GalnovoAction callback = null)
        {
            string apiUrl = EvbeDorDomain.GameServerBaseUrl + EvbeDorDomain.GetFriendUpdateUrl;

            // api_params stays null only when both lists are null, matching the other calls that
            // pass null. An empty list is still sent under its key.
            Dictionary<string, object> api_params = (addedFriends == null && deletedFriends == null) ? null : new Dictionary<string, object>();
            if (addedFriends != null)
            {
                api_params.Add("add_friend_key", addedFriends);
            }
            if (deletedFriends != null)
            {
                api_params.Add("del_friend_key", deletedFriends);
            }
            string escapedQueryStr = EvbeDorUtilities.GetPostData(api_params, true, true, false);
            HttpTask task = Service.Get<HttpService>().POST(apiUrl, escapedQueryStr, tag, ServerType.EvbeDor, callback, false, false, false);
            return task;
        }

        public HttpTask GetStrangers(int tag, GalnovoAction callback = null)
        {
            string apiUrl = EvbeDorDomain.GameServerBaseUrl + EvbeDorDomain.GetStrangersUrl;

            string escapedQueryStr = EvbeDorUtilities.GetPostData(null, true, true, false);
            HttpTask task = Service.Get<HttpService>().POST(apiUrl, escapedQueryStr, tag, ServerType.EvbeDor, callback, false, false, false);
            return task;
        }

        public HttpTask GetFriendRequests(uint count, int tag, GalnovoAction callback = null)
        {
            string apiUrl = EvbeDorDomain.GameServerBaseUrl + EvbeDorDomain.GetFriendRequestsUrl;

            Dictionary<string, object> api_params = new Dictionary<string, object>();
            // count is unsigned, so a negative request size cannot be passed.
            api_params.Add("friend_request_number", count);
            string escapedQueryStr = EvbeDorUtilities.GetPostData(api_params, true, true, false);

            HttpTask task = Service.Get<HttpService>().POST(apiUrl, escapedQueryStr, tag, ServerType.EvbeDor, callback, false, false, false);
            return task;
        }

        public HttpTask SearchFriendByPlayerKey(string playerKey, int tag, GalnovoAction callback = null)
        {
            string apiUrl = EvbeDorDomain.GameServerBaseUrl + EvbeDorDomain.GetFriendSearchPlayerKeyUrl;

            Dictionary<string, object> api_params = new Dictionary<string, object>();
            api_params.Add("friend_key", playerKey);
            string escapedQueryStr = EvbeDorUtilities.GetPostData(api_params, true, true, false);

            HttpTask task = Service.Get<HttpService>().POST(apiUrl, escapedQueryStr, tag, ServerType.EvbeDor, callback, false, false, false);
            return task;
        }
        
		public HttpTask SearchFriendBySocialID(string socialId, TYPE_SOCIAL social_type, int tag, GalnovoAction callback = null)
        {
            string apiUrl = EvbeDorDomain.GameServerBaseUrl + EvbeDorDomain.GetFriendSearchSocialIdUrl;

            Dictionary<string, object> api_params = new Dictionary<string, object>();
            api_params.Add("social_id", socialId);
            api_params.Add("social_type", (byte)social_type);
            string escapedQueryStr = EvbeDorUtilities.GetPostData(api_params, true, true, false);

            HttpTask task = Service.Get<HttpService>().POST(apiUrl, escapedQueryStr, tag, ServerType.EvbeDor, callback, false, false, false);
            return task;
        }

        public HttpTask RedeemCode(string code, int tag, GalnovoAction callback = null)
        {
            string apiUrl = EvbeDorDomain.GameServerBaseUrl + EvbeDorDomain.RedeemCodeURL;

            Dictionary<string, object> api_params = new Dictionary<string,object>();
            api_params.Add("code", code);
            string escapedQueryStr = EvbeDorUtilities.GetPostData(api_params, true, true, false);

            HttpTask task = Service.Get<HttpService>().POST(apiUrl, escapedQueryStr, tag, ServerType.EvbeDor, callback, false, false, false);
            return task;
        }

        //------------------------------------------------------------------------------
        // EvbeDor Reward API call
        //------------------------------------------------------------------------------

        public HttpTask GetGachaData(int tag, GalnovoAction callback = null)
        {
			string apiUrl = EvbeDorDomain.GameServerBaseUrl + EvbeDorDomain.GetGachaDataUrl;
			string escapedQueryStr = EvbeDorUtilities.GetPostData(null, true, true, false);
            HttpTask task = Service.Get<HttpService>().POST(apiUrl, escapedQueryStr, tag, ServerType.EvbeDor, callback, false, false, false);
            return task;
        }

        public HttpTask DoGacha(int gachaID, bool playerHasDLC, int gachaSeq, int tag, GalnovoAction callback = null)
        {
			string apiUrl = EvbeDorDomain.GameServerBaseUrl + EvbeDorDomain.DoGachaUrl;

			Dictionary<string,object> api_params = new Dictionary<string,object>();
			api_params.Add("gacha_type_id", gachaID);
			// The DLC flag is sent as the integer 1 or 0.
			api_params.Add("gacha_state", playerHasDLC ? 1 : 0);
			api_params.Add("gacha_seq", gachaSeq);
			
            string escapedQueryStr = EvbeDorUtilities.GetPostData(api_params, true, true, false);
            HttpTask task = Service.Get<HttpService>().POST(apiUrl, escapedQueryStr, tag, ServerType.EvbeDor, callback, false, false, false);

            return task;
        }

        public HttpTask GetInboxData(int tag, GalnovoAction callback = null)
        {
            string apiUrl = EvbeDorDomain.GameServerBaseUrl + EvbeDorDomain.GetInboxDataUrl;

            string escapedQueryStr = EvbeDorUtilities.GetPostData(null, true, true, false);
            HttpTask task = Service.Get<HttpService>().POST(apiUrl, escapedQueryStr, tag, ServerType.EvbeDor, callback, false, false, false);
            return task;
        }
		
		public HttpTask SendInboxGift(Dictionary<string, object> api_params, int tag, GalnovoAction callback = null)
		{
			string apiUrl = EvbeDorDomain.GameServerBaseUrl + EvbeDorDomain.GetInboxSendGiftUrl;

			// The caller builds api_params; this method adds no keys of its own.
			string escapedQueryStr = EvbeDorUtilities.GetPostData(api_params, true, true, false);
            HttpTask task = Service.Get<HttpService>().POST(apiUrl, escapedQueryStr, tag, ServerType.EvbeDor, callback, false, false, false);
			return task;
		}

        public HttpTask UpdateServerInboxData(List<int> viewedInboxBroadcast, List<int> viewedInboxPlayer, List<int> claimedInboxBroadcast, 
												List<int> claimedInboxPlayer, int tag, GalnovoAction callback = null)
        {
            string apiUrl = EvbeDorDomain.GameServerBaseUrl + EvbeDorDomain.UpdateServerInboxDataUrl;

            Dictionary<string, object> api_params = new Dictionary<string, object>();
            // All four lists are added as given, null or empty included, so every key is present
            // on each call.
            api_params.Add("viewed_broadcast_message", viewedInboxBroadcast);
            api_params.Add("viewed_player_message", viewedInboxPlayer);
            api_params.Add("claimed_broadcast_message", claimedInboxBroadcast);
            api_params.Add("claimed_player_message", claimedInboxPlayer);
            string escapedQueryStr = EvbeDorUtilities.GetPostData(api_params, true, true, false);

            HttpTask task = Service.Get<HttpService>().POST(apiUrl, escapedQueryStr, tag, ServerType.EvbeDor, callback, false, false, false);
            return task;
        }

        public HttpTask GetEventData(int tag, GalnovoAction callback = null, bool bWaitMeta = false)
        {
            string apiUrl = EvbeDorDomain.GameServerBaseUrl + EvbeDorDomain.GetEventMainUrl;
            string escapedQueryStr = EvbeDorUtilities.GetPostData(null, true, true, false);
            // bWaitMeta goes to the last POST flag, which defaults to false.
            HttpTask task = Service.Get<HttpService>().POST(apiUrl, escapedQueryStr, tag, ServerType.EvbeDor, callback, false, false, bWaitMeta);

            return task;
        }

        /// <summary>
        /// The event calls pass the caller's dictionary through unchanged and differ only in URL
        /// and, for EventEnd, the first POST flag.
        /// </summary>
        public HttpTask StartEvent(Dictionary<string, object> api_params, int tag, GalnovoAction callback = null)
        {
            string apiUrl = EvbeDorDomain.GameServerBaseUrl + EvbeDorDomain.GetStartEventUrl;

            string escapedQueryStr = EvbeDorUtilities.GetPostData(api_params, true, true, false);

            HttpTask task = Service.Get<HttpService>().POST(apiUrl, escapedQueryStr, tag, ServerType.EvbeDor, callback, false, false, false);
            return task;
        }

        public HttpTask ContinueEvent(Dictionary<string, object> api_params, int tag, GalnovoAction callback = null)
        {
            string apiUrl = EvbeDorDomain.GameServerBaseUrl + EvbeDorDomain.GetContinueEventUrl;

            string escapedQueryStr = EvbeDorUtilities.GetPostData(api_params, true, true, false);

            HttpTask task = Service.Get<HttpService>().POST(apiUrl, escapedQueryStr, tag, ServerType.EvbeDor, callback, false, false, false);
            return task;
        }

        public HttpTask EventProgress(Dictionary<string, object> api_params, int tag, GalnovoAction callback = null)
        {
            string apiUrl = EvbeDorDomain.GameServerBaseUrl + EvbeDorDomain.GetEventProgressUrl;

            string escapedQueryStr = EvbeDorUtilities.GetPostData(api_params, true, true, false);

            HttpTask task = Service.Get<HttpService>().POST(apiUrl, escapedQueryStr, tag, ServerType.EvbeDor, callback, false, false, false);
            return task;
        }

        public HttpTask EventEnd(Dictionary<string, object> api_params, int tag, GalnovoAction callback = null)
        {
            string apiUrl = EvbeDorDomain.GameServerBaseUrl + EvbeDorDomain.GetEventEndUrl;

            string escapedQueryStr = EvbeDorUtilities.GetPostData(api_params, true, true, false);

            // EventEnd passes true as the first POST flag, unlike the other event calls.
            HttpTask task = Service.Get<HttpService>().POST(apiUrl, escapedQueryStr, tag, ServerType.EvbeDor, callback, true, false, false);
            return task;
        }

        public HttpTask RefillArenaEnergy(int tag, GalnovoAction callback = null)
        {
            string apiUrl = EvbeDorDomain.GameServerBaseUrl + EvbeDorDomain.GetRefillEnergyUrl;

            string escapedQueryStr = EvbeDorUtilities.GetPostData(null, true, true, false);

            // Unlike most EvbeDor calls, both of the first two POST flags are true here.
            HttpTask task = Service.Get<HttpService>().POST(apiUrl, escapedQueryStr, tag, ServerType.EvbeDor, callback, true, true, false);
            return task;
        }

        public HttpTask GetShopData(int tag, GalnovoAction callback = null)
        {
            string apiUrl = EvbeDorDomain.GameServerBaseUrl + EvbeDorDomain.GetShopUrl;

            string escapedQueryStr = EvbeDorUtilities.GetPostData(null, true, true, false);

            HttpTask task = Service.Get<HttpService>().POST(apiUrl, escapedQueryStr, tag, ServerType.EvbeDor, callback, true, false, false);
            return task;
        }

        #endregion

        //------------------------------------------------------------------------------
        // Asset Bundle API call
        //------------------------------------------------------------------------------
        #region AmazonS3 API

        public HttpTask GetS3GameStateAuthenticationDetails(bool forceRefresh = false, GalnovoAction callback = null)
        {
            // forceRefresh adds force_refresh=1; otherwise no extra fields are sent.
            string apiUrl = EvbeDorDomain.GameServerBaseUrl + EvbeDorDomain.GetS3GameStateAuthenticationUrl;
            string escapedQueryStr;
            if (forceRefresh)
            {
                Dictionary<string, object> api_params = new Dictionary<string, object>();
                api_params.Add("force_refresh", 1);
                escapedQueryStr = EvbeDorUtilities.GetPostData(api_params, true, true, false);
            }
            else
            {
                escapedQueryStr = EvbeDorUtilities.GetPostData(null, true, false, false);
            }

            // The tag is fixed at 0 for this request.
            HttpTask task = Service.Get<HttpService>().POST(apiUrl, escapedQueryStr, 0, ServerType.EvbeDor, callback, false, false, false);

            return task;

        }

        #endregion

        #region CMS API
        
        public HttpTask GetS3CMSAuthenticationDetails(bool forceRefresh = false, GalnovoAction callback = null)
        {
			string apiUrl = EvbeDorDomain.GameServerBaseUrl + EvbeDorDomain.GetS3CMSAuthenticationUrl;
            string escapedQueryStr;
            if (forceRefresh)
            {
                Dictionary<string, object> api_params = new Dictionary<string, object>();
                api_params.Add("force_refresh", 1);
                escapedQueryStr = EvbeDorUtilities.GetPostData(api_params, true, false, false);
            }
            else
            {
                escapedQueryStr = EvbeDorUtilities.GetPostData(null, true, true, false);
            }

			// The tag is fixed at 0 for this request, as with the game-state credentials.
			HttpTask task = Service.Get<HttpService>().POST(apiUrl, escapedQueryStr, 0, ServerType.EvbeDor, callback, false, false, false);

			return task;

        }        

        #endregion
        public HttpTask GetBundleData(int tag, GalnovoAction callback = null)
        {
            string apiUrl = EvbeDorDomain.GameServerBaseUrl + EvbeDorDomain.GetBundleURL;

            string escapedQueryStr = EvbeDorUtilities.GetPostData(null, true, true, false);
            HttpTask task = Service.Get<HttpService>().POST(apiUrl, escapedQueryStr, tag, ServerType.EvbeDor, callback, false ,false ,false);

            return task;
        }

        public HttpTask GetDailyLoginReward(int tag, GalnovoAction callback = null)
        {
            string apiUrl = EvbeDorDomain.GameServerBaseUrl + EvbeDorDomain.GetDailyLoginUrl;

            string escapedQueryStr = EvbeDorUtilities.GetPostData(null, true, true, false);
            HttpTask task = Service.Get<HttpService>().POST(apiUrl, escapedQueryStr, tag, ServerType.EvbeDor, callback, false, false, false);

            return task;
        }
    }
}
