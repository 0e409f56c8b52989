/*
 * Shows a localized loading text and cycles through the suffixes in m_dotStrings, swapping every
 * m_dotDelay seconds, after moving the label left to the negative half-width of its parent's
 * widget bounds.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class LoadingLabelControl : MonoBehaviour
{
    [SerializeField]
    private string m_textKey = null;
    [SerializeField]
    private string[] m_dotStrings = null;
    [SerializeField] private float m_dotDelay = 0.2f;

    private string[] m_text;

    private UILabel m_label;

	// Use this for initialization
	void Start () {

        m_label = GetComponent<UILabel>() as UILabel;

        if (m_label)
        {
            m_label.text = Text.Get(m_textKey); 
        }

        Bounds parentBounds = NGUIMath.CalculateRelativeWidgetBounds(this.transform.parent, this.transform);
        this.transform.localPosition = new Vector3(-parentBounds.extents.x, this.transform.localPosition.y, this.transform.localPosition.z);
        
        // Full strings are built once so the loop only swaps text.
        m_text = new string[m_dotStrings.Length];
        for (int i = 0; i < m_dotStrings.Length; i++)
        {
            m_text[i] = Text.Get(m_textKey) + m_dotStrings[i];
        }

        this.StartTask(mainFlow());
    }

	// Update is called once per frame
	void Update () {


    
    }

    IEnumerator mainFlow()
    {
        int stringIndex = 0;

        float time = 0;

        // Without a UILabel the cycle ends at once.
        if (m_label == null)
        {
            yield break;
        }

        while (true)
        {
            m_label.text = m_text[stringIndex];
            // The index wraps modulo the suffix count, e.g. with three suffixes it runs 0, 1, 2,
            // 0.
            stringIndex = (stringIndex + 1) % m_dotStrings.Length;

            yield return new WaitForSeconds(m_dotDelay);
        }
    }
}
