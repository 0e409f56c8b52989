/*
 * Shows a localized title and the player's current hero power, prefixed with ": ", reading the
 * value at Start and again on each RefreshLabel call.
 */
using UnityEngine;
using UnityExtensions;

public class HeroPowerPanel : MonoBehaviour
{
	[SerializeField]
	private UILabel m_titleLabel;

	[SerializeField]
	private UILabel m_valueLabel;

	private void Start()
	{
		m_titleLabel.SetLocalizedText("POPUP_BUY_HERO_POWER_TITLE");
		m_valueLabel.text = ": " + GameUtility.GetGamePlayer().hero_power;
	}

	public void RefreshLabel()
	{
		m_valueLabel.text = ": " + GameUtility.GetGamePlayer().hero_power;
	}
}
