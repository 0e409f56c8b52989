/*
 * Shows one of three detail tabs at a time: stats, active skill or leader skill. The static
 * lasttab remembers the choice, so the next enable reopens the same tab. Each tab method activates
 * its own m_tabs entry, hides the other two and re-runs m_boxalpha.Init.
 */
using UnityEngine;


public class UnitDetailControl : MonoBehaviour
{

    [SerializeField] private GameObject[] m_tabs;
    [SerializeField] private ChangeAlpha m_boxalpha;

    public static int lasttab;
        
    void OnEnable()
    {
        // A lasttab value outside 0 to 2 leaves every tab as it was.
        switch(lasttab)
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
            m_boxalpha.Init();

        lasttab = 0;
    }

    void ActiveSkill()
    {
        m_tabs[0].SetActive(false);
        m_tabs[1].SetActive(true);
        m_tabs[2].SetActive(false);

        if(m_boxalpha != null)
            m_boxalpha.Init();

        lasttab = 1;
    }

    void LeaderSkill()
    {
        m_tabs[0].SetActive(false);
        m_tabs[1].SetActive(false);
        m_tabs[2].SetActive(true);

        if(m_boxalpha != null)
            m_boxalpha.Init();

        lasttab = 2;
    }

}
