/*
 * Runs one puzzle battle from setup to payout. A quest battle rolls its waves from level metadata
 * by weighted chance and ends with a boss wave. An event battle copies its waves from the server's
 * event start data. FromDict and ToDict save and restore the whole state, including board cells,
 * so an interrupted battle can resume. At the end, BattleCompleted or EventCompleted grades stars,
 * adds bonuses and reports to the server through popups that retry on failure; every paying path
 * then goes through TallyRewards, which credits the player and sends analytics, and quest wins
 * also unlock the next levels.
 */
using System;
using System.Collections.Generic;
using EvbeDor;
using UnityEngine;
using JsonFx.Json;
using EvbeDor.Analytics;

/// <summary>
/// Battle state object. The plain reward fields collect drops and zone rewards, the sg_ fields
/// collect level rewards, and the prev fields keep snapshots taken before payout; the completion
/// methods further down fill and pay them all.
/// </summary>
public class BattleData : StateObject 
{

    //Level data
    private List<WaveData> waves;
    /// <summary>
    /// Index of the wave being fought, starting at 0 and saved so that a resumed battle continues
    /// from the same wave. The wave list itself is the private waves, read through waveList; its
    /// last entry is always the boss wave, both when it is generated and when FromDict reads it
    /// back.
    /// </summary>
    public int curr_wave;
    /// <summary>
    /// Level id used for every metadata lookup here. Set it before the first GetLevelStats call,
    /// because that call caches its result in the inherited _ref and never reloads it.
    /// </summary>
    public uint qid;
    //player data
    public SecureInt combos_achieved = 0;						/// Number of combos achieved
    public SecureInt turns_taken = 0;						/// Total turns in this battle
    public SecureInt exp_gained = 0;							/// Experience gained by player
    public SecureInt unit_exp_gained = 0;     				/// Experience gained by units in formation
    /// <summary>
    /// Holds drop and zone gold. Level-reward gold goes to sg_coins_gained instead, and
    /// TallyRewards pays both.
    /// </summary>
    public SecureUInt coins_gained = 0;						/// Coins gained
    public SecureInt diamonds_gained = 0;					/// Diamonds gained
    /// <summary>
    /// In events it is filled from the server's zone rewards and reward list. Each entry becomes a
    /// new player unit in TallyRewards.
    /// </summary>
    public List<Unit> units_gained;							/// List of units gained in battle
    /// <summary>
    /// Evolution materials from drops. The list may hold repeated entries, and TallyRewards credits
    /// each one separately; null entries are skipped there and in ToDict.
    /// </summary>
    public List<MEvolutionMaterial> materials_gained;
    public List<MUnit> unitcard_obtained;					/// for summon
    /// <summary>
    /// Set true by BattleCompleted, TutorialBattleCompleted and a winning EventCompleted, and false
    /// by BattleDefeated. It gates the event experience bonus and the post-battle screen.
    /// </summary>
    public bool victory;									/// bool if player gets to rewards part
    /// <summary>
    /// Starts true on a bare instance, but both new-battle constructors set it false;
    /// BattleDefeated and the completion methods set it back to true.
    /// </summary>
    public bool finished = true;								/// bool if battle is finished
    public bool hasSaveData;								/// True if there is Battle data saved
    public StarGrading star_grade;							/// Star rating of current quest
    public MEventStartData event_data;
    /// <summary>
    /// Six slots, all empty strings by default. They are saved and restored as a string array, and
    /// FromDict replaces the whole array.
    /// </summary>
    public string[] enemyStateSaveFile = new string[]{string.Empty,string.Empty,string.Empty,string.Empty,string.Empty,string.Empty};
    /// <summary>
    /// Current board cells, saved under boardState. FromDict replaces this list only when the key
    /// exists; otherwise the empty list from the initializer stays.
    /// </summary>
    public List<PowerCellState> boardState = new List<PowerCellState>();
    /// <summary>
    /// Board cells captured at the start of the current wave. They are stored under the key
    /// boardStateAtStartOfWave with a capital O, and ToDict and FromDict must both keep that exact
    /// spelling.
    /// </summary>
    public List<PowerCellState> boardStateAtStartofWave = new List<PowerCellState>();
    /// <summary>
    /// Six counters, saved and restored as an int array.
    /// </summary>
    public int[] cardEnergy = new int[6];
    /// <summary>
    /// 0 for quests; copied from the event start data for events.
    /// </summary>
    public int mode_type;
    /// <summary>
    /// TallyRewards fills these snapshots before it adds experience and social currency, so they
    /// hold the values from before the battle.
    /// </summary>
    public int prevPlayerEXP;
    public int prevPlayerLevel;
    public int prevSocialPoints;
    /// <summary>
    /// One entry per formation slot, with 0 where the slot is empty, so the indexes line up with
    /// GetSelectedFormation. BattleDefeated and TallyRewards fill it.
    /// </summary>
    public List<int> prevUnitEXP;
    /// <summary>
    /// Holds the result of player.AddEXP in TallyRewards and decides whether the level-up analytics
    /// event is sent.
    /// </summary>
    public bool playerLevelUp;
    /// <summary>
    /// Zone-reward amounts from event results, paid next to the matching sg_ amounts in
    /// TallyRewards.
    /// </summary>
    public int social_points;
    public int hero_power;
    /// <summary>
    /// 1 to 3 after a win and 0 after an event loss; computed by EventCompleted or BattleCompleted.
    /// </summary>
    public int stars;
    /// <summary>
    /// Result of CheckReward in BattleCompleted. Only when it is true are the level's extra units,
    /// materials and currencies added to the sg_ fields.
    /// </summary>
    public bool isRewarded;
    private bool hasRewarded;
    /// <summary>
    /// Meta unit ids that the player had no knowledge of before this payout. TallyRewards rebuilds
    /// the list on every call.
    /// </summary>
    public List<uint> show_units;
    /// <summary>
    /// The sg_ fields hold the level-reward share. BattleCompleted fills them from levelStats when
    /// isRewarded is true, and event results fill them from level_rewards; TallyRewards pays them
    /// next to the plain fields.
    /// </summary>
    public List<MEvolutionMaterial> sg_materials_gained;
    public List<Unit> sg_units_gained;
    public int sg_social_points;
    public int sg_hero_power;
    public uint sg_coins_gained;
    public int sg_diamonds_gained;
    /// <summary>
    /// Diamonds from the level's first clear. Recorded only when CheckLevelCompleted reports that
    /// the level is not yet done.
    /// </summary>
    public int stage_clear_diamond;
    /// <summary>
    /// Both are zeroed by the constructors and carried through save and restore.
    /// </summary>
    public int hp_wave_start;
    public int hp_max;
    public bool resumingBattle;
    public bool resumingQuestBattle;
    /// <summary>
    /// Achievement bonuses. extraGold, extraExpPlayer and extraExpUnit are percentages, and
    /// extraGoldFlat is a flat amount added to gold. They are applied on a win in BattleCompleted
    /// or EndEventResponse.
    /// </summary>
    public float extraGold;
    public float extraGoldFlat;
    public float extraExpPlayer;
    public float extraExpUnit;
    /// <summary>
    /// Saved progress for the second and third star objectives. They are copied into m_starProgress
    /// slots 0 and 1 only when InitStarGrading has to create a new StarGrading.
    /// </summary>
    public int star_progress_1;
    public int star_progress_2;
    /// <summary>
    /// Ally and hero chosen for the quest. The constructors copy them from QuestStatus and FromDict
    /// restores them.
    /// </summary>
    public SocialPlayer ally;
    public int heroID;

    /// <summary>
    /// Wraps a raw dictionary, such as one parsed from JSON, and restores the battle from it.
    /// </summary>
    public BattleData(Dictionary<string, object> dictionary) : this(new DictionaryExtended(dictionary)) { }

    /// <summary>
    /// Restores a saved battle: the base constructor runs first, then FromDict reads this class's
    /// fields. Waves are not regenerated on this path.
    /// </summary>
    public BattleData(DictionaryExtended info) : base(info)
    {
        FromDict(info);
    }

    /// <summary>
    /// Objective types for the second and third stars. Numbering starts at 1 and each member
    /// follows in order, so the values must stay aligned with the Star2Type and Star3Type numbers
    /// in level stats, which InitStarGrading casts directly. Inserting or reordering members shifts
    /// every later value.
    /// </summary>
    public enum STAR_OBJECTIVE {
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
        DO_NOT_USE_UNIT_SKILLS,
    };

