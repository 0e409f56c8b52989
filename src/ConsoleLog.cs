/*
 * Keeps the last maxLinesToKeep messages, reached through a lazily created shared instance. Each
 * Log call drops the oldest lines past the limit, then rebuilds log from every kept line plus a
 * newline. With a limit of 2, logging "a", "b" and "c" gives "b\nc\n".
 */
using System.Collections.Generic;

public class ConsoleLog  {

	public int maxLinesToKeep=100;
	private static ConsoleLog instance;
	private string _log=string.Empty;
	private List<string> logList=new List<string> ();

	public static ConsoleLog Instance {
		get {
			if (instance == null) {
				instance = new ConsoleLog ();
			}
			return instance;
		}
	}

	public string log {
		get {
			return _log;
		}
		
		private set {
			_log = value;
		}
	}

	public void Log (string message)
	{
		logList.Add (message);

		if (logList.Count > maxLinesToKeep) {
			logList.RemoveRange (0, logList.Count - maxLinesToKeep);
		}
		log = string.Empty;
		foreach (string line in logList) {
			log += line + "\n";
		}
		
	}
}
