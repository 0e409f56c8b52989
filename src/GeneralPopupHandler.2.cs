/*
 * Drives a general-purpose popup with a title, a message and up to two buttons. Init fills the
 * labels, hides any button whose name is empty, stores each non-null callback, and then lays out
 * the popup. It uses a GeneralPopupOrganizer when the object has one and otherwise applies the
 * manual TYPE2 sizing. Clicks, and the Android back key while enabled, optionally close the top
 * popup before invoking the stored callback.
 */
using UnityEngine;
using UnityExtensions;


public class GeneralPopupHandler : MonoBehaviour
{
	enum GeneralPopupType{ 
		TYPE1, 
		TYPE2
	};

	[SerializeField]private GameObject m_buttonAction1;
	[SerializeField]private GameObject m_buttonAction2;
	[SerializeField]private UISlicedSprite button1_sprite;
	[SerializeField]private UISlicedSprite button2_sprite;
    [SerializeField] private UILabel m_labelTitle;
    [SerializeField] private UILabel m_labelMessage;
    [SerializeField] private GameObject m_container;
	[SerializeField]private UISlicedSprite m_frame;
	[SerializeField]private GameObject m_panel;
	[SerializeField]private GeneralPopupType m_type;
	private GalnovoAction m_action1;
	private GalnovoAction m_action2;
	private bool m_autoClose;
	private void OnEnable()
	{
		ADUtilServiceManager.onAndroidBackClicked += this.OnAndroidBackButton;
	}
	private void OnDisable()
	{
		ADUtilServiceManager.onAndroidBackClicked -= this.OnAndroidBackButton;
	}
	/// <summary>
	/// Replaces button 1's callback after Init. A null callback or a missing button reference
	/// leaves the current callback in place.
	/// </summary>
	public void OverwriteButton1Callback(GalnovoAction buttonAction1)
	{
		if (m_buttonAction1 != null && buttonAction1 != null) {
			m_action1 = buttonAction1;
		}
	}

	public void	Init(string title, string message, ErrorType errorType, string action1Name, GalnovoAction buttonAction1, string action2Name, GalnovoAction buttonAction2, bool autoClose)
    {
        m_labelTitle.text = title.ToUpper();
		UnityExtensions.GeneralExtensions.ConstraintSize(this.m_labelTitle, 0, 0);
        m_labelMessage.text = message;
        m_autoClose = autoClose;
        
		// An empty or null name hides the button. A name with a null callback still shows the
		// label, but no callback is stored and ConstraintSize is skipped.
		if (!string.IsNullOrEmpty(action1Name)) {
			m_buttonAction1.GetComponentInChildren<UILabel>().text = action1Name.ToUpper();

			if (buttonAction1 != null) {
				m_action1 = buttonAction1;
				UnityExtensions.GeneralExtensions.ConstraintSize(m_buttonAction1, 0);
			}
		} else {
			m_buttonAction1.SetActive(false);
		}
        
		if (!string.IsNullOrEmpty(action2Name))	{
			m_buttonAction2.GetComponentInChildren<UILabel>().text = action2Name.ToUpper();

			if (buttonAction2 != null) {
				m_action2 = buttonAction2;
				UnityExtensions.GeneralExtensions.ConstraintSize(m_buttonAction2, 0);
			}
		} else {
			m_buttonAction2.SetActive(false);
		}

		// TYPE1 recentres a lone visible button at x = 0 and keeps its y and z, while nothing
		// moves when both or neither button is visible. activeSelf also reflects a button that was
		// already inactive in the prefab.
		if (m_type == GeneralPopupType.TYPE1) {
			if (m_buttonAction1.activeSelf && !m_buttonAction2.activeSelf) {
				Vector3 pos = m_buttonAction1.transform.localPosition; 
				m_buttonAction1.transform.localPosition = new Vector3(0f, pos.y, pos.z);
			} else if (m_buttonAction2.activeSelf && !m_buttonAction1.activeSelf) {
				Vector3 pos = m_buttonAction2.transform.localPosition; 
				m_buttonAction2.transform.localPosition = new Vector3(0f, pos.y, pos.z);
			}
		}
		if (gameObject.GetComponent<GeneralPopupOrganizer>()) {
			gameObject.GetComponent<GeneralPopupOrganizer> ().Organize ();
		} else {
            // Hack to fill the popup box to its borders (relocates title and message to the left, adjust panel scale and buttons X pos), ideally, we should have a base popup for this layout, just don't know what is the best place to do this kind of settings after Ngui setup, maybe at a botton at the editor of the popup prefab.
			if (m_type == GeneralPopupType.TYPE2) {
				UnityExtensions.GeneralExtensions.ConstraintSize(this.m_labelTitle, 0, 0);
				UnityExtensions.GeneralExtensions.ConstraintSize(this.m_labelMessage, 0, 0);

				float titleHeight = NGUIMath.CalculateRelativeWidgetBounds(m_labelTitle.transform).size.y * m_labelTitle.transform.localScale.y ;
				float messageHeight = NGUIMath.CalculateRelativeWidgetBounds (m_labelMessage.transform).size.y * m_labelMessage.transform.localScale.y;
				float buttonHeight = NGUIMath.CalculateRelativeWidgetBounds (m_buttonAction1.transform).size.y;

				// Stacks the message under the title and the button under the message. For
				// example, a title at y 100 with height 30 puts the message at 70, and a message
				// height of 50 with a button height of 40 puts the button at 70 - 50 - 20 = 0.
				m_labelMessage.transform.localPosition = new Vector3(0,m_labelTitle.transform.localPosition.y-titleHeight,-1f);
				m_buttonAction1.transform.localPosition = new Vector3(0,m_labelMessage.transform.localPosition.y-messageHeight-buttonHeight*0.5f,-1f);
          
				float panelHeight = NGUIMath.CalculateRelativeWidgetBounds (m_container.transform).size.y;
				// The frame's y scale follows the measured container height minus 85, and its x
				// scale is fixed at 560.
				m_frame.transform.localScale = new Vector3(560,panelHeight-85f,1f);
			}
		}

	}

	/// <summary>
	/// Checks the current top popup's name rather than this object's. A name containing
	/// General_Popup_Misc presses button 1 if it is shown. Any other name prefers button 2 and
	/// falls back to button 1. With no visible button, nothing happens.
	/// </summary>
	private void OnAndroidBackButton()
	{
		if(EvbeDor.Service.Get<PopupService>().GetTopestPopup().name.Contains("General_Popup_Misc"))
		{
			if(m_buttonAction1.activeSelf)
				this.OnButtonAction1Clicked();
		} 	
		else
		{
			if(m_buttonAction2.activeSelf)
				this.OnButtonAction2Clicked();
			else if(m_buttonAction1.activeSelf)
				this.OnButtonAction1Clicked();
		}
	}
	
	/// <summary>
	/// With autoClose, the top popup is closed before the callback runs; otherwise closing is left
	/// to the callback.
	/// </summary>
	private void OnButtonAction1Clicked()
	{
		if (m_autoClose) {
			EvbeDor.Service.Get<PopupService>().CloseTopestPopup();
		}

		m_action1.InvokeEvent();
	}

	private void OnButtonAction2Clicked()
	{	
		if (m_autoClose) {
			EvbeDor.Service.Get<PopupService>().CloseTopestPopup();
		}

		m_action2.InvokeEvent();
	}

}
