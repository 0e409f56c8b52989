/*
 * Builds the about page once in Start: it fills in the localized title and version text, wires
 * each link object to a confirmation popup, and caps wide links at 500 units. It then stacks the
 * active children of m_labelContainer from top to bottom and sizes every click collider to its
 * final bounds. Each link's confirmation calls OpenURL on OK, which closes the confirmation before
 * handing an address to the platform browser; cancel only closes it. Back, from the button or the
 * Android back event, closes this page and shows the info popup.
 */
using System;
using EvbeDor;
using UnityEngine;
using UnityExtensions;

public class AboutPopupHandler : MonoBehaviour
{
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
	/// Start lays out the direct children of this object in sibling order. Inactive children are
	/// skipped and use no gap entry.
	/// </summary>
	[SerializeField]
	private GameObject m_labelContainer;

	/// <summary>
	/// Extra vertical spacing added above each child that gets repositioned, used in order. It
	/// needs one entry per active child that has an active earlier sibling, or the indexing in
	/// Start throws.
	/// </summary>
	[SerializeField]
	private float[] m_gapList;

	[SerializeField]
	private float[] m_galnovoGapList;

	/// <summary>
	/// Start checks each of these against the 500-unit width cap. Each one needs a UILabel
	/// somewhere beneath it.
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

	private void OnEnable()
	{
		// Adding here and removing in OnDisable keeps the back key bound only while the page is
		// active. C# delegate removal matches on target and method, so the new Action instance
		// still unsubscribes.
		ADUtilServiceManager.onAndroidBackClicked += new Action(OnAndroidBackButton);
	}

	private void OnDisable()
	{
		ADUtilServiceManager.onAndroidBackClicked -= new Action(OnAndroidBackButton);
	}

	private void Awake()
	{
		// Runs once each time the page is instantiated, before Start, so every creation counts one
		// view.
		AnalyticsManager.trackViewCount("ABOUT_PAGE");
	}

