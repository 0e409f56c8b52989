/*
 * The jobs the game runs by itself (jobs 2, 39-44): the player-key polling that logs in and the session on
 * resume, the save to the local file and to S3, analytics files and their upload, notifications, ads, error
 * popups, scene changes and the content download; each through the game's own classes against the engine
 * stand-in and the game server stand-in (in this process), then the rules and error paths they rest on.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using EvbeDor;
using EvbeDor.Analytics;
using UnityEngine;
using Xunit;

public class ServiceJobsTests
{
	// a fresh engine and device: a new data folder (PlayerPrefs, the device id), the services made again
	static void Fresh()
	{
		ServerUp();
		EngineHost.Reset();
		EngineHost.assetsFile = Path.Combine(GameRun.Root, "data", "assets.txt");
		Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "servicejobs-" + Guid.NewGuid().ToString("N"), "data");
		Directory.CreateDirectory(Application.persistentDataPath);
		Forget();
	}

	// what the game keeps for the process (paths under the data folder, the config, the error flag, the log hooks
	// of a LogService gone with its run, the account server's address read before the server stand-in started);
	// the next run or test makes them again for its own data folder
	static void Forget()
	{
		D.Log = (message, debug) => Debug.Log(message);
		D.Warn = (message, debug) => Debug.LogWarning(message);
		D.Error = (message, debug) => Debug.LogError(message);
		D.Exception = Debug.LogException;
		foreach (FieldInfo f in typeof(LocalPath).GetFields(BindingFlags.NonPublic | BindingFlags.Static))
		{
			f.SetValue(null, null);
		}
		typeof(EvbeDorUtilities).GetField("config_data", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
		foreach (string url in new[] { "s_urlGalnovoLiveProduction", "s_urlGalnovoLiveDevelopment" })
		{
			typeof(EvbeDorDomain).GetField(url, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, BH6Constants.GAME_SERVER_URL);
		}
		typeof(GameUtility).GetField("isErrorShowing", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
	}

	// a device with no player key: the services start as StartScene starts them and the player-key polling runs
	// until BasicGameLoader has logged in and connected
	static void LogIn()
	{
		Fresh();
		BH6Service.Init();
		bool connected = false;
		Action done = () => connected = true;
		BasicGameLoader.OnConnectSuccess += done;
		try
		{
			BH6Service.requestPlayerKey();
			RunUntil(() => connected);
		}
		finally
		{
			BasicGameLoader.OnConnectSuccess -= done;
		}
		Assert.False(string.IsNullOrEmpty(EvbeDorUtilities.getPlayerKey()));
	}

	// the game server stand-in, in this process: GameRun starts it with its first run
	static void ServerUp()
	{
		if (Environment.GetEnvironmentVariable("GAME_SERVER_DATA") == null)
		{
			GameRun.Play(0);
		}
	}

	static void RunUntil(Func<bool> done, int maxFrames = 3000)
	{
		for (int f = 0; f < maxFrames && !done(); f++)
		{
			EngineHost.Frame();
			System.Threading.Thread.Sleep(1);
		}
		Assert.True(done(), "not reached in " + maxFrames + " frames");
	}

	// jobs 39 and 43 as the host runs them: a player at the title goes to the background (its save is uploaded to
	// the S3 stand-in with the day's copy) and comes back (a session is opened on the game server stand-in)
	[Fact]
	public void Run_PauseUploadsTheSaveAndResumeOpensASession()
	{
		ServerUp();
		Forget();
		GameRun.NewPlayer();
		string run = GameRun.PlayAgain(260, "150:Service:OnApplicationPause:true", "200:Service:OnApplicationPause:false");
		Assert.DoesNotMatch("PUT /game-state/(.*\\n)*.*frame 150", run);
		Assert.Matches("frame 150: OnApplicationPause\\(true\\) to Service\n(.*\n)*.* PUT /game-state/(.*\n)*.*frame 200", run);
		Assert.Matches("frame 200: OnApplicationPause\\(false\\) to Service\n(.*\n)*.* POST /base/player/session/.* session Success", run);
		string token = UtilityBinding.getPlayerToken(EvbeDorUtilities.getPlayerKey());
		string saved = Environment.GetEnvironmentVariable("GAME_S3_URL") + "/game-state/saves/" + token + "/" + token;
		using (System.Net.Http.HttpClient http = new System.Net.Http.HttpClient())
		{
			Assert.True(http.GetAsync(saved).Result.IsSuccessStatusCode, run);
			Assert.True(http.GetAsync(saved + "_" + DateTime.UtcNow.ToString("yyyyMMdd")).Result.IsSuccessStatusCode);
		}
	}

	// jobs 40, 41, 42 and 44 as the host runs them: the title's login row is in the day's analytics file and its ad
	// requests carry the player's keywords (age 15); Play goes through TransitionScene to the quest hub, whose HUD
	// schedules the come-back reminders (energy is full: no energy notification)
	[Fact]
	public void Run_TitleTracksAndAsksForAdsThenHubSchedulesReminders()
	{
		ServerUp();
		Forget();
		string title = GameRun.NewPlayer();
		string key = EvbeDorUtilities.getPlayerKey();
		string day = AnalyticsFileManager.getStringForDate();
		Assert.Contains("\"" + key + "\"", File.ReadAllText(Path.Combine(GameRun.DataDir, "Analytics", day, day + "#login#" + key + ".csv")));
		Assert.Matches("MoPub: interstitial MOPUB_PREGAME_INTERSTITIAL_\\w+ asked for with keywords DAS_rp_hlev:\\d+,DAS_rp_age:5,DAS_rp_mon:0,", title);

		string hub = GameRun.PlayAgain(350, GameRun.ToHub);
		Assert.Contains("[Host] scene QuestScene", hub);
		Assert.Equal("TransitionScene", Service.Get<SceneService>().LastScene);
		foreach (string k in new[] { "ONEDAY_NOTIFY_KEY", "SEVEN_DAY_NOTIFY_KEY", "MONTH_NOTIFY_KEY" })
		{
			Assert.Contains("ELAN: notification " + PlayerPrefs.GetInt(k) + " scheduled", hub);
		}
		Assert.DoesNotContain("ELAN: notification " + PlayerPrefs.GetInt("ENERGY_NOTIFY_KEY") + " ", hub);
	}

	// job 2 as the host runs it: a returning player past the gacha tutorial lacks the battle music the level meta
	// names: StartScene offers the download, its button fetches the LZMA files from the dlc_base_url the server
	// named (the S3 stand-in), unpacks them into the DLC folder, records their versions and goes on to the title
	[Fact]
	public void Run_StartDownloadsMissingContentFromTheDlcUrl()
	{
		ServerUp();
		Forget();
		GameRun.NewPlayer((p) =>
		{
			p.tutorialStep = (int)TutorialService.TUTORIALSTEP.SQUADSETUP;
			p.hasCompletedGachaTutorial = true;
		});
		Assert.True(GameUtility.HasMissingResource());

		string run = GameRun.PlayAgain(300, "150:General_Popup(Clone)/Button1");
		Assert.Contains("GET /dlc/sounds/a/BGM_NORMAL_BATTLE -> 200", run);
		Assert.True(File.Exists(LocalPath.DLCPath + "sounds/a/BGM_NORMAL_BATTLE"));
		Assert.False(GameUtility.HasMissingResource());
		Assert.Contains("Label: \"BUTTON_PLAY\"", GameRun.Scene);
	}

	// job 2: a download that fails (the file gone from the server) is cancelled by a tap on the splash's cancel
	// button: the game goes on without it, to the quest hub
	[Fact]
	public void Run_AFailingDownloadIsCancelledFromTheSplash()
	{
		ServerUp();
		Forget();
		GameRun.NewPlayer((p) => p.hasCompletedGachaTutorial = true);
		string served = Path.Combine(Environment.GetEnvironmentVariable("GAME_SERVER_DATA"), "s3", "dlc", "sounds", "a", "BGM_NORMAL_BATTLE");
		File.Move(served, served + ".away");
		try
		{
			string run = GameRun.PlayAgain(500, "150:General_Popup(Clone)/Button1", "250:BH6SplashPolling(Clone)/Cancel");
			Assert.Contains("GET /dlc/sounds/a/BGM_NORMAL_BATTLE -> 404", run);
			Assert.Contains("[Host] scene QuestScene", run);
			Assert.True(GameUtility.HasMissingResource());
		}
		finally
		{
			File.Move(served + ".away", served);
		}
	}

	// jobs 43 and 39: a device with no player key polls until BasicGameLoader has logged in, with the S3
	// credentials from the game server; a save lost on the device is then restored from its copy on S3, the lost
	// one kept as the backup
	[Fact]
	public void PlayerKeyPolling_LogsInAndALostSaveIsRestoredFromS3()
	{
		LogIn();
		GameStateManager state = GameUtility.GetGameStateManager();
		string file = LocalPath.GameStatePath + "gameState";
		RunUntil(() => File.Exists(file) && new FileInfo(file).Length > 0);
		bool? posted = null;
		GameStateManager.OnGameStatePostedToS3 heard = (ok) => posted = ok;
		GameStateManager.OnStatePosted += heard;
		try
		{
			state.PostGameStateOnS3();
			RunUntil(() => posted != null);
		}
		finally
		{
			GameStateManager.OnStatePosted -= heard;
		}
		Assert.True(posted);

		File.WriteAllText(file, "lost");
		Assert.ThrowsAny<SystemException>(() => new GamePlayerHandler().GetPlayer());
		state.RestoreGameStateFromS3();
		Assert.Equal("lost", File.ReadAllText(file + ".bk"));
		Assert.True(new GamePlayerHandler().GetPlayer().hashValid());
	}

	// job 39: a returning player's damaged save while the S3 store is out of reach: the failed restore is reported to
	// the title, which offers its retry popup instead of waiting for ever
	[Fact]
	public void Run_DamagedSaveWithS3OutOfReachOffersTheRestoreAgain()
	{
		ServerUp();
		Forget();
		GameRun.NewPlayer();
		foreach (string save in Directory.GetFiles(Path.Combine(GameRun.DataDir, "State"), "gameState*").Where((f) => Path.GetExtension(f) == ""))
		{
			File.WriteAllText(save, "lost");
		}
		string s3 = Environment.GetEnvironmentVariable("GAME_S3_URL");
		try
		{
			Environment.SetEnvironmentVariable("GAME_S3_URL", "http://127.0.0.1:" + FreePort());
			GameRun.PlayAgain(300);
		}
		finally
		{
			Environment.SetEnvironmentVariable("GAME_S3_URL", s3);
		}
		Assert.Contains("MIGRATION_DATA_CORRUPTED_MESSAGE", GameRun.Scene);
	}

	// job 39: the dirty player is written to the local file and read back as it was; a save whose hash is not the
	// player's on this device, a changed file, or a missing file of a known player are refused
	[Fact]
	public void SaveFile_ReadBackAsSavedAndRefusedWhenForeignOrCorrupt()
	{
		Fresh();
		BH6Service.Init();
		GameLoader.Instance.Configure(Service.Get<BasicGameLoader>());
		EvbeDorUtilities.setPlayerKey("saver");
		GamePlayer player = new GamePlayer();
		player.game_user_id = "saver";
		player.name = "Saver";
		player.level = 7;
		Assert.True(player.hashValid());
		Service.Get<GameStateManager>().GamePlayer = player;
		string file = LocalPath.GameStatePath + "gameState";
		RunUntil(() => File.Exists(file) && new FileInfo(file).Length > 0);

		GamePlayer back = (GamePlayer)new GamePlayerHandler().GetPlayer();
		Assert.Equal("Saver", back.name);
		Assert.Equal(7, back.level);
		Assert.True(back.hashValid());

		EvbeDorUtilities.setPlayerKey("someone else");
		Assert.False(new GamePlayerHandler().GetPlayer().hashValid());

		File.WriteAllText(file, "not a save");
		Assert.Throws<SystemException>(() => new GamePlayerHandler().GetPlayer());
		File.Delete(file);
		Assert.Throws<SystemException>(() => new GamePlayerHandler().GetPlayer());
	}

	// job 39: a fetch for a device migration finds no copy of the player on S3 while the local save is marked
	// corrupt: as a restore does, the corrupt save is deleted before the fetch reports success
	[Fact]
	public void SaveFetch_NoCopyOnS3DeletesTheCorruptSave()
	{
		LogIn();
		GameStateManager state = GameUtility.GetGameStateManager();
		string file = LocalPath.GameStatePath + "gameState";
		RunUntil(() => File.Exists(file) && new FileInfo(file).Length > 0);
		File.WriteAllText(file, "lost");
		state.IsCorrupt = true;
		bool? fetched = null;
		state.FetchGameStateOnS3((data) => fetched = (bool)data[0]);
		RunUntil(() => fetched != null);
		Assert.True(fetched);
		Assert.False(state.IsCorrupt);
		Assert.NotEqual("lost", File.Exists(file) ? File.ReadAllText(file) : null);
	}

	// job 43 (meta tables): a table written with ToDict, as the game saves it, and read back keeps each entry's raw
	// data as the server sent it, however often it is saved and loaded
	[Fact]
	public void MetaTable_RawDataKeptThroughSaveAndLoad()
	{
		Dictionary<string, object> entry = new Dictionary<string, object> { { "_id", 1 }, { "_nm", "CLASS_1_0" } };
		MetaTable<MClassType> table = new MetaTable<MClassType>(new Dictionary<string, object> { { "data", new Dictionary<string, object> { { "1", entry } } }, { "key", "k" } });
		string raw = table.data["1"]._raw_data;
		for (int i = 0; i < 2; i++)
		{
			table = new MetaTable<MClassType>(JsonFx.Json.JsonReader.Deserialize<Dictionary<string, object>>(JsonFx.Json.JsonWriter.Serialize(table.ToDict())));
		}
		Assert.Equal(raw, table.data["1"]._raw_data);
	}

	// job 12 (an interrupted event battle): the event's start data written with ToDict, as BattleData saves it, reads back with its waves
	[Fact]
	public void EventStartData_WavesKeptThroughSaveAndLoad()
	{
		MEventStartData data = new MEventStartData();
		data.FromDict(new DictionaryExtended(new Dictionary<string, object> { { "event_mission_id", 1 }, { "battle_data", new object[] { new Dictionary<string, object>(), new Dictionary<string, object>() } } }));
		MEventStartData back = new MEventStartData();
		back.FromDict(new DictionaryExtended(JsonFx.Json.JsonReader.Deserialize<Dictionary<string, object>>(JsonFx.Json.JsonWriter.Serialize(data.ToDict()))));
		Assert.Equal(2, back.battle_data?.Count);
	}

	// job 40: the login row lands in the day's file; the files of a finished day go to the S3 stand-in and are
	// deleted; failed uploads are retried after a growing delay, up to 16 failures, then no more
	[Fact]
	public void Analytics_FinishedDayUploadedThenFailuresBackOffAndStop()
	{
		// the uploader's back-off lives for the process: an earlier test's failures must not delay this one
		foreach (var (name, value) in new (string, object)[] { ("_delay", 10f), ("_failCount", 0), ("_timer", 0f), ("_gettingCredentials", false), ("_credentials", null) })
		{
			typeof(AnalyticsFileManager).GetField(name, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, value);
		}
		LogIn();
		string key = EvbeDorUtilities.getPlayerKey();
		string today = LocalPath.AnalyticsPath + AnalyticsFileManager.getStringForDate();
		string login = Path.Combine(today, AnalyticsFileManager.getStringForDate() + "#login#" + key + ".csv");
		Assert.Contains("\"" + key + "\"", File.ReadAllText(login));

		// the day is over: its file is uploaded and deleted, about 20 s in: on the pass that starts 10 s in, each day's
		// folder waited for 5 s (today's, listed first here; 15 s where the finished day is listed first)
		string done = LocalPath.AnalyticsPath + "2000-01-01";
		Directory.Move(today, done);
		Directory.CreateDirectory(today);
		string uploaded = Path.Combine(done, Path.GetFileName(login));
		RunUntil(() => !File.Exists(uploaded), 2000);
		Assert.InRange(Time.time, 14f, 21f);
		using (System.Net.Http.HttpClient http = new System.Net.Http.HttpClient())
		{
			string url = Environment.GetEnvironmentVariable("GAME_S3_URL") + "/game-cms/analytics/" + Uri.EscapeDataString(Path.GetFileName(login));
			Assert.Contains(key, http.GetStringAsync(url).Result);
		}

		// S3 out of reach: each failure waits longer before the next try; after 16 the uploads stop
		Directory.Delete(done, true);
		Directory.Delete(today, true);
		string failing = LocalPath.AnalyticsPath + "2000-01-02";
		Directory.CreateDirectory(failing);
		File.WriteAllText(Path.Combine(failing, "2000-01-02#login#" + key + ".csv"), "\"row\"");
		List<float> failures = new List<float>();
		AmazonS3Binding.OnPostFileOnS3 heard = (path, ok) => { if (!ok) failures.Add(Time.time); };
		string s3 = Environment.GetEnvironmentVariable("GAME_S3_URL");
		float step = EngineHost.frameStep;
		AmazonS3Binding.OnFilePosted += heard;
		try
		{
			Environment.SetEnvironmentVariable("GAME_S3_URL", "http://127.0.0.1:" + FreePort());
			EngineHost.frameStep = 1f;
			RunUntil(() => failures.Count >= 16, 8000);
			EngineHost.RunFrames(2000);
		}
		finally
		{
			AmazonS3Binding.OnFilePosted -= heard;
			EngineHost.frameStep = step;
			Environment.SetEnvironmentVariable("GAME_S3_URL", s3);
		}
		Assert.Equal(16, failures.Count);
		float[] gaps = failures.Skip(1).Select((t, i) => t - failures[i]).ToArray();
		Assert.True(gaps.Last() > gaps.First() + 20, string.Join(", ", gaps));
		Assert.All(gaps, (g) => Assert.InRange(g, 5f, 600f + 5f + 2f));
	}

	// job 41: with a player whose energy is not full, the energy-full time and the 1, 7 and 30 day reminders go to
	// the notification stand-in under the ids kept in PlayerPrefs; none when the player turned notifications off;
	// a device token from the push plug-in is registered with the account server stand-in
	[Fact]
	public void Notifications_ScheduledForEnergyAndComeBackAndDeviceTokenRegistered()
	{
		Fresh();
		BH6Service.Init();
		GameLoader.Instance.Configure(Service.Get<BasicGameLoader>());
		GamePlayer player = new GamePlayer();
		Service.Get<GameStateManager>().GamePlayer = player;
		EngineHost.Frame();
		Assert.True(player.DeductEnergy(3));
		int missing = player.GetMaxEnergy() - player.GetEnergy();

		string log = Logged(() => Service.Get<BH6NotificationService>().ReschedAllLocalNotifications());
		DateTime now = DateTime.Now;
		string[] keys = { "ENERGY_NOTIFY_KEY", "ONEDAY_NOTIFY_KEY", "SEVEN_DAY_NOTIFY_KEY", "MONTH_NOTIFY_KEY" };
		double[] due = { (missing - 1) * player.GetEnergyFillTime() + player.GetEnergyFillTime() - (EvbeDorUtilities.GetCurrentTime() - player.GetEnergyLastSaveTime()), 86400, 7 * 86400, 30 * 86400 };
		for (int i = 0; i < keys.Length; i++)
		{
			System.Text.RegularExpressions.Match m = System.Text.RegularExpressions.Regex.Match(log, "ELAN: notification " + PlayerPrefs.GetInt(keys[i]) + " scheduled for (\\d{4}-\\d\\d-\\d\\d \\d\\d:\\d\\d:\\d\\d)");
			Assert.True(m.Success, keys[i] + " not scheduled:\n" + log);
			Assert.InRange((DateTime.Parse(m.Groups[1].Value) - now).TotalSeconds, due[i] - 5, due[i] + 5);
		}

		player.pushNotificationEnabled = false;
		Assert.DoesNotContain("ELAN", Logged(() => Service.Get<BH6NotificationService>().ReschedAllLocalNotifications()));

		string tokens = Path.Combine(Environment.GetEnvironmentVariable("GAME_SERVER_DATA"), "push_tokens.json");
		string token = "device-" + Guid.NewGuid().ToString("N");
		Assert.True(EngineHost.Send("ADUtilServiceManager", "OnRemoteRegistrationDidSucceed", token));
		RunUntil(() => File.Exists(tokens) && File.ReadAllText(tokens).Contains(token));
	}

	// job 42: the ad requests carry the keywords made from the highest level, the age band and the payer flag
	[Theory]
	[InlineData(20, true, "DAS_rp_hlev:12,DAS_rp_age:7,DAS_rp_mon:1,DAS_rp_dev:")]
	[InlineData(16, false, "DAS_rp_hlev:12,DAS_rp_age:6,DAS_rp_mon:0,DAS_rp_dev:")]
	[InlineData(-1, false, "DAS_rp_hlev:12,DAS_rp_age:0,DAS_rp_mon:0,DAS_rp_dev:")]
	public void Ads_RequestsCarryLevelAgeAndPayerKeywords(int age, bool payer, string keywords)
	{
		Fresh();
		string log = Logged(() =>
		{
			CyteraBridge.setMoPubKeywords(3, 12, age, payer);
			CyteraBridge.loadPreGameInterstitial();
		});
		Assert.Matches("MoPub: interstitial MOPUB_PREGAME_INTERSTITIAL_\\w+ asked for with keywords " + keywords, log);
	}

	// what the engine logs while the action runs
	static string Logged(Action action)
	{
		TextWriter console = Console.Out;
		StringWriter log = new StringWriter();
		Console.SetOut(log);
		try
		{
			action();
		}
		finally
		{
			Console.SetOut(console);
		}
		return log.ToString();
	}

	// job 2: an asset is missing when its file is not on the device or the server names a newer version than the
	// one recorded; the entry names the versioned sub-path to fetch and the folder to save to; the recorded
	// versions are written to the version file and read back on the next run
	[Fact]
	public void ResourceService_ListsMissingOrOutdatedAssetsAndKeepsItsVersionMap()
	{
		Fresh();
		BH6Service.Init();
		MGlobal atlas = new MGlobal();
		atlas.FromDict(new DictionaryExtended(new Dictionary<string, object> { { "_id", 1 }, { "_assets", new Dictionary<string, object> { { "g", new Dictionary<string, object> { { "k", "atlas" }, { "a", "3" } } } } } }));
		List<MBaseObject> package = new List<MBaseObject> { atlas };
		ResourceService resources = Service.Get<ResourceService>();

		Dictionary<string, object> entry = Assert.Single(resources.GetMissingResources(package));
		Assert.Equal("global_assets/a/atlas.3", entry["DLC_SUB_PATH"]);
		Assert.Equal(LocalPath.DLCPath + "global_assets/a/", entry["DLC_SAVE_PATH"]);
		Assert.Equal("atlas", entry["DLC_FILE_NAME"]);

		Directory.CreateDirectory(LocalPath.DLCPath + "global_assets/a/");
		File.WriteAllText(LocalPath.DLCPath + "global_assets/a/atlas", "art");
		resources.SaveAssetVersionLocally("atlas", 2);
		Assert.Single(resources.GetMissingResources(package));
		resources.SaveAssetVersionLocally("atlas", 3);
		Assert.Empty(resources.GetMissingResources(package));

		EngineHost.RunFrames(40);
		EngineHost.Reset();
		BH6Service.Init();
		Assert.Equal(3, Service.Get<ResourceService>().GetLocalAssetVersion("atlas"));
		Assert.Empty(Service.Get<ResourceService>().GetMissingResources(package));
	}

	// job 2 (localized text): the server's connect names its dlc_base_url; a text file of a newer version there is
	// fetched by TextDownloader from the S3 stand-in, unpacked where Text reads it, its version recorded and its
	// texts served
	[Fact]
	public void LocalizedText_NewerFileFetchedFromTheServersDlcUrl()
	{
		LogIn();
		ConfigData config = EvbeDorUtilities.getConfigData();
		Assert.StartsWith(Environment.GetEnvironmentVariable("GAME_S3_URL"), config.dlc_base_url);
		string sheet = "KEY,EN\nDOWNLOADED_KEY,Downloaded text\n";
		MemoryStream packed = new MemoryStream();
		using (System.IO.Compression.GZipStream gzip = new System.IO.Compression.GZipStream(packed, System.IO.Compression.CompressionLevel.Optimal, true))
		{
			byte[] bytes = System.Text.Encoding.UTF8.GetBytes(sheet);
			gzip.Write(bytes, 0, bytes.Length);
		}
		using (System.Net.Http.HttpClient http = new System.Net.Http.HttpClient())
		{
			Assert.True(http.PutAsync(config.dlc_base_url + "lang/localized.csv.1.zip", new System.Net.Http.ByteArrayContent(packed.ToArray())).Result.IsSuccessStatusCode);
		}

		EvbeDor.Task fetch = EvbeDor.Task.Create(new TextDownloader().CheckAndDownloadLocalization(config.dlc_base_url, "lang/localized.csv.1.zip"));
		RunUntil(() => !fetch.Running);
		Assert.Equal(sheet, File.ReadAllText(LocalPath.DLCPath + "localized.csv"));
		Assert.Equal(1, Service.Get<ResourceService>().GetLocalAssetVersion("localized.csv"));
		Assert.Equal("Downloaded text", Text.Get("DOWNLOADED_KEY"));
	}

	// job 2 (localized text): the texts on disk reloaded before any language was chosen (no table cached yet)
	[Fact]
	public void LocalizedText_ReloadedFromDiskBeforeAnyLanguageIsChosen()
	{
		Fresh();
		BH6Service.Init();
		Directory.CreateDirectory(LocalPath.DLCPath);
		File.WriteAllText(LocalPath.DLCPath + "localized.csv", "KEY,EN\nRELOADED_KEY,Reloaded text\n");
		typeof(Text).GetField("s_LanguageDict", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
		Text.ReloadLocalizedTextFromDisk();
		Assert.Equal("Reloaded text", Text.Get("RELOADED_KEY"));
	}

	// job 44: a scene change goes through TransitionScene behind the fade and closes the open popups; a change
	// asked for while a scene is loading is dropped
	[Fact]
	public void SceneChange_RoutedThroughTransitionAndDroppedWhileLoading()
	{
		Fresh();
		BH6Service.Init();
		GameLoader.Instance.Configure(Service.Get<BasicGameLoader>());
		Service.Get<GameStateManager>().GamePlayer = new GamePlayer();
		SceneService scenes = Service.Get<SceneService>();
		PopupService popups = Service.Get<PopupService>();
		popups.ShowGeneralPopup("title", "message", ErrorType.OtherErrors, "OK");
		Assert.True(popups.HasPopup());
		List<string> loaded = new List<string>();
		GalnovoAction heard = (data) => loaded.Add(scenes.CurrentScene + (popups.HasPopup() ? " with a popup" : ""));
		SceneService.OnPostSceneLoaded += heard;
		try
		{
			scenes.EnterQuestScene();
			RunUntil(() => scenes.CurrentScene == scenes.TransitionScene);
			Assert.True(GameStatus.LoadingScene);
			scenes.EnterPuzzleScene();
			RunUntil(() => loaded.Count == 2 && !GameStatus.LoadingScene);
			EngineHost.RunFrames(60);
		}
		finally
		{
			SceneService.OnPostSceneLoaded -= heard;
		}
		Assert.Equal(2, loaded.Count);
		Assert.Equal("TransitionScene", loaded[0]);
		Assert.StartsWith("QuestScene", loaded[1]);
		Assert.Equal("QuestScene", Application.loadedLevelName);
		Assert.Equal("TransitionScene", scenes.LastScene);
	}

	// a popup already destroyed when CloseTopestPopup pops it still gives its layer back: the next popup is drawn
	// and takes input on the same layer
	[Fact]
	public void PopupDestroyedBeforeItIsPopped_GivesItsLayerBack()
	{
		Fresh();
		PopupService popups = Service.Get<PopupService>();
		popups.ShowBaymaxPopup("title", "message", "OK", null, HUDHandler.HUDTabs.QuestTab);
		int mask = popups.GetTopestPopup().GetComponent<Camera>().cullingMask;
		UnityEngine.Object.Destroy(popups.GetTopestPopup());
		EngineHost.RunFrames(1);
		popups.CloseTopestPopup();
		popups.ShowBaymaxPopup("title", "message", "OK", null, HUDHandler.HUDTabs.QuestTab);
		Assert.Equal(mask, popups.GetTopestPopup().GetComponent<Camera>().cullingMask);
		popups.CloseTopestPopup();
	}

	// job 43: an error status is shown as the game's popup, the connection or the maintenance one; while it shows,
	// another error adds none; its button closes it and the next error shows again
	[Fact]
	public void ErrorStatus_ShownAsOnePopupAtATime()
	{
		Fresh();
		BH6Service.Init();
		Assert.True(GameUtility.HandleErrorMessage(StatusCode.UNKNOWN));
		Assert.Equal(Text.Get("ERRORMSG_CONNECTIONTITLE_01").ToUpper(), Assert.Single(Popups()));
		Assert.True(GameUtility.HandleErrorMessage(StatusCode.MAINTANCE_MODE));
		Assert.False(GameUtility.HandleErrorMessage(StatusCode.NOT_ENOUGH_GEMS));
		Assert.Single(Popups());

		Host.GameHost.Find("General_Popup(Clone)/Button1").SendMessage("OnClick");
		EngineHost.RunFrames(5);
		Assert.Empty(Popups());
		Assert.True(GameUtility.HandleErrorMessage(StatusCode.MAINTANCE_MODE));
		Assert.Equal(Text.Get("SERVER_ERROR_TITLE").ToUpper(), Assert.Single(Popups()));
		Host.GameHost.Find("General_Popup(Clone)/Button1").SendMessage("OnClick");
	}

	// job 43: a status that shows no popup leaves the next connection error shown
	[Fact]
	public void ErrorStatus_AfterAnUnhandledStatusTheNextErrorIsShown()
	{
		Fresh();
		BH6Service.Init();
		Assert.False(GameUtility.HandleErrorMessage(StatusCode.NOT_ENOUGH_GEMS));
		Assert.Empty(Popups());
		Assert.True(GameUtility.HandleErrorMessage(StatusCode.UNKNOWN));
		Assert.Equal(Text.Get("ERRORMSG_CONNECTIONTITLE_01").ToUpper(), Assert.Single(Popups()));
		Host.GameHost.Find("General_Popup(Clone)/Button1").SendMessage("OnClick");
	}

	// job 43: once the stored config names a live version above the app's, the next reply raises the forced-update
	// popup, once
	[Fact]
	public void ForcedUpdate_PopupWhenTheLiveVersionIsNewer()
	{
		Fresh();
		BH6Service.Init();
		GameLoader.Instance.Configure(Service.Get<BasicGameLoader>());
		EvbeDorUtilities.setConfigData(new ConfigData { live_version = "99.0" });
		using (HttpListener server = Answering("YOUR_SECURITY_SALT", 200, null))
		{
			for (int i = 0; i < 2; i++)
			{
				HttpResponse reply = null;
				Service.Get<ServerService>().Session(0, (data) => reply = (HttpResponse)data[0]);
				RunUntil(() => reply != null);
			}
		}
		Assert.True(BH6Service.IsForceUpdateShown());
		Assert.Equal(Text.Get("NEW_UPDATE_TITLE").ToUpper(), Assert.Single(Popups()));
	}

	// the titles of the general popups on screen
	static List<string> Popups()
	{
		return UnityEngine.Object.FindObjectsOfType(typeof(GeneralPopupHandler)).Cast<GeneralPopupHandler>().Select((p) => Host.GameHost.Find(p.gameObject.name + "/Title")?.GetComponent<UILabel>().text).ToList();
	}

	// job 43: a reply is taken only when its GB_CHECKSUM is the body's with the game's salt; a reply signed with
	// another salt is refused as UNKNOWN; a failed reply's HTTP_CODE header names its status
	[Theory]
	[InlineData("YOUR_SECURITY_SALT", 200, null, StatusCode.SUCCESS)]
	[InlineData("another salt", 200, null, StatusCode.UNKNOWN)]
	[InlineData("YOUR_SECURITY_SALT", 503, "2", StatusCode.MAINTANCE_MODE)]
	public void ServerReply_TakenOnlyWithTheRightChecksum(string salt, int httpStatus, string httpCode, StatusCode expected)
	{
		Fresh();
		BH6Service.Init();
		GameLoader.Instance.Configure(Service.Get<BasicGameLoader>());
		using (HttpListener server = Answering(salt, httpStatus, httpCode))
		{
			HttpResponse reply = null;
			Assert.NotNull(Service.Get<ServerService>().Session(0, (data) => reply = (HttpResponse)data[0]));
			RunUntil(() => reply != null);
			Assert.Equal(expected, reply.Status);
		}
	}

	// a query string's pairs: a value keeps its own '=', a flag without one has an empty value, a repeated key takes
	// the last value, an empty string has no pairs
	[Theory]
	[InlineData("a=1&b=x==", "a:1,b:x==")]
	[InlineData("flag&a=1&a=2", "a:2,flag:")]
	[InlineData("", "")]
	public void QueryString_ReadIntoItsPairs(string query, string expected)
	{
		Assert.Equal(expected, string.Join(",", Utilities.GetDictionaryFromQueryString(query).OrderBy((p) => p.Key, StringComparer.Ordinal).Select((p) => p.Key + ":" + p.Value)));
	}

	// a tiny server on a free port that answers every call with a success envelope signed with the salt
	static HttpListener Answering(string salt, int httpStatus, string httpCode)
	{
		int port = FreePort();
		HttpListener l = new HttpListener();
		l.Prefixes.Add("http://127.0.0.1:" + port + "/");
		l.Start();
		EvbeDorDomain.GameServerBaseUrl = "http://127.0.0.1:" + port + "/";
		System.Threading.Tasks.Task.Run(() =>
		{
			while (l.IsListening)
			{
				HttpListenerContext c;
				try
				{
					c = l.GetContext();
				}
				catch (Exception)
				{
					return;
				}
				byte[] body = GameServer.Wire.Zlib("{\"status_data\":{\"status_no\":\"Success\",\"status_message\":\"\",\"time\":1},\"call_data\":\"\"}");
				c.Response.StatusCode = httpStatus;
				c.Response.Headers["GB_CHECKSUM"] = GameServer.Wire.Checksum(body, salt);
				if (httpCode != null)
				{
					c.Response.Headers["HTTP_CODE"] = httpCode;
				}
				c.Response.OutputStream.Write(body, 0, body.Length);
				c.Response.Close();
			}
		});
		return l;
	}

	static int FreePort()
	{
		TcpListener l = new TcpListener(IPAddress.Loopback, 0);
		l.Start();
		int port = ((IPEndPoint)l.LocalEndpoint).Port;
		l.Stop();
		return port;
	}
}
