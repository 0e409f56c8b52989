/*
 * Shows localized loading text followed by dot suffixes that cycle. Start builds one full string
 * for each entry in m_dotStrings, and a coroutine then writes them to the label in turn every
 * m_dotDelay seconds without end.
 */
using System.Collections;
using EvbeDor;
using UnityEngine;
using UnityExtensions;

public class LoadingLabelControl : MonoBehaviour 
{
	[SerializeField] string m_textKey;
	[SerializeField] string[] m_dotStrings;
	[SerializeField] float m_dotDelay = 0.2f;

	string[] m_text;
	UILabel m_label;

	void Start () 
	{
		m_label = GetComponent<UILabel>();

		if(m_label)
		{
			m_label.text = Text.Get(m_textKey, TextSubjectVerbAgreement.SINGULAR);
		}

		Bounds boundsRelative = NGUIMath.CalculateRelativeWidgetBounds(transform.parent, transform);
		// Places the label at minus half its measured width; for example, a 200-wide label goes to
		// x = -100. The bounds are measured after the base text is set but before any dots are
		// added.
		transform.localPosition = new Vector3(-boundsRelative.extents.x, transform.localPosition.y, transform.localPosition.z);

		m_text = new string[m_dotStrings.Length];

		for(int i = 0; i < m_dotStrings.Length; ++i)
		{
			m_text[i] = Text.Get(m_textKey, TextSubjectVerbAgreement.SINGULAR) + m_dotStrings[i];
		}

		this.StartTask (mainFlow ());
	}

	void Update ()
	{
	}

	IEnumerator mainFlow ()
	{
		int stringIndex = 0;
		float time = 0f;

		if(m_label == null)
		{
			yield break;
		}

		while (true)
		{
			m_label.text = m_text[stringIndex];
			// The index wraps at the number of suffixes, so three suffixes cycle 0, 1, 2, 0. An
			// empty m_dotStrings throws on the first array access.
			stringIndex = (stringIndex + 1) % m_dotStrings. Length;
			yield return new WaitForSeconds (m_dotDelay);
		}
	}
}
