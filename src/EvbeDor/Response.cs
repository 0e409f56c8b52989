/*
 * Holds the result of a server call and its status. A game-server variant applies meta files and
 * currency sync to the game and decrypts the payload. HttpResponse exposes status through
 * properties that create a ResponseStatus on demand. GameServerResponse<T> adds files_data and
 * sync_data, which its Check methods consume and act on.
 */
using UnityEngine;
using System.Collections.Generic;

namespace EvbeDor
{
	public class HttpResponse
	{
		public ResponseStatus status_data;
		public string raw_data;
		public string call_data;
		public ConfigData config_data;
		private ServerType server_type;
		
		public string post_data;
		public string url;
		
		public HttpResponse()
		{
			this.ServerType = ServerType.GalnovoLive;
		}

		public HttpResponse(StatusCode errorCode, string msg)
		{
			// Unlike the parameterless constructor, this one leaves server_type at the enum's
			// default value.
			this.status_data = new ResponseStatus(errorCode, msg);
		}
		
		public virtual string GetDecodedResponse() 
		{
			return call_data;
		}

		public virtual ConfigData GetConfigData()
		{
			return config_data;
		}
		
		public StatusCode Status 
		{
			// The getter and setter both create an empty ResponseStatus first, so Status never
			// throws on a response that has no status. Message's getter returns null instead of
			// creating one.
			get {
				if (status_data == null) {
					status_data = new ResponseStatus();
				}
				return status_data.status_no;
			}
			set {
				if (status_data == null) {
					status_data = new ResponseStatus();
				}
				status_data.status_no = value;
			}
		}
		
		public string Message 
		{
			get { return status_data != null ? status_data.status_message : null; }
			set {
				if (status_data == null) {
					status_data = new ResponseStatus();
				}
				status_data.status_message = value;
			}
		}
		
		public string ResponseData 
		{
			get { return raw_data;}
			set { raw_data = value;	}           
		}
		
		public long Time()
		{
			if (status_data != null)
			{
				// The time goes through text to double, and the cast drops any fraction, so a time
				// of 1700.9 gives 1700. A response with no status gives 0.
				return (long)System.Convert.ToDouble(status_data.time.ToString());
			}
			else return 0;
		}
		public ServerType ServerType 
		{
			get { return server_type; }
			set { server_type = value; }
		}

		public bool IsSuccess()
		{
			if (status_data != null)
				return status_data.status_no == StatusCode.Success ? true : false;
			else
				return false;
		}
		
		public void print()
		{

		}
	}
	
	public class GameServerResponse<T> : HttpResponse where T:MetaManager
	{
		private T data;
		public Dictionary<string, object> files_data;
		public PlayerSyncInfo sync_data;

		public GameServerResponse()
		{
		}
		
		public bool CheckMetaFiles()
		{
			if (files_data != null && data == null)
			{
				// Activator needs T to have a public parameterless constructor. Both fields are
				// cleared after the update, so a second call returns false until new files_data
				// arrives.
				data = (T)System.Activator.CreateInstance(typeof(T));
				data.FromDict(new DictionaryExtended(files_data));
				bool retVal = GameLoader.Instance.MetaDataManager.UpdateData(data);
				GameLoader.Instance.MetaDataManager.InformMetaFetched();

				data = null;
				files_data = null;
				return retVal;
			}
			return false;
		}
		
		/// <summary>
		/// The server's premium currency counts replace the player's.
		/// </summary>
		public void CheckSyncData()
		{
			Player player = GameLoader.Instance.GameStateManager.GamePlayer;
			// Does nothing when there is no sync data or no loaded player.
			if (sync_data != null && player != null)
			{
				player.premium_currency = sync_data.primary_currency;
				player.premium_currency_free = sync_data.primary_currency_free;
				player.premium_currency_paid = sync_data.primary_currency_purchased;
				player.IsDirty = true;
			}
		}

		public override string GetDecodedResponse() 
		{
			// call_data is Base64 text that holds RC4 ciphertext keyed by HttpTask.e_token. The
			// decrypted bytes are read as UTF-8. A null or malformed call_data throws from
			// FromBase64String.
			byte[] bytes = System.Convert.FromBase64String(call_data);
			string FromBase64 = System.Text.Encoding.UTF8.GetString(bytes);

			UnityExtensions.RC4 decrypter = new UnityExtensions.RC4(HttpTask.e_token);
			byte[] res = decrypter.Decrypt(bytes);

			string resultString = System.Text.Encoding.UTF8.GetString(res);
			return resultString;		
		}
	}

}
