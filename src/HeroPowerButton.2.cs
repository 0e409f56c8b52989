/*
 * Shows one hero-power offer (a quantity and its total cost) and reports clicks through the static
 * m_onClickCallback event, which carries the quantity and cost. Init sets the label text and
 * centers the cost icon and cost label as a pair; the click listener is attached only while the
 * object is enabled.
 */
using UnityEngine;
using UnityExtensions;

public class HeroPowerButton : MonoBehaviour
{
	[SerializeField]
	private UILabel m_label;

	[SerializeField]
	private UILabel m_costLabel;

	[SerializeField]
	private GameObject m_costIcon;

	public GameObject m_button;

	private int m_quantity;

	private int m_totalCost;

	/// <summary>
	/// Shared by every button; the payload order is quantity, then total cost.
	/// </summary>
	public static GalnovoAction m_onClickCallback;

	private void OnEnable()
	{
		UIEventListener.Get(m_button).onClick += OnButtonClick;
	}

	private void OnDisable()
	{
		UIEventListener.Get(m_button).onClick -= OnButtonClick;
	}

	public void Init(int quantity, int totalCost)
	{
		m_quantity = quantity;
		m_totalCost = totalCost;
		m_label.text = quantity + " " + Text.Get("GENERAL_HERO_POWER", quantity);
		// Resets the label scale before constraining it, so each call to Init starts from the same
		// size.
		m_label.transform.localScale = new Vector3(45f, 45f, 1f);
		m_label.ConstraintSize();
		m_costLabel.text = totalCost.ToString();
		float iconWidth = NGUIMath.CalculateRelativeWidgetBounds(m_costIcon.transform).size.x * m_costIcon.transform.localScale.x;
		float costWidth = NGUIMath.CalculateRelativeWidgetBounds(m_costLabel.transform).size.x * m_costLabel.transform.localScale.x;
		// The icon and cost are centered together with a 5-unit gap; a 20-wide icon and a 40-wide
		// cost give a total of 65, which puts the icon at -32.5 and the cost at -7.5.
		float totalWidth = iconWidth + costWidth + 5f;
		m_costIcon.transform.localPosition = new Vector3(totalWidth * -0.5f, 0f, -2f);
		m_costLabel.transform.localPosition = new Vector3(m_costIcon.transform.localPosition.x + iconWidth + 5f, 4f, -4f);
	}

	private void OnButtonClick(GameObject param)
	{
		m_onClickCallback.InvokeEvent(new object[] { m_quantity, m_totalCost });
	}
}
