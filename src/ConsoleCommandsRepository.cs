/*
 * Maps command names to callbacks, reached through a lazily created shared instance. Registering a
 * name again replaces its callback. ExecuteCommand runs the callback with the arguments and
 * returns its text, or "Command not found" for unknown names. Names match exactly and
 * case-sensitively.
 */
using System.Collections.Generic;


public class ConsoleCommandsRepository
{
	private static ConsoleCommandsRepository instance;
	private Dictionary<string,ConsoleCommandCallback> repository;

	public ConsoleCommandsRepository ()
	{
		repository = new Dictionary<string, ConsoleCommandCallback> ();
	}

	public static ConsoleCommandsRepository Instance {
		get {
			if (instance == null) {
				instance = new ConsoleCommandsRepository ();
			}
			return instance;
		}
	}

	public void RegisterCommand (string command, ConsoleCommandCallback callback)
	{
		repository [command] = new ConsoleCommandCallback (callback.Invoke);
	}

	public bool HasCommand (string command)
	{
		return repository.ContainsKey (command);
	}

	public string ExecuteCommand (string command, string[] args)
	{
		if (HasCommand (command)) {
			return repository [command].Invoke (args);
		} else
			return "Command not found";

	}
}