	private void Start()
	{
		m_titleLabel.text = Text.Get("HUD_ABOUT", TextSubjectVerbAgreement.SINGULAR);
		m_gameNameLabel.text = Text.Get("ABOUT_GAME_TITLE", TextSubjectVerbAgreement.SINGULAR);
		m_gameNameLabel.ConstraintSize();
		// The localized prefix and the bundle version are joined with a single space.
		// ConstraintSize comes after the text is set, so it measures the final string.
		m_versionLabel.text = Text.Get("ABOUT_VERSION", TextSubjectVerbAgreement.SINGULAR) + " " + UtilityBinding.getBundleVersion();
		m_versionLabel.ConstraintSize();
		UIEventListener.Get(m_backButton).onClick += new UIEventListener.VoidDelegate(OnBackButtonClicked);
		m_customerServiceURLLabel.text = "http://www.support-portal.example";
		// These labels are switched off before the layout pass below, which skips inactive
		// children, so they leave no gap in the stack.
		m_cyteraCompanyLabel.gameObject.SetActive(false);
		m_galnovoExtraCompanyLabel.gameObject.SetActive(false);
		m_galnovoExtraCompanyPeopleLabel.gameObject.SetActive(false);
		UIEventListener.Get(m_visitCyteraLinkObject).onClick += new UIEventListener.VoidDelegate(OnVisitCyteraButtonClicked);
		UIEventListener.Get(m_customerSupportLinkObject).onClick += new UIEventListener.VoidDelegate(OnCustomerSupportButtonClicked);
		UIEventListener.Get(m_termsOfUseLinkObject).onClick += new UIEventListener.VoidDelegate(OnTermsOfUseButtonclicked);
		UIEventListener.Get(m_privacyPolicyLinkObject).onClick += new UIEventListener.VoidDelegate(OnPrivacyPolicyButtonClicked);
		UIEventListener.Get(m_galnovoTermsOfServiceLinkObject).onClick += new UIEventListener.VoidDelegate(OnGalnovoTermsOfServiceButtonClicked);
		UIEventListener.Get(m_galnovoPrivacyPolicyLinkObject).onClick += new UIEventListener.VoidDelegate(OnGalnovoPrivacyPolicyButtonClicked);
		// Wide links are wrapped before the layout pass, so the stacked heights reflect the
		// wrapped text. For example, a link measuring 320 wide at scale 2 gives 640, which exceeds
		// 500, so its label gets lineWidth 500.
		foreach (GameObject linkObject in this.m_linkObjectList)
		{
			float linkWidth = NGUIMath.CalculateRelativeWidgetBounds(linkObject.transform).size.x * linkObject.transform.localScale.x;
			if (linkWidth > 500f)
			{
				linkObject.GetComponentInChildren<UILabel>().lineWidth = 500;
				linkObject.ConstraintSize();
			}
		}
		// newPos is the running downward offset from the container origin, and gapIndex is the next
		// index into m_gapList. The first child is never moved and acts as the top anchor.
		float newPos = 0f;
		int gapIndex = 0;
		for (int j = 1; j < this.m_labelContainer.transform.childCount; j++)
		{
			Transform targetPreTransform = this.m_labelContainer.transform.GetChild(j - 1);
			Transform targetTransform = this.m_labelContainer.transform.GetChild(j);
			if (targetTransform.gameObject.activeSelf)
			{
				int preTransformIndex = j - 1;
				// Walks back to the nearest active earlier sibling. If there is none, the current
				// child keeps its position and no gap entry is used.
				while (!targetPreTransform.gameObject.activeSelf)
				{
					preTransformIndex--;
					if (preTransformIndex < 0)
					{
						targetPreTransform = null;
						break;
					}
					targetPreTransform = this.m_labelContainer.transform.GetChild(preTransformIndex);
				}
				if (!(targetPreTransform == null))
				{
					// Worked example: child 0 is 40 high with gap 10, so child 1 goes to y -50. If
					// child 1 is 30 high with gap 5, child 2 goes to -85. Each height is scaled by
					// that sibling's localScale.y, and z is forced to -1.
					float preTransformHeight = NGUIMath.CalculateRelativeWidgetBounds(targetPreTransform).size.y * targetPreTransform.localScale.y;
					float currentGap = m_gapList[gapIndex];
					newPos -= preTransformHeight + currentGap;
					targetTransform.localPosition = new Vector3(0f, newPos, -1f);
					gapIndex++;
				}
			}
		}
		// The container collider is 600 wide and 2.5 times the content height. Centering it at
		// minus half its height makes the box extend downward from the container origin, matching
		// the downward stacking above.
		float labelHeight = NGUIMath.CalculateRelativeWidgetBounds(m_labelContainer.transform).size.y * 2.5f;
		m_labelContainer.GetComponent<BoxCollider>().size = new Vector3(600f, labelHeight, 0f);
		m_labelContainer.GetComponent<BoxCollider>().center = new Vector3(0f, labelHeight * -0.5f, -0.25f);
		// Each link gets a collider matching its wrapped bounds, also hanging below its origin. It
		// sits at z -0.5 instead of the container's -0.25, so the two colliders are at different
		// depths.
		Vector3 size = NGUIMath.CalculateRelativeWidgetBounds(m_visitCyteraLinkObject.transform).size;
		m_visitCyteraLinkObject.GetComponent<BoxCollider>().size = size;
		m_visitCyteraLinkObject.GetComponent<BoxCollider>().center = new Vector3(0f, size.y * -0.5f, -0.5f);
		size = NGUIMath.CalculateRelativeWidgetBounds(m_customerSupportLinkObject.transform).size;
		m_customerSupportLinkObject.GetComponent<BoxCollider>().size = size;
		m_customerSupportLinkObject.GetComponent<BoxCollider>().center = new Vector3(0f, size.y * -0.5f, -0.5f);
		size = NGUIMath.CalculateRelativeWidgetBounds(m_termsOfUseLinkObject.transform).size;
		m_termsOfUseLinkObject.GetComponent<BoxCollider>().size = size;
		m_termsOfUseLinkObject.GetComponent<BoxCollider>().center = new Vector3(0f, size.y * -0.5f, -0.5f);
		size = NGUIMath.CalculateRelativeWidgetBounds(m_privacyPolicyLinkObject.transform).size;
		m_privacyPolicyLinkObject.GetComponent<BoxCollider>().size = size;
		m_privacyPolicyLinkObject.GetComponent<BoxCollider>().center = new Vector3(0f, size.y * -0.5f, -0.5f);
		size = NGUIMath.CalculateRelativeWidgetBounds(m_galnovoTermsOfServiceLinkObject.transform).size;
		m_galnovoTermsOfServiceLinkObject.GetComponent<BoxCollider>().size = size;
		m_galnovoTermsOfServiceLinkObject.GetComponent<BoxCollider>().center = new Vector3(0f, size.y * -0.5f, -0.5f);
		size = NGUIMath.CalculateRelativeWidgetBounds(m_galnovoPrivacyPolicyLinkObject.transform).size;
		m_galnovoPrivacyPolicyLinkObject.GetComponent<BoxCollider>().size = size;
		m_galnovoPrivacyPolicyLinkObject.GetComponent<BoxCollider>().center = new Vector3(0f, size.y * -0.5f, -0.5f);
		// Produces "BUILD DP-GL", then P on the live server, D on development and nothing for any
		// other server type, then a hyphen and the numeric account type. For example, live with
		// account type 2 gives "BUILD DP-GLP-2".
		string serverStr = "D";
		string productStr = "P";
		string modeStr = string.Empty;
		if (EvbeDor.EvbeDorDomain.ConnectServer == EvbeDor.EvbeDorDomain.ServerType.Live)
		{
			modeStr = "P";
		}
		else if (EvbeDor.EvbeDorDomain.ConnectServer == EvbeDor.EvbeDorDomain.ServerType.Development)
		{
			modeStr = "D";
		}
		this.m_buildLabel.text = string.Concat(new object[]
		{
			"BUILD ",
			serverStr,
			productStr,
			"-GL",
			modeStr,
			"-",
			(int)GameUtility.GetGamePlayer().account_type
		});
	}

