/*
 * Holds one player's saved state: profile, currencies, capacities, login times and a resource
 * table. Most counters are kept in SecureInt fields behind int properties. ToDict and FromDict map
 * the state to and from a dictionary with short keys. The player key itself travels outside that
 * dictionary, through EvbeDorUtilities.setPlayerKey and getPlayerKey. The currency and resource
 * methods set IsDirty when they change a value, except AddResource called with save false.
 * hashValid checks the stored hash against the device UUID or the player key, and rewrites it to
 * the hex hash of the player key once a key exists.
 */
using System.Collections.Generic;
using System.Text;
using System;

namespace EvbeDor
{
	//===================================================
	// title: Player
	// desc:  the player class that contains all base properties for all player games
	//===================================================
	public class Player
	{
		// general properties
		public string game_user_id;
		public string name;
		public AccountType account_type;
		public bool tutorial_complete;
    public int		increase_max_inventory  = 0;
    /// <summary>
    /// Last id handed out by GetUniqueID; persisted under "mi".
    /// </summary>
    public uint max_id;
		
		/// <summary>
		/// Backing field for IsDirty; nothing in this class sets it back to false.
		/// </summary>
		public bool is_dirty;

    public bool has_dlc;
    public string server_identifier;
		
		//Compliance
		public string galnovoLiveToken;
		public string galnovoLiveUserID;
		public TYPE_SOCIAL social_type;
		public string social_id;

		#region Secured Variables
		/// <summary>
		/// Held as SecureInt; the matching public int properties convert on every get and set, so
		/// callers only see plain ints.
		/// </summary>
		private SecureInt _exp;
		private SecureInt _max_exp;
		private SecureInt _level;
		private SecureInt _premium_currency;
		private SecureInt _social_currency;
		
		private SecureInt _unit_inventory_capacity_cap;
		private SecureInt _unit_inventory_capacity_purchased;
		private SecureInt _item_inventory_capacity_purchased;

		private SecureInt _friend_capacity_cap;
		private SecureInt _friend_capacity_purchased;
		private SecureInt _team_capacity_cap;
		
		/// <summary>
		/// The two online times are plain longs, not SecureInt, and go through their properties
		/// unchanged.
		/// </summary>
		private long _last_online_time;
		private long _previous_online_time;
		private SecureInt _consecutive_login_days;
		private SecureInt _gacha_seq;
		private SecureInt _server_time_difference;
		
		/// <summary>
		/// Set through server_time, whose setter also refreshes server_time_difference.
		/// </summary>
		private double _server_time;
		#endregion
		
		//Collections
		public  Dictionary<string, uint> resources;
		/// <summary>
		/// Persisted under "hash" and both checked and rewritten by hashValid, which accepts
		/// several forms of it.
		/// </summary>
		private string game_user_id_hash;
		
		/// <summary>
		/// Leaves resources null, so the resource methods need it assigned before use.
		/// </summary>
		public Player()
		{
		}
		
		/// <summary>
		/// Wraps the raw dictionary and loads it through the DictionaryExtended overload.
		/// </summary>
		public Player(Dictionary<string, object> dictionary) : this(new DictionaryExtended(dictionary))
		{
		}
		
		public Player(DictionaryExtended info)
		{
			// FromDict is virtual, so a subclass override runs here, before the subclass
			// constructor body.
			FromDict(info);
		}
		
		// secured properties accessors
		public int exp { get { return _exp; } set { _exp = (SecureInt)value; } }
		public int max_exp { get { return _max_exp; } set { _max_exp = (SecureInt)value; } }
		public int level { get { return _level; } set { _level = (SecureInt)value; } }
		public int premium_currency { get { return _premium_currency; } set { _premium_currency = (SecureInt)value; } }
		// premium_currency is the balance; these count what of it was bought and what was given
		public enum PremiumCurrencyType { PremiumCurrencyTypeFree, PremiumCurrencyTypePaid }
		/// <summary>
		/// Raised only by the typed AddPremiumCurrency overload; deductions lower premium_currency
		/// alone and leave these tallies as they are.
		/// </summary>
		public int premium_currency_paid;
		public int premium_currency_free;
		/// <summary>
		/// Same value as premium_currency.
		/// </summary>
		public int premium_currency_total { get { return premium_currency; } }
		public int social_currency { get { return _social_currency; } set { _social_currency = (SecureInt)value; } }
		
