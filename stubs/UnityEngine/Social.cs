/*
 * Stand-in for the Unity engine: Social (Game Center / Google Play through UnityEngine.SocialPlatforms). Plain:
 * the local user never signs in, reports and achievement loads answer failure/none, UIs show nothing.
 */
using System;

namespace UnityEngine.SocialPlatforms
{
	public interface ILocalUser
	{
		bool authenticated { get; }
		void Authenticate(Action<bool> callback);
	}

	public interface IAchievement
	{
		string id { get; set; }
		double percentCompleted { get; set; }
		bool completed { get; }
	}

	public interface ISocialPlatform
	{
		ILocalUser localUser { get; }
	}
}

namespace UnityEngine.SocialPlatforms.Impl
{
	public class LocalUser : ILocalUser
	{
		public bool authenticated { get { return false; } }

		// sign-in never signs in
		public void Authenticate(Action<bool> callback) { callback?.Invoke(false); }
	}
}

namespace UnityEngine.SocialPlatforms.GameCenter
{
	public class GameCenterPlatform : ISocialPlatform
	{
		readonly ILocalUser m_User = new Impl.LocalUser();

		public ILocalUser localUser { get { return m_User; } }

		public static void ShowDefaultAchievementCompletionBanner(bool value) { }
	}
}

namespace UnityEngine
{
	using UnityEngine.SocialPlatforms;

	public static class Social
	{
		public static ISocialPlatform Active { get; set; } = new SocialPlatforms.GameCenter.GameCenterPlatform();
		public static ILocalUser localUser { get { return Active.localUser; } }

		/// <summary>
		/// Unity passes these calls on to Social.Active, but these ignore it, so a platform
		/// assigned to Active is reached only through localUser.
		/// </summary>
		public static void ShowAchievementsUI() { }
		public static void ShowLeaderboardUI() { }
		public static void ReportScore(long score, string board, Action<bool> callback) { callback?.Invoke(false); }
		public static void ReportProgress(string achievementID, double progress, Action<bool> callback) { callback?.Invoke(false); }
		public static void LoadAchievements(Action<IAchievement[]> callback) { callback?.Invoke(new IAchievement[0]); }
	}
}
