using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using System.IO;
using Facebook.MiniJSON;
using UnityEngine;
using System.Security.Cryptography;

using JsonFx.Json;
using UnityExtensions;

namespace EvbeDor
{
    public class EvbeDorUtilities
    {
		public static int designedWidth = 640;
		public static int designedHeight = 960;

        public static string
        EscapeQueryStringFromDictionary( Dictionary<string, string> paramsDict )
        {
            string queryString = string.Empty;
            int i = 0;
            if (paramsDict.Count != 0) {
                foreach (string key in paramsDict.Keys) {
                    string value = Uri.EscapeDataString(paramsDict[key] ?? string.Empty);
                    queryString += string.Concat(key, "=", value);
                    if (i != (paramsDict.Count - 1)) {
                        queryString += "&";
                    }
                    i++;
                }
            }
            return queryString;
        }

        public static bool
        IsValidEmail(string emailaddress)
        {
            if (string.IsNullOrEmpty (emailaddress)) {
                return false;
            }

            //find "a@a.a"
            Regex regEx = new Regex("^[-!#$%&'*+/0-9=?A-Z^_a-z{|}~](\\.?[-!#$%&'*+/0-9=?A-Z^_a-z{|}~])*@[a-zA-Z](-?[a-zA-Z0-9])*(\\.[a-zA-Z](-?[a-zA-Z0-9])*)+$");
            return regEx.IsMatch(emailaddress);
        }

        public static bool
        IsNetworkNotAvailable() {
            return Application.internetReachability == NetworkReachability.NotReachable;
		}

        public static Dictionary<string, string>
        GetDeviceAndTokenParams() {
            Dictionary<string, string> paramsDict = new Dictionary<string, string> ();
            paramsDict.Add ("dn", SystemInfo.deviceName);
            paramsDict.Add ("v", SystemInfo.deviceModel);
            paramsDict.Add ("dp", SystemInfo.deviceType.ToString ());
            paramsDict.Add ("vid", UtilityBinding.getUUID ());
            paramsDict.Add ("ak", EvbeDorDomain.ClientAppKey);
            paramsDict.Add ("client_id", EvbeDorConstants.GameServerClientId);
            string token = null;
            var galnovoInfo = GetGalnovoAccessInfo ();
            if (galnovoInfo.Count != 0) {
                token = galnovoInfo["galnovoAccessToken"].ToString ();
            }
            paramsDict.Add ("token", token);
            return paramsDict;
        }

        public static Dictionary<string, object>
        GetGalnovoAccessInfo() {
            string galnovoAccessInfoFilepath = LocalPath.DataPath + EvbeDorDomain.ConnectServer.ToString () + @"/" + EvbeDorConstants.TokenFileName;
            var galnovoInfo = new Dictionary<string, object> ();
            string galnovo_access_Info = null;
            if (File.Exists (galnovoAccessInfoFilepath)) {
                galnovo_access_Info = File.ReadAllText (galnovoAccessInfoFilepath);
            }
            if (!string.IsNullOrEmpty (galnovo_access_Info)) {
                galnovoInfo = JsonReader.Deserialize<Dictionary<string, object>> (galnovo_access_Info.Decrypt ());
            }
            return galnovoInfo;
        }

        public static string
        EncodeBytesToBase64( byte[] toEncode ) {
            string encodedString = Convert.ToBase64String(toEncode);
            return encodedString;
        }

        public static byte[]
        DecodeBase64String( string toDecode ) {
            byte[] decodedString = Convert.FromBase64String(toDecode);
            return decodedString;
        }

        public static string
        getConnectionType() {
            if(Application.internetReachability == NetworkReachability.ReachableViaLocalAreaNetwork) {
                return "Wifi";
            } else if(Application.internetReachability == NetworkReachability.ReachableViaCarrierDataNetwork) {
                return "3G";
            } else {
                return "3G/Wifi";
            }
        }

        public static void
        SaveGalnovoAccessInfo(Dictionary<string, object> galnovoAccessInfo) {
            string galnovoAccessInfoFilepath = LocalPath.DataPath + EvbeDorDomain.ConnectServer.ToString () + @"/" + EvbeDorConstants.TokenFileName;
            Directory.CreateDirectory (LocalPath.DataPath + EvbeDorDomain.ConnectServer.ToString ());
            var galnovoInfo = JsonWriter.Serialize (galnovoAccessInfo);
            File.WriteAllText (galnovoAccessInfoFilepath, galnovoInfo.Encrypt ());
        }

        public static string 
		CurrentDevicePlatform() {
			return "Android";
		}
		
		// Game save handling
        public static bool 
		CheckForExists(string filePath, string fileName) {
            if (Directory.Exists (filePath) && File.Exists (filePath + @"/" + fileName)) {
                return true;
            }
			return false;
		}
		
        public static void 
		RemoveFile(string filePath, string fileName) {
            if (CheckForExists (filePath, fileName)) {
                File.Delete (filePath + @"/" + fileName);
            }
		}

