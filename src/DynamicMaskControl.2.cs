/*
 * Fits four mask objects around a rectangular hole inside an area of size m_maskSize centred on
 * the local origin, using localScale as each object's size. The top and bottom masks match the
 * hole's width and fill the space above and below it. The left and right masks span the full
 * height up to the hole's sides. Layout runs once in Start, so moving the hole later has no
 * effect.
 */
using UnityEngine;

public class DynamicMaskControl : MonoBehaviour {
    public enum MASK_TYPE : int
    {
        TOP,
        BOTTOM,
        LEFT,
        RIGHT,
    }

    [SerializeField]
    private GameObject[] masks;

    [SerializeField]
    private Vector3 m_maskSize;

    [SerializeField]
    private GameObject m_hole;

    void Start () {
        updateMask();
	}
	
	void Update () {

	}

    void updateMask()
    {
        // The array index decides the side, in enum order: 0 top, 1 bottom, 2 left, 3 right.
        // Entries from index 4 on match no case and are left as they are.
        for(int k = 0; k < masks.Length;k++)
        {
            GameObject mask = masks[k];
            switch ((MASK_TYPE)k)
            {
                case MASK_TYPE.TOP:
                    updateTopMask(mask, m_hole);
                    break;
                case MASK_TYPE.BOTTOM:
                    updateBottomwMask(mask, m_hole);
                    break;
                case MASK_TYPE.LEFT:
                    updateLeftMask(mask, m_hole);
                    break;
                case MASK_TYPE.RIGHT:
                    updateRightMask(mask, m_hole);
                    break;
            }
            
        }
    }

    void updateTopMask(GameObject mask, GameObject hole)
    {
        Vector3 holeLocalPos  = hole.transform.localPosition;
        Vector3 holescale = hole.transform.localScale;
        float width = holescale.x;
        // Distance from the hole's top edge to the area's top edge. Example: area height 600 and a
        // hole at y 100 with height 200 give 300 - 200 = 100, centred at y 250.
        float height = (m_maskSize.y / 2f - (holeLocalPos.y + holescale.y/2));
        float xpos = holeLocalPos.x;
        float ypos = m_maskSize.y / 2f - height/2;

        mask.transform.localPosition = new Vector3(xpos, ypos, mask.transform.localPosition.z);
        mask.transform.localScale = new Vector3(width, height, mask.transform.localScale.z);
    }

    void updateBottomwMask(GameObject mask, GameObject hole)
    {
        Vector3 holeLocalPos = hole.transform.localPosition;
        Vector3 holescale = hole.transform.localScale;
        float width = holescale.x;
        float height = (m_maskSize.y / 2f + (holeLocalPos.y - holescale.y / 2));
        float xpos = holeLocalPos.x;
        float ypos = height / 2 - m_maskSize.y / 2;

        mask.transform.localPosition = new Vector3(xpos, ypos, mask.transform.localPosition.z);
        mask.transform.localScale = new Vector3(width, height, mask.transform.localScale.z);
    }

    void updateLeftMask(GameObject mask, GameObject hole)
    {
        Vector3 holeLocalPos = hole.transform.localPosition;
        Vector3 holescale = hole.transform.localScale;
        // Distance from the area's left edge to the hole's left edge. Example: area width 800 and
        // a hole at x 0 with width 200 give -100 + 400 = 300, centred at x -250.
        float width = (holeLocalPos.x - holescale.x / 2 + m_maskSize.x/2);
        float height = m_maskSize.y;
        float xpos = width / 2 - m_maskSize.x/2;
        float ypos = 0;

        mask.transform.localPosition = new Vector3(xpos, ypos, mask.transform.localPosition.z);
        mask.transform.localScale = new Vector3(width, height, mask.transform.localScale.z);
    }

    void updateRightMask(GameObject mask, GameObject hole)
    {
        Vector3 holeLocalPos = hole.transform.localPosition;
        Vector3 holescale = hole.transform.localScale;
        float width = (m_maskSize.x/2 - (holeLocalPos.x + holescale.x / 2));
        float height = m_maskSize.y;
        float xpos = m_maskSize.x/2 - width/2;
        float ypos = 0;

        mask.transform.localPosition = new Vector3(xpos, ypos, mask.transform.localPosition.z);
        mask.transform.localScale = new Vector3(width, height, mask.transform.localScale.z);
    }

}
