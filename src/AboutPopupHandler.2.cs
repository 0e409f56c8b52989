/*
 * Builds the About popup and handles its links. Start fills the localized title and version text,
 * hides three labels and wires click handlers onto the back button and six link objects. It then
 * stacks the visible labels top to bottom, sizes the BoxColliders from the measured widget bounds
 * and writes a build tag. Each link click opens a confirmation popup: its OK action calls OpenURL
 * with an AboutLinkType, and its Cancel action closes that popup. The back button and the Android
 * back key share one path, which closes the top popup and reopens the info popup.
 */
using System;
using UnityEngine;
using EvbeDor;
using ResponsePackets;

public class AboutPopupHandler : MonoBehaviour
{

    /// <summary>
    /// Fields marked SerializeField are assigned in the Unity editor. Start uses each reference it
    /// touches without a null check, so every one of those must be set before the popup starts.
    /// </summary>
    [SerializeField]
    private GameObject m_backButton;
    [SerializeField]
    private UILabel m_titleLabel;
    [SerializeField]
    private GameObject m_visitCyteraLinkObject;
    [SerializeField]
    private GameObject m_customerSupportLinkObject;
    [SerializeField]
    private GameObject m_termsOfUseLinkObject;
    [SerializeField]
    private GameObject m_privacyPolicyLinkObject;
    [SerializeField]
    private GameObject m_galnovoTermsOfServiceLinkObject;
    [SerializeField]
    private GameObject m_galnovoPrivacyPolicyLinkObject;
    /// <summary>
    /// Its children are stacked vertically by Start, and it also carries the BoxCollider that is
    /// sized to the whole stack.
    /// </summary>
    [SerializeField]
    private GameObject m_labelContainer;
    /// <summary>
    /// Holds the gap added above each placed child in the layout loop. It is indexed by how many
    /// children have been placed so far, so it needs one entry per active child after the first, or
    /// the index runs past the end.
    /// </summary>
    [SerializeField]
    private float[] m_gapList;
    [SerializeField]
    private float[] m_galnovoGapList;
    /// <summary>
    /// Each object's width is measured in Start, and any link wider than 500 units has its label
    /// wrapped at that width.
    /// </summary>
    [SerializeField]
    private GameObject[] m_linkObjectList;
    [SerializeField]
    private UILabel m_gameNameLabel;
    [SerializeField]
    private UILabel m_versionLabel;
    [SerializeField]
    private UILabel m_publishedByBodyLabel;
    [SerializeField]
    private UILabel m_visitUsURLLabel;
    [SerializeField]
    private UILabel m_customerServiceURLLabel;
    [SerializeField]
    private UILabel m_galnovoCompanyLabel;
    [SerializeField]
    private UILabel m_galnovoCompanyPeopleLabel;
    [SerializeField]
    private UILabel m_cyteraCompanyLabel;
    [SerializeField]
    private UILabel m_galnovoExtraCompanyLabel;
    [SerializeField]
    private UILabel m_galnovoExtraCompanyPeopleLabel;
    [SerializeField]
    private UILabel m_galnovoExtraTOSLabel;
    [SerializeField]
    private UILabel m_galnovoExtraPrivacyPolicyLabel;
    [SerializeField]
    private UILabel m_buildLabel;

	#region OS BACK BUTTON

	/// <summary>
	/// Subscribing here and unsubscribing in OnDisable stops the static Android back event from
	/// reaching this popup while it is inactive. It also pairs each enable with exactly one
	/// removal.
	/// </summary>
	void OnEnable()
	{
		ADUtilServiceManager.onAndroidBackClicked += OnAndroidBackButton;
	}
	
	void OnDisable()
	{	
		ADUtilServiceManager.onAndroidBackClicked -= OnAndroidBackButton;
	}
	
	#endregion
    /////// PUBLIC METHODS ///////

    void Awake()
    {
        // Awake runs once per instance, so each creation of the popup counts as one view.
        AnalyticsManager.trackViewCount("ABOUT_PAGE");
    }


