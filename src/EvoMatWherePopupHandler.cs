/*
 * Builds a popup that shows where an evolution material drops, either in a story mission or in a
 * daily event. Init records the material ID and the callbacks. It then runs the two loot lookups,
 * which fill m_missionNode and m_eventNode, and only after that the two Display methods, which
 * read those fields to fill in labels, banners and button states. Tapping the event button asks
 * the server for live event data. GotEventReward then checks that the material is really
 * obtainable before the event screen opens, or a download prompt or an error appears. The Android
 * back button closes the popup only while it is enabled.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using UnityExtensions;

public class EvoMatWherePopupHandler : MonoBehaviour
{	
	[SerializeField] GameObject m_eventButton;
	[SerializeField] GameObject m_missionButton;
	[SerializeField] GameObject m_evoMaterial;
	[SerializeField] UILabel m_labelTitle;
	[SerializeField] UILabel m_labelMissionTitle;
	[SerializeField] UILabel m_labelStoryMode;
	[SerializeField] UILabel m_labelWhere;
	[SerializeField] UILabel m_labelTime;
	[SerializeField] UILabel m_labelTapEvent;
	[SerializeField] UILabel m_labelTapMission;
	[SerializeField] UITexture m_EventTexture;
	[SerializeField] GameObject m_container;
	[SerializeField] GameObject m_panel;
	private readonly string UNIT_STRING = "Unit Chance";
	private readonly uint QUEST_ID = 2400;
	private readonly uint EVOMAT_ID_PRISM = 21;
	private readonly string BANNER_DEFAULT = "banner_default";
	private readonly string BANNER_ALLEVENTS = "events_allDaily";
	
	public static GalnovoAction m_onMissionAction;
	private GalnovoAction m_onEventClick;
	private GalnovoAction m_onMissionClick;
	private GalnovoAction m_onPopupClose;
	/// <summary>
	/// Set from the material passed to Init and matched against loot EvolveMaterialId by every
	/// lookup. If Init gets null data it keeps whatever value it already held.
	/// </summary>
	private uint m_evoMaterialID;
	private MLevelStats m_missionNode;
	private MLevelStats m_eventNode;
	
	/// <summary>
	/// Subscribing here and unsubscribing in OnDisable keeps a hidden popup from reacting to the
	/// back button, and stops handlers piling up across repeated enables.
	/// </summary>
	void OnEnable()
	{
		ADUtilServiceManager.onAndroidBackClicked += OnAndroidBack;
	}

	void OnDisable()
	{
		ADUtilServiceManager.onAndroidBackClicked -= OnAndroidBack;
	}
	
	public void Init(MEvolutionMaterial data, GalnovoAction onEventClick, GalnovoAction onMissionClick, GalnovoAction onPopupCloseAction, bool autoClose)
	{
		if (m_evoMaterial != null)
		{
			m_evoMaterial.GetComponent<UnitEvolveMaterial>().SetMaterialData(data, 0);
		}

		// The title shows the owned amount, or 0 when the inventory has no entry for this
		// material.
		if (data != null) 
		{
			m_evoMaterialID = data.ID;
			EvolutionItem item = GameUtility.GetGamePlayer().GetEvolutionItemFromInventory(data.ID);
			if (item != null)
			{
				m_labelTitle.SetLocalizedText(string.Format(Text.Get("EVO_MAT_POPUP_TITLE"), Text.Get(data.MaterialName), item.amount), true);
			}
			else
			{
				m_labelTitle.SetLocalizedText(string.Format(Text.Get("EVO_MAT_POPUP_TITLE"), Text.Get(data.MaterialName), 0), true);
			}
		}
		
		m_onEventClick = onEventClick;
		m_onMissionClick = onMissionClick;
		m_onPopupClose = onPopupCloseAction;
		
		// The event button and time label start hidden, and only DisplayEventBanner re-enables
		// them, so a material with no event source shows neither.
		m_eventButton.SetActive(false);
		
		m_labelTime.gameObject.SetActive(false);
		
		// The lookups must run before the Display calls, because those read the nodes the lookups
		// set. Both nodes stay null when nothing matches.
		GetMissionLoot();
		GetEventLoot();
		
		DisplayMissionBanner();
		DisplayEventBanner();
	}
	
	private void DisplayMissionBanner()
	{
		if (m_missionNode == null)
		{
			EvbeDor.Service.Get<BannerAssetService>().SetBannerTextureLocally(m_EventTexture, BANNER_DEFAULT, false);
			return;
		}

		m_labelStoryMode.SetLocalizedText("EVO_MAT_POPUP_MISSIONTITLE", true);

		string missionTitleKey = "EVO_MISSION_" + m_evoMaterialID;
		m_labelMissionTitle.SetLocalizedText(Text.Get(missionTitleKey), true);

		QuestService questService = EvbeDor.Service.Get<QuestService>();
		// A mission that is completed or already reached is tappable. Otherwise the label turns
		// red and the collider is disabled, so the tap handler cannot fire.
		if (questService.CheckLevelCompleted(m_missionNode.ID) || questService.IsReachedQuest(m_missionNode.ID))
		{
			m_labelTapMission.SetLocalizedText("EVO_MAT_POPUP_TAPMISSION", true);
			m_labelTapMission.color = Color.white;
			m_missionButton.collider.enabled = true;
		}
		else
		{
			m_labelTapMission.SetLocalizedText("EVO_MAT_POPUP_NOTAPMISSION", true);
			m_labelTapMission.color = Color.red;
			m_missionButton.collider.enabled = false;
		}
	}
	
	/// <summary>
	/// Maps a colour ID string to the suffix used in localisation keys. Any unlisted ID falls back
	/// to RED, so an unknown value never produces a broken key.
	/// </summary>
	private string GetEventColor(string id)
	{
		switch (id)
		{
		    case "1":
		        return "RED";
		    case "2":
				return "GREEN";
		    case "3":
				return "BLUE";
		    case "4":
				return "DARK";
		    case "5":
				return "LIGHT";
		    case "21":
				return "SPECIAL";
		}
		return "RED";
	}
	
	private void DisplayEventBanner()
	{	
		if (m_eventNode == null)
		{
			EvbeDor.Service.Get<BannerAssetService>().SetBannerTextureLocally(m_EventTexture, BANNER_DEFAULT, false);
			return;
		}

		m_labelWhere.SetLocalizedText("EVO_MAT_POPUP_WHERE", true);
		
		// The description is read as underscore-separated parts, where index 1 is the event type
		// and index 2 the colour ID, so at least three parts are required. For example, with parts
		// "x_3_2" the name key becomes EVENT_TITLE_DAILY_GREEN, the type key EVENT_TYPE_3 and the
		// banner "events_2_3".
		string[] strArr = m_eventNode._desc.Split ('_');

		if (m_evoMaterialID == EVOMAT_ID_PRISM) // for prisms, we have to hide event name and type
		{
			// For the prism material the keys are built from its own ID, so GetEventColor receives
			// "21" and returns SPECIAL, but both labels are then hidden anyway.
			m_eventButton.GetComponent<EventNode>().EventName.text = Text.Get("EVENT_TITLE_DAILY_" + GetEventColor(m_evoMaterialID.ToString()));
			m_eventButton.GetComponent<EventNode>().EventType.text = Text.Get("EVENT_TYPE_" + m_evoMaterialID);
			m_eventButton.GetComponent<EventNode>().EventName.gameObject.SetActive(false);
			m_eventButton.GetComponent<EventNode>().EventType.gameObject.SetActive(false);
		}
		else
		{
			m_eventButton.GetComponent<EventNode>().EventName.text = Text.Get("EVENT_TITLE_DAILY_" + GetEventColor(strArr[2]));
			m_eventButton.GetComponent<EventNode>().EventType.text = Text.Get("EVENT_TYPE_" + strArr[1]);
		}
				
		if (m_evoMaterialID == EVOMAT_ID_PRISM)
		{
			EvbeDor.Service.Get<BannerAssetService>().SetBannerTextureLocally(m_EventTexture, BANNER_ALLEVENTS, true);
		}
		else
		{
			string bannerId = "events_" + strArr[2] + "_" + strArr[1];
			EvbeDor.Service.Get<BannerAssetService>().SetBannerTextureLocally(m_EventTexture, bannerId, false);
		}
		
		m_eventButton.SetActive(true);

		string eventTimeStr = "EVO_EVENTTIME_" + m_evoMaterialID;
		m_labelTime.text = Text.Get(eventTimeStr);
		m_labelTime.gameObject.SetActive(true);
		
		m_labelTapEvent.text = Text.Get("EVO_MAT_POPUP_TAPEVENT");
	}
	
	/// <summary>
	/// Closes the popup first, then checks connectivity before any server request, so offline
	/// players get the error popup and no request is made.
	/// </summary>
	private void OnEventClicked()
	{
		EvbeDor.Service.Get<PopupService>().CloseTopestPopup();

		if (EvbeDor.EvbeDorUtilities.IsNetworkNotAvailable())
		{
			OnNetworkError();
			return;
		}

		GetEventsList();

		if (m_onEventClick != null)
		{
			m_onEventClick.InvokeEvent();
		}
	}
	
	private void OnMissionClicked()
	{
		EvbeDor.Service.Get<PopupService>().CloseTopestPopup();
		EvbeDor.Service.Get<HUDService>().BackToQuest();
		// The callbacks below run only when a mission source exists. The static m_onMissionAction
		// receives the matched mission node.
		ShowMissionScreen();
		
		if (m_missionNode == null)
		{
			return;
		}
		
		if (m_onMissionClick != null)
		{
			m_onMissionClick.InvokeEvent();
		}
		
		if (m_onMissionAction != null )
		{
			m_onMissionAction(m_missionNode);
		}
	}

	private void OnAndroidBack()
	{
		OnCancelButtonClicked();
	}
	
	private void OnCancelButtonClicked()
	{
		EvbeDor.Service.Get<PopupService> ().CloseTopestPopup ();
		if( m_onPopupClose != null )
		{
            m_onPopupClose.InvokeEvent();
		}
	}
	
	/// <summary>
	/// Levels are sorted by node ID before scanning, so the first level in zone QUEST_ID whose loot
	/// contains the material is the one kept.
	/// </summary>
	private void GetMissionLoot()
	{
		List<MLevelStats> lkStats = EvbeDor.Service.Get<QuestService>().GetAllLevels();
		lkStats.Sort(new SortLevelsByNodeID());

		foreach (MLevelStats item in lkStats)
		{
		 	if (item.ParentZoneId != QUEST_ID)
			{
				continue;
			}

			List<MMasterLoot> lootItems = item.GetLootItems();
			if (lootItems == null)
			{
				continue;
			}

			foreach (MMasterLoot data in lootItems)
			{
				if (m_evoMaterialID == data.EvolveMaterialId)
				{
					m_missionNode = item;
					return;
				}
			}
		}
	}
	
	/// <summary>
	/// Scans the raw "level_stats" meta table for any level outside the story zone whose loot holds
	/// the material. A match with a null Description is passed over, and the scan keeps looking.
	/// </summary>
	private void GetEventLoot()
	{
		MLevelStats lkStats;
		EvbeDor.MetaTable<MLevelStats> table = (EvbeDor.MetaTable<MLevelStats>)(object)GameUtility.GetMetaManager().GetMetaTable("level_stats");
		Dictionary<string, MLevelStats> data = table.data;
		foreach (KeyValuePair<string, MLevelStats> kvp in data)
		{
			lkStats = kvp.Value;
			
			if (lkStats.ParentZoneId == QUEST_ID)
			{
				continue;
			}
			
			List<MMasterLoot> lootItems = lkStats.GetLootItems();
			
			if (lootItems == null)
			{
				continue;
			}

			foreach (MMasterLoot loot in lootItems)
			{
				if (m_evoMaterialID == loot.EvolveMaterialId)
				{
					if (lkStats.Description != null)
					{
						m_eventNode = lkStats;
						return;
					}
				}
			}
		}
	}
	
	private void ShowMissionScreen()
	{
		EvbeDor.Service.Get<PopupService>().CloseAllPopups();
		EvbeDor.Service.Get<HUDService>().BackToQuest();
	}

	private void GetEventsList()
	{
		EvbeDor.Service.Get<PopupService>().ShowPolling();
		EvbeDor.Service.Get<EvbeDor.ServerService>().GetEventData(0, GetEventsDataResponse, false);
	}

	/// <summary>
	/// The polling overlay is hidden before anything else, so it clears on both success and
	/// failure.
	/// </summary>
	private void GetEventsDataResponse(params object[] param)
	{
		EvbeDor.Service.Get<PopupService>().HidePolling();
		
		EvbeDor.HttpResponse response = param[0] as EvbeDor.HttpResponse;
		if (response.IsSuccess())
		{
			string responseString = response.GetDecodedResponse();
			MEventMainData eventMainData = JsonFx.Json.JsonReader.Deserialize<MEventMainData>(responseString);
			// The player's server time is refreshed from every successful event response, whatever
			// the reward check finds.
			GameUtility.GetGamePlayer().server_time = eventMainData.server_time;

			if (GotEventReward(eventMainData))
			{			
				ShowEventScreen();
			}
			else
			{
				EvbeDor.Service.Get<PopupService>().ShowErrorPopup(Text.Get("EVO_MAT_POPUP_EVENTERROR"), Text.Get("EVO_MAT_POPUP_EVENTERROR_MESSAGE"), ErrorType.OtherErrors, Text.Get("BUTTON_OK"), null, false, false);
			}
		}
		else
		{
			// If HandleErrorMessage reports the status as handled, the generic event error popup
			// is skipped.
			EvbeDor.Service.Get<PopupService>().CloseTopestPopup();

			// ApiError is handled at HandleErrorMessage
			if (GameUtility.HandleErrorMessage(response.Status))
			{
				return;
			}

			EvbeDor.Service.Get<PopupService>().ShowGeneralPopup(
				Text.Get("QUEST_EVENT_ERROR_TITLE"),
				Text.Get("QUEST_EVENT_ERROR_MESSAGE"),
				ErrorType.OtherErrors,
				Text.Get("BUTTON_OK"),
				null,
				string.Empty,
				null,
				true,
				false
			);
		}
	}

	/// <summary>
	/// Returns true at the first live event location whose loot includes this material, sending the
	/// HUD back to quest before it returns. Loot entries with EvolveMaterialId 0 are skipped unless
	/// named UNIT_STRING. Locations beyond the player's progress are skipped too; for example,
	/// LocationId 7 is ignored when PlayerCurrentLocation is 5.
	/// </summary>
	private bool GotEventReward(MEventMainData data)
	{
		if (data == null)
		{
			return false;
		}
		
		for (int i = 0; i < data.event_list.Count; i++)
		{
			for (int j = 0; j < data.event_list[i].LocationIds.Count; j++)
			{
				MLevelStats eventLevel = EvbeDor.Service.Get<QuestService>().GetLevelById(data.event_list[i].LocationIds[j].LocationId);
				List<MMasterLoot> lootItems = eventLevel.GetLootItems();
				if (lootItems == null)
				{
					continue;
				}

				foreach (MMasterLoot item in lootItems)
				{
					if ((item.EvolveMaterialId == 0 && !item.Name.Equals(UNIT_STRING))  ||
					    data.event_list[i].LocationIds[j].LocationId > data.event_list[i].PlayerCurrentLocation)
					{
						continue;
					}
					if (item.EvolveMaterialId == m_evoMaterialID)
					{
						EvbeDor.Service.Get<HUDService>().BackToQuest();
						return true;
					}
				}
			}
		}
		
		return false;
	}
	
	private bool CheckEventAvailable()
	{
		GetEventsList();
		return true;
	}
	
	/// <summary>
	/// After the tutorial, and while online, any missing resources in the full package trigger a
	/// download prompt instead of the events screen. Confirming enters the start scene, and "Later"
	/// just closes the prompt.
	/// </summary>
	private void ShowEventScreen()
	{
		if (EvbeDor.Service.Get<TutorialService>().TutorialComplete && !EvbeDor.EvbeDorUtilities.IsNetworkNotAvailable())
		{
			ResourceService rsvc = EvbeDor.Service.Get<ResourceService>();
			List<EvbeDor.MBaseObject> specialPackage = rsvc.GetFullPackage();
			List<Dictionary<string, object>> specialMissingResources = rsvc.GetMissingResources(specialPackage);
			if (specialMissingResources.Count > 0)
			{
				AnalyticsManager.trackDLCPopup();
				EvbeDor.Service.Get<PopupService>().ShowGeneralPopup2(
					Text.Get("DLC_TITLE"), Text.Get("DLC_MESSAGE"), ErrorType.OtherErrors, Text.Get("DLC_BUTTON"),
					(action) => {
						AnalyticsManager.trackDLCConfirmDownload();
						EvbeDor.Service.Get<SceneService>().EnterStartScene();
					},
					"Later",
					(action) => {
						AnalyticsManager.trackDLCCancelDownload();
						EvbeDor.Service.Get<PopupService>().CloseTopestPopup();
					},
					false);

				return;
			}
		}
		
		if (EvbeDor.EvbeDorUtilities.IsNetworkNotAvailable())
		{
			OnNetworkError();
			return;
		}

		EvbeDor.Service.Get<PopupService>().ShowSpecialEvents();
	}
	
	private void OnNetworkError()
	{
		EvbeDor.Service.Get<PopupService>().ShowErrorPopup(Text.Get("EVENT_OFFLINE_TITLE"), Text.Get("EVENT_OFFLINE_MSG"), ErrorType.OtherErrors, Text.Get("BUTTON_OK"), null, false, false);
	}
}
