using UnityEngine;

public class MaintainRotation : MonoBehaviour
{
    [SerializeField] private Vector3 m_faceDirection;
	
	// Update is called once per frame
	void Update () {
		
		if(this.enabled){
			// The forward vector is rewritten every frame, so parent rotation never turns this
			// object away from m_faceDirection.
			this.transform.forward = m_faceDirection;
		}

	}
}
