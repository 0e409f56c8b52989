/*
 * Carries the player payload: chat authentication parameters, player data, the friend list, the
 * balance, unlocked machine ids and ticker text grouped under string keys. The chat parameters
 * form their own class, so they are passed on as one object.
 */
using System;
using System.Collections.Generic;

[Serializable]
    public sealed class ChatAuthentication
    {
        public string app_id;
        public string state;
        public string nonce;
        public string hashcode;
        public string timestamp;
        public string temp;
    }

    [Serializable]
    public sealed class PlayerResponse
    {
        public ChatAuthentication chat_parameters;
        public PlayerData player_data;
        public List<FriendData> friends;
        public int current_balance;
        public List<int> unlocked_machines;
        public Dictionary<string, string[]> ticker_bar;
    }