    /// <summary>
    /// Starts a fresh quest battle. qid is set before GetLevelStats runs, because that call caches
    /// the stats. CreateBattleWaves comes last because it reads those stats to roll the waves.
    /// </summary>
    public BattleData(uint qId)
    {
        qid = qId;
        curr_wave = 0;

        star_grade = new StarGrading(GetLevelStats());

        materials_gained = new List<MEvolutionMaterial>();
        unitcard_obtained = new List<MUnit>();
        units_gained = new List<Unit>();

        sg_units_gained = new List<Unit>();
        sg_materials_gained = new List<MEvolutionMaterial>();

		ally = QuestStatus.m_currentaID;
        heroID = Convert.ToInt32((uint)QuestStatus.m_currenthID);
        hp_wave_start = 0;
        hp_max = 0;
        mode_type = 0;

		finished = false;
        CreateBattleWaves();
    }
    /// <summary>
    /// Starts an event battle. The event's location id becomes both QuestStatus.m_currentlID and
    /// qid before any stats lookup, and the waves are copied from the event data rather than
    /// rolled.
    /// </summary>
    public BattleData(MEventStartData data, uint _location_id=0)
    {
        event_data = data;
        QuestStatus.m_currentlID = (uint)data.location_id;
        qid = (uint)data.location_id;

        star_grade = new StarGrading(GetLevelStats());

        materials_gained = new List<MEvolutionMaterial>();
        unitcard_obtained = new List<MUnit>();
        units_gained = new List<Unit>();

        sg_units_gained = new List<Unit>();
        sg_materials_gained = new List<MEvolutionMaterial>();

        heroID = Convert.ToInt32((uint)QuestStatus.m_currenthID);
        ally = QuestStatus.m_currentaID;
        hp_wave_start = 0;
        hp_max = 0;
        mode_type = event_data.mode_type;
        finished = false;
        CreateEventBattleWaves((uint)data.location_id);
    }
    /// <summary>
    /// Loot entries for the level. CreateBattleWaves fills them from level stats and FromDict
    /// restores them; event battles leave them null unless a save supplies them.
    /// </summary>
    public List<MMasterLoot> lootTable
    {
        get;
        set;
    }
    /// <summary>
    /// Reads every saved field. Each list is rebuilt only when its key holds an array, so an absent
    /// key keeps the field's current value, such as the empty board lists from the initializers.
    /// star_grade is not read here; InitStarGrading rebuilds it later.
    /// </summary>
    public override void FromDict(DictionaryExtended info)
    {
        base.FromDict(info);

        object[] array = info.Get<object[]>("waves");
        if (array!=null)
        {
            waves = new List<WaveData>();
            foreach (object w in array)
            {
                // The last array element is read as the boss wave through FromDictBoss and every
                // earlier one as a normal wave. This matches CreateBattleWaves, which always puts
                // the boss wave last. The test compares references, not contents.
                if (w == array[array.Length - 1])
                {
                    WaveData tmpBossWave = new WaveData();
                    tmpBossWave.FromDictBoss(new DictionaryExtended(w as Dictionary<string, object>));
                    waves.Add(tmpBossWave);
                }
                else
                {
                    waves.Add(new WaveData(w as Dictionary<string, object>));
                }
            }
        }

        curr_wave = info.Get<int>("curr_wave");
        // Convert accepts whatever numeric type the parsed value has; coins_gained is read the
        // same way.
        qid = Convert.ToUInt32(info.Get<object>("qid"));
        combos_achieved = info.Get<int>("combos_achieved");
        turns_taken = info.Get<int>("turns_taken");
        exp_gained = info.Get<int>("exp_gained");
        coins_gained = Convert.ToUInt32(info.Get<object>("coins_gained"));
        diamonds_gained = info.Get<int>("diamonds_gained");
        ally = new SocialPlayer(info.Get<object>("ally") as Dictionary<string,object>);
        heroID = info.Get<int>("heroID");

        array = info.Get<object[]>("units_gained");
        if (array!=null)
        {
            units_gained = new List<Unit>();
            foreach (object w in array)
            {
                Unit unit = new Unit(new DictionaryExtended(w as Dictionary<string, object>));
                units_gained.Add(unit);
            }
        }

        array = info.Get<object[]>("sg_materials_gained");
        if (array!=null)
        {
            sg_materials_gained = new List<MEvolutionMaterial>();
            foreach (object w in array)
            {
                MEvolutionMaterial mat = new MEvolutionMaterial();
                mat.FromDict(new DictionaryExtended(w as Dictionary<string, object>));
                sg_materials_gained.Add(mat);
            }
        }

        array = info.Get<object[]>("sg_units_gained");
        if (array!=null)
        {
            sg_units_gained = new List<Unit>();
            foreach (object w in array)
            {
                Unit unit = new Unit(new DictionaryExtended(w as Dictionary<string, object>));
                sg_units_gained.Add(unit);
            }
        }

        array = info.Get<object[]>("materials_gained");
        if (array!=null)
        {
            materials_gained = new List<MEvolutionMaterial>();
            foreach (object w in array)
            {
                MEvolutionMaterial mat = new MEvolutionMaterial();
                mat.FromDict(new DictionaryExtended(w as Dictionary<string, object>));
                materials_gained.Add(mat);
            }
        }

        array = info.Get<object[]>("unitcard_obtained");
        if (array!=null)
        {
            unitcard_obtained = new List<MUnit>();
            foreach (object w in array)
            {
                MUnit uni = new MUnit();
                uni.FromDict(new DictionaryExtended(w as Dictionary<string, object>));
                unitcard_obtained.Add(uni);
            }
        }

        array = info.Get<object[]>("boardState");
        if (array!=null)
        {
            boardState = new List<PowerCellState>();
            foreach (object w in array)
            {
                PowerCellState board = new PowerCellState();
                board.FromDict(new DictionaryExtended(w as Dictionary<string, object>));
                boardState.Add(board);
            }
        }

        array = info.Get<object[]>("boardStateAtStartOfWave");
        if (array!=null)
        {
            boardStateAtStartofWave = new List<PowerCellState>();
            foreach (object w in array)
            {
                PowerCellState board = new PowerCellState();
                board.FromDict(new DictionaryExtended(w as Dictionary<string, object>));
                boardStateAtStartofWave.Add(board);
            }
        }

        victory = info.Get<bool>("victory");
        finished = info.Get<bool>("finished");
        hasSaveData = info.Get<bool>("hasSaveData");
        // These arrays replace the defaults wholesale, so the saved arrays decide their lengths.
        cardEnergy = info.Get<int[]>("cardEnergy");
        enemyStateSaveFile = info.Get<string[]>("enemyStateSaveFile");

        Dictionary<string, object> dict = null;

        // Event data is restored only when it was saved; a quest battle keeps event_data null.
        dict = info.Get<Dictionary<string, object>>("event_data");
        if (dict!=null)
        {
            event_data = new MEventStartData();
            event_data.FromDict(new DictionaryExtended(dict));
        }

        array = info.Get<object[]>("lootTable");
        if (array!=null)
        {
            lootTable = new List<MMasterLoot>();
            foreach (object w in array)
            {
                MMasterLoot loot = new MMasterLoot();
                loot.FromDict(new DictionaryExtended(w as Dictionary<string, object>));
                lootTable.Add(loot);
            }
        }

        hp_wave_start = info.Get<int>("hp_wave_start");
        hp_max = info.Get<int>("hp_max");
        mode_type = info.Get<int>("mode_type");

        star_progress_1 = info.Get<int>("star_progress_1");
        star_progress_2 = info.Get<int>("star_progress_2");
    }

