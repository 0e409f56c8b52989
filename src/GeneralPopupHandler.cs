/*
 * A message dialog with a title, a text and up to two buttons, each with an optional callback.
 * Init hides any button without a label and centres a lone button in the TYPE1 layout. It then
 * either lets a GeneralPopupOrganizer arrange the popup or, for TYPE2, stacks title, message and
 * button itself. Clicks and the back key close the popup first when auto-close is set, then invoke
 * that button's callback.
 */
using System;
using UnityEngine;
using UnityExtensions;

//==============================================================================
// GENERAL POPUP
//==============================================================================
public class GeneralPopupHandler : MonoBehaviour
{
    [SerializeField] private GameObject m_buttonAction1;
    [SerializeField] private GameObject m_buttonAction2;
    [SerializeField] private UISlicedSprite button1_sprite;
    [SerializeField] private UISlicedSprite button2_sprite;
    [SerializeField] private UILabel m_labelTitle;
    [SerializeField] private UILabel m_labelMessage;
	[SerializeField] private GameObject m_container;
	[SerializeField] private UISlicedSprite m_frame;
	[SerializeField] private GameObject m_panel;
		
    /// <summary>
    /// Set per prefab in the inspector; it decides the lone-button centring and the built-in TYPE2
    /// layout.
    /// </summary>
    [SerializeField] private GeneralPopupType m_type = GeneralPopupType.TYPE1;
    private GalnovoAction m_action1;
    private GalnovoAction m_action2;
    /// <summary>
    /// When true, either button closes the top popup before its callback runs.
    /// </summary>
    private bool m_autoClose;

	//==============================================================================
	private void OnEnable()
	{
		ADUtilServiceManager.onAndroidBackClicked += OnAndroidBackButton;
	}
	
	//==============================================================================
	private void OnDisable()
	{
		ADUtilServiceManager.onAndroidBackClicked -= OnAndroidBackButton;
	}
	
	//==============================================================================
	public void OverwriteButton1Callback(GalnovoAction buttonAction1)
	{
		// Ignored when the callback is null or the button reference is unset, so the existing
		// callback stays.
		if (this.m_buttonAction1 != null && buttonAction1 != null)
		{
			this.m_action1 = buttonAction1;
		}
	}

	//==============================================================================
	public void Init(string title, string message, ErrorType errorType, string action1Name, GalnovoAction buttonAction1, string action2Name, GalnovoAction buttonAction2, bool autoClose)
    {
        this.m_labelTitle.text = title.ToUpper();
        this.m_labelTitle.ConstraintSize();
        this.m_labelMessage.text = message;
        this.m_autoClose = autoClose;

        // An empty name hides the button. A name with a null callback still shows the button,
        // which then only auto-closes.
        if (!string.IsNullOrEmpty(action1Name))
        {
            this.m_buttonAction1.GetComponentInChildren<UILabel>().text = action1Name.ToUpper();
            if (buttonAction1 != null)
            {
                this.m_action1 = buttonAction1;
                this.m_buttonAction1.ConstraintSize();
            }
        }
        else
        {
            this.m_buttonAction1.SetActive(false);
        }

        if (!string.IsNullOrEmpty(action2Name))
        {
            this.m_buttonAction2.GetComponentInChildren<UILabel>().text = action2Name.ToUpper();
            if (buttonAction2 != null)
            {
                this.m_action2 = buttonAction2;
                this.m_buttonAction2.ConstraintSize();
            }
        }
        else
        {
            this.m_buttonAction2.SetActive(false);
        }

        // In TYPE1, when exactly one button is visible it moves to x 0 so it sits centred.
        if (this.m_type == GeneralPopupType.TYPE1)
        {
            if (this.m_buttonAction1.activeSelf && !this.m_buttonAction2.activeSelf)
            {
                Vector3 originalPos = this.m_buttonAction1.transform.localPosition;
                this.m_buttonAction1.transform.localPosition = new Vector3(0, originalPos.y, originalPos.z);
            }
            else if (this.m_buttonAction2.activeSelf && !this.m_buttonAction1.activeSelf)
            {
                Vector3 originalPos = this.m_buttonAction2.transform.localPosition;
                this.m_buttonAction2.transform.localPosition = new Vector3(0, originalPos.y, originalPos.z);
            }
        }
		
        // An attached GeneralPopupOrganizer takes precedence over the TYPE2 layout.
        if (gameObject.GetComponent<GeneralPopupOrganizer>())
        {
            gameObject.GetComponent<GeneralPopupOrganizer>().Organize();
        }
        else if (this.m_type == GeneralPopupType.TYPE2)
        {
            this.m_labelTitle.ConstraintSize();
            this.m_labelMessage.ConstraintSize();

            Bounds labelBounds = NGUIMath.CalculateRelativeWidgetBounds(this.m_labelTitle.transform);
            float labelHeight = labelBounds.size.y * this.m_labelTitle.transform.localScale.y;

            Bounds labelBounds2 = NGUIMath.CalculateRelativeWidgetBounds(this.m_labelMessage.transform);
            float labelHeight2 = labelBounds2.size.y * this.m_labelMessage.transform.localScale.y;

            Bounds buttonBounds = NGUIMath.CalculateRelativeWidgetBounds(this.m_buttonAction1.transform);
            float buttonHeight = buttonBounds.size.y;

            // The message goes directly under the title by the title's height, and button one goes
            // under the message by the message's height plus half the button height. The frame is
            // then 560 wide and 85 shorter than the container's measured height.
            this.m_labelMessage.transform.localPosition = new Vector3(0, this.m_labelTitle.transform.localPosition.y - labelHeight, -1);
            this.m_buttonAction1.transform.localPosition = new Vector3(0, this.m_labelMessage.transform.localPosition.y - labelHeight2 - buttonHeight * 0.5f, -1);

            float frameHeight = NGUIMath.CalculateRelativeWidgetBounds(this.m_container.transform).size.y;
            this.m_frame.transform.localScale = new Vector3(560, frameHeight - 85, 1);
        }
    }

	//==============================================================================
	private void OnAndroidBackButton()
	{
		// The back key checks the topmost popup's name, not this one's. A name containing
		// General_Popup_Misc triggers only button one; otherwise button two is preferred, then
		// button one.
		if (EvbeDor.Service.Get<PopupService>().GetTopestPopup().name.Contains("General_Popup_Misc"))
		{
			if (this.m_buttonAction1.activeSelf)
			{
				OnButtonAction1Clicked();
			}
		}
		else
		{
			if (this.m_buttonAction2.activeSelf)
			{
				OnButtonAction2Clicked();
			}
			else if (this.m_buttonAction1.activeSelf)
			{
				OnButtonAction1Clicked();
			}
		}
	}
	
	//==============================================================================
	private void OnButtonAction1Clicked()
	{
		// Because the popup closes before the callback runs, a popup that the callback opens is
		// not the one closed.
		if (this.m_autoClose)
		{
			EvbeDor.Service.Get<PopupService>().CloseTopestPopup(false);
		}

		if (this.m_action1 != null)
		{
			this.m_action1.InvokeEvent();
		}
	}

	//==============================================================================
	private void OnButtonAction2Clicked()
	{
		if (this.m_autoClose)
		{
			EvbeDor.Service.Get<PopupService>().CloseTopestPopup(false);
		}

		if (this.m_action2 != null)
		{
			this.m_action2.InvokeEvent();
		}
	}

	//==============================================================================
	private enum GeneralPopupType
	{
		TYPE1 = 0,
		TYPE2 = 1,
	}
}
