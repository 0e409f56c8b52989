/*
 * Component that holds a reward's unsigned unit and material IDs for other scripts.
 */
using UnityEngine;

public class RewardData : MonoBehaviour {
	
	public uint m_unitID;
	public uint m_matID;
}
