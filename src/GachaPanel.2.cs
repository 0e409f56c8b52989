/*
 * Shows two swipeable gacha pages, one per gacha type, side by side in a shared draggable panel.
 * Drags add up in m_diffX and are forwarded to the panel, while the neighbour page moves to the
 * side being revealed. On release, the drag is clamped, and FindNextX picks the page-width
 * multiple that the panel springs to. A click on the page button raises OnGachaPanelButtonClicked
 * with the page's type.
 */
using UnityEngine;
using UnityExtensions;

public class GachaPanel : UIDragPanelContents {
	public int m_panelWidth = 430;
	/// <summary>
	/// Accumulated horizontal drag needed for a release to count as a swipe.
	/// </summary>
	public int m_dragTreshold = 150;

	public GachaType m_panelType;
	public GameObject m_sceneObject;
	public UILabel m_titleLabel;
	public GameObject m_neighbour;
	public GameObject m_button;
	public UILabel m_descriptionLabel;

	float m_diffX = 0;

	public static GalnovoAction OnGachaPanelButtonClicked;

	public void RefreshPanel() {

	}
	
	// Use this for initialization
	void Start () {
		UIEventListener.Get (m_button.gameObject).onClick += OnButtonClick;
		if (m_panelType == GachaType.GachaTypePremium) {
			//debug data
			m_titleLabel.text = "Rare Gacha";

			transform.localPosition = new Vector3(0, 0, -1);		//Totally static code at it's best!
		} else if (m_panelType == GachaType.GachaTypeSocial) {
			//debug data
			m_titleLabel.text = "Social Gacha";

			// The social page starts one page width to the right of the premium page at x = 0.
			transform.localPosition = new Vector3(m_panelWidth, 0, -1);
		}
	}

	void OnPress(bool pressed)
	{
		if (enabled && NGUITools.GetActive(gameObject) && draggablePanel != null)
		{
			if(pressed)
			{
				draggablePanel.Press(pressed);
			}
			else
			{
				int nextX = 0;
				// Clamping to plus or minus the threshold makes any long drag land exactly on it,
				// so the >= and <= tests below catch it.
				if(m_diffX > 0)
				{
					if(m_diffX > m_dragTreshold)
					{
						m_diffX = m_dragTreshold;
					}
				}
				else if(m_diffX < 0)
				{
					if(m_diffX < -m_dragTreshold)
					{
						m_diffX = -m_dragTreshold;
					}
				}
				else
				{
					//original position
				}

				//just dragged it over half of the box
				if(m_diffX >= m_dragTreshold)
				{
					//release dragging times right
					nextX = FindNextX((int)draggablePanel.transform.localPosition.x, SwipeDirection.SwipeDirectionRight);
				}
				else if(m_diffX <= -m_dragTreshold)
				{
					//release dragging times left
					nextX = FindNextX((int)draggablePanel.transform.localPosition.x, SwipeDirection.SwipeDirectionLeft);
				}
				else
				{
					//release dragging times less than half the box -> back to previous position
					nextX = FindNextX((int)draggablePanel.transform.localPosition.x, SwipeDirection.SwipeDirectionNone);
				}

				SpringPosition sp = SpringPosition.Begin(draggablePanel.gameObject, new Vector3(nextX, 0, -1), 8f);
				sp.onFinished = OnFinished;

				m_diffX = 0;
			}
		}
	}

	void OnDrag(Vector2 delta)
	{
		if (enabled && NGUITools.GetActive(gameObject) && draggablePanel != null)
		{
			m_diffX += delta.x;

			// Once the accumulated drag passes a full page width, movement stops being forwarded
			// while m_diffX keeps growing, so a drag back must first undo the excess.
			if(m_diffX > m_panelWidth || m_diffX < -m_panelWidth)
			{
				return;
			}

			draggablePanel.Drag(delta);

			// The neighbour jumps to the side being revealed, so the two pages form an endless
			// loop.
			if(m_diffX < 0)
			{
				if(m_neighbour.transform.localPosition.x < gameObject.transform.localPosition.x)
				{
					//on right, move to left 
					m_neighbour.transform.localPosition = new Vector3(gameObject.transform.localPosition.x + m_panelWidth, 0, -1);
				}
			}
			else if(m_diffX > 0)//on left, move to right
			{
				if(m_neighbour.transform.localPosition.x > gameObject.transform.localPosition.x)
				{
					m_neighbour.transform.localPosition = new Vector3(gameObject.transform.localPosition.x - m_panelWidth, 0, -1);
				}
			}
		}
	}

	void OnFinished(SpringPosition spring)
	{
	}

	/// <summary>
	/// Rounds to a page multiple: the whole pages in |currentX|, plus one if the remainder exceeds
	/// the threshold, signed like currentX, then one page back toward zero when swiping toward it.
	/// With width 430 and threshold 150, currentX -500 gives -430 with no swipe and 0 with a right
	/// swipe.
	/// </summary>
	int FindNextX(int currentX, SwipeDirection swipeDirection)
	{
		int diffX = Mathf.Abs(currentX);
		
		//FIND MOD
		int mod = 0;
		int multiplier = 0;
		int nextX = 0;
		
		while(diffX >= m_panelWidth)
		{
			diffX -= m_panelWidth;
			multiplier++;
		}
		
		if(diffX > m_dragTreshold)
		{
			multiplier++;
		}
		
		if(multiplier >= 1)
		{
			nextX = multiplier;
			
			nextX = nextX * (currentX < 0 ? -1 : 1);
			if(swipeDirection == SwipeDirection.SwipeDirectionLeft && currentX > 0)
			{
				nextX--;
			}
			else if(swipeDirection == SwipeDirection.SwipeDirectionRight && currentX < 0)
			{
				nextX++;
			}
		}
		else
		{
			return 0;
		}
		return m_panelWidth * nextX;
	}

	void OnButtonClick(GameObject param) {
		OnGachaPanelButtonClicked.InvokeEvent (m_panelType);
	}
}
