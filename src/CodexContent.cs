/*
 * Fills one unit collection card. Init stores a unit ID and knowledge level, and Refresh prints
 * the ID and, unless the unit is Unknown, shows its thumbnail from the unit meta data, grey for
 * Seen and white otherwise.
 */
using UnityEngine;
using UnityExtensions;

public class CodexContent : MonoBehaviour 
{
	[SerializeField]
	private UILabel m_idLabel;
	
	[SerializeField]
	private UITexture m_thumbnail;
	
	private uint m_unitID;
	private UnitKnowledgeType m_type;
	
	// Use this for initialization
	void Start () 
	{
	
	}

	public void Init(uint unitID, UnitKnowledgeType type)
	{		
		m_unitID = unitID;
		m_type = type;
	}
	
	public void Refresh()
	{		
		// The ID is zero-padded to four digits, so unit 7 shows as "No. 0007".
		m_idLabel.text = "No. " + m_unitID.ToString("d4");
		
		if(UnitKnowledgeType.Unknown == m_type)
		{
		}
		else
		{
			// An Unknown unit gets only the label, and its texture is left as it was.
			MUnit meta = (MUnit)GameUtility.GetMetaManager().GetMetaObject(m_unitID, "unit_stats");
			
			Texture thumbnail = meta.GetIconThumbnailTexture();
			
			if(thumbnail != null)
			{				
				 m_thumbnail.mainTexture = thumbnail;
			}
			
			if( UnitKnowledgeType.Seen == m_type )
			{
				m_thumbnail.color = Color.grey;
			}		
			else
			{	
				m_thumbnail.color = Color.white;
			}	
		}
	}
}
