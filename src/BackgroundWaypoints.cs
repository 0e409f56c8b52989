/*
 * Holds the background waypoint for each battle wave and tracks which one is current, advancing
 * one per wave and never past the last.
 */
using UnityEngine;

public class BackgroundWaypoints : MonoBehaviour {
	public GameObject startPoint;
	public GameObject[] waveWayPoint;
	public GameObject bossWayPoint;
	
	public int WayPointIndex { get; set; }
	
	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
	}
	
	public Vector3 GetCurrentWayPoint()
	{
		D.Log( "CurrentWayPOint " + WayPointIndex );
		return waveWayPoint[WayPointIndex].transform.position;
	}
	
	public Vector3 IncrementWayPointIndex()
	{
		WayPointIndex += 1;
		
		if ( WayPointIndex > waveWayPoint.GetUpperBound(0))
		{
			WayPointIndex = waveWayPoint.GetUpperBound(0);
		}
		
		return GetCurrentWayPoint();
	}
	
	/// <summary>
	/// Places the count so the final waves land at the end. With five waypoints (upper bound 4) and
	/// 2 waves the index is 2, and increments then give 3, 4 and stay at 4.
	/// </summary>
	public void SetWayPointIndex ( int numberOfWaves ) 
	{
		WayPointIndex = waveWayPoint.GetUpperBound(0) - numberOfWaves;
	}
}
