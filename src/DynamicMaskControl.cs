/*
 * Fits four mask objects around a hole object so that together they cover the rest of an area
 * m_maskSize wide and high, centered on this object's origin. The hole, the masks and the area all
 * use object scale as their size. The layout runs once in Start, so later moves of the hole are
 * not followed.
 */
using UnityEngine;

public class DynamicMaskControl : MonoBehaviour {
	
	public enum MASK_TYPE
	{
		TOP = 0,
		BOTTOM,
		LEFT,
		RIGHT
	};
	
	[SerializeField]
	private GameObject[] masks = null;
	
	[SerializeField]
	private Vector3 m_maskSize;
	
	[SerializeField]
	private GameObject m_hole;
	
	// Use this for initialization
	void Start () {
		updateMask();
	}
	
	// Update is called once per frame
	void Update () {
	}
	
	private void updateMask()
	{
		// Array order decides each mask's role: index 0 top, 1 bottom, 2 left, 3 right; entries
		// past 3 match no case and are left alone.
		for(int i = 0; i < masks.Length; ++i)
		{
			GameObject go = masks[i];
			
			switch ((MASK_TYPE)i)
			{
			case MASK_TYPE.TOP:
				updateTopMask(go, m_hole);
				break;
			case MASK_TYPE.BOTTOM:
				updateBottomwMask(go, m_hole);
				break;
			case MASK_TYPE.LEFT:
				updateLeftMask(go, m_hole);
				break;
			case MASK_TYPE.RIGHT:
				updateRightMask(go, m_hole);
				break;
			}
		}
	}
	
	/// <summary>
	/// Top and bottom strips span only the hole's width, while left and right span the full height,
	/// so the pieces meet without overlap. With an area of 1000 by 800 and a hole of scale 200 by
	/// 100 at (100, 50), the top strip is 300 high at y 250, and the bottom strip is 400 high at y
	/// -200.
	/// </summary>
	private void updateTopMask(GameObject mask, GameObject hole)
	{
		Vector3 holePos = hole.transform.localPosition;
		Vector3 holeScale = hole.transform.localScale;
		
		float newMaskScaleX = holeScale.x;
		float newMaskScaleY = m_maskSize.y/2f - (holePos.y + holeScale.y/2);
		
		float newMaskPosX = holePos.x;
		float newMaskPosY = (m_maskSize.y/2f) - (newMaskScaleY/2);
		
		mask.transform.localPosition = new Vector3(newMaskPosX, newMaskPosY, mask.transform.localPosition.z);
		mask.transform.localScale = new Vector3(newMaskScaleX, newMaskScaleY, mask.transform.localScale.z);
		
	}
	private void updateBottomwMask(GameObject mask, GameObject hole)
	{
		Vector3 holePos = hole.transform.localPosition;
		Vector3 holeScale = hole.transform.localScale;
		
		float newMaskScaleX = holeScale.x;
		float newMaskScaleY = m_maskSize.y/2f + (holePos.y - holeScale.y/2);
		
		float newMaskPosX = holePos.x;
		float newMaskPosY = (newMaskScaleY/2) - m_maskSize.y/2f;
		
		mask.transform.localPosition = new Vector3(newMaskPosX, newMaskPosY, mask.transform.localPosition.z);
		mask.transform.localScale = new Vector3(newMaskScaleX, newMaskScaleY, mask.transform.localScale.z);
		
	}
	private void updateLeftMask(GameObject mask, GameObject hole)
	{
		Vector3 holePos = hole.transform.localPosition;
		Vector3 holeScale = hole.transform.localScale;
		
		// Same example: left strip width is 100 - 100 + 500 = 500, centered at x -250.
		float newMaskScaleX = holePos.x - holeScale.x/2 + m_maskSize.x/2f;
		float newMaskScaleY = m_maskSize.y;
		
		float newMaskPosX = newMaskScaleX/2 - m_maskSize.x/2f;
		float newMaskPosY = 0;
		
		mask.transform.localPosition = new Vector3(newMaskPosX, newMaskPosY, mask.transform.localPosition.z);
		mask.transform.localScale = new Vector3(newMaskScaleX, newMaskScaleY, mask.transform.localScale.z);
	}
	private void updateRightMask(GameObject mask, GameObject hole)
	{
		Vector3 holePos = hole.transform.localPosition;
		Vector3 holeScale = hole.transform.localScale;
		
		// Same example: right strip width is 500 - (100 + 100) = 300, centered at x 350.
		float newMaskScaleX = m_maskSize.x/2f - (holePos.x + holeScale.x/2);
		float newMaskScaleY = m_maskSize.y;
		
		float newMaskPosX = (m_maskSize.x/2f) - (newMaskScaleX/2);
		float newMaskPosY = 0;

		mask.transform.localPosition = new Vector3(newMaskPosX, newMaskPosY, mask.transform.localPosition.z);
		mask.transform.localScale = new Vector3(newMaskScaleX, newMaskScaleY, mask.transform.localScale.z);
	}
	
	
}
