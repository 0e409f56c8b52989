/*
 * Declares references to the HUD and its handler, four serialized labels and a constant of 10,
 * with no methods acting on them.
 */
using UnityEngine;


using EvbeDor;

public class DeveloperHackHandler : MonoBehaviour
{
	private const int XP_UNIT_COUNT = 10;
	
	HUDHandler m_handler;
	HUD m_hud;
	
	[SerializeField] private UILabel addUnitLabel = null;
	[SerializeField] private UILabel umtutorialLabel = null;

	[SerializeField] private UILabel questMin = null;
	[SerializeField] private UILabel questMax = null;
}
