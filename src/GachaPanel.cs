/*
 * Drives one of two side-by-side gacha shop pages that the player swipes between. Start puts the
 * premium page at x 0 and the social page one page width to the right. OnDrag forwards drags to
 * the shared draggable panel, tracks the horizontal distance in m_diffX and moves the neighbour
 * page to the side being uncovered. On release, OnPress snaps the panel to a whole page with a
 * spring. The page button raises a static event carrying the page type.
 */
using UnityEngine;
using UnityExtensions;

public class GachaPanel : UIDragPanelContents
{
	public GachaType		m_panelType;
    public GameObject m_sceneObject;
	
	//Label to show the title based on the GachaType
	public UILabel			m_titleLabel;
	
	//Neighbour Status
	public GameObject		m_neighbour;
	public GameObject		m_button;
	/// <summary>
	/// Horizontal drag distance since the last release; it is reset to 0 after each snap.
	/// </summary>
	private float			m_diffX;
	public int				m_panelWidth = 430;
	public int				m_dragTreshold = 150;
	public UILabel			m_descriptionLabel;
	
	#region Event Listener
	public static GalnovoAction OnGachaPanelButtonClicked;
	#endregion
	
	public void RefreshPanel()
	{
		
	}
	
	// Use this for initialization
	void Start ()
	{
        UIEventListener.Get(m_button.gameObject).onClick += OnButtonClick;
		
		if(m_panelType == GachaType.GachaTypePremium)
		{
			m_titleLabel.text = "Rare Gacha";
			transform.localPosition = new Vector3(0, 0, -1);
		}
		else if(m_panelType == GachaType.GachaTypeSocial)
		{
			m_titleLabel.text = "Social Gacha";
			transform.localPosition = new Vector3(m_panelWidth, 0, -1);
		}
		
	}
	
	private void OnPress (bool pressed)
    {
		if (enabled && NGUITools.GetActive(gameObject) && draggablePanel != null)
        {        												
			if (pressed) draggablePanel.Press(pressed);
			else
			{
				int nextX = 0;
				
				// The distance is clamped to the threshold so a long swipe still counts as exactly
				// one page, and only a drag that reaches the threshold picks a direction.
				if(m_diffX > 0)
				{
					if(m_diffX > m_dragTreshold)
					{
						m_diffX = m_dragTreshold;
					}
				}
				else if (m_diffX < 0)
				{
					if(m_diffX < (m_dragTreshold * -1))
					{
						m_diffX = m_dragTreshold * -1;
					}
				}
				
				if(m_diffX >= m_dragTreshold)
				{
					nextX = FindNextX((int)draggablePanel.transform.localPosition.x, SwipeDirection.SwipeDirectionRight);
				}
						
				else if(m_diffX <= (m_dragTreshold * -1))
				{
					nextX = FindNextX((int)draggablePanel.transform.localPosition.x, SwipeDirection.SwipeDirectionLeft);
				}
				else nextX = FindNextX((int)draggablePanel.transform.localPosition.x, SwipeDirection.SwipeDirectionNone);
				
				// Springs to the chosen page at strength 8, keeping z at -1 like the pages
				// themselves.
				SpringPosition sp = SpringPosition.Begin(draggablePanel.gameObject, new Vector3(nextX, 0, -1), 8f);
                sp.onFinished = OnFinished;
				
				m_diffX = 0;
			}
        }     
    }
 
    private void OnDrag (Vector2 delta)
    {
        if (enabled && NGUITools.GetActive(gameObject) && draggablePanel != null)
        {
			m_diffX += delta.x;
			
			// Past one page width in either direction the drag stops moving the panel, though the
			// distance keeps accumulating.
			if(m_diffX > m_panelWidth || m_diffX < (m_panelWidth * -1))
			{
				return;
			}
			
			draggablePanel.Drag(delta);
										
			if(m_diffX < 0)
			{
				// When dragging left with the neighbour on the left, the neighbour is moved one
				// page to the right of this page, so the two pages swap around as the player keeps
				// swiping.
				Vector3 neighbourLocalPosition = m_neighbour.transform.localPosition;
				if(neighbourLocalPosition.x < gameObject.transform.localPosition.x)
				{
					m_neighbour.transform.localPosition = new Vector3(gameObject.transform.localPosition.x + m_panelWidth, 0f, -1f);
				}
			}
			else if(m_diffX > 0)
			{
				Vector3 neighbourLocalPosition = m_neighbour.transform.localPosition;
				if(neighbourLocalPosition.x > gameObject.transform.localPosition.x)
				{
					m_neighbour.transform.localPosition = new Vector3(gameObject.transform.localPosition.x - m_panelWidth, 0f, -1f);
				}
			}
        }
    }
	
	private void OnFinished(SpringPosition spring) 
	{
	}
	
	
	/// <summary>
	/// Snaps an x position to a multiple of m_panelWidth: whole widths are counted, and a remainder
	/// over the threshold rounds up. A swipe pointing back toward zero then moves one page that
	/// way. For example, with width 430 and threshold 150, -200 gives one page, so -430 on a left
	/// swipe and 0 on a right swipe, while -100 always gives 0.
	/// </summary>
	private int FindNextX(int currentX, SwipeDirection swipeDirection)
	{
		int tmpX = Mathf.Abs(currentX);
		
		int nearestIndex = 0;
		int recalculateFactor = 0;
		
		while(true)
		{
			if(tmpX >= m_panelWidth)
			{
				tmpX = tmpX - m_panelWidth;
				++nearestIndex;
			}
			else
			{
				if(tmpX > m_dragTreshold)
				{
					++nearestIndex;
				}
				break;
			}
		}
		
		if(nearestIndex >= 1)
		{
			recalculateFactor = nearestIndex * (currentX >= 0 ? 1 : -1);
			
			if(swipeDirection == SwipeDirection.SwipeDirectionLeft)
			{
				if(currentX > 0)
				{
					recalculateFactor--;
				}
			}
			else if(swipeDirection == SwipeDirection.SwipeDirectionRight)
			{
				if(currentX < 0)
				{
					recalculateFactor++;
				}
			}
		}
		else
		{
			return 0;
		}
		return m_panelWidth * recalculateFactor;
	}
    private void OnButtonClick(GameObject param)
    {
        OnGachaPanelButtonClicked.InvokeEvent(m_panelType);
    }
}
