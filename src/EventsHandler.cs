/*
 * Shows the events page. On Awake it fits the scroll panel to the screen height and requests all
 * events from the server. On reply it clones a hidden template node for each event and stacks the
 * shown ones 240 units apart. Expired events are dropped, and an event that matches the one stored
 * in QuestStatus is opened at once. Clicking a node opens its event levels, and the Android back
 * button closes the top popup.
 */
using EvbeDor;

using System.Collections.Generic;

using UnityEngine;

public class EventsHandler : MonoBehaviour
{
	[SerializeField]
	private GameObject	m_event_node;
	[SerializeField]
	private UIPanel m_events_panel;

	private List<MEventData> m_event_list;
	private readonly Vector3 NODE_OFFSET = new Vector3( 0, -240, 0 );

	/// <summary>
	/// Subscribed here and removed in OnDisable, so the back handler is attached only while the
	/// page is active and never twice.
	/// </summary>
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
		AnalyticsManager.trackViewCount( "EVENTS_PAGE" );

		m_event_list = new List<MEventData>();

		m_event_node.SetActive(false);

		// Moves the panel up by half the extra screen height and grows the clip area by the full
		// extra, shifting the clip centre back by the same half. A screen 100 units taller than
		// designed moves the panel up 50, moves the clip centre down 50 and adds 100 to the clip
		// height, rounded up.
		m_events_panel.transform.localPosition += new Vector3(0, ((float)EvbeDorUtilities.RootScreenHeight() - (float)EvbeDorUtilities.designedHeight) * 0.5f, 0);

		Vector4 clip_range = m_events_panel.GetComponent<UIPanel>().clipRange;
		clip_range.y -= ((float)EvbeDorUtilities.RootScreenHeight() - (float)EvbeDorUtilities.designedHeight) * 0.5f;
		clip_range.w += ((float)EvbeDorUtilities.RootScreenHeight() - (float)EvbeDorUtilities.designedHeight);
		clip_range.w = Mathf.Ceil(clip_range.w);
		m_events_panel.GetComponent<UIPanel>().clipRange = clip_range;

		GetEventsList();
	}

	private void GetEventsList()
	{
		// The polling popup stays up until GetEventsDataResponse hides it, on success or failure.
		Service.Get< PopupService >().ShowPolling( string.Empty );
		Service.Get< ServerService >().GetEventData( (int) ServerService.EventDataType.ALL_EVENTS, new GalnovoAction( GetEventsDataResponse ), false);
	}

	private void GetEventsDataResponse( params object[] param )
	{
		Service.Get< PopupService >().HidePolling();

		HttpResponse response = param[0] as HttpResponse;
	
		if ( response.IsSuccess() )
		{
			D.Log("Get events success");
			string decoded_json = response.GetDecodedResponse();
			D.Log("GetEventList Json is " +decoded_json);
					
			var event_main_data = JsonFx.Json.JsonReader.Deserialize<MEventMainData>(decoded_json);

			// The server time is stored before any node is built.
			GameUtility.GetGamePlayer().server_time = event_main_data.server_time;
			m_event_list = event_main_data.event_list;

			int node_offset_count = 0;

			foreach(MEventData data in m_event_list)
			{
				var event_node = Instantiate(m_event_node) as GameObject;
				event_node.SetActive(true);
				event_node.name = data.ID.ToString();
				// Each clone copies the template's parent, position and scale, then moves down by
				// NODE_OFFSET for every node already shown, so the third shown node sits 480 units
				// below the template.
				event_node.transform.parent = m_event_node.transform.parent;
				event_node.transform.localPosition = m_event_node.transform.localPosition;
				event_node.transform.localScale = m_event_node.transform.localScale;
				event_node.transform.localPosition += (float)node_offset_count * NODE_OFFSET;

				EventNode node_script = event_node.GetComponent<EventNode>();

				bool is_not_expired = node_script.SetData(data);

				if(is_not_expired == false)
				{
					// Expired nodes are destroyed without raising node_offset_count, so the list
					// has no gaps.
					Destroy (event_node);
				}
				else
				{
					if(QuestStatus.isEvent && QuestStatus.m_selected_event != null)
					{
						if(m_event_list != null)
						{
							if(data.EventType == QuestStatus.m_selected_event.EventType)
							{
								if(data.ID == QuestStatus.m_selected_event.ID)
								{
									Service.Get< PopupService >().ShowSpecialEventsLevel(data);
									// The stored event info is cleared after opening, so the event
									// opens only once.
									QuestStatus.ClearEventInfo();
								}
							}
						}
					}
					node_offset_count += 1;
				}
			}

			m_event_node.SetActive(false);

		}
		else
		{
			D.Log("Get events failed");

			m_event_node.SetActive(false);

			Service.Get< PopupService >().CloseTopestPopup(false);

			// When HandleErrorMessage returns true it has handled the status, and the generic
			// error popup is skipped.
			if (GameUtility.HandleErrorMessage(response.Status))
			{
				return;
			}
						
			Service.Get< PopupService >().ShowGeneralPopup(Text.Get("QUEST_EVENT_ERROR_TITLE", TextSubjectVerbAgreement.SINGULAR),
			                                               Text.Get("QUEST_EVENT_ERROR_MESSAGE", TextSubjectVerbAgreement.SINGULAR),
			                                               ErrorType.OtherErrors, Text.Get("BUTTON_OK", TextSubjectVerbAgreement.SINGULAR),
			                                               null, string.Empty, null, true);
		}
	}

	private void OnEventClicked(GameObject objClicked)
	{
		MEventData data = objClicked.GetComponent<EventNode>().GetData();

		Service.Get< PopupService >().ShowSpecialEventsLevel(data);
	}

	private void OnAndroidBack()
	{
		OnCancelClick();
	}

	private void OnCancelClick()
	{
		Service.Get< PopupService >().CloseTopestPopup(false);
	}
}