	private void OnAndroidBackButton()
	{
		// Passes null because the back handler ignores its argument.
		this.OnBackButtonClicked(null);
	}

	private void OnBackButtonClicked(GameObject param)
	{
		// The topmost popup is closed before ShowInfo, so the info popup opens in its place rather
		// than on top of it.
		Service.Get<PopupService>().CloseTopestPopup(false);
		Service.Get<PopupService>().ShowInfo();
	}

	private void OnVisitCyteraButtonClicked(GameObject param)
	{
		// Every link handler follows this pattern. OK calls OpenURL, which itself closes this
		// confirmation, and cancel closes it without opening anything. The two trailing false
		// flags are passed unchanged to ShowGeneralPopup.
		Service.Get<PopupService>().ShowGeneralPopup(Text.Get("POPUP_ABOUT_URL_VISIT_CYTERA_TITLE", TextSubjectVerbAgreement.SINGULAR), Text.Get("POPUP_ABOUT_URL_VISIT_CYTERA_DESCRIPTION", TextSubjectVerbAgreement.SINGULAR), ErrorType.OtherErrors, Text.Get("BUTTON_OK", TextSubjectVerbAgreement.SINGULAR), delegate(object[] action)
		{
			this.OpenURL(AboutLinkType.VisitCytera);
		}, Text.Get("BUTTON_CANCEL", TextSubjectVerbAgreement.SINGULAR), delegate(object[] action)
		{
			Service.Get<PopupService>().CloseTopestPopup(false);
		}, false, false);
	}

	private void OnVisitGalnovoButtonClicked(GameObject param)
	{
		Service.Get<PopupService>().ShowGeneralPopup(Text.Get("POPUP_ABOUT_URL_VISIT_GALNOVO_TITLE", TextSubjectVerbAgreement.SINGULAR), Text.Get("POPUP_ABOUT_URL_VISIT_GALNOVO_DESCRIPTION", TextSubjectVerbAgreement.SINGULAR), ErrorType.OtherErrors, Text.Get("BUTTON_OK", TextSubjectVerbAgreement.SINGULAR), delegate(object[] action)
		{
			this.OpenURL(AboutLinkType.VisitGalnovo);
		}, Text.Get("BUTTON_CANCEL", TextSubjectVerbAgreement.SINGULAR), delegate(object[] action)
		{
			Service.Get<PopupService>().CloseTopestPopup(false);
		}, false, false);
	}

