/*
 * Builds the events list popup. Awake stretches the panel to the screen height and requests the
 * event list. The response clones the hidden node template once per event, stacking the clones
 * downwards, and destroys those whose EventNode.SetData returns false. It then reopens the level
 * popup of the event recorded in QuestStatus, if any. The Android back button closes the popup
 * while this component is enabled.
 */
using UnityEngine;
using EvbeDor;
using System.Collections.Generic;
using JsonFx.Json;

public class EventsHandler : MonoBehaviour
{
	[SerializeField]
	private GameObject m_event_node;
	
	[SerializeField]
	private UIPanel m_events_panel;

	private readonly Vector3 NODE_OFFSET = new Vector3(0.0f, -240.0f, 0.0f);

	private List<MEventData> m_event_list;

	private void OnEnable()
	{	
		ADUtilServiceManager.onAndroidBackClicked += OnAndroidBack;		
	}
	
	private void OnDisable()
	{
		ADUtilServiceManager.onAndroidBackClicked -= OnAndroidBack;		
	}

	private void Awake()
	{
		AnalyticsManager.trackViewCount("EVENTS_PAGE");
		m_event_list = new List<MEventData>();

		m_event_node.SetActive(false);
		// The panel moves up by half the gap between root screen height and designed height. The
		// clip centre moves down by the same half and the clip grows by the full gap, so it stays
		// centred on screen. For example, a gap of 176 moves the panel up 88, moves the clip
		// centre down 88 and adds 176 to its height.
		m_events_panel.transform.localPosition += new Vector3(0.0f, (EvbeDorUtilities.RootScreenHeight() - EvbeDorUtilities.designedHeight) * 0.5f, 0.0f);
		
		//expand clip
		Vector4 clipRange = m_events_panel.GetComponent<UIPanel>().clipRange;
		clipRange.y -= (EvbeDorUtilities.RootScreenHeight() - EvbeDorUtilities.designedHeight) * 0.5f;
		clipRange.w += EvbeDorUtilities.RootScreenHeight() - EvbeDorUtilities.designedHeight;
		clipRange.w = Mathf.Ceil(clipRange.w);
		m_events_panel.GetComponent<UIPanel>().clipRange = clipRange;
		
		GetEventsList();
	}

	private void GetEventsList()
	{
		Service.Get<PopupService>().ShowPolling(string.Empty);
		Service.Get<ServerService>().GetEventData(0, new GalnovoAction(GetEventsDataResponse));
	}

	private void GetEventsDataResponse(params object[] param)
	{
		Service.Get<PopupService>().HidePolling();
		HttpResponse response = param[0] as HttpResponse;
		if (response.IsSuccess())
		{
			D.Log("Get events success");
			string json_response = response.GetDecodedResponse();
		    D.Log("GetEventList Json is " + json_response);

		    MEventMainData raw_event_list = JsonReader.Deserialize<MEventMainData>(json_response);
			GameUtility.GetGamePlayer().server_time = raw_event_list.server_time;
			m_event_list = raw_event_list.event_list;
			
			int index = 0;
			foreach (MEventData data in m_event_list)
			{
				GameObject i_node_go = Instantiate(m_event_node) as GameObject;
				i_node_go.SetActive(true);
				i_node_go.name = "" + data.ID;
				i_node_go.transform.parent = m_event_node.transform.parent;
				i_node_go.transform.localPosition = m_event_node.transform.localPosition;
				i_node_go.transform.localScale = m_event_node.transform.localScale;
				// index only advances for kept nodes, so rejected events leave no gap. If the
				// second of three events is rejected, the third sits at 1 × NODE_OFFSET, 240 units
				// below the template.
				i_node_go.transform.localPosition += index * NODE_OFFSET;
				
				bool shouldKeep = i_node_go.GetComponent<EventNode>().SetData(data);
				
				if( shouldKeep==false )
				{
					Destroy(i_node_go);
					continue;
				}

				index++;
			}
			
			m_event_node.SetActive(false);
			
			//Check if left from Start or Shut Down, Show View
			if (QuestStatus.isEvent && QuestStatus.m_selected_event != null && m_event_list != null)
			{
				foreach (MEventData data in m_event_list)
				{
					// A match needs both type and ID. The stored selection is cleared after the
					// popup opens, so the next build does not reopen it.
					if (data.EventType == QuestStatus.m_selected_event.EventType && data.ID == QuestStatus.m_selected_event.ID)
					{
						Service.Get<PopupService>().ShowSpecialEventsLevel(data);
						QuestStatus.ClearEventInfo();
						break;		
					}
				}
			}
		}
		else
		{
			D.Log("Get events failed");
			m_event_node.SetActive(false);
			Service.Get<PopupService>().CloseTopestPopup();
			
			// A true result from HandleErrorMessage means the status was handled there, so the
			// generic error popup is skipped.
			if (GameUtility.HandleErrorMessage(response.Status)) { return; }
			
			Service.Get<PopupService>().ShowGeneralPopup(
				Text.Get("QUEST_EVENT_ERROR_TITLE", TextSubjectVerbAgreement.SINGULAR),
				Text.Get("QUEST_EVENT_ERROR_MESSAGE", TextSubjectVerbAgreement.SINGULAR),
				ErrorType.OtherErrors,
				Text.Get("BUTTON_OK", TextSubjectVerbAgreement.SINGULAR));
		}
	}
	
	private void OnEventClicked( GameObject objClicked )
	{
		MEventData data = objClicked.GetComponent<EventNode>().GetData();
		
		Service.Get<PopupService>().ShowSpecialEventsLevel(data);
	}
		
	private void OnAndroidBack( )
	{
		OnCancelClick();
	}
	
	private void OnCancelClick()
	{
		Service.Get<PopupService>().CloseTopestPopup();		
	}
}
