/*
 * Builds one help tip from a category and tip number: a title, a body and an optional banner
 * image. When a texture exists, the banner is placed 15 units below the description; otherwise it
 * is hidden. The entry then measures itself, setting m_height for the parent list's stacking and
 * sizing its box collider after the layout is settled.
 */
using UnityEngine;

public class HelpContent : MonoBehaviour
{
	[SerializeField]
	private UILabel m_titleLabel;

	[SerializeField]
	private UILabel m_descriptionLabel;

	[SerializeField]
	private UITexture m_banner;

	[SerializeField]
	private GameObject m_contentContainer;

	public float m_height;

	public void Init(HelpAndTipsCategory cat, int tipNumber)
	{
		int category = (int)cat;
		// The category number is not padded but the tip number is, so category 1 tip 3 reads
		// HELP_TITLE_CAT1_TIP0003.
		m_titleLabel.text = Text.Get("HELP_TITLE_CAT" + category + "_TIP" + tipNumber.ToString("d4"));
		m_descriptionLabel.text = Text.Get("HELP_BODY_CAT" + category + "_TIP" + tipNumber.ToString("d4"));
		m_titleLabel.ConstraintSize();
		Texture texture = Resources.Load<Texture>("Textures/Info/help_cat_" + category + "_tip" + tipNumber.ToString("d4"));
		if (texture != null)
		{
			m_banner.gameObject.SetActive(true);
			m_banner.mainTexture = texture;
			m_banner.MakePixelPerfect();
			// The bounds are in the label's local space, so the size is multiplied by the label's
			// y scale to get its height in the parent's units.
			float descriptionLabelHeight = NGUIMath.CalculateRelativeWidgetBounds(m_descriptionLabel.transform).size.y * m_descriptionLabel.transform.localScale.y;
			Vector3 localPosition = m_banner.transform.localPosition;
			float x = 0f;
			Vector3 localPosition2 = m_descriptionLabel.transform.localPosition;
			localPosition.x = x;
			localPosition.y = localPosition2.y - descriptionLabelHeight - 15f;
			localPosition.z = -5f;
			m_banner.transform.localPosition = localPosition;
		}
		else
		{
			m_banner.gameObject.SetActive(false);
			// The hidden banner is put back to unit scale at the origin.
			m_banner.transform.localScale = new Vector3(1f, 1f, 1f);
			m_banner.transform.localPosition = Vector3.zero;
		}
		// The container height plus 10 becomes m_height, which HelpDetails uses to step the next
		// entry down.
		m_height = NGUIMath.CalculateRelativeWidgetBounds(m_contentContainer.transform).size.y + 10f;
		float height = NGUIMath.CalculateRelativeWidgetBounds(base.gameObject.transform).size.y;
		Bounds bounds = new Bounds(default(Vector3), default(Vector3));
		// The collider is 580 wide and 1.2 times the measured height, centred half the height down
		// plus 40. For example, a height of 200 gives a centre y of -60 and a height of 240.
		bounds.center = new Vector3(0f, height * -0.5f + 40f, -2.75f);
		bounds.size = new Vector3(580f, height * 1.2f, 0f);
		base.gameObject.GetComponent<BoxCollider>().center = bounds.center;
		base.gameObject.GetComponent<BoxCollider>().size = bounds.size;
	}
}
