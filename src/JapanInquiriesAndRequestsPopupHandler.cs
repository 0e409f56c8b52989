/*
 * Fills the inquiries and requests popup with localized texts, stacks them in one scrolling column
 * and lets the player start a support e-mail. Awake sets each label's text, places the labels from
 * top to bottom using their measured heights, and sizes the colliders of the content and the
 * e-mail link to the final bounds. Clicking the link increments the player's inquiry count. It
 * then opens a mailto URL whose subject and body carry the inquiry number, user ID, device model
 * and operating system.
 */
using System;
using EvbeDor;
using UnityEngine;
using UnityExtensions;

public class JapanInquiriesAndRequestsPopupHandler : MonoBehaviour
{
    [SerializeField]
    private UILabel m_titleLabel;

    [SerializeField]
    private UILabel m_text1;

    [SerializeField]
    private UILabel m_text2;

    [SerializeField]
    private UILabel m_url;

    [SerializeField]
    private UILabel m_title1;

    [SerializeField]
    private UILabel m_title2;

    [SerializeField]
    private UILabel m_title3;

    [SerializeField]
    private UILabel m_body1;

    [SerializeField]
    private UILabel m_body2;

    [SerializeField]
    private UILabel m_body3;

    [SerializeField]
    private GameObject m_closeButton;

    [SerializeField]
    private GameObject m_scrollPanel;

    [SerializeField]
    private GameObject m_scrollContentContainer;

    private GalnovoAction m_callback;

    private void OnEnable()
    {
        ADUtilServiceManager.onAndroidBackClicked += OnAndroidBackButton;
    }

    private void OnDisable()
    {
        ADUtilServiceManager.onAndroidBackClicked -= OnAndroidBackButton;
    }

    private void Awake()
    {
        m_titleLabel.SetLocalizedText("JP_IR_MAIN_TITLE");
        m_text1.text = Text.Get("JP_IR_TEXT_1");
        m_text2.text = Text.Get("JP_IR_TEXT_2");
        m_url.text = "support@helpdesk.example";
        m_title1.SetLocalizedText("JP_IR_TITLE_1");
        m_title2.SetLocalizedText("JP_IR_TITLE_2");
        m_title3.SetLocalizedText("JP_IR_TITLE_3");
        m_body1.text = Text.Get("JP_IR_BODY_1");
        m_body2.text = Text.Get("JP_IR_BODY_2");
        m_body3.text = Text.Get("JP_IR_BODY_3");
        // totalHeight is the running y of the next item, lowered by each item's scaled height plus
        // a 30-unit gap after a text block or a body. For example, a text1 60 units tall at scale
        // 1 puts the link at y -90. Titles get no gap before their body.
        float totalHeight = 0f;
        m_text1.transform.localPosition = new Vector3(0f, totalHeight, -5f);
        totalHeight -= NGUIMath.CalculateRelativeWidgetBounds(m_text1.transform).size.y * m_text1.transform.localScale.y + 30f;
        // The link's parent is what moves, while the height subtracted below is measured on the
        // label itself.
        m_url.transform.parent.localPosition = new Vector3(0f, totalHeight, -5f);
        totalHeight -= NGUIMath.CalculateRelativeWidgetBounds(m_url.transform).size.y * m_url.transform.localScale.y;
        m_text2.transform.localPosition = new Vector3(0f, totalHeight, -5f);
        totalHeight -= NGUIMath.CalculateRelativeWidgetBounds(m_text2.transform).size.y * m_text2.transform.localScale.y + 30f;
        m_title1.transform.localPosition = new Vector3(0f, totalHeight, -5f);
        totalHeight -= NGUIMath.CalculateRelativeWidgetBounds(m_title1.transform).size.y * m_title1.transform.localScale.y;
        m_body1.transform.localPosition = new Vector3(0f, totalHeight, -5f);
        totalHeight -= NGUIMath.CalculateRelativeWidgetBounds(m_body1.transform).size.y * m_body1.transform.localScale.y + 30f;
        m_title2.transform.localPosition = new Vector3(0f, totalHeight, -5f);
        totalHeight -= NGUIMath.CalculateRelativeWidgetBounds(m_title2.transform).size.y * m_title2.transform.localScale.y;
        m_body2.transform.localPosition = new Vector3(0f, totalHeight, -5f);
        totalHeight -= NGUIMath.CalculateRelativeWidgetBounds(m_body2.transform).size.y * m_body2.transform.localScale.y + 30f;
        m_title3.transform.localPosition = new Vector3(0f, totalHeight, -5f);
        totalHeight -= NGUIMath.CalculateRelativeWidgetBounds(m_title3.transform).size.y * m_title3.transform.localScale.y;
        m_body3.transform.localPosition = new Vector3(0f, totalHeight, -5f);
        Vector3 contentSize = NGUIMath.CalculateRelativeWidgetBounds(m_scrollContentContainer.transform).size;
        m_scrollContentContainer.GetComponent<BoxCollider>().size = contentSize;
        m_scrollContentContainer.GetComponent<BoxCollider>().center = new Vector3(contentSize.x * 0.5f, contentSize.y * -0.5f, -3f);
        // The link's parent collider covers the link's bounds, anchored at its origin like the
        // content collider, with a depth of 1.
        Vector3 linkSize = NGUIMath.CalculateRelativeWidgetBounds(m_url.transform.parent).size;
        m_url.transform.parent.GetComponent<BoxCollider>().size = new Vector3(linkSize.x, linkSize.y, 1f);
        m_url.transform.parent.GetComponent<BoxCollider>().center = new Vector3(linkSize.x * 0.5f, linkSize.y * -0.5f, -5f);
    }

