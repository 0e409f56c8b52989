/*
 * Lists one story chapter as a button. Init sets the chapter, its localized title and the button
 * caption. It also shows an unread marker when the player's mission log marks the chapter UNREAD,
 * and otherwise leaves the marker in its prefab state.
 */
using UnityEngine;
using EvbeDor;
using UnityExtensions;

public class StoryListButton : MonoBehaviour {
	public int m_chapter;
	
	[SerializeField]
	private UILabel m_label;
	[SerializeField]
	private GameObject m_button;
	[SerializeField]
	private UILabel m_buttonLabel;
	[SerializeField]
	private GameObject m_readIndicator;
	public static GalnovoAction OnStoryListButtonClicked;

	// Use this for initialization
	void Start () {
	}
	
	public void Init(int chapter)
	{
		// Each call subscribes another handler, so calling Init twice on one button raises the
		// click event twice.
		UIEventListener.Get(m_button).onClick += OnButtonClick;
		m_chapter = chapter;
		m_label.text = Text.Get("CHAPTER_TITLE_"+m_chapter.ToString("d4"), TextSubjectVerbAgreement.SINGULAR);
		m_label.ConstraintSize();
		m_buttonLabel.text = Text.Get("BUTTON_DETAIL", TextSubjectVerbAgreement.SINGULAR).ToUpper();
		m_buttonLabel.ConstraintSize();

		if (GameUtility.GetGamePlayer().missionLogDict.ContainsKey(m_chapter) && GameUtility.GetGamePlayer().missionLogDict[m_chapter] == StoryStatus.UNREAD)
		{
			m_readIndicator.SetActive(true);
		}
	}
	
	// Callback for Button run
	private void OnButtonClick(GameObject param = null)
	{
		OnStoryListButtonClicked.InvokeEvent(m_chapter);		
		// This method hides only the marker and does not change the mission log entry.
		m_readIndicator.SetActive(false);
	}
}
