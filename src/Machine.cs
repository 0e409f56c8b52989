using System;

[Serializable]
    public sealed class Machine
    {
        /// <summary>
        /// Display name of the machine
        /// </summary>
        public string machine_name;
        /// <summary>
        /// Bet per line
        /// </summary>
        public int entry_fee;
        /// <summary>
        /// This is text, not a bool, so compare it against the server's exact value.
        /// </summary>
        public string single_or_tournament;
        public int machine_id;
        public int level_required;
    }