    private void OnAndroidBackButton()
    {
        OnCloseButtonClicked(null);
    }

    private void OnCloseButtonClicked(GameObject param)
    {
        Service.Get<PopupService>().CloseTopestPopup();
        if (m_callback != null)
        {
            m_callback.InvokeEvent();
        }
    }

    private void OnEmailLinkClicked(GameObject param)
    {
        D.Log("EMAIL BUTTON CLICKED");
        GameUtility.GetGamePlayer().jpInquiryCount++;
        GameUtility.GetGamePlayer().IsDirty = true;
        // The inquiry number is the current time as a whole number, a hyphen and the updated
        // inquiry count, e.g. 12345 and count 3 give 12345-3. The count is incremented first, so
        // an inquiry count starting at 0 makes the first number end in -1.
        string inquiryTime = Convert.ToInt64(EvbeDorUtilities.GetCurrentTime()).ToString();
        string appName = Text.Get("BH6_NAME");
        string inquiryId = inquiryTime + "-" + GameUtility.GetGamePlayer().jpInquiryCount.ToString();
        string userId = GameUtility.GetGamePlayer().game_user_id;
        string deviceModel = SystemInfo.deviceModel;
        string operatingSystem = SystemInfo.operatingSystem;
        string subject = appName + " " + inquiryId;
        string body = Text.Get("EMAIL_APP_NAME") + ": " + appName + "\r\n" + Text.Get("EMAIL_INQUIRY_ID") + ": " + inquiryId + "\r\n" + Text.Get("EMAIL_USER_ID") + ": " + userId + "\r\n" + Text.Get("EMAIL_DEVICE_AND_OS") + ": " + deviceModel + " " + operatingSystem + "\r\n\r\n";
        string encodedSubject = WWW.EscapeURL(subject).Replace("+", "%20");
        string encodedBody = WWW.EscapeURL(body).Replace("+", "%20");
        string encodedAddress = WWW.EscapeURL("support@helpdesk.example").Replace("+", "%20");
        string mailUrl = "mailto:" + encodedAddress + "?subject=" + encodedSubject + "&body=" + encodedBody;
        D.Log("Encoded mail: " + mailUrl);
        Application.OpenURL(mailUrl);
    }
}
