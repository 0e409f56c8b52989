/*
 * One picture slot of the unit carousel, filled by the list handler through SetData with a unit
 * ID.
 */
using UnityEngine;

public class GachaUnitScrollListItem : DynamicListItem<uint>
{
	#region Vars
	
	[SerializeField] private int 				m_selectedID;
	[SerializeField] private bool				m_isHighLighted;
	#region Private Vars

	[SerializeField] private TweenPosition 		m_tweenPos;
	[SerializeField] private GameObject			m_selectorObj;
	
	[SerializeField] private UILabel			m_label;
	[SerializeField] private UITexture			m_texture;
	[SerializeField] private BoxCollider		m_box;
	
	private DynamicListHandler<uint>			m_handler;
	
	private uint								m_unitID;
	#endregion
	
	#region Public Vars
	
	#endregion
	
	#endregion	
	
	#region Monobehaviors
	protected override void OnEnable()
	{
		base.OnEnable();
		
		// The collider and the handler on the parent are looked up each time the item is enabled;
		// a missing handler only logs a warning.
		m_box = GetComponent<BoxCollider>();
		
		m_handler = transform.parent.GetComponent<DynamicListHandler<uint>>();
		if (m_handler == null)
		{
			D.Warn("No Handler");
		}
	}
	
	private void LoadTexture () {
		// The ID is padded to four digits for the path, e.g. 12 loads Textures/UnitFull/0012; when
		// nothing loads, the thumbnail 0001 from Textures/UnitThumbNails is shown instead.
		string label_str = string.Format("{0:D4}", m_unitID );
		string path = "Textures/UnitFull/" + label_str;
		Texture img = Resources.Load<Texture>(path);
	    
		if (img == null)
		{
			D.Warn("you have try to load unvalid unit object!!! system force it to load unit object 1" );
			label_str = "0001";
			path = "Textures/UnitThumbNails/" + label_str;
			img = Resources.Load<Texture>(path);
		}
	    
	    m_texture.SetTexture(img);
	}
	#endregion 
	
	#region Public Functions
	public override void SetData(params object[] data) 
	{
		gameObject.SetActive(true);
		if(data != null)
		{
			// data[0] must be a boxed uint, because unboxing to uint throws for any other type; a
			// null array only activates the slot and leaves its contents as they were.
			m_unitID = (uint)data[0];
			
			// ID 0 marks an empty slot: the picture is hidden, the collider is disabled so the
			// slot takes no touches, and no texture is loaded.
			if(m_unitID <= 0)
			{
				m_texture.enabled = false;
				m_box.enabled = false;
				return;
			}
			
			m_box.enabled = true;
			m_texture.enabled = true;
			
			LoadTexture();
		}
		
	}

	public override void InitItem (Vector3 startPos, int index, int totalCreatedItem, int totalRealItem, int maxCol, int itemSize, ListType listType, bool m_loop) 
	{
		base.InitItem(startPos, index, totalCreatedItem, totalRealItem, maxCol, itemSize, listType, m_loop);
	}

	public override void UpdateItem(int index)
	{
		base.UpdateItem(index);
	}
	
	public override void LateUpdate ()
	{
		IsSelected();
	}
	

	#endregion
	
	#region Private Functions
	private bool IsSelected()
	{
		return false;

	}
	#endregion
}
