using UnityEngine;

namespace EvbeDor
{
	public class CSingleton : MonoBehaviour
	{
		public CSingleton ()
		{
		}
	}
}
