/*
 * Stands in for the WaypointCircuit component of Unity's standard assets, which the game only
 * keeps references to.
 */
using UnityEngine;

public class WaypointCircuit : MonoBehaviour
{
}
