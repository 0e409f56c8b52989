/*
 * Shows the player's hero power under a localized title, as a colon followed by the number. Start
 * fills both labels once. The value is read from the game player only when Start or RefreshLabel
 * runs, so RefreshLabel must be called after a balance change for the label to follow it.
 */
using UnityEngine;
using UnityExtensions;

// ################################################################################
/*! \class HeroPowerPanel
 *
 * \brief Hero power panel. The panel that has the word "hero points: xxx" located
 * above the scroll.
 * 
 */
// ################################################################################

public class HeroPowerPanel : MonoBehaviour
{
	// ################################################################################
	// INSPECTOR VARIABLES
	// ################################################################################
	
	[SerializeField] private UILabel m_titleLabel;
	[SerializeField] private UILabel m_valueLabel;
	
	// ================================================================================
	/*! \brief Initialize label.
	 * 
	 */
	// ================================================================================

	void Start()
	{				
		m_titleLabel.SetLocalizedText("POPUP_BUY_HERO_POWER_TITLE");
		m_valueLabel.text = ": " + GameUtility.GetGamePlayer().hero_power.ToString();
	}
	
	// ================================================================================
	/*! \brief Update the number.
	 * 
	 */
	// ================================================================================
	
	public void RefreshLabel()
	{
		// Uses the same format as Start, so only the number changes on screen.
		m_valueLabel.text = ": " + GameUtility.GetGamePlayer().hero_power.ToString();
	}
}
