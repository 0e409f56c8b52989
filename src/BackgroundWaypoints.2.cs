/*
 * Keeps a current index into the wave waypoint array and returns that waypoint's position;
 * advancing stops at the last entry, and setting the index counts back from the last entry.
 */
using UnityEngine;

public class BackgroundWaypoints : MonoBehaviour {

	public GameObject startPoint; 
	public GameObject[] waveWayPoint; 
	public GameObject bossWayPoint;
	public int WayPointIndex{ get; set;}


	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
	
	}

	public Vector3 GetCurrentWayPoint()
	{
		D.Log("CurrentWayPOint " + WayPointIndex, false);
		return waveWayPoint[WayPointIndex].transform.position;	
	}
	
	public Vector3 IncrementWayPointIndex()
	{
		WayPointIndex++;

		if(WayPointIndex > waveWayPoint.GetUpperBound(0))
		{
			WayPointIndex = waveWayPoint.GetUpperBound(0);
		}
		return GetCurrentWayPoint();
	}

	public void SetWayPointIndex(int numberOfWaves)
	{
		// With five waypoints (upper bound 4) and 3 waves, the index becomes 1, so three
		// increments reach the last waypoint.
		WayPointIndex = (waveWayPoint.GetUpperBound(0) - numberOfWaves);
	}
}
