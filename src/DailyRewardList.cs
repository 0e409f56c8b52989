/*
 * Builds the thirty-day calendar from the daily_login_thirty_day meta table. CreateDailyLoginList
 * stores the table and the current day, fills the header with today's icon, day title and reward
 * name, then builds one entry per day key from 1 to 30. Each entry is pushed into its created
 * item, and earlier days are marked claimed. Claim marks today, raises ON_DAILY_CLOSE and closes
 * the top popup a second later. The order matters because DisplayHeader and PopulateObjectList
 * read m_dailyLoginDict and m_day.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class DailyRewardList : DynamicList {
	
	[SerializeField] private int m_gap;
	
	[SerializeField] private UITexture m_headTexture;
	[SerializeField] private UILabel m_daycount;
	[SerializeField] private UILabel m_rewardname;
	
	protected int m_objcount;
	/// <summary>
	/// The day is one-based, so day 1 is list index 0.
	/// </summary>
	protected int m_day;
	
	public List<CustomObject> m_objectList;
	private Dictionary<string, MDailyLoginReward> m_dailyLoginDict;


	//-----------CALLBACKS--------------//
	public static GalnovoAction ON_DAILY_CLOSE;

	//-----------------GET-----------------//
	public List<GameObject> ItemList { get { return m_createdItems; } }

	//------------METHODS------------------//

	/// <summary>
	/// Creates the daily login list.
	/// </summary>
	public void CreateDailyLoginList(int day)
	{
		m_dailyLoginDict = ((EvbeDor.MetaTable<MDailyLoginReward>)GameUtility.GetMetaManager().GetMetaTable("daily_login_thirty_day")).data;
		m_day = day;
		DisplayHeader();
		PopulateObjectList();
		PopulateData();
	}

	/// <summary>
	/// Displaies the header.
	/// </summary>
	private void DisplayHeader()
	{
		MDailyLoginReward mDailyLoginReward = null;
		string texName = string.Empty;
		Texture rewardtexture = null;
		object meta = null;

		if(m_daycount != null)
		{
			// The day number follows the localized word: day 7 gives the DL_DAY text, a space,
			// then 7.
			m_daycount.text =  string.Format(Text.Get("DL_DAY", TextSubjectVerbAgreement.SINGULAR) + " {0}", m_day.ToString());
		}
		
		// Keys are day numbers as strings. A missing day leaves the header icon and reward name
		// untouched.
		if(m_dailyLoginDict.TryGetValue(m_day.ToString(), out mDailyLoginReward))
		{
			switch(mDailyLoginReward.RewardType)
			{
			case MDailyLoginReward.DailyLoginRewardType.EvolutionMaterial:
				// For evolution materials and units, RewardAmount holds the meta ID of the
				// material or unit, not a quantity.
				texName = "Textures/EvolveMatThumbnails/" + mDailyLoginReward.RewardAmount.ToString();
				rewardtexture = Resources.Load<Texture>(texName);
				meta = GameUtility.GetMetaManager().GetMetaObject(mDailyLoginReward.RewardAmount, "evo_material_list");
				if(meta!=null && m_rewardname != null)
				{
					m_rewardname.text = ((MEvolutionMaterial)meta).MaterialName;
				}
				break;

			case MDailyLoginReward.DailyLoginRewardType.Unit:
				// The unit header sets only the icon and leaves m_rewardname as it was.
				meta = GameUtility.GetMetaManager().GetMetaObject(mDailyLoginReward.RewardAmount, "unit_stats");
				if(meta!=null)
				{
					rewardtexture = ((MUnit)meta).GetIconThumbnailTexture();
				}
				break;
			
			case MDailyLoginReward.DailyLoginRewardType.Diamonds:
				texName = "Textures/Generic/icon_premium";
				rewardtexture = Resources.Load<Texture>(texName);
				if(m_rewardname != null)
				{
					m_rewardname.text = string.Format(Text.Get("DL_DIAMOND", TextSubjectVerbAgreement.SINGULAR) + " {0}", mDailyLoginReward.RewardAmount);
				}
				break;
			
			case MDailyLoginReward.DailyLoginRewardType.Gold:
				texName = "Textures/Generic/icon_coin";
				rewardtexture = Resources.Load<Texture>(texName);
				if(m_rewardname != null)
				{
					m_rewardname.text = string.Format(Text.Get("DL_GOLD", TextSubjectVerbAgreement.SINGULAR) + " {0}", mDailyLoginReward.RewardAmount);
				}
				break;

			case MDailyLoginReward.DailyLoginRewardType.SocialPoints:
				texName = "Textures/Generic/icon_social";
				rewardtexture = Resources.Load<Texture>(texName);
				if(m_rewardname != null)
				{
					m_rewardname.text = string.Format(Text.Get("DL_SOCIAL", TextSubjectVerbAgreement.SINGULAR) + " {0}", mDailyLoginReward.RewardAmount);
				}
				break;
			
			case MDailyLoginReward.DailyLoginRewardType.Energy:
				texName = "Textures/Generic/icon_energy";
				rewardtexture = Resources.Load<Texture>(texName);
				if(m_rewardname != null)
				{
					m_rewardname.text = string.Format(Text.Get("DL_ENERGY", TextSubjectVerbAgreement.SINGULAR) + " {0}", mDailyLoginReward.RewardAmount);
				}
				break;
			
			case MDailyLoginReward.DailyLoginRewardType.HeroPower:
				texName = "Textures/Generic/icon_heropower";
				rewardtexture = Resources.Load<Texture>(texName);
				if(m_rewardname != null)
				{
					m_rewardname.text = string.Format(Text.Get("DL_HEROPOWER", TextSubjectVerbAgreement.SINGULAR) + " {0}", mDailyLoginReward.RewardAmount);
				}
				break;
			}
			// Types without a case reach here with a null texture.
			if(m_headTexture != null)
			{
				m_headTexture.SetTexture(rewardtexture);
			}
		}
	}
	
	/// <summary>
	/// Populates the object list.
	/// </summary>
	private void PopulateObjectList()
	{
		m_objectList = new List<CustomObject>();

		// Only keys 1 to 30 are read. A missing day is skipped, so every later day shifts down one
		// index and no longer matches i+1 in PopulateData.
		for(int i = 0; i < 30; i++)
		{
			if(m_dailyLoginDict != null)
			{
				if(m_dailyLoginDict.ContainsKey((i + 1).ToString()))
				{
					MDailyLoginReward mDailyLoginReward = m_dailyLoginDict[(i + 1).ToString()];
					CustomObject newObj = new CustomObject();
					newObj.m_type = (int)mDailyLoginReward.RewardType;
					// Only material and unit entries get a meta object. Other types keep m_obj
					// null, which DailyRewardItem does not read for them.
					switch(mDailyLoginReward.RewardType)
					{
					case MDailyLoginReward.DailyLoginRewardType.EvolutionMaterial:
						newObj.m_obj = GameUtility.GetMetaManager().GetMetaObject(mDailyLoginReward.RewardAmount, "evo_material_list");
						break;

					case MDailyLoginReward.DailyLoginRewardType.Unit:
						newObj.m_obj = GameUtility.GetMetaManager().GetMetaObject(mDailyLoginReward.RewardAmount, "unit_stats");
						break;
					}
					m_objectList.Add(newObj);
				}
			}
		}
		CreateList(m_objectList.Count, m_objectList.Count, m_gap, m_maxCol, ListType.Horizontal, false);
	}

	/// <summary>
	/// Populates the data.
	/// </summary>
	void PopulateData()
	{
		for(int i = 0; i < m_objectList.Count; i++)
		{
			// Days before m_day are marked claimed. For example, m_day 5 marks indexes 0 to 3
			// (days 1 to 4) and leaves day 5 open until Claim.
			if(i+1 < m_day)
			{
				InitItemData(i, new object[]{m_objectList[i].m_type, m_objectList[i].m_obj, i+1, true});
			}
			else
			{
				InitItemData(i, new object[]{m_objectList[i].m_type, m_objectList[i].m_obj, i+1, false});
			}
		}
	}
	
	/// <summary>
	/// Creates the data to be displayed
	/// </summary>
	/// <param name="index">Index.</param>
	/// <param name="data">Data.</param>
	void InitItemData(int index, params object[] data)
	{
		m_createdItems[index].GetComponent<DailyRewardItem>().SetData(data);
	}

	void Claim()
	{
		// Index m_day-1 is today's item. An m_day of 0, or one beyond the created items, is out of
		// range.
		m_createdItems[m_day-1].GetComponent<DailyRewardItem>().SetClaim(true);
		// The event fires immediately, while the popup closes after one second, leaving the
		// claimed mark visible meanwhile.
		StartCoroutine(HoldTimer(1f));
		if(ON_DAILY_CLOSE != null)
		{
			ON_DAILY_CLOSE.InvokeEvent();
		}
	}

	IEnumerator HoldTimer(float seconds)
	{
		yield return new WaitForSeconds(seconds);
		EvbeDor.Service.Get<PopupService>().CloseTopestPopup(false);
	}
	
	public struct CustomObject
	{
		public int m_type;
		public object m_obj;
	}
}