    void Start()
    {
        ///// TEXT /////
        m_titleLabel.text = Text.Get("HUD_ABOUT", TextSubjectVerbAgreement.SINGULAR);
        // Each label's text is set before ConstraintSize is called on it, so that call sees the
        // localized string.
        m_gameNameLabel.text = Text.Get("ABOUT_GAME_TITLE", TextSubjectVerbAgreement.SINGULAR);
        m_gameNameLabel.ConstraintSize();
        // The version line is the localized label, a space, then the bundle version of the running
        // app.
        m_versionLabel.text = Text.Get("ABOUT_VERSION", TextSubjectVerbAgreement.SINGULAR) + " " + UtilityBinding.getBundleVersion();
        m_versionLabel.ConstraintSize();
        ///// TEXT /////

        UIEventListener.Get(m_backButton).onClick += OnBackButtonClicked;

        // This text is a fixed string set in code, not a localized key.
        m_customerServiceURLLabel.text = "http://www.support-desk.example";

        // These three labels are hidden before layout, so the stacking loop below skips them and
        // closes up their space.
        m_cyteraCompanyLabel.gameObject.SetActive(false);

        m_galnovoExtraCompanyLabel.gameObject.SetActive(false);
        m_galnovoExtraCompanyPeopleLabel.gameObject.SetActive(false);

        // Listeners are added in Start, which runs once per instance, so each link gets one
        // listener per popup.
        UIEventListener.Get(m_visitCyteraLinkObject).onClick += OnVisitCyteraButtonClicked;
        UIEventListener.Get(m_customerSupportLinkObject).onClick += OnCustomerSupportButtonClicked;

        UIEventListener.Get(m_termsOfUseLinkObject).onClick += OnTermsOfUseButtonclicked;
        UIEventListener.Get(m_privacyPolicyLinkObject).onClick += OnPrivacyPolicyButtonClicked;

        UIEventListener.Get(m_galnovoTermsOfServiceLinkObject).onClick += OnGalnovoTermsOfServiceButtonClicked;
        UIEventListener.Get(m_galnovoPrivacyPolicyLinkObject).onClick += OnGalnovoPrivacyPolicyButtonClicked;

        // pad the final link text, so that the hit area is correct
        foreach (GameObject col in m_linkObjectList)
        {
            // Width is the bounds width times the local x scale. Only links wider than 500 are
            // wrapped, so their heights are final before the layout loop measures them.
            float colSize = NGUIMath.CalculateRelativeWidgetBounds(col.transform).size.x * col.transform.localScale.x;
            if (colSize > 500)
            {
                col.GetComponentInChildren<UILabel>().lineWidth = 500;
                col.ConstraintSize(0);
            }
        }


        //USE ACTUAL HEIGHT AS GAPS SOMETIMES GET OVERLAPPED
        float newPos = 0;
        // gapIndex counts placed children, not child positions, so hidden children in the middle
        // do not change which gap the next visible child gets.
        int gapIndex = 0;
        // The loop starts at 1 because each child is placed under its predecessor. Child 0 keeps
        // its position, and newPos treats it as sitting at y 0.
        for (int i = 1; i < m_labelContainer.transform.childCount; i++)
        {
            Transform targetPreTransform = m_labelContainer.transform.GetChild(i - 1);
            Transform targetTransform = m_labelContainer.transform.GetChild(i);
            // Inactive children are neither moved nor given a gap.
            if (!targetTransform.gameObject.activeSelf)
            {
                continue;
            }

            int preTransformIndex = i - 1;
            // Walks back to the nearest active earlier sibling. If there is none, the current
            // child stays where it is and uses no gap.
            while (!targetPreTransform.gameObject.activeSelf)
            {
                preTransformIndex--;
                if (preTransformIndex < 0)
                {
                    targetPreTransform = null;
                    break;
                }
                targetPreTransform = m_labelContainer.transform.GetChild(preTransformIndex);
            }

            if (targetPreTransform == null)
            {
                continue;
            }

            // For example, a previous child 40 high at scale 1 with a gap of 10 puts this child at
            // y -50. If this child is 30 high and the next gap is 12, the following child goes to
            // -92, because newPos is a running sum.
            float preTransformHeight = NGUIMath.CalculateRelativeWidgetBounds(targetPreTransform).size.y * targetPreTransform.localScale.y;
            float currentGap = this.m_gapList[gapIndex];
            newPos -= preTransformHeight + currentGap;

            // Each placed child gets x 0 and z -1, whatever its former x and z were.
            targetTransform.localPosition = new Vector3(0, newPos, -1);
            gapIndex++;
        }

        // constraint the bounds of the link objects
        float labelHeight = NGUIMath.CalculateRelativeWidgetBounds(m_labelContainer.transform).size.y * 2.5f;
        // The collider is 600 wide and 2.5 times the stack's measured height. Centring it at minus
        // half that height makes it extend downward from the container origin: a 400-high stack
        // gives a 1000-high collider centred at -500.
        m_labelContainer.GetComponent<BoxCollider>().size = new Vector3(600, labelHeight, 0);
        m_labelContainer.GetComponent<BoxCollider>().center = new Vector3(0, labelHeight * -0.5f, -0.25f);

        // Each link collider matches the link's own bounds and is shifted down by half its height.
        // Its z of -0.5 differs from the container collider's -0.25.
        Vector3 size = NGUIMath.CalculateRelativeWidgetBounds(m_visitCyteraLinkObject.transform).size;
        m_visitCyteraLinkObject.GetComponent<BoxCollider>().size = size;
        m_visitCyteraLinkObject.GetComponent<BoxCollider>().center = new Vector3(0, size.y * -0.5f, -0.5f);

        size = NGUIMath.CalculateRelativeWidgetBounds(m_customerSupportLinkObject.transform).size;
        m_customerSupportLinkObject.GetComponent<BoxCollider>().size = size;
        m_customerSupportLinkObject.GetComponent<BoxCollider>().center = new Vector3(0, size.y * -0.5f, -0.5f);

        size = NGUIMath.CalculateRelativeWidgetBounds(m_termsOfUseLinkObject.transform).size;
        m_termsOfUseLinkObject.GetComponent<BoxCollider>().size = size;
        m_termsOfUseLinkObject.GetComponent<BoxCollider>().center = new Vector3(0, size.y * -0.5f, -0.5f);

        size = NGUIMath.CalculateRelativeWidgetBounds(m_privacyPolicyLinkObject.transform).size;
        m_privacyPolicyLinkObject.GetComponent<BoxCollider>().size = size;
        m_privacyPolicyLinkObject.GetComponent<BoxCollider>().center = new Vector3(0, size.y * -0.5f, -0.5f);

        size = NGUIMath.CalculateRelativeWidgetBounds(m_galnovoTermsOfServiceLinkObject.transform).size;
        m_galnovoTermsOfServiceLinkObject.GetComponent<BoxCollider>().size = size;
        m_galnovoTermsOfServiceLinkObject.GetComponent<BoxCollider>().center = new Vector3(0, size.y * -0.5f, -0.5f);

        size = NGUIMath.CalculateRelativeWidgetBounds(m_galnovoPrivacyPolicyLinkObject.transform).size;
        m_galnovoPrivacyPolicyLinkObject.GetComponent<BoxCollider>().size = size;
        m_galnovoPrivacyPolicyLinkObject.GetComponent<BoxCollider>().center = new Vector3(0, size.y * -0.5f, -0.5f);

        //BUILD NUMBER
        String serverStr = "D" ;//Debug
        // serverStr and productStr never change, so only modeStr varies. A Live server gives
        // "BUILD DP-GLP", a Debug server "BUILD DP-GLD", and any other server type "BUILD DP-GL".
        String productStr = "P" ;//Prod
        String modeStr = "" ; //Live
        if (EvbeDorDomain.ConnectServer == EvbeDorDomain.ServerType.Live){
            modeStr = "P";
        }
        else if (EvbeDorDomain.ConnectServer == EvbeDorDomain.ServerType.Debug){
            modeStr = "D";
        }
        m_buildLabel.text = "BUILD " + serverStr + productStr + "-GL" + modeStr;
    }

