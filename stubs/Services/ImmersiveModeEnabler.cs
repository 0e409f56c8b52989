/*
 * Stands in for the Android immersive-mode component: there is no system bar to hide.
 */
using UnityEngine;

public class ImmersiveModeEnabler : MonoBehaviour
{
}
