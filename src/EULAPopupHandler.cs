/*
 * Shows the terms of use and the privacy policy in two scrolling panels, and enables the agree
 * button only while both checkboxes are ticked. Start fills the labels, fits each label's collider
 * to its text, resets scrolling, hides the text and disables the button. It then shows the text
 * again after 0.35 seconds. Agreeing marks the player as having accepted and as dirty, closes the
 * popup and runs the optional callback passed to Init.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class EULAPopupHandler : MonoBehaviour 
{
	[SerializeField] private UILabel m_descriptionTopLabel = null;
	[SerializeField] private UILabel m_descriptionBottomLabel = null;
	[SerializeField] private GameObject m_scrollTopPanel = null;
	[SerializeField] private GameObject m_scrollBottomPanel = null;

	[SerializeField] private UICheckbox m_topCheckBox = null;
	[SerializeField] private UICheckbox m_bottomCheckBox = null;

	[SerializeField] private GameObject m_button = null;

	GalnovoAction m_callback = null;

	// Use this for initialization
	void Start ()
	{
		m_descriptionTopLabel.text = Text.Get("TERMS_OF_USE_GALNOVO_BODY");
		m_descriptionBottomLabel.text = Text.Get("PRIVACY_POLICY_GALNOVO_BODY");

		Vector3 bounds;

		bounds = NGUIMath.CalculateRelativeWidgetBounds(m_descriptionTopLabel.transform).size;
		// The collider is sized to the text bounds and centred down and to the right of the label
		// origin, which matches a label whose origin is its top-left corner.
		m_descriptionTopLabel.GetComponent<BoxCollider>().size = new Vector3(bounds.x, bounds.y, 1);
		m_descriptionTopLabel.GetComponent<BoxCollider>().center = new Vector3(bounds.x * 0.5f, - bounds.y * 0.5f, -2.25f);
		
		bounds = NGUIMath.CalculateRelativeWidgetBounds(m_descriptionBottomLabel.transform).size;
		m_descriptionBottomLabel.GetComponent<BoxCollider>().size = new Vector3(bounds.x, bounds.y, 1);
		m_descriptionBottomLabel.GetComponent<BoxCollider>().center = new Vector3(bounds.x * 0.5f, - bounds.y * 0.5f, -2.25f);

		// The scroll panels are reset after the labels are sized, so they start from their reset
		// position with the new content bounds.
		m_scrollTopPanel.GetComponent<UIDraggablePanel>().ResetPosition();
		m_scrollBottomPanel.GetComponent<UIDraggablePanel>().ResetPosition();

		m_descriptionTopLabel.gameObject.SetActive(false);
		m_descriptionBottomLabel.gameObject.SetActive(false);

		ChangeButtonState(false);
		StartCoroutine("AutoTurnOnText");
	}

	private IEnumerator AutoTurnOnText()
	{
		yield return new WaitForSeconds(0.35f);
		
		m_descriptionTopLabel.gameObject.SetActive(true);
		m_descriptionBottomLabel.gameObject.SetActive(true);
	}

	public void Init(GalnovoAction callback = null)
	{
		m_callback = callback;
	}

	/// <summary>
	/// Ignores its argument and reads both checkboxes each time, so the button is enabled only when
	/// both are ticked.
	/// </summary>
	private void OnCheckboxChanged(bool isChecked)
	{
		if(m_topCheckBox.isChecked && m_bottomCheckBox.isChecked)
		{
			ChangeButtonState(true);
		}
		else
		{
			ChangeButtonState(false);
		}
	}

	private void ChangeButtonState(bool value)
	{
		// Disabling the collider is what blocks clicks; the grey tint only shows the state.
		m_button.GetComponent<BoxCollider>().enabled = value;
		m_button.GetComponentInChildren<UISlicedSprite>().color = value ? Color.white : Color.grey;
		m_button.GetComponentInChildren<UILabel>().color = value ? Color.white : Color.grey;
	}

	private void OnAgreeButtonClicked(GameObject param)
	{
		// IsDirty is set alongside the agreement flag so the change is marked as modified player
		// data.
		GameUtility.GetGamePlayer().agreeToEULA = true;
		GameUtility.GetGamePlayer().IsDirty = true;

		EvbeDor.Service.Get<PopupService>().CloseTopestPopup();
		
		if(m_callback != null)
		{
			m_callback.InvokeEvent();
		}
	}
}
