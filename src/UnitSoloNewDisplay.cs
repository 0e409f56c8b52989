/*
 * Shows a unit's level and stats before and after a fusion preview. Init stores the current
 * values, and SetNewDisplay stores another unit's values but shows the current ones. While
 * enabled, the component listens to UnitMaterialList.FUSE_POTENTIAL, and each event replaces the
 * displayed numbers with those of a unit given the offered exp. DisplayDifference then reveals the
 * +N labels built from the stored before and after values.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityExtensions;

public class UnitSoloNewDisplay : MonoBehaviour
{
    [SerializeField]
    UILabel[] m_statsDisplay;
    [SerializeField]
    UILabel[] m_diffDisplay;

    [SerializeField]
    UnitSlider m_slider;

    int m_lvl;
    int m_maxlvl;
    int m_hp;
    int m_atk;
    int m_rec;

    int m_newlvl;
    int m_newhp;
    int m_newatk;
    int m_newrec;

    List<GameObject> m_starList;
    private int[] baseStats = new int[4];
    
    /// <summary>
    /// The subscription follows enable and disable so a hidden panel gets no previews; difference
    /// labels start hidden on each enable.
    /// </summary>
    void OnEnable()
    {
        UnitMaterialList.FUSE_POTENTIAL += UpdateNewStats;

        for (int ctr = 0; ctr < m_diffDisplay.Length; ++ctr)
        {
            m_diffDisplay[ctr].gameObject.SetActive(false);
        }
    }

    void OnDisable()
    {
        UnitMaterialList.FUSE_POTENTIAL -= UpdateNewStats;
    }

    public void Init(Unit unit)
    {
        m_lvl = unit.GetCurrentLevel();
        m_maxlvl = unit.getMetaUnit().MaxLevel;
        m_atk = unit.GetTotalAttack();
        m_hp = unit.GetTotalHP();
        m_rec = unit.GetTotalRecovery();
    }

    public void SetNewDisplay(Unit unit)
    {
        m_newlvl = unit.GetCurrentLevel();
        m_newhp = unit.GetTotalHP();
        m_newatk = unit.GetTotalAttack();
        m_newrec = unit.GetTotalRecovery();

        DisplayData();
    }

    /// <summary>
    /// param[0] is the exp to add as an int and param[1] the Unit. The slider preview is taken
    /// before AddEXP, and the exp goes to the Unit built from param[1], not to param[1] itself.
    /// </summary>
    public void UpdateNewStats(object[] param)
    {
        int exp = (int)param[0];
        Unit updatedExp = new Unit((Unit)param[1]);

        m_slider.PreviewSlider(updatedExp, exp);
        updatedExp.AddEXP(exp);
        m_newlvl = updatedExp.GetCurrentLevel();
        m_newatk = updatedExp.GetTotalAttack();
        m_newhp = updatedExp.GetTotalHP();
        m_newrec = updatedExp.GetTotalRecovery();

        DisplayNewData();
    }

    public void DisplayData()
    {
        if (m_statsDisplay[0])
            m_statsDisplay[0].text = string.Format("{0}/{1}", m_lvl, m_maxlvl);

        if (m_statsDisplay[1])
            m_statsDisplay[1].text = (m_hp).ToString();

        if (m_statsDisplay[2])
            m_statsDisplay[2].text = (m_atk).ToString();

        if (m_statsDisplay[3])
            m_statsDisplay[3].text = (m_rec).ToString();
    }

    public void DisplayNewData()
    {
        baseStats[0] = m_newhp;
        baseStats[1] = m_newatk;
        baseStats[2] = m_newrec;

        if (m_statsDisplay[0])
            m_statsDisplay[0].text = string.Format("{0}/{1}", m_newlvl, m_maxlvl);

        for (int ctr = 1; ctr < 4; ++ctr)
            m_statsDisplay[ctr].text = (baseStats[ctr-1]).ToString();
    }

    /// <summary>
    /// Each label shows after minus before, e.g. HP 1000 to 1150 gives (+150); slot 0 is shown only
    /// when the stored level equals the max level.
    /// </summary>
    public void DisplayDifference()
    {
        if(m_lvl == m_maxlvl)
            m_diffDisplay[0].gameObject.SetActive(true);

        for (int ctr = 1; ctr < 4; ++ctr)
            m_diffDisplay[ctr].gameObject.SetActive(true);

        m_diffDisplay[1].text = string.Format("(+{0})", (m_newhp - m_hp));
        m_diffDisplay[2].text = string.Format("(+{0})", (m_newatk - m_atk));
        m_diffDisplay[3].text = string.Format("(+{0})", (m_newrec - m_rec));
    }
}