    /////// FUNCTIONS ///////
    private void OnAndroidBackButton()
    {
        // Reuses the on-screen back path. The null argument is fine because OnBackButtonClicked
        // never reads its parameter.
        OnBackButtonClicked(null);
    }

    private void OnBackButtonClicked(GameObject param)
    {
        // Closes this popup first, then shows the info popup in its place.
        Service.Get<PopupService>().CloseTopestPopup();

        Service.Get<PopupService>().ShowInfo();
    }

    /// <summary>
    /// Every link handler follows this pattern. The OK delegate calls OpenURL with the matching
    /// AboutLinkType, and the Cancel delegate only closes the confirmation popup.
    /// </summary>
    private void OnVisitCyteraButtonClicked(GameObject param)
    {
        Service.Get<PopupService>().ShowGeneralPopup(
                    Text.Get("POPUP_ABOUT_URL_VISIT_CYTERA_TITLE"),
                    Text.Get("POPUP_ABOUT_URL_VISIT_CYTERA_DESCRIPTION"),
                    ErrorType.OtherErrors,
                    Text.Get("BUTTON_OK"),
                    new GalnovoAction(delegate { this.OpenURL(AboutLinkType.VisitCytera); }),
                    Text.Get("BUTTON_CANCEL"),
                    new GalnovoAction(delegate { Service.Get<PopupService>().CloseTopestPopup(); }),
                    false, false);
    }

