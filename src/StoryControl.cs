/*
 * Shows a chapter title and types out its body text. The first click finishes the typing at once,
 * and the second closes the popup.
 */
using EvbeDor;
using UnityEngine;
using UnityExtensions;

public class StoryControl : MonoBehaviour {
  [SerializeField]
  private UILabel m_title;
  [SerializeField]
  private UILabel m_body;
  [SerializeField]
  private float m_displayinterval = 0.1f;
  private string m_bodystring;
  private bool m_clicked;
  private EvbeDor.Task m_currentTask;

  private void OnEnable() {
  }

  /// <summary>
  /// Keys are built from the chapter number, so 3 gives CHAPTER_TITLE_3 and CHAPTER_BODY_3.
  /// m_clicked is reset so a reused screen needs two clicks again.
  /// </summary>
  public void Init(int chapter) {
    m_clicked = false;
    string title = "CHAPTER_TITLE_" + chapter;
    string body = "CHAPTER_BODY_" + chapter;
    m_title.SetLocalizedText(title);
    m_bodystring = Text.Get(body, TextSubjectVerbAgreement.SINGULAR);
    m_currentTask = this.StartTask(GameGUIUtility.TypeWriterDisplay(m_displayinterval, m_bodystring, m_body));
  }

  private void OnClick() {
    if (!m_clicked) {
      m_clicked = true;
      if (m_currentTask != null) {
        m_currentTask.Kill();
      }

      m_body.text = m_bodystring;
    }
    else {
      Service.Get<PopupService>().CloseTopestPopup(false);
    }
  }
}