	private void OnCustomerSupportButtonClicked(GameObject param)
	{
		Service.Get<PopupService>().ShowGeneralPopup(Text.Get("POPUP_ABOUT_URL_CUSTOMER_SUPPORT_TITLE", TextSubjectVerbAgreement.SINGULAR), Text.Get("POPUP_ABOUT_URL_CUSTOMER_SUPPORT_DESCRIPTION", TextSubjectVerbAgreement.SINGULAR), ErrorType.OtherErrors, Text.Get("BUTTON_OK", TextSubjectVerbAgreement.SINGULAR), delegate(object[] action)
		{
			this.OpenURL(AboutLinkType.CustomerSupport);
		}, Text.Get("BUTTON_CANCEL", TextSubjectVerbAgreement.SINGULAR), delegate(object[] action)
		{
			Service.Get<PopupService>().CloseTopestPopup(false);
		}, false, false);
	}

	private void OnCustomerSupportGalnovoButtonClicked(GameObject param)
	{
		Service.Get<PopupService>().ShowGeneralPopup(Text.Get("POPUP_ABOUT_URL_CUSTOMER_SUPPORT_TITLE", TextSubjectVerbAgreement.SINGULAR), Text.Get("POPUP_ABOUT_URL_CUSTOMER_SUPPORT_DESCRIPTION", TextSubjectVerbAgreement.SINGULAR), ErrorType.OtherErrors, Text.Get("BUTTON_OK", TextSubjectVerbAgreement.SINGULAR), delegate(object[] action)
		{
			this.OpenURL(AboutLinkType.CustomerSupportGalnovo);
		}, Text.Get("BUTTON_CANCEL", TextSubjectVerbAgreement.SINGULAR), delegate(object[] action)
		{
			Service.Get<PopupService>().CloseTopestPopup(false);
		}, false, false);
	}

	private void OnTermsOfUseButtonclicked(GameObject param)
	{
		Service.Get<PopupService>().ShowGeneralPopup(Text.Get("POPUP_ABOUT_URL_TERMS_OF_USE_TITLE", TextSubjectVerbAgreement.SINGULAR), Text.Get("POPUP_ABOUT_URL_TERMS_OF_USE_DESCRIPTION", TextSubjectVerbAgreement.SINGULAR), ErrorType.OtherErrors, Text.Get("BUTTON_OK", TextSubjectVerbAgreement.SINGULAR), delegate(object[] action)
		{
			this.OpenURL(AboutLinkType.TermsOfUse);
		}, Text.Get("BUTTON_CANCEL", TextSubjectVerbAgreement.SINGULAR), delegate(object[] action)
		{
			Service.Get<PopupService>().CloseTopestPopup(false);
		}, false, false);
	}

	private void OnPrivacyPolicyButtonClicked(GameObject param)
	{
		Service.Get<PopupService>().ShowGeneralPopup(Text.Get("POPUP_ABOUT_URL_PRIVACY_POLICY_TITLE", TextSubjectVerbAgreement.SINGULAR), Text.Get("POPUP_ABOUT_URL_PRIVACY_POLICY_DESCRIPTION", TextSubjectVerbAgreement.SINGULAR), ErrorType.OtherErrors, Text.Get("BUTTON_OK", TextSubjectVerbAgreement.SINGULAR), delegate(object[] action)
		{
			this.OpenURL(AboutLinkType.PrivacyPolicy);
		}, Text.Get("BUTTON_CANCEL", TextSubjectVerbAgreement.SINGULAR), delegate(object[] action)
		{
			Service.Get<PopupService>().CloseTopestPopup(false);
		}, false, false);
	}

