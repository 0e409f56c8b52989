/*
 * Builds the chest grid from the day's meta item group and remembers the server-chosen prize in
 * m_riggedItem. When a chest is clicked, ShuffleObjects mixes the prize list, then swaps the
 * rigged prize into the clicked slot, so the clicked chest always holds the server's item.
 * PopulateData then pushes every entry into its created item. CreateDailyLoginList must run first,
 * because it fills m_objectList and creates the items the later indexes rely on.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class DailyLoginRewardList : DynamicList {

	[SerializeField] private int m_width;
	[SerializeField] private int m_height;
	[SerializeField] private DailyLoginRarityBar m_raritybar;
	
	protected int m_objcount;
	
	//-------------VARIABLES----------------//
	public List<CustomObject> m_objectList = new List<CustomObject>();
	/// <summary>
	/// A copy of the entry whose meta key matched the server's item ID. Only its m_id is compared
	/// later.
	/// </summary>
	private CustomObject m_riggedItem;

	//-----------------GET-----------------//
	public List<GameObject> ItemList { get { return m_createdItems; } }

	//----------CALLBACKS------------//
	void OnEnable()
	{
		DailyClick.OnDailyClicked += ShuffleObjects;
	}

	void OnDisable()
	{
		DailyClick.OnDailyClicked -= ShuffleObjects;
	}

	//----------METHODS-------------//
	//-------------CALL BACK-------------------//
	/// <summary>
	/// Randomize the Elements
	/// </summary>
	/// <param name="data">Data.</param>
	private void ShuffleObjects(params object[] data)
	{
		for(int i = m_objectList.Count; i > 0; i--)
		{
			int j = UnityEngine.Random.Range(0, i);
			
			CustomObject temp = m_objectList[j];
			m_objectList[j] = m_objectList[i - 1];
			m_objectList[i - 1] = temp;
		}
		
		// The prize is found by ID rather than by position because the shuffle has just moved it.
		int id = m_objectList.FindIndex(x => x.m_id == m_riggedItem.m_id);		//Find the index containing rigged id
		
		// data[0] is the clicked chest's number from DailyClick. For example, clicking chest 3
		// when the rigged prize was shuffled to 7 swaps entries 7 and 3.
		int newindex = (int)data[0];

		CustomObject temp2 = m_objectList[id];
		m_objectList[id] = m_objectList[newindex];
		m_objectList[newindex] = temp2;

		PopulateData();
	}


	/// <summary>
	/// Test this instance.
	/// </summary>
	public void Test()
	{
		// Adds nine identical entries of type 1 and amount 1000000. Each one replaces
		// m_riggedItem, so the last becomes the rigged entry.
		for(int i = 0; i < 9; i++)
		{
			CustomObject newObj = new CustomObject();
			newObj.m_type = (int)MDailyLoginReward.DailyLoginRewardType.Gold;
			newObj.m_id = 1;
			newObj.m_amt = 1000000;
			m_objectList.Add(newObj);
			m_riggedItem = newObj;
		}

		if(m_raritybar != null)
		{
			m_raritybar.SetLightUp(1);
		}
		CreateList(m_objectList.Count, m_objectList.Count, m_width, m_height, m_maxCol, ListType.Horizontal, false);
	}	

	/// <summary>
	/// Creates the daily login list.
	/// </summary>
	/// <param name="day">Day.</param>
	public void CreateDailyLoginList(int day, int riggedID)
	{
		// The day's meta gives a group ID, which selects the item group and also sets how many
		// rarity bar segments light up.
		MDailyLoginDay mDailyLoginDay = (MDailyLoginDay)GameUtility.GetMetaManager().GetMetaObject(day, "daily_login_main_bonus_day");
		MDailyLoginMain mDailyLoginMain = (MDailyLoginMain)GameUtility.GetMetaManager().GetMetaObject(mDailyLoginDay.GroupID, "daily_login_main_bonus");
		
		foreach(KeyValuePair<string, MDailyLoginItem> KVP in mDailyLoginMain.ItemGroup)
		{
			CustomObject newObj = new CustomObject();
			newObj.m_type = KVP.Value.TypeID;
			// Item keys are numeric strings, and m_id is the value compared with riggedID.
			newObj.m_id = Convert.ToInt32(KVP.Key);
			newObj.m_amt = KVP.Value.Quantity;
			if(newObj.m_type == (int)MDailyLoginReward.DailyLoginRewardType.Unit)
			{
				newObj.m_obj = new Unit((uint)KVP.Value.UnitID);
			}
			else if(newObj.m_type == (int)MDailyLoginReward.DailyLoginRewardType.EvolutionMaterial)
			{
				newObj.m_obj = new EvolutionItem((uint)KVP.Value.EvolutionMaterialID);
			}
			if(newObj.m_id == riggedID)
			{
				m_riggedItem = newObj;
			}
			m_objectList.Add(newObj);
		}
		
		if(m_raritybar != null)
		{
			m_raritybar.SetLightUp(mDailyLoginDay.GroupID);
		}
		CreateList(m_objectList.Count, m_objectList.Count, m_width, m_height, m_maxCol, ListType.Horizontal, false);
	}

	/// <summary>
	/// Populates the data.
	/// </summary>
	void PopulateData()
	{
		for(int i = 0; i < m_objectList.Count; i++)
		{
			InitItemData(i, new object[]{m_objectList[i].m_type, m_objectList[i].m_obj, m_objectList[i].m_amt});
		}
	}
	
	/// <summary>
	/// Creates the data to be displayed
	/// </summary>
	/// <param name="index">Index.</param>
	/// <param name="data">Data.</param>
	void InitItemData(int index, params object[] data)
	{
		m_createdItems[index].GetComponent<DailyLoginRewardItem>().SetData(data);
	}



	public struct CustomObject
	{
		public int m_id;
		public int m_type;
		public int m_amt;
		public object m_obj;
	}
}
