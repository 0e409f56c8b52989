/*
 * Describes one friend as a flat record: profile fields, level, achievements, earnings, VIP and
 * gift state, and a list of active boosts.
 */
using System;
using System.Collections.Generic;

[Serializable]
    public sealed class FriendData
    {
        public int achievements;
        public VipStatus vip_status;
        public GiftStatus gift_status;
        public string name;
        public int level;
        public string image;
        public string game_user_id;
        public long lifetime_earnings;
        public List<BoostStatus> boost_status;
        public int vip_rank;
    }
