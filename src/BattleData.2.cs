/*
 * Holds the state and results of one battle, either a normal quest level or a server-driven event,
 * and saves and restores it through FromDict and ToDict. A quest battle picks its waves from level
 * metadata: normal waves draw mobs at random by weighted rate, and the last wave holds the level's
 * boss group. An event battle copies its waves from the event start data instead. When a quest
 * battle ends, BattleCompleted grades stars, adds level rewards, updates zone progress and then
 * calls TallyRewards. An event battle posts its result to the server, and EndEventResponse
 * rebuilds the gains from the reply before the same TallyRewards step. TallyRewards applies
 * everything to the player and sends the analytics.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Gamebase;
using EvbeDor.Analytics;
using EvbeDor;


/// <summary>
/// GetFileName gives the base class the name "battle_configs". FromDict and ToDict define which
/// fields survive a save and restore.
/// </summary>
public class BattleData	: StateObject
{
	/// <summary>
	/// Values start at 1 and rise by one in declaration order. MLevelStats.Star2Type and Star3Type
	/// integers are cast straight to this enum, so inserting or reordering members changes which
	/// objective a stored number selects.
	/// </summary>
	public enum STAR_OBJECTIVE
	{
		BURST_RED_GEMS = 1,
		BURST_BLUE_GEMS,
		BURST_GREEN_GEMS,
		BURST_YELLOW_GEMS,
		BURST_PURPLE_GEMS,
		BURST_HEAL_GEMS,
		BURST_RED_BLUE_GREEN_GEMS,
		BURST_PURPLE_YELLOW_GEMS,
		KILL_BOSS_WITHIN_MOVES,
		BURST_COMBO,
		WIN_WITHIN_MOVES,
		FORM_LINE_GEMS,
		FORM_BLASTER_GEMS,
		FORM_HYPER_GEMS,
		KILL_BOSS_WITH_ONLY_RED_UNITS,
		KILL_BOSS_WITH_ONLY_BLUE_UNITS,
		KILL_BOSS_WITH_ONLY_GREEN_UNITS,
		KILL_BOSS_WITH_ONLY_PURPLE_UNITS,
		KILL_BOSS_WITH_ONLY_YELLOW_UNITS,
		KILL_BOSS_WITH_X_OR_LESS_STAR_UNITS,
		KILL_BOSS_WITH_X_OR_LESS_UNITS,
		KILL_BOSS_WITHOUT_RED_UNITS,
		KILL_BOSS_WITHOUT_BLUE_UNITS,
		KILL_BOSS_WITHOUT_GREEN_UNITS,
		KILL_BOSS_WITHOUT_YELLOW_UNITS,
		KILL_BOSS_WITHOUT_PURPLE_UNITS,
		TOTAL_MORE_THAN_X_DAMAGE,
		TOTAL_MORE_THAN_X_HEALING,
		BURST_POWER_GEMS,
		WIN_WITH_X_OR_MORE_HP_LEFT,
		USE_ANY_SKILL_X_AMOUNT_OF_TIMES,
		KILL_BOSS_WITH_A_SKILL,
		DO_NOT_USE_UNIT_SKILLS
	};

	/// <summary>
	/// Stays null until FromDict finds a "waves" array or one of the Create*Waves methods runs. It
	/// is read through waveList.
	/// </summary>
	private List<WaveData> waves = null;
	/// <summary>
	/// The quest constructor sets this to 0. The event constructor leaves it at its default, which
	/// is also 0.
	/// </summary>
	public Int32 curr_wave;
	public UInt32 qid;

	// Stats
	public SecureInt combos_achieved = 0;
	public SecureInt turns_taken = 0;
	/// <summary>
	/// The constructors create these lists empty. FromDict replaces them only when their key is
	/// present. The reward code in EndEventResponse and BattleCompleted adds to them directly, so
	/// they must exist before a battle ends.
	/// </summary>
	public List<Unit> units_gained = null;
	public List<MEvolutionMaterial> materials_gained = null;
	public List<MUnit> unitcard_obtained = null;
	public SecureInt exp_gained = 0;
	public SecureInt unit_exp_gained = 0;
	public SecureUInt coins_gained = 0;
	public SecureInt diamonds_gained = 0;
	public Boolean victory;
	public StarGrading star_grade;

	public MEventStartData event_data = null;
	/// <summary>
	/// Filled from the level's loot items in CreateBattleWaves, or restored from "lootTable" in
	/// FromDict.
	/// </summary>
	public List<MMasterLoot> lootTable {get;set;}
	public Int32 prevPlayerEXP;
	public Int32 prevPlayerLevel;
	public Int32 prevSocialPoints;
	/// <summary>
	/// One entry per slot of the selected formation, taken before unit exp is granted. An empty
	/// slot records 0.
	/// </summary>
	public List<Int32> prevUnitEXP;
	public bool playerLevelUp;
	/// <summary>
	/// social_points and hero_power add up over every reward source in a battle. ToDict does not
	/// write them.
	/// </summary>
	public Int32 social_points;
	public Int32 hero_power;
	public int stars;
	/// <summary>
	/// Meta unit IDs that the player did not own before TallyRewards added them. The list is
	/// rebuilt on each TallyRewards call.
	/// </summary>
	public List<uint> show_units = null;
	public int stage_clear_diamond;
	/// <summary>
	/// These are only stored here and round-tripped through FromDict and ToDict.
	/// </summary>
	public int hp_wave_start;
	public int hp_max;
	public SocialPlayer ally = null;
	public int heroID;

	/// <summary>
	/// Wraps a raw dictionary so the DictionaryExtended constructor does the restore.
	/// </summary>
	public BattleData(Dictionary<string, object> dictionary) : this(new DictionaryExtended(dictionary))
	{
	}


	/// <summary>
	/// Restores a saved battle by reading every stored field through FromDict after the base
	/// constructor runs.
	/// </summary>
	public BattleData(DictionaryExtended info) : base(info)
	{
		this.FromDict(info);
	}

	/// <summary>
	/// Starts a new quest battle for level qId and builds its waves from that level's metadata.
	/// </summary>
	public BattleData(UInt32 qId)
	{
		// qid must be set before GetLevelStats runs. The first lookup is cached in _ref, so a
		// later change to qid would not be seen.
		this.qid = qId;
		curr_wave = 0;
		star_grade = new StarGrading(GetLevelStats());
		materials_gained = new List<MEvolutionMaterial>();
		unitcard_obtained = new List<MUnit>();
		units_gained = new List<Unit>();
		// The ally and hero come from the QuestStatus selections as they stand when the battle is
		// created.
		ally = QuestStatus.m_currentaID;
		heroID = Convert.ToInt32((uint)QuestStatus.m_currenthID);
		hp_wave_start = 0;
		hp_max = 0;
		CreateBattleWaves();
	}

	/// <summary>
	/// Starts an event battle. Its level stats are found through the event's location_id, and its
	/// waves are copied from the event's battle_data.
	/// </summary>
	public BattleData(MEventStartData data,UInt32 _location_id = 0)
	{
		event_data = data;
		// Writes the event location into QuestStatus as the current location before the level
		// stats are looked up through qid.
		QuestStatus.m_currentlID = (SecureUInt)(uint)data.location_id;
		this.qid = (UInt32) data.location_id;
		star_grade = new StarGrading(GetLevelStats());
		materials_gained = new List<MEvolutionMaterial>();
		unitcard_obtained = new List<MUnit>();
		units_gained = new List<Unit>();
		heroID = Convert.ToInt32((uint)QuestStatus.m_currenthID);
		ally = QuestStatus.m_currentaID;
		hp_wave_start = 0;
		hp_max = 0;
		CreateEventBattleWaves((UInt32)data.location_id);
	}

	/// <summary>
	/// Each list is replaced only when its key holds an array. If the key is missing, the field
	/// keeps its earlier value, which can be null.
	/// </summary>
	public override void FromDict(DictionaryExtended info)
	{
		base.FromDict(info);

		// sWaves is reused as a scratch variable for every array key read below.
		object[] sWaves = info.Get<object[]>("waves");
		if (sWaves != null)
		{
			waves = new List<WaveData>();

			foreach (object wData in sWaves)
			{
				// Entries that are not dictionaries reach WaveData as null, because of the "as"
				// cast.
				waves.Add(new WaveData(wData as Dictionary<string, object>));
			}
		}

		curr_wave = info.Get<Int32>("curr_wave");
		// Read as object and converted, so any numeric type that was stored is accepted.
		qid = Convert.ToUInt32(info.Get<object>("qid"));
		combos_achieved = info.Get<Int32>("combos_achieved");
		turns_taken = info.Get<Int32>("turns_taken");
		exp_gained = info.Get<Int32>("exp_gained");
		coins_gained = Convert.ToUInt32(info.Get<object>("coins_gained"));
		diamonds_gained = info.Get<Int32>("diamonds_gained");
		ally = new SocialPlayer(info.Get<object>("ally") as Dictionary<string,object>);
		heroID = info.Get<int>("heroID");
		sWaves = info.Get<object[]>("units_gained");
		if (sWaves != null)
		{
			units_gained = new List<Unit>();
			foreach (object unit_data in sWaves)
			{
				Unit unit = new Unit();
				unit.FromDict(new DictionaryExtended(unit_data as Dictionary<string, object>));
				units_gained.Add(unit);
			}
		}

		sWaves = info.Get<object[]>("materials_gained");
		if (sWaves != null)
		{
			materials_gained = new List<MEvolutionMaterial>();
			foreach (object mat_data in sWaves)
			{
				MEvolutionMaterial mat = new MEvolutionMaterial();
				mat.FromDict(new DictionaryExtended(mat_data as Dictionary<string, object>));
				materials_gained.Add(mat);
			}
		}

		sWaves = info.Get<object[]>("unitcard_obtained");
		if (sWaves != null)
		{
			unitcard_obtained = new List<MUnit>();
			foreach (object munit_data in sWaves)
			{
				MUnit munit = new MUnit();
				munit.FromDict(new DictionaryExtended(munit_data as Dictionary<string,object>));
				unitcard_obtained.Add(munit);
			}
		}

		victory = info.Get<Boolean>("victory");

		// Only event battles write "event_data", so quest saves leave event_data untouched.
		var eventData = info.Get<Dictionary<string, object>>("event_data");
		
		if (eventData != null)
		{
			event_data = new MEventStartData();
			event_data.FromDict(new DictionaryExtended(eventData));
		}

		sWaves = info.Get<object[]>("lootTable");
		if (sWaves != null)
		{
			lootTable = new List<MMasterLoot>();
			foreach (object mat_data in sWaves)
			{
				MMasterLoot mat = new MMasterLoot();
				mat.FromDict(new DictionaryExtended(mat_data as Dictionary<string, object>));
				lootTable.Add(mat);
			}
		}

		hp_wave_start = info.Get<Int32>("hp_wave_start");
		hp_max = info.Get<Int32>("hp_max");
	}

	/// <summary>
	/// Writes the same keys that FromDict reads. Null lists and a null ally or event_data are left
	/// out, so a restore keeps those fields as they were. unit_exp_gained, stars, social_points and
	/// hero_power are not written.
	/// </summary>
	public override Dictionary<string, object> ToDict()
	{
		var dict = base.ToDict();

		if (waves != null)
		{
			var lstWaves = new List<Dictionary<string, object>>();
			foreach (var wData in waves)
			{
				lstWaves.Add(wData.ToDict());
			}
			dict.Add("waves", lstWaves);
		}
		dict.Add("curr_wave", this.curr_wave);
		dict.Add("qid", this.qid);
		dict.Add("combos_achieved", (int)this.combos_achieved);
		dict.Add("turns_taken", (int)this.turns_taken);
		dict.Add("exp_gained", (int)this.exp_gained);
		dict.Add("coins_gained", (uint)this.coins_gained);
		dict.Add("diamonds_gained", (int)this.diamonds_gained);
		if(ally != null)dict.Add("ally",ally.ToDict());
		dict.Add("heroID", heroID);
		// A new list is made before each array, because the one before it is already stored in
		// dict.
		var lstUnitsData = new List<Dictionary<string,object>>();
		if (units_gained != null)
		{
			foreach (var unit in units_gained)
			{
				lstUnitsData.Add(unit.ToDict());
			}
			dict.Add("units_gained",lstUnitsData);
		}
		lstUnitsData = new List<Dictionary<string, object>>();
		
		if (materials_gained != null)
		{
			foreach (var mat in materials_gained)
			{
				// Null material entries are left out of the saved array.
				if(mat != null)
					lstUnitsData.Add(mat.ToDict());
			}
			dict.Add("materials_gained", lstUnitsData);
		}
		lstUnitsData = new List<Dictionary<string, object>>();
		if (unitcard_obtained != null)
		{
			foreach(var munit in unitcard_obtained)
			{
				lstUnitsData.Add(munit.ToDict());
			}
			dict.Add("unitcard_obtained",lstUnitsData);
		}
		dict.Add("victory",victory);
		if (event_data != null)
		{
			dict.Add("event_data",event_data.ToDict());
		}

		lstUnitsData = new List<Dictionary<string, object>>();
		if (lootTable != null)
		{
			foreach (var k in lootTable)
			{
				lstUnitsData.Add(k.ToDict());
			}
			dict.Add("lootTable", lstUnitsData);
		}
		dict.Add("hp_wave_start", hp_wave_start);
		dict.Add("hp_max", hp_max);

		return dict;
	}

	public List<WaveData> waveList
	{
		get
		{
			return waves;
		}
	}

	/// <summary>
	/// Looks up and caches the level_stats entry for qid in the inherited _ref. Calls after the
	/// first return the cached object, even if qid has changed.
	/// </summary>
	public MLevelStats GetLevelStats()
	{
		if (_ref == null)
		{
			_ref = GameLoader.Instance.MetaDataManager.GetMetaObject(qid,"level_stats");
		}
		return (MLevelStats) _ref;
	}

	/// <summary>
	/// Does the same lookup for any level id without caching.
	/// </summary>
	public static MLevelStats GetLevelStats(UInt32 _qid)
	{
		return (MLevelStats)GameLoader.Instance.MetaDataManager.GetMetaObject(_qid,"level_stats");
	}

	/// <summary>
	/// Follows the level's loi value into the "level_rewards" table. It returns null when the level
	/// stats are missing.
	/// </summary>
	public MLevelReward GetLevelReward(UInt32 _qid)
	{
		MLevelStats levelStats = GetLevelStats(_qid);
		if(levelStats !=null)
			return (MLevelReward)GameLoader.Instance.MetaDataManager.GetMetaObject(levelStats.loi, "level_rewards");
		else
			return null;
	}
	
	public MLevelReward GetLevelReward()
	{
		MLevelStats levelStats = GetLevelStats();
		if(levelStats !=null)
			return (MLevelReward)GameLoader.Instance.MetaDataManager.GetMetaObject(levelStats.loi, "level_rewards");
		else
			return null;
	}
	
	/// <summary>
	/// Uses id directly as the "level_rewards" key, with no level stats step.
	/// </summary>
	public MLevelReward GetLevelRewardByLoot(UInt32 id)
	{
		return (MLevelReward)GameLoader.Instance.MetaDataManager.GetMetaObject(id, "level_rewards");
	}
	
	public override String GetFileName()
	{
		return "battle_configs";
	}

	/// <summary>
	/// Records the outcome, then runs the server end-of-event flow.
	/// </summary>
	public void EventCompleted(Boolean bWin, GameObject _hud)
	{
		victory = bWin;
		EventCompleted();
	}

	/// <summary>
	/// Grades stars and sends the event result to the server. The reply arrives in
	/// EndEventResponse. Retry popups call this method again, which grades the stars again and
	/// posts again.
	/// </summary>
	private void EventCompleted()
	{
		stars = 0;
		MLevelStats mobData = GetLevelStats();

		// InitData must run before STAR_TWO or STAR_THREE are read. A win scores 1 star plus one
		// for each objective met, and a loss scores 0. For example, a win with only the second
		// objective met gives 2.
		star_grade.InitData((STAR_OBJECTIVE)mobData.Star2Type, mobData.Star2Value,
		                    (STAR_OBJECTIVE)mobData.Star3Type, mobData.Star3Value);
		if (victory)
		{
			stars = 1;
			if (star_grade.STAR_TWO)
				++stars;		// 2 star
			if (star_grade.STAR_THREE)
				++stars;		// 3 star
		}

		GamePlayer player = GameUtility.GetGamePlayer();
		Dictionary<string, object> DictpostData = new Dictionary<string, object>();
		DictpostData.Add("event_mission_id", player.event_mission_id);
		DictpostData.Add("event_type", player.event_type);
		// current_wave is sent as the number of wave entries in the event start data.
		DictpostData.Add("current_wave", QuestStatus.m_event_startdata.battle_data.Count);
		DictpostData.Add("stars", stars);
		
		// The polling popup shown here is hidden at the start of EndEventResponse.
		Service.Get<ServerService>().EventEnd(DictpostData,0, EndEventResponse);
		Service.Get<PopupService>().ShowPolling();
	}

	/// <summary>
	/// On success, throws away the local gains and rebuilds them from the server reply in this
	/// order: level_rewards, then zone_rewards, then reward_list. It then adds exp from the local
	/// level stats and applies everything through TallyRewards. On failure, it either lets
	/// HandleErrorMessage deal with it or offers a retry.
	/// </summary>
	private void EndEventResponse(params object[] param)
	{
		Service.Get<PopupService>().HidePolling();
		HttpResponse response = param[0] as HttpResponse;
		if (response.IsSuccess())
		{
			GameUtility.GetGamePlayer().event_mission_id = 0;
			D.Log("End events success");
			string json = response.GetDecodedResponse();
			D.Log("Get End Events Json is "+json);
			MEventEndData eventResult = JsonFx.Json.JsonReader.Deserialize<MEventEndData>(json);
			// The lists and the coin and diamond counts are reset so that only the server's
			// rewards are applied. social_points and hero_power are not reset here, so they add
			// onto whatever they already held.
			if(units_gained!=null)
				units_gained.Clear();
			if(materials_gained != null)
				materials_gained.Clear();
			coins_gained = 0;
			diamonds_gained = 0;
			GamePlayer player = GameUtility.GetGamePlayer();
			// RewardObtained runs only when the server reports at least one star.
			if(eventResult.stars > 0)
				player.RewardObtained();

			MLevelStats LevelStats = GetLevelStats();

			if(eventResult.level_rewards !=null)
			{
				coins_gained += (uint)eventResult.level_rewards.GetGold();
				diamonds_gained += (int)eventResult.level_rewards.GetDiamonds();
					social_points += eventResult.level_rewards.social_points;
					hero_power += eventResult.level_rewards.hero_power;

					if(eventResult.level_rewards.GetUnits()!=null)
					{	
						foreach(string unitId in eventResult.level_rewards.GetUnits())
						{
							uint uId = 0;
							// IDs that fail to parse as uint are skipped quietly.
							if(uint.TryParse(unitId,out uId))
							{
								units_gained.Add(new Unit(uId));
							}
						}
					}
					
					if(eventResult.level_rewards.GetEvoMaterials()!=null)
					{
						foreach(string evoId in eventResult.level_rewards.GetEvoMaterials())
						{
							uint uId = 0;
							if(uint.TryParse(evoId,out uId))
							{
								// Material IDs that GetMaterial cannot find are skipped.
								MEvolutionMaterial mat = MEvolutionMaterial.GetMaterial(uId);
								if(mat!=null)
									materials_gained.Add(mat);
							}
						}
					}
			}
				if(eventResult.zone_rewards !=null)
				{
					coins_gained += (uint)eventResult.zone_rewards.GetGold();
					diamonds_gained += (int)eventResult.zone_rewards.GetDiamonds();
					social_points += eventResult.zone_rewards.social_points;
					hero_power += eventResult.zone_rewards.hero_power;

					if(eventResult.zone_rewards.GetUnits()!=null)
					{	
						foreach(string unitId in eventResult.zone_rewards.GetUnits())
						{
							uint uId = 0;
							if(uint.TryParse(unitId,out uId))
							{
								units_gained.Add(new Unit(uId));
							}
						}
					}
					
					if(eventResult.zone_rewards.GetEvoMaterials()!=null)
					{
						foreach(string evoId in eventResult.zone_rewards.GetEvoMaterials())
						{
							uint uId = 0;
							if(uint.TryParse(evoId,out uId))
							{
								MEvolutionMaterial mat = MEvolutionMaterial.GetMaterial(uId);
								if(mat!=null)
									materials_gained.Add(mat);
							}
						}
					}
				}

				// Loot table
				
				if(eventResult.reward_list!=null)
				{
						D.Log("Reward list --------------------- " + eventResult.reward_list.Count);

					foreach(RewardItem lootItem in eventResult.reward_list)
					{
						D.Log("Reward item: " + lootItem.RewardType + " " + lootItem.Reward);

						// Gold adds Reward, while materials and units use rw as the ID. Other
						// reward types are ignored.
						switch(lootItem.RewardType)
						{
						case MMasterLoot.LootItemType.LootItemGold:
							//Add random gold rewards
							coins_gained += lootItem.Reward;
							break;
						case MMasterLoot.LootItemType.LootItemEvoMaterial:
							//Add random evolution materials rewards
							MEvolutionMaterial mat = MEvolutionMaterial.GetMaterial(lootItem.rw);
							if(mat!=null)
							materials_gained.Add(mat);
							break;
						case MMasterLoot.LootItemType.LootItemUnitChance:
							Unit unit = new Unit(lootItem.rw);
							units_gained.Add(unit);
							break;
						}
					}
				}
			// Exp comes from the local level stats, not from the server reply.
			exp_gained = exp_gained + LevelStats.exp;
			unit_exp_gained = unit_exp_gained + LevelStats.UnitXPGain;
			
				// TallyRewards runs before ClearData, so it still sees the player state from
				// before the clear.
				TallyRewards();
			player.ClearData();
			if(victory)
			{
					if(victory)
					{
						// The post-battle screen is shown only if a PuzzleMain exists in the
						// scene.
						var puzzleHud = UnityEngine.Object.FindObjectOfType(typeof(PuzzleMain)) as PuzzleMain;
						if(puzzleHud)
						{
							puzzleHud.ShowPostBattle();
						}
					}
			}
		}
		else
		{
			// A true result means the error was already handled, so nothing else happens.
			if(GameUtility.HandleErrorMessage(response.Status))
			{
				return;
			}
			else
			{
				// Both branches offer a retry that closes the popup and calls EventCompleted
				// again.
				if(EvbeDorUtilities.IsNetworkNotAvailable())
				{
					OnShowNetworkError();
				}
				else
				{
					//failure
					string error = response.GetDecodedResponse();
					D.Log(error);
					Service.Get<PopupService>().ShowErrorPopup("Error", "Unable to resume mission, retrieving events", ErrorType.OtherErrors, Text.Get("BUTTON_RETRY"), delegate(object[] action) {
						Service.Get<PopupService>().CloseTopestPopup(false);
						EventCompleted();
					}, true, false);
				}
			}
		}
	}
	
	/// <summary>
	/// Shows a network error with a retry that closes the popup and posts the event result again.
	/// </summary>
	private void OnShowNetworkError()
	{
		Service.Get<PopupService>().ShowErrorPopup("Error", "Network error", ErrorType.OtherErrors, Text.Get("BUTTON_RETRY"), delegate(object[] action) {
			Service.Get<PopupService>().CloseTopestPopup(false);
			EventCompleted();
		}, true, false);
	}

	/// <summary>
	/// A loss grants nothing. It only records each formation slot's exp, with 0 for empty slots,
	/// for the results screen.
	/// </summary>
	public void BattleDefeated()
	{
		victory = false;
		prevUnitEXP = new List<int>();
		var units = GameUtility.GetGamePlayer().GetSelectedFormation();
		if(units != null)
		{
			prevUnitEXP = new List<Int32>();
			foreach(var unit_child in units)
			{
				if(unit_child != null)
				{
					prevUnitEXP.Add(unit_child.exp);
				}
				else
				{
					prevUnitEXP.Add(0);
				}
			}
		}
	}

	/// <summary>
	/// Used when combo and turn counts are not available. Both are recorded as 0.
	/// </summary>
	public void BattleCompleted()
	{
		BattleCompleted(0, 0);
	}

	/// <summary>
	/// Records the stats and posts the game state. No stars, rewards or unlocks are applied.
	/// </summary>
	public void TutorialBattleCompleted(int combosAchieved, int turnsTaken)
	{
		victory = true;
		combos_achieved = combosAchieved;
		turns_taken = turnsTaken;
		
		// Post GameState
		GameUtility.GetGameStateManager().PostGameStateOnS3();
	}

	/// <summary>
	/// Handles a quest win. It grades stars, adds the stage-clear diamonds and full rewards, moves
	/// zone progress forward, unlocks the next level and then applies all gains through
	/// TallyRewards.
	/// </summary>
	public void BattleCompleted(int combosAchieved, int turnsTaken)
	{
		victory = true;
		AnalyticsManager.firstSwapTracked = false;
		
		// tutorial special case
		if(GameUtility.GetGamePlayer().tutorialStep == 0)
		{
			// special case: mark part of tutorial complete
			AnalyticsManager.trackFirstTimeUserQuestExperience(17, "node_0_complete");
			return;
		}
		else if(!Service.Get<TutorialService>().TutorialComplete)
		{
			MLevelStats stats = GetLevelStats();
			// Only node IDs 1 to 5 send an analytics event while the tutorial is incomplete.
			switch(stats.NodeId)
			{
			case 1:
				AnalyticsManager.trackFirstTimeUserQuestExperience(23, "level_1_victory"); 
				break; 
			case 2:
				AnalyticsManager.trackFirstTimeUserQuestExperience(31, "level_2_victory");
				break; 
			case 3:
				AnalyticsManager.trackFirstTimeUserQuestExperience(39, "level_3_victory");
				break; 
			case 4:
				AnalyticsManager.trackFirstTimeUserQuestExperience(49, "level_4_victory");
				break; 
			case 5:
				AnalyticsManager.trackFirstTimeUserQuestExperience(59, "level_5_victory");
				break;
			}
		}
			
		combos_achieved = combosAchieved;
		turns_taken = turnsTaken;

		MLevelStats mobData = GetLevelStats();

		star_grade.InitData((STAR_OBJECTIVE)mobData.Star2Type, mobData.Star2Value, 
		                    (STAR_OBJECTIVE)mobData.Star3Type, mobData.Star3Value);
		// A win always scores at least 1 star. Each objective met adds one more.
		stars = 1;
		if (star_grade.STAR_TWO)
			++stars;		// 2 star
		if (star_grade.STAR_THREE)
			++stars;		// 3 star
		
		MLevelStats	LevelStats = GetLevelStats();
		QuestService questSvc = Service.Get<QuestService>();
		// The result of RewardObtained decides, together with the star objectives, whether the
		// full rewards are granted.
		bool isNewLevel = GameUtility.GetGamePlayer().RewardObtained();

		// grant all rewards
		if (!questSvc.CheckLevelCompleted(qid))
		{
			// The stage-clear diamonds are given only when CheckLevelCompleted still reports this
			// level as not completed.
			diamonds_gained = diamonds_gained + LevelStats.Diamond;
			stage_clear_diamond = LevelStats.Diamond;
		}
		
		// The full rewards need a new level and both star objectives met. For example, a 3-star
		// first clear gets the units, materials and currencies, while a 2-star clear gets none of
		// them.
		if (isNewLevel && star_grade.STAR_TWO && star_grade.STAR_THREE && isNewLevel)
		{
			Dictionary<uint, int> units = LevelStats.GetRewardUnits();
			foreach (KeyValuePair<uint, int> kv in units)
			{
				var unit = (MUnit)GameLoader.Instance.MetaDataManager.GetMetaObject(kv.Key, "unit_stats");
				// kv.Value is how many copies of the unit are added.
				for (int i = 0; i < kv.Value; ++i)
                {
					units_gained.Add(new Unit(unit.ID));
				}
			}
			
			Dictionary<uint, int> mats = LevelStats.GetEvoMatReward();
			foreach (KeyValuePair<uint, int> kv in mats)
			{
				var mat = (MEvolutionMaterial)GameLoader.Instance.MetaDataManager.GetMetaObject(kv.Key, "evo_material_list");
                for (int i = 0; i < kv.Value; ++i)
                {
					// The same material object is added kv.Value times. TallyRewards then adds
					// each entry as a count of 1.
					materials_gained.Add(mat);
				}
			}
			
			social_points += LevelStats.RewardSocialPoints;
			hero_power += LevelStats.RewardHeroPower;
			coins_gained += (uint)LevelStats.RewardCoins;
			diamonds_gained += (int)LevelStats.RewardDiamonds;
		}

		exp_gained = exp_gained + LevelStats.exp;
		unit_exp_gained = unit_exp_gained + LevelStats.UnitXPGain;

		// set parent zone *before* unlocking new level! (if we go into new zone it will be different)
		var completedLevelId = LevelStats.UnlockLocationId;
		
		// look up info about the level next unlocked
		var nextLevelInfo = ((MLevelStats)GameLoader.Instance.MetaDataManager.GetMetaObject(completedLevelId, "level_stats"));

		// A different parent zone means a new zone has been reached. If the player has no entry
		// for that zone yet, one is created before it is updated.
		if (nextLevelInfo.ParentZoneId != LevelStats.ParentZoneId)
		{
			// new zone unlocked
			
			// check if the zone is currently listed in the player
			var pz = GameUtility.GetGamePlayer().GetParentZone(nextLevelInfo.ParentZoneId);

			if (pz == null) // need to add it
			{
				pz = GameUtility.GetGamePlayer().NewZoneUnlocked(nextLevelInfo.ParentZoneId);
			}

			// now safe to set things as required

			// - don't set reached quest if we've completed it before (for dungeon repeat/farm)
			if (!questSvc.CheckLevelCompleted(LevelStats.ID)) // not saved completed states yet
			{
				// The reached quest is set only on the first clear, so replaying a level does not
				// move the marker.
				pz.reached_quest_id = nextLevelInfo.ID;
				pz.b_reached_quest_clicked = false;
			}
		}
		else // new quest in same zone
		{
			// In the same zone the entry may be missing. In that case nothing is updated,
			// including last_played_quest_id.
			var pz = GameUtility.GetGamePlayer().GetParentZone(LevelStats.ParentZoneId);

			// don't set reached quest if we've completed it before (for dungeon repeat/farm)
			if (pz != null && !questSvc.CheckLevelCompleted(LevelStats.ID)) // not saved completed states yet
			{
				pz.reached_quest_id = nextLevelInfo.ID;
				pz.b_reached_quest_clicked = false;
			}
			
			if(pz!=null)
                pz.last_played_quest_id = LevelStats.ID;
		}
			
		// finally, update the new quest unlocked
		questSvc.NewLevelUnlocked(LevelStats.ID);

		// Applies this battle's gains to the player.
		TallyRewards();

		// The score is posted only when the network is available, using the latest completed
		// level's ID.
		if (!EvbeDorUtilities.IsNetworkNotAvailable())
		{
			MLevelStats latestCompletedLevel = Service.Get<QuestService>().GetLatestCompleteLevel();
			FacebookHelper.PostScoreToFB((int)latestCompletedLevel.ID);
		}
	}

	/// <summary>
	/// Applies the gained units, materials, exp and currencies to the player. It first saves the
	/// values from before the battle for the results screen, and then sends the analytics for the
	/// rewards, skills, stars and outcome.
	/// </summary>
	private void TallyRewards()
	{
		show_units = new List<uint>();
		var player = GameUtility.GetGamePlayer();
		if (units_gained != null && units_gained.Count > 0)
		{
			foreach (var unit in units_gained)
			{
				Boolean isAddedInCollection = false;
				// HasUnit is checked before AddUnit. If it ran after, every unit would already be
				// owned. If the same new unit appears twice, only the first copy is marked new and
				// listed in show_units.
				if (GameUtility.GetGamePlayer().HasUnit(unit.getMetaUnit().ID) == false)
				{
					show_units.Add(unit.getMetaUnit().ID);
					isAddedInCollection = true;
				}
				var addedUnit = GameUtility.GetGamePlayer().AddUnit(unit.getMetaUnit());
				addedUnit.isNew = isAddedInCollection;
				
				if (QuestStatus.isEvent)
				{
					AnalyticsManager.trackUnit(addedUnit.unit_id, addedUnit.ID, TrackingConstants.AREA.DUNGEON, 1);
				}
				else
				{
					AnalyticsManager.trackUnit(addedUnit.unit_id, addedUnit.ID, TrackingConstants.AREA.MISSION, 1);
				}
			}
		}

		if (materials_gained != null && materials_gained.Count > 0)
		{
			foreach (var mat in materials_gained)
			{
				if(mat!=null)
				{
					// Each list entry adds one item, so duplicate entries add up.
					EvolutionItem item = GameUtility.GetGamePlayer().AddEvolutionItem(mat.ID, 1);
					
					if (QuestStatus.isEvent)
					{
						AnalyticsManager.trackItems(item.itemId, item.ID, TrackingConstants.ITEM_TYPE.CONSUMABLE, TrackingConstants.AREA.DUNGEON, 1);
					}
					else
					{
						AnalyticsManager.trackItems(item.itemId, item.ID, TrackingConstants.ITEM_TYPE.CONSUMABLE, TrackingConstants.AREA.MISSION, 1);
					}
				}
			}
		}

		// These are saved before AddEXP and the currency calls below, so the results screen can
		// show the change.
		prevPlayerEXP = player.exp;
		prevPlayerLevel = player.level;
		prevSocialPoints = player.social_currency;
		Int64 totalHP = 0;
		
		var units = player.GetSelectedFormation();
		if(units != null)
		{
			// Unit exp is saved for every slot before AddUnitExp changes it.
			prevUnitEXP = new List<Int32>();
			foreach(var unit in units)
			{
				if(unit != null)
				{
					prevUnitEXP.Add(unit.exp);
				}
				else
				{
					prevUnitEXP.Add(0);
				}
			}

			foreach(var unit in units)
			{
				player.AddUnitExp(unit, (Int32)unit_exp_gained);
				if(unit != null)
				{
					// totalHP adds up only the occupied slots and is used for the HP string below.
					totalHP += unit.GetTotalHP();
				}
			}
		}
		
		// AddEXP reports whether the player levelled up. That result decides the level-up
		// tracking.
		playerLevelUp = player.AddEXP((Int32)exp_gained);
		player.AddCoins((uint)coins_gained, true);
		player.AddDiamonds((Int32)diamonds_gained);
		player.AddSocialCurrency(social_points);
		player.AddHeroPower(hero_power);

		// -- analytics tracking should go after updating player data (esp. PlayerLevel) since this only gets posted at the end of battle
		
		// track the rewards
		MLevelStats levelData = Service.Get<QuestService>().GetLevelById(this.qid);
		BattleAchievementTracker achievements = BattleAchievementTracker.Instance;

		// The leader is formation slot 0. Tracking that needs the leader's unit_id is skipped when
		// that slot is empty.
		bool hasLeader = units != null && units[0] != null;
		if (hasLeader)
		{
			AnalyticsManager.trackMissionMaterialsGained(QuestStatus.isEvent, levelData, units[0].unit_id, materials_gained);
			AnalyticsManager.trackMissionUnitsGained(QuestStatus.isEvent, levelData, units[0].unit_id, units_gained);
		}
		AnalyticsManager.trackMissionHeroSkillsUsed(QuestStatus.isEvent, levelData, (int)(uint)QuestStatus.m_currenthID, achievements.HeroSkillsUsed);
		foreach (var kv in achievements.skillUses)
		{
			AnalyticsManager.trackMissionUnitSkillsUsed(QuestStatus.isEvent, levelData, kv.Key, kv.Value);
		}
		// Cleared so the next battle counts skill uses from zero.
		achievements.skillUses.Clear();
		
		// player-level
		if (playerLevelUp && hasLeader)
		{
			AnalyticsManager.trackPlayerLevelUp(QuestStatus.isEvent, levelData, units[0].unit_id, player.level);
		}
		
		// -- analytics tracking: final results screen
		
		// track star grading
		AnalyticsManager.trackMissionStarGrading(QuestStatus.isEvent, levelData, star_grade);

		// track success/failure of level (and other stuff)
		if(victory && hasLeader)
		{
			// compute hp 
			int hp = (int)(achievements.HPRatioOnEnd * 100);
			string hp_fullhp = (totalHP*hp/100).ToString() + "/" +totalHP.ToString();
			
			AnalyticsManager.trackMissionSuccess(QuestStatus.isEvent, levelData, units[0].unit_id, hp, hp_fullhp, (int)exp_gained, coins_gained);
		}
		
		// track various resources


		AnalyticsManager.trackResourceEarning(TrackingConstants.EARN_EVENT.BATTLE, 
		                                      TrackingConstants.RESOURCE_TYPE.PREMIUM_CURRENCY, 
		                                      (int)diamonds_gained, 
		                                      false, 
		                                      QuestStatus.isEvent,
		                                      levelData);

		AnalyticsManager.trackResourceEarning(TrackingConstants.EARN_EVENT.BATTLE, 
		                                      TrackingConstants.RESOURCE_TYPE.GOLD, 
		                                      (Int32)coins_gained, 
		                                      false, 
		                                      QuestStatus.isEvent,
		                                      levelData);

		AnalyticsManager.trackResourceEarning(TrackingConstants.EARN_EVENT.BATTLE, 
		                                      TrackingConstants.RESOURCE_TYPE.SOCIAL_POINTS, 
		                                      (Int32)social_points, 
		                                      false, 
		                                      QuestStatus.isEvent,
		                                      levelData);
	}

	/// <summary>
	/// Collects each mob or boss unit that can appear in a level, keyed by unit ID and without
	/// duplicates. Normal waves use the mob group and keep only entries with a positive Rate. The
	/// last wave uses the final boss group. Every normal wave scans the same group, so ContainsKey
	/// stops repeats.
	/// </summary>
	public static Dictionary<UInt32, MobUnit> GetMobs(UInt32 _qid, bool bIgnoreBossDrop = false)
	{
		Dictionary<UInt32, MobUnit> units = new Dictionary<UInt32, MobUnit>();
		var levelStats = GetLevelStats(_qid);
		var numWaves = levelStats.MaxBattleWaveCount;
		for (var i = 0; i < numWaves; ++i)
		{
			if (i + 1 == numWaves)
			{
				// The boss wave is skipped when ebd is 0, unless bIgnoreBossDrop is true.
				if (levelStats.ebd == 0 && bIgnoreBossDrop == false)
					continue;
				
				var gmTable = GameUtility.GetMetaManager().GetMetaTable("boss_group") as MetaTable<MBossGroup>;
				if (gmTable != null && gmTable.data != null)
				{
					foreach (var kv in gmTable.data)
					{
						var getBossGroup = kv.Value;
						if (getBossGroup.GroupId == levelStats.FinalBossGroupId && getBossGroup.BossId > 0 && !units.ContainsKey(getBossGroup.BossId))
						{
							var boss = new BossUnit(levelStats.BossLevelDifficulty, getBossGroup.BossId, getBossGroup.ID);
							units.Add(getBossGroup.BossId, boss);
						}
					}
				}
			}
			else
			{
				var gmTable = GameUtility.GetMetaManager().GetMetaTable("mob_group") as MetaTable<MMobGroup>;
				if (gmTable != null && gmTable.data != null)
				{
					foreach (var kv in gmTable.data)
					{
						var getGroup = kv.Value;
						if (getGroup.GroupId == levelStats.NormalMobGroupId && getGroup.mob_id > 0 && getGroup.Rate > 0 && !units.ContainsKey(getGroup.mob_id))
						{
							var mob = new MobUnit(levelStats.MobLevelDifficulty, getGroup.mob_id, getGroup.ID);
							units.Add(getGroup.mob_id, mob);
						}
					}
				}
			}
		}

		return units;
	}

	/// <summary>
	/// Builds one WaveData for each event battle_data entry, with mobs first and then bosses in the
	/// same list. event_data must be set first. A location of 0 falls back to the selected location
	/// in QuestStatus.
	/// </summary>
	public void CreateEventBattleWaves(UInt32 _location_id = 0)
	{
		UInt32 local_id =0;
		if(_location_id > 0)
			local_id = _location_id;
		else
			local_id = QuestStatus.m_selected_location_data.LocationId;
		MLevelStats levelStats = GetLevelStats(local_id);
		waves = new List<WaveData>();
		D.Log("CreateEventBattleWaves "+event_data.battle_data.Count+" waves");
		foreach(var waveArrangement in event_data.battle_data)
		{
			var mobUnits = new List<MobUnit>();
			if (waveArrangement.mobUnits != null && waveArrangement.mobUnits.Count > 0)
			{
				foreach (var mob in waveArrangement.mobUnits)
				{
					// Copies gmi into gi on the event's own unit data before using it as the group
					// ID.
					mob.gi = mob.gmi;
					var newMob = new MobUnit(levelStats.MobLevelDifficulty, mob.unit_id, mob.gi);
					newMob.reward_item = mob.reward_item;
					mobUnits.Add(newMob);
				}
			}
			
			if (waveArrangement.bossUnits != null && waveArrangement.bossUnits.Count > 0)
			{
				foreach (var bossData in waveArrangement.bossUnits)
				{
					bossData.gi = bossData.gmi;
					var newBoss = new BossUnit(levelStats.BossLevelDifficulty, bossData.unit_id, bossData.gi);
					
					newBoss.reward_item = bossData.reward_item;
					// BossUnit is added to a List<MobUnit>, so it must derive from MobUnit.
					mobUnits.Add(newBoss);
				}
			}
			
			var battleWave = new WaveData(mobUnits);
			waves.Add(battleWave);
		}
	}

	/// <summary>
	/// Builds the quest waves from the level stats. The last wave holds every boss of the final
	/// boss group, sorted with CompareMobs. Every earlier wave holds MaxMobInBattleWave mobs, drawn
	/// at random by weighted Rate. lootTable is also filled here.
	/// </summary>
	private void CreateBattleWaves()
	{
		D.Log("Quest Id is "+qid);
		MLevelStats levelStats = GetLevelStats();
		Int32 numWaves = levelStats.MaxBattleWaveCount;
		waves = new List<WaveData>(numWaves);
		D.Log("Total Waves are "+numWaves);
		lootTable = levelStats.GetLootItems();

		foreach(var k in lootTable)
		{
			D.Log(k.ToString());
		}

		for (int i = 0; i < numWaves; ++i)
		{
			if (i + 1 == numWaves)
			{
				var gmTable = GameUtility.GetMetaManager().GetMetaTable("boss_group") as MetaTable<MBossGroup>;
				if (gmTable != null && gmTable.data != null)
				{
					var bossGroups = new List<MBossGroup>();
					
					// gather possible mobs for this wave
					foreach (var kv in gmTable.data)
					{
						var getBoss = kv.Value;
						
						if (getBoss.GroupId == levelStats.FinalBossGroupId && getBoss.BossId > 0)
						{
							bossGroups.Add(getBoss);
						}
					}
					// sort according to gid
					bossGroups.Sort(MMobGroup.CompareMobs);
					
					// pick mobs according to gid sorting
					var units = new List<MobUnit>(bossGroups.Count);
					foreach (var getBoss in bossGroups)
					{
						D.Log(string.Format("for Wave {0} Boss {1} is selected",i,getBoss.BossId));
						var boss = new BossUnit(levelStats.BossLevelDifficulty, getBoss.BossId, getBoss.ID);
						units.Add(boss);
					}
					
					// add the wave
					var wave = new WaveData(units);
					// If the table is missing, no wave is added, so waves can end up shorter than
					// MaxBattleWaveCount.
					waves.Add(wave);
				}
				else 
				{
					D.Error("There is no data available for Boss!!!");
				}
			}
			else
			{
				var mobCount = levelStats.MaxMobInBattleWave;

				D.Log("Mob count in wave: " + mobCount);

				var gmTable = GameUtility.GetMetaManager().GetMetaTable("mob_group") as MetaTable<MMobGroup>;
				if (gmTable != null && gmTable.data != null)
				{
					var sumRate = 0;
					var mobGroups = new List<MMobGroup>();

					// gather possible mobs for this wave
					foreach (var kv in gmTable.data)
					{
						var getGroup = kv.Value;

						if (getGroup.GroupId == levelStats.NormalMobGroupId && getGroup.mob_id > 0)
						{	
							// sumRate is the total weight used by the draw below.
							sumRate += getGroup.Rate;
							mobGroups.Add(getGroup);
						}
					}

					// sort according to gid
					mobGroups.Sort(MMobGroup.CompareMobs);

					// pick mobs according to gid sorting
					var units = new List<MobUnit>(mobCount);
					for (var j = 0;j < mobCount; ++j)
					{
						// The integer overload of Range returns a value from 0 to sumRate minus 1,
						// and the walk over the running totals picks the first mob whose total is
						// above it. For example, rates 5, 3 and 2 with a draw of 6 pick the second
						// mob. Groups with a Rate of 0 are never picked.
						float prob = UnityEngine.Random.Range(0, sumRate);
						float currProb = 0;

						foreach (var mob in mobGroups)
						{
							currProb += mob.Rate;
							if (prob < currProb)
							{
								D.Log("Adding units "+mob.ID+" "+prob+" "+currProb);
								var unit = new MobUnit(levelStats.MobLevelDifficulty, mob.mob_id, mob.ID);
								units.Add(unit);
								break;
							}
						}
					}

					// add the wave
					var wave = new WaveData(units);
					// Like the boss wave, this wave is not added when the mob table is missing.
					waves.Add(wave);
				}
				else
				{
					D.Error("There is no data available for Boss!!!");
				}
			}
		}
	}

	/// <summary>
	/// units_gained and materials_gained must be non-null, because their Count values are printed.
	/// </summary>
	public override string ToString()
	{
		return string.Format("[BattleData] curr_wave {0} | turns_taken {1} | coins_gained {2} | units_gained {3} | mats_gained {4} | hp_wave_start {5} | hp_max {6}",
		                     curr_wave, turns_taken, coins_gained, units_gained.Count, materials_gained.Count, hp_wave_start, hp_max);
	}
}
