/*
 * Shows one chapter row in the story list. Init must run before use: it wires the click handler,
 * sets the title and button text, and turns on the read indicator when the player's mission log
 * marks the chapter NEW. A click broadcasts the chapter number through the static event, hides
 * the indicator and marks the chapter read.
 */
using System;
using UnityEngine;
using UnityExtensions;

public class StoryListButton : MonoBehaviour
{
	public int m_chapter = 0;

	[SerializeField] private UILabel m_label;
	[SerializeField] private GameObject m_button;
	[SerializeField] private UILabel m_buttonLabel;
	[SerializeField] private GameObject m_readIndicator;

	// This is invoked with the chapter number whenever the button is clicked
	public static GalnovoAction OnStoryListButtonClicked;

	void Start()
	{
	}

	public void Init(int chapter)
	{
		// Uses +=, so calling Init twice on one row makes a click fire twice.
		UIEventListener.Get (m_button).onClick += this.OnButtonClick;

		m_chapter = chapter;

		m_label.text = Text.Get("CHAPTER_TITLE_" + m_chapter.ToString("d4"));
		m_label.ConstraintSize();

		m_buttonLabel.text = Text.Get("BUTTON_DETAIL").ToUpper();
		m_buttonLabel.ConstraintSize();

		// The indicator is only switched on here; a chapter missing from the log or not NEW leaves
		// it as it was.
		if (GameUtility.GetGamePlayer().missionLogDict.ContainsKey( chapter ))
		{
			if (GameUtility.GetGamePlayer().missionLogDict[chapter] == MissionLogStatus.NEW)
			{
				m_readIndicator.SetActive(true);
			}
		}
	}



	// Getting story info here...
	private void OnButtonClick(GameObject param)
	{
		OnStoryListButtonClicked.InvokeEvent( m_chapter );

		m_readIndicator.SetActive (false);
		GameUtility.GetGamePlayer().SetMissionLogRead(m_chapter);
	}
}
