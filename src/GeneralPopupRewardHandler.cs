/*
 * Shows a titled grid of reward cells with a single closing button. Init clones one cell per
 * CustomReward, passes its type, data and amount to the cell's GeneralRewardItem, and lays the
 * cells out in centred rows of up to four. At the end of the frame an attached
 * GeneralPopupOrganizer arranges the popup. The button or back key closes the top popup and then
 * runs the optional callback.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityExtensions;

/// <summary>
/// A reward entry: a type number, an amount and a data object whose meaning depends on the type.
/// </summary>
public struct CustomReward
{
	public int m_type;
	public int m_amt;
	public object m_data;

	/// <summary>
	/// The constructor takes type, amount, data, while the cells receive type, data, amount.
	/// </summary>
	public CustomReward(int type, int amt, object data)
	{
		this.m_type = type;
		this.m_data = data;
		this.m_amt=amt;
	}

	/// <summary>Reward cell codes of GeneralRewardItem.</summary>
	public enum CustomRewardType { PREMIUM_CURRENCY = 1, SOCIAL_CURRENCY, GOLD, BATTLE_ENERGY, DEPLOY_ENERGY, UNIT, EVO }

	public CustomReward(CustomRewardType type, int amt, object data = null) : this((int)type, amt, data) {}

	public CustomReward(CustomRewardId type, int amt, object data = null) : this((int)type, amt, data) {}

	public CustomReward(BundleItemType type, int amt, object data = null) : this((int)type, amt, data) {}
}

//==============================================================================
// GENERAL REWARD POPUP
//==============================================================================
public class GeneralPopupRewardHandler : MonoBehaviour
{
	[SerializeField] private UILabel m_labelTitle;
	[SerializeField] private UILabel m_labelMessage;
	[SerializeField] private UILabel m_buttonName;
	[SerializeField] private GameObject m_background;

	public GameObject m_displayObj;	
	public GameObject m_rewardList;
	public GameObject[] m_objList;

	private GalnovoAction m_closeAction;

	public int xOffset = 100;
    public int yOffset = 100;
    public int xEvenOffset = 50;

	//==============================================================================
	private void OnEnable()
	{
		ADUtilServiceManager.onAndroidBackClicked += this.OnAndroidBackButton;
	}
	
	//==============================================================================
	private void OnDisable()
	{
		ADUtilServiceManager.onAndroidBackClicked -= this.OnAndroidBackButton;
	}

	//==============================================================================
	public void Init(GalnovoAction buttonAction, string title, string message, string buttonName, CustomReward[] rewards)
    {
		this.m_labelTitle.text = title.ToUpper();
		this.m_labelMessage.text = message;
		// An empty message hides its label.
		if(string.IsNullOrEmpty(message))
			this.m_labelMessage.gameObject.SetActive(false);
		this.m_buttonName.text = buttonName.ToUpper();
		// A null action keeps whatever callback was already stored.
		if(buttonAction != null)
		{
			this.m_closeAction = buttonAction;
		}
		
		this.m_labelTitle.ConstraintSize();
		this.m_buttonName.ConstraintSize();
		
		// m_objList is allocated only when there is at least one reward; with none, arrangeItems
		// skips layout.
		if (rewards != null && rewards.Length > 0)
        {
        	this.m_objList = new GameObject[rewards.Length];
        }

        for (int i = 0; i < rewards.Length; i++)
        {
        	GameObject item = Instantiate(this.m_displayObj) as GameObject;
	        item.name = this.m_displayObj.name;
	        item.transform.parent = this.m_rewardList.transform;
	        item.transform.position = this.m_displayObj.transform.position;
	        item.transform.localScale = this.m_displayObj.transform.localScale;

	        this.m_objList[i] = item;
	        CustomReward reward = rewards[i];
	        this.InitItemData(i, reward.m_type, reward.m_data, reward.m_amt);
        }
    	

    	this.arrangeItems();
		this.StartCoroutine(this.Organize());
	}

	//==============================================================================
	private IEnumerator Organize()
	{
		// Deferred to the end of the frame so the organizer measures the cells after they are
		// filled and placed.
		yield return new WaitForEndOfFrame();
		
        if (gameObject.GetComponent<GeneralPopupOrganizer>())
        {
            gameObject.GetComponent<GeneralPopupOrganizer>().Organize();
        }
	}
	
    /// <summary>
    /// Rows of at most four, each centred around x 0 and sized from the first cell; e.g. five cells
    /// make a row of four and a row of one, with the lone cell at x -size.x/2.
    /// </summary>
    private void arrangeItems()
	{
		if (this.m_objList == null || this.m_objList.Length <= 0)
            return;

        Vector3 size = NGUIMath.CalculateRelativeWidgetBounds(this.m_objList[0].transform).size;
        int max_column = 4;

		List<List<GameObject>> box_list = new List<List<GameObject>>();
        int line = 1;
        int count = 1;
        foreach (GameObject item in m_objList)
        {
            if (box_list.Count < line)
                box_list.Add(new List<GameObject>());
            box_list[line - 1].Add(item);

            count++;
            if (count > max_column)
            {
                line++;
                count = 1;
            }
        }


        for (int i = 0; i < box_list.Count; i++)
        {
            List<GameObject> items = box_list[i];


            float y = -i * (size.y + this.yOffset);
            float width = items.Count * size.x + (items.Count - 1) * this.xOffset;

            for (int j = 0; j < items.Count; j++)
            {
                GameObject item = items[j];

                float x = (j * (size.x + this.xOffset) - width * 0.5f);
                item.transform.localPosition = new Vector3(x, y, -5);
            }
        }
    }
	
    private void InitItemData(int index, params object[] data)
    {
        this.m_objList[index].GetComponent<GeneralRewardItem>().SetData(data);
    }
	
	//==============================================================================
	private void OnAndroidBackButton()
	{
		this.OnButtonAction1Clicked();
	}

	//==============================================================================
	private void OnButtonAction1Clicked()
	{
		// Closing before the callback keeps any popup the callback opens on screen.
		EvbeDor.Service.Get<PopupService>().CloseTopestPopup(false);

		if (this.m_closeAction != null)
		{
			this.m_closeAction.InvokeEvent();
		}
	}
}
