/*
 * Lays out one help tip: a localized title, a body, and an optional banner placed under the body.
 * It then records the content height that HelpDetails uses to stack tips, and resizes the box
 * collider to the whole prefab.
 */
using UnityEngine;
using UnityExtensions;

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

    //To be used by helpContent prefab.
    public float m_height;

    public void Init(HelpAndTipsCategory cat, int tipNumber)
    {
        int category = (int)cat;
        // Only the tip number is padded: category 2, tip 3 gives HELP_TITLE_CAT2_TIP0003.
        m_titleLabel.text = Text.Get("HELP_TITLE_CAT" + category.ToString() + "_TIP" + tipNumber.ToString("d4"), TextSubjectVerbAgreement.SINGULAR);
        m_descriptionLabel.text = Text.Get("HELP_BODY_CAT" + category.ToString() + "_TIP" + tipNumber.ToString("d4"), TextSubjectVerbAgreement.SINGULAR);
        m_titleLabel.ConstraintSize();

        //Load Banner if it exists.
        Texture tex = Resources.Load<Texture>("Textures/Info/help_cat_" + category.ToString() + "_tip" + tipNumber.ToString("d4"));
        if (tex != null)
        {
            m_banner.gameObject.SetActive(true);
            m_banner.mainTexture = tex;
            m_banner.MakePixelPerfect();

            var bounds = NGUIMath.CalculateRelativeWidgetBounds(m_descriptionLabel.transform);
            var descriptionLabelHeight = bounds.size.y * m_descriptionLabel.transform.localScale.y;
            // The banner's top sits 15 units below the bottom of the description, whose height is
            // its bounds scaled by its local scale.
            m_banner.transform.localPosition = new Vector3(0f, m_descriptionLabel.transform.localPosition.y - descriptionLabelHeight - 15f, -5f);
        }
        else
        {
            m_banner.gameObject.SetActive(false);
            // With no banner, the widget is hidden and returned to unit scale at the origin.
            m_banner.transform.localScale = new Vector3(1, 1, 1);
            m_banner.transform.localPosition = new Vector3(0, 0, 0);
        }

        //Use this for getting height of prefab to instantiate prefabs on top of each other.
        m_height = NGUIMath.CalculateRelativeWidgetBounds(m_contentContainer.transform).size.y + 10f;

        //Use this for getting the height of prefab to set container size for scroll panel.
        var finalBounds = NGUIMath.CalculateRelativeWidgetBounds(this.gameObject.transform);
        var height = finalBounds.size.y;
        // The collider is centred half the height down plus 40 and made 1.2 times as tall, for
        // example a height of 200 gives a centre y of -60 and a size of 240.
        this.gameObject.GetComponent<BoxCollider>().center = new Vector3(0, (height * -0.5f) + 40, -2.75f);
        this.gameObject.GetComponent<BoxCollider>().size = new Vector3(580, height * 1.2f, 0);
    }
}
