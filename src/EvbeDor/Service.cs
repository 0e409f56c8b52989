/*
 * Holder of the global services: Init makes one persistent object, Add puts a service component on
 * it, and Get returns the registered component, adding it first when it is not there yet.
 */
using UnityEngine;

namespace EvbeDor
{
	public class Service : MonoBehaviour
	{
		public static Service s_instance;

		public static void Init()
		{
			if (s_instance != null) return;
			GameObject go = new GameObject("Service");
			DontDestroyOnLoad(go);
			s_instance = go.AddComponent<Service>();
		}

		public static void Add<T>() where T : Component
		{
			Get<T>();
		}

		public static T Get<T>() where T : Component
		{
			Init();
			T service = s_instance.GetComponent<T>();
			if (service == null)
			{
				service = s_instance.gameObject.AddComponent<T>();
			}
			return service;
		}
	}
}
