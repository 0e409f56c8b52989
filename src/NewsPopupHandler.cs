/*
 * Builds the news popup. Awake stretches the layout to the screen height and hides the template
 * row, then Init clones that template once per broadcast inbox entry, stacking the clones
 * downwards. A clicked entry opens its linked content, and closing runs the stored callback.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using EvbeDor;
using UnityExtensions;

public class NewsPopupHandler : MonoBehaviour
{
    #region exposed_to_inspector
    [SerializeField]
    private GameObject m_news_list;
    [SerializeField]
    private GameObject m_news_node;

    [SerializeField]
    private GameObject m_backing;
    [SerializeField]
    private UILabel m_title;
    [SerializeField]
    private UILabel m_sub_title;

    [SerializeField]
    private GameObject m_back_button;
    #endregion
    
    private GalnovoAction m_closeCallback;
    /// <summary>
    /// Extra gap between rows: its -10 y is added below each previous row's height.
    /// </summary>
    private readonly Vector3 NEWS_OFFSET = new Vector3(0, -10, 0);

	private void OnEnable()
	{		
		ADUtilServiceManager.onAndroidBackClicked += OnCloseClicked;
	}
	
	private void OnDisable()
	{		
        ADUtilServiceManager.onAndroidBackClicked -= OnCloseClicked;
	}
	
    void Awake()
    {
        m_title.SetLocalizedText( "NEWS_POPUP_TITLE" );
        m_sub_title.text = Text.Get("NEWS_TITLE_INSTRUCT");

        // The difference d is the screen height beyond the design height. For example, 1136
        // against 960 gives d = 176, so the list, back button, title and subtitle each move up by
        // 88 to stay at the top.
        m_news_list.transform.localPosition += new Vector3(0, ((float)EvbeDorUtilities.RootScreenHeight() - (float)EvbeDorUtilities.designedHeight) * 0.5f, 0);
        
        // Adjust clip range
        Vector4 vClip = m_news_list.GetComponent<UIPanel>().clipRange;
        // Lowering the clip center by the same 88 the list was raised keeps the visible window in
        // place. The clip height grows by the full 176, rounded up to a whole unit.
        vClip.y -= ((float)EvbeDorUtilities.RootScreenHeight() - (float)EvbeDorUtilities.designedHeight) * 0.5f;
        vClip.w += (EvbeDorUtilities.RootScreenHeight() - (float)EvbeDorUtilities.designedHeight);
		vClip.w = Mathf.Ceil(vClip.w);
        m_news_list.GetComponent<UIPanel>().clipRange = vClip;

        // Resize background
        m_backing.transform.localScale = new Vector3(m_backing.transform.localScale.x, m_backing.transform.localScale.y + (EvbeDorUtilities.RootScreenHeight() - (float)EvbeDorUtilities.designedHeight), m_backing.transform.localScale.z);

        // Adjust positions
        m_back_button.transform.localPosition += new Vector3(0, ((float)EvbeDorUtilities.RootScreenHeight() - (float)EvbeDorUtilities.designedHeight) * 0.5f, 0);
        m_title.transform.localPosition += new Vector3(0, ((float)EvbeDorUtilities.RootScreenHeight() - (float)EvbeDorUtilities.designedHeight) * 0.5f, 0);
        m_sub_title.transform.localPosition += new Vector3(0, ((float)EvbeDorUtilities.RootScreenHeight() - (float)EvbeDorUtilities.designedHeight) * 0.5f, 0);

        // Default at hiden
        m_news_node.SetActive(false);
    }

    public void Init(GalnovoAction closeCallback = null)
    {
        m_closeCallback = closeCallback;

        InboxService inboxService = Service.Get<InboxService>();
        List<InboxObject> inboxList = inboxService.InboxBroadcastObjectList;
        
        int i = 0;
        Vector3 nodePosition = m_news_node.transform.localPosition;
        GameObject lastGameObject = m_news_node;
        // A null list leaves the popup open with no rows.
        if (inboxList != null)
        {
            // Sort works in place, so the service's own list keeps the new order.
            inboxList.Sort(new SortbyWeight());
            
            if (inboxList.Count > 0)
            {
                foreach (InboxObject data in inboxList)
                {
                    // Make sure set read!!
                    if (data.IsRead() == false)
                        data.SetIsRead();

                    // Add node for each
                    GameObject newsNode = (Instantiate(m_news_node) as GameObject);
                    newsNode.SetActive(true);

                    NewsItem item = newsNode.GetComponent<NewsItem>();
                    item.SetData(data);

                    newsNode.transform.parent = m_news_node.transform.parent;
                    newsNode.transform.localScale = Vector3.one;

                    // Calculating Size of GameObject to match up its position
                    Vector3 size = NGUIMath.CalculateRelativeWidgetBounds(lastGameObject.transform).size;

                    // The first clone takes the template's spot, and each later clone sits below
                    // the previous one by that row's height plus 10. For example, a row at 0 with
                    // height 120 puts the next row at -130.
                    if (i == 0)
                        newsNode.transform.localPosition = nodePosition;
                    else
                        newsNode.transform.localPosition = nodePosition + new Vector3(0f, -size.y, 0f) + NEWS_OFFSET;
                    
                    // Remove panel
                    UIPanel panel = newsNode.GetComponent<UIPanel>();
                    // With its own panel removed, the clone's widgets are drawn by the list's
                    // panel and follow its clip range.
                    if (panel != null)
                    {
                        Destroy(panel);
                    }

                    i++;
                    
                    // Update this
                    lastGameObject = newsNode;
                    nodePosition = newsNode.transform.localPosition;
                }
            }
            else
            {
                // An empty list closes the popup at once, without running the close callback.
                Service.Get<PopupService>().CloseTopestPopup();
            }
        }
    }
    
    /// <summary>
    /// Keeps a clicked entry disabled for one second so repeated taps do not open its link again.
    /// </summary>
    IEnumerator ToggleButton(GameObject objectClicked)
    {
        objectClicked.SetButtonEnable(false);
        yield return new WaitForSeconds(1f);
        objectClicked.SetButtonEnable(true);  
    }

	private void OnItemClicked(GameObject objectClicked)
	{
		if(objectClicked != null)
			StartCoroutine(ToggleButton(objectClicked));

		NewsItem item = objectClicked.GetComponent<NewsItem>();
		
		InboxObject inboxObject = item.GetData();
		if (inboxObject != null)
		{	
			// The entry's BroadcastLink value is cast to the link type and passed, with the whole
			// object, to the shared link handler.
			GameUtility.ProcessLink((InboxBroadcastLinkType)inboxObject.BroadcastLink, inboxObject);
		}
	}

    private void OnCloseClicked()
    {
		// Also bound to the Android back button while the popup is enabled.
		Service.Get<PopupService>().CloseTopestPopup();

        if (m_closeCallback != null)
            m_closeCallback.InvokeEvent();
    }
}
