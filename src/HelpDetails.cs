/*
 * Detail screen for one help category. Init sets the header, clears any tips left from an earlier
 * category, and starts PopulateGrid. PopulateGrid stacks one HelpContent prefab per tip number,
 * using each prefab's reported height, then resets the scroll position once the frame has been
 * laid out.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityExtensions;

public class HelpDetails : MonoBehaviour
{
    [SerializeField]
    private GameObject m_panel;

    [SerializeField]
    private UILabel m_titleLabel;

    [SerializeField]
    private GameObject m_background;

    private HelpAndTipsCategory m_category;

    public void Init(HelpAndTipsCategory category)
    {
        m_titleLabel.text = Text.Get("HELP_CATEGORY_TITLE_" + ((int)category).ToString("d4"), TextSubjectVerbAgreement.SINGULAR);
        m_titleLabel.transform.localScale = new Vector3(53, 53, 1);
        m_titleLabel.ConstraintSize();

        //Resetting content scroll view panel if other objects exist.
        if (m_panel.transform.childCount > 0)
        {
            // Destroy is deferred to the end of the frame, so the old children still exist while
            // the new ones are added.
            foreach (Transform child in m_panel.transform)
            {
                Destroy(child.gameObject);
            }
            m_panel.GetComponent<UIDraggablePanel>().ResetPosition();
        }

        m_category = category;
        // The coroutine runs until its first yield right away, so all tips are added within this
        // call.
        StartCoroutine("PopulateGrid");
    }

    private IEnumerator PopulateGrid()
    {
        var currentHelpList = GetHelpTipList(m_category);

        float currentY = 0;
        foreach (int tipNumber in currentHelpList)
        {
            GameObject helpContentPrefab = NGUITools.AddChild(m_panel, Resources.Load("Info/HelpContent") as GameObject);
            helpContentPrefab.GetComponent<HelpContent>().Init(m_category, tipNumber);
            helpContentPrefab.transform.localPosition = new Vector3(0, currentY, 0f);
            // Each tip is moved down by its own content height plus 30, so tips of different
            // heights do not overlap.
            currentY -= helpContentPrefab.GetComponent<HelpContent>().m_height + 30;
        }

        // The scroll reset waits for the end of the frame so that the bounds include the new tips.
        yield return new WaitForEndOfFrame();
        m_panel.GetComponent<UIDraggablePanel>().ResetPosition();
        yield return null;
    }

    private List<int> GetHelpTipList(HelpAndTipsCategory category)
    {
        // Tip counts are fixed for each category, and a category not listed here gets 0 and an
        // empty list.
        int count = 0;
        if (category == HelpAndTipsCategory.BattleRules)
        {
            count = 17;
        }
        else if (category == HelpAndTipsCategory.TeamManagement)
        {
            count = 5;
        }
        else if (category == HelpAndTipsCategory.BuildAndConstruct)
        {
            count = 1;
        }
        else if (category == HelpAndTipsCategory.Social)
        {
            count = 4;
        }
        else if (category == HelpAndTipsCategory.CustomerSupport)
        {
            count = 1;
        }
        else if (category == HelpAndTipsCategory.MoreTips)
        {
            count = 2;
        }

        List<int> result = new List<int>();

        // Tip numbers start at 1, so TeamManagement gives 1 through 5.
        for (int i = 1; i <= count; ++i)
        {
            result.Add(i);
        }
        return result;
    }
}