    /// <summary>
    /// Mirrors FromDict key for key. Each list key is written only when the list is non-null, and
    /// null materials are dropped. The secure counters are cast to plain numbers so the dictionary
    /// holds ordinary values. Waves are written in order, so the boss wave stays last for FromDict.
    /// </summary>
    public override Dictionary<string, object> ToDict()
    {
        Dictionary<string, object> dic = base.ToDict();

        List<Dictionary<string, object>> tmp = new List<Dictionary<string, object>>();
        if (waves!=null)
        {
            foreach (WaveData w in waves)
            {
                tmp.Add(w.ToDict());
            }
            dic.Add("waves", tmp);
        }
        dic.Add("curr_wave",curr_wave);
        dic.Add("qid",qid);
        dic.Add("combos_achieved",(int)combos_achieved);
        dic.Add("turns_taken",(int)turns_taken);
        dic.Add("exp_gained",(int)exp_gained);
        dic.Add("coins_gained",(uint)coins_gained);
        dic.Add("diamonds_gained",(int)diamonds_gained);
        // The ally key is written only when an ally exists.
        if (ally!=null)
        {
            dic.Add("ally",ally.ToDict());
        }
        dic.Add("heroID",heroID);
        tmp = new List<Dictionary<string, object>>();
        if (units_gained!=null)
        {
            foreach (Unit w in units_gained)
            {
                tmp.Add(w.ToDict());
            }
            dic.Add("units_gained", tmp);
        }
        tmp = new List<Dictionary<string, object>>();
        if (materials_gained!=null)
        {
            foreach (MEvolutionMaterial w in materials_gained)
            {
                if (w!=null)
                    tmp.Add(w.ToDict());
            }
            dic.Add("materials_gained", tmp);
        }
        tmp = new List<Dictionary<string, object>>();
        if (sg_units_gained!=null)
        {
            foreach (Unit w in sg_units_gained)
            {
                tmp.Add(w.ToDict());
            }
            dic.Add("sg_units_gained", tmp);
        }
        tmp = new List<Dictionary<string, object>>();
        if (sg_materials_gained!=null)
        {
            foreach(MEvolutionMaterial w in sg_materials_gained)
            {
                if (w!=null)
                    tmp.Add(w.ToDict());
            }
            dic.Add("sg_materials_gained", tmp);
        }
        tmp = new List<Dictionary<string, object>>();
        if (unitcard_obtained!=null)
        {
            foreach (MUnit w in unitcard_obtained)
            {
                tmp.Add(w.ToDict());
            }
            dic.Add("unitcard_obtained", tmp);
        }
        tmp = new List<Dictionary<string, object>>();
        if (boardState!=null)
        {
            foreach (PowerCellState w in boardState)
            {
                tmp.Add(w.ToDict());
            }
            dic.Add("boardState",tmp);
        }
        tmp = new List<Dictionary<string, object>>();
        if (boardStateAtStartofWave!=null)
        {
            foreach (PowerCellState w in boardStateAtStartofWave)
            {
                tmp.Add(w.ToDict());
            }
            dic.Add("boardStateAtStartOfWave",tmp);
        }
        dic.Add("victory",victory);
        dic.Add("finished",finished);
        dic.Add("hasSaveData",hasSaveData);
        dic.Add("cardEnergy",cardEnergy);
        dic.Add("enemyStateSaveFile",enemyStateSaveFile);
        if (event_data!=null)
        {
            dic.Add("event_data",event_data.ToDict());
        }

        tmp = new List<Dictionary<string, object>>();
        if (lootTable!=null)
        {
            foreach (MMasterLoot w in lootTable)
            {
                tmp.Add(w.ToDict());
            }
            dic.Add("lootTable",tmp);
        }
        dic.Add("hp_wave_start",hp_wave_start);
        dic.Add("hp_max",hp_max);
        dic.Add("mode_type",mode_type);

        dic.Add("star_progress_1", star_progress_1);
        dic.Add("star_progress_2", star_progress_2);

        return dic;
    }

    /// <summary>
    /// Read-only property, but it returns the same list instance the battle uses, so adding or
    /// removing waves through it changes this battle.
    /// </summary>
    public List<WaveData> waveList
    {
        get { return waves; }
    }

    /// <summary>
    /// Looks up the level stats for qid once and keeps them in the inherited _ref; later calls
    /// return the cached object even if qid has changed. The as cast yields null if the cached
    /// object is not MLevelStats.
    /// </summary>
    public MLevelStats GetLevelStats()
    {
        if(_ref==null)
        {
            _ref = GameLoader.Instance.MetaDataManager.GetMetaObject(qid,"level_stats");
        }
        return _ref as MLevelStats;
    }

    /// <summary>
    /// Uncached lookup for any level id, used where no instance exists, as in GetMobs.
    /// </summary>
    public static MLevelStats GetLevelStats(uint _qid)
    {
        return GameLoader.Instance.MetaDataManager.GetMetaObject(_qid,"level_stats") as MLevelStats;
    }

    /// <summary>
    /// Two-step lookup: the level stats supply the loi id, which keys the level_rewards table.
    /// Returns null when the level is unknown.
    /// </summary>
    public MLevelReward GetLevelReward(uint _qid)
    {
        MLevelStats levelStats = GetLevelStats(_qid);
        if(levelStats!=null)
        {
            return GameLoader.Instance.MetaDataManager.GetMetaObject(levelStats.loi, "level_rewards") as MLevelReward;
        }
        return null;
    }

    /// <summary>
    /// Same as the overload above, but it goes through the cached stats for this battle's qid.
    /// </summary>
    public MLevelReward GetLevelReward()
    {
        MLevelStats levelStats = GetLevelStats();
        if(levelStats!=null)
        {
            return GameLoader.Instance.MetaDataManager.GetMetaObject(levelStats.loi, "level_rewards") as MLevelReward;
        }
        return null;
    }

    /// <summary>
    /// Direct level_rewards lookup for when the loi id is already known.
    /// </summary>
    public MLevelReward GetLevelRewardByLoot(uint id)
    {
        return GameLoader.Instance.MetaDataManager.GetMetaObject(id, "level_rewards") as MLevelReward;
    }


    /// <summary>
    /// Returns the same name for every instance, whatever qid holds.
    /// </summary>
    public override string GetFileName()
    {
        return "battle_configs";
    }


    /// <summary>
    /// Builds the star grader only when none exists, as after a restore, and seeds its progress
    /// from the saved fields. InitData then runs every time with the level's objective types and
    /// target values. The level stats for qid must exist.
    /// </summary>
    public void InitStarGrading()
    {
        MLevelStats levelStats = GetLevelStats();

        if(star_grade == null)
        {
            star_grade = new StarGrading(GetLevelStats());
            star_grade.m_starProgress[0] = star_progress_1;
            star_grade.m_starProgress[1] = star_progress_2;
        }
        star_grade.InitData(qid, (STAR_OBJECTIVE)levelStats.Star2Type, levelStats.Star2Value,
            (STAR_OBJECTIVE)levelStats.Star3Type, levelStats.Star3Value);
    }

    /// <summary>
    /// Entry point at the end of an event battle: records the outcome, then grades and reports.
    /// </summary>
    public void EventCompleted(bool bWin, GameObject _hud = null)
    {
        victory = bWin;
        EventCompleted();
    }

    /// <summary>
    /// Grades stars, then reports to the server or, when offline, shows a popup. Retry closes the
    /// popup and runs this method again, which recomputes stars and checks the network again. End
    /// discards the player's event data and returns to the quest scene without reporting. Example:
    /// a win with STAR_TWO false but a saved reward whose cond2 is true, and neither third-star
    /// flag set, gives 2 stars.
    /// </summary>
    private void EventCompleted()
    {
        stars = 0;
        MLevelStats level = GetLevelStats();
        InitStarGrading();

        if (victory == true) {
            Rewards reward = GameUtility.GetGamePlayer().GetReward(level.ID);

            stars = 1;

            // A saved Rewards record lets an objective met in an earlier clear still count.
            if(reward is Rewards)
            {
                if(star_grade.STAR_TWO == true || reward.cond2 == true)
                {
                    stars++;
                }

                if(star_grade.STAR_THREE == true || reward.cond3 == true)
                {
                    stars++;
                }
            }
            else
            {
                if(star_grade.STAR_TWO == true)
                {
                    stars++;
                }

                if(star_grade.STAR_THREE == true)
                {
                    stars++;
                }
            }
        }

        if(EvbeDor.EvbeDorUtilities.IsNetworkNotAvailable())
        {
            PopupService popupService = EvbeDor.Service.Get<PopupService>();
            string buttonRetry = Text.Get("EVENT_RETRY_BTN", TextSubjectVerbAgreement.SINGULAR);

            popupService.ShowGeneralPopup(
                Text.Get("EVENT_OFFLINE_TITLE", TextSubjectVerbAgreement.SINGULAR),
                Text.Get("EVENT_CONTINUE_INTERNET_PROMPT", TextSubjectVerbAgreement.SINGULAR),
                ErrorType.OtherErrors,
                buttonRetry,
                new GalnovoAction((param) => 
                    {
                        EvbeDor.Service.Get<PopupService>().CloseTopestPopup();
                        EventCompleted();
                    }),
                Text.Get("EVENT_END_BTN", TextSubjectVerbAgreement.SINGULAR),
                new GalnovoAction((param) => 
                    {
                        ClearEventData();
                    })
                );
        }
        else
        {
            PostEndEventData();
        }
    }

    /// <summary>
    /// Abandons the event result: it clears the player's data and leaves for the quest scene, so
    /// nothing from this battle is credited.
    /// </summary>
    private void ClearEventData()
    {
        GamePlayer player = GameUtility.GetGamePlayer();
        player.ClearData();
        EvbeDor.Service.Get<SceneService>().EnterQuestScene();
    }

