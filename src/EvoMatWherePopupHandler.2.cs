using JsonFx.Json;
using System;
using System.Collections.Generic;
using EvbeDor;
using UnityEngine;
using UnityExtensions;

/// <summary>
/// Explains where an evolution material drops: a quest stage in the quest zone and a daily event
/// stage, each with a banner and a tap target.
/// </summary>
public class EvoMatWherePopupHandler : MonoBehaviour
{
    #region Readonly & Static Variables
    //스트링 고대로 비교해야 해서 이렇게 만들었는데 답이 없음ㅋㅋ
    private readonly string UNIT_STRING = "Unit Chance";
    /// <summary>
    /// Stages with this parent zone count as missions; all other stages are searched as events.
    /// </summary>
    private readonly uint QUEST_ID      = 2400;

    /// <summary>
    /// This material is handled as dropping in every event, so it gets the all-events banner and
    /// hidden name and type labels.
    /// </summary>
    private readonly uint EVOMAT_ID_PRISM = 21;

    //배너 텍스쳐 이름
    private readonly string BANNER_DEFAULT = "banner_default";
    private readonly string BANNER_ALLEVENTS = "events_allDaily";

    /// <summary>
    /// Static, so the last assigned handler is shared by every instance and receives the found
    /// mission stage.
    /// </summary>
    public static GalnovoAction m_onMissionAction;
    #endregion

    #region Member Variables
    //SpecialEventsHandler 에서 미리 준비한 버튼 2개
    [SerializeField]
    GameObject m_eventButton;
    [SerializeField]
    GameObject m_missionButton;

    //진화재료 정보
    [SerializeField]
    GameObject m_evoMaterial;

    //타이틀 텍스트
    [SerializeField]
    UILabel m_labelTitle;
    [SerializeField]
    UILabel m_labelMissionTitle;        //WHERE 레이블 아래의 SpecialEventsHandler 에서 썼던 StoryMode, 그 밑의 스테이지 이름
    [SerializeField]
    UILabel m_labelStoryMode;           //WHERE 레이블 아래, STORY MODE 텍스트
    [SerializeField]
    UILabel m_labelWhere;               //WHERE 레이블

    [SerializeField]
    UILabel m_labelTime;                //이벤트가 열리는 날과 시간대
    //클릭해라 하는 알림 텍스트
    [SerializeField]
    UILabel m_labelTapEvent;
    [SerializeField]
    UILabel m_labelTapMission;

    //하단의 IN EVENT 를 교체하기 위한 텍스처모음
    [SerializeField]
    UITexture m_EventTexture;

    //다른 창 구조 그대로 가져옴
    [SerializeField]
    GameObject m_container;
    [SerializeField]
    GameObject m_panel;

    //액션 및 각종 DATA
    private GalnovoAction m_onEventClick = null;
    private GalnovoAction m_onMissionClick = null;
    private GalnovoAction m_onPopupClose = null;
    private uint m_evoMaterialID;

    //이 진화재료를 주는 메인 퀘스트 DATA (메인 + 서브!)
    private MLevelStats m_missionNode = null;

    //이 진화재료를 주는 이벤트 DATA
    private MLevelStats m_eventNode = null;
    #endregion

    #region Android Back Methods
    void OnEnable()
    {
        ADUtilServiceManager.onAndroidBackClicked += OnAndroidBack;
    }

    void OnDisable()
    {
        ADUtilServiceManager.onAndroidBackClicked -= OnAndroidBack;
    }

    #endregion

    #region Main Methods
    //popupservice 로 이 핸들러를 참조해서 init 을 해준다.
    public void Init(MEvolutionMaterial data, GalnovoAction onEventClick, GalnovoAction onMissionClick, GalnovoAction onPopupCloseAction, bool autoClose)
    {
        if (m_evoMaterial != null)
        {
            m_evoMaterial.GetComponent<UnitEvolveMaterial>().SetMaterialData(data);
        }

        if (data != null) {

            m_evoMaterialID = data.ID;

            //특정 진화재료 명칭 + 보유 개수
            EvolutionItem ei = GameUtility.GetGamePlayer().GetEvolutionItemFromInventory(data.ID);
            if (ei != null)
            {
                m_labelTitle.SetLocalizedText(string.Format(Text.Get("EVO_MAT_POPUP_TITLE"), Text.Get(data.MaterialName), ei.amount), true);
            }
            else
            {
                m_labelTitle.SetLocalizedText(string.Format(Text.Get("EVO_MAT_POPUP_TITLE"), Text.Get(data.MaterialName), 0), true);
            }
        }

        m_onEventClick = onEventClick;
        m_onMissionClick = onMissionClick;
        m_onPopupClose = onPopupCloseAction;
        
        //이벤트 버튼부터 닫아놓음
        m_eventButton.SetActive(false);                                                            
        m_labelTime.gameObject.SetActive(false);

        //퀘스트 정보,배너 정보를 가져온다
        GetMissionLoot();
        GetEventLoot();

        //배너 정보를 로드한다(퀘스트,이벤트 순서로 가져옴)
        DisplayMissionBanner();
        DisplayEventBanner();
    }
    
