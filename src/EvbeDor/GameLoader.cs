/*
 * Runs the start of a session for the scene that configured it (its IGameLoader): loads the meta
 * tables and the saved player, asks the game server for its time, logs in and connects, and
 * reports each stage through CurrentProgress. A failed call ends in LoadingFailed, or in ShowPopup
 * for the two codes that lead to a migration. A save that cannot be read is restored from S3
 * first; a device or social migration restores the other save and then loads again.
 */
using System;
using System.Collections.Generic;
using JsonFx.Json;

namespace EvbeDor
{
	public enum GameLoadingStatus
	{
		Initializing,
		Login,
		Connect,
		Fetched_User_Data,
		Migration_Data_Corrupted,
		Gamestate_Not_Loaded
	}

	public interface IGameState
	{
		Player GetPlayer();
	}

	public interface IGameLoader
	{
		void CurrentProgress(GameLoadingStatus status);
		void LoadingFailed(GameLoadingStatus lastStatus, StatusCode error_code);
		IGameState GetGamePlayerHandler();
		string GetClientAppKey();
		string GetGameServerClientId();
		string GetLogType();
		string GetGameServerBaseUrl();
		Type GetGameMetaManager();
		void StartGame();
		void SaveSocialDetails();
		void ShowPopup(StatusCode code);
	}

	public class GameLoader
	{
		/// <summary>
		/// The social account last asked for by MapSocial; the migration calls send it again.
		/// </summary>
		public class SocialRequestData
		{
			public string name;
			public string social_id;
			public TYPE_SOCIAL social_type;
		}

		static GameLoader s_instance;

		IGameLoader m_gameLoader;
		MetaManager m_metaManager;
		GameLoadingStatus m_status;
		bool m_migrating;

		public static GameLoader Instance
		{
			get
			{
				if (s_instance == null)
				{
					s_instance = new GameLoader();
				}
				return s_instance;
			}
		}

		public IGameLoader M_gameLoader { get { return m_gameLoader; } }
		public MetaManager MetaDataManager { get { return m_metaManager; } }
		public GameStateManager GameStateManager { get { return Service.Get<GameStateManager>(); } }
		public SocialRequestData CurrentSocialRequestData { get; private set; }

		public void Configure(IGameLoader gameLoader)
		{
			m_gameLoader = gameLoader;
			EvbeDorDomain.ClientAppKey = gameLoader.GetClientAppKey();
			EvbeDorDomain.GameServerBaseUrl = gameLoader.GetGameServerBaseUrl();
			EvbeDorConstants.GameServerClientId = gameLoader.GetGameServerClientId();
			EvbeDorConstants.LogType = gameLoader.GetLogType();
			if (m_metaManager == null || m_metaManager.GetType() != gameLoader.GetGameMetaManager())
			{
				m_metaManager = (MetaManager)Activator.CreateInstance(gameLoader.GetGameMetaManager());
				m_metaManager.LoadFromDisk();
			}
		}

		/// <summary>
		/// Hands the reports to another IGameLoader without loading again.
		/// </summary>
		public void SwitchGameLoader(IGameLoader gameLoader)
		{
			m_gameLoader = gameLoader;
		}

		public void LoadGame()
		{
			m_status = GameLoadingStatus.Initializing;
			// The player is read from its save once; later loads keep the one in memory.
			if (GameStateManager.GamePlayer == null && !LoadPlayer())
			{
				// An unreadable save is replaced by the copy on S3 when the player has one.
				if (!string.IsNullOrEmpty(EvbeDorUtilities.getPlayerKey()))
				{
					if (EvbeDorUtilities.IsNetworkNotAvailable())
					{
						RestoreGameStateRequestCompleted(false);
					}
					else
					{
						GameStateManager.RestoreGameStateFromS3();
					}
					return;
				}
				EvbeDorUtilities.RemoveFile(LocalPath.GameStatePath, EvbeDorUtilities.GameStateFileName());
				GameStateManager.IsCorrupt = false;
				LoadPlayer();
			}
			StartSession();
		}

		/// <summary>
		/// Links a social account to the player; with notifyLoader a success is also reported to
		/// the IGameLoader through SaveSocialDetails.
		/// </summary>
		public void MapSocial(string name, string social_id, TYPE_SOCIAL social_type, bool notifyLoader = false)
		{
			CurrentSocialRequestData = new SocialRequestData { name = name, social_id = social_id, social_type = social_type };
			Service.Get<ServerService>().MapSocial(name, social_id, social_type, 0, delegate(object[] data)
			{
				HttpResponse response = data[0] as HttpResponse;
				if (!Succeeded(response))
				{
					return;
				}
				GameStateManager.GamePlayer.processServerResponse(response.GetDecodedResponse());
				if (notifyLoader)
				{
					m_gameLoader.SaveSocialDetails();
				}
			});
		}

		/// <summary>
		/// Takes this device for the player on the server, then loads the player's save from S3.
		/// </summary>
		public void MigrateDevice()
		{
			m_status = GameLoadingStatus.Connect;
			Service.Get<ServerService>().MigrateDevice(0, OnMigrated);
		}

