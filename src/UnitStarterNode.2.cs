/*
 * Shows one unit's frame and portrait textures and, when clicked, broadcasts that unit through the
 * static OnUnitSelected event shared by every node.
 */
using UnityEngine;
using EvbeDor;
using UnityExtensions;

public class UnitStarterNode : MonoBehaviour
{
	[SerializeField]
	private UITexture m_frame;

	[SerializeField]
	private UITexture m_portrait;

	private Unit m_unitdata;

	public static GalnovoAction OnUnitSelected;
	
	public void SetData(Unit unit)
	{
		this.m_unitdata = unit;
		D.Warn("Loading Texture!" + this.m_unitdata.unit_id, false);
		if (this.m_frame != null)
		{
			this.m_frame.SetTexture(this.m_unitdata.GetSmallFrameTexture(), false);
		}
		if (this.m_portrait != null)
		{
			this.m_portrait.SetTexture(GameUtility.GetIconThumbnailTextureForUnit(this.m_unitdata), false);
		}
	}

	private void OnClick()
	{
		if (UnitStarterNode.OnUnitSelected != null)
		{
			// Passes the unit as the only argument; it is null if SetData never ran.
			UnitStarterNode.OnUnitSelected.InvokeEvent(new object[]
			{
				this.m_unitdata
			});
		}
	}
}