    /// <summary>
    /// Sends the event mission id, the event type, the wave count from the current event start
    /// data, and the stars. A polling indicator stays up until EndEventResponse hides it.
    /// </summary>
    private void PostEndEventData()
    {
        GamePlayer player = GameUtility.GetGamePlayer();

        var params_dict = new Dictionary<string, object>();
        params_dict.Add("event_mission_id", player.event_mission_id);
        params_dict.Add("event_type", player.event_type);
        params_dict.Add("current_wave", QuestStatus.m_event_startdata.battle_data.Count);
        params_dict.Add("stars", stars);

        EvbeDor.Service.Get<EvbeDor.ServerService>().EventEnd(params_dict, 0, new GalnovoAction(EndEventResponse));
        EvbeDor.Service.Get<PopupService>().ShowPolling(string.Empty);
    }

    /// <summary>
    /// Handles the event end reply, where param[0] must be the HttpResponse. On success, the
    /// server's reward lists replace what was collected locally, bonuses are applied on a win,
    /// TallyRewards credits everything, player data is cleared, and a win moves to the post-battle
    /// screen. On failure, a handled status stops here; otherwise a popup lets the player retry the
    /// whole EventCompleted flow.
    /// </summary>
    private void EndEventResponse(params object[] param)
    {
        EvbeDor.Service.Get<PopupService>().HidePolling();
        
        EvbeDor.HttpResponse response = param[0] as EvbeDor.HttpResponse;

        if (response.IsSuccess())
        {
            GameUtility.GetGamePlayer().event_mission_id = 0;
            D.Log("End events success");

            string result = response.GetDecodedResponse();
            D.Log("Get End Events Json is " + result);
            var eventEndData = JsonReader.Deserialize<MEventEndData>(result);

            // Locally gathered drops and the coin and diamond totals are discarded, so only
            // server-granted amounts are paid. The sg_ fields are not reset here and add to
            // whatever they already hold.
            if (units_gained!=null)
                units_gained.Clear();

            if (materials_gained!=null)
                materials_gained.Clear();

            coins_gained = 0;
            diamonds_gained = 0;

            // Any star at all marks the reward as obtained.
            if (eventEndData.stars > 0)
            {
                GameUtility.GetGamePlayer().RewardObtained(true);
            }

            // The server's primary currency is added to diamonds_gained next. level_rewards then
            // feed the sg_ fields and zone_rewards the plain fields.
            MLevelStats level = GetLevelStats();

            // Level Reward  = win reward
            diamonds_gained += eventEndData.primary_currency;

            if(eventEndData.level_rewards!=null)
            {
                sg_coins_gained += (uint)eventEndData.level_rewards.GetGold();
                sg_diamonds_gained += eventEndData.level_rewards.GetDiamonds();
                sg_social_points += eventEndData.level_rewards.social_points;
                sg_hero_power += eventEndData.level_rewards.hero_power;
                // Unit entries arrive as strings, and any that do not parse as an unsigned number
                // are skipped. Materials whose id has no metadata are skipped as well.
                if (eventEndData.level_rewards.GetUnits()!=null)
                {
                    foreach (string s in eventEndData.level_rewards.GetUnits())
                    {
                        uint u = 0;
                        if(uint.TryParse(s, out u))
                        {
                            sg_units_gained.Add(new Unit(u));
                        }

                    }
                }
                if (eventEndData.level_rewards.GetEvoMaterials()!=null)
                {
                    foreach (string s in eventEndData.level_rewards.GetEvoMaterials())
                    {
                        uint u = 0;
                        if (uint.TryParse(s, out u))
                        {
                            MEvolutionMaterial mat = MEvolutionMaterial.GetMaterial(u);
                            if (mat!=null)
                            {
                                sg_materials_gained.Add(mat);
                            }
                        }
                    }
                }
            }

            // Zone Reward
            if(eventEndData.zone_rewards!=null)
            {
                // Zone rewards follow the same parsing rules but land in the plain fields, which
                // TallyRewards pays next to the sg_ ones.
                coins_gained += (uint)eventEndData.zone_rewards.GetGold();
                diamonds_gained += eventEndData.zone_rewards.GetDiamonds();
                social_points += eventEndData.zone_rewards.social_points;
                hero_power += eventEndData.zone_rewards.hero_power;
                if (eventEndData.zone_rewards.GetUnits()!=null)
                {
                    foreach (string s in eventEndData.zone_rewards.GetUnits())
                    {
                        uint u = 0;
                        if(uint.TryParse(s, out u))
                        {
                            units_gained.Add(new Unit(u));
                        }
                    }
                }
                if (eventEndData.zone_rewards.GetEvoMaterials()!=null)
                {
                    foreach (string s in eventEndData.zone_rewards.GetEvoMaterials())
                    {
                        uint u = 0;
                        if (uint.TryParse(s, out u))
                        {
                            MEvolutionMaterial mat = MEvolutionMaterial.GetMaterial(u);
                            if (mat!=null)
                            {
                                materials_gained.Add(mat);
                            }
                        }
                    }
                }
            }

            // Only gold, evolution materials and unit chances are handled; other reward types are
            // logged and ignored. Gold adds the Reward amount, while materials and units use the
            // rw id.
            if (eventEndData.reward_list!=null)
            {
                D.Log("Reward list --------------------- "+eventEndData.reward_list.Count);
                foreach (RewardItem w in eventEndData.reward_list)
                {
                    D.Log("Reward item: "+w.RewardType+" "+w.Reward);
                    switch (w.RewardType) {
                        case MMasterLoot.LootItemType.LootItemGold: {
                                coins_gained += w.Reward;
                                break;
                            }
                        case MMasterLoot.LootItemType.LootItemEvoMaterial: {
                                MEvolutionMaterial mat = MEvolutionMaterial.GetMaterial(w.rw);
                                if (mat!=null)
                                {
                                    materials_gained.Add(mat);
                                }
                                break;
                            }
                        case MMasterLoot.LootItemType.LootItemUnitChance: {
                                Unit u = new Unit(w.rw);
                                units_gained.Add(u);
                                break;
                            }
                    }
                }
            }

            // On a win, the bonuses are added on top. Both experience bonuses are percentages of
            // level.exp: with exp 200 and extraExpPlayer 10, the player gets 200 + 20 = 220. Gold
            // with 1000 coins, extraGold 5 and extraGoldFlat 50 gains 50 + 50 = 100, giving 1100;
            // the uint cast truncates any fraction.
            if (victory)
            {
                exp_gained += level.exp;
                exp_gained += (int)((float)level.exp * extraExpPlayer/100f);    // extra exp points from achievements
                unit_exp_gained += level.UnitXPGain;
                unit_exp_gained += (int)((float)level.exp * extraExpUnit/100f);    // extra exp points from achievements
                coins_gained += (uint)((float)(uint)coins_gained * extraGold/100f + extraGoldFlat); // extra gold from achievements
            }

            // Order matters: rewards are credited through the player object before ClearData is
            // called on it.
            TallyRewards();

            GamePlayer player = GameUtility.GetGamePlayer(); 
            player.ClearData();

            // causes current scene to go change to either end of battle result or game over
            if (victory)
            {
                // The post-battle screen opens only if a PuzzleMain object is present in the
                // scene.
                PuzzleMain pm = UnityEngine.Object.FindObjectOfType(typeof(PuzzleMain)) as PuzzleMain;
                if(pm)
                {
                    pm.ShowPostBattle();
                }
            }
        }
        else
        {
            // When HandleErrorMessage returns true, the status was dealt with there, so no popup
            // is added.
            if (GameUtility.HandleErrorMessage(response.Status)) return;
            if(EvbeDor.EvbeDorUtilities.IsNetworkNotAvailable())
            {
                OnShowNetworkError();
            }
            else
            {
                string responseStr = response.GetDecodedResponse();
                D.Log(responseStr);
                // Retry runs EventCompleted again, so stars are regraded and the end request is
                // sent again.
                EvbeDor.Service.Get<PopupService>().ShowErrorPopup("Error", "Unable to resume mission, retrieving events", ErrorType.OtherErrors,
                    Text.Get("BUTTON_RETRY", TextSubjectVerbAgreement.SINGULAR),
                    new GalnovoAction((action) => 
                        {
                            EvbeDor.Service.Get<PopupService>().CloseTopestPopup();
                            EventCompleted();
                        }),
                    true
                    );
            }
        }
    }

    /// <summary>
    /// Popup for a network failure; its retry also restarts the EventCompleted flow from grading.
    /// </summary>
    private void OnShowNetworkError()
    {
        EvbeDor.Service.Get<PopupService>().ShowErrorPopup("Error", "Network error", ErrorType.OtherErrors, Text.Get("BUTTON_RETRY", TextSubjectVerbAgreement.SINGULAR),
            new GalnovoAction((param) => 
                {
                    EvbeDor.Service.Get<PopupService>().CloseTopestPopup();
                    EventCompleted();
                }), true);

    }
    /// <summary>
    /// Records a loss: victory false, finished true, and a per-slot experience snapshot with 0 for
    /// empty slots. If the formation is null, the snapshot stays an empty list. No rewards are paid
    /// and no server call is made.
    /// </summary>
    public void BattleDefeated() {
        victory = false;
        prevUnitEXP = new List<int>();

        finished = true;
        List<Unit> unitsInFormation = (GameUtility.GetGamePlayer()).GetSelectedFormation();
        if (unitsInFormation!=null)
        {
            prevUnitEXP = new List<int>();


            foreach (Unit u in unitsInFormation)
            {
                if (u!=null)
                    prevUnitEXP.Add(u.exp);
                else
                    prevUnitEXP.Add(0);
            }
        }
    }

