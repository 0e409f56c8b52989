/*
 * Builds a rectangular mask with a hole from four pieces, setting each piece's local position and
 * scale once in Start. Each piece is placed by its center and sized by its scale. The left and
 * right pieces span the full mask height, while the top and bottom pieces span only the hole width
 * and fill the space above and below it.
 */
using UnityEngine;
using UnityExtensions;

public class MaskControl : MonoBehaviour 
{
	[SerializeField] GameObject m_top;
	[SerializeField] GameObject m_bottom;
	[SerializeField] GameObject m_left;
	[SerializeField] GameObject m_right;

	[SerializeField] Vector3 m_maskSize;
	[SerializeField] Vector3 m_holeSize;
	[SerializeField] Vector3 m_holePos;

	void Start () 
	{
		updateTopMask();
		updateBottomwMask();
		updateLeftMask();
		updateRightMask();
	}

	void Update () 
	{
		
	}

	void updateTopMask()
	{
		float width = m_holeSize.x;
		// Height is the gap from the hole's top edge to the mask's top. For example, with a mask
		// height of 100 and a hole at y 10 with height 20, the height is 50 - 20 = 30, centered at
		// y 35.
		float height = m_maskSize.y / 2 - ( m_holePos.y + m_holeSize.y / 2);
		float x = m_holePos.x;
		float y = m_maskSize.y / 2 - height / 2;

		m_top.transform.localPosition = new Vector3 (x, y, m_top.transform.localPosition.z);
		m_top.transform.localScale = new Vector3 (width, height, m_top.transform.localScale.z);
	}

	void updateBottomwMask()
	{
		float width = m_holeSize.x;
		// With the same numbers, the lower gap is 50 + (10 - 10) = 50, centered at y -25.
		float height = m_maskSize.y / 2 + (m_holePos.y - m_holeSize.y / 2) ;
		float x = m_holePos.x;
		float y = height / 2 - m_maskSize.y / 2;

		m_bottom.transform.localPosition = new Vector3 (x, y, m_bottom.transform.localPosition.z);
		m_bottom.transform.localScale = new Vector3 (width, height, m_bottom.transform.localScale.z);
	}

	void updateLeftMask()
	{
		// Width runs from the mask's left edge to the hole's left edge. For example, with a mask
		// width of 200 and a hole at x 20 with width 40, the width is 20 - 20 + 100 = 100,
		// centered at x -50.
		float width = m_holePos.x - m_holeSize.x / 2 + m_maskSize.x / 2;
		float height = m_maskSize.y;
		float x = width / 2 - m_maskSize.x / 2;
		float y = 0;

		m_left.transform.localPosition = new Vector3 (x, y, m_left.transform.localPosition.z);
		m_left.transform.localScale = new Vector3 (width, height, m_left.transform.localScale.z);
	}

	void updateRightMask()
	{
		// Mirrors the left piece: with those numbers, 100 - 40 = 60, centered at x 70. A hole that
		// reaches past the mask edge gives a negative size.
		float width = m_maskSize.x / 2 - ( m_holePos.x + m_holeSize.x / 2);
		float height = m_maskSize.y;
		float x = m_maskSize.x / 2 - width / 2;
		float y = 0;

		m_right.transform.localPosition = new Vector3 (x, y, m_right.transform.localPosition.z);
		m_right.transform.localScale = new Vector3 (width, height, m_right.transform.localScale.z);
	}
}
