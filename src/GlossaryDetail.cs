/*
 * Fills a scroll panel with one GlossaryItem prefab per glossary entry. The items are stacked top
 * to bottom by their measured heights, and the scroll position is reset after the frame has laid
 * them out.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityExtensions;

public class GlossaryDetail : MonoBehaviour
{
    [SerializeField]
    private UILabel m_titleLabel;

    [SerializeField]
    private GameObject m_containerObject;

    [SerializeField]
    private GameObject m_scrollPanel;

    private void Start()
    {
    }

    public void Init(GlossaryCategory category, List<Glossary> glossaryList)
    {
        m_titleLabel.text = Text.Get("HUD_GLOSSARY", TextSubjectVerbAgreement.SINGULAR);

        float currentY = 0;
        foreach (Glossary glossary in glossaryList)
        {
            GameObject itemPrefab = NGUITools.AddChild(m_scrollPanel, Resources.Load("Info/GlossaryItem") as GameObject);
            GlossaryItem item = itemPrefab.GetComponent<GlossaryItem>();
            item.Init(glossary);
            itemPrefab.transform.localPosition = new Vector3(0, currentY, -1f);

            var bounds = NGUIMath.CalculateRelativeWidgetBounds(itemPrefab.transform);
            // Each item goes below the last one with a 10-unit gap; an item 50 high moves the next
            // one from 0 to -60.
            currentY -= bounds.size.y + 10;
        }

        // The reset waits until the end of the frame so that the panel measures the items after
        // they are placed.
        StartCoroutine(PopulateList());
    }

    private IEnumerator PopulateList()
    {
        yield return new WaitForEndOfFrame();
        m_scrollPanel.GetComponent<UIDraggablePanel>().ResetPosition();
    }
}