		public int unit_inventory_capacity_cap { get { return _unit_inventory_capacity_cap; } set { _unit_inventory_capacity_cap = (SecureInt)value; } }
		public int unit_inventory_capacity_purchased { get { return _unit_inventory_capacity_purchased; } set { _unit_inventory_capacity_purchased = (SecureInt)value; } }
		public int item_inventory_capacity_purchased { get { return _item_inventory_capacity_purchased; } set { _item_inventory_capacity_purchased = (SecureInt)value; } }
		
		/// <summary>
		/// Virtual, so GetTotalFriendCapacityCap picks up any override.
		/// </summary>
		public virtual int friend_capacity_cap { get { return _friend_capacity_cap; } set { _friend_capacity_cap = (SecureInt)value; } }
		public int friend_capacity_purchased { get { return _friend_capacity_purchased; } set { _friend_capacity_purchased = (SecureInt)value; } }
		public int team_capacity_cap { get { return _team_capacity_cap; } set { _team_capacity_cap = (SecureInt)value; } }
		
		public long last_online_time { get { return _last_online_time; } set { _last_online_time = value; } }
		public long  previous_online_time { get { return _previous_online_time; } set { _previous_online_time = value; } }
		public int consecutive_login_days { get { return _consecutive_login_days; } set { _consecutive_login_days = (SecureInt)value; } }
		
		public int gacha_seq { get { return _gacha_seq; } set { _gacha_seq = (SecureInt)value; } }
		public int server_time_difference { get { return _server_time_difference; } set { _server_time_difference = (SecureInt)value; } }
		public double server_time
		{
			get
			{
				return _server_time;
			}
			set
			{
				_server_time = value;
				// The stored offset is server minus local time, truncated toward zero: server
				// 1000.7 and local 990.2 give 10.5, stored as 10.
				double real_time = EvbeDorUtilities.GetCurrentTime();
				server_time_difference = (int)(_server_time - real_time);
			}
		}
		
		public virtual Dictionary<string, object> ToDict()
		{
			Dictionary<string, object> dict = new Dictionary<string, object>();
			// game_user_id is not put in the dictionary; it is handed to EvbeDorUtilities here and
			// read back with getPlayerKey in FromDict.
			EvbeDorUtilities.setPlayerKey(this.game_user_id);
			dict.Add("hash", this.game_user_id_hash);
			dict.Add("nm", name);
			dict.Add("at", (int)account_type);
			dict.Add("tc", tutorial_complete);
			dict.Add("exp", exp);
			dict.Add("mexp", max_exp);
			dict.Add("lvl", level);
			dict.Add("pc", premium_currency);
			dict.Add("pcp", premium_currency_paid);
			dict.Add("pcf", premium_currency_free);
			dict.Add("sc", social_currency);
			dict.Add("imi", increase_max_inventory);
			dict.Add("mi", max_id);
			dict.Add("uicc", unit_inventory_capacity_cap);
			dict.Add("uicp", unit_inventory_capacity_purchased);
			dict.Add("iicp", item_inventory_capacity_purchased);
			dict.Add("fcc", friend_capacity_cap);
			dict.Add("fcp", friend_capacity_purchased);
			dict.Add("tcc", team_capacity_cap);
			dict.Add("llt", last_online_time);
			dict.Add("plt", previous_online_time);
			dict.Add("cld", consecutive_login_days);
			// The resources dictionary itself is added, not a copy.
			dict.Add("res", resources);
			dict.Add("gs", gacha_seq);
			dict.Add("dlc", has_dlc);
			// Requirement : compliance information
			dict.Add("glt", galnovoLiveToken);
			dict.Add("gluid", galnovoLiveUserID);
			// Narrowed to a byte first, matching the byte cast FromDict applies on the way back.
			dict.Add("social_type", (int)(byte)social_type);
			dict.Add("social_id", social_id);
			dict.Add ("server_id", server_identifier);
			return dict;
		}

