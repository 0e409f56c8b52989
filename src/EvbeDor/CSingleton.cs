using UnityEngine;

namespace EvbeDor
{
	public class CSingleton : MonoBehaviour
	{
		public CSingleton ()
		{
		}
	}

	/// <summary>
	/// Typed form of the same service base; the services Service.Get finds derive from either.
	/// </summary>
	public class CSingleton<T> : CSingleton where T : CSingleton<T>
	{
	}
}
