/*
 * Keeps the GameObject that carries this component alive across scene loads by marking it in
 * Awake.
 */
using UnityEngine;

/// <summary>
/// Dont destory.
/// </summary>
public class DontDestory : MonoBehaviour
{
    /// <summary>
    /// Unity's internal callback. Use this for initialization.
    /// </summary>
    private void Awake()
    {
        DontDestroyOnLoad(this);
    }
}
