/*
 * On wake, fills each UILabel with the localized string for the key at the same index in m_enums.
 * It uses SetLocalizedText when bAutoConstraints is set and assigns Text.Get otherwise, and it
 * removes the label's outline when the language is Korean.
 */
using UnityEngine;
using UnityExtensions;

public class LabelLocalization : MonoBehaviour 
{
	[SerializeField]
	private UILabel[] m_label;
	[SerializeField]
	private string[] m_enums; // multilingual text enum

	public bool bAutoConstraints;

	public string[] MTF_ENUMS
	{
	    get{ return m_enums; }
		set{ m_enums = value; }
	}

	//テキストの改行とかは各自でつけてね
	void Awake()
	{
		// A count mismatch only logs a warning, and the loop still walks m_label, so m_enums needs
		// at least as many entries.
		if( m_label.Length != m_enums.Length )
		{
			D.Warn("number of labels and number of enoughs does not tally");
		}
		
		for( int i=0; i < m_label.Length;i++)
		{

			if( m_label[i] != null )
			{
				if( bAutoConstraints)
				{
					m_label[i].SetLocalizedText( m_enums[i] );
				}
				else
				{
					m_label[i].text = Text.Get( m_enums[i] ) ;
				}
			}

			//NOTE: remove outlines for Asian languages in accordance to design team.
			if( m_label[i] != null && Text.GetCurrentLanguage() == TextLanguage.KOREAN )
			{
				m_label[i].effectStyle = UILabel.Effect.None;
			}
		}
	}

	void Start () 
	{
		
	}
}
