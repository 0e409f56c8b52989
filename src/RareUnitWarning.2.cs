/*
 * Popup handler for the rare-unit warning: on confirm it raises ON_CONFIRM, and both paths close
 * the topmost popup.
 */
using UnityEngine;
using EvbeDor;
using UnityExtensions;

public class RareUnitWarning : MonoBehaviour {
	
	[SerializeField] private LabelLocalization m_localization;
	public static GalnovoAction ON_CONFIRM;
	
	private void Confirm() {
		if(ON_CONFIRM != null) {
			ON_CONFIRM.InvokeEvent();
		}
		Service.Get<PopupService>().CloseTopestPopup();
	}
	
	private void Cancel() {
		Service.Get<PopupService>().CloseTopestPopup();
	}
}
