/*
 * Fills one row of the events list from an MEventData: localized name and description, event type
 * label, time left, an optional unit preview model, a banner texture, the lock icon and the new
 * marker. SetData returns false when the event should not be shown, and EventsHandler then
 * destroys the node. GetData hands the stored data back when the row is clicked, and LockEvent
 * greys the row out.
 */
using EvbeDor;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityExtensions;

public class EventNode : MonoBehaviour 
{
	[SerializeField]
	private UILabel m_name;
	[SerializeField]
	private UILabel m_short_desc;
	[SerializeField] 
	private UILabel m_event_type;
	[SerializeField] 
	private UILabel m_time_left;
	[SerializeField]
	private GameObject m_prefab_parent;
	[SerializeField]
	private GameObject m_lock;
	[SerializeField]
	private UISprite m_new;
	[SerializeField]
	private UITexture m_event_background;

	private MEventData eventdata;

	public UILabel EventName
	{
		get
		{
			return m_name;
		}
		set
		{
			m_name = value;
		}
	}

	public UILabel EventType
	{
		get
		{
			return m_event_type;
		}
		set
		{
			m_event_type = value;
		}
	}

	void Awake()
	{
	}

	/// <summary>
	/// GetData returns null until this has run. The description key is the name key with "_DESC"
	/// appended.
	/// </summary>
	public bool SetData(MEventData data)
	{
		eventdata = data;

		m_name.SetLocalizedText(data._nm);
		m_short_desc.SetLocalizedText(data._nm + "_DESC");
		m_event_type.text = Text.Get( "EVENT_TYPE_" + data.EventType, TextSubjectVerbAgreement.SINGULAR);
		
		// XP bonus events show "-" unless ple holds a positive "ed" timestamp, in which case the
		// time left for that timestamp is shown.
		if(data.EventType == MEventData.ES_EXP_BONUS)
		{
			// XP Event is a never ending event
			m_time_left.text = "-";
			
			if(data.ple != null && data.ple.ContainsKey("ed"))
			{
				object obj_exp_value = null;
				
				if(data.ple.TryGetValue("ed", out obj_exp_value))
				{
					
					long longTimestamp = 0L;
					
					// An "ed" value that does not parse as a long hides the event by returning
					// false. A value of 0 or less keeps the "-".
					if(long.TryParse(obj_exp_value.ToString(), out longTimestamp))
					{
						if(longTimestamp > 0)
					    {
							m_time_left.text = GameUtility.ConvertLongToDateText(data.GetTimeRemaining(longTimestamp), false);
							
							if(data.GetTimeRemaining(longTimestamp) < EvbeDorUtilities.CurrentTimeStamp())
							{
								return false;
							}
						}
					}
					else
					{
						return false;
					}
				}
				else
				{
					return false;
				}
			}

			D.Log("XP EVENT - " + data.GetTimeRemaining());
		}
		else
		{
			// Other events are never hidden by time here and always reach the final return true.
			if(data.GetTimeRemaining() > 0)
			{
				m_time_left.text = GameUtility.ConvertLongToDateText(data.GetTimeRemaining(), false);
			}
			else
			{
				D.Log("--------------- " + data.GetTimeRemaining());
				m_time_left.text = GameUtility.ConvertLongToDateText(System.Math.Abs(data.GetTimeRemaining()), false) + " left";
			}
		}

		//Spawn Bot in Event
		if(data.UnitIDBanner > 0 )
		{
			//Bot Prefabs
			MUnit unit_banner = (MUnit) GameLoader.Instance.MetaDataManager.GetMetaObject(data.UnitIDBanner, GameConstant.TABLE_UNITS);
			if(unit_banner != null)
			{
				GameObject infoPrefab1 = unit_banner.GetFullUnitPrefab();	
				if (infoPrefab1 != null) 
				{
					var bot1UnitObject = Instantiate(infoPrefab1, infoPrefab1.transform.position, infoPrefab1.transform.rotation) as GameObject;
					bot1UnitObject.SetActive(true);
					// Parented under m_prefab_parent, then its scale and local position are reset
					// so the model sits at that anchor whatever the prefab's own transform was.
					bot1UnitObject.transform.parent = m_prefab_parent.transform;
					bot1UnitObject.transform.localScale = Vector3.one; 
					bot1UnitObject.transform.localPosition = Vector3.zero; 
				}
			}
		}
		
		// For example, ID 12 with event type 3 gives "events_12_3", which is passed with
		// BannerImageName to the banner service.
		string bannerSpriteName = string.Format("events_{0}_{1}", data.ID, data.EventType);
		
		var bannerAssetService = Service.Get<BannerAssetService>();
		bannerAssetService.SetBannerTexture(m_event_background, bannerSpriteName, BannerInteractType.EVENTS, data.BannerImageName);

		// The lock icon is set both ways because each node is a clone of a template and would
		// otherwise keep the template's state.
		if (data.IsEventLocked ())
		{
			m_lock.SetActive(true);
		}
		else
		{
			m_lock.SetActive(false);
		}

		m_new.alpha = 0f;

		//check if event is new
		foreach(MEventLocationData loc_data in data.LocationIds)
		{
			if(data.IsLocationNew(loc_data))
			{
				m_new.alpha = 1f;
				break;
			}
		}

		return true;
	}

	private IEnumerator SetBannerImage(string banner_name)
	{
		string path = LocalPath.TempPath + "/" + banner_name;
		string url = "http://dlc-dev.example/assets_test_1/events/" + banner_name;

		if (System.IO.File.Exists(path) == true)
		{
			D.Log("Already downloaded " + LocalPath.TempPath + banner_name);
			
			WWW localWWW = new WWW("file://" + LocalPath.TempPath + "/" + banner_name);
			while (!localWWW.isDone) 
			{
				yield return null;
			}
			
			m_event_background.mainTexture = localWWW.texture;
		}
		else
		{
			D.Log("Downloading image: " + url);
			
			WWW www = new WWW(url);	
			while (!www.isDone) 
			{
				yield return null;
			}	

			if (string.IsNullOrEmpty(www.error) && www.bytes != null)
			{
				D.Log("Downloading image success!");
				
				m_event_background.mainTexture = www.texture;
				
				byte[] dataContent = www.bytes;
				System.IO.Directory.CreateDirectory(LocalPath.TempPath);
				System.IO.File.WriteAllBytes(path, dataContent);
			}
		}
	}

	public MEventData GetData()
	{
		return eventdata;
	}

	/// <summary>
	/// Greys the name and description and hides the new marker. The lock icon is left as SetData
	/// set it.
	/// </summary>
	public void LockEvent()
	{
		Color grey = Color.gray;
		m_name.color = grey;
		m_short_desc.color = grey;
		m_new.alpha = 0f;
	}
}
