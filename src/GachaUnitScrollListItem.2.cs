/*
 * Shows one slot of the gacha unit strip. SetData receives a unit ID and shows that unit's texture
 * with the collider enabled, or hides both for ID 0.
 */
using UnityEngine;
using JsonFx.Json;
using M2DLibCs;
using UnityExtensions;

public class GachaUnitScrollListItem : DynamicListItem<uint> {
	
	[SerializeField] int m_selectedID;
	[SerializeField] bool m_isHighLighted = false;
	[SerializeField] TweenPosition m_tweenPos;
	[SerializeField] GameObject m_selectorObj;
	
	[SerializeField] UILabel m_label;
	[SerializeField] UITexture m_texture;
	[SerializeField] BoxCollider m_box;

	DynamicListHandler<uint> m_handler;
	
	uint m_unitID;
	
	protected override void OnEnable() {
		base.OnEnable ();
		m_box = GetComponent<BoxCollider> ();
		// The handler is looked up on the parent each time the object is enabled; a missing one
		// only logs a warning.
		m_handler = transform.parent.GetComponent<DynamicListHandler<uint>>();
		
		if (m_handler == null) {
			D.Warn("No Handler");
		}
	}
	
	void LoadTexture () {
		// The ID is padded to four digits, so unit 7 loads Textures/UnitFull/0007. If that texture
		// is absent, thumbnail 0001 is loaded instead.
		string unitThumbnail = string.Format ("{0:D4}", m_unitID);
		string thumbnailUnitPath = "Textures/UnitFull/" + unitThumbnail;
		Texture texture = Resources.Load<Texture> (thumbnailUnitPath);
		if (texture == null) {
			D.Warn("you have try to load unvalid unit object!!! system force it to load unit object 1");
			unitThumbnail = "0001";
			thumbnailUnitPath = "Textures/UnitThumbNails/" + unitThumbnail;
			texture = Resources.Load<Texture> (thumbnailUnitPath);
		}
		m_texture.SetTexture (texture, false);
	}
	
	public override void SetData(params object[] data) {

		//default = enabled set to false
		gameObject.SetActive (true);
		if (data != null) {
			// data[0] must be a boxed uint, because the unboxing cast throws for any other boxed
			// type. Null data keeps the previous ID and texture.
			m_unitID = (uint) data[0];

			// m_unitID is unsigned, so only 0 reaches this branch. Disabling the collider stops
			// the empty slot from taking touches.
			if (m_unitID <= 0) {  // no unit, abra
				m_texture.enabled = false;
				m_box.enabled = false;
				return;
			}

			m_box.enabled = true;
			m_texture.enabled = true;

			LoadTexture ();
		}
	}
	
	public override void InitItem(Vector3 startPos, int index, int totalCreatedItem, int totalRealItem, int maxCol, int itemSize, ListType listType, bool m_loop)
	{	
		base.InitItem(startPos, index, totalCreatedItem, totalRealItem, maxCol, itemSize, listType, m_loop);
	}
	
	public override void UpdateItem(int index) {
		base.UpdateItem (index);
	}
	
	public override void LateUpdate() {
		
		IsSelected ();
	}
	
	bool IsSelected()
	{
		return false;
	}
}
