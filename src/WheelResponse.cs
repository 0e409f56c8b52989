using System;

/// <summary>
/// WheelData and DailySpin each carry their own wheels array of strings under the same key name.
/// </summary>
[Serializable]
    public sealed class WheelData
    {
        public int diamond_cost;
        public string[] wheels;
        public int remaining_spin_number;
        public float vip_multiplier;
        public bool has_free_wheel_spin;
    }

    [Serializable]
    public sealed class WheelResult
    {
        public int diamond_cost;
        public DailySpin daily_spin;
        public int remaining_spin_number;
        public int current_coins;
        /// <summary>
        /// When greater than 0 means theres free spin remaining, and this value represent the number of seconds to wait before the countdown finish
        /// </summary>
        public float free_wheel_spin_seconds_to_wait;
        
    }

    /// <summary>
    /// friend_bonus and return_bonus are numbers but daily_bonus is text; parse it before adding.
    /// </summary>
    [Serializable]
    public sealed class DailySpin
    {
        public int friend_bonus;
        public int stop_position;
        public string daily_bonus;
        public int return_bonus;
        public string[] wheels;
        public int daily_login_times;
        public int friends;
    }
