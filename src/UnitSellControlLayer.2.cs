/*
 * Runs the unit selling screen. It steps through a current layer, confirm layers and a done layer,
 * and keeps the sale total up to date as units are selected. Selling goes through UnitSellList on
 * the selected list; a rare unit in the selection adds an extra confirmation popup first. Holding
 * a unit opens its detail view, and returning from that view rebuilds the sell list. Disabling the
 * layer or pressing back resets the shared selection, so a selection never carries over to the
 * next visit.
 */
using UnityEngine;
using EvbeDor;
using UnityExtensions;

public class UnitSellControlLayer : UnitControlLayer {
	
	[SerializeField] private GameObject m_currentLayer;
	[SerializeField] private GameObject m_sellConfrimLayer;
	[SerializeField] private GameObject m_sellConfirm2Layer;
	/// <summary>
	/// Shown after a sale completes; Okay hides it again.
	/// </summary>
	[SerializeField] private GameObject m_sellDoneLayer;	//use this layer for Squad Optimise as well
	[SerializeField] private UnitSellDynamicListHandler m_sellList;
	[SerializeField] private GameObject m_overallDisplay;
	[SerializeField] private GameObject m_clearButton;
	[SerializeField] private Animation m_animation;
	[SerializeField] private UILabel m_saleText;
	public static GalnovoAction BACK_TO_ALL;
	
	protected override void OnEnable() {
		base.OnEnable();
		DragContent.OnUnitHold +=OnUnitHold;
		// A confirmation from the rare-unit warning popup hides the confirm and current layers.
		RareUnitWarning.ON_CONFIRM += SellConfirmTwo;
		ADUtilServiceManager.onAndroidBackClicked += OnBack;
	}
	
	protected override void OnDisable() {
		base.OnDisable();
		DragContent.OnUnitHold -= OnUnitHold;
		RareUnitWarning.ON_CONFIRM -= SellConfirmTwo;
		ADUtilServiceManager.onAndroidBackClicked -= OnBack;
		if(m_saleText != null) {
			m_saleText.text = "0";
		}
		// The selection is static and shared, so it is cleared here and does not survive leaving
		// the screen.
		UnitSelectedList.ClearList();
	}
	
	private void OnBackToSell (params object[] data) {
		m_sellList.Refresh();
	}
	
	private void OnUnitHold(params object[] data) {
		// data[1] is expected to be the held Unit; returning from the detail view rebuilds the
		// list through OnBackToSell.
		GameUtility.LaunchUnitDetailDisplay((Unit)data[1], new GalnovoAction(OnBackToSell), true);
	}
	
	protected override void OnUnitSelected (object[] param) {
		base.OnUnitSelected (param);
		((UnitSellList)m_selectedList).ComputeSale();
	}
	
	private void Clear() {
		ClearList();
		UnitSelectedList.ClearList();
		((UnitSellList)m_selectedList).ComputeSale();
	}
	
	private void SellConfirm() {
		// An empty selection does nothing, so the clear button stays enabled.
		if(UnitSelectedList.selectedList.Count == 0) {
			return;
		}
		
		if(m_clearButton != null) {
			// Blocks clearing the selection while a sale is pending; Okay or a cancel turns it
			// back on.
			m_clearButton.collider.enabled = false;
		}
		
		// A rare unit in the selection goes through a confirmation popup; only its OK path calls
		// Sell.
		if(UnitSelectedList.rareUnit) {
			PopupService service = Service.Get<PopupService>();
			string confirm = Text.Get("BUTTON_OK", TextSubjectVerbAgreement.SINGULAR);
			
			service.ShowGeneralPopup(Text.Get("BM_USL_ATT_TITLE", TextSubjectVerbAgreement.SINGULAR),
				Text.Get("BM_USL_ATT_DES", TextSubjectVerbAgreement.SINGULAR) +"\n"+
				Text.Get("BM_USL_ATT_DESB", TextSubjectVerbAgreement.SINGULAR),
				ErrorType.OtherErrors, confirm, 
				delegate(object[] action) {
					Service.Get<PopupService>().CloseTopestPopup();
					Sell();
			},  Text.Get("BUTTON_CANCEL", TextSubjectVerbAgreement.SINGULAR),
				delegate(object[] action) {
					Service.Get<PopupService>().CloseTopestPopup();
					if(m_clearButton != null) {
						m_clearButton.collider.enabled = true;
					}
				}, false);	// Flag this as GalnovoAction instead of System.Action in case we need to call another Action in here
		}
		else {
			((UnitSellList)m_selectedList).SellUnitsInList();
			ClearList();
			if(m_sellList != null) {
				m_sellList.Refresh();
			}
			m_sellDoneLayer.SetActive(true);
		}
	}
	
	private void SellConfirmTwo(object[] data) {
		m_sellConfrimLayer.SetActive(false);
		m_currentLayer.SetActive(false);
	}
	
	private void Sell() {
		m_sellConfrimLayer.SetActive(false);
		m_currentLayer.SetActive(false);
		((UnitSellList)m_selectedList).SellUnitsInList();
		m_sellDoneLayer.SetActive(true);
		ClearList();
		if(m_sellList != null) {
			m_sellList.Refresh();
		}
	}
	
	private void Cancel() {
		m_sellConfrimLayer.SetActive(false);
		m_currentLayer.SetActive(true);
	}
	
	/// <summary>
	/// Steps back from the second confirmation layer to the first.
	/// </summary>
	private void CancelTwo() {
		m_sellConfirm2Layer.SetActive(false);
		m_sellConfrimLayer.SetActive(true);
	}
	
	private void Okay() {
		m_sellDoneLayer.SetActive(false);
		m_currentLayer.SetActive(true);
		
		if(m_clearButton != null) {
			m_clearButton.collider.enabled = true;
		}
		
		ClearList();
		if(m_saleText != null) {
			m_saleText.text = "0";
		}
		UnitSelectedList.ClearList();
	}
	
	private void OnBack() {
		// Plays the back clip, tells listeners to return to the full list and drops the selection.
		m_animation.TryPlayClip("Transition_Sell_back");
		if(BACK_TO_ALL != null) {
			BACK_TO_ALL.InvokeEvent();
		}
		UnitSelectedList.ClearList();
	}
}
