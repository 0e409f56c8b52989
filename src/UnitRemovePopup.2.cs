/*
 * While this component is enabled, the Android back event closes the top popup. It then runs the
 * optional extra action, reopens the HUD if asked and reactivates the HUD slot.
 */
using UnityEngine;
using EvbeDor;

public class UnitRemovePopup : MonoBehaviour
{
	
	public GalnovoAction m_extraAction;
	public bool m_openHUDAfterExtraAction = true;
	void OnEnable()
	{
		ADUtilServiceManager.onAndroidBackClicked += RemovePopup;
	}
	
	
	void OnDisable()
	{
		ADUtilServiceManager.onAndroidBackClicked -= RemovePopup;
	}
	
	
	private void RemovePopup()
	{
		GameUtility.UnloadOtherPrefabs();
		
		EvbeDor.Service.Get<PopupService>().CloseTopestPopup(false);
		
		if(m_extraAction != null)
		{
			m_extraAction.InvokeEvent();
		}
		
		
		if(m_openHUDAfterExtraAction)
		{
			GameUtility.OpenHUD(true,HUDService.HUDType.Both);	
		}

		EvbeDor.Service.Get<HUDService>().SetSlotActive(true);
	}
}
