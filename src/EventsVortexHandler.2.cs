/*
 * Drives the events entry button. Awake moves it down by half the extra screen height, registers
 * it with the tutorial service and calls InitVortex. Until the tutorial is complete, the button,
 * badge and effect are hidden and the collider is off. Afterwards the badge counts events with no
 * progress, and banners for the listed events are requested. A click shows a download prompt when
 * resources are missing, an offline popup when there is no network, or else the events list.
 * ContinueEvent resumes the player's saved event mission and opens battle select from the returned
 * start data.
 */
using UnityEngine;
using System.Collections.Generic;
using EvbeDor;
using JsonFx.Json;

public class EventsVortexHandler : MonoBehaviour
{
	[SerializeField]
	private UILabel m_number;
	
	[SerializeField]
	private UISprite m_number_background;
	
	[SerializeField]
	private UISprite m_event_button;
	
	[SerializeField]
	private GameObject m_fx;
	
	private void Awake()
	{
		transform.localPosition += new Vector3(0.0f, -(EvbeDorUtilities.RootScreenHeight() - EvbeDorUtilities.designedHeight) * 0.5f, 0.0f);
		Service.Get<TutorialService>().SetVortexDelegate(this);
		InitVortex();
	}
	
	public void InitVortex()
	{
		if (Service.Get<TutorialService>().TutorialComplete == false)
		{
			m_number.alpha = 0.0f;
			m_number_background.alpha = 0.0f;
			m_event_button.alpha = 0.0f;
			m_event_button.GetComponent<BoxCollider>().enabled = false;
			m_fx.SetActive(false);
			return;
		}
		m_event_button.alpha = 1.0f;
		m_event_button.GetComponent<BoxCollider>().enabled = true;
		m_fx.SetActive(true);
		
		// Offline, the button stays usable, but the badge is hidden and no request is sent.
		if (EvbeDorUtilities.IsNetworkNotAvailable() == true)
		{
			m_number.alpha = 0.0f;
			m_number_background.alpha = 0.0f;
		}
		else
		{
			GetEventsListNumber();
		}
	}
	
	private void ContinueEvent()
	{
		GamePlayer player = GameUtility.GetGamePlayer();
		Dictionary<string, object> dic = new Dictionary<string, object>();
		dic.Add("event_type", player.event_type);
		dic.Add("event_mission_id", player.event_mission_id);
		Service.Get<ServerService>().ContinueEvent(dic,0, new GalnovoAction(ContinueEventResponse));
	}
	
	private void ContinueEventResponse(params object[] param)
	{
		HttpResponse response = param[0] as HttpResponse;
		if (response.IsSuccess())
		{
			Service.Get<PopupService>().HidePolling();
			D.Log("Get Continue Start success");
			string json_response = response.GetDecodedResponse();
		    D.Log("GetEventList Json is " + json_response);

		    // The start data is kept in QuestStatus and turned into the player's battle before
		    // battle select opens.
		    MEventStartData raw_start_data = JsonReader.Deserialize<MEventStartData>(json_response);
			QuestStatus.isEvent = true;
			QuestStatus.m_event_startdata = raw_start_data;
			GameUtility.GetGamePlayer().GetBattleForEvent(raw_start_data);
			Service.Get<PopupService>().ShowBattleSelect(); 
		}
		else
		{
			Service.Get<PopupService>().HidePolling();
			if (GameUtility.HandleErrorMessage(response.Status)) { return; }
			Service.Get<PopupService>().ShowErrorPopup(
				Text.Get("EVENT_CONTINUE_FAIL_TITLE", TextSubjectVerbAgreement.SINGULAR),
				Text.Get("EVENT_CONTINUE_FAIL_MSG", TextSubjectVerbAgreement.SINGULAR),
				ErrorType.OtherErrors,
				Text.Get("BUTTON_OK", TextSubjectVerbAgreement.SINGULAR),
				(object[] action) =>
				{
					// Pressing OK re-checks the network and sends the player either to the offline
					// popup or back to the events list.
					Service.Get<PopupService>().CloseTopestPopup();
					if (EvbeDorUtilities.IsNetworkNotAvailable() == true)
					{
						OnNetworkError();
					}
					else
					{
						Service.Get<PopupService>().ShowSpecialEvents();
					}
				},
				true,
				false);
		}
	}
	
