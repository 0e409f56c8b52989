using UnityEngine;

public class RewardData : MonoBehaviour {
	public uint m_unitID;
	public uint m_matID;
}
