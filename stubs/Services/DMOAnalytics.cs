/*
 * Stands in for the DMO analytics plug-in (Cytera.DMOAnalytics.DMOAnalytics.SharedAnalytics):
 * calls are accepted and recorded nowhere.
 */
using System.Collections.Generic;

namespace Cytera.DMOAnalytics
{
	public sealed class DMOAnalytics
	{
		static readonly DMOAnalytics s_shared = new DMOAnalytics();

		public static DMOAnalytics SharedAnalytics
		{
			get { return s_shared; }
		}

		public void LogGameAction(Dictionary<string, object> parameters)
		{
		}

		public void LogAnalyticsEventWithContext(string context, Dictionary<string, object> parameters)
		{
		}
	}
}
