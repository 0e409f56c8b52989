/*
 * Shows a chapter's localized title and types its body text out over time. The first click stops
 * the typing and shows the full body; a second click closes the top popup.
 */
using UnityEngine;
using UnityExtensions;

public class StoryControl : MonoBehaviour
{
	[SerializeField]
	private UILabel m_title;

	[SerializeField]
	private UILabel m_body;

	[SerializeField]
	private float m_displayinterval = 0.1f;

	private string m_bodystring;

	private bool m_clicked;

	private EvbeDor.Task m_currentTask;
	
	private void OnEnable()
	{
	}

	public void Init(int chapter)
	{
		this.m_clicked = false;
		// Chapter 3, for example, reads the keys CHAPTER_TITLE_3 and CHAPTER_BODY_3.
		string title = "CHAPTER_TITLE_" + chapter;
		string body = "CHAPTER_BODY_" + chapter;
		this.m_title.SetLocalizedText(title, true, new object[0]);
		this.m_bodystring = Text.Get(body, TextSubjectVerbAgreement.SINGULAR);
		// The task handle is kept so OnClick can kill the typewriter early.
		this.m_currentTask = this.StartTask(GameGUIUtility.TypeWriterDisplay(this.m_displayinterval, this.m_bodystring, this.m_body));
	}

	private void OnClick()
	{
		if (!this.m_clicked)
		{
			this.m_clicked = true;
			if (this.m_currentTask != null)
			{
				this.m_currentTask.Kill();
			}
			this.m_body.text = this.m_bodystring;
		}
		else
		{
			EvbeDor.Service.Get<PopupService>().CloseTopestPopup(false);
		}
	}
}
