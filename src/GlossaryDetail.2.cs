/*
 * Fills a scroll panel with one GlossaryItem per entry, stacking them downward from y 0 with a
 * 10-unit gap. At the end of the frame it resets the draggable panel's position.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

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
		m_titleLabel.text = Text.Get("HUD_GLOSSARY");
		float currentY = 0f;
		foreach (Glossary glossary in glossaryList)
		{
			GameObject original = Resources.Load("Info/GlossaryItem") as GameObject;
			GameObject itemPrefab = NGUITools.AddChild(m_scrollPanel, original);
			itemPrefab.GetComponent<GlossaryItem>().Init(glossary);
			Vector3 localPosition = default(Vector3);
			localPosition.x = 0f;
			localPosition.y = currentY;
			localPosition.z = -1f;
			itemPrefab.transform.localPosition = localPosition;
			// Each item's measured height plus 10 moves the next item down. For example, heights
			// 40 and 60 place items at 0, -50 and -120.
			currentY -= NGUIMath.CalculateRelativeWidgetBounds(itemPrefab.transform).size.y + 10f;
		}
		StartCoroutine(PopulateList());
	}

	private IEnumerator PopulateList()
	{
		// Waiting until the end of the frame lets the new children be laid out before the panel is
		// reset.
		yield return new WaitForEndOfFrame();
		m_scrollPanel.GetComponent<UIDraggablePanel>().ResetPosition();
	}
}
