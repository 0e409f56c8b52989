/*
 * Activate shows the console by activating the ConsoleGui object.
 */
using UnityEngine;

public class ConsoleOpenAction : ConsoleAction
{
	public GameObject ConsoleGui;


	public override void Activate ()
	{
		ConsoleGui.SetActive (true);
	}
}
