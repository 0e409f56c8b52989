/*
 * Sets each label's text once on Awake from the key at the same index in m_enums, through
 * SetLocalizedText when bAutoConstraints is set and through Text.Get otherwise.
 */
using UnityEngine;
using UnityExtensions;

//Localize String Based on Enum
public class LabelLocalization : MonoBehaviour {

    [SerializeField]
    private UILabel[] m_label;
    [SerializeField]
    private string[] m_enums;
    
    public bool bAutoConstraints;
    
    public string[] MTF_ENUMS { 
        get { return m_enums;} 
        set { m_enums = value; }
    }

    void Awake()
    {
        if (m_label.Length != m_enums.Length) {
            D.Warn("number of labels and number of enoughs does not tally");
        }

        for (int i = 0; i < m_label.Length; i++) {
            // Empty label slots are skipped, though their keys still hold an index.
            if (m_label[i] != null) {
                if (bAutoConstraints) {
                    m_label[i].SetLocalizedText((m_enums[i]));
                }
                else {
                    m_label[i].text = Text.Get(m_enums[i]);
                }
            }
        }
    }

	void Start () {
	
	}
}