		public virtual void FromDict(DictionaryExtended info)
		{
			// Taken from EvbeDorUtilities rather than from the dictionary, since ToDict stores it
			// there.
			game_user_id = EvbeDorUtilities.getPlayerKey();
			game_user_id_hash = info.Get<string>("hash");
			name = info.Get<string>("nm");
			account_type = (AccountType)info.Get<int>("at");
			tutorial_complete = info.Get<bool>("tc");
			exp = info.Get<int>("exp");
			max_exp = info.Get<int>("mexp");
			level = info.Get<int>("lvl");
			premium_currency = info.Get<int>("pc");
			premium_currency_paid = info.Get<int>("pcp");
			premium_currency_free = info.Get<int>("pcf");
			social_currency = info.Get<int>("sc");
      increase_max_inventory = info.Get<int>("imi");
			// Convert accepts whatever boxed numeric type the store holds; a negative or oversized
			// value makes it throw OverflowException.
			max_id = Convert.ToUInt32(info.Get<object>("mi")); // always use conver as fail safe
			unit_inventory_capacity_cap = info.Get<int>("uicc");
			unit_inventory_capacity_purchased = info.Get<int>("uicp");
			item_inventory_capacity_purchased = info.Get<int>("iicp");
			friend_capacity_cap = info.Get<int>("fcc");
			friend_capacity_purchased = info.Get<int>("fcp");
			team_capacity_cap = info.Get<int>("tcc");
			// Same conversion approach as max_id, here to long.
			last_online_time = Convert.ToInt64(info.Get<object>("llt"));
			previous_online_time = Convert.ToInt64(info.Get<object>("plt"));
			consecutive_login_days = info.Get<int>("cld");
            Dictionary<string, object> resource =  info.Get<Dictionary<string, object>>("res");
            // When "res" is missing or null, the current resources table is kept as it is.
            if (resource != null)
            {
                // A fresh dictionary drops any key the previous table had but the stored one
                // lacks.
                resources = new Dictionary<string, uint>(); // CLEANUP, else not clear when server has extra info
                foreach (KeyValuePair<string, object> pair in resource)
                {
                    // Null values load as 0.
                    resources.Add(pair.Key, pair.Value == null ? 0u : Convert.ToUInt32(pair.Value));
                }
            }
			gacha_seq = info.Get<int>("gs");
            has_dlc = info.Get<bool>("dlc");
			
			// Requirement : compliance information
			galnovoLiveToken = info.Get<string>("glt");
			galnovoLiveUserID = info.Get<string>("gluid");
			// The int is cut to its low byte before the enum cast, so 260 would load as 4.
			social_type = (TYPE_SOCIAL)(byte)info.Get<int>("social_type");
			social_id = info.Get<string>("social_id");
			server_identifier = info.Get<string>("server_id");
		}
		
		// general functions
		public void processServerResponse(LoginResponse res)
		{
			// Only these three fields change; everything else keeps its loaded value, and the
			// player is marked changed.
			game_user_id = res.player_key;
			social_type = res.social_type;
			social_id = res.social_id;
			is_dirty = true;
		}
		
		public void processServerResponse(string json)
		{
			// JsonFx fills a LoginResponse from the text before the typed overload applies it.
			LoginResponse res = JsonFx.Json.JsonReader.Deserialize<LoginResponse>(json);
			this.processServerResponse(res);
		}

		/// <summary>
		/// A smaller view than ToDict, with long key names; the two galnovo fields are added only
		/// when non-empty, so they may be absent.
		/// </summary>
		public virtual Dictionary<string, object> GetCustomData()
		{
			Dictionary<string, object> dict = new Dictionary<string, object>();
			dict.Add("exp", exp);
			dict.Add("level", level);
			dict.Add("primary_currency", premium_currency);
			dict.Add("resources", resources);
			dict.Add("name", name);
			if(!string.IsNullOrEmpty(galnovoLiveUserID))
			{
				dict.Add ("galnovo_live_id", galnovoLiveUserID);
			}
			if(!string.IsNullOrEmpty(galnovoLiveToken))
			{
				dict.Add ("galnovo_live_token", galnovoLiveToken);
			}
			return dict;
		}
		
