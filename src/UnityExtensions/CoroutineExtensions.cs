/*
 * Starts a coroutine on a MonoBehaviour as an EvbeDor.Task, so the caller can check Running, Kill
 * it or yield on its UntilDone.
 */
using System.Collections;
using UnityEngine;

namespace UnityExtensions
{
	public static class CoroutineExtensions
	{
		public static EvbeDor.Task StartTask(this MonoBehaviour self, IEnumerator routine)
		{
			return new EvbeDor.Task(self, routine, true);
		}
	}
}
