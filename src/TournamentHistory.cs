using System;

/// <summary>
/// Represents the data of past tournaments that player have joined that is embedded in the Player Final Message.
/// </summary>
[Serializable]
    public sealed class TournamentHistory
    {
        public int ranking;
        public int prize;
        /// <summary>
        /// themeId is camelCase, unlike the other keys; the field must keep that exact spelling to
        /// be filled.
        /// </summary>
        public int themeId;
        public int tournament_id;
        public int entry_fee;
        public int unlock_level;
        public string machine_name;
        public string tournament_rule;
        public bool is_ended;
    }
