namespace GooglePlayGames
{
	/// <summary>
	/// Plugin and client version.
	/// </summary>
	public class PluginVersion
	{
		/// <summary>
		/// The version integer of the plugin.
		/// </summary>
		public const int VersionInt = 2306;
		/// <summary>
		/// The string form is kept beside the integer form, and both should describe the same
		/// release when either is changed.
		/// </summary>
		public const string VersionString = "0.9.02";	

		/// <summary>
		/// The required minimum version for GMS core.
		/// 
		/// This is the version numbering GMS Core uses in its AndroidManifest and may
		/// not correspond to versions in other distribution channels (like Google Play).
		/// </summary>
		public const long MinGmsCoreVersionCode = 4452000;
	}
}
