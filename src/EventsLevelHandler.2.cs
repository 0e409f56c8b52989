/*
 * Shows the locations of one event as a stacked list cloned from a hidden template, marking each
 * node new, starred or locked from the player's progress. A level click checks the stamina cost,
 * records the chosen location and event in QuestStatus and opens battle select. When the stamina
 * check asks for the shop, m_launchShop stays set until the next OnIAPListOpen event, which opens
 * the IAP shop once and clears the flag.
 */
using UnityEngine;
using EvbeDor;
using JsonFx.Json;
using UnityExtensions;

public class EventsLevelHandler : MonoBehaviour
{
	[SerializeField]
	private GameObject m_event_node;
	
	[SerializeField]
	private UILabel m_title;
	
	private bool m_launchShop;
	
    private MEventData m_event_data;
	
	private MEventLocationData m_selected_location_data;

	private readonly Vector3 NODE_OFFSET = new Vector3(0.0f, -135.0f, 0.0f);

	private void OnEnable()
	{
		ShopService.OnIAPListOpen += OnIAPListLaunch;
		ADUtilServiceManager.onAndroidBackClicked += OnAndroidBack;		
	}
	
	private void OnDisable()
	{
		ShopService.OnIAPListOpen -= OnIAPListLaunch;
		ADUtilServiceManager.onAndroidBackClicked -= OnAndroidBack;		
	}
	
	private void OnIAPListLaunch(params object[] param)
	{
		if (m_launchShop)
		{
			Service.Get<IAPService>().launchLocation = "event_quest";
			Service.Get<PopupService>().ShowShopPopup(ShopState.ShopStateIAPOnly, HUDHandler.HUDTabs.QuestTab);
			m_launchShop = false;
		}
	}

	private void Awake()
	{
		m_event_node.SetActive(false);
		m_launchShop = false;
	}

	public void SetData(MEventData data)
	{
        m_event_data = data;
		QuestService service = Service.Get<QuestService>();
		
		m_title.SetLocalizedText(data._nm);
		
		// A null or empty LocationIds builds no nodes.
		if ( data.LocationIds != null && data.LocationIds.Count > 0 )
		{
			int index = 0;
	
			foreach (MEventLocationData loc_data in m_event_data.LocationIds)
			{	
				GameObject i_node_go = Instantiate(m_event_node) as GameObject;
				i_node_go.name = "" + loc_data.LocationId;
				i_node_go.transform.parent = m_event_node.transform.parent;
				i_node_go.transform.localPosition = m_event_node.transform.localPosition;
				i_node_go.transform.localScale = m_event_node.transform.localScale;
				i_node_go.transform.localPosition += index * NODE_OFFSET;
				EventsLevelNode i_node = i_node_go.GetComponent<EventsLevelNode>();
				i_node.SetData(loc_data, data);
				// With PlayerCurrentLocation 3, location 3 is new only while its reward level is 0
				// and is starred once it has one. Locations 1 and 2 are starred, and location 4
				// onwards is locked.
				if (loc_data.LocationId == data.PlayerCurrentLocation && service.GetRewardLevel(loc_data.LocationId) == 0)
				{
					i_node.SetNew();
				}
                else if (loc_data.LocationId <= data.PlayerCurrentLocation)
				{
					i_node.SetStars();
				}
                else if (loc_data.LocationId > data.PlayerCurrentLocation)
				{
					i_node.SetLock();
				}
				// Clones stay inactive, as the template is, until their state has been set here.
				i_node_go.SetActive(true);
				index++;
			}
		}
	}
	
	private void OnLevelClicked( GameObject objClicked )
	{
		D.Log( "Location clicked " + objClicked.transform.parent.parent.name );
		
		EventsLevelNode eventNode = objClicked.GetComponentInParent<EventsLevelNode>();
		MEventLocationData location_data = eventNode.GetData();
		
		if (location_data != null)
		{
			GamePlayer player = GameUtility.GetGamePlayer();
			// BattleReqCheck overwrites m_launchShop on every click, and a true result stops the
			// launch.
			if (GameUtility.BattleReqCheck(location_data.Stamina, out m_launchShop))
			{
				return;
			}			
			QuestStatus.m_currentlID = location_data.LocationId;
			QuestStatus.m_selected_location_data = location_data;
            QuestStatus.m_selected_event = m_event_data;
			QuestStatus.isEvent = true;
			D.Log("------------------------------ LAUNCHING PRE-BATTLE " + QuestStatus.isEvent + " " + QuestStatus.m_selected_location_data);
			Service.Get<PopupService>().ShowBattleSelect();
		}
	}
	
	private void OnAndroidBack( )
	{
		OnCancelClick();
	}
	private void OnCancelClick()
	{
		// Clearing the selected event stops the events list from reopening this popup on its next
		// build.
		QuestStatus.m_selected_event = null;
		Service.Get<PopupService>().CloseTopestPopup();
	}
	private void OnInfoClick()
	{
		
	}
}
