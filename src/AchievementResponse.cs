/*
 * Data holders for achievements: a per-achievement record, a nested listing returned with player
 * data, newly completed achievements keyed by string, and a claim result. None of these classes
 * has logic; all are public fields marked Serializable.
 */
using System;
using System.Collections.Generic;

    [Serializable]
    public sealed class AchievementRecieveData
    {

        public int count;
        public bool completed;
        public bool claimed;
        public int progress;
        public int coin_prize;
        public int medals;
    }

    [Serializable]
    public sealed class AchievementReceiveList
    {
        /// <summary>
        /// first string represents the achievement type, and the second string represents the acievement title
        /// </summary>
        public Dictionary<string, Dictionary<string, AchievementRecieveData>> achievements;

         public PlayerData player_data;
    }

    [Serializable]
    public sealed class NewlyUnlockAchievementList
    {
        public Dictionary<string, AchievementRecieveData> newly_completed_achievements;
    }
    
    [Serializable]
    public sealed class ClaimAchievementResponse
    {
        /// <summary>
        /// The reward uses the same per-achievement record type, so count, progress and the
        /// completed and claimed flags sit beside coin_prize and medals.
        /// </summary>
        public AchievementRecieveData rewards;
        public PlayerData player_data;
    }
