/*
 * Base for console actions; each subclass defines what Activate does.
 */
using UnityEngine;


public abstract class ConsoleAction : MonoBehaviour
{
		public abstract void Activate ();
}
