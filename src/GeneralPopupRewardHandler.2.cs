/*
 * Shows a reward popup. Init sets the title, optional message and button label, clones
 * m_displayObj once per CustomReward under m_rewardList, hands each clone its reward's fields, and
 * lays out the clones in centred rows of four. A GeneralPopupOrganizer, if present, runs at the
 * end of the frame. The single button and the Android back key close the top popup and invoke the
 * stored close action.
 */
using UnityEngine;
using System.Collections;
using UnityExtensions;
using System.Collections.Generic;

/// <summary>
/// The constructor takes type, amount and data, while InitItemData later receives them in the order
/// type, data, amount.
/// </summary>
public struct CustomReward
{
	public int m_amt;
	public int m_type;
	public object m_data;
	public CustomReward(int type, int amt, object data)
	{
		m_type = type;
		m_data = data;
		m_amt = amt;
	}		
}

public class GeneralPopupRewardHandler : MonoBehaviour
{
    [SerializeField]
    private UILabel m_labelTitle;
    [SerializeField]
    private UILabel m_labelMessage;
	[SerializeField]
	private UILabel m_buttonName;
    [SerializeField]
    private GameObject m_background;
	public GameObject m_displayObj;
	public GameObject m_rewardList;
	public GameObject[] m_objList;
	private GalnovoAction m_closeAction;
	public int xOffset = 100;
	public int yOffset =100;
	public int xEvenOffset = 50;

	private void OnEnable()
	{
		ADUtilServiceManager.onAndroidBackClicked += this.OnAndroidBackButton;
	}
	private void OnDisable()
	{
		ADUtilServiceManager.onAndroidBackClicked -= this.OnAndroidBackButton;
	}
	public void	Init(GalnovoAction buttonAction, string title, string message, string buttonName, CustomReward[] rewards)
	{
		m_labelTitle.text = title.ToUpper();
		m_labelMessage.text = message;
		// An empty message hides the message label instead of leaving a blank line.
		if (string.IsNullOrEmpty (message)) {
			m_labelMessage.gameObject.SetActive(false);
		}

		m_buttonName.text = buttonName.ToUpper();
		UnityExtensions.GeneralExtensions.ConstraintSize(this.m_labelTitle, 0, 0);
		UnityExtensions.GeneralExtensions.ConstraintSize(this.m_buttonName, 0, 0);
		
		if (buttonAction != null) {
			m_closeAction = buttonAction;
		}		

		// rewards must not be null: the loop below reads rewards.Length regardless of this check.
		if (rewards != null && rewards.Length > 0) {
			// m_objList is replaced only for a non-empty array. With an empty array the loop does
			// nothing, and arrangeItems works on whatever m_objList already holds.
			m_objList = new GameObject[rewards.Length];
		}
		for (int i = 0; i < rewards.Length; i++) {
			GameObject item = (GameObject)GameObject.Instantiate(m_displayObj) as GameObject;
			item.name = m_displayObj.name;
			item.transform.parent = this.m_rewardList.transform;
			// After reparenting, each clone copies the template's world position and local scale,
			// and arrangeItems later overwrites its local position.
			item.transform.position = this.m_displayObj.transform.position;
			item.transform.localScale = this.m_displayObj.transform.localScale;
			m_objList[i] = item;
			this.InitItemData(i, rewards[i].m_type, rewards[i].m_data, rewards[i].m_amt);
		}

		arrangeItems ();

		StartCoroutine (Organize ());
	}
	/// <summary>
	/// Waits until the end of the current frame, so the organizer runs after the clones exist and
	/// have been arranged.
	/// </summary>
	private IEnumerator Organize() {
		yield return new WaitForEndOfFrame ();
		if (gameObject.GetComponent<GeneralPopupOrganizer>()) {
			gameObject.GetComponent<GeneralPopupOrganizer> ().Organize ();
		}
	}

	//To auto grid the items
	private void arrangeItems(){

		if (m_objList == null || m_objList.Length <= 0) {
			return;
		}

		// Every cell is spaced using the first item's measured bounds.
		Vector3 objectSize = NGUIMath.CalculateRelativeWidgetBounds(m_objList[0].transform).size;

		// X items per row
		int itemCountPerRow = 4;

		//Calculate the number of rows
		int rows = Mathf.CeilToInt((float)m_objList.Length / (float)itemCountPerRow);

		//All items in the rewardPopup stored in this array
		//each list in the array define the items per row
		List<List<GameObject>> tableObjs = new List<List<GameObject>>();

		//setup tableObjs
		int totalItemCount = 0;
		int rowIndex = 1;
		int itemIndexInRow = 1;
		// Splits the items into rows of itemCountPerRow in their original order. With 6 items, row
		// one gets items 0-3 and row two gets items 4-5.
		foreach (GameObject item in m_objList) {
			//Create List if current row is not exist
			if (tableObjs.Count < rowIndex) {
				tableObjs.Add(new List<GameObject>());
			}
			tableObjs[rowIndex-1].Add(item);

			itemIndexInRow++;

			//Move to next row
			if (itemIndexInRow > itemCountPerRow) {
				rowIndex++;
				itemIndexInRow = 1;
			}
		}

		//Arrange the position
		int index = 0;
		for (int rowIdx = 0; rowIdx < tableObjs.Count; rowIdx++) {
			List<GameObject> row = tableObjs[rowIdx];

			float yPos = rowIdx * -(objectSize.y + yOffset);
			float totalRowWidth = row.Count * objectSize.x + xOffset * (row.Count - 1);
			
			for (int itemIdx = 0; itemIdx < row.Count; itemIdx++) {
				GameObject item = row[itemIdx];
				// Each row is centred by shifting it left by half its width. For example, two
				// items 80 wide with xOffset 100 give a width of 260, so x = -130 and 50. Each row
				// sits objectSize.y + yOffset below the one above it.
				float xPos = itemIdx * (objectSize.x + xOffset) - totalRowWidth * 0.5f;
				item.transform.localPosition = new Vector3(xPos, yPos, -5f);
			}
		}

	}

	
	/// <summary>
	/// data arrives as {type, data, amount} and is passed whole to the item's GeneralRewardItem.
	/// </summary>
	void InitItemData(int index, params object[] data)
	{
		m_objList[index].GetComponent<GeneralRewardItem>().SetData(data);
	}

	private void OnAndroidBackButton()
	{
		OnButtonAction1Clicked();
	}
	
	private void OnButtonAction1Clicked()
	{
		EvbeDor.Service.Get<PopupService>().CloseTopestPopup();
		m_closeAction.InvokeEvent();
	}
}