		private string generateHash(string data)
		{
			// The digest bytes are read back as UTF-8 text rather than hex, so the result differs
			// from generateHexHash for the same input; hashValid still compares against this form.
			System.Security.Cryptography.HashAlgorithm algorithm = new System.Security.Cryptography.SHA1CryptoServiceProvider();
			byte[] temp = algorithm.ComputeHash(System.Text.Encoding.UTF8.GetBytes(data));
			string hash = System.Text.Encoding.UTF8.GetString(temp);
			return hash;
		}
		private string generateHexHash(string data)
		{
			System.Security.Cryptography.HashAlgorithm algorithm = new System.Security.Cryptography.SHA1CryptoServiceProvider();
			byte[] temp = algorithm.ComputeHash(System.Text.Encoding.UTF8.GetBytes(data));

			// Two lowercase hex digits per byte, so SHA-1's 20 bytes give 40 characters; byte 0x0A
			// becomes "0a".
			StringBuilder builder = new StringBuilder(temp.Length * 2);
			foreach(byte b in temp)
			{
				builder.AppendFormat("{0:x2}", b);
			}
			string hash = builder.ToString();
			return hash;
		}
		
		/// <summary>
		/// Returns false on a listed game state match, or when the hash fits none of the accepted
		/// forms. Several accepted forms are rewritten in place and set IsDirty.
		/// </summary>
		public bool hashValid()
		{
			#region SOFTBAN CHECK
			// The list check runs only when no hash is stored yet.
			if (string.IsNullOrEmpty(this.game_user_id_hash))
			{
				List<string> bannedKeys = new List<string>();

				bannedKeys.Add("06c687d674cf1f120b6258aac55f1213a877d12d");

				string gameStatePath = LocalPath.GameStatePath;
				string gameStateFile    = gameStatePath + "gameState";
				// With no gameState file, or an empty one, the check is skipped and validation
				// continues below.
				if (EvbeDorUtilities.CheckForExists(gameStatePath, "gameState"))
				{
					byte[] data 				    = System.IO.File.ReadAllBytes(gameStateFile);
					if (data != null && data.Length > 0)
					{
						string dataUnpack 			= System.Text.Encoding.UTF8.GetString(data);
						System.Security.Cryptography.HashAlgorithm algorithm 
                                                    = new System.Security.Cryptography.SHA1CryptoServiceProvider();
						// The file's text is hashed with SHA-1 and written as lowercase hex, the
						// same form generateHexHash gives, then compared with each listed value.
						byte[] temp                 = algorithm.ComputeHash(System.Text.Encoding.UTF8.GetBytes(dataUnpack));
						StringBuilder builder 	    = new StringBuilder(temp.Length * 2);
						foreach(byte b in temp)
						{
							builder.AppendFormat("{0:x2}", b);
						}
						string hash 				= builder.ToString();
						bool isHashError 			= false;
						foreach(string bannedKey in bannedKeys)
						{
							if (hash == bannedKey)
								isHashError = true;
						}

		                if (isHashError)
						{
							return false;
						}
					}
				}
			}
			#endregion

            // if new player id is null game user id will still be empty after login request
            if (string.IsNullOrEmpty(this.game_user_id))
			{
				// use hash to validate if user data is new or old (for old users, hash is there but not game user id yet)
				if (string.IsNullOrEmpty(this.game_user_id_hash) || game_user_id_hash == generateHash(UtilityBinding.getUUID()))
				{
					// On a new install the hash becomes the hex form of the device UUID, which the
					// next call accepts through the branch below.
					this.game_user_id_hash = generateHexHash(UtilityBinding.getUUID());
					this.IsDirty = true;
					return true;
				}
				else if(game_user_id_hash == generateHexHash(UtilityBinding.getUUID()))
					return true;
			}
			else
			{
				// Once a player key exists, every accepting branch but the last rewrites the hash
				// to generateHexHash(game_user_id). For example, a device that stored hex(UUID)
				// before login gets hex(key) through the UUID branch after login.
				if(string.IsNullOrEmpty(this.game_user_id_hash))
				{
					// old users wont have any hash thus should generate and accept it - hash generated using user id
					this.game_user_id_hash = generateHexHash(this.game_user_id);
					this.IsDirty = true;
					return true;
				}
				// this case is to correct previous hash errors or the clients who had no network internet at first
				else if(game_user_id_hash == generateHash(UtilityBinding.getUUID()) || game_user_id_hash == generateHexHash(UtilityBinding.getUUID()))
				{
					this.game_user_id_hash = generateHexHash(this.game_user_id);
					this.IsDirty = true;
					return true;
				}
				else if (game_user_id_hash == generateHash(this.game_user_id))
				{
					this.game_user_id_hash = generateHexHash(this.game_user_id);
					this.IsDirty = true;
					return true;
				}
				else
					return game_user_id_hash == generateHexHash(this.game_user_id);
			}

			// Reached only when there is no player key and the hash matches neither UUID form.
			return false;
		}
		
