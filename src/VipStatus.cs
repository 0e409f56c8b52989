using System;

/// <summary>
/// Friends and tournament entries carry this same record, not only the player's own data.
/// </summary>
[Serializable]
    public sealed class VipStatus
    {
        /// <summary>
        /// Number of spins with single reel standby needed to rank up
        /// </summary>
        public int sssr_to_next_level;
        public int current_sssr;
        public int current_rank;
        public int diamonds_purchased_of_this_rank;
        public string rank_up_criteria;
    }
