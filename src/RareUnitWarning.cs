/*
 * Confirm raises ON_CONFIRM before closing the top popup, so listeners run while it is still open;
 * Cancel only closes it.
 */
using UnityEngine;
using UnityExtensions;

public class RareUnitWarning : MonoBehaviour
{
	[SerializeField]
	LabelLocalization m_localization;

	public static GalnovoAction ON_CONFIRM;
	
	void Confirm()
	{
		if(ON_CONFIRM != null) ON_CONFIRM.InvokeEvent();
		EvbeDor.Service.Get<PopupService>().CloseTopestPopup();
	}
	
	void Cancel()
	{
		EvbeDor.Service.Get<PopupService>().CloseTopestPopup();
	}

}
