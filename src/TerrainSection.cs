/*
 * Holds a section's entry and exit paths, their waypoints and a stop index.
 */
using UnityEngine;

public class TerrainSection : MonoBehaviour {

    public GameObject EntryPath;
    public GameObject ExitPath;

    public int nodeStopIndex;

    public GameObject[] EntryWayPoints;
    public GameObject[] ExitWayPoints;
}
