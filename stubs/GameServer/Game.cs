/*
 * Stand-in for the game server: answers the calls that src/EvbeDor/ServerService.cs makes, plainly,
 * from the request, the player's state (in memory and one JSON file a player in the state folder)
 * and the tables in data/meta (sent to the game at connect) and data/meta/server (gacha, events,
 * bundles, purchase packs, inbox, codes, other players). A call it does not know answers with an
 * error status. Routes are matched on the last two path segments.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GameServer
{
	/// <summary>
	/// The meta tables (one JSON file a table: rows keyed by id) with a version key each, and the
	/// server's own data files.
	/// </summary>
	public class Meta
	{
		public readonly Dictionary<string, JObject> Tables = new Dictionary<string, JObject>();
		public readonly Dictionary<string, string> Keys = new Dictionary<string, string>();
		public readonly Dictionary<string, JToken> Server = new Dictionary<string, JToken>();

		public Meta(string dir)
		{
			foreach (string file in Directory.GetFiles(dir, "*.json"))
			{
				string name = Path.GetFileNameWithoutExtension(file);
				byte[] bytes = File.ReadAllBytes(file);
				JObject rows = JObject.Parse(Encoding.UTF8.GetString(bytes));
				foreach (JProperty row in rows.Properties())
				{
					if (row.Value is JObject obj && obj["_id"] == null)
						obj["_id"] = uint.Parse(row.Name);
				}
				Tables[name] = rows;
				Keys[name] = Convert.ToHexString(SHA1.HashData(bytes)).Substring(0, 12).ToLowerInvariant();
			}
			string serverDir = Path.Combine(dir, "server");
			if (Directory.Exists(serverDir))
			{
				foreach (string file in Directory.GetFiles(serverDir, "*.json"))
					Server[Path.GetFileNameWithoutExtension(file)] = JToken.Parse(File.ReadAllText(file));
			}
		}

		public IEnumerable<JObject> Rows(string table)
		{
			return Tables.TryGetValue(table, out JObject rows) ? rows.Properties().Select(p => (JObject)p.Value) : Enumerable.Empty<JObject>();
		}

		public JObject Row(string table, long id)
		{
			return Tables.TryGetValue(table, out JObject rows) ? rows[id.ToString()] as JObject : null;
		}

		public JToken Data(string name)
		{
			return Server.TryGetValue(name, out JToken data) ? data.DeepClone() : new JArray();
		}

		/// <summary>
		/// The tables whose version differs from the one the game sent in GB_FILES_VERSION, in
		/// the shape GameMetaManager.FromDict and MetaTable.FromDict read: {table: {data, key}}.
		/// </summary>
		public JObject Changed(JObject known)
		{
			JObject files = new JObject();
			foreach (KeyValuePair<string, JObject> table in Tables)
			{
				if ((string)known?[table.Key] != Keys[table.Key])
					files[table.Key] = new JObject { ["data"] = table.Value, ["key"] = Keys[table.Key] };
			}
			return files;
		}
	}

	public class FriendRequestRecord
	{
		public string from;
		public long expiry;
	}

	/// <summary>
	/// What the server keeps about one player.
	/// </summary>
	public class PlayerRecord
	{
		public string key, device, token, session, name, social_id, push_token;
		public int social_type, language, level = 1, exp, gems_free, gems_paid, daily_day, talent_points = -1, gacha_seq = -1;
		public uint spend_seq, event_seq;
		public long created, last_login, talent_time;
		public string daily_date;
		public JToken leader;
		public JObject evt, gacha_last;
		public List<string> friends = new List<string>(), codes = new List<string>(), cleared = new List<string>();
		public List<FriendRequestRecord> requests = new List<FriendRequestRecord>();
		public Dictionary<string, int> talents = new Dictionary<string, int>(), bundles = new Dictionary<string, int>();
		public List<int> viewed_broadcast = new List<int>(), claimed_broadcast = new List<int>();
		public List<JObject> inbox = new List<JObject>();
	}

	public class GameError : Exception
	{
		public readonly string Status;
		public GameError(string status, string message) : base(message) { Status = status; }
	}

	public class Game
	{
		readonly Meta meta;
		readonly string folder;
		readonly Dictionary<string, PlayerRecord> players = new Dictionary<string, PlayerRecord>();
		// seeded, as the host seeds the game's: the same lines give the same draws and prizes
		readonly Random random = new Random(1);
		readonly object gate = new object();

		public Game(Meta meta, string folder)
		{
			this.meta = meta;
			this.folder = folder;
			Directory.CreateDirectory(folder);
			foreach (string file in Directory.GetFiles(folder, "*.json"))
			{
				PlayerRecord p = JsonConvert.DeserializeObject<PlayerRecord>(File.ReadAllText(file));
				players[p.key] = p;
			}
		}

		void Save(PlayerRecord p)
		{
			File.WriteAllText(Path.Combine(folder, p.key + ".json"), JsonConvert.SerializeObject(p, Formatting.Indented));
		}

		static long Today()
		{
			return Wire.Now() / 86400 * 86400;
		}

		public string Handle(HttpListenerContext context)
		{
			string[] segments = context.Request.Url.AbsolutePath.Trim('/').Split('/');
			string last = segments[segments.Length - 1];
			string group = segments.Length > 1 ? segments[segments.Length - 2] : "";
			if (group == "base" && last == "time")
			{
				// ServerType.GameServer: zlib JSON, read by the callers as {"time": ...}.
				byte[] body = Wire.Zlib(new JObject { ["time"] = Wire.Now() }.ToString(Formatting.None));
				Program.Send(context.Response, body, "application/octet-stream");
				return "time";
			}
			if (segments[0] == "push_notification" && last == "bind_device")
				return BindDevice(context);
			if (segments[0] == "accounts" || segments[0] == "wallet" || segments[0] == "sns_agent" || segments[0] == "push_notification")
			{
				// The account server (ServerType.GalnovoLive) is not stood in for: sign-in never
				// signs in.
				context.Response.StatusCode = 403;
				context.Response.Headers["HTTP_CODE"] = "403";
				context.Response.Headers["STATUS"] = "account server not available";
				return "account server refused";
			}

			byte[] raw = Program.ReadBody(context.Request);
			string route = Route(group, last);
			JObject envelope = new JObject();
			string status = "Success", message = "";
			Call call = null;
			lock (gate)
			{
				try
				{
					string checksum = context.Request.QueryString["GB_CHECKSUM"];
					if (checksum != Wire.Checksum(raw, Settings.Salt))
						throw new GameError("UNKNOW_ERROR", "bad checksum");
					call = new Call(JObject.Parse(Encoding.UTF8.GetString(raw)));
					call.Player = Find((string)call.Default["player_key"]);
					envelope["call_data"] = Wire.EncodeCallData(Dispatch(route, call, envelope));
					if (call.Player != null)
					{
						TakePlayerInfo(call.Player, call.Info);
						Save(call.Player);
					}
				}
				catch (GameError error)
				{
					status = error.Status;
					message = error.Message;
					envelope["call_data"] = Wire.EncodeCallData(new JObject());
				}
				catch (JsonException error)
				{
					status = "UNKNOW_ERROR";
					message = "bad request: " + error.Message;
					envelope["call_data"] = Wire.EncodeCallData(new JObject());
				}
				// the game adds a claimed message's gems itself (InboxObject.ClaimRewards), after the claim's reply
				if (call?.Player != null && route != "inbox_claim")
					envelope["sync_data"] = Sync(call.Player);
			}
			envelope["status_data"] = new JObject { ["status_no"] = status, ["status_message"] = message, ["time"] = Wire.Now() };
			Wire.Reply(context.Response, envelope);
			return route + " " + status + (message.Length > 0 ? " (" + message + ")" : "");
		}

		/// <summary>
		/// Maps the last two path segments to a call name; the URL names of EvbeDorDomain differ
		/// only in small ways, so the words in them decide.
		/// </summary>
		static string Route(string group, string last)
		{
			string path = group + "/" + last;
			switch (path)
			{
				case "player/login": return "login";
				case "player/connect": return "connect";
				case "player/map_social": return "map_social";
				case "player/migrate_social": return "migrate_social";
				case "player/get_by_social": return "get_by_social";
				case "player/migrate_device": return "migrate_device";
				case "player/redeem_code": return "redeem_code";
				case "friend/update": return "friends";
				case "friend/get_stranger": return "strangers";
				case "friend/get_request": return "friend_requests";
				case "friend/search_by_playerkey": return "search_key";
				case "friend/search_by_socialid": return "search_social";
				case "aws/get_game_state_temp_key": return "s3_state_key";
				case "aws/get_cms_temp_key": return "s3_cms_key";
				case "gacha/main": return "gacha";
				case "inbox/main": return "inbox";
				case "inbox/update": return "inbox_update";
				case "event/main": return "events";
				case "event/start": return "event_start";
				case "event/continue": return "event_continue";
				case "event/progress": return "event_progress";
				case "event/end": return "event_end";
				case "bundle/main": return "bundles";
				case "daily_login/main_bonus": return "daily_login";
			}
			if (path.Contains("session")) return "session";
			if (path.Contains("cheat") || group == "arena") return path;
			if (group == "gacha") return "gacha_do";
			if (path.Contains("claim")) return "inbox_claim";
			if (path.Contains("talent"))
				return path.Contains("refill") || path.Contains("recover") ? "talent_refill" : path.Contains("upgrade") || path.Contains("level") ? "talent_upgrade" : "talent";
			if (path.Contains("bundle")) return "bundle_purchase";
			if (path.Contains("subscription")) return "subscription_ack";
			if (path.Contains("retry")) return "retry";
			if (path.Contains("energy")) return "refill_energy";
			if (path.Contains("inventory")) return "inventory_slots";
			if (path.Contains("friend")) return "friend_slots";
			if (path.Contains("hero")) return "hero_power";
			if (path.Contains("verify") || path.Contains("receipt") || path.Contains("payment")) return "verify_receipt";
			if (path.Contains("iap") || path.Contains("pack")) return "iap_packages";
			if (path.Contains("quest") || path.Contains("mission")) return "quest_complete";
			return path;
		}

		/// <summary>
		/// The parts of a request body that EvbeDorUtilities.GetPostData builds.
		/// </summary>
		class Call
		{
			public readonly JObject Default, Api, Info, Files;
			public PlayerRecord Player;

			public Call(JObject request)
			{
				Default = request["GB_DEFAULT"] as JObject ?? new JObject();
				Api = request["GB_API_PARAMS"] as JObject ?? new JObject();
				Info = request["GB_PLAYER_INFO"] as JObject;
				Files = request["GB_FILES_VERSION"] as JObject;
			}

			public string Device { get { return (string)Default["device_token"]; } }
			public long Long(string name) { return Api[name] == null || Api[name].Type == JTokenType.Null ? 0 : Convert.ToInt64(((JValue)Api[name]).Value); }
			public string Text(string name) { return (string)Api[name]; }

			public PlayerRecord Needed
			{
				get
				{
					if (Player == null)
						throw new GameError("Forbidden", "unknown player");
					return Player;
				}
			}
		}

		JToken Dispatch(string route, Call call, JObject envelope)
		{
			switch (route)
			{
				case "login": return Login(call);
				case "connect":
				case "session": return Connect(call, envelope);
				case "map_social": return MapSocial(call);
				case "get_by_social": return LoginData(BySocial(call) ?? throw new GameError("UNKNOW_ERROR", "no player for this social id"));
				case "migrate_social": return MigrateSocial(call);
				case "migrate_device": call.Needed.device = call.Device; return LoginData(call.Player);
				case "redeem_code": return RedeemCode(call);
				case "friends": return UpdateFriends(call);
				case "strangers": return Strangers(call);
				case "friend_requests": return FriendRequests(call);
				case "search_key": return SocialPlayer(Others(call.Player).FirstOrDefault(o => string.Equals((string)o["key"], call.Text("friend_key"), StringComparison.OrdinalIgnoreCase)) ?? throw new GameError("UNKNOW_ERROR", "no such player"));
				case "search_social": return SocialPlayer(Others(call.Player).FirstOrDefault(o => (string)o["social_id"] == call.Text("social_id") && !string.IsNullOrEmpty(call.Text("social_id"))) ?? throw new GameError("UNKNOW_ERROR", "no such player"));
				case "s3_state_key": return Credentials(call.Needed, Settings.StateBucket, "saves");
				case "s3_cms_key": return Credentials(call.Needed, Settings.CmsBucket, "analytics");
				case "gacha": return new JObject { ["gacha_list"] = GachaList() };
				case "gacha_do": return DoGacha(call);
				case "inbox": return Inbox(call.Needed);
				case "inbox_update": return InboxUpdate(call);
				case "inbox_claim": return InboxClaim(call);
				case "events": return Events(call.Needed);
				case "event_start": return EventStart(call);
				case "event_continue": return CurrentEvent(call);
				case "event_progress": return EventProgress(call);
				case "event_end": return EventEnd(call);
				case "bundles": return Bundles(call.Needed);
				case "bundle_purchase": return BundlePurchase(call);
				case "daily_login": return DailyLogin(call.Needed);
				case "refill_energy": Spend(call.Needed, Settings.PriceEnergy); return new JObject { ["dp"] = Settings.PriceEnergy };
				case "retry": Spend(call.Needed, Settings.PriceRetry); return new JObject { ["dp"] = Settings.PriceRetry };
				case "inventory_slots": return ShopRow(call, "shop_inventory_slots");
				case "friend_slots": return ShopRow(call, "shop_friend_slots");
				case "hero_power": return ShopRow(call, "shop_hero_power");
				case "subscription_ack": _ = call.Needed; return new JObject { ["_id"] = call.Long("diamond_pack_id"), ["sales_promo_id"] = call.Long("sales_promo_id") };
				case "iap_packages": return IapPackages();
				case "verify_receipt": _ = call.Needed; throw new GameError("PAYMENT_VERIFY_FAILED", "receipt not verified");
				case "quest_complete": return QuestComplete(call);
				case "talent": return Talents(call.Needed);
				case "talent_upgrade": return TalentUpgrade(call);
				case "talent_refill": Spend(call.Needed, Settings.PriceResearch); call.Player.talent_points = Settings.TalentPointMax; call.Player.talent_time = Wire.Now(); return Talents(call.Player);
			}
			throw new GameError("UNKNOW_ERROR", "unknown call " + route);
		}

		// ------------------------------------------------------------------ players and login

		PlayerRecord Find(string key)
		{
			return !string.IsNullOrEmpty(key) && players.TryGetValue(key, out PlayerRecord p) ? p : null;
		}

		static void TakePlayerInfo(PlayerRecord p, JObject info)
		{
			if (info == null)
				return;
			p.name = (string)info["name"] ?? p.name;
			p.level = (int?)info["level"] ?? p.level;
			p.exp = (int?)info["exp"] ?? p.exp;
			JToken leader = info.SelectToken("def_formation.current_formation_units[0]");
			if (leader != null && leader.Type == JTokenType.Object)
				p.leader = leader;
		}

		static JObject Sync(PlayerRecord p)
		{
			return new JObject
			{
				["primary_currency"] = p.gems_free + p.gems_paid,
				["primary_currency_free"] = p.gems_free,
				["primary_currency_purchased"] = p.gems_paid,
				["seq_spending_transaction"] = p.spend_seq
			};
		}

		static string NewToken()
		{
			return Guid.NewGuid().ToString("N");
		}

		JObject Login(Call call)
		{
			string device = call.Device;
			PlayerRecord p = call.Player ?? players.Values.FirstOrDefault(o => o.device == device && !string.IsNullOrEmpty(device));
			long previous = p == null ? 0 : p.last_login;
			if (p == null)
			{
				p = new PlayerRecord { key = NewToken().Substring(0, 12).ToUpperInvariant(), device = device, created = Wire.Now(), name = "Player" };
				// the server gives a new player's gems (GAME_START_GEMS); the client's own count, sent at login, is 0 then
				p.gems_free = Settings.StartGems;
				foreach (JObject template in meta.Data("inbox")["player"] ?? new JArray())
				{
					JObject message = (JObject)template.DeepClone();
					message["expire_time"] = p.created + (long)message["days"] * 86400;
					message.Remove("days");
					p.inbox.Add(message);
				}
				// the seeded players marked so ask every new player to be friends
				foreach (JObject seed in meta.Data("players").Where(o => (bool?)o["asks_new_players"] == true))
					p.requests.Add(new FriendRequestRecord { from = (string)seed["key"], expiry = p.created + 7 * 86400 });
				players[p.key] = p;
			}
			// the player token names the player's save folder on S3, so it stays the same across logins
			p.token = p.token ?? NewToken();
			p.session = NewToken();
			p.language = (int?)call.Default["language"] ?? 0;
			p.last_login = Wire.Now();
			call.Player = p;
			JObject data = LoginData(p);
			data["last_login"] = previous;
			return data;
		}

		static JObject LoginData(PlayerRecord p)
		{
			return new JObject
			{
				["server_identifier"] = "local",
				["last_login"] = p.last_login,
				["account_type"] = 0,
				["language"] = p.language,
				["player_key"] = p.key,
				["player_token"] = p.token,
				["session_token"] = p.session,
				["name"] = p.name,
				["level"] = p.level,
				["exp"] = p.exp,
				["social_id"] = p.social_id,
				["social_type"] = p.social_type
			};
		}

		JObject Connect(Call call, JObject envelope)
		{
			PlayerRecord p = call.Needed;
			if (p.device != call.Device)
				throw new GameError("PLAYING_FROM_OTHER_DEVICE", "this player plays on another device");
			p.last_login = Wire.Now();
			if ((string)call.Default["game_configs"] == "1")
			{
				envelope["config_data"] = new JObject
				{
					["_id"] = 1,
					["localization_file_name"] = Settings.LocalizationFile,
					["dlc_base_url"] = Settings.DlcBaseUrl,
					["game_state_upload_delta"] = 300,
					["logs_upload_delta"] = 3600,
					["live_version"] = Settings.LiveVersion
				};
			}
			JObject files = meta.Changed(call.Files);
			if (files.Count > 0)
				envelope["files_data"] = files;
			return LoginData(p);
		}

		PlayerRecord BySocial(Call call)
		{
			string id = call.Text("social_id");
			int type = (int)call.Long("social_type");
			return string.IsNullOrEmpty(id) ? null : players.Values.FirstOrDefault(o => o.social_id == id && o.social_type == type);
		}

		JObject MapSocial(Call call)
		{
			PlayerRecord p = call.Needed, bound = BySocial(call);
			if (bound != null && bound != p)
				throw new GameError("SOCIAL_ALREADY_BOUND", "social id bound to another player");
			p.social_id = call.Text("social_id");
			p.social_type = (int)call.Long("social_type");
			p.name = call.Text("name") ?? p.name;
			return LoginData(p);
		}

		JObject MigrateSocial(Call call)
		{
			PlayerRecord target = BySocial(call) ?? throw new GameError("UNKNOW_ERROR", "no player for this social id");
			if (call.Player != null && call.Player != target && call.Player.device == call.Device)
			{
				call.Player.device = null;
				Save(call.Player);
			}
			target.device = call.Device;
			call.Player = target;
			return LoginData(target);
		}

		JObject RedeemCode(Call call)
		{
			PlayerRecord p = call.Needed;
			string code = (call.Text("code") ?? "").Trim().ToUpperInvariant();
			JObject reward = meta.Data("codes")[code] as JObject ?? throw new GameError("UNKNOW_ERROR", "unknown code");
			if (p.codes.Contains(code))
				throw new GameError("ALREADY_VERIFIED", "code already redeemed");
			p.codes.Add(code);
			return reward;
		}

		// ------------------------------------------------------------------ currency

		static void Spend(PlayerRecord p, int price)
		{
			if (p.gems_free + p.gems_paid < price)
				throw new GameError("NOT_ENOUGH_GEMS", "needs " + price);
			int free = Math.Min(price, p.gems_free);
			p.gems_free -= free;
			p.gems_paid -= price - free;
			p.spend_seq++;
		}

		JObject ShopRow(Call call, string table)
		{
			JObject row = meta.Row(table, call.Long("purchase_id")) ?? throw new GameError("UNKNOW_ERROR", "no such item");
			Spend(call.Needed, (int)row["dp"]);
			return row;
		}

		JObject IapPackages()
		{
			JObject data = (JObject)meta.Data("iap");
			foreach (JObject promo in (data["sale_promos"] as JObject ?? new JObject()).Properties().Select(p => p.Value))
				Window(promo, "sd", "ed");
			return data;
		}

		/// <summary>
		/// Turns day offsets in a data row ("<start>_days", "<end>_days") into times around today.
		/// </summary>
		static void Window(JObject row, string start, string end)
		{
			foreach (string name in new[] { start, end })
			{
				if (row[name + "_days"] != null)
				{
					row[name] = Today() + (long)((double)row[name + "_days"] * 86400);
					row.Remove(name + "_days");
				}
			}
		}

		// ------------------------------------------------------------------ social

		/// <summary>
		/// Every other player: the stored ones and those listed in server/players.json, in one
		/// shape (key, name, level, last_login, social_id, leader unit).
		/// </summary>
		IEnumerable<JObject> Others(PlayerRecord me)
		{
			foreach (PlayerRecord p in players.Values)
			{
				if (p != me)
					yield return new JObject { ["key"] = p.key, ["name"] = p.name, ["level"] = p.level, ["last_login"] = p.last_login, ["social_id"] = p.social_id, ["leader"] = p.leader };
			}
			foreach (JObject seed in meta.Data("players"))
			{
				seed["leader"] = new JObject { ["unit_id"] = seed["leader_unit"], ["level"] = seed["leader_level"], ["exp"] = 0, ["skill_level"] = 1, ["class_type"] = 1, ["class_type_rank"] = 0 };
				seed["last_login"] = Wire.Now() - (long)seed["hours_ago"] * 3600;
				yield return seed;
			}
		}

		static JObject SocialPlayer(JObject other)
		{
			return new JObject
			{
				["playerKey"] = other["key"],
				["playerName"] = other["name"],
				["playerLevel"] = other["level"],
				["lastLoginTime"] = other["last_login"],
				["leaderCard"] = other["leader"],
				["socialId"] = other["social_id"],
				["isBot"] = false,
				["lastUsedTime"] = 0
			};
		}

		JObject UpdateFriends(Call call)
		{
			PlayerRecord p = call.Needed;
			foreach (string key in (call.Api["add_friend_key"] as JArray ?? new JArray()).Select(k => (string)k))
			{
				if (key == p.key || p.friends.Contains(key) || !Others(p).Any(o => (string)o["key"] == key))
					continue;
				p.friends.Add(key);
				p.requests.RemoveAll(r => r.from == key);
				PlayerRecord other = Find(key);
				if (other != null && !other.friends.Contains(p.key) && !other.requests.Any(r => r.from == p.key))
				{
					other.requests.Add(new FriendRequestRecord { from = p.key, expiry = Wire.Now() + 7 * 86400 });
					Save(other);
				}
			}
			foreach (JToken key in call.Api["del_friend_key"] as JArray ?? new JArray())
				p.friends.Remove((string)key);
			JArray list = new JArray(Others(p).Where(o => p.friends.Contains((string)o["key"])).Select(SocialPlayer));
			return new JObject { ["friend_info"] = list };
		}

		JObject Strangers(Call call)
		{
			PlayerRecord p = call.Needed;
			IEnumerable<JObject> strangers = Others(p).Where(o => !p.friends.Contains((string)o["key"]) && o["leader"] != null && o["leader"].Type == JTokenType.Object)
				.OrderByDescending(o => (long)o["last_login"]).Take(10);
			return new JObject { ["stranger"] = new JArray(strangers.Select(SocialPlayer)) };
		}

		JArray FriendRequests(Call call)
		{
			PlayerRecord p = call.Needed;
			long after = call.Long("friend_request_time");
			int count = (int)call.Long("friend_request_number");
			p.requests.RemoveAll(r => r.expiry <= Wire.Now() || p.friends.Contains(r.from));
			JArray list = new JArray();
			foreach (FriendRequestRecord request in p.requests.Where(r => r.expiry > after).OrderBy(r => r.expiry).Take(count))
			{
				JObject other = Others(p).FirstOrDefault(o => (string)o["key"] == request.from);
				if (other != null)
					list.Add(new JObject { ["player"] = SocialPlayer(other), ["expiry"] = request.expiry });
			}
			return list;
		}

		static JObject Credentials(PlayerRecord p, string bucket, string path)
		{
			string secret = Convert.ToHexString(SHA1.HashData(Encoding.UTF8.GetBytes(p.key + p.session + Settings.Salt))).ToLowerInvariant();
			return new JObject
			{
				["access_key"] = "LOCAL" + p.key.ToUpperInvariant(),
				["secret_key"] = secret,
				["session_token"] = p.session,
				["region"] = Settings.Region,
				["bucket_name"] = bucket,
				["save_path"] = path,
				["expire_time"] = Wire.Now() + 3600,
				["game_user_id"] = p.key
			};
		}

		// ------------------------------------------------------------------ gacha

		JObject GachaList()
		{
			JObject list = new JObject();
			foreach (JObject gacha in meta.Data("gacha"))
			{
				Window(gacha, "psd", "ped");
				list[(string)gacha["_id"]] = gacha;
			}
			return list;
		}

		JObject DoGacha(Call call)
		{
			PlayerRecord p = call.Needed;
			int seq = (int)call.Long("gacha_seq");
			// A draw sent again with the same sequence number gets the same answer and no charge.
			if (seq == p.gacha_seq && p.gacha_last != null && (long)p.gacha_last["gacha_type"]["_id"] == call.Long("gacha_type_id"))
				return p.gacha_last;
			JObject gacha = GachaList()[call.Long("gacha_type_id").ToString()] as JObject;
			if (gacha == null || !(bool)gacha["e"])
				throw new GameError("UNKNOW_ERROR", "no such gacha");
			double psd = (double)gacha["psd"], ped = (double)gacha["ped"];
			if (psd > 0 && ped > 0 && (Wire.Now() < psd || Wire.Now() >= ped))
				throw new GameError("UNKNOW_ERROR", "gacha promotion over");
			if ((int)gacha["gi"] == 2)
				Spend(p, (int)gacha["dc"]);
			// The pool: every unit of unit_stats that no mob or boss group uses, weighted so that
			// rarer units come up less often.
			HashSet<string> mobs = new HashSet<string>(meta.Rows("mob_group").Concat(meta.Rows("boss_group")).Select(r => (string)r["mob_id"]));
			List<JObject> pool = meta.Rows("unit_stats").Where(u => !mobs.Contains((string)u["_id"])).ToList();
			JArray units = new JArray();
			for (int i = 0; i < (int)gacha["ca"] && pool.Count > 0; i++)
			{
				int total = pool.Sum(u => Math.Max(1, 6 - (int)u["rt"]));
				int roll = random.Next(total);
				foreach (JObject unit in pool)
				{
					roll -= Math.Max(1, 6 - (int)unit["rt"]);
					if (roll < 0)
					{
						units.Add((uint)unit["_id"]);
						break;
					}
				}
			}
			foreach (JProperty extra in (gacha["u"] as JObject ?? new JObject()).Properties())
			{
				for (int i = 0; i < (int)extra.Value["q"]; i++)
					units.Add((uint)extra.Value["i"]);
			}
			p.gacha_seq = seq;
			p.gacha_last = new JObject { ["units"] = units, ["gacha_type"] = gacha };
			return p.gacha_last;
		}

		// ------------------------------------------------------------------ inbox

		JArray Broadcasts(PlayerRecord p)
		{
			JArray list = new JArray();
			foreach (JObject message in meta.Data("inbox")["broadcast"] ?? new JArray())
			{
				message["expire_time"] = Today() + (long)message["days"] * 86400;
				message.Remove("days");
				message["is_viewed"] = p.viewed_broadcast.Contains((int)message["message_id"]);
				message["is_claimed"] = p.claimed_broadcast.Contains((int)message["message_id"]);
				list.Add(message);
			}
			return list;
		}

		JObject Inbox(PlayerRecord p)
		{
			return new JObject { ["broadcast_inbox"] = Broadcasts(p), ["player_inbox"] = new JArray(p.inbox.Where(m => (long)m["expire_time"] > Wire.Now())) };
		}

		JObject InboxUpdate(Call call)
		{
			PlayerRecord p = call.Needed;
			IEnumerable<int> Ids(string name) => (call.Api[name] as JArray ?? new JArray()).Select(t => (int)t);
			p.viewed_broadcast = p.viewed_broadcast.Union(Ids("viewed_broadcast_message")).ToList();
			p.claimed_broadcast = p.claimed_broadcast.Union(Ids("claimed_broadcast_message")).ToList();
			foreach (JObject message in p.inbox)
			{
				if (Ids("viewed_player_message").Contains((int)message["message_id"]))
					message["is_viewed"] = true;
				if (Ids("claimed_player_message").Contains((int)message["message_id"]))
					message["is_claimed"] = true;
			}
			return Inbox(p);
		}

		JObject InboxClaim(Call call)
		{
			PlayerRecord p = call.Needed;
			int id = (int)call.Long("message_id");
			bool broadcast = call.Text("is_broadcast") == "1";
			JObject message = (broadcast ? Broadcasts(p).Cast<JObject>() : p.inbox).FirstOrDefault(m => (int)m["message_id"] == id) ?? throw new GameError("UNKNOW_ERROR", "no such message");
			if ((bool?)message["is_claimed"] == true)
				throw new GameError("UNKNOW_ERROR", "already claimed");
			int gems = (message["gift"] as JArray ?? new JArray()).Where(g => (string)g["type"] == "premium_currency").Sum(g => (int)g["quantity"]);
			p.gems_free += gems;
			if (broadcast)
				p.claimed_broadcast.Add(id);
			else
				message["is_claimed"] = true;
			return new JObject { ["message_id"] = id, ["premium_currency"] = gems };
		}

		// ------------------------------------------------------------------ daily login

		// the inbox gift of each prize type: gold, social points, item, material, diamonds, unit, evolution material, energy, hero power
		static readonly string[] DailyGifts = { null, "gold", "social_currency", null, null, "premium_currency", "unit", "evo_material", "energy", "hero_power" };

		JObject DailyLogin(PlayerRecord p)
		{
			string today = DateTime.UtcNow.ToString("yyyy-MM-dd");
			if (p.daily_date == today)
				return new JObject { ["can_login"] = false, ["login_day"] = p.daily_day };
			int days = meta.Rows("daily_login_main_bonus_day").Count();
			bool consecutive = p.daily_date == DateTime.UtcNow.AddDays(-1).ToString("yyyy-MM-dd");
			int day = consecutive && days > 0 ? p.daily_day % days + 1 : 1;
			JObject dayRow = meta.Row("daily_login_main_bonus_day", day) ?? throw new GameError("UNKNOW_ERROR", "no daily login data");
			JObject items = meta.Row("daily_login_main_bonus", (long)dayRow["group_id"])?["items"] as JObject ?? throw new GameError("UNKNOW_ERROR", "no daily login items");
			List<JProperty> choices = items.Properties().ToList();
			JProperty item = choices[random.Next(choices.Count)];
			p.daily_date = today;
			p.daily_day = day;
			// the prize goes to the player's inbox as a gift of the game's kind for its type (MDailyLoginReward), claimed there
			int type = (int)item.Value["type_id"];
			if (DailyGifts[type] != null)
			{
				p.inbox.Add(new JObject
				{
					["message_id"] = p.inbox.Select(m => (int)m["message_id"]).DefaultIfEmpty(0).Max() + 1, ["link"] = 0, ["language"] = 0,
					["title"] = "DAILY_LOGIN_GIFT_TITLE", ["message"] = "DAILY_LOGIN_GIFT_BODY", ["expire_time"] = Wire.Now() + 14 * 86400,
					["image"] = "", ["unit_id"] = new JArray(), ["is_viewed"] = false, ["is_claimed"] = false,
					["gift"] = new JArray { new JObject { ["type"] = DailyGifts[type], ["quantity"] = item.Value["quantity"],
						["key"] = item.Value[type == 6 ? "unit_id" : "evo_mat_id"], ["level"] = 1 } }
				});
			}
			return new JObject { ["can_login"] = true, ["login_day"] = day, ["item_id"] = int.Parse(item.Name), ["item"] = item.Value };
		}

		// ------------------------------------------------------------------ bundles

		JArray BundleRows()
		{
			JArray rows = (JArray)meta.Data("bundles");
			foreach (JObject row in rows)
			{
				Window(row, "end_date", "promo_end_date");
			}
			return rows;
		}

		JObject Bundles(PlayerRecord p)
		{
			IEnumerable<JObject> open = BundleRows().Cast<JObject>().Where(b => ((double)b["end_date"] == 0 || (double)b["end_date"] > Wire.Now())
				&& ((int)b["purchase_limit"] == 0 || p.bundles.GetValueOrDefault((string)b["bundle_id"]) < (int)b["purchase_limit"]));
			return new JObject
			{
				["permanent_bundle"] = new JArray(open.Where(b => (int)b["type"] == 0)),
				["event_bundle"] = new JArray(open.Where(b => (int)b["type"] != 0))
			};
		}

		JObject BundlePurchase(Call call)
		{
			PlayerRecord p = call.Needed;
			string id = call.Long("bundle_id").ToString();
			JObject bundle = BundleRows().Cast<JObject>().FirstOrDefault(b => (string)b["bundle_id"] == id) ?? throw new GameError("UNKNOW_ERROR", "no such bundle");
			if ((double)bundle["end_date"] > 0 && (double)bundle["end_date"] <= Wire.Now())
				throw new GameError("UNKNOW_ERROR", "bundle expired");
			int bought = p.bundles.GetValueOrDefault(id);
			if ((int)bundle["purchase_limit"] > 0 && bought >= (int)bundle["purchase_limit"])
				throw new GameError("UNKNOW_ERROR", "purchase limit reached");
			bool promo = (int)bundle["promo_price"] > 0 && (double)bundle["promo_end_date"] > Wire.Now();
			Spend(p, promo ? (int)bundle["promo_price"] : (int)bundle["price"]);
			p.bundles[id] = bought + 1;
			return new JObject { ["bundle_id"] = int.Parse(id), ["purchased"] = bought + 1 };
		}

		// ------------------------------------------------------------------ quests and events

		JObject Level(long id)
		{
			return meta.Row("level_stats", id) ?? meta.Rows("level_stats").FirstOrDefault(r => (long)r["locid"] == id) ?? throw new GameError("UNKNOW_ERROR", "no such level " + id);
		}

		JObject QuestComplete(Call call)
		{
			PlayerRecord p = call.Needed;
			JObject level = Level(call.Long("mission_id"));
			string id = (string)level["_id"];
			int gems = 0;
			if (!p.cleared.Contains(id))
			{
				p.cleared.Add(id);
				gems += (int)level["pc"];
			}
			JObject reward = meta.Row("level_rewards", (long)level["loi"]);
			if (call.Long("three_star_found") == 1 && call.Long("level_reward_found") == 1 && reward != null && !p.cleared.Contains(id + "*"))
			{
				p.cleared.Add(id + "*");
				gems += (int)reward["dia"];
			}
			p.gems_free += gems;
			return new JObject { ["mission_id"] = call.Long("mission_id"), ["primary_currency"] = gems };
		}

		JObject Events(PlayerRecord p)
		{
			JArray list = new JArray();
			foreach (JObject row in meta.Data("events"))
			{
				Window(row, "sd", "ed");
				JObject cleared = new JObject();
				foreach (JObject location in row["li"])
				{
					if (p.cleared.Contains((string)location["li"]))
						cleared[(string)location["li"]] = 1;
				}
				// the player's location: the one under way, else the first not cleared (the last when all are)
				JToken open = row["li"].FirstOrDefault(l => !p.cleared.Contains((string)l["li"])) ?? row["li"].Last;
				row["pcl"] = p.evt != null && (int)p.evt["event_type"] == (int)row["t"] ? p.evt["location_id"] : open["li"];
				row["ple"] = new JObject { ["li"] = cleared };
				list.Add(row);
			}
			return new JObject { ["event_list"] = list, ["server_time"] = Wire.Now() };
		}

		JObject EventStart(Call call)
		{
			PlayerRecord p = call.Needed;
			long type = call.Long("event_type"), location = call.Long("location_id");
			JObject evt = Events(p)["event_list"].Cast<JObject>().FirstOrDefault(e => (long)e["t"] == type || (long)e["_id"] == call.Long("event_id")) ?? throw new GameError("UNKNOW_ERROR", "no such event");
			if (Wire.Now() < (long)evt["sd"] || Wire.Now() >= (long)evt["ed"])
				throw new GameError("UNKNOW_ERROR", "event not open");
			if (location == 0)
				location = (long)evt["li"][0]["li"];
			JObject level = Level(location);
			p.event_seq++;
			p.evt = new JObject
			{
				["event_mission_id"] = p.event_seq,
				["event_type"] = evt["t"],
				["completed"] = 0,
				["current_wave"] = 0,
				["location_id"] = location,
				["battle_data"] = Waves(level)
			};
			return p.evt;
		}

		JObject CurrentEvent(Call call)
		{
			PlayerRecord p = call.Needed;
			if (p.evt == null || (long)p.evt["event_mission_id"] != call.Long("event_mission_id"))
				throw new GameError("UNKNOW_ERROR", "no such event mission");
			return p.evt;
		}

		JObject EventProgress(Call call)
		{
			JObject evt = CurrentEvent(call);
			evt["current_wave"] = Math.Min(call.Long("current_wave"), ((JArray)evt["battle_data"]).Count);
			JObject progress = (JObject)evt.DeepClone();
			progress.Remove("location_id");
			return progress;
		}

		JObject EventEnd(Call call)
		{
			PlayerRecord p = call.Needed;
			// after a defeat the game has dropped the mission id (PuzzleMain clears it) and ends the one under way
			JObject evt = call.Long("event_mission_id") == 0 && p.evt != null ? p.evt : CurrentEvent(call);
			JObject level = Level((long)evt["location_id"]);
			int waves = ((JArray)evt["battle_data"]).Count;
			int wave = (int)Math.Min(call.Long("current_wave"), waves);
			bool completed = wave >= waves;
			int stars = completed ? (int)Math.Clamp(call.Long("stars"), 0, 3) : 0;
			JObject end = new JObject
			{
				["event_mission_id"] = evt["event_mission_id"],
				["completed"] = completed ? 1 : 0,
				["current_wave"] = wave,
				["stars"] = stars,
				["primary_currency"] = 0,
				["reward_list"] = new JArray()
			};
			if (completed)
			{
				foreach (JObject loot in meta.Rows("master_loot_list").Where(l => (int)l["li"] == (int)level["loi"]))
				{
					if (random.Next(100) < (int)loot["mc"])
						((JArray)end["reward_list"]).Add(Reward(loot));
				}
				string id = (string)level["_id"];
				if (!p.cleared.Contains(id))
				{
					p.cleared.Add(id);
					end["primary_currency"] = level["pc"];
					p.gems_free += (int)level["pc"];
					end["level_rewards"] = new JObject { ["units"] = Repeat((string)level["sru"]), ["primary_currency"] = level["pc"], ["gold"] = level["money"], ["hero_power"] = 0, ["evo_materials"] = Repeat((string)level["srem"]), ["material_ids"] = new JArray(), ["social_points"] = level["srsp"] };
				}
			}
			p.evt = null;
			return end;
		}

		/// <summary>
		/// Reads a level's "id;count^id;count" reward string as a list of ids, each as often as its
		/// count, the form LevelRewards keeps.
		/// </summary>
		static JArray Repeat(string rewards)
		{
			JArray ids = new JArray();
			foreach (string[] pair in (rewards ?? "").Split('^', StringSplitOptions.RemoveEmptyEntries).Select(r => r.Split(';')).Where(r => r.Length > 1))
			{
				for (int i = 0; i < int.Parse(pair[1]); i++)
					ids.Add(pair[0]);
			}
			return ids;
		}

		/// <summary>
		/// A RewardItem for one master_loot_list row: the row's type and the id or amount it gives.
		/// </summary>
		static JObject Reward(JObject loot)
		{
			int type = (int)loot["rt"];
			int value = type == 1 ? (int)loot["mi"] : type == 2 ? (int)loot["emi"] : type == 4 ? (int)loot["ln"] : type == 3 ? (int)loot["mi"] : 0;
			return new JObject { ["rt"] = type, ["rw"] = value };
		}

		/// <summary>
		/// The waves of a level: mbc waves of up to mbbl mobs drawn from its normal mob group by
		/// rate, the last wave being its final boss group.
		/// </summary>
		JArray Waves(JObject level)
		{
			List<JObject> mobs = meta.Rows("mob_group").Where(m => (int)m["gi"] == (int)level["nmgi"]).ToList();
			List<JObject> bosses = meta.Rows("boss_group").Where(m => (int)m["gi"] == (int)level["fbgi"]).ToList();
			JArray waves = new JArray();
			int count = Math.Max(1, (int)level["mbc"]);
			for (int w = 0; w < count; w++)
			{
				bool last = w == count - 1 && bosses.Count > 0;
				List<JObject> group = last ? bosses : mobs;
				JArray units = new JArray();
				int size = last ? bosses.Count : Math.Max(1, 1 + random.Next(Math.Max(1, (int)level["mbbl"])));
				for (int i = 0; i < size && group.Count > 0; i++)
				{
					JObject mob = last ? bosses[i] : Pick(group);
					JObject loot = meta.Rows("master_loot_list").FirstOrDefault(l => (int)l["li"] == (int)level["loi"] && random.Next(100) < (last ? (int)l["bc"] : (int)l["mc"]));
					units.Add(new JObject
					{
						["unit_id"] = mob["mob_id"],
						["level"] = mob["rl"],
						["exp"] = 0,
						["skill_level"] = 1,
						["gi"] = mob["gi"],
						["gmi"] = mob["_id"],
						["hp_mul"] = 1,
						["attack_mul"] = 1,
						["def_mul"] = 1,
						["recovery_mul"] = 1,
						["level_mod"] = "",
						["reward_item"] = loot == null ? null : Reward(loot)
					});
				}
				waves.Add(new JObject { ["mobUnits"] = units });
			}
			return waves;
		}

		JObject Pick(List<JObject> group)
		{
			int roll = random.Next(Math.Max(1, group.Sum(m => (int)m["rate"])));
			foreach (JObject mob in group)
			{
				roll -= (int)mob["rate"];
				if (roll < 0)
					return mob;
			}
			return group[0];
		}

		// ------------------------------------------------------------------ talents

		JObject Talents(PlayerRecord p)
		{
			long now = Wire.Now();
			if (p.talent_points < 0)
			{
				p.talent_points = Settings.TalentPointMax;
				p.talent_time = now;
			}
			int gained = (int)((now - p.talent_time) / Settings.TalentPointSeconds);
			if (p.talent_points >= Settings.TalentPointMax)
				p.talent_time = now;
			else if (gained > 0)
			{
				p.talent_points = Math.Min(Settings.TalentPointMax, p.talent_points + gained);
				p.talent_time += gained * Settings.TalentPointSeconds;
			}
			JObject levels = new JObject();
			foreach (JObject talent in meta.Rows("player_talent_main"))
				levels[(string)talent["_id"]] = p.talents.GetValueOrDefault((string)talent["_id"]);
			int missing = Settings.TalentPointMax - p.talent_points;
			int next = missing > 0 ? Settings.TalentPointSeconds - (int)(now - p.talent_time) : 0;
			return new JObject
			{
				["max_talent_point"] = Settings.TalentPointMax,
				["current_talent_level"] = levels,
				["next_recover_sec"] = next,
				["need_recover_sec"] = missing > 0 ? next + (missing - 1) * Settings.TalentPointSeconds : 0,
				["current_talent_point"] = p.talent_points
			};
		}

		JObject TalentUpgrade(Call call)
		{
			PlayerRecord p = call.Needed;
			Talents(p);
			string id = call.Long("talent_id").ToString();
			JObject talent = meta.Row("player_talent_main", call.Long("talent_id")) ?? throw new GameError("UNKNOW_ERROR", "no such talent");
			int level = p.talents.GetValueOrDefault(id);
			if (level >= (int)talent["ml"])
				throw new GameError("UNKNOW_ERROR", "talent at max level");
			foreach (string n in new[] { "1", "2" })
			{
				if ((int)talent["p" + n + "id"] > 0 && p.talents.GetValueOrDefault((string)talent["p" + n + "id"]) < (int)talent["p" + n + "l"])
					throw new GameError("UNKNOW_ERROR", "talent prerequisite missing");
			}
			JArray costs = meta.Row("player_talent_point_cost", call.Long("talent_id"))?["tpc"] as JArray;
			int cost = costs != null && level < costs.Count ? (int)costs[level] : 1;
			if (p.talent_points < cost)
				throw new GameError("UNKNOW_ERROR", "not enough research points");
			if (p.talent_points >= Settings.TalentPointMax)
				p.talent_time = Wire.Now();
			p.talent_points -= cost;
			p.talents[id] = level + 1;
			return Talents(p);
		}

		// ------------------------------------------------------------------ push token

		string BindDevice(HttpListenerContext context)
		{
			// The account server's push registration: the values are in the query string; the
			// reply is plain JSON, as ServerType.GalnovoLive replies are read as text.
			string token = context.Request.QueryString["device_token"];
			string access = context.Request.QueryString["token"] ?? "";
			lock (gate)
			{
				string file = Path.Combine(Settings.DataDir, "push_tokens.json");
				JObject tokens = File.Exists(file) ? JObject.Parse(File.ReadAllText(file)) : new JObject();
				tokens[access] = new JObject { ["device_token"] = token, ["platform_type"] = context.Request.QueryString["platform_type"], ["time"] = Wire.Now() };
				File.WriteAllText(file, tokens.ToString());
			}
			Program.Send(context.Response, Encoding.UTF8.GetBytes(new JObject { ["status"] = "ok", ["device_token"] = token }.ToString(Formatting.None)), "application/json");
			return "bind_device";
		}
	}
}
