/*
 * Activate hides the console by deactivating the ConsoleGui object.
 */
using UnityEngine;


public class ConsoleCloseAction : ConsoleAction
{

	public GameObject ConsoleGui;

	public override void Activate ()
	{
		ConsoleGui.SetActive (false);

	}

}