	private void OnNetworkError()
	{
		Service.Get<PopupService>().ShowErrorPopup(
				Text.Get("EVENT_OFFLINE_TITLE", TextSubjectVerbAgreement.SINGULAR),
				Text.Get("EVENT_OFFLINE_MSG", TextSubjectVerbAgreement.SINGULAR),
				ErrorType.OtherErrors,
				Text.Get("BUTTON_OK", TextSubjectVerbAgreement.SINGULAR),
				null,
				false,
				false);
	}
	
	private void OnVortexClicked()
	{
		// The missing-resource check runs only after the tutorial and only with network; otherwise
		// control falls through to the network branch below.
		if (Service.Get<TutorialService>().TutorialComplete == true && EvbeDorUtilities.IsNetworkNotAvailable() == false)
		{
			ResourceService service = Service.Get<ResourceService>();
			List<MBaseObject> resources = service.GetFullPackage();
			List<Dictionary<string, object>> missing = service.GetMissingResources(resources);
			if (missing.Count > 0)
			{
				AnalyticsManager.trackDLCPopup();
				// Confirming enters the start scene, and "Later" only closes the prompt; neither
				// choice opens the events list.
				Service.Get<PopupService>().ShowGeneralPopup2(
					Text.Get("DLC_TITLE", TextSubjectVerbAgreement.SINGULAR),
					Text.Get("DLC_MESSAGE", TextSubjectVerbAgreement.SINGULAR),
					ErrorType.OtherErrors,
					Text.Get("DLC_BUTTON", TextSubjectVerbAgreement.SINGULAR),
					(object[] action) => 
					{
						AnalyticsManager.trackDLCConfirmDownload();
						Service.Get<SceneService>().EnterStartScene();
						return; 
					}, 
					"Later", 
					(object[] action) =>
					{
						AnalyticsManager.trackDLCCancelDownload();
						Service.Get<PopupService>().CloseTopestPopup();
						return;
					});
				return;
			}
		}
		
		if (EvbeDorUtilities.IsNetworkNotAvailable() == true)
		{
			OnNetworkError();
		}
		else
		{
			Service.Get<PopupService>().ShowSpecialEvents();
		}
	}
	
	private void GetEventsListNumber()
	{
		Service.Get<ServerService>().GetEventData(0, new GalnovoAction(GetEventsNumberResponse));
	}
	
	private void GetEventsNumberResponse(params object[] param)
	{
		HttpResponse response = param[0] as HttpResponse;
		if (response.IsSuccess())
		{
			D.Log("Get events success");
			string json_response = response.GetDecodedResponse();
		    D.Log("GetEventList Json is " + json_response);

		    MEventMainData raw_event_list = JsonReader.Deserialize<MEventMainData>(json_response);
			if (raw_event_list.event_list != null && raw_event_list.event_list.Count > 0)
			{
				int count = 0;
				foreach (MEventData data in raw_event_list.event_list)
				{
					// Events with PlayerCurrentLocation 0 count as not started, so three events
					// with two at 0 show a badge of 2.
					if (data.PlayerCurrentLocation == 0)
					{
						count++;
					}
				}
				ShowNumber(count, true);
				
				string bannerUrlCommon = EvbeDorUtilities.getConfigData().dlc_base_url+"/";
				foreach(MEventData data in raw_event_list.event_list)
				{
					// Uses the same group key format as EventNode, so the nodes later find the
					// banner under events_ID_type.
					string bannerGroup = string.Format("events_{0}_{1}", data.ID, data.EventType);
					D.Log(bannerGroup);
					Service.Get<BannerAssetService>().DownloadBanner(bannerGroup, "events", data.BannerImageName);
				}
				
				return;
			}
		}
		// A failed response, a null list and an empty list all end here and hide the badge.
		ShowNumber(0);
	}
	
	private void ShowNumber(int number, bool bShow = false)
	{
		// The badge shows only when bShow is set and the number is positive, so a count of 0 hides
		// it too.
		if (bShow && number > 0)
		{
			m_number.text = number.ToString();
			m_number.alpha = 1.0f;
			m_number_background.alpha = 1.0f;
		}
		else
		{
			m_number.alpha = 0.0f;
			m_number_background.alpha = 0.0f;
		}
	}
	
	private void OnEventClicked( GameObject objClicked )
	{
		// Clicked objects without an EventNode are ignored.
		EventNode evNode = objClicked.GetComponent<EventNode>();
		if( evNode != null )
		{
			Service.Get<PopupService>().ShowSpecialEventsLevel(evNode.GetData());
		}
    }
}
