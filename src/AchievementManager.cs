/*
 * Reports the player's milestones (rank, cleared levels, gacha draws, unit level-ups and
 * evolutions) as achievement progress through NativeGameServicesManager. The achievement names are
 * the IDs set up for the game in the platform's console; nothing is sent unless the player has
 * signed in to the platform.
 */
public static class AchievementManager
{
	/// <summary>Sets the achievement for reaching player rank <paramref name="level"/>.</summary>
	public static void UpdateRankUp(int level)
	{
		NativeGameServicesManager.Instance.ReportAchievementProgress("rank_" + level, 100f);
	}

	/// <summary>Sets the achievement for clearing the level at map node <paramref name="nodeId"/>.</summary>
	public static void levelCompleted(int nodeId)
	{
		NativeGameServicesManager.Instance.ReportAchievementProgress("level_" + nodeId, 100f);
	}

	/// <summary>Adds one draw to the gacha achievement.</summary>
	public static void UpdateGacha()
	{
		NativeGameServicesManager.Instance.AddAchievementProgress("gacha", 1f);
	}

	/// <summary>Sets the achievement for raising a unit to <paramref name="level"/>.</summary>
	public static void UnitLevelUp(int level)
	{
		NativeGameServicesManager.Instance.ReportAchievementProgress("unit_level_" + level, 100f);
	}

	/// <summary>Sets the achievement for evolving a unit to rarity <paramref name="rarityTier"/>.</summary>
	public static void UnitEvolve(int rarityTier)
	{
		NativeGameServicesManager.Instance.ReportAchievementProgress("unit_evolve_" + rarityTier, 100f);
	}
}
