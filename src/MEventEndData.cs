using System.Collections.Generic;

/// <summary>
/// A plain data holder for an event battle's results and rewards, with no serialization methods.
/// </summary>
public class MEventEndData
{
	public uint event_mission_id;
	public int completed;
	public int current_wave;
	public int stars;
	public int primary_currency;
	public List<RewardItem> reward_list;
	public LevelRewards level_rewards;
	public LevelRewards zone_rewards;

	public MEventEndData()
	{
	}
}
