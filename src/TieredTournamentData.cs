/*
 * Data shapes for tiered tournaments: a reward entry with a rank range and a coin reward,
 * tournament info with its reward lists and timers, and a leaderboard of top and nearby players.
 * The promotion class declares no fields.
 */
using System.Collections.Generic;

public sealed class Reward
{
    public int coin;
    public bool success;
}

public sealed class TieredTournamentReward
{
    public int end_rank;
    public string primary_reward;
    public int start_rank;
    public Reward reward;
    public int final_victory_point;
    public int tournament_id;
    public int final_rank;
}

public sealed class TieredTournamentPromotion
{
}

public sealed class TieredTournamentInfo
{
    /// <summary>
    /// Both lists use the same entry type, so a claimed entry and an unclaimed entry differ only in
    /// which list holds them.
    /// </summary>
    public List<TieredTournamentReward> rewards;
    public List<TieredTournamentReward> unclaimed_rewards;
    public int rank;
    public bool has_joined;
    public int victory_point;
    public int current_tournament_ends_after;
    public bool is_running;
    public int next_tournament_starts_after;
}

public sealed class TieredTournamentLeaderboard
{
    /// <summary>
    /// Leaderboard rows reuse PlayerData, which carries rank, score and medals fields.
    /// </summary>
    public List<PlayerData> top_players_list;
    public bool has_joined;
    public List<PlayerData> nearby_players_list;
    public bool is_running;
}
