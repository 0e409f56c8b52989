/*
 * Stands in for the Google Play Games plug-in's PlayGamesPlatform. Sign-in never signs in, so
 * there is nothing to sign out of.
 */

namespace GooglePlayGames
{
	public class PlayGamesPlatform
	{
		static PlayGamesPlatform s_instance;

		public static PlayGamesPlatform Activate()
		{
			return s_instance ?? (s_instance = new PlayGamesPlatform());
		}

		public void SignOut()
		{
		}
	}
}
