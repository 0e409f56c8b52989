using System;
using System.Collections.Generic;

/// <summary>
/// Login, tournament, free-coin, achievement and leaderboard replies all reuse this record, and any
/// field a reply does not send stays 0, null or false.
/// </summary>
[Serializable]
 public sealed class PlayerData
        {
            public float exp_percent;
            public int line;
            public int min_bet_per_line;
            public int max_bet_per_line;
            public int[] bet_stops;
            public int[] bet_stops_vip;
            /// <summary>
            /// this is the playerId come with "PlayerFinalData" of in "PlayerLoginResponse" you will use this for chat.
            /// </summary>
            public int id;
            /// <summary>
            /// use this as the main player id. for most of the function in the slot machines enigne that will take a playerId it will refer to this one. 
            /// </summary>
            public string game_user_id;
            public string name;
            public string image;
            public int level;
            /// <summary>
            /// exp is a long while level is an int, so keep exp in 64-bit arithmetic.
            /// </summary>
            public long exp;
            /// <summary>
            /// Rep level. (refer to VIP level).
            /// </summary>
            public int reputation;
            public int gold;
            /// <summary>
            /// the amount of friend this user has.
            /// </summary>
            public int friends_count;
            /// <summary>
            /// Total amount that you won + total amount that you lost in slot machines engine.
            /// </summary>
            public long lifetime_earnings;
            /// <summary>
            /// Total amount of time that this user played spinning the reel in slot machines engine.
            /// </summary>
            public long lifetime_spins;
            /// <summary>
            /// the remaining fruit wheel spin reward.
            /// </summary>
            public int wheel_remaining_spins;
            /// <summary>
            /// time zone of the player.
            /// </summary>
            public int timezone;
            /// <summary>
            /// current/remaining diamond of the player.
            /// </summary>
            public int diamond;
            public int diamonds_purchased;
            /// <summary>
            /// Button label on fruit wheel spin prizes.
            /// </summary>
            public string status_message;
            /// <summary>
            /// vip_rank sits beside vip_status.current_rank; both come from the server and neither
            /// is derived from the other here.
            /// </summary>
            public int vip_rank;
            public VipStatus vip_status;
            public Machine current_machine;
            public List<BoostStatus> boost_status;
            public string most_played_machine;
            public string relationship;
            public List<TournamentHistory> tournament_history;
            /// <summary>
            /// The key keeps this exact spelling; correcting it would stop the flag being read.
            /// </summary>
            public bool is_lifeline_promot_eligible;
            public List<int> unlocked_special_machines;
            /// <summary>
            /// The achievement title list of the player, only used for friend list
            /// </summary>
            public string[] achievement_title;
			public int medals;
			public int rank;
			public int score;
        }
