/*
 * Shows a set of rewards as a centred grid inside a popup and routes the OK, cancel and Android
 * back inputs to actions supplied by the caller. Init stores the actions and clones one display
 * object per reward under the reward list. It hands each clone its reward data and lays the clones
 * out in rows of four. At the end of the frame it lets a GeneralPopupOrganizer resize the popup,
 * if one is attached. Back and cancel both open a confirmation popup, and the cancel action runs
 * only from that popup's cancel button.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class BattleDefeatPurchasePopup : MonoBehaviour
{
	[SerializeField] private int xOffset = 100;        //offset between objects in the same row
	[SerializeField] private int yOffset = 100;        //offset of height between diff rows
	
	GameObject m_displayObj;
	GameObject[] m_objList;
	
	[SerializeField] GameObject m_rewardList;
	
	/// <summary>
	/// Both callbacks are optional and may stay null; each is checked before it is invoked.
	/// </summary>
	GalnovoAction m_okAction;
	GalnovoAction m_cancelAction;

	/// <summary>
	/// Subscribes while enabled and unsubscribes on disable, so a hidden or destroyed popup no
	/// longer reacts to the back button.
	/// </summary>
	void OnEnable()
	{
		ADUtilServiceManager.onAndroidBackClicked += OnAndroidBackButton;
	}
	void OnDisable()
	{
		ADUtilServiceManager.onAndroidBackClicked -= OnAndroidBackButton;
	}
	
	public void Init( CustomReward[] rewards, GalnovoAction okAction = null, GalnovoAction cancelAction = null ) {
		
		m_okAction = okAction;
		m_cancelAction = cancelAction;
		
		if( rewards != null && rewards.Length > 0 ) {
			m_objList = new GameObject[rewards.Length];
		}
		for( int i = 0; rewards != null && i < rewards.Length; i++ ) {
			
			GameObject objInstance = (GameObject)Instantiate((Object)m_displayObj);
			objInstance.name = m_displayObj.name;
			objInstance.transform.parent = m_rewardList.transform;
			objInstance.transform.position = m_displayObj.transform.position;
			objInstance.transform.localScale = m_displayObj.transform.localScale;
			
			m_objList[i] = objInstance;
			
			InitItemData( i, rewards[i].m_type, rewards[i].m_data, rewards[i].m_amt );
		}
		
		arrangeItems();
		// The organizer runs after waiting for the end of the frame, not straight after the clones
		// are positioned.
		StartCoroutine( Organize() );
	}

	private IEnumerator Organize()
	{
		yield return new WaitForEndOfFrame();
		
		if(gameObject.GetComponent<GeneralPopupOrganizer>())
		{
			gameObject.GetComponent<GeneralPopupOrganizer>().Organize();
		}
	}

	private void arrangeItems() {
		
		if( m_objList == null || m_objList.Length <= 0 ) return;
		
		// Every cell is taken to be the size of the first clone.
		Vector3 objSize = NGUIMath.CalculateRelativeWidgetBounds(m_objList[0].transform).size;
		
		int maxCol = 4;
		
		// Rows fill left to right with at most maxCol entries, so 6 rewards give a row of 4 and a
		// row of 2.
		List<List<GameObject>> rws = new List<List<GameObject>>();
		
		int rowCnt = 1;
		int colCnt = 1;
		foreach(GameObject obj in m_objList)
		{
			if(rws.Count < rowCnt)
				rws.Add(new List<GameObject>());
			
			rws[rowCnt - 1].Add(obj);
			
			colCnt ++;
			
			if(colCnt > maxCol)
			{
				rowCnt ++;
				colCnt = 1;
			}
		}
		
		for(int i = 0; i < rws.Count; i++)
		{
			List<GameObject> cols = rws[i];
			
			// Each row sits one cell height plus yOffset below the previous one, with the first
			// row at 0.
			float posY = -i*(objSize.y + yOffset);
			
			// startX is the full row width, and subtracting half of it centres the row. With cells
			// 80 wide, an offset of 100 and 3 items, the width is 3*80+2*100=440, so posX is -220,
			// -40 and 140.
			float startX = cols.Count*objSize.x + (cols.Count - 1)*xOffset;
			
			for( int j = 0; j < cols.Count; j ++ ) {
				GameObject obj = cols[j];
				
				float posX = j*(objSize.x + xOffset) - startX*0.5f;
				obj.transform.localPosition = new Vector3(posX, posY, -5.0f);
			}
		}
	}
	
	/// <summary>
	/// The params array forwards type, data and amount to the reward item as one object[].
	/// </summary>
	private void InitItemData( int index, params object[] data ) {
		m_objList[index].GetComponent<GeneralRewardItem>().SetData(data);
	}
	
	private void OnAndroidBackButton()
	{
		OnCancelButtonClicked();
	}
	
	/// <summary>
	/// Opens a warning popup. Its cancel button closes that topmost popup and then runs
	/// m_cancelAction if one was given.
	/// </summary>
	private void OnCancelButtonClicked()
	{
		EvbeDor.Service.Get<PopupService>().ShowGeneralPopup( string.Empty, Text.Get("BATTLE_DEFEAT_PURCHASE_WARNING_MESSAGE"), ErrorType.OtherErrors,
													  Text.Get("BUTTON_OK"), delegate(object[] action) {
		}, Text.Get("BUTTON_CANCEL"), delegate(object[] action) {
			EvbeDor.Service.Get<PopupService>().CloseTopestPopup();
			
			if( m_cancelAction != null )
				m_cancelAction.InvokeEvent();
		}, true, false );
	}
	
	/// <summary>
	/// Closes the topmost popup before running the OK action.
	/// </summary>
	private void OnOKButtonClicked() {
		
		EvbeDor.Service.Get<PopupService>().CloseTopestPopup();
		
		if(m_okAction != null) {
			m_okAction.InvokeEvent();
		}
	}
}
