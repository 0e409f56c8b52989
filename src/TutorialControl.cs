/*
 * Each time the object is enabled, enables or greys out two button groups according to the
 * tutorial step and m_screen. m_buttons follow a list of allowed steps and screens, while
 * m_disabledButtons come on only once the step is past EVOLVE. Null entries are skipped by
 * SetButtonEnable.
 */
using UnityEngine;
using UnityExtensions;

public class TutorialControl : MonoBehaviour
{
    [SerializeField]
    private UIButton[] m_buttons;
    [SerializeField]
    private UIButton[] m_disabledButtons;
    private TutorialService m_service;
    public int m_screen;

    private void Awake()
    {
        m_service = EvbeDor.Service.Get<TutorialService>();
    }
    
    private void OnEnable()
    {
        // Allowed when the step is EVOLVE_COMPLETE, SQUADSETUP or LEVELUP_COMPLETE, when it is
        // EVOLVE on screen 2, when it comes after EVOLVE in the enum, or whenever m_screen is 0.
        // E.g. step EVOLVE on screen 1 greys them out.
        if (m_service.CurrentTutorialStep == TutorialService.TUTORIALSTEP.EVOLVE_COMPLETE || m_service.CurrentTutorialStep == TutorialService.TUTORIALSTEP.SQUADSETUP || m_service.CurrentTutorialStep == TutorialService.TUTORIALSTEP.LEVELUP_COMPLETE || (m_service.CurrentTutorialStep == TutorialService.TUTORIALSTEP.EVOLVE && m_screen == 2) || ((int)m_service.CurrentTutorialStep > (int)TutorialService.TUTORIALSTEP.EVOLVE || m_screen == 0))
        {
            for (int i = 0; i < m_buttons.Length; i++)
            {
                SetButtonEnable(m_buttons[i], true);
            }
            
        }
        else
        {
            for (int i = 0; i < m_buttons.Length; i++)
            {
                SetButtonEnable(m_buttons[i], false);
            }
        }

        // The "past EVOLVE" tests compare enum values, so they depend on the declared order of
        // TUTORIALSTEP.
        if ((int)m_service.CurrentTutorialStep > (int)TutorialService.TUTORIALSTEP.EVOLVE)
        {
            for (int i = 0; i < m_disabledButtons.Length; i++)
            {
                SetButtonEnable(m_disabledButtons[i], true);
            }
        }
        else
        {
            for (int i = 0; i < m_disabledButtons.Length; i++)
            {
                SetButtonEnable(m_disabledButtons[i], false);
            }
        }
    }

    private void SetButtonEnable(UIButton btn, bool value)
    {
        if (btn == null)
            return;
        btn.SetButtonEnable(value);
        if (!value)
        {
            Transform bg = btn.transform.Find("Background");
            if ( bg!= null)
            bg.GetComponent<UISprite>().color = Color.grey;
            bg = btn.transform.Find("Label");
            if (bg != null)
            bg.GetComponent<UILabel>().color = Color.grey;
        }
        else
        {
            Transform bg = btn.transform.Find("Background");
            if (bg != null)
                bg.GetComponent<UISprite>().color = Color.white;
            bg = btn.transform.Find("Label");
            if (bg != null)
                bg.GetComponent<UILabel>().color = Color.white;
        }
    }
}
