/*
 * Drives the events button on the main page: whether it is visible, a badge counting the events
 * the player can start, banner downloads, and the way into the event screens. Awake moves the
 * button down by half of the extra screen height, registers with TutorialService and calls
 * InitVortex. InitVortex hides everything until the tutorial is complete; after that it asks the
 * server for the event list unless the device is offline. The list response sets the badge and
 * requests one banner per event. A click first checks for missing content, then either shows the
 * offline error or raises EventsButtonPressed and opens the special events list. ContinueEvent
 * resumes the player's stored event mission and, on success, stores the start data in QuestStatus
 * and opens battle select.
 */
using System.Collections.Generic;

using UnityEngine;
using UnityExtensions;
using JsonFx.Json;

using EvbeDor;

public class EventsVortexHandler : MonoBehaviour
{
	[SerializeField] private UILabel m_number;
	[SerializeField] private UISprite m_number_background;
	[SerializeField] private UISprite m_event_button;
	[SerializeField] private GameObject m_fx;
	[SerializeField] private UILabel m_event_localize;
	[SerializeField] private UISlicedSprite m_sprite;

	/// <summary>
	/// Raised just before the special events list opens.
	/// </summary>
	public static GalnovoAction EventsButtonPressed;

	private void Awake()
	{
		// With 176 units of extra height the button moves down 88.
		this.transform.localPosition += new Vector3(0, -(((float)EvbeDorUtilities.RootScreenHeight() - EvbeDorUtilities.designedHeight) * 0.5f), 0);
		Service.Get<TutorialService>().SetVortexDelegate(this);
		InitVortex();
		m_event_localize.SetLocalizedText("LABEL_EVENT");
	}
	public void InitVortex()
	{
		// Until the tutorial is complete, the button, badge, effect, label and optional sprite are
		// hidden and the collider is off, so the button cannot be clicked.
		if (!Service.Get<TutorialService>().TutorialComplete)
		{
			m_number.alpha = 0;
			m_number_background.alpha = 0;
			m_event_button.alpha = 0;
			m_event_button.GetComponent<BoxCollider>().enabled = false;
			m_fx.SetActive(false);
			m_event_localize.gameObject.SetActive(false);
			if (m_sprite != null)
				m_sprite.gameObject.SetActive(false);
		}
		else
		{
			m_event_button.alpha = 1;
			m_event_button.GetComponent<BoxCollider>().enabled = true;
			m_fx.SetActive(true);
			m_event_localize.gameObject.SetActive(true);
			if (m_sprite != null)
				m_sprite.gameObject.SetActive(true);
			// When offline the badge stays hidden and no request is sent.
			if (EvbeDorUtilities.IsNetworkNotAvailable())
			{
				m_number.alpha = 0;
				m_number_background.alpha = 0;
			}
			else
			{
			GetEventsListNumber();
			}
		}
	}

	private void ContinueEvent()
	{
		GamePlayer gp = GameUtility.GetGamePlayer();

		// The request carries the event type and mission id stored on the player.
		var form = new Dictionary<string, object>();
		form.Add("event_type", gp.event_type);
		form.Add("event_mission_id", gp.event_mission_id);

		Service.Get<ServerService>().ContinueEvent(form, 0, ContinueEventResponse);
	}

	private void ContinueEventResponse(params object[] param)
	{
		HttpResponse response = param[0] as HttpResponse;
		if (response.IsSuccess())
		{
			// The polling indicator is hidden on both the success and the failure branch.
			Service.Get<PopupService>().HidePolling();
			D.Log("Get Continue Start success");
			string jsonResponse = response.GetDecodedResponse();
			D.Log("GetEventList Json is " + jsonResponse);

			MEventStartData eventStartData = JsonReader.Deserialize<MEventStartData>(jsonResponse);

			QuestStatus.isEvent = true;
			QuestStatus.m_event_startdata = eventStartData;

			GameUtility.GetGamePlayer().GetBattleForEvent(eventStartData);
			Service.Get<PopupService>().ShowBattleSelect();
		}
		else
		{
			Service.Get<PopupService>().HidePolling();
			// If HandleErrorMessage returns true, the handler ends without the popup below.
			if(GameUtility.HandleErrorMessage(response.Status))
				return;
			Service.Get<PopupService>().ShowErrorPopup(
				Text.Get("EVENT_CONTINUE_FAIL_TITLE"),
				Text.Get("EVENT_CONTINUE_FAIL_MSG"),
				ErrorType.OtherErrors,
				Text.Get("BUTTON_OK"),
				((object[] action) =>
				{
					// OK closes the popup. It then shows the offline error if the network is gone,
					// or reopens the special events list otherwise.
					Service.Get<PopupService>().CloseTopestPopup(false);
					if(EvbeDorUtilities.IsNetworkNotAvailable())
					{
						OnNetworkError();
					}else{
						Service.Get<PopupService>().ShowSpecialEvents();
					}
				})
				, true);
		}
	}
    
