/*
 * Hides the assigned Facebook node when Init runs, if one is set.
 */
using UnityEngine;

public class FacebookFriendsHandler : MonoBehaviour {
	[SerializeField]
	private GameObject m_facebook_node;

	void Awake () {
	}

	void Init() {
		if (m_facebook_node != null) {
			m_facebook_node.SetActive(false);
		}
	}
}