		// resource properties
		public uint GetUniqueID
		{
			get
			{
				// Each read consumes an id: with max_id 5 the getter sets it to 6 and returns 6.
				// IsDirty is not set here.
				this.max_id += 1;
				return this.max_id;
			}
		}
		
		public bool IsDirty {
			get { return is_dirty; }
			set { is_dirty = value; }
		}

		public bool isEnoughPremiumCurrency(int currency)
		{
			// Equal amounts pass: a balance of 100 and a cost of 100 give true.
			if (this.premium_currency >= currency)
				return true;

			return false; // you cant deduct more than what you have
		}
		public bool isEnoughSocialCurrency(int currency)
		{
			if (this.social_currency >= currency)
				return true;
				
			return false; // you cant deduct more than what you have
		}
		public void AddPremiumCurrency(int amount) {
			this.premium_currency += amount;
			this.IsDirty = true;
		}
		/// <summary>
		/// The tally is updated first, then the one-argument overload adds to the balance and sets
		/// IsDirty.
		/// </summary>
		public void AddPremiumCurrency(int amount, PremiumCurrencyType type) {
			if (type == PremiumCurrencyType.PremiumCurrencyTypePaid)
				this.premium_currency_paid += amount;
			else
				this.premium_currency_free += amount;
			this.AddPremiumCurrency(amount);
		}
		public void AddSocialCurrency(int amount) {
			this.social_currency += amount;
			this.IsDirty = true;
		}
		public bool DeductPremiumCurrency(int currency)
		{
			// On false, neither the balance nor IsDirty changes.
			if (this.isEnoughPremiumCurrency(currency)) // you cant deduct more you have
			{
				this.premium_currency -= currency;
				this.IsDirty = true;
				return true;
			}
			return false; // you cant deduct more than what you have
		}
		public bool DeductSocialCurrency(int currency)
		{
			if (this.isEnoughSocialCurrency(currency)) // you cant deduct more you have
			{
				this.social_currency -= currency;
				this.IsDirty = true;
				return true;
			}
			return false; // you cant deduct more than what you have
		}
		/// <summary>
		/// A missing key, or a value smaller than requested, returns false and leaves the table
		/// alone; 5 minus 3 stores 2, while 5 minus 6 fails.
		/// </summary>
		protected bool DeductResource(string key, uint valToDeduct)
		{
			if (resources.ContainsKey(key))
			{
				uint toDeduct = resources[key];
				if (toDeduct >= valToDeduct)
				{
					toDeduct -= valToDeduct;
					resources[key] = toDeduct;
					IsDirty = true;
					return true;
				}
			}
			return false;
		}
		/// <summary>
		/// Only existing keys are increased; an unknown key returns false and no entry is added.
		/// IsDirty is set only when save is true, so false leaves a pending dirty flag as it is, and
		/// the sum wraps past uint.MaxValue.
		/// </summary>
		protected bool AddResource(string key, uint valToAdd, bool save = true) {
			if (resources.ContainsKey(key))
			{
				uint toAdd = resources[key];
				toAdd += valToAdd;
				resources[key] = toAdd;
				if (save)
					IsDirty = true;
				return true;
			}
			return false;
		}
		/// <summary>
		/// A missing key reads as 0, the same as a stored zero.
		/// </summary>
		protected uint GetResource(string key)
		{
			if (resources.ContainsKey(key))
			{
				uint amount = resources[key];
				return amount;
			}
			return 0;
		}

		/// <summary>
		/// Base cap plus purchased slots, e.g. 50 + 10 = 60.
		/// </summary>
		public int GetTotalFriendCapacityCap()
		{
			return this.friend_capacity_cap + this.friend_capacity_purchased;
		}
		
		public int GetTotalUnitInventoryCapacityCap()
		{
			return this.unit_inventory_capacity_cap + this.unit_inventory_capacity_purchased;
		}
	}
}