		/// <summary>
		/// Switches to the player bound to the social account asked for last, then loads that
		/// player's save from S3.
		/// </summary>
		public void MigrateSocial()
		{
			m_status = GameLoadingStatus.Connect;
			SocialRequestData social = CurrentSocialRequestData;
			Service.Get<ServerService>().MigrateSocial(social.name, social.social_id, social.social_type, 0, OnMigrated);
		}

		/// <summary>
		/// Called when a restore of the save from S3 has ended: the restored save is loaded and the
		/// session goes on, or the IGameLoader hears that no usable save was loaded.
		/// </summary>
		public void RestoreGameStateRequestCompleted(bool success)
		{
			m_status = GameLoadingStatus.Initializing;
			if (success && LoadPlayer())
			{
				m_migrating = false;
				StartSession();
			}
			else
			{
				m_gameLoader.CurrentProgress((success && m_migrating) ? GameLoadingStatus.Migration_Data_Corrupted : GameLoadingStatus.Gamestate_Not_Loaded);
			}
		}

		/// <summary>
		/// Reports the loaded player and starts the server calls: time, then login, then connect.
		/// </summary>
		void StartSession()
		{
			m_gameLoader.CurrentProgress(GameLoadingStatus.Initializing);
			if (null == Service.Get<ServerService>().GetTime(0, OnTime))
			{
				m_gameLoader.LoadingFailed(m_status, StatusCode.UNKNOWN);
			}
		}

		bool LoadPlayer()
		{
			try
			{
				Player player = m_gameLoader.GetGamePlayerHandler().GetPlayer();
				// a new player gets the (empty) battleData that GamePlayer(info) always builds for a saved one
				if (player is GamePlayer newPlayer && newPlayer.battleData == null)
				{
					newPlayer.battleData = new BattleData((Dictionary<string, object>)null);
				}
				GameStateManager.GamePlayer = player;
				return true;
			}
			catch (SystemException e)
			{
				D.Warn("Game state not loaded: " + e.Message);
				GameStateManager.IsCorrupt = true;
				return false;
			}
		}

		void OnMigrated(params object[] data)
		{
			HttpResponse response = data[0] as HttpResponse;
			if (Succeeded(response))
			{
				ApplyLogin(JsonReader.Deserialize<LoginResponse>(response.GetDecodedResponse()));
				m_migrating = true;
				GameStateManager.RestoreGameStateFromS3();
			}
		}

		void OnTime(params object[] data)
		{
			HttpResponse response = data[0] as HttpResponse;
			if (!Succeeded(response))
			{
				return;
			}
			long time = Convert.ToInt64(JsonReader.Deserialize<Dictionary<string, object>>(response.ResponseData)["time"]);
			GameStateManager.GamePlayer.server_time = time;
			m_status = GameLoadingStatus.Login;
			Service.Get<ServerService>().Login(0, time, OnLogin);
		}

		void OnLogin(params object[] data)
		{
			HttpResponse response = data[0] as HttpResponse;
			if (!Succeeded(response))
			{
				return;
			}
			ApplyLogin(JsonReader.Deserialize<LoginResponse>(response.GetDecodedResponse()));
			m_gameLoader.CurrentProgress(GameLoadingStatus.Login);
			m_status = GameLoadingStatus.Connect;
			Service.Get<ServerService>().Connect(0, OnConnect);
		}

		void OnConnect(params object[] data)
		{
			HttpResponse response = data[0] as HttpResponse;
			if (!Succeeded(response))
			{
				return;
			}
			EvbeDorUtilities.setConfigData(response.GetConfigData());
			m_gameLoader.CurrentProgress(GameLoadingStatus.Connect);
			m_status = GameLoadingStatus.Fetched_User_Data;
			m_gameLoader.CurrentProgress(GameLoadingStatus.Fetched_User_Data);
		}

		/// <summary>
		/// Keeps the keys and tokens of a login reply and gives the player its account.
		/// </summary>
		void ApplyLogin(LoginResponse login)
		{
			EvbeDorUtilities.setPlayerKey(login.player_key);
			UtilityBinding.storePlayerToken(login.player_key, login.player_token);
			UtilityBinding.storeSessionToken(login.player_key, login.session_token);
			PlayerStatus.SessionId = login.session_token;
			PlayerStatus.SessionInvalid = false;
			GameStateManager.m_GB_DEFAULT.server_identifier = login.server_identifier;
			Player player = GameStateManager.GamePlayer;
			player.processServerResponse(login);
			player.server_identifier = login.server_identifier;
			player.previous_online_time = player.last_online_time;
			player.last_online_time = login.last_login;
		}

		/// <summary>
		/// Reports a failed call to the IGameLoader: the two migration codes through ShowPopup,
		/// any other through LoadingFailed.
		/// </summary>
		bool Succeeded(HttpResponse response)
		{
			if (response != null && response.IsSuccess())
			{
				return true;
			}
			StatusCode code = (response != null) ? response.Status : StatusCode.UNKNOWN;
			if (code == StatusCode.PLAYING_FROM_OTHER_DEVICE || code == StatusCode.SOCIAL_ALREADY_BOUND)
			{
				m_gameLoader.ShowPopup(code);
			}
			else
			{
				m_gameLoader.LoadingFailed(m_status, code);
			}
			return false;
		}
	}
}