	private void OnNetworkError()
	{
        Service.Get<PopupService>().ShowErrorPopup(
		Text.Get("EVENT_OFFLINE_TITLE"), 
		Text.Get("EVENT_OFFLINE_MSG"), 
		ErrorType.OtherErrors,
		Text.Get("BUTTON_OK")
		);		
	}
    
	private void OnVortexClicked()
	{
		// The missing-content check runs only when the tutorial is complete and the network is up.
		// Otherwise the click goes straight to the offline-or-open branch below.
		if (Service.Get<TutorialService>().TutorialComplete && !EvbeDorUtilities.IsNetworkNotAvailable())
		{
			var resourceService = Service.Get<ResourceService>();
			var resources = resourceService.GetFullPackage();
			var missings = resourceService.GetMissingResources(resources);

			if (missings.Count > 0)
			{
				AnalyticsManager.trackDLCPopup();
				// Download switches to the start scene and Later only closes the popup. Either
				// way, this click does not open the events list.
				Service.Get<PopupService>().ShowGeneralPopup2(
				Text.Get("DLC_TITLE"),
				Text.Get("DLC_MESSAGE"),
				ErrorType.OtherErrors,
				Text.Get("DLC_BUTTON"),
				((object[] action) =>
				{
					AnalyticsManager.trackDLCConfirmDownload();
					Service.Get<SceneService>().EnterStartScene();
				})
				, "Later",
				((object[] action) =>
				{
					AnalyticsManager.trackDLCCancelDownload();
					Service.Get<PopupService>().CloseTopestPopup(false);
				}),
				false);
				return;
			}
		}

		if (EvbeDorUtilities.IsNetworkNotAvailable())
		{
			OnNetworkError();
		}
		else
		{
			EventsButtonPressed.InvokeEvent();
			Service.Get<PopupService>().ShowSpecialEvents();
		}
	}

	private void GetEventsListNumber()
	{
		// The reply is handled by GetEventsNumberResponse.
		Service.Get<ServerService>().GetEventData(0, GetEventsNumberResponse,false);
	}

	private void GetEventsNumberResponse(params object[] param)
	{
		HttpResponse response = param[0] as HttpResponse;
		if (response.IsSuccess())
		{
			D.Log("Get events success");
			string jsonResponse = response.GetDecodedResponse();
			D.Log("GetEventList Json is " + jsonResponse);
			MEventMainData eventMainData = JsonReader.Deserialize<MEventMainData>(jsonResponse);

			if (eventMainData.event_list != null && eventMainData.event_list.Count > 0)
			{
				// Counts events where the player's location equals the first location id: with
				// locations 101 and 102, a current location of 101 counts and 102 does not. If
				// LocationIds is empty, location stays 0 and the event counts
				// only when the current location is 0.
				int show_number = 0;
				foreach (var data in eventMainData.event_list)
				{
					uint location = 0;
					if (data.LocationIds != null && data.LocationIds.Count > 0)
					{
						location = data.LocationIds[0].LocationId;
					}
					if (data.PlayerCurrentLocation == location)
					{
						show_number++;
					}
				}
				ShowNumber(show_number, true);
				// Banners are requested for every listed event, even when the count is zero.
				foreach (var data in eventMainData.event_list)
				{
					// The banner key is built from the ID and the type, so event ID 4 of type 2
					// gives events_4_2.
					string name = string.Format("events_{0}_{1}", data.ID, data.EventType);
					D.Log(name);
					Service.Get<BannerAssetService>().DownloadBanner(name, "events", data.BannerImageName);
				}
				return;
			}
		}
		// A failed request or an empty list hides the badge.
		ShowNumber(0);
	}

	private void ShowNumber(int number, bool bShow = false)
	{
		// The badge shows only when both requested and positive; a count of 0 hides it even if
		// bShow is true.
		if (bShow && number > 0)
		{
			m_number.alpha = 1;
			m_number_background.alpha = 1;
			m_number.text = number.ToString();
		}
		else
		{
			m_number.alpha = 0;
			m_number_background.alpha = 0;
		}
	}

	private void OnEventClicked(GameObject objClicked)
	{
		EventNode handler = objClicked.GetComponent<EventNode>();
		// Objects without an EventNode are ignored.
		if (handler != null)
		{
			Service.Get<PopupService>().ShowSpecialEventsLevel(handler.GetData());
		}
	}
}
