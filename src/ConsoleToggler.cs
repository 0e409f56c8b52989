/*
 * Pressing the backquote key flips consoleEnabled. It calls the open action when the flag becomes
 * true and the close action otherwise, so the first press opens the console.
 */
using UnityEngine;

public class ConsoleToggler : MonoBehaviour
{

	bool consoleEnabled=false;

	public ConsoleAction ConsoleOpenAction;
	public ConsoleAction ConsoleCloseAction;

	void Update ()
	{
		if (Input.GetKeyDown (KeyCode.BackQuote)) {
			ToggleConsole ();
		} 
	}

	private void ToggleConsole ()
	{ 

		consoleEnabled = !consoleEnabled;

		if (consoleEnabled) {
			this.ConsoleOpenAction.Activate ();
		} else {
			this.ConsoleCloseAction.Activate ();
		}

	}
}