    /// <summary>
    /// Win without combo or turn counts; both are recorded as 0.
    /// </summary>
    public void BattleCompleted()
    {
        BattleCompleted(0, 0);
    }


    /// <summary>
    /// Tutorial win: stores the counters, marks the battle won and finished, then posts game state.
    /// No stars, rewards or unlocks are computed.
    /// </summary>
    public void TutorialBattleCompleted(int combosAchieved, int turnsTaken)
    {
        victory = true;

        combos_achieved = combosAchieved;
        turns_taken = turnsTaken;
        finished = true;

        GameUtility.GetGameStateManager().PostGameStateOnS3();
    }

    /// <summary>
    /// Quest win. Stars are graded as on the event path, and first-clear diamonds are added only
    /// when the level was not completed before. When CheckReward allows, the level's extra units,
    /// materials and currencies go to the sg_ fields. Experience and gold bonuses are then applied.
    /// The method reports to the server only when the level grants diamonds; otherwise it pays at
    /// once.
    /// </summary>
    public void BattleCompleted(int combosAchieved, int turnsTaken)
    {
        victory = true;

        finished = true;

        combos_achieved = combosAchieved;
        turns_taken = turnsTaken;



        // Battle data is completed.
        MLevelStats level = GetLevelStats();

        InitStarGrading();
        
        Rewards reward = GameUtility.GetGamePlayer().GetReward(level.ID);

        // A win always earns the first star. Each further objective met now, or already met in a
        // saved reward, adds one, so the result is 1 to 3.
        stars = 1;

        if(reward != null)
        {
            if(star_grade.STAR_TWO == true || reward.cond2 == true)
            {
                stars++;
            }

            if(star_grade.STAR_THREE == true || reward.cond3 == true)
            {
                stars++;
            }
        }
        else
        {
            if(star_grade.STAR_TWO == true)
            {
                stars++;
            }

            if(star_grade.STAR_THREE == true)
            {
                stars++;
            }
        }

        // Get reward:
        MLevelStats levelStats = GetLevelStats();
        // The completion check below runs before BattleCompletedProcess reaches UnlockNextLevels
        // and its NewLevelUnlocked call.
        QuestService questService = EvbeDor.Service.Get<QuestService>();
        
        isRewarded = GameUtility.GetGamePlayer().CheckReward();

        //vanilla currency gain
        if (!questService.CheckLevelCompleted(qid))
        {
            diamonds_gained += levelStats.Diamond;
            stage_clear_diamond = levelStats.Diamond;
        }

        if(isRewarded == true)
        {
            // roll extra number of units
            Dictionary<uint, int> dictRewardUnits = levelStats.GetRewardUnits();
            // Each entry maps a unit stats id to a count; an entry with value 2 adds two separate
            // Unit objects.
            foreach(KeyValuePair<uint,int> pair in dictRewardUnits)
            {
                MUnit tmpUnit = EvbeDor.GameLoader.Instance.MetaDataManager.GetMetaObject(pair.Key, "unit_stats") as MUnit;
                for(int i = 0; i < pair.Value; ++i)
                {
                    // Unit Id
                    sg_units_gained.Add(new Unit(tmpUnit.ID));
                }
            }

            // roll extra number of mats
            Dictionary<uint, int> dictRewardMats = levelStats.GetEvoMatReward();
            // Materials use the same id-to-count scheme. One material object is added once per
            // count, so TallyRewards credits it that many times.
            foreach(KeyValuePair<uint,int> pair in dictRewardMats)
            {
                MEvolutionMaterial tmpMat = EvbeDor.GameLoader.Instance.MetaDataManager.GetMetaObject(pair.Key, "evo_material_list") as MEvolutionMaterial;
                for(int i = 0; i < pair.Value; ++i)
                {
                    sg_materials_gained.Add(tmpMat);
                }
            }

            sg_social_points += levelStats.RewardSocialPoints;
            sg_hero_power += levelStats.RewardHeroPower;
            sg_coins_gained += (uint)levelStats.RewardCoins;
            sg_diamonds_gained += levelStats.RewardDiamonds;
        }

        // Experience bonuses are percentages of levelStats.exp: with exp 150 and extraExpPlayer
        // 20, the player gets 150 + 30 = 180. Gold gets extraGold percent of coins_gained plus
        // extraGoldFlat, truncated by the uint cast.
        exp_gained += levelStats.exp;
        exp_gained += (int)((float)levelStats.exp * extraExpPlayer/100f);   // extra exp points from achievements
        unit_exp_gained += levelStats.UnitXPGain;
        unit_exp_gained += (int)((float)levelStats.exp * extraExpUnit/100f);   // extra exp points from achievements
        coins_gained += (uint)((float)(uint)coins_gained * extraGold/100f + extraGoldFlat); // extra gold from achievements

        // Only levels that grant diamonds wait for the server before paying out.
        if (levelStats.Diamond > 0 || levelStats.RewardDiamonds > 0)
        {
            PostBattleServerCall();
        }
        else
        {
            BattleCompletedProcess(true);
        }
    }

    /// <summary>
    /// Reports a quest win that includes diamonds. Online, it sends the mission id and flags and
    /// waits for BattleCompletedResponse behind a polling indicator. Offline with
    /// QuestStatus.m_warn_user set, it pays out locally with hasReward false. Otherwise a popup
    /// offers Retry, which calls this method again.
    /// </summary>
    private void PostBattleServerCall()
    {
        int postThreeStar = 0;
        int postSpecialReward = 1;

        if(true != EvbeDor.EvbeDorUtilities.IsNetworkNotAvailable())
        {
            // three_star_found is 1 only for exactly three stars.
            if(stars == 3)
            {
                postThreeStar = 1;
            }

            Rewards reward = GameUtility.GetGamePlayer().GetReward();
            if(stars == 3 && reward != null && reward.hasRewarded == false)
            {
                postSpecialReward = 1;
            }

            var params_dict = new Dictionary<string, object>();
            params_dict.Add("mission_id", qid);
            params_dict.Add("three_star_found", postThreeStar);
            params_dict.Add("level_reward_found", postSpecialReward);

            EvbeDor.Service.Get<EvbeDor.ServerService>().QuestComplete(params_dict, 0, new GalnovoAction(BattleCompletedResponse),false);
            EvbeDor.Service.Get<PopupService>().ShowPolling(string.Empty);
        }
        else
        {
            if(QuestStatus.m_warn_user == true)
            {
                BattleCompletedProcess(false);
            }
            else
            {
                PopupService popupService = EvbeDor.Service.Get<PopupService>();
                string buttonRetry = Text.Get("POSB_BATTLE_RESULT_RETRY", TextSubjectVerbAgreement.SINGULAR);

                popupService.ShowGeneralPopup(
                    Text.Get("POSB_BATTLE_RESULT", TextSubjectVerbAgreement.SINGULAR),
                    Text.Get("POSB_BATTLE_RESULT_MSG", TextSubjectVerbAgreement.SINGULAR),
                    ErrorType.OtherErrors,
                    buttonRetry,
                    new GalnovoAction((param) => 
                        {
                            EvbeDor.Service.Get<PopupService>().CloseTopestPopup();
                            PostBattleServerCall();
                        })
                    );
            }
        }
    }

