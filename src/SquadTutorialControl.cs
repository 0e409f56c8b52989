/*
 * At Start, hides every non-null button object during the squad setup step; nothing here shows
 * them again.
 */
using UnityEngine;

public class SquadTutorialControl : MonoBehaviour
{
    [SerializeField]
    private GameObject[] m_buttons;
    private TutorialService m_tutorial;

    private void Start()
    {
        m_tutorial = EvbeDor.Service.Get<TutorialService>();
        if (m_tutorial.CurrentTutorialStep == TutorialService.TUTORIALSTEP.SQUADSETUP)
        {
            foreach (GameObject button in m_buttons)
            {
                if (button != null)
                {
                    button.SetActive(false);
                }
            }
        }
    }
}
