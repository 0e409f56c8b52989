/*
 * Sits on the squad strip (UnitSetTeamDisplay). Clicking it raises SQUAD_EDIT_SELECT with the
 * squad index it stands for, which the squad lists follow. During the squad tutorial it shows a
 * pointing arrow at a given local position.
 */
using UnityEngine;

public class SquadFrameControl : MonoBehaviour
{
	/// <summary>Raised with (int squadIndex) when the strip is clicked.</summary>
	public static GalnovoAction SQUAD_EDIT_SELECT;

	[SerializeField] private int m_squadIndex;
	[SerializeField] private GameObject m_tutorialArrow;

	void OnClick()
	{
		SQUAD_EDIT_SELECT.InvokeEvent(m_squadIndex);
	}

	public void EnableForceTutorialArrow(Vector3 localPosition)
	{
		if (m_tutorialArrow != null)
		{
			m_tutorialArrow.SetActive(true);
			m_tutorialArrow.transform.localPosition = localPosition;
		}
	}

	public void DisableForceTutorialArrow()
	{
		if (m_tutorialArrow != null)
		{
			m_tutorialArrow.SetActive(false);
		}
	}
}
