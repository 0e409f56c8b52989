/*
 * Holds a free-coin result: a list of ints, the coins claimed and the updated player data.
 */
using System;
using System.Collections.Generic;

    [Serializable]
    public sealed class FreeCoinData
    {
        public List<int> free_coin_10min;
        public int coins_claimed;
        public PlayerData player_data;
    }
