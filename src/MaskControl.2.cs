/*
 * Lays four mask pieces around a rectangular hole, with all values in local units centered on the
 * mask: top and bottom are as wide as the hole and sit above and below it, while left and right
 * span the full mask height. Each piece's scale is set to its extent and its position to its
 * center; this runs once in Start, so later field changes have no effect.
 */
using UnityEngine;

public class MaskControl : MonoBehaviour
{
    [SerializeField]
    private GameObject m_top;
    [SerializeField]
    private GameObject m_bottom;
    [SerializeField]
    private GameObject m_left;
    [SerializeField]
    private GameObject m_right;
    [SerializeField]
    private Vector3 m_maskSize; //in world unit

    [SerializeField]
    private Vector3 m_holeSize;
    [SerializeField]
    private Vector3 m_holePos;


    void Start()
    {
        updateTopMask();
        updateBottomwMask();
        updateLeftMask();
        updateRightMask();
    }

    void Update()
    {
    }

    void updateTopMask()
    {
        //scale
        float x_scale = m_holeSize.x;
        // Top height runs from the hole's top edge to the mask's top edge, e.g. mask height 10 and
        // a 2-high hole at y 1 give 5 - 2 = 3, centered at 5 - 1.5 = 3.5.
        float y_scale = m_maskSize.y / 2.0f - (m_holePos.y + m_holeSize.y / 2.0f);

        //position
        float x_pos = m_holePos.x;
        float y_pos = m_maskSize.y / 2.0f - y_scale / 2.0f;

        m_top.transform.localPosition = new Vector3(x_pos, y_pos, m_top.transform.localPosition.z);
        m_top.transform.localScale = new Vector3(x_scale, y_scale, m_top.transform.localScale.z);
    }

    void updateBottomwMask()
    {
        //scale
        float x_scale = m_holeSize.x;
        // Bottom height runs from the mask's bottom edge to the hole's bottom edge; the same
        // example gives 5 + 0 = 5, centered at -2.5.
        float y_scale = m_maskSize.y / 2.0f + (m_holePos.y - m_holeSize.y / 2.0f);

        //position
        float x_pos = m_holePos.x;
        float y_pos = y_scale / 2.0f - m_maskSize.y / 2.0f;

        m_bottom.transform.localPosition = new Vector3(x_pos, y_pos, m_bottom.transform.localPosition.z);
        m_bottom.transform.localScale = new Vector3(x_scale, y_scale, m_bottom.transform.localScale.z);
    }

    void updateLeftMask()
    {
        //scale
        float x_scale = m_holePos.x - m_holeSize.x / 2.0f + m_maskSize.x / 2.0f;
        // Left and right pieces cover the full height, so top and bottom only need the hole's
        // width.
        float y_scale = m_maskSize.y;

        //position
        float x_pos = x_scale / 2.0f - m_maskSize.x / 2.0f;
        float y_pos = 0.0f;

        m_left.transform.localPosition = new Vector3(x_pos, y_pos, m_left.transform.localPosition.z);
        m_left.transform.localScale = new Vector3(x_scale, y_scale, m_left.transform.localScale.z);
    }


    void updateRightMask()
    {
        //scale
        float x_scale = m_maskSize.x / 2.0f - (m_holePos.x + m_holeSize.x / 2.0f);
        float y_scale = m_maskSize.y;
        
        //position
        float x_pos = m_maskSize.x / 2.0f - x_scale / 2.0f;
        float y_pos = 0.0f;

        m_right.transform.localPosition = new Vector3(x_pos, y_pos, m_right.transform.localPosition.z);
        m_right.transform.localScale = new Vector3(x_scale, y_scale, m_right.transform.localScale.z);
    }
}
