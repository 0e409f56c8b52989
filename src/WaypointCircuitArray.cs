/*
 * Holds an inspector-set array of WaypointCircuit objects and does nothing else.
 */
using UnityEngine;

public class WaypointCircuitArray : MonoBehaviour {
    
    public WaypointCircuit[] actorPathUsingCircuit;
    
	// Use this for initialization
	void Start () {
	    
	}
	
	// Update is called once per frame
	void Update () {
	    
	}
}
