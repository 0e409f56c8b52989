/*
 * Stands in for the Facebook Unity SDK (FB, FBResult, app event names, Facebook.HttpMethod and
 * the callback delegates). There is no Facebook here: Init finishes at once, sign-in never signs
 * in (Login answers with an error result and IsLoggedIn stays false), Graph API calls answer with
 * an error result, and app events are accepted and recorded nowhere.
 */
using System.Collections.Generic;
using Facebook;

namespace Facebook
{
	public delegate void InitDelegate();
	public delegate void HideUnityDelegate(bool isGameShown);
	public delegate void FacebookDelegate(FBResult result);

	public enum HttpMethod
	{
		GET,
		POST
	}
}

public sealed class FBResult
{
	public string Text { get; private set; }
	public string Error { get; private set; }

	internal FBResult(string text, string error)
	{
		Text = text;
		Error = error;
	}
}

public sealed class FB
{
	public static bool IsInitialized { get; private set; }
	public static bool IsLoggedIn { get { return false; } }
	public static string UserId { get { return ""; } }
	public static string AppId { get { return ""; } }

	public static void Init(InitDelegate onInitComplete, HideUnityDelegate onHideUnity, string authResponse = null)
	{
		IsInitialized = true;
		if (onInitComplete != null)
		{
			onInitComplete();
		}
	}

	public static void Login(string scope, FacebookDelegate callback)
	{
		if (callback != null)
		{
			callback(new FBResult("", "Facebook sign-in is not available"));
		}
	}

	public static void Logout()
	{
	}

	public static void API(string query, HttpMethod method, FacebookDelegate callback, Dictionary<string, string> formData = null)
	{
		if (callback != null)
		{
			callback(new FBResult("", "Not signed in to Facebook: " + method + " " + query));
		}
	}

	public sealed class AppEvents
	{
		public static void LogEvent(string logEvent, float? valueToSum = null, Dictionary<string, object> parameters = null)
		{
		}
	}
}

public sealed class AppEventName
{
	public const string AchievedLevel = "AchievedLevel";
	public const string CompletedTutorial = "CompletedTutorial";
	public const string Purchased = "Purchased";
}

public sealed class AppEventParameterName
{
	public const string ContentID = "ContentID";
	public const string ContentType = "ContentType";
	public const string Currency = "Currency";
	public const string Level = "Level";
	public const string NumItems = "NumItems";
	public const string Success = "Success";
}
