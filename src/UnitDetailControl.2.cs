/*
 * Switches a unit detail panel between three tab objects (stats, active skill, leader skill),
 * showing one and hiding the other two and reinitialising the alpha box. The static lasttab
 * remembers the chosen tab across instances, and each enable reopens it. Values outside 0 to 2
 * leave the tabs unchanged.
 */
using UnityEngine;

public class UnitDetailControl : MonoBehaviour
{
    [SerializeField] private GameObject[] m_tabs;
    [SerializeField] private ChangeAlpha m_boxalpha;
    public static int lasttab = 0;

    void OnEnable()
    {
        switch (lasttab)
        {
            case 0:
                UnitStats();
                break;
            case 1:
                ActiveSkill();
                break;
            case 2:
                LeaderSkill();
                break;
        }
    }

    void UnitStats()
    {
        m_tabs[0].SetActive(true);
        m_tabs[1].SetActive(false);
        m_tabs[2].SetActive(false);

        if(m_boxalpha != null)
        {
            m_boxalpha.Init();
        }

        lasttab = 0;
    }

    void ActiveSkill()
    {
        m_tabs[0].SetActive(false);
        m_tabs[1].SetActive(true);
        m_tabs[2].SetActive(false);

        if (m_boxalpha != null)
        {
            m_boxalpha.Init();
        }

        lasttab = 1;
    }

    void LeaderSkill()
    {
        m_tabs[0].SetActive(false);
        m_tabs[1].SetActive(false);
        m_tabs[2].SetActive(true);

        if (m_boxalpha != null)
        {
            m_boxalpha.Init();
        }

        lasttab = 2;
    }
}
