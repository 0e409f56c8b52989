/*
 * Declares no members of its own beyond its base CSingleton<TaskManager>.
 */
using UnityEngine;

namespace EvbeDor
{
	public class TaskManager : CSingleton<TaskManager>
	{
	}
}
