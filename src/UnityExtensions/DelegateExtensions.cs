/*
 * Raises a callback or event only when something is attached to it.
 */
using System;

public static class DelegateExtensions
{
	public static void InvokeEvent(this GalnovoAction action, params object[] data)
	{
		if (action != null)
		{
			action(data);
		}
	}

	public static void InvokeEvent(this Action action)
	{
		if (action != null)
		{
			action();
		}
	}
}
