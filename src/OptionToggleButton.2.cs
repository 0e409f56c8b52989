/*
 * A language option row with two states: an active button when the language can be chosen, or a
 * toggle object when it cannot. Both labels show the language's name, and clicking raises
 * m_OnButtonClickCallback with the language's integer value.
 */
using UnityEngine;

public class OptionToggleButton : MonoBehaviour
{
	public int m_value;

	[SerializeField]
	private GameObject m_button;

	[SerializeField]
	private GameObject m_toggle;

	[SerializeField]
	private UILabel m_buttonLabel;

	[SerializeField]
	private UILabel m_toggleLabel;

	public static GalnovoAction m_OnButtonClickCallback;

	private void Start()
	{
		UIEventListener.Get(m_button).onClick += OnButtonClick;
	}

	public void InitWithLanguage(GameLanguage language, bool isEnabled)
	{
		m_value = (int)language;
		UILabel uILabel = m_buttonLabel;
		// For example, language value 2 reads GAME_LANGUAGE_0002, and that text goes on both
		// labels.
		string languageName = Text.Get("GAME_LANGUAGE_" + m_value.ToString("d4"));
		m_toggleLabel.text = languageName;
		uILabel.text = languageName;
		SetEnable(isEnabled);
	}

	public void SetEnable(bool isEnabled)
	{
		// Exactly one of the button and the toggle is active, and only the button carries the
		// click listener.
		if (isEnabled)
		{
			m_button.SetActive(true);
			m_toggle.SetActive(false);
		}
		else
		{
			m_button.SetActive(false);
			m_toggle.SetActive(true);
		}
	}

	private void OnButtonClick(GameObject param)
	{
		m_OnButtonClickCallback.InvokeEvent(m_value);
	}
}
