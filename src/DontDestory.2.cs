/*
 * Keeps this component's object alive across scene loads.
 */
using UnityEngine;

public class DontDestory : MonoBehaviour {
    void Awake ()
    {
        DontDestroyOnLoad(this);
    }
}
