/*
 * Lays out a scrolling purchase-limit notice and waits for the player's choice. Agreeing swaps
 * this popup for the birth-date confirmation popup and hands on both callbacks that Init stored.
 * Closing runs only the close callback.
 */
using UnityEngine;

using EvbeDor;
using UnityExtensions;

public class JapanPurchaseLimitPopupHandler : MonoBehaviour
{
	[SerializeField]
	private GameObject m_text1;
	[SerializeField]
	private GameObject m_text2;
	[SerializeField]
	private GameObject m_tableTitle;
	[SerializeField]
	private GameObject m_table;
	[SerializeField]
	private UIDraggablePanel m_scrollPanel;
	[SerializeField]
	private GameObject m_scrollPanelContent;

    private GalnovoAction m_agreeCallback;
    private GalnovoAction m_closeCallback;

	private void OnEnable()
	{		
		ADUtilServiceManager.onAndroidBackClicked += OnAndroidBackButton;
	}
	
	private void OnDisable()
	{		
		ADUtilServiceManager.onAndroidBackClicked -= OnAndroidBackButton;
	}
	
	private void Start()
	{	
		// Layout
		float y = 0f;
		m_text1.transform.localPosition = new Vector3(m_text1.transform.localPosition.x, y, -1f);
		y -= NGUIMath.CalculateRelativeWidgetBounds(m_text1.transform).size.y * m_text1.transform.localScale.y + 50f;
		m_tableTitle.transform.localPosition = new Vector3(m_tableTitle.transform.localPosition.x, y, -1f);
		y -= NGUIMath.CalculateRelativeWidgetBounds(m_tableTitle.transform).size.y * m_tableTitle.transform.localScale.y;
		m_table.transform.localPosition = new Vector3(m_table.transform.localPosition.x, y, -1f);
		y -= NGUIMath.CalculateRelativeWidgetBounds(m_table.transform).size.y + 50f;
		m_text2.transform.localPosition = new Vector3(m_text2.transform.localPosition.x, y, -1f);
		m_scrollPanel.ResetPosition();

		Vector3 size = NGUIMath.CalculateRelativeWidgetBounds(m_scrollPanelContent.transform).size;
		// The collider covers the measured content bounds. Its center sits half a size right of
		// and below the content origin, so it spans from the origin towards +x and -y, at z -5.
		m_scrollPanelContent.GetComponent<BoxCollider>().size   = size;
        m_scrollPanelContent.GetComponent<BoxCollider>().center = new Vector3(size.x * 0.5f, size.y * -0.5f, -5f);
	}

    public void Init(GalnovoAction agreeCallback, GalnovoAction closeCallback)
	{
		m_agreeCallback = agreeCallback;
        m_closeCallback = closeCallback;
	}
	
	private void OnAndroidBackButton()
	{
		OnCloseButtonClicked();		
	}

	//- Called when the close button is clicked
	private void OnCloseButtonClicked()
	{
		Service.Get<PopupService>().CloseTopestPopup();
		
		if (m_closeCallback != null)
			m_closeCallback.InvokeEvent();
	}
	
	//- Called when the agree button is clicked
	private void OnAgreeButtonClicked()
	{
		Service.Get<PopupService>().CloseTopestPopup();

        // The close callback is passed on here rather than invoked.
        Service.Get<PopupService>().ShowJapanBirthDateConfirmationPopup(m_agreeCallback, m_closeCallback);
	}
}
