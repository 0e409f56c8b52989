/*
 * The game's log entry points. Each one prints through UnityEngine.Debug until a scene wires it to
 * LogService; the debug flag some callers pass after the message is accepted and not used.
 */
public static class D
{
	public delegate void LogDelegate(object message, bool debug = true);

	public static LogDelegate Log = (message, debug) => UnityEngine.Debug.Log(message);
	public static LogDelegate Warn = (message, debug) => UnityEngine.Debug.LogWarning(message);
	public static LogDelegate Error = (message, debug) => UnityEngine.Debug.LogError(message);
	public static System.Action<System.Exception> Exception = UnityEngine.Debug.LogException;
}
