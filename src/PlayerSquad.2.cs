using UnityEngine;

/// <summary>
/// Holds portrait placeholder objects only; it has no runtime behaviour.
/// </summary>
public class PlayerSquad : MonoBehaviour
{
    public GameObject[] _portraitPlaceHolder;

    // Use this for initialization
    void Start ()
    {
    }
	
    // Update is called once per frame
    void Update ()
    {
	}
}
