/*
 * Shows one hero power pack as a button with its quantity and cost, and reports clicks through a
 * static callback shared by all such buttons. Init stores the pack data and lays out the cost icon
 * and number. OnEnable and OnDisable add and remove the click handler, so only enabled buttons
 * report. Each click sends the stored quantity, cost and index.
 */
using UnityEngine;
using UnityExtensions;

// ################################################################################
/*! \class HeroPowerButton
 *
 * \brief Button that displays the quantity and the cost.
 * 
 */
// ################################################################################

public class HeroPowerButton : MonoBehaviour 
{
	// ################################################################################
	// INSPECTOR VARIABLE
	// ################################################################################
	
	[SerializeField] private UILabel m_label;
	[SerializeField] private UILabel m_costLabel;
	[SerializeField] private GameObject m_costIcon;
	/// <summary>
	/// Public so the scroll panel can reach it after instantiation and hook it into its draggable
	/// panel.
	/// </summary>
	public  GameObject m_button;
	
	// ################################################################################
	// PRIVATE VARIABLE
	// ################################################################################
	
	private int m_quantity;
	private int m_totalCost;
	private uint m_itemIndex;
	
	// ================================================================================
	// CALLBACK
	// ================================================================================
	
	public static GalnovoAction m_onClickCallback;
		
	// ================================================================================
	/*! \brief Add the callback.
	 * 
	 */
	// ================================================================================

	void OnEnable()
	{
		UIEventListener.Get(m_button).onClick += OnButtonClick;
	}
	
	// ================================================================================
	/*! \brief Remove the callback on disable.
	 * 
	 */
	// ================================================================================

	void OnDisable()
	{
		UIEventListener.Get(m_button).onClick -= OnButtonClick;
	}
	
	// ================================================================================
	/*! \param quantity
	 * \param totalCost
	 * \param itemIndex
	 * 
	 * \brief Initialize the data.
	 * 
	 */
	// ================================================================================
	
	public void Init(int quantity, int totalCost, uint itemIndex)
	{
		m_itemIndex = itemIndex;
		m_quantity = quantity;
		m_totalCost = totalCost;
		// The localized noun is fetched with quantity, so its form agrees with the number shown.
		m_label.text = quantity.ToString() + " " + Text.Get("GENERAL_HERO_POWER", quantity);
		m_label.transform.localScale = new Vector3(45f, 45f, 1f);
		m_label.ConstraintSize();
		
		m_costLabel.text = totalCost.ToString();
		
		var iconWidth = NGUIMath.CalculateRelativeWidgetBounds(m_costIcon.transform).size.x * m_costIcon.transform.localScale.x;
		var costLabelWidth = NGUIMath.CalculateRelativeWidgetBounds(m_costLabel.transform).size.x * m_costLabel.transform.localScale.x;
		// Centres icon and cost as one group with a 5-unit gap: a 40-wide icon and a 20-wide cost
		// give width 65, the icon at -32.5 and the cost label at -32.5 + 40 + 5 = 12.5.
		var width = iconWidth + costLabelWidth + 5f;
		
		m_costIcon.transform.localPosition = new Vector3(width * -0.5f, 0f, -2f);
		m_costLabel.transform.localPosition = new Vector3(m_costIcon.transform.localPosition.x + iconWidth + 5f, 4f, -4f);
	}
	
	// ================================================================================
	/*! \param param
	 * 
	 * \brief Callback to button event.
	 * 
	 */
	// ================================================================================
	
	private void OnButtonClick(GameObject param)
	{
		// m_onClickCallback is static, so every handler added to it hears every enabled button.
		// The values are boxed into a params array that handlers unbox by position, so the order
		// and exact types (int, int, uint) must stay in step with the receiving casts, or unboxing
		// throws InvalidCastException.
		m_onClickCallback.InvokeEvent(m_quantity, m_totalCost, m_itemIndex);
	}
}
