/*
 * Posts the player's rank and furthest cleared map node to the platform leaderboards through
 * NativeGameServicesManager; nothing is sent unless the player has signed in to the platform.
 */
public static class LeaderboardManager
{
	const string RANK_BOARD = "rank";
	const string PROGRESS_BOARD = "progress";

	public static void UpdateRankUp(int level)
	{
		NativeGameServicesManager.Instance.ReportScore(level, RANK_BOARD);
	}

	public static void levelCompleted(int nodeId)
	{
		NativeGameServicesManager.Instance.ReportScore(nodeId, PROGRESS_BOARD);
	}
}
