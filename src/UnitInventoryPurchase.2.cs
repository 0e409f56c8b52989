/*
 * Keeps serialized references and hides its own GameObject in Exit.
 */
using UnityExtensions;
using UnityEngine;

public class UnitInventoryPurchase : MonoBehaviour
{
	[SerializeField]
	private GameObject m_failed;
	[SerializeField]
	private UnitAllControlLayer m_control;
	[SerializeField]
	private HUD m_hud;

	private void Exit()
	{
		gameObject.SetActive(false);
	}
}