        public static void
        saveDataToFile( string filePath, string fileName, string data ) {
            string fullpath = filePath + fileName;
            D.Log ("File path is " + fullpath, false);
            Directory.CreateDirectory(filePath);

            string encryptedData = data.Encrypt ();
            File.WriteAllText (fullpath, encryptedData);

        }

        public static string
        getDataFromFile( string filePath, string fileName ) {
            if (CheckForExists (filePath, fileName)) {
                string fullpath = filePath + fileName;
                string encryptedData = string.Empty;
                encryptedData = File.ReadAllText (fullpath);
                if (!string.IsNullOrEmpty (encryptedData)) {
                    try {
                        string decryptedData = encryptedData.Decrypt ();
                        return decryptedData;
                    } catch (Exception e) {
                        throw new Exception ("Unable to decrypt: "+fullpath, e);
                    }
                }
            }
            return string.Empty;
        }

		public static DateTime
		ConvertFromUnixTimestamp(long timestamp){
			return new DateTime (1970, 1, 1, 0, 0, 0, 0, System.DateTimeKind.Utc).AddSeconds(timestamp).ToUniversalTime();
		}

		public static long
		CurrentTimeStamp(){
			DateTime epochStart = new DateTime(1970, 1, 1, 0, 0, 0, 0);
			return (long)(DateTime.UtcNow - epochStart).TotalSeconds;
		}

        public static string 
		URLEncodedString(string content) {
            while (content.IndexOf("\r\n") >= 0) {
                content = content.Replace("\r\n", string.Empty);
            }
			string result = string.Empty;
            for(int i = 0; i < content.Length; i++) {
				if("ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789-_.~=".IndexOf(content[i]) >= 0) {
					result = result.Insert(result.Length, content.Substring(i, 1));
				} else {
					int len = (char.IsHighSurrogate(content[i]) && i + 1 < content.Length) ? 2 : 1;
					foreach (byte b in Encoding.UTF8.GetBytes(content.Substring(i, len))) {
						string code = string.Format("%{0:X2}", b);
						result = result.Insert(result.Length, code);
					}
					i += len - 1;
				}
			}
			return result;
		}
		
        public static string
        UppercaseFirst( string str ) {
			if (string.IsNullOrEmpty(str)) {
				return string.Empty;
			}
			str = str.Trim();
			return Char.ToUpper(str[0]) + str.Substring(1).ToLower();
		}

        public static string
        UppercaseWord( string str ) {
			if (string.IsNullOrEmpty(str)) {
				return string.Empty;
			}
			str = str.Trim();
			if(str.Contains(" ")) {
				if (!str.StartsWith ("a ") &&
					!str.StartsWith ("of ") &&
					!str.StartsWith ("are ") &&
					!str.StartsWith ("is ") &&
					!str.StartsWith ("was ") &&
					!str.StartsWith ("were ")) {
					str = Char.ToUpper (str [0]) + str.Substring (1).ToLower ();
				}
				string first = str.Substring(0, str.IndexOf(" "));
				string second = str.Substring(str.IndexOf(" ") + 1);
				return first+" "+UppercaseWord(second);
			} else {
				return Char.ToUpper(str[0]) + str.Substring(1).ToLower();
			}
		}

		public static int RootScreenHeight() {
			if ((float)Screen.height / (float)Screen.width > (float)designedHeight / (float)designedWidth) {
				return Mathf.FloorToInt(designedWidth / (float)Screen.width * Screen.height);
			}
			return designedHeight;
		}

		public static float RootScreenHRate() {
			return (float)RootScreenHeight() / (float)designedHeight;
		}

		public static int RootScreenWidth() {
			if ((float)Screen.width / (float)Screen.height > (float)designedWidth / (float)designedHeight) {
				return Mathf.FloorToInt(designedHeight / (float)Screen.height * Screen.width);
			}
			return designedWidth;
		}

		public static float RootScreenWRate() {
			return (float)RootScreenWidth() / (float)designedWidth;
		}

		public static bool IsHigherScreen() {
			return RootScreenHRate() > 1;
		}

		public static bool IsWiderScreen() {
			return RootScreenWRate() > 1;
		}

		public static string GetNetwork(NetworkType type) {
			if (type == NetworkType.Facebook) {
				return "facebook";
			} else {
				return "galnovo";
			}
		}

        public static void
        RegisterForPushNotification() {

            var galnovoInfo = GetGalnovoAccessInfo ();
            string token = null;
    
            if (galnovoInfo.Count != 0) {
                token = galnovoInfo["galnovoAccessToken"].ToString ();
            }
            string pushNotificationUrl = EvbeDorDomain.UrlGalnovoLiveServer + string.Format(EvbeDorDomain.GetPushNotificationRegisterUrl, EvbeDorDomain.ClientAppKey, token, Platform) ;
        }

        public static void
        UnRegisterForPushNotification() {

        }

