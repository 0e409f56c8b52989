/*
 * Shows one Codex grid cell: the unit's four-digit number and its thumbnail, tinted by how much
 * the player knows about the unit. Init only stores the unit ID and knowledge state. Refresh then
 * applies them, so call Init before Refresh, and call Refresh again after Init to redraw.
 */
using EvbeDor;
using UnityEngine;

public class CodexContent : MonoBehaviour {

    // Reference
    [SerializeField]
    private UILabel m_idLabel = null;
    [SerializeField]
    private UITexture m_thumbnail = null;

    // Data
    private uint             m_unitID;
    private UnitKnowledgeType m_type;

	// Use this for initialization
	void Start () {
	
	}

    public void Init(uint unitID, UnitKnowledgeType type)
    {
        m_unitID = unitID;
        m_type = type;
    }

    // refresh codex content
    public void Refresh()
    {
        // The "d4" format pads to at least four digits, so unit 7 reads "No. 0007" and unit 12345
        // reads "No. 12345".
        m_idLabel.text = "No. " + m_unitID.ToString("d4");

        // Unknown units stop after the number, so the thumbnail keeps whatever texture and tint it
        // already had.
        if (m_type == UnitKnowledgeType.Unknown)
        {
            return;
        }
        else
        {
            // Get unitdata
            MUnit unit_data = (MUnit)GameUtility.GetMetaManager().GetMetaObject(m_unitID, "unit_stats");

            Texture icon = unit_data.GetIconThumbnailTexture();
            if (icon != null)
            {
                m_thumbnail.mainTexture = icon;
            }

            // Seen units get a grey tint. Any other known state, such as Possess, gets full white.
            if (m_type == UnitKnowledgeType.Seen)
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