    void DisplayMissionBanner()
    {
        if (m_missionNode == null)
        {
            Service.Get<BannerAssetService>().SetBannerTextureLocally(m_EventTexture, BANNER_DEFAULT);
            return;
        }

        //스토리모드, 스테이지 이름 표시
        m_labelStoryMode.SetLocalizedText("EVO_MAT_POPUP_MISSIONTITLE", true);
        var stageKey = "EVO_MISSION_" + m_evoMaterialID;
        m_labelMissionTitle.SetLocalizedText(Text.Get(stageKey), true);

        //CheckLevelCompleted 와 IsReachedQuest 모두 false 라는 건 잠겨 있다는 것
        var qs = Service.Get<QuestService>();
        // The mission button is enabled when the stage is completed or reached, and disabled
        // otherwise.
        if (qs.CheckLevelCompleted(m_missionNode.ID) || qs.IsReachedQuest(m_missionNode.ID))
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
    /// Maps an event colour ID to a text key suffix; unknown IDs fall back to RED.
    /// </summary>
    string GetEventColor(string id)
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

            default:
                return "RED";
        }
    }

    void DisplayEventBanner()
    {
        if (m_eventNode == null)
        {
            Service.Get<BannerAssetService>().SetBannerTextureLocally(m_EventTexture, BANNER_DEFAULT);
            return;
        }

        //WHERE 텍스트 변경section
        m_labelWhere.SetLocalizedText("EVO_MAT_POPUP_WHERE", true);

        //event stage description field reading
        var data = m_eventNode._desc.Split('_');

        //prism 은 모든 이벤트에서 드랍하므로 예외처리
        if (m_evoMaterialID == EVOMAT_ID_PRISM)
        {
            m_eventButton.GetComponent<EventNode>().EventName.text = Text.Get("EVENT_TITLE_DAILY_" + GetEventColor(m_evoMaterialID.ToString()));
            m_eventButton.GetComponent<EventNode>().EventType.text = Text.Get("EVENT_TYPE_21");

            //특별 이벤트에 대한 칸은 비우기로 함
            m_eventButton.GetComponent<EventNode>().EventName.gameObject.SetActive(false);
            m_eventButton.GetComponent<EventNode>().EventType.gameObject.SetActive(false);
        }
        else
        {
            m_eventButton.GetComponent<EventNode>().EventName.text = Text.Get("EVENT_TITLE_DAILY_" + GetEventColor(data[2]));

            m_eventButton.GetComponent<EventNode>().EventType.text = Text.Get("EVENT_TYPE_" + data[1]);
        }



        //banner texture loading
        if (m_evoMaterialID == EVOMAT_ID_PRISM)
        {
            Service.Get<BannerAssetService>().SetBannerTextureLocally(m_EventTexture, BANNER_ALLEVENTS, true);
        }
        else
        {
            // Example: description parts with colour 2 and type 3 give "events_2_3".
            var banner_name = "events_" + data[2] + "_" + data[1];
            EvbeDor.Service.Get<BannerAssetService>().SetBannerTextureLocally(m_EventTexture, banner_name);
        }


        //loading complete

        m_eventButton.SetActive(true);

        // The event time and hint text are shown only when an event stage was found.
        string timeKey = "EVO_EVENTTIME_" + m_evoMaterialID;
        m_labelTime.text = Text.Get(timeKey);
        m_labelTime.gameObject.SetActive(true);

        m_labelTapEvent.text = Text.Get("EVO_MAT_POPUP_TAPEVENT");
    }
    #endregion

    #region Button Actions
    /// <summary>
    /// Closes first, then stops with an offline popup when there is no network, before any request.
    /// </summary>
    void OnEventClicked()
    {
        Service.Get<PopupService>().CloseTopestPopup(false);

        if (EvbeDorUtilities.IsNetworkNotAvailable())
        {
            OnNetworkError();
            return;
        }

        GetEventsList();

        if (m_onEventClick != null)
            m_onEventClick();
    }

    void OnMissionClicked()
    {
        // The mission screen is shown even when no stage was found; the callbacks run only with a
        // stage.
        Service.Get<PopupService>().CloseTopestPopup(false);
        Service.Get<HUDService>().BackToQuest();
        ShowMissionScreen();

        if (m_missionNode == null)
            return;

        if (m_onMissionClick != null)
            m_onMissionClick();

        if (m_onMissionAction != null)
            m_onMissionAction(m_missionNode);
    }

    void OnAndroidBack()
    {
        OnCancelButtonClicked();
    }

    void OnCancelButtonClicked()
    {
        Service.Get<PopupService>().CloseTopestPopup(false);

        if (m_onPopupClose != null)
        {
            m_onPopupClose();
        }
    }
    #endregion
    
    #region Event / Mission Methods

    //이곳은 메인퀘스트와 서브퀘스트에서 진화재료를 주는 특정 스테이지를 트래킹하는 곳이다
    void GetMissionLoot()
    {
        //list of main quest & sub quest stages
        List<MLevelStats> nodes = Service.Get<QuestService>().GetAllLevels();
        // Sorting by node ID makes the first matching stage the one with the lowest node ID.
        nodes.Sort(new SortLevelsByNodeID());

        //stage loop
        foreach (MLevelStats node in nodes)
        {
            if (node.ParentZoneId != QUEST_ID) continue;    //skip stages outside of the quest zone

            List<MMasterLoot> ML = node.GetLootItems();
            if (ML == null) continue;

            //stage - item list loop
            foreach (MMasterLoot item in ML)
            {
                //read until the evomat that the player wants to know is detected
                if (m_evoMaterialID == item.EvolveMaterialId)
                {
                    m_missionNode = node;
                    return;
                }
            }
        }
    }

    //이곳은 하루짜리 이벤트에서 진화재료를 주는 특정 스테이지를 트래킹하는 곳이다
    void GetEventLoot()
    {
        // Dictionary order decides which event stage wins when several drop the material, so the
        // choice is not guaranteed stable.
        MetaTable<MLevelStats> _levelAllStats = GameUtility.GetMetaManager().GetMetaTable("level_stats") as MetaTable<MLevelStats>;
        Dictionary<string, MLevelStats> _levelStats = _levelAllStats.data;

        //list of event quest stages
        foreach (KeyValuePair<string, MLevelStats> pair in _levelStats)
        {
            //pair.value 는 해당 stage data
            MLevelStats node = pair.Value;

            //진화재료 찾기 방해하는 것들 예외처리
            if (node.ParentZoneId == QUEST_ID) continue;    //skip stages in the quest zone

            List<MMasterLoot> ML = node.GetLootItems();
            if (ML == null) continue;

            //stage - item list loop
            foreach (MMasterLoot item in ML)
            {
                //read until the evomat that the player wants to know is detected
                if (m_evoMaterialID == item.EvolveMaterialId && node.Description != null)
                {
                    m_eventNode = node;
                    return;
                }
            }
        }
    }

    //이벤트 혹은 퀘스트에서 이 진화재료가 나오는 스테이지를 안내해준다
    void ShowMissionScreen()
    {
        Service.Get<PopupService>().CloseAllPopups();
        Service.Get<HUDService>().BackToQuest();
    }

    void GetEventsList()
    {
        Service.Get<PopupService>().ShowPolling(string.Empty);
        Service.Get<ServerService>().GetEventData(0,
            GetEventsDataResponse,
            false
        );
    }

    /// <summary>
    /// Polling is hidden before the result is read, on success and failure alike.
    /// </summary>
    void GetEventsDataResponse(params object[] param)
    {
        Service.Get<PopupService>().HidePolling();

        HttpResponse response = param[0] as HttpResponse;
        if (response.IsSuccess())
        {
            string data = response.GetDecodedResponse();
            MEventMainData currentEventData = JsonReader.Deserialize<MEventMainData>(data);

            //현재 서버시간을 얻어온다
            GameUtility.GetGamePlayer().server_time = currentEventData.server_time;


            if (GotEventReward(currentEventData) == false)
            {
                Service.Get<PopupService>().ShowErrorPopup(Text.Get("EVO_MAT_POPUP_EVENTERROR"), Text.Get("EVO_MAT_POPUP_EVENTERROR_MESSAGE"), ErrorType.OtherErrors, Text.Get("BUTTON_OK"));
                return;
            }

            ShowEventScreen();
        }
        else
        {
            Service.Get<PopupService>().CloseTopestPopup(false);
            if (GameUtility.HandleErrorMessage(response.Status))
                return;

            Service.Get<PopupService>().ShowGeneralPopup(Text.Get("QUEST_EVENT_ERROR_TITLE"), Text.Get("QUEST_EVENT_ERROR_MESSAGE"), ErrorType.OtherErrors, Text.Get("BUTTON_OK"));
        }
    }

    //해당 이벤트 스테이지를 가지고 있는 사용자인지 확인
    bool GotEventReward(MEventMainData data)
    {
        //이벤트가 진행중이지 않다면, 오류
        if (data == null)
            return false;

        //event list rotation
        for (int j = 0; j < data.event_list.Count; j++)
        {
            //이벤트 하루동안 돌리는 stage rotation
            for (int locationIter = 0; locationIter < data.event_list[j].LocationIds.Count; locationIter++)
            {
                // The stage lookup result is used without a null check.
                var evStage = Service.Get<QuestService>().GetLevelById(data.event_list[j].LocationIds[locationIter].LocationId);

                List<MMasterLoot> ML = evStage.GetLootItems();
                if (ML == null) continue;

                foreach (MMasterLoot item in ML)
                {
                    //이벤트 트래킹에 방해되는 것들은 걸러낸다
                    if ((item.EvolveMaterialId == 0 && !item.Name.Equals(UNIT_STRING)) ||
                        //서버상에서만 열려 있고 클라상에서 스위치 플래그가 아직 닫힌 스테이지일 경우, 오류
                        data.event_list[j].LocationIds[locationIter].LocationId > data.event_list[j].PlayerCurrentLocation) continue;

                    if (item.EvolveMaterialId == m_evoMaterialID)
                    {
                        //유저가 해당 이벤트 스테이지의 data를 가지고 있다고 확인되엇으므로 이벤트로 이동
                        Service.Get<HUDService>().BackToQuest();
                        return true;
                    }
                }
            }
        }

        return false;
    }

    bool CheckEventAvailable()
    {
        GetEventsList();
        return true;
    }

    void ShowEventScreen()
    {
        //새로 추가되었음. 기존에 있었던 게임 내 이벤트와의 충돌 및 충돌에 따른 업데이트 강제 실행을 막기 위한 수단이다.
        //너무 중요해서 마구 건드리지 말것 !!!
        if (Service.Get<TutorialService>().TutorialComplete && !EvbeDorUtilities.IsNetworkNotAvailable())
        {
            ResourceService _resourceService = Service.Get<ResourceService>();
            List<MBaseObject> missingPackage = _resourceService.GetFullPackage();
            List<Dictionary<string, object>> missingResources = _resourceService.GetMissingResources(missingPackage);
            if (missingResources.Count > 0)
            {
                AnalyticsManager.trackDLCPopup();
                Service.Get<PopupService>().ShowGeneralPopup2(
                    Text.Get("DLC_TITLE", TextSubjectVerbAgreement.SINGULAR),
                    Text.Get("DLC_MESSAGE", TextSubjectVerbAgreement.SINGULAR), ErrorType.OtherErrors, Text.Get("DLC_BUTTON"),
                    delegate(object[] action)
                    {
                        AnalyticsManager.trackDLCConfirmDownload();
                        Service.Get<SceneService>().EnterStartScene();
                    }, "Later", delegate(object[] action)
                    {
                        AnalyticsManager.trackDLCCancelDownload();
                        Service.Get<PopupService>().CloseTopestPopup(false);
                    });
                return;
            }
        }

        // Checked again because the earlier check is skipped when the tutorial is incomplete.
        if (EvbeDorUtilities.IsNetworkNotAvailable())
        {
            OnNetworkError();
            return;
        }

        Service.Get<PopupService>().ShowSpecialEvents();
    }
    #endregion

    #region Error Handling
    void OnNetworkError()
    {
        Service.Get<PopupService>().ShowErrorPopup(Text.Get("EVENT_OFFLINE_TITLE"), Text.Get("EVENT_OFFLINE_MSG"), ErrorType.OtherErrors, Text.Get("BUTTON_OK"));
    }
    #endregion
}