        private static string AssetSubForder
        {
            get
            {
                #if UNITY_IPHONE
                return "iOS";
                #else
                return "Android";
                #endif
            }
        }

        public static string Platform
        {
            get
            {
				#if UNITY_IPHONE
                return "iOS";
                #else
                return "Android";
                #endif
            }
        }

        public static void
        setPlayerKey(string key) {
            if ( !string.IsNullOrEmpty( key ) ) {
                UtilityBinding.storePlayerKey(key);
            }
        }

        public static string
        getPlayerKey() {
            return UtilityBinding.getPlayerKey();
        }

        public static ConfigData
        getConfigData() { // retrun the value from memory to make it faster instead of reading it from file
            if (config_data == null) {
                string configDataSerialized = PlayerPrefs.GetString ("configData");
                if (!string.IsNullOrEmpty (configDataSerialized)) {
                    string config = PlayerPrefs.GetString ("configData").Decrypt ();
                    if (!string.IsNullOrEmpty( config )) {
                        config_data = JsonReader.Deserialize<ConfigData>(config);
                    }
                }
            }
            return config_data;
        }

        private static ConfigData config_data;

        public static void
        setConfigData(ConfigData data) {
            if(data != null) {
                config_data = data;
                string config = JsonWriter.Serialize( config_data );
                if(!string.IsNullOrEmpty(config)) {
                    PlayerPrefs.SetString("configData", config.Encrypt());
                    PlayerPrefs.Save ();
                }
            }
        }

        public static string
        GetPostData(
            Dictionary<string, object> gb_api_params = null,
            bool playerInfo = true,
            bool fileVersion = true,
            bool config = false
        ) {
            Dictionary<string, object> post_data = new Dictionary<string, object>();
            post_data.Add("GB_DEFAULT", Service.Get<GameStateManager>().m_GB_DEFAULT.toDictionary(config));
            if (gb_api_params != null) {
                post_data.Add("GB_API_PARAMS", gb_api_params);
            }
            if (playerInfo && GameLoader.Instance.GameStateManager.GamePlayer != null) {
                post_data.Add("GB_PLAYER_INFO", GameLoader.Instance.GameStateManager.GamePlayer.GetCustomData());
            }
            if(fileVersion) {
                MetaManager mgr = GameLoader.Instance.MetaDataManager;
                Dictionary<string, string> meta_hash = mgr.GetLocalMetaHash();
                if(meta_hash != null) {
                    post_data.Add("GB_FILES_VERSION", meta_hash);
                }
            }

            return JsonWriter.Serialize(post_data);
        }

        public static string
        calculateServerChecksum(byte[] data, string salt) {
                var sha1 = new SHA1CryptoServiceProvider();
                byte[] hash = sha1.ComputeHash(data);

                //convert  hash data to hex string
                var hex = new StringBuilder(hash.Length * 2);
                foreach (var b in hash) {
                    hex.AppendFormat("{0:x2}", b);
                }

                //concat formatted hash with salt
                string sha1_hash = hex.ToString();
                string concated = sha1_hash + salt;

                //calcualte hash 
                hash = sha1.ComputeHash(Encoding.ASCII.GetBytes(concated));
                
                //convert final hash to hex-formatted string
                hex = new StringBuilder(hash.Length * 2);
                foreach (var b in hash) {
                    hex.AppendFormat("{0:x2}", b);
                }

                return hex.ToString();
        }

        /// <summary>
        /// Seconds the server clock is ahead of this device, as the player last learnt it.
        /// </summary>
        public static double
        GetCurrentServerTimeDiff() {
            Player player = GameLoader.Instance.GameStateManager.GamePlayer;
            return player != null ? player.server_time_difference : 0;
        }

        /// <summary>
        /// The MD5 of the data in Base64, as a Content-MD5 header carries it.
        /// </summary>
        public static string
        calculateMD5Checksum(byte[] data) {
            using (var md5 = MD5.Create()) {
                return Convert.ToBase64String(md5.ComputeHash(data));
            }
        }

        public static double
        GetCurrentTime() {
            DateTime now = System.DateTime.Now;
            System.DateTime UNIX_EPOCH = new System.DateTime(1970, 1, 1, 0, 0, 0, 0);

            return (now.ToUniversalTime() - UNIX_EPOCH).TotalSeconds;
        }

        public static string
        GetDeviceTypeKey() {
            return "a";
        }

        public static string getCurrentServer() {
            return PlayerPrefs.GetString( "curr-server", null );
        }
        public static void setCurrentServer(string key) {
            PlayerPrefs.SetString("curr-server", key);
            PlayerPrefs.Save();
        }

        public static string GameStateFileName() {
            string gsFN = "gameState";
            if (UnityEngine.Debug.isDebugBuild) {
                string key = getCurrentServer();
                if (!string.IsNullOrEmpty(key))
                    gsFN += "_"+key;
            }
            return gsFN;
        }
    }
}