	private void OnGalnovoTermsOfServiceButtonClicked(GameObject param)
	{
		Service.Get<PopupService>().ShowGeneralPopup(Text.Get("POPUP_ABOUT_URL_GALNOVO_TOS_TITLE", TextSubjectVerbAgreement.SINGULAR), Text.Get("POPUP_ABOUT_URL_GALNOVO_TOS_DESCRIPTION", TextSubjectVerbAgreement.SINGULAR), ErrorType.OtherErrors, Text.Get("BUTTON_OK", TextSubjectVerbAgreement.SINGULAR), delegate(object[] action)
		{
			this.OpenURL(AboutLinkType.GalnovoTOS);
		}, Text.Get("BUTTON_CANCEL", TextSubjectVerbAgreement.SINGULAR), delegate(object[] action)
		{
			Service.Get<PopupService>().CloseTopestPopup(false);
		}, false, false);
	}

	private void OnGalnovoPrivacyPolicyButtonClicked(GameObject param)
	{
		Service.Get<PopupService>().ShowGeneralPopup(Text.Get("POPUP_ABOUT_URL_GALNOVO_PRIVACY_POLICY_TITLE", TextSubjectVerbAgreement.SINGULAR), Text.Get("POPUP_ABOUT_URL_GALNOVO_PRIVACY_POLICY_DESCRIPTION", TextSubjectVerbAgreement.SINGULAR), ErrorType.OtherErrors, Text.Get("BUTTON_OK", TextSubjectVerbAgreement.SINGULAR), delegate(object[] action)
		{
			this.OpenURL(AboutLinkType.GalnovoPrivacyPolicy);
		}, Text.Get("BUTTON_CANCEL", TextSubjectVerbAgreement.SINGULAR), delegate(object[] action)
		{
			Service.Get<PopupService>().CloseTopestPopup(false);
		}, false, false);
	}

	/// <summary>
	/// The confirmation is closed before the browser opens, so it is already gone when the player
	/// returns. Any link type not matched below only closes the popup.
	/// </summary>
	private void OpenURL(AboutLinkType linkType)
	{
		Service.Get<PopupService>().CloseTopestPopup(false);
		if (linkType == AboutLinkType.VisitCytera)
		{
			Application.OpenURL("http://www.partner-home.example/");
		}
		else if (linkType == AboutLinkType.CustomerSupport)
		{
			Application.OpenURL("https://www.support-portal.example/hc/en-us/requests/new");
		}
		else if (linkType == AboutLinkType.TermsOfUse)
		{
			Application.OpenURL("http://terms.partner-home.example/");
		}
		else if (linkType == AboutLinkType.PrivacyPolicy)
		{
			Application.OpenURL("http://privacy.partner-home.example/");
		}
		else if (linkType == AboutLinkType.GalnovoTOS)
		{
			// The link types from GalnovoTOS onward choose their address by language: Japanese
			// gets one page and every other language gets the other.
			if (Text.GetCurrentLanguage() == TextLanguage.JAPANESE)
			{
				Application.OpenURL("http://publisher.example/botfight/rule/");
			}
			else
			{
				Application.OpenURL("http://publisher.example/legal/rule_en.html");
			}
		}
		else if (linkType == AboutLinkType.GalnovoPrivacyPolicy)
		{
			if (Text.GetCurrentLanguage() == TextLanguage.JAPANESE)
			{
				Application.OpenURL("http://publisher.example/botfight/policy/");
			}
			else
			{
				Application.OpenURL("http://publisher.example/en/privacy-policy/");
			}
		}
		else if (linkType == AboutLinkType.CustomerSupportGalnovo)
		{
			if (Text.GetCurrentLanguage() == TextLanguage.JAPANESE)
			{
				Application.OpenURL("http://publisher.example/botfight/support/");
			}
			else
			{
				Application.OpenURL("https://www.support-portal.example/hc/en-us/requests/new");
			}
		}
		else if (linkType == AboutLinkType.VisitGalnovo)
		{
			if (Text.GetCurrentLanguage() == TextLanguage.JAPANESE)
			{
				Application.OpenURL("http://publisher.example/");
			}
			else
			{
				Application.OpenURL("http://publisher.example/");
			}
		}
	}
}