    /// <summary>
    /// Shared payout step for quest wins. It hides any polling indicator, records whether the
    /// reward was obtained, credits everything through TallyRewards and unlocks the next levels. It
    /// then sends first-time-user analytics; when tutorialStep is 0 it returns right after, before
    /// the post-battle screen would open.
    /// </summary>
    private void BattleCompletedProcess(bool hasReward = true)
    {
        EvbeDor.Service.Get<PopupService>().HidePolling();
        GameUtility.GetGamePlayer().RewardObtained(hasReward);
        
        TallyRewards();
        
        //unlocking new level and paths
        UnlockNextLevels();

        AnalyticsManager.firstSwapTracked = false;
        if(GameUtility.GetGamePlayer().tutorialStep == 0)
        {
            AnalyticsManager.trackFirstTimeUserQuestExperience(17, "node_0_complete");
            return;
        }
        else if(false == EvbeDor.Service.Get<TutorialService>().TutorialComplete)
        {
            // While the tutorial is unfinished, nodes 1 to 5 each send their own fixed step and
            // other nodes send nothing.
            switch(GetLevelStats().NodeId)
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
            default:
                break;
            }

        }
        // causes current scene to go change to either end of battle result or game over
        if (victory)
        {
            // Opens the result screen only after a win and only when a PuzzleMain is found.
            PuzzleMain pm = UnityEngine.Object.FindObjectOfType(typeof(PuzzleMain)) as PuzzleMain;
            if(pm)
            {
                pm.ShowPostBattle();
            }
        }
    }

    /// <summary>
    /// Opens the level after the one just won, which comes from UnlockLocationId. If that level
    /// sits in another parent zone, the zone is fetched or created; otherwise the current zone's
    /// last played quest is updated. On a first clear, the next location is unlocked along the
    /// level's path and any forked locations open too. The final NewLevelUnlocked call runs
    /// whenever the method does not return early.
    /// </summary>
    private void UnlockNextLevels()
    {
        GameLoader gLoader = GameLoader.Instance;
        MetaManager metaManager = gLoader.MetaDataManager;
        
        QuestService questService = EvbeDor.Service.Get<QuestService>();
        
        MLevelStats levelCompleted = GetLevelStats();
        MLevelStats nextLevel = (MLevelStats)metaManager.GetMetaObject(levelCompleted.UnlockLocationId, "level_stats");
        ParentZone nextZone = null;
        
        // next parent zone
        if (nextLevel != null && nextLevel.ParentZoneId != levelCompleted.ParentZoneId)
        {  
            // NEW ZONE
            nextZone = GameUtility.GetGamePlayer().GetParentZone(nextLevel.ParentZoneId);
            // A zone the player has not seen yet is created through NewZoneUnlocked.
            if (nextZone == null)
            {
                nextZone = GameUtility.GetGamePlayer().NewZoneUnlocked(nextLevel.ParentZoneId);
            }
        }
        else
        {
            // same parent zone
            nextZone = GameUtility.GetGamePlayer().GetParentZone(levelCompleted.ParentZoneId);
            if(nextZone!=null)
            {
                nextZone.last_played_quest_id = levelCompleted.ID;
            }
        }
        
        // Nothing more is unlocked when there is no next level or zone; this return also skips
        // NewLevelUnlocked.
        if(levelCompleted == null || nextLevel == null || nextZone == null)
        {
            return;
        }
        
        // Path unlocking happens only for a level not yet completed, so replays do not move
        // reached_quest_id.
        if (!questService.CheckLevelCompleted(levelCompleted.ID))
        {
            nextZone.reached_quest_id = nextLevel.ID;
            nextZone.b_reached_quest_clicked = false;
            
            // unlocking new path
            uint pathID = nextZone.GetPathFromLocationID(levelCompleted.ID);
            // A path id from the zone comes first. Failing that, a level that is itself a path
            // node serves as the path; otherwise only a warning is logged.
            if (pathID != 0)
            {
                nextZone.UnlockNewLocation(pathID, nextLevel.ID);
            }
            else if (questService.IsPathNode(levelCompleted.ID))
            {
                nextZone.UnlockNewLocation(levelCompleted.ID, nextLevel.ID);
            }
            else
            {
                //Invalid Quest ID for path.
                D.Warn( string.Format("Node {0} is not assigned to any path. Possible save data error.", levelCompleted.NodeId));
            }
            
            // Each forked location is unlocked using its own id as both path and location.
            if (levelCompleted.HasForkedPath())
            {
                List<uint> forkedPath = levelCompleted.GetForkedLocations();
                foreach (uint forkedLocId in forkedPath)
                {
                    MLevelStats forkedLevelStats = metaManager.GetMetaObject(forkedLocId, "level_stats") as MLevelStats;
                    nextZone.UnlockNewLocation(forkedLevelStats.ID, forkedLevelStats.ID);
                }
            }
        }
        
        //just to make sure we don't double reward the player
        questService.NewLevelUnlocked(levelCompleted.ID);
    }

    /// <summary>
    /// Server reply to QuestComplete, where param[0] must be the HttpResponse. Success pays out
    /// with hasReward true; failure shows a popup whose retry posts the result again.
    /// </summary>
    private void BattleCompletedResponse(params object[] param)
    {
        EvbeDor.Service.Get<PopupService>().HidePolling();
        EvbeDor.HttpResponse response = param[0] as EvbeDor.HttpResponse;

        if (response.IsSuccess())
        {
            BattleCompletedProcess();
        }
        else
        {
            PopupService popupService = EvbeDor.Service.Get<PopupService>();
            string buttonRetry = Text.Get("POSB_BATTLE_RESULT_RETRY", TextSubjectVerbAgreement.SINGULAR);

            popupService.ShowGeneralPopup(
                Text.Get("POSB_BATTLE_RESULT", TextSubjectVerbAgreement.SINGULAR),
                Text.Get("POSB_BATTLE_RESULT_MSG", TextSubjectVerbAgreement.SINGULAR),
                ErrorType.OtherErrors,
                buttonRetry,
                new GalnovoAction((action) => 
                    {
                        EvbeDor.Service.Get<PopupService>().CloseTopestPopup();
                        PostBattleServerCall();
                    })
                );
        }
    }

    /// <summary>
    /// Credits everything gathered to the player and reports it. Each unit is checked against
    /// player knowledge before AddUnit, so show_units lists only units unknown until now and isNew
    /// is set to match. The analytics area is DUNGEON for events and MISSION otherwise. Pre-battle
    /// experience values are captured before AddEXP, unit experience goes to every formation slot,
    /// and both the plain and sg_ currencies are paid.
    /// </summary>
    private void TallyRewards()
    {
        // Logs the sg_ reward totals and ids for debugging.
        Debug.Log("-------------------------- rewards");
        Debug.Log(sg_diamonds_gained);
        Debug.Log(sg_coins_gained);
        Debug.Log(sg_hero_power);
        Debug.Log(sg_social_points);

        Debug.Log("unit");
        foreach (Unit u in sg_units_gained)
        {
            Debug.Log(""+u.unit_id);
        }
        Debug.Log("mat");
        foreach (MEvolutionMaterial m in sg_materials_gained)
        {
            if(m!=null)
                Debug.Log(""+m.ID);
        }

        show_units = new List<uint>();

        GamePlayer player = GameUtility.GetGamePlayer();

        //units, unit cards, and evo items
        if (units_gained!=null && units_gained.Count>0)
        {
            foreach (Unit u in units_gained)
            {
                bool isNew = false;
                MUnit uni = u.getMetaUnit();

                // Knowledge is checked before AddUnit, so it reflects the player's state before
                // this payout.
                if(player.GetPlayerUnitKnowledge(uni.ID) == UnitKnowledgeType.Unknown)
                {
                    show_units.Add(u.getMetaUnit().ID);
                    isNew = true;
                }

                Unit result = GameUtility.GetGamePlayer().AddUnit(u.getMetaUnit());
                result.isNew = isNew;

                // sync rewards collection with UNITID (1st) and PLAYERUNITID (2nd) for Analytics
                if (QuestStatus.isEvent)
                {
                    AnalyticsManager.trackUnit(result.unit_id,result.ID,TrackingConstants.AREA.DUNGEON,1);
                }
                else
                {
                    AnalyticsManager.trackUnit(result.unit_id,result.ID,TrackingConstants.AREA.MISSION,1);
                }
            }
        }
        if (sg_units_gained!=null && sg_units_gained.Count>0)
        {
            foreach (Unit u in sg_units_gained)
            {
                bool isNew = false;
                MUnit uni = u.getMetaUnit();

                if(player.GetPlayerUnitKnowledge(uni.ID) == UnitKnowledgeType.Unknown)
                {
                    show_units.Add(u.getMetaUnit().ID);
                    isNew = true;
                }

                Unit result = GameUtility.GetGamePlayer().AddUnit(u.getMetaUnit());
                result.isNew = isNew;

                // sync rewards collection with UNITID (1st) and PLAYERUNITID (2nd) for Analytics
                if (QuestStatus.isEvent)
                {
                    AnalyticsManager.trackUnit(result.unit_id,result.ID,TrackingConstants.AREA.DUNGEON,1);
                }
                else
                {
                    AnalyticsManager.trackUnit(result.unit_id,result.ID,TrackingConstants.AREA.MISSION,1);
                }
            }
        }
        if (materials_gained!=null && materials_gained.Count>0)
        {
            foreach (MEvolutionMaterial m in materials_gained)
            {
                if (m!=null)
                {
                    // Each material entry adds a count of 1, so repeated entries are added
                    // repeatedly.
                    EvolutionItem result = GameUtility.GetGamePlayer().AddEvolutionItem(m.ID, 1, true);

                    // sync rewards collection with UNITID (1st) and PLAYERUNITID (2nd) for Analytics
                    if (QuestStatus.isEvent)
                    {
                        AnalyticsManager.trackItems(result.itemId,result.ID,TrackingConstants.ITEM_TYPE.CONSUMABLE,TrackingConstants.AREA.DUNGEON,1);
                    }
                    else
                    {
                        AnalyticsManager.trackItems(result.itemId,result.ID,TrackingConstants.ITEM_TYPE.CONSUMABLE,TrackingConstants.AREA.MISSION,1);
                    }
                }
            }
        }
        if (sg_materials_gained!=null && sg_materials_gained.Count>0)
        {
            foreach (MEvolutionMaterial m in sg_materials_gained)
            {
                if (m!=null)
                {
                    EvolutionItem result = GameUtility.GetGamePlayer().AddEvolutionItem(m.ID, 1, true);

                    // sync rewards collection with UNITID (1st) and PLAYERUNITID (2nd) for Analytics
                    if (QuestStatus.isEvent)
                    {
                        AnalyticsManager.trackItems(result.itemId,result.ID,TrackingConstants.ITEM_TYPE.CONSUMABLE,TrackingConstants.AREA.DUNGEON,1);
                    }
                    else
                    {
                        AnalyticsManager.trackItems(result.itemId,result.ID,TrackingConstants.ITEM_TYPE.CONSUMABLE,TrackingConstants.AREA.MISSION,1);
                    }
                }
            }
        }

        prevPlayerEXP = player.exp;
        prevPlayerLevel = player.level;
        prevSocialPoints = player.social_currency;



        int totalCharacterHP = 0;
        List<Unit> unitsInFormation = player.GetSelectedFormation();
        if (unitsInFormation!=null)
        {
            // The snapshot is taken in its own loop before any AddUnitExp call, so every entry
            // holds pre-battle experience.
            prevUnitEXP = new List<int>();
            foreach (Unit u in unitsInFormation) {

                if (u!=null)
                    prevUnitEXP.Add(u.exp);
                else
                    prevUnitEXP.Add(0);
            }

            // Every formation slot, filled or not, is passed to AddUnitExp with the full
            // unit_exp_gained. HP is summed only for filled slots, after their experience is
            // added.
            foreach (Unit u in unitsInFormation) {
                player.AddUnitExp(u, (int)(unit_exp_gained));
                if (u!=null)
                {
                    totalCharacterHP += u.GetTotalHP();
                }
            }
        }



        // playerLevelUp keeps the result of AddEXP for the level-up analytics below.
        playerLevelUp = player.AddEXP((int)exp_gained);
        // Gold, social currency and hero power are each paid from both the plain and the sg_
        // fields.
        player.AddCoins((uint)coins_gained);
        player.AddCoins(sg_coins_gained);
        player.AddSocialCurrency(social_points);
        player.AddHeroPower(hero_power);
        player.AddSocialCurrency(sg_social_points);
        player.AddHeroPower(sg_hero_power);


        // Level stats are fetched again by qid through QuestService. A null result skips the
        // mission analytics but not the resource tracking further down.
        MLevelStats levelStats = EvbeDor.Service.Get<QuestService>().GetLevelById(qid);


        BattleAchievementTracker achievementTracking = BattleAchievementTracker.Instance;

        // The mission analytics read unitsInFormation[0], so they need a non-null formation with
        // slot 0 filled. Skill use counts are cleared after they are sent, so the next battle
        // starts from zero.
        if(null != achievementTracking && null != levelStats)
        {
            // ===
            AnalyticsManager.trackMissionMaterialsGained(QuestStatus.isEvent,
                                                         levelStats,
                                                         unitsInFormation[0].unit_id,
                                                         materials_gained);
            // ===
            AnalyticsManager.trackMissionUnitsGained(QuestStatus.isEvent,
                                                     levelStats,
                                                     unitsInFormation[0].unit_id,
                                                     units_gained);
            
            // ===
            // MISSION HERO SKILLS USED
            AnalyticsManager.trackMissionHeroSkillsUsed(QuestStatus.isEvent,
                                                        levelStats,
                                                        (int)((uint)QuestStatus.m_currenthID),
                                                        achievementTracking.HeroSkillsUsed);
            
            // ===
            // MISSION UNIT SKILLS USED
            foreach(KeyValuePair<uint, int> pair in achievementTracking.skillUses)
            {
                AnalyticsManager.trackMissionUnitSkillsUsed(QuestStatus.isEvent,
                                                            levelStats,
                                                            pair.Key, 
                                                            pair.Value);
            }
            achievementTracking.skillUses.Clear();

            // ===
            // PLAYER LVUP
            if (playerLevelUp)
            {
                AnalyticsManager.trackPlayerLevelUp(QuestStatus.isEvent,
                                                    levelStats,
                                                    unitsInFormation[0].unit_id,
                                                    player.level);
            }

            // ===
            AnalyticsManager.trackMissionStarGrading(QuestStatus.isEvent, // event ? else normal
                                                     levelStats,
                                                     star_grade); // star grade
            // ===
            if (victory)
            {
                // Remaining HP is the end-of-battle ratio times the summed formation HP: 0.5 of
                // 2000 gives 1000, reported as 1000/2000.
                int currentCharacterHP = (int)(achievementTracking.HPRatioOnEnd * (float)totalCharacterHP);
                
                string currentHPxTotalHP = currentCharacterHP+"/"+totalCharacterHP;
                
                AnalyticsManager.trackMissionSuccess(QuestStatus.isEvent,
                                                     levelStats,
                                                     unitsInFormation[0].unit_id,
                                                     currentCharacterHP,
                                                     currentHPxTotalHP,
                                                     (int)exp_gained,
                                                     (uint)coins_gained);
            }
        }
        else 
        {
            D.Warn("null != battleAchievementTracker && null != levelStats");
        }

        //DIAMONDS
        AnalyticsManager.trackResourceEarning(TrackingConstants.EARN_EVENT.BATTLE, 
                                              TrackingConstants.RESOURCE_TYPE.PREMIUM_CURRENCY, 
                                              TrackingConstants.RESOURCE_SUB_TYPE.FREE, 
                                              (int)diamonds_gained,
                                              false,
                                              (int)diamonds_gained,
                                              0,
                                              string.Empty,
                                              0L,
                                              0L,
                                              TrackingConstants.INBOX_TYPE.DEFAULT,
                                              QuestStatus.isEvent,
                                              levelStats);

        // Gold and social points are reported the same way as the diamonds above, each as a battle
        // earning, even when the amount is zero.
        AnalyticsManager.trackResourceEarning(TrackingConstants.EARN_EVENT.BATTLE, 
                                              TrackingConstants.RESOURCE_TYPE.GOLD, 
                                              TrackingConstants.RESOURCE_SUB_TYPE.DEFAULT, 
                                              (int)(uint)coins_gained,
                                              false,
                                              (int)(uint)coins_gained,
                                              0,
                                              string.Empty,
                                              0L,
                                              0L,
                                              TrackingConstants.INBOX_TYPE.DEFAULT,
                                              QuestStatus.isEvent,
                                              levelStats);

        AnalyticsManager.trackResourceEarning(TrackingConstants.EARN_EVENT.BATTLE, 
                                              TrackingConstants.RESOURCE_TYPE.SOCIAL_POINTS, 
                                              TrackingConstants.RESOURCE_SUB_TYPE.DEFAULT, social_points,
                                              false,
                                              social_points,
                                              0,
                                              string.Empty,
                                              0L,
                                              0L,
                                              TrackingConstants.INBOX_TYPE.DEFAULT,
                                              QuestStatus.isEvent,
                                              levelStats);
    }

    /// <summary>
    /// Lists every distinct enemy the level can field, keyed by mob or boss id, without rolling any
    /// chances. Each non-final wave scans the mob_group rows of NormalMobGroupId that have a
    /// positive id and rate. The final wave adds the bosses of FinalBossGroupId unless ebd is 0 and
    /// bIgnoreBossDrop is false. Example: with 3 waves, the mobs are scanned twice but each id is
    /// added once, then the bosses.
    /// </summary>
    public static Dictionary<uint,MobUnit> GetMobs(uint _qid,bool bIgnoreBossDrop=false)
    {
        Dictionary<uint,MobUnit> mobs = new Dictionary<uint, MobUnit>();
        MLevelStats levelStats = GetLevelStats(_qid);
        int waves = levelStats.MaxBattleWaveCount;

        for (int i = 0; i < waves; i++)
        {
            if(i+1==waves)
            {
                // Boss
                if(levelStats.ebd==0 && !bIgnoreBossDrop) continue;

                // Boss rows whose id is already present are skipped, so each boss appears once.
                MetaTable<MBossGroup> uTable = (MetaTable<MBossGroup>)GameUtility.GetMetaManager().GetMetaTable("boss_group");
                if (uTable!=null && uTable.data!=null)
                {
                    foreach (KeyValuePair<string, MBossGroup> pair in uTable.data)
                    {					
                        MBossGroup m = pair.Value;
                        if(m.GroupId==levelStats.FinalBossGroupId && m.BossId>0 && !mobs.ContainsKey(m.BossId))
                        {
                            BossUnit boss = new BossUnit(levelStats.BossLevelDifficulty,m.BossId,m.ID);
                            mobs.Add(m.BossId,boss);
                        }
                    }
                }
            }
            else
            {
                MetaTable<MMobGroup> mTable = (MetaTable<MMobGroup>)GameUtility.GetMetaManager().GetMetaTable("mob_group");
                if (mTable!=null && mTable.data!=null)
                {
                    foreach (KeyValuePair<string, MMobGroup> pair in mTable.data)
                    {					
                        MMobGroup m = pair.Value;
                        if(m.GroupId==levelStats.NormalMobGroupId && m.mob_id>0 && m.Rate>0)
                        {
                            // The first row seen for a mob id wins; later rows with the same id
                            // are ignored.
                            if(!mobs.ContainsKey(m.mob_id))
                            {
                                MobUnit mob = new MobUnit(levelStats.MobLevelDifficulty,m.mob_id,m.ID);
                                mobs.Add(m.mob_id,mob);
                            }
                        }
                    }
                }
            }
        }

        return mobs;
    }


    /// <summary>
    /// Rebuilds the waves from event_data, which must already be set. Each server unit becomes a
    /// fresh MobUnit or BossUnit at this level's difficulty, keeping its unit id and reward item;
    /// mobs come before bosses within a wave. The location comes from the argument, or from the
    /// selected location when the argument is 0.
    /// </summary>
    public void CreateEventBattleWaves(uint _location_id=0)
    {
        uint locationID;
        if(_location_id>0)
        {
            locationID=_location_id;
        }
        else
        {
            locationID = QuestStatus.m_selected_location_data.LocationId;
        }

        MLevelStats levelStats = GetLevelStats(locationID);

        waves = new List<WaveData>();

        D.Log("CreateEventBattleWaves "+event_data.battle_data.Count+" waves");

        foreach (WaveData w in event_data.battle_data)
        {
            List<MobUnit> unitsInWave = new List<MobUnit>();
            if (w.mobUnits!=null && w.mobUnits.Count>0)
            {
                foreach(MobUnit u in w.mobUnits)
                {
                    // gi is overwritten with gmi on the event data's own unit before the copy is
                    // made, so the source objects change as well.
                    u.gi = u.gmi;
                    MobUnit mob = new MobUnit(levelStats.MobLevelDifficulty,u.unit_id,u.gi);
                    mob.reward_item = u.reward_item;
                    unitsInWave.Add(mob);
                }
            }
            if (w.bossUnits!=null && w.bossUnits.Count>0)
            {
                foreach(MobUnit u in w.bossUnits)
                {
                    u.gi = u.gmi;
                    BossUnit boss = new BossUnit(levelStats.BossLevelDifficulty,u.unit_id,u.gi);
                    boss.reward_item = u.reward_item;
                    unitsInWave.Add(boss);
                }
            }

            WaveData wave = new WaveData(unitsInWave);
            waves.Add(wave);
        }
    }



    /// <summary>
    /// Rolls the quest waves from level stats. Every wave but the last gets MaxMobInBattleWave mobs
    /// chosen by weighted chance from NormalMobGroupId, and the last wave holds every boss of
    /// FinalBossGroupId. The method also loads the loot table. A missing metadata table logs an
    /// error and that wave is not added, leaving fewer waves.
    /// </summary>
    private void CreateBattleWaves()
    {
        uint questID = qid;
        D.Log("Quest Id is "+questID);
        MLevelStats levelStats = GetLevelStats();
        int totalBattleWave = levelStats.MaxBattleWaveCount;

        waves = new List<WaveData>(totalBattleWave);
        D.Log("Total Waves are "+totalBattleWave);


        lootTable = levelStats.GetLootItems();
        foreach (MMasterLoot w in lootTable)
        {
            D.Log(""+w.ToString());
        }

        for (int i = 0; i < totalBattleWave; i++)
        {
            if(i+1!=totalBattleWave)
            {
                int perWaveMobCount = levelStats.MaxMobInBattleWave;

                D.Log("Mob count in wave: "+perWaveMobCount);
                MetaTable<MMobGroup> uTable = (MetaTable<MMobGroup>)GameUtility.GetMetaManager().GetMetaTable("mob_group");
                if (uTable!=null && uTable.data!=null)
                {
                    // Rows are filtered by group and positive mob id, and their rates sum to the
                    // range of the roll.
                    int totalMobRate = 0;

                    List<MMobGroup> mobsInTable = new List<MMobGroup>();
                    foreach (KeyValuePair<string, MMobGroup> pair in uTable.data)
                    {					
                        MMobGroup m = pair.Value;
                        if(m.GroupId==levelStats.NormalMobGroupId && m.mob_id>0)
                        {
                            totalMobRate += m.Rate;
                            mobsInTable.Add(m);
                        }
                    }

                    // Sorting fixes the order in which the cumulative walk visits rows, so the
                    // same roll always maps to the same mob.
                    mobsInTable.Sort(MMobGroup.CompareMobs);
                    List<MobUnit> mobsInWave = new List<MobUnit>(perWaveMobCount);

                    for (int j = 0; j < perWaveMobCount; j++)
                    {
                        // Weighted pick: the integer roll falls from 0 up to but not including
                        // totalMobRate, and the walk adds rates until the running sum passes it.
                        // With rates 10 and 30 the total is 40, and a roll of 25 passes at 40,
                        // choosing the second mob. A row with rate 0 never raises the sum, so it
                        // is never chosen. If no row passes, as when every rate is 0, the slot
                        // stays empty and the wave gets fewer mobs.
                        float randomNum = UnityEngine.Random.Range(0, totalMobRate);
                        float pick = 0;

                        foreach (MMobGroup m in mobsInTable)
                        {
                            pick += m.Rate;
                            if (randomNum < pick)
                            {
                                D.Log("Adding units "+m.ID+" "+randomNum+" "+pick);
                                MobUnit mob = new MobUnit(levelStats.MobLevelDifficulty,m.mob_id,m.ID);
                                mobsInWave.Add(mob);
                                break;
                            }
                        }
                    }

                    WaveData wave = new WaveData(mobsInWave);
                    waves.Add(wave);
                }
                else
                {
                    D.Error("There is no data available for Boss!!!");
                }
            }
            else
            {
                // All matching bosses go into the single final wave; no chance is rolled.
                MetaTable<MBossGroup> uTable = (MetaTable<MBossGroup>)GameUtility.GetMetaManager().GetMetaTable("boss_group");
                if (uTable!=null && uTable.data!=null)
                {
                    
                    List<MBossGroup> bossesInTable = new List<MBossGroup>();
                    foreach (KeyValuePair<string, MBossGroup> pair in uTable.data)
                    {					
                        MBossGroup m = pair.Value;
                        if(m.GroupId==levelStats.FinalBossGroupId && m.BossId>0)
                        {
                            bossesInTable.Add(m);
                        }
                    }
                    bossesInTable.Sort(MMobGroup.CompareMobs);
                    
                    List<MobUnit> mobsInWave = new List<MobUnit>(bossesInTable.Count);
                    foreach (MBossGroup m in bossesInTable)
                    {
                        D.Log(string.Format("for Wave {0} Boss {1} is selected",i,m.BossId));
                        BossUnit boss = new BossUnit(levelStats.BossLevelDifficulty,m.BossId,m.ID);
                        mobsInWave.Add(boss);
                    }
                    WaveData wave = new WaveData(mobsInWave);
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
    /// Compact debug summary that includes the counts of units_gained and materials_gained.
    /// </summary>
    public override string ToString()
    {
        return string.Format(
            "[BattleData] curr_wave {0} | turns_taken {1} | coins_gained {2} | units_gained {3} | mats_gained {4} | hp_wave_start {5} | hp_max {6}",
            curr_wave, turns_taken, coins_gained, units_gained.Count, materials_gained.Count, hp_wave_start, hp_max);
    }
    /// <summary>
    /// True only for the listed level ids; any other qid counts as a normal level.
    /// </summary>
    public bool isTutorial()
    {
        if (qid == 24000101 ||
            qid == 24000202 ||
            qid == 24000303 ||
            qid == 24000404 ||
            qid == 24000505  ||
            qid == 2400011011  ||
            qid == 2400011016
           )
        {
            return true;
        }
        return false;
    }
}
