/*
 * Fills one entry of the events list from an MEventData: localized labels, time left, an optional
 * unit model, the banner texture, the lock overlay and the new marker. SetData returns false when
 * the entry should be dropped, and EventsHandler destroys such nodes. The data is stored so that
 * GetData can hand it to click handlers.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using EvbeDor;
using UnityExtensions;

public class EventNode : MonoBehaviour
{
	[SerializeField]
	private UILabel m_name;
	public UILabel EventName
	{
		get { return m_name;}
		set { m_name = value; }
	}
	
	[SerializeField]
	private UILabel m_short_desc;
	
	[SerializeField]
	private UILabel m_event_type;
	public UILabel EventType
	{
		get { return m_event_type;}
		set { m_event_type = value; }
	}
	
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
	
	private void Awake()
	{
		
	}
	
	public bool SetData(MEventData data)
	{
		eventdata = data;
		
		m_name.text = Text.Get( data._nm, TextSubjectVerbAgreement.SINGULAR );
		m_short_desc.SetLocalizedText( data._nm + "_DESC" );
		m_event_type.text = Text.Get( "EVENT_TYPE_" + data.EventType, TextSubjectVerbAgreement.SINGULAR );

		// Type 1 events take their end time from the "ed" entry of ple. A value that does not
		// parse as a long rejects the entry. A missing ple or key, or an end time of zero or less,
		// keeps the "-" placeholder and the entry is kept.
		if ( data.EventType == 1 )
		{
			m_time_left.text = "-";
			if( data.ple != null && data.ple.ContainsKey("ed") )
			{
				object endTimeObj = null;
				if( data.ple.TryGetValue("ed", out endTimeObj))
				{
					long endTime = 0;
                    if (long.TryParse(endTimeObj.ToString(), out endTime))
					{
						if( endTime > 0 )
						{
							m_time_left.text = GameUtility.ConvertLongToDateText( data.GetTimeRemaining( endTime ), false );
							// The entry is also rejected when the remaining time computed for this
							// end time is below the current timestamp.
							if( data.GetTimeRemaining(endTime) < EvbeDorUtilities.CurrentTimeStamp() )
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

			D.Log( "XP EVENT - " + data.GetTimeRemaining() );
		}
		else
		{
			if (data.GetTimeRemaining() > 0)
			{
				m_time_left.text =  GameUtility.ConvertLongToDateText( data.GetTimeRemaining(), false );
			}
			else
			{
				// Zero or negative remaining time is shown by its absolute value with " left"
				// appended, so -3600 is formatted as 3600 followed by " left".
				D.Log( "--------------- " + data.GetTimeRemaining() );
				m_time_left.text = GameUtility.ConvertLongToDateText( System.Math.Abs( data.GetTimeRemaining() ), false ) + " left";
			}
		}

		if (data.UnitIDBanner > 0)
		{
			MUnit meta_unit = (MUnit)GameLoader.Instance.MetaDataManager.GetMetaObject(data.UnitIDBanner, "unit_stats");
			
			if( meta_unit != null )
			{
				GameObject unit_master_prefab = meta_unit.GetFullUnitPrefab();			
				
				if (unit_master_prefab != null)
				{
	                // The instance is created at the master's world pose and then reparented.
	                // Setting transform.parent keeps the world position, so local scale and
	                // position are reset afterwards to place it at the parent's origin.
	                GameObject unit_prefab = Instantiate(unit_master_prefab, unit_master_prefab.transform.position, unit_master_prefab.transform.rotation) as GameObject;
	                unit_prefab.SetActive(true);
					unit_prefab.transform.parent = m_prefab_parent.transform;
					unit_prefab.transform.localScale = Vector3.one;
					unit_prefab.transform.localPosition = Vector3.zero;
				}
			}
		}
		
		// The key joins ID and type, so ID 7 with type 2 gives "events_7_2". This matches the key
		// under which EventsVortexHandler requests the banner download.
		string bannerGroup = string.Format("events_{0}_{1}", data.ID, data.EventType);
		Service.Get<BannerAssetService>().SetBannerTexture(m_event_background, bannerGroup, "events", data.BannerImageName, true);
		
		if( data.IsEventLocked() )
		{
			m_lock.SetActive(true);
		}
		else
		{
			m_lock.SetActive(false);
		}
		
		// The marker starts hidden and is shown as soon as any location reports new; an empty
		// LocationIds leaves it hidden.
		m_new.alpha = 0.0f;
		foreach (MEventLocationData locData in data.LocationIds)
		{
			if (data.IsLocationNew(locData))
			{
				m_new.alpha = 1.0f;
				break;
			}
		}
		
		return true;
	}
	
	/// <summary>
	/// Uses the cache file under LocalPath.TempPath when it exists and downloads the banner
	/// otherwise. Only a download with no error and non-null bytes sets the texture and writes the
	/// cache, creating the directory first; a failed download leaves the current texture.
	/// </summary>
	IEnumerator SetBannerImage( string banner_name )
	{
		string path = LocalPath.TempPath + "/" + banner_name ;
		string url = "http://assets-dev.example/assets_test_1/events/" + banner_name;
		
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
			
			if (String.IsNullOrEmpty(www.error) && www.bytes != null)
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
	/// Greys the name and description and hides the new marker; m_lock keeps whatever state SetData
	/// gave it.
	/// </summary>
	public void LockEvent()
	{
		Color i_color = Color.gray;
		m_name.color = i_color;
		m_short_desc.color = i_color;
		m_new.alpha = 0.0f;
	}
}
