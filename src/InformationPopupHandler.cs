/*
 * Shows a paged help popup for one category, with a title, an optional picture and scrolling text
 * per page. Init stores the close callback, starts at page 1, takes the page count from
 * GetTotalPage, sets the title and draws the first page through SetupPage. Each next click
 * advances the page and turns the next button into a close button on the last page. Past the last
 * page, it closes the popup and invokes the callback.
 */
using EvbeDor;
using UnityEngine;
using UnityExtensions;

public class InformationPopupHandler : MonoBehaviour
{
    [SerializeField]
    private InformationPopupCategory m_category;

    [SerializeField]
    private int m_currentPage;

    [SerializeField]
    private int m_totalPage;

    [SerializeField]
    private UITexture m_texture;

    [SerializeField]
    private UILabel m_title;

    [SerializeField]
    private UILabel m_text;

    [SerializeField]
    private UIDraggablePanel m_scrollPanel;

    [SerializeField]
    private GameObject m_scrollPanelContent;

    [SerializeField]
    private UIScrollBar m_scrollBar;

    [SerializeField]
    private GameObject m_closeButton;

    [SerializeField]
    private GameObject m_nextButton;

    /// <summary>
    /// Optional; invoked after the popup is closed, whether by the close button or by paging past
    /// the last page.
    /// </summary>
    private GalnovoAction m_onCloseCallback;

    private void Awake()
    {
    }

    public void Init(InformationPopupCategory category, GalnovoAction onCloseCallback)
    {
        m_onCloseCallback = onCloseCallback;
        m_category = category;
        // Pages are numbered from 1, matching the numeric suffixes of the text keys and texture
        // names built in SetupPage.
        m_currentPage = 1;
        m_totalPage = GetTotalPage(category);
        switch (m_category)
        {
            case InformationPopupCategory.EVOLVE:
                m_title.text = Text.Get("INFORMATION_EVOLVE_TITLE").ToUpper();
                m_title.ConstraintSize();
                break;
            case InformationPopupCategory.EVOMAT:
                m_title.text = Text.Get("INFORMATION_EVOMAT_TITLE").ToUpper();
                m_title.ConstraintSize();
                break;
            case InformationPopupCategory.LEVELUP:
                m_title.text = Text.Get("INFORMATION_LEVELUP_TITLE").ToUpper();
                m_title.ConstraintSize();
                break;
            case InformationPopupCategory.SQUADSETUP:
                m_title.text = Text.Get("INFORMATION_SQUADSETUP_TITLE").ToUpper();
                m_title.ConstraintSize();
                break;
            case InformationPopupCategory.GACHA:
                m_title.text = Text.Get("INFORMATION_GACHA_TITLE").ToUpper();
                m_title.ConstraintSize();
                break;
        }
        SetupPage(m_category, m_currentPage);
    }

    /// <summary>
    /// With 3 pages, a click from page 2 shows page 3 and relabels the button to close; the next
    /// click makes the page 4, which is past 3, so the popup closes. For a category with 0 pages,
    /// the first click goes to page 2 and closes at once.
    /// </summary>
    private void OnNextButtonClicked()
    {
        m_currentPage++;
        if (m_currentPage > m_totalPage)
        {
            OnCloseButtonClicked();
        }
        else
        {
            SetupPage(m_category, m_currentPage);
            if (m_currentPage == m_totalPage)
            {
                m_nextButton.GetComponentInChildren<UILabel>().text = Text.Get("BUTTON_CLOSE").ToUpper();
                m_nextButton.ConstraintSize(0);
            }
        }
    }

    private void SetupPage(InformationPopupCategory category, int pageNumber)
    {
        // The text key and texture path come from the page number, e.g. GACHA page 2 gives key
        // INFORMATION_GACHA_2 and path Textures/Information/info_cat_02. The fixed 0 only yields
        // two-digit names for pages 1 to 9.
        string path = "Textures/Information/";
        string arg = pageNumber.ToString();
        switch (category)
        {
            case InformationPopupCategory.GACHA:
                m_text.text = Text.Get("INFORMATION_GACHA_" + arg);
                path = path + "info_cat_0" + arg;
                break;
            case InformationPopupCategory.EVOLVE:
                m_text.text = Text.Get("INFORMATION_EVOLVE_" + arg);
                path = path + "info_evolve_0" + arg;
                break;
            case InformationPopupCategory.EVOMAT:
                m_text.text = Text.Get("INFORMATION_EVOMAT_" + arg);
                path = path + "info_parts_0" + arg;
                break;
            case InformationPopupCategory.SQUADSETUP:
                m_text.text = Text.Get("INFORMATION_SQUADSETUP_" + arg);
                path = path + "info_team_0" + arg;
                break;
            case InformationPopupCategory.LEVELUP:
                m_text.text = Text.Get("INFORMATION_LEVELUP_" + arg);
                path = path + "info_levelup_0" + arg;
                break;
        }
        // A missing texture comes back null, so the picture is hidden and the text moves up to y
        // 0; otherwise the text sits 175 units lower, below the picture.
        Texture texture = Resources.Load<Texture>(path);
        if (texture != null)
        {
            m_texture.gameObject.SetActive(true);
            m_texture.SetTexture(texture);
            m_text.transform.localPosition = new Vector3(0f, -175f, -1f);
        }
        else
        {
            m_texture.gameObject.SetActive(false);
            m_text.transform.localPosition = new Vector3(0f, 0f, -1f);
        }
        // After the content changes, the scroll is reset and the content collider is resized to
        // the new bounds. Centering it at half width and minus half height makes the box extend
        // right and down from the content's origin.
        m_scrollPanel.ResetPosition();
        Vector3 size = NGUIMath.CalculateRelativeWidgetBounds(m_scrollPanelContent.transform).size;
        m_scrollPanelContent.GetComponent<BoxCollider>().size = size;
        m_scrollPanelContent.GetComponent<BoxCollider>().center = new Vector3(size.x * 0.5f, size.y * -0.5f, -5f);
    }

    private void OnCloseButtonClicked()
    {
        Service.Get<PopupService>().CloseTopestPopup();
        if (m_onCloseCallback != null)
        {
            m_onCloseCallback.InvokeEvent();
        }
    }

    private int GetTotalPage(InformationPopupCategory category)
    {
        switch (category)
        {
            case InformationPopupCategory.GACHA:
                return 3;
            case InformationPopupCategory.SQUADSETUP:
                return 3;
            case InformationPopupCategory.EVOLVE:
                return 3;
            case InformationPopupCategory.EVOMAT:
                return 3;
            case InformationPopupCategory.LEVELUP:
                return 3;
            default:
                return 0;
        }
    }
}
