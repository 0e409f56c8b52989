/*
 * Holds an inspector-set list of waypoint transforms plus a link to another WaveWaypoint; it has
 * no behaviour of its own.
 */
using UnityEngine;

public class WaveWaypoint : MonoBehaviour {

    [System.Serializable]
    public class WaypointList {
        public Transform[] items = new Transform[0];
        public WaveWaypoint path;
    }

    public WaypointList waypointList = new WaypointList();
    
	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