    /// <summary>
    /// Same confirmation flow as above, resolving to AboutLinkType.VisitGalnovo.
    /// </summary>
    private void OnVisitGalnovoButtonClicked(GameObject param)
    {
        Service.Get<PopupService>().ShowGeneralPopup(
                    Text.Get("POPUP_ABOUT_URL_VISIT_GALNOVO_TITLE"),
                    Text.Get("POPUP_ABOUT_URL_VISIT_GALNOVO_DESCRIPTION"),
                    ErrorType.OtherErrors,
                    Text.Get("BUTTON_OK"),
                    new GalnovoAction(delegate { this.OpenURL(AboutLinkType.VisitGalnovo); }),
                    Text.Get("BUTTON_CANCEL"),
                    new GalnovoAction(delegate { Service.Get<PopupService>().CloseTopestPopup(); }),
                    false, false);
    }

    private void OnCustomerSupportButtonClicked(GameObject param)
    {
        Service.Get<PopupService>().ShowGeneralPopup(
                    Text.Get("POPUP_ABOUT_URL_CUSTOMER_SUPPORT_TITLE"),
                    Text.Get("POPUP_ABOUT_URL_CUSTOMER_SUPPORT_DESCRIPTION"),
                    ErrorType.OtherErrors,
                    Text.Get("BUTTON_OK"),
                    new GalnovoAction(delegate { this.OpenURL(AboutLinkType.CustomerSupport); }),
                    Text.Get("BUTTON_CANCEL"),
                    new GalnovoAction(delegate { Service.Get<PopupService>().CloseTopestPopup(); }),
                    false, false);
    }

    /// <summary>
    /// Uses the same title and description keys as the customer support handler above, but passes
    /// AboutLinkType.CustomerSupportGalnovo.
    /// </summary>
    private void OnCustomerSupportGalnovoButtonClicked(GameObject param)
    {
        Service.Get<PopupService>().ShowGeneralPopup(
                    Text.Get("POPUP_ABOUT_URL_CUSTOMER_SUPPORT_TITLE"),
                    Text.Get("POPUP_ABOUT_URL_CUSTOMER_SUPPORT_DESCRIPTION"),
                    ErrorType.OtherErrors,
                    Text.Get("BUTTON_OK"),
                    new GalnovoAction(delegate { this.OpenURL(AboutLinkType.CustomerSupportGalnovo); }),
                    Text.Get("BUTTON_CANCEL"),
                    new GalnovoAction(delegate { Service.Get<PopupService>().CloseTopestPopup(); }),
                    false, false);
    }

    private void OnTermsOfUseButtonclicked(GameObject param)
    {
        Service.Get<PopupService>().ShowGeneralPopup(
                    Text.Get("POPUP_ABOUT_URL_TERMS_OF_USE_TITLE"),
                    Text.Get("POPUP_ABOUT_URL_TERMS_OF_USE_DESCRIPTION"),
                    ErrorType.OtherErrors,
                    Text.Get("BUTTON_OK"),
                    new GalnovoAction(delegate { this.OpenURL(AboutLinkType.TermsOfUse); }),
                    Text.Get("BUTTON_CANCEL"),
                    new GalnovoAction(delegate { Service.Get<PopupService>().CloseTopestPopup(); }),
                    false, false);
    }

    private void OnPrivacyPolicyButtonClicked(GameObject param)
    {
        Service.Get<PopupService>().ShowGeneralPopup(
                    Text.Get("POPUP_ABOUT_URL_PRIVACY_POLICY_TITLE"),
                    Text.Get("POPUP_ABOUT_URL_PRIVACY_POLICY_DESCRIPTION"),
                    ErrorType.OtherErrors,
                    Text.Get("BUTTON_OK"),
                    new GalnovoAction(delegate { this.OpenURL(AboutLinkType.PrivacyPolicy); }),
                    Text.Get("BUTTON_CANCEL"),
                    new GalnovoAction(delegate { Service.Get<PopupService>().CloseTopestPopup(); }),
                    false, false);
    }

