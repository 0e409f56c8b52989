/*
 * Forwards NGUI press and drag messages from a page to its DragSnapHandler, dropping presses while
 * the tutorial is unfinished and m_lockTutorial is set, and drops drags while IsLocked.
 */
using UnityEngine;

public class DragSnapItem : MonoBehaviour
{
	[SerializeField]
	private DragSnapHandler m_handler;
    [SerializeField]
    private bool m_lockTutorial = true;

	private bool m_locked = false;

    private void Start()
    {
    }

	/// <summary>
	/// Set by UnitDetailListControl while any page is still loading.
	/// </summary>
	public bool IsLocked
	{
		get { return m_locked; }
		set { m_locked = value; }
	}

	void OnPress(bool pressed)
	{
        var ts = EvbeDor.Service.Get<TutorialService>();

        bool tutorialComplete = ts.TutorialComplete;
        
        if (!tutorialComplete && m_lockTutorial)
        {
            return;
        }

		if (enabled && gameObject.activeInHierarchy && m_handler != null)
		{
			m_handler.Press(pressed);
		}
	}

	void OnDrag(Vector2 delta)
	{
		if (IsLocked)
		{
			return;
		}
		if (enabled && gameObject.activeInHierarchy && m_handler != null)
		{
			m_handler.Drag(delta);
		}
	}
}
