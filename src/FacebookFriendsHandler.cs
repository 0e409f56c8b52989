/*
 * Holds a node reference that Init hides when it is assigned; Awake does nothing.
 */
using System;using System.Reflection;using UnityEngine;

public class FacebookFriendsHandler : MonoBehaviour
{
	[SerializeField]
	private UnityEngine.GameObject m_facebook_node;
	private void Awake()
	{
	}

	private void Init()
	{
		if (this.m_facebook_node != null)
		{
			this.m_facebook_node.SetActive(false);
		}
	}
}
