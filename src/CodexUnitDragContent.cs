/*
 * Drag content for cards in the unit collection scroll list. Start caches the panel clip range and
 * the parent's starting position. InitDragContent and UpdateIndex supply the card's row and list
 * settings. On each drag start in a non-looping vertical list, the first and last rows decide
 * whether the shared draggable panel may move. Clicking a possessed unit loads its prefab and
 * hides the list while the unit detail display is open, and the display's close callback restores
 * it.
 */
using UnityEngine;
using System.Collections;
using UnityExtensions;
using EvbeDor;

public class CodexUnitDragContent : DragContent
{
	[SerializeField]
	private GameObject m_backButton;
	
	[SerializeField]
	private GameObject m_titleLabel;
	
	[SerializeField]
	private GameObject m_scrollPanel;
	
	[SerializeField]
	private GameObject m_background;
	
	private Vector4 m_clipRange;
	private int m_currentRow;
	private int m_size;
	
	private int m_totalCreatedRowCol;
	private ListType m_listtype;
	private bool m_loop;
	private Vector3 m_parent;
	
	public MUnit UnitData
	{
		get
		{
			// Casts the base class's m_objectData to MUnit.
			return (MUnit)(this.m_objectData);
		}
		
		set
		{
			this.m_objectData = value;
		}
	}
	
	public void OnEnable()
	{
		// The panel is looked up on the parent each time the card is enabled, and the drag-start
		// handler is removed again in OnDisable.
		m_draggablePanel = transform.parent.GetComponent<DraggablePanel>();
		
		if(m_draggablePanel)
		{
			m_draggablePanel.onDragStarted += this.OnDragStarted;
		}
	}
	
	public void OnDisable()
	{
		m_draggablePanel.onDragStarted -= this.OnDragStarted;
	}
	
	// Use this for initialization
	void Start () 
	{
		UIPanel panel = transform.parent.GetComponent<UIPanel>();
	       
        if(panel){		
        	// Keeps a copy of the clip range taken at start, which OnDragStarted uses as the fixed
        	// reference.
        	m_clipRange = new Vector4(panel.clipRange.x, panel.clipRange.y, panel.clipRange.z, panel.clipRange.w);	
			float offset = EvbeDorUtilities.RootScreenHeight() - EvbeDorUtilities.designedHeight;
			
			if(offset > 0)
			{
			}
		}
		
		// The unit data comes from the sibling CodexUnitScrollListItem; the parent's position is
		// then recorded as the baseline for the edge checks.
		CodexUnitScrollListItem item = GetComponent<CodexUnitScrollListItem>();
		
		if(item != null)
		{
			m_objectData = item.m_MUnit;	
		}
		
		// Record the initial state of parent's position
		m_parent = this.transform.parent.localPosition;
	}
	
	/// <summary>
	/// Stores the row, total row count, list type, loop flag and item size that OnDragStarted
	/// reads.
	/// </summary>
	public void InitDragContent(int currentRow, int currentCol, int displayRowCol, int totalCreatedRowCol, int size, ListType type, bool loop)
	{	
		m_currentRow = currentRow;
		m_totalCreatedRowCol = totalCreatedRowCol;
		m_listtype = type;
		m_loop = loop;
		
		m_size = size;
	}
	
	/// <summary>
	/// Called when the card is reused for another row, so the edge checks see its new index.
	/// </summary>
	public void UpdateIndex(int currentRow, int currentCol)
	{	
		m_currentRow = currentRow;
	}
	
	public void UpdateObjectData(params object[] data)
	{
		CodexUnitScrollListItem item = GetComponent<CodexUnitScrollListItem>();
		
		if(item != null)
		{
			m_objectData = item.m_MUnit;	
		}
	}
	
	private void OnDragStarted()
	{
		// Only non-looping vertical lists are clamped. Rows other than the first and last leave
		// m_ShouldMove as it is.
		if(!m_loop && m_listtype == ListType.Vertical)
		{
			if(UICamera.currentTouch.delta.y < 0)
			{
				// move the scrollview up
				if(m_currentRow == 0)
				{
					// Checking if the start of the content is visible on the panel or not 
					// Fail - disable scroll
				
					float detectBottom = m_clipRange.y + m_parent.y + m_clipRange.w/2 - (m_size/2);
					// The card's y is the parent's y plus its own local y. For the first row, the
					// threshold is clipY + parentStartY + clipH/2 - size/2; with 0, 0, 400 and 100
					// this gives 150, so a card at 140 stops the panel. size/2 uses integer
					// division, so a size of 101 counts as 50.
					float vertical = transform.parent.localPosition.y + transform.localPosition.y;
			
					if(vertical < detectBottom)
					{
						m_draggablePanel.m_ShouldMove = false;
					}
					else
					{
						m_draggablePanel.m_ShouldMove = true;
					}
				}
			}
			else if(UICamera.currentTouch.delta.y > 0)
			{
				// move the scrollview down
				if(m_currentRow == m_totalCreatedRowCol - 1)
				{
					// Checking if last item is visible on the panel or not 
					// Fail - disable scroll
				
					// Calculate the location for detection
					float detectTop = m_clipRange.y + m_parent.y - m_clipRange.w/2 + (m_size/2);
					// Get the current y axis
					float vertical = transform.parent.localPosition.y + transform.localPosition.y;
					
					// For the last row, the threshold mirrors the first: with the same numbers it
					// is -150, and a card above that stops the panel.
					if(vertical > detectTop)
					{						
						m_draggablePanel.m_ShouldMove = false;
					}
					else
					{	
						m_draggablePanel.m_ShouldMove = true;
					}
				}
			}
		}
	}
	
	private void OnClick()
	{
		// NGUI sends OnClick to this component; only units the player possesses open the detail
		// display.
		if(UnitData != null)
		{
			UnitKnowledgeType readType = GameUtility.GetGamePlayer().GetPlayerUnitKnowledge(UnitData.ID);
			
			if(readType == UnitKnowledgeType.Possess)
			{	
				StartCoroutine("LoadUnitPrefab");
			}
		}
	}
	
	/// <summary>
	/// Shows the polling popup and, if the unit prefab is not loaded yet, waits until the load task
	/// finishes.
	/// </summary>
	private IEnumerator LoadUnitPrefab()
	{
		Service.Get<PopupService>().ShowPolling(string.Empty);
		
		UnitAssetService unit_loader = Service.Get<UnitAssetService>();
		if(!unit_loader.isUnitLoaded(UnitData.ID, UnitBundleLoader.UNIT_ASSET_TYPE.PREFAB))
		{
			yield return this.StartTask(unit_loader.loadSingleUnitFlow(UnitData.ID, UnitBundleLoader.UNIT_ASSET_TYPE.PREFAB, false, false)).UntilDone;
		}
		
		Service.Get<PopupService>().HidePolling();
		
		//hide detail elements.
		m_scrollPanel.SetActive(false);
		// Hides the list elements while the detail display is open; its close callback shows them
		// again and unloads other prefabs.
		m_titleLabel.SetActive(false);
		m_backButton.SetActive(false);
		m_background.SetActive(false);
		GameUtility.LaunchUnitDetailDisplay(UnitData.ID, 1, (object[] action) => { m_scrollPanel.SetActive(true);
																	m_titleLabel.SetActive(true);
																	m_backButton.SetActive(true);
																	m_background.SetActive(true); 
																	GameUtility.UnloadOtherPrefabs();																	
		}, true, true);

		yield return null;
	}
}
