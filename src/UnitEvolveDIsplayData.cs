/*
 * Empty component with no fields or behaviour of its own.
 */
using UnityEngine;
using EvbeDor;
using UnityExtensions;
public class UnitEvolveDIsplayData : MonoBehaviour {

	
}
