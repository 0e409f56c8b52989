/*
 * Data shapes for tournaments: one ranking row per player, a live update that bundles the ranking
 * with player data and the seconds left, past-tournament summaries, and the results of a single
 * past tournament. TournamentData serves both the live ranking and those detailed results, so both
 * use one row shape.
 */
using System;
using System.Collections.Generic;

    [Serializable]
    public sealed class TournamentData
    {
        public int ranking;
        public int prize;
        public string name;
        public string image;
        public string game_user_id;
        public int score;
        public List<BoostStatus> boost_status;
        public int vip_rank;
        public VipStatus vip_status;
    }

    [Serializable]
    public sealed class TournamentUpdate
    {
        /// <summary>
        /// The field is named ranking but holds the whole list of rows, and each row also carries
        /// its own ranking number.
        /// </summary>
        public List<TournamentData> ranking;
        public PlayerData player_data;
        public int remaining_seconds;
    }

    [Serializable]
    public sealed class TournamentHistoryData
    {
        public int ranking;
        public string machine_name;
        public string tournament_rule;
        public bool is_ended;
        public int total_player_number;
        /// <summary>
        /// The date is kept as a string, so it must be parsed before any time arithmetic.
        /// </summary>
        public string date;
        public int species;
        public int tournament_id;
        public int prize;
        public int themeId;
        //This indicates whether reward have been claimed
        public bool prize_claimed;
    }

    [Serializable]
    public sealed class TournamentHistoryResponse
    {
        public List<TournamentHistoryData> tournament_histories;
    }

    [Serializable]
    public sealed class TournamentHistoryDetail
    {
        public List<TournamentData> tournament_results;
    }
