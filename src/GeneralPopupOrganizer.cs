/*
 * Stacks a popup's content items downward from y 0 in list order with a fixed gap, then places the
 * buttons below them in a row or a column. Finally it sizes the frame to the measured content and
 * recenters the container. Nothing here runs by itself, so Organize has to be called again after
 * the content changes.
 */
using UnityEngine;
using System.Collections.Generic;

public class GeneralPopupOrganizer : MonoBehaviour {
	[SerializeField] UISlicedSprite m_frame;
	[SerializeField] float m_contentGap = 15f;
	[SerializeField] GameObject m_contentContainer;
	[SerializeField] List<GameObject> m_contentList;
	[SerializeField] ButtonArrangement m_buttonArrangement;
	[SerializeField] float m_buttonGap = 5f;
	[SerializeField] List<GameObject> m_buttonList;
	[SerializeField] GameObject m_cornerCloseButton;

	/// <summary>
	/// This is an index among placed items only, since skipped items are not counted; the matching
	/// item is pushed 280 units down and 35 more units are reserved below it, and -1 matches no
	/// item.
	/// </summary>
	public int m_unitPrefabIndex = -1;

	enum ButtonArrangement {
		HORIZONTAL = 0,
		VERTICAL
	}

	public void Organize() {
		float offset = 0f;
		int count = 0;
		// Worked example with a gap of 15: items 50 and 30 high sit at y 0 and y -65, which leaves
		// offset at -110 for the buttons.
		foreach(GameObject go in m_contentList) {
			Vector3 pos = go.transform.localPosition;

			if(go.activeSelf == false)
				continue;

			// Inactive items and labels with empty text are skipped and take no space.
			if(go.GetComponent<UILabel>() != null && go.GetComponent<UILabel>().text == string.Empty)
				continue;



			// A sprite with no atlas is reset to the origin at unit scale and takes no space in
			// the stack.
			if(go.GetComponent<UISprite>() != null && (go.GetComponent<UISprite>().atlas) == null)
			{
				go.transform.localScale = new Vector3(1f, 1f, 1f);
				go.transform.localPosition = new Vector3 (0f, 0f, 0f);
				continue;
			}

			float subOffset = 0f;
			float subOffset2 = 0f;

			if(m_unitPrefabIndex == count){
				subOffset = 280f;
				subOffset2 = 35f;
			}

			if(count == 0)
				go.transform.localPosition = new Vector3(pos.x, 0f - subOffset, pos.z);
			else
				go.transform.localPosition = new Vector3(pos.x, offset - subOffset, pos.z);

			Bounds bound = NGUIMath.CalculateRelativeWidgetBounds(go.transform);
			// Height is the bounds size times local scale, so scaled items reserve their drawn
			// height; the extra unit offsets are added so that the next item clears the moved one.
			float height = bound.size.y * go.transform.localScale.y + subOffset + subOffset2;
			offset -= (height + m_contentGap);
			count++;
		}

		if(m_buttonList.Count > 0) { 
			// In a horizontal arrangement all buttons share one y, centred one gap below the
			// content and measured from the first button's height.
			if (m_buttonArrangement == ButtonArrangement.HORIZONTAL) {
				Bounds bound = NGUIMath.CalculateRelativeWidgetBounds(m_buttonList[ 0 ].transform);
				float height = bound.size.y * m_buttonList[ 0 ].transform.localScale.y;
				float yPos = offset - m_buttonGap - (height * 0.5f);

				foreach(GameObject go in m_buttonList) {
					Vector3 pos = go.transform.localPosition;
					go.transform.localPosition = new Vector3(pos.x, yPos, pos.z);
				}
			}
			else if (m_buttonArrangement == ButtonArrangement.VERTICAL) {
				for (int i = 0; i < m_buttonList.Count; ++i)
				{
					GameObject go = m_buttonList[i];
					Vector3 pos = go.transform.localPosition;
					Bounds bound = NGUIMath.CalculateRelativeWidgetBounds(go.transform);
					float height = bound.size.y * go.transform.localScale.y;
					// In a vertical arrangement each button is centred half its height below
					// offset, and there is no gap above the first button.
					go.transform.localPosition = new Vector3(pos.x, offset - height * 0.5f, pos.z);
					offset -= (height + m_buttonGap);
				}
			}
		}

		Bounds containerBound = NGUIMath.CalculateRelativeWidgetBounds(m_contentContainer.transform);

		float frameSize = containerBound.size.y;
		// The frame's y scale acts as its height and is set to the container height plus 60; x and
		// z keep their current values.
		m_frame.transform.localScale = new Vector3(m_frame.transform.localScale.x, (frameSize + 60), m_frame.transform.localScale.z);

		Vector3 containerPos = m_contentContainer.transform.localPosition;
		// Raising the container by half its measured height centres the downward-growing stack on
		// the popup's origin.
		m_contentContainer.transform.localPosition = new Vector3(containerPos.x, frameSize * 0.5f, containerPos.z);

		if(m_cornerCloseButton != null)
		{
			Vector3 closeButtonPos = m_cornerCloseButton.transform.localPosition;
			// The close button is placed on the frame's top edge, half the frame height above the
			// origin.
			m_cornerCloseButton.transform.localPosition = new Vector3(closeButtonPos.x, m_frame.transform.localScale.y * 0.5f, closeButtonPos.z);
		}
	}
}
