/*
 * Declares a Unity component whose Awake and Update hooks run no code.
 */
using UnityEngine;

public class AnalyticsHack : MonoBehaviour
{
	void Awake()
	{
	}

	void Update()
	{
	}
}