    /// <summary>
    /// Start attaches this handler to m_galnovoTermsOfServiceLinkObject and attaches the next one
    /// to m_galnovoPrivacyPolicyLinkObject.
    /// </summary>
    private void OnGalnovoTermsOfServiceButtonClicked(GameObject param)
    {
        Service.Get<PopupService>().ShowGeneralPopup(
                    Text.Get("POPUP_ABOUT_URL_GALNOVO_TOS_TITLE"),
                    Text.Get("POPUP_ABOUT_URL_GALNOVO_TOS_DESCRIPTION"),
                    ErrorType.OtherErrors,
                    Text.Get("BUTTON_OK"),
                    new GalnovoAction(delegate { this.OpenURL(AboutLinkType.GalnovoTOS); }),
                    Text.Get("BUTTON_CANCEL"),
                    new GalnovoAction(delegate { Service.Get<PopupService>().CloseTopestPopup(); }),
                    false, false);
    }

    private void OnGalnovoPrivacyPolicyButtonClicked(GameObject param)
    {
        Service.Get<PopupService>().ShowGeneralPopup(
                    Text.Get("POPUP_ABOUT_URL_GALNOVO_PRIVACY_POLICY_TITLE"),
                    Text.Get("POPUP_ABOUT_URL_GALNOVO_PRIVACY_POLICY_DESCRIPTION"),
                    ErrorType.OtherErrors,
                    Text.Get("BUTTON_OK"),
                    new GalnovoAction(delegate { this.OpenURL(AboutLinkType.GalnovoPrivacyPolicy); }),
                    Text.Get("BUTTON_CANCEL"),
                    new GalnovoAction(delegate { Service.Get<PopupService>().CloseTopestPopup(); }),
                    false, false);
    }

    /// <summary>
    /// Closes the confirmation popup before asking the platform to open the address chosen by the
    /// if-else chain. A link type the chain does not match only closes the popup.
    /// </summary>
    private void OpenURL(AboutLinkType linkType)
    {
        Service.Get<PopupService>().CloseTopestPopup();

        if (linkType == AboutLinkType.VisitCytera)
        {
            Application.OpenURL("http://www.licensor.example/");
        }
        else if (linkType == AboutLinkType.CustomerSupport)
        {
            Application.OpenURL("https://www.support-desk.example/hc/en-us/requests/new");
        }
        else if (linkType == AboutLinkType.TermsOfUse)
        {
            Application.OpenURL("http://terms.licensor.example/");
        }
        else if (linkType == AboutLinkType.PrivacyPolicy)
        {
            Application.OpenURL("http://privacy.licensor.example/");
        }
        else if (linkType == AboutLinkType.GalnovoTOS)
        {
            if (Text.GetCurrentLanguage() == TextLanguage.JAPANESE)
            {
                Application.OpenURL("http://www.publisher.example/legal/rule_en.html");
            }
            else
            {
                Application.OpenURL("http://www.publisher.example/legal/rule_en.html");
            }
        }
        else if (linkType == AboutLinkType.GalnovoPrivacyPolicy)
        {
            if (Text.GetCurrentLanguage() == TextLanguage.JAPANESE)
            {
                Application.OpenURL("http://www.publisher.example/en/privacy-policy/");
            }
            else
            {
                Application.OpenURL("http://www.publisher.example/en/privacy-policy/");
            }
        }
        else if (linkType == AboutLinkType.CustomerSupportGalnovo)
        {
            if (Text.GetCurrentLanguage() == TextLanguage.JAPANESE)
            {
                Application.OpenURL("https://www.support-desk.example/hc/en-us/requests/new"); 
            }
            else
            {
                Application.OpenURL("https://www.support-desk.example/hc/en-us/requests/new");
            }
        }
        else if (linkType == AboutLinkType.VisitGalnovo)
        {
            if (Text.GetCurrentLanguage() == TextLanguage.JAPANESE)
            {
                Application.OpenURL("http://www.publisher.example/"); 
            }
            else
            {
                Application.OpenURL("http://www.publisher.example/");
            }
        }
    }
}
