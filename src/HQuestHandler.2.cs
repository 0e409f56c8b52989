/*
 * Runs the scrolling quest map screen. Awake sizes the panel and collider to the screen and
 * positions the parallax layers. It then builds a lookup from level ID to building object, giving
 * each building it finds a quest node, a friend portrait and a line to the previous building. The
 * x position of m_foremostground is the single scroll state: MapMove and NewUnlockNodeTransit
 * animate it, OnSliderChange writes it from the slider, and Update copies it back into the slider
 * every frame. Input colliders start disabled and are enabled by InitCamera, AutoLaunchEvents or
 * the end of a map move, while m_transiting holds them off during an unlock transit.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using EvbeDor;
using UnityExtensions;

public class HQuestHandler : MonoBehaviour
{
    #region SerializeField

    [SerializeField]
    private GameObject m_background;
    [SerializeField]
    private GameObject m_foreground;
    [SerializeField]
    private GameObject m_foremostground;
    [SerializeField]
    private GameObject m_buildinglist;
    [SerializeField]
    private GameObject m_startnode;
    [SerializeField]
    private GameObject m_endnode;
    [SerializeField]
    private GameObject m_mapController;
    [SerializeField]
    private UISlider m_slider;
    [SerializeField]
    private GameObject m_quest_node;
    [SerializeField]
    private GameObject m_friend_node;
    [SerializeField]
    private GameObject m_firstLevel;
    [SerializeField]
    private GameObject m_node_dialog;
    [SerializeField]
    private HQuestMapPathHandler m_follower;
    [SerializeField]
    private GameObject m_vortex;

    #endregion

    #region private member
    /// <summary>
    /// Scroll range in pixels; a slider value v in 0..1 maps to foremost x = -v * m_sliderMax.
    /// </summary>
    float m_sliderMax;
    /// <summary>
    /// Alpha change per second for both fades; at 3.0 a full fade from 0 to 1 takes about a third
    /// of a second.
    /// </summary>
    float m_fadeSpeed = 3.0f;
    /// <summary>
    /// Seconds without a slider change before Update starts fading the slider out.
    /// </summary>
    readonly float m_fadeTime = 1.5f;
    QuestService m_service;
    UIPanel m_panel;
    bool m_isPressed;
    bool m_hack = true;
    /// <summary>
    /// Seconds since the slider last moved; OnSliderChange resets it and Update adds frame time to
    /// it.
    /// </summary>
    float m_triggerSlider;
    /// <summary>
    /// True from the start of a fade-in until a fade-out starts; SliderFadeOut stops early when it
    /// turns true again.
    /// </summary>
    bool m_bIsShowing;
    /// <summary>
    /// Stops Update from starting a new fade-out every frame once one is running; OnSliderChange
    /// clears it.
    /// </summary>
    bool m_bIsFading;
    /// <summary>
    /// Set while SliderFadeIn runs, so a second fade-in cannot start on top of it.
    /// </summary>
    bool m_bIsTransiting;
    /// <summary>
    /// Used in every camera-centre formula as a fixed offset of half this value.
    /// </summary>
    readonly float MAP_WIDTH = 4096;
    /// <summary>
    /// Horizontal extent used by both CheckCamBounds and m_sliderMax, so the slider range matches
    /// the camera clamp.
    /// </summary>
    readonly float MAP_LENGTH = 17708;
    float m_mapWidth;
    /// <summary>
    /// The clicked node sprite, a child of the quest node, which is itself a child of the building;
    /// null when nothing is selected.
    /// </summary>
    GameObject m_selected_node;
    /// <summary>
    /// Name given to each cloned quest node, so InitCamera and NewUnlockNodeTransit can find it
    /// under a building.
    /// </summary>
    readonly string QUEST_NODE_NAME = "qst";
    /// <summary>
    /// Set for the whole unlock transit; while it is set, InputEnabled ignores its calls, so the
    /// nested map moves cannot turn input back on early.
    /// </summary>
    bool m_transiting;
    /// <summary>
    /// Filled through BattleReqCheck's out parameter in OnFlattenNodeDialogClicked and consumed
    /// once by OnIAPListLaunch.
    /// </summary>
    bool m_launchShop;

    #endregion

    /// <summary>
    /// Building ID to building object; filled only by InitBuildingData.
    /// </summary>
    Dictionary<int, GameObject> m_building_nodes;
    /// <summary>
    /// Level ID to building object, filled by InitFlattenedNodes; every camera move and node lookup
    /// goes through it.
    /// </summary>
    Dictionary<uint, GameObject> m_flattened_nodes;

    /// <summary>
    /// Subscribes to static events; OnDisable removes the same handlers so the events do not keep
    /// calling this component after it is disabled.
    /// </summary>
    void OnEnable()
    {
        ShopService.OnIAPListOpen += OnIAPListLaunch;
        BottomHUDButton.QuestButtonPressed += OnQuestSceneShown;
        EvoMatWherePopupHandler.m_onMissionAction += OnMissionBannerClick;
    }

    void OnDisable()
    {
        ShopService.OnIAPListOpen -= OnIAPListLaunch;
        BottomHUDButton.QuestButtonPressed -= OnQuestSceneShown;
        EvoMatWherePopupHandler.m_onMissionAction -= OnMissionBannerClick;
    }
    /// <summary>
    /// param[0] must be an MLevelStats, because the cast in the log line throws otherwise. The
    /// method scans the built nodes for the one whose level data has the same ID, scrolls to it
    /// over about one second and stops at the first match. If no node matches, the map does not
    /// move.
    /// </summary>
    void OnMissionBannerClick(params object[] param)
    {
        D.Log((MLevelStats)param[0]);
        MLevelStats mLevel = param[0] as MLevelStats;
        foreach (KeyValuePair<uint, GameObject> entry in m_flattened_nodes)
        {
            GameObject value = entry.Value;
            HQuestNode HQuestNodeValue = value.GetComponentInChildren<HQuestNode>();
            if (HQuestNodeValue != null)
            {
                MLevelStats mLevelStats = HQuestNodeValue.GetLevelData(); 
                if (mLevelStats != null)
                {
                    if (mLevel.ID == mLevelStats.ID)
                    {
                        float newCentre = 0.0f;
                        
                        // Worked example with a screen width of 1136: a node at x 3000 gives 568 +
                        // (-2048 - 3000) = -4480, which is inside the clamp range and is kept. A
                        // node at x -1800 gives 320, which is clamped to 0.
                        newCentre = CheckCamBounds(((EvbeDorUtilities.RootScreenWidth() / 2) + ((-MAP_WIDTH / 2.0f) - value.gameObject.transform.localPosition.x)));
                        Vector3 toPoint = new Vector3(newCentre, m_foremostground.transform.localPosition.y, m_foremostground.transform.localPosition.z);
                        this.StartTask(MapMove(m_foremostground.transform.localPosition, toPoint, 1));
                        break;
                    }

                }
            }
        }
    }
    /// <summary>
    /// Opens the IAP-only shop only when the last stamina check asked for it, then clears the flag
    /// so that a later shop-list event from elsewhere does not open it again.
    /// </summary>
    void OnIAPListLaunch(params object[] param)
    {
        if (m_launchShop)
        {
            Service.Get<IAPService>().launchLocation = "story_quest";
            Service.Get<PopupService>().ShowShopPopup(ShopState.ShopStateIAPOnly,HUDHandler.HUDTabs.QuestTab);
            m_launchShop = false;
        }
    }

    /// <summary>
    /// The order of steps matters here. RefreshZone runs before any GetZone call, and
    /// InitFlattenedNodes must fill the node lookup before InitCamera reads it. Input colliders
    /// stay disabled until one of the branches below turns them on.
    /// </summary>
    void Awake()
    {
        AnalyticsManager.trackViewCount("LANDING_PAGE");
        m_launchShop = false;

        // MUST TOUCH TO MOVE
        m_slider.collider.enabled = false;
        gameObject.collider.enabled = false;

        m_service = Service.Get<QuestService>();
        m_service.RefreshZone();

        m_panel = gameObject.GetComponent<UIPanel>();
        // Clips the panel to the full root screen size, with the clip centre at the origin.
        m_panel.clipRange = new Vector4(0,0, EvbeDorUtilities.RootScreenWidth(), EvbeDorUtilities.RootScreenHeight());

        m_slider.sliderValue = 0.01f;
        // Moves the slider down by half the extra screen height; for example, a root height of 768
        // with a designed height of 640 moves it by -64.
        m_slider.transform.localPosition += new Vector3(0, -(EvbeDorUtilities.RootScreenHeight() - EvbeDorUtilities.designedHeight) * 0.5f, 0);
        gameObject.GetComponent<BoxCollider>().size = new Vector3(EvbeDorUtilities.RootScreenWidth(), EvbeDorUtilities.RootScreenHeight(), 1.0f);

        InitMapPos();
        InitFlattenedNodes();

        if (m_node_dialog != null)
        {
            m_node_dialog.SetActive(false);
            m_node_dialog.transform.Find("LabelGroup/EnterLabel").GetComponent<UILabel>().SetLocalizedText("QUEST_NODE_ENTER_BTN");
            m_node_dialog.transform.Find("InfoLabel").GetComponent<UILabel>().SetLocalizedText("QUEST_NODE_INFO");
        }

        if (!Service.Get<SoundService>().isMusicPlaying("BGM_TITLE"))
        {
            Service.Get<SoundService>().Play("BGM_TITLE", SoundOpt.MUSIC_1, "", true, 1.0f, 1.0f);
        }

        Service.Get<HUDService>().OpenHUD();
        Service.Get<InboxService>().GetInboxData();
        Service.Get<ShopService>().GetBundleData();

        InitVortex();

        // A welcome tutorial shows starter selection and positions the camera. An event with
        // network access opens the special events and only enables input, without moving the
        // camera. In every other case the camera is positioned and daily login runs.
        TutorialService tutorialService = Service.Get<TutorialService>();
        if(tutorialService.CurrentTutorialStep == TutorialStep.WELCOME)
        {        
            Service.Get<PopupService>().ShowStarterSelection();
            InitCamera();
        }
        else
        {
            if (QuestStatus.isEvent && !EvbeDorUtilities.IsNetworkNotAvailable())
            {
                AutoLaunchEvents();
            }
            else
            {
                InitCamera();

                DailyLogin loginHandler = new DailyLogin();
                loginHandler.InitDailyLogin(this);
            }
        }

        // Reports the latest completed level's NodeId to both the achievement and leaderboard
        // managers each time the screen wakes.
        AchievementManager.levelCompleted(Service.Get<QuestService>().GetLatestCompleteLevel().NodeId);
        LeaderboardManager.levelCompleted(Service.Get<QuestService>().GetLatestCompleteLevel().NodeId);
    }

    void Start()
    {
        TutorialService tutorialService = Service.Get<TutorialService>();
        Service.Get<HUDService>().SetHUDTitle(Text.Get("QUEST_TITLE", TextSubjectVerbAgreement.SINGULAR));

        // The gacha notification state is set only while the gacha tutorial is unfinished;
        // otherwise it is left unchanged.
        if (!tutorialService.HasCompleteGachaTutorial())
        {
            if (tutorialService.CanStartGachaTutorial())
            {
                Service.Get<HUDService>().EnableGachaTutorialNotification(true);
            }
            else
            {
                Service.Get<HUDService>().EnableGachaTutorialNotification(false);
            }
        }

        // OK closes this popup and opens story info and the HUD info trigger; Cancel only closes
        // the popup.
        if (Service.Get<QuestService>().CheckNewMissionLog())
        {
            Service.Get<PopupService>().ShowGeneralPopup(Text.Get("POPUP_NEW_MISSION_LOG_TITLE", TextSubjectVerbAgreement.SINGULAR),
                Text.Get("POPUP_NEW_MISSION_LOG_DESCRIPTION", TextSubjectVerbAgreement.SINGULAR),
                ErrorType.OtherErrors,
                Text.Get("BUTTON_OK", TextSubjectVerbAgreement.SINGULAR),
                (action) =>
                {
                    Service.Get<PopupService>().CloseTopestPopup(false);
                    Service.Get<PopupService>().ShowStoryInfoPopup();
                    Service.Get<HUDService>().TriggerInfo();
                },
                Text.Get("BUTTON_CANCEL", TextSubjectVerbAgreement.SINGULAR),
                (action) =>
                {
                    Service.Get<PopupService>().CloseTopestPopup(false);
                },
                false, false);
        }

        List<MLevelStats> completedLevels = Service.Get<QuestService>().CompletedLevels;
        // The exact comparison with 6 means the rate prompt appears only while exactly six levels
        // are complete, the player has a rateApp value of 0, and the current quest is not an
        // event.
        if (completedLevels != null && completedLevels.Count == 6 && GameUtility.GetGamePlayer().rateApp == 0 && !QuestStatus.isEvent)
        {
            Service.Get<PopupService>().ShowRateAppPopup();
        }

        tutorialService.CheckIndicatorHighLight();
    }

    void AutoLaunchEvents()
    {
        m_slider.collider.enabled = true;
        gameObject.collider.enabled = true;
        Service.Get<PopupService>().ShowSpecialEvents();
    }

    /// <summary>
    /// Passes bJump as true, so returning to the screen recentres on the reached node instead of
    /// replaying the unlock animation.
    /// </summary>
    void OnQuestSceneShown(params object[] objects)
    {
        InitCamera(true);
    }

    /// <summary>
    /// Chooses one of three cases. If the reached quest has no building, the camera goes to the
    /// previous node and a completion popup is shown once. If the reached quest differs from the
    /// previous one and bJump is false, the unlock transit plays from the previous node to the
    /// current one. Otherwise the camera simply moves to the reached node.
    /// </summary>
    void InitCamera(bool bJump = false)
    {
        ParentZone zone = m_service.GetZone();
        // The reached quest is missing from the lookup, for example when it has no matching
        // building, so the camera falls back to the previous reached node.
        if (!m_flattened_nodes.ContainsKey(zone.reached_quest_id))
        {
            // MUST TOUCH TO MOVE
            m_slider.collider.enabled = true;
            gameObject.collider.enabled = true;
            if (m_flattened_nodes.ContainsKey(zone.prev_reached_quest_id))
            {
                GameObject prev_node = m_flattened_nodes[zone.prev_reached_quest_id];
                HQuestNode quest = prev_node.transform.Find(QUEST_NODE_NAME).GetComponent<HQuestNode>();
                if (quest != null)
                {
                    this.StartTask(quest.StarsFadeIn());
                }
                // CAMERA SET UP
                float newCentre = 0.0f;
                newCentre = CheckCamBounds(((EvbeDorUtilities.RootScreenWidth() / 2) + ((-MAP_WIDTH / 2.0f) - prev_node.gameObject.transform.localPosition.x)));
                Vector3 toPoint = new Vector3(newCentre, m_foremostground.transform.localPosition.y, m_foremostground.transform.localPosition.z);
                // SO I CAN LAUNCH POP UP AFTER
                this.StartTask(MapMove(m_foremostground.transform.localPosition, toPoint, 1));

                // The popup shows until its OK handler copies reached_quest_id into
                // end_of_node_seen and marks the player data as changed; after that, the two IDs
                // match and it is skipped.
                if (m_service.GetZone().end_of_node_seen != m_service.GetZone().reached_quest_id)
                {
                    PopupService popupService = Service.Get<PopupService>();
                    string okText = Text.Get("BUTTON_OK", TextSubjectVerbAgreement.SINGULAR);
                    popupService.ShowGeneralPopup(Text.Get("QUEST_COMPLETION_TITLE", TextSubjectVerbAgreement.SINGULAR),
                        Text.Get("QUEST_COMPLETION_MESSAGE", TextSubjectVerbAgreement.SINGULAR),
                        ErrorType.OtherErrors,
                        okText,
                        (action) =>
                        {
                            Service.Get<PopupService>().CloseTopestPopup(false);
                            m_service.GetZone().end_of_node_seen = m_service.GetZone().reached_quest_id;
                            GameUtility.GetGamePlayer().IsDirty = true;
                        },
                        string.Empty, null, false, false);
                }
            }
            return;
        }
        else
        {
            GameObject cur_node = m_flattened_nodes[zone.reached_quest_id];
            // Unity's null comparison is also true for a destroyed object, so this catches a
            // building destroyed after the lookup was built.
            if(cur_node == null)
            {
                // MUST TOUCH TO MOVE
                m_slider.collider.enabled = true;
                gameObject.collider.enabled = true;
                return;
            }
            D.Log(zone.prev_reached_quest_id + " " + zone.reached_quest_id);
            if (zone.reached_quest_id != zone.prev_reached_quest_id && !bJump)
            {
                // this is where the unlock will happen

                // update prev_reached_quest_id
                if(!m_flattened_nodes.ContainsKey(zone.prev_reached_quest_id))
                {
                    // MUST TOUCH TO MOVE
                    m_slider.collider.enabled = true;
                    gameObject.collider.enabled = true;
                    return;
                }
                GameObject prev_node = m_flattened_nodes[zone.prev_reached_quest_id];

                float newCentre = 0.0f;
                newCentre = CheckCamBounds(((EvbeDorUtilities.RootScreenWidth() / 2) + ((-MAP_WIDTH / 2.0f) - prev_node.gameObject.transform.localPosition.x)));
                Vector3 fromPoint = new Vector3(newCentre, m_foremostground.transform.localPosition.y, m_foremostground.transform.localPosition.z);
                newCentre = CheckCamBounds(((EvbeDorUtilities.RootScreenWidth() / 2) + ((-MAP_WIDTH / 2.0f) - cur_node.gameObject.transform.localPosition.x)));
                Vector3 toPoint = new Vector3(newCentre, m_foremostground.transform.localPosition.y, m_foremostground.transform.localPosition.z);
                // The coroutine starts here, and the player's previous-reached quest is updated at
                // once, not when the animation finishes.
                this.StartTask(NewUnlockNodeTransit(fromPoint, toPoint, prev_node, cur_node));

                GameUtility.GetGamePlayer().UpdatePrevReachedQuest(zone);
            }
            else
            {
                // CAMERA SET UP
                float newCentre = 0.0f;
                newCentre = CheckCamBounds(((EvbeDorUtilities.RootScreenWidth() / 2) + ((-MAP_WIDTH / 2.0f) - cur_node.gameObject.transform.localPosition.x)));
                Vector3 toPoint = new Vector3(newCentre, m_foremostground.transform.localPosition.y, m_foremostground.transform.localPosition.z);
                // SO I CAN LAUNCH POP UP AFTER
                this.StartTask(MapMove(m_foremostground.transform.localPosition, toPoint, 1));
            }
        }
    }

    /// <summary>
    /// Clamps the foremost layer's x to the range from -(MAP_LENGTH - screen width) to 0. With a
    /// width of 1136 that range is -16572 to 0, so the map edge never scrolls into view.
    /// </summary>
    float CheckCamBounds(float xPos)
    {
        float newXPos = xPos;
        if (xPos > 0)
        {
            newXPos = 0;
        }
        else if (xPos < (-MAP_LENGTH + EvbeDorUtilities.RootScreenWidth()))
        {
            newXPos = (-MAP_LENGTH + EvbeDorUtilities.RootScreenWidth());
        }
        return newXPos;
    }

    /// <summary>
    /// Builds placeholder level nodes by cloning m_firstLevel along the UnlockLocationId chain,
    /// starting at the first level. The chain stops at the first level that is neither completed
    /// nor reached, or when the next level's ID is 0. Each node moves 150 to the right per step,
    /// while its vertical offset cycles through 0, -100 and -200. For example, the fourth node (ch
    /// 3, c 0) sits at +450, 0.
    /// </summary>
    void InitNodesWithoutArt()
    {
        if (m_hack)
        {
            Vector3 hL = new Vector3(150, 0, 0);
            Vector3 hV = new Vector3(0, -100, 0);
            int x = 3;
            int c = 0;
            int id = 0;
            int ch = 0;

            MLevelStats lvl = m_service.GetFirstLevel();
            do
            {
                if (!m_service.CheckLevelCompleted(lvl.ID) && !m_service.IsReachedQuest(lvl.ID))
                {
                    break;
                }
                GameObject lvl_node = (GameObject)Instantiate(m_firstLevel);
                lvl_node.transform.parent = m_firstLevel.transform.parent;
                lvl_node.transform.name = lvl.ID.ToString();
                lvl_node.transform.localScale = new Vector3(1, 1, 1);
                lvl_node.transform.localPosition = m_firstLevel.transform.localPosition;
                lvl_node.transform.localPosition += hL * ch;
                lvl_node.transform.localPosition += hV * c;
                // The label shows the zero-based position in the chain, not the level ID.
                lvl_node.transform.Find("name").GetComponent<UILabel>().text = id.ToString();
                Transform star1 = lvl_node.transform.Find("star1");
                star1.gameObject.SetActive(false);
                Transform star2 = lvl_node.transform.Find("star2");
                star2.gameObject.SetActive(false);
                Transform star3 = lvl_node.transform.Find("star3");
                star3.gameObject.SetActive(false);

                // Stars light cumulatively; a reward level of 2 turns on star1 and star2 only.
                int rew = m_service.GetRewardLevel(lvl.ID);
                if (rew > 0)
                {
                    star1.gameObject.SetActive(true);
                }
                if (rew > 1)
                {
                    star2.gameObject.SetActive(true);
                }
                if (rew > 2)
                {
                    star3.gameObject.SetActive(true);
                }
                c++;
                id++;
                ch++;

                lvl = m_service.GetLevelById(lvl.UnlockLocationId);
                // Wraps the row counter after three nodes, which produces the zig-zag vertical
                // pattern.
                if (c >= x)
                {
                    c = 0;
                }

            } while (lvl.ID != 0);
            m_firstLevel.SetActive(false);
        }
    }

    /// <summary>
    /// Centres the map controller by offsetting it half the map width minus half the screen width;
    /// for example, 2048 - 568 gives 1480 for a width of 1136.
    /// </summary>
    void InitMapPos()
    {
        m_mapWidth = MAP_WIDTH;
        m_mapController.transform.localPosition = new Vector3(m_mapWidth / 2.0f - EvbeDorUtilities.RootScreenWidth() / 2, 0, 0);
        // Slider range in pixels; it uses MAP_LENGTH, so the slider and the camera
        // clamp use the same extent.
        m_sliderMax = MAP_LENGTH - EvbeDorUtilities.RootScreenWidth();

        // Shifts the foreground and foremost layers right by 15% and 33% of the background's x
        // scale and pulls them 1 unit nearer on z. The follow scripts are initialised afterwards,
        // so they start from these shifted positions.
        m_foreground.transform.localPosition += new Vector3(m_background.transform.localScale.x * 0.15f, 0, -1);
        m_foremostground.transform.localPosition += new Vector3(m_background.transform.localScale.x * 0.33f, 0, -1);

        m_background.GetComponent<HQuestBGFollow>().Init();
        m_foreground.GetComponent<HQuestBGFollow>().Init();
        m_buildinglist.GetComponent<HQuestBGFollow>().Init();
    }

    /// <summary>
    /// Levels are sorted by NodeId, so prev_building is always the previous node in that order that
    /// has a building. Buildings are looked up by NodeId name but stored under the level ID. The
    /// debug logs need at least three levels, and Add throws if two levels share an ID.
    /// </summary>
    void InitFlattenedNodes()
    {
        m_flattened_nodes = new Dictionary<uint, GameObject>();
        List<MLevelStats> nodes = m_service.GetAllLevels();
        nodes.Sort(new SortLevelsByNodeID());
        D.Log("---nodes[0]: " + nodes[0].NodeId);
        D.Log("---nodes[0].ID: " + nodes[0].ID);
        D.Log("---nodes[1]: " + nodes[1].NodeId);
        D.Log("---nodes[2]: " + nodes[2].NodeId);
        Transform prev_building = null;

        string buildingString = string.Empty;
        foreach (MLevelStats node in nodes)
        {
            Transform building = m_buildinglist.transform.Find(node.NodeId.ToString());
            buildingString += node.ID.ToString() + ", ";

            if (building != null)
            {
                Transform art_guide = building.transform.Find("art_guide");
                if(art_guide != null)
                {
                    art_guide.gameObject.SetActive(false);
                }

                Transform arrow = building.transform.Find("arrow");
                // Completed levels lose their arrow; arrows on other levels stay as they were.
                if(arrow != null && m_service.CheckLevelCompleted(node.ID))
                {
                    arrow.gameObject.SetActive(false);
                }

                GameObject line = null;
                // The first building with a match gets no line, since there is nothing to connect
                // it to.
                if (prev_building != null)
                {
                    line = (GameObject)Instantiate(Resources.Load("Quest/Node_Line"));
                    line.transform.parent = building.transform;
                    // The line is stretched to the straight distance between the two buildings and
                    // rotated by asin(dy/dis). For example, a change of (300, 400) gives a
                    // distance of 500 and asin(0.8), about 53.1 degrees.
                    float dis = Mathf.Sqrt(Mathf.Pow(building.transform.localPosition.x - prev_building.transform.localPosition.x, 2) + Mathf.Pow(building.transform.localPosition.y - prev_building.transform.localPosition.y, 2));
                    line.transform.localScale = new Vector3(dis, 16, 1);
                    float side = (building.transform.localPosition.y - prev_building.transform.localPosition.y);
                    float hyp = dis;
                    float theta = Mathf.Asin(side / hyp);
                    line.transform.Rotate(new Vector3(0, 0, theta * 180 / Mathf.PI));
                    // The line is placed at the world midpoint at the previous building's depth,
                    // then pushed 3 units nearer locally, so it draws between the layers.
                    line.transform.position = new Vector3((building.transform.position.x + prev_building.transform.position.x) / 2.0f
                                                           , (building.transform.position.y + prev_building.transform.position.y) / 2.0f, prev_building.transform.position.z);
                    line.transform.localPosition += new Vector3(0,0,-3);
                    
                }

                GameObject friend = (GameObject)Instantiate(m_friend_node);
                friend.transform.parent = building.transform;
                friend.transform.localScale = new Vector3(0.5f, 0.5f, 0.5f);
                friend.transform.localPosition = new Vector3(38, 29, -5);
                FacebookFriend fbFriend = null;
                // Looks up the friend by level ID; the quest node is only told whether a friend
                // exists.
                fbFriend = GetFBFriendByBuilding((int)node.ID);
                friend.GetComponent<FBProfileHandler>().Init(fbFriend, FBProfileHandler.enumFBProfileShaderType.enumFBProfileShaderTypeSoftClip);

                GameObject quest = (GameObject)Instantiate(m_quest_node);
                quest.transform.parent = building.transform;
                quest.transform.name = QUEST_NODE_NAME;
                quest.transform.localScale = new Vector3(1, 1, 1);
                quest.transform.localPosition = new Vector3(0, 0, -4);
                HQuestNode node_handler = quest.GetComponent<HQuestNode>();
                node_handler.SetLevelData(node, fbFriend != null, line);
                m_flattened_nodes.Add(node.ID, building.gameObject);
                prev_building = building;
            }
        }
        // The templates are hidden after cloning, so the clones created while they were active
        // stay visible.
        m_friend_node.SetActive(false);
        m_quest_node.SetActive(false);
    }

    /// <summary>
    /// Gives each listed building that exists under the building list a half-scale quest node and a
    /// portrait loaded from the resources prefab, keyed by building ID. Building IDs with no
    /// matching child are skipped.
    /// </summary>
    void InitBuildingData()
    {
        m_building_nodes = new Dictionary<int, GameObject>();
        List<int> buildings = m_service.GetBuildingIDs();
        foreach (int _building_id in buildings)
        {
            Transform building = m_buildinglist.transform.Find(_building_id.ToString());
            if (building != null)
            {
                m_building_nodes.Add(_building_id, building.gameObject);
                GameObject friend = (GameObject)Instantiate(Resources.Load("Quest/FBpf"));
                friend.transform.parent = building.transform;
                friend.transform.localScale = new Vector3(1, 1, 1);
                friend.transform.localPosition = new Vector3(50, 0, 0);
                friend.GetComponent<FBProfileHandler>().Init(GetFBFriendByBuilding(_building_id), FBProfileHandler.enumFBProfileShaderType.enumFBProfileShaderTypeSoftClip);

                GameObject quest = (GameObject)Instantiate(m_quest_node);
                quest.transform.parent = building.transform;
                quest.transform.localScale = new Vector3(0.5f, 0.5f, 0.5f);
                quest.transform.localPosition = new Vector3(0, 0, 0);
                quest.GetComponent<HQuestNode>().SetBuildingData((uint)_building_id);
            }
        }
        m_quest_node.SetActive(false);
    }

    /// <summary>
    /// When a vortex is assigned, its label is emptied and its background made transparent in
    /// either network state.
    /// </summary>
    void InitVortex()
    {
        if (m_vortex == null)
        {
            return;
        }

        Transform label = m_vortex.transform.Find("Label");
        Transform labelbg = m_vortex.transform.Find("LabelBG");
        if (EvbeDorUtilities.IsNetworkNotAvailable())
        {
            label.GetComponent<UILabel>().text = string.Empty;
            labelbg.GetComponent<UISprite>().alpha = 0;
        }
        else
        {
            label.GetComponent<UILabel>().text = string.Empty;
            labelbg.GetComponent<UISprite>().alpha = 0;
        }
    }

    /// <summary>
    /// Linear scan of the friend dictionary for a friend whose score equals the ID; returns null
    /// when none match. If several match, dictionary order decides which one is returned.
    /// </summary>
    FacebookFriend GetFBFriendByBuilding(int _id)
    {
        Dictionary<string, FacebookFriend> fbfriends = FacebookHelper.fbFriends;

        foreach (var item in fbfriends)
        {
            if (item.Value.score == _id)
            {
                return item.Value;
            }
        }
        return null;
    }

    /// <summary>
    /// Runs the node unlock in a fixed sequence: snap to the previous node, fade in its stars,
    /// glide to the new node, then play its unlock. Setting m_transiting keeps the nested MapMove
    /// calls from re-enabling input, so input only comes back at the end.
    /// </summary>
    IEnumerator NewUnlockNodeTransit(Vector3 from, Vector3 to, GameObject prev_node, GameObject cur_node)
    {
        InputEnabled(false);
        m_transiting = true;

        // Set directly because InputEnabled now ignores calls while m_transiting is true.
        m_slider.collider.enabled = false;
        gameObject.collider.enabled = false;

        HQuestNode prev_quest = prev_node.transform.Find(QUEST_NODE_NAME).GetComponent<HQuestNode>();
        if (prev_quest != null)
        {
            // A move from a point to the same point sets the position on its first frame and ends,
            // so it works as a one-frame snap to the previous node.
            yield return this.StartTask(MapMove(from, from, 1.0f)).UntilDone;

            yield return this.StartTask(prev_quest.StarsFadeIn()).UntilDone;
        }

        yield return this.StartTask(MapMove(from, to, 1.0f)).UntilDone;

        HQuestNode cur_quest = cur_node.transform.Find(QUEST_NODE_NAME).GetComponent<HQuestNode>();
        if (cur_quest != null)
        {
            yield return this.StartTask(cur_quest.Unlock()).UntilDone;
        }
        m_transiting = false;
        InputEnabled(true);

        yield return null;
    }

    /// <summary>
    /// Animates only the foremost layer's x from from.x to to.x, with a doubly applied SmoothStep
    /// for a stronger ease. Time advances by deltaTime * speed, so speed 1 takes about one second
    /// and speed 3 about a third. The loop ends once the clamped ease reaches 1 and Lerp returns
    /// to.
    /// </summary>
    IEnumerator MapMove(Vector3 from, Vector3 to, float speed = 1)
    {
        InputEnabled(false);

        m_slider.collider.enabled = false;
        gameObject.collider.enabled = false;

        float time = 0.0f;
        Vector3 calcVector = Vector3.zero;
        while (calcVector != to)
        {
            calcVector = Vector3.Lerp(from, to, Mathf.SmoothStep(0.0f, 1.0f, Mathf.SmoothStep(0.0f, 1.0f, time)));

            // QUEST MOVE EVERYTHING
            m_foremostground.transform.localPosition = new Vector3(calcVector.x, m_foremostground.transform.localPosition.y, m_foremostground.transform.localPosition.z);

            time += Time.deltaTime * speed;
            yield return null;
        }
        InputEnabled(true);
    }

    /// <summary>
    /// Does nothing while an unlock transit runs, which is what lets NewUnlockNodeTransit keep
    /// input off across its nested moves.
    /// </summary>
    void InputEnabled(bool bEnable)
    {
        if (!m_transiting)
        {
            m_slider.collider.enabled = bEnable;
            gameObject.collider.enabled = bEnable;
        }
    }

    /// <summary>
    /// Always starts from alpha 0 rather than the current alpha, then clears m_bIsTransiting so
    /// another fade-in can be triggered.
    /// </summary>
    IEnumerator SliderFadeIn()
    {
        ChangeAlpha m_alphaControl = m_slider.gameObject.GetComponent<ChangeAlpha>();
        float m_alpha = 0.0f;
        while (m_alphaControl.m_alpha < 1.0f)
        {
            m_alpha += (m_fadeSpeed * Time.deltaTime);
            m_alphaControl.m_alpha = m_alpha;
            yield return null;
        }

        m_bIsTransiting = false;
    }

    /// <summary>
    /// Fades out from the current alpha and stops early if the slider is shown again.
    /// </summary>
    IEnumerator SliderFadeOut()
    {
        ChangeAlpha m_alphaControl = m_slider.gameObject.GetComponent<ChangeAlpha>();
        float m_alpha = m_alphaControl.m_alpha;
        while (m_alphaControl.m_alpha > 0.0f)
        {
            if(m_bIsShowing)
            {
                break;
            }

            m_alpha -= (m_fadeSpeed * Time.deltaTime);
            m_alphaControl.m_alpha = m_alpha;
            yield return null;
        }
    }

    /// <summary>
    /// Keeps the slider in step with the map position; for example, x -4480 with a range of 16572
    /// gives about 0.27. After 1.5 seconds without slider movement, a single fade-out starts.
    /// </summary>
    void Update()
    {
        // QUEST SET SLIDER
        m_slider.sliderValue = -m_foremostground.transform.localPosition.x/m_sliderMax;
        m_triggerSlider += Time.deltaTime;
        if (m_triggerSlider > m_fadeTime && !m_bIsFading)
        {
            m_bIsShowing = false;
            m_bIsFading = true;
            this.StartTask(SliderFadeOut());
        }
    }

    /// <summary>
    /// Inverse of the mapping in Update: a slider value of 0.5 with a range of 16572 puts the
    /// foremost layer at x -8286. Every change resets the idle timer and, unless a fade-in is
    /// running or the slider is already showing, starts a fade-in.
    /// </summary>
    void OnSliderChange()
    {
        if (m_follower != null)
        {
            m_follower.SetPosition(m_slider.sliderValue);
        }

        m_foremostground.transform.localPosition = new Vector3(-(m_slider.sliderValue * m_sliderMax), m_foremostground.transform.localPosition.y, m_foremostground.transform.localPosition.z);
        m_triggerSlider = 0.0f;

        if (!m_bIsTransiting && !m_bIsShowing)
        {
            m_bIsShowing = true;
            m_bIsTransiting = true;
            m_bIsFading = false;
            this.StartTask(SliderFadeIn());
        }
    }

    /// <summary>
    /// Enters the level chosen by the last node click, which stored its ID in QuestStatus. The
    /// analytics steps fire only for node IDs 1 to 5 before the tutorial is complete. A true result
    /// from BattleReqCheck aborts the entry and leaves m_launchShop as that check set it.
    /// </summary>
    void OnFlattenNodeDialogClicked(GameObject objClicked)
    {
        uint lvId = (uint)QuestStatus.m_currentlID;
        MLevelStats mLevelStats = m_service.GetZone().GetLevelStatsByID(lvId);

        if (mLevelStats.NodeId < 6 && !Service.Get<TutorialService>().TutorialComplete)
        {
            switch (mLevelStats.NodeId)
            {
                case 1:
                    AnalyticsManager.trackFirstTimeUserQuestExperience(16, "level_1_entered");
                    break;
                case 2:
                    AnalyticsManager.trackFirstTimeUserQuestExperience(25, "level_2_entered");
                    break;
                case 3:
                    AnalyticsManager.trackFirstTimeUserQuestExperience(33, "level_3_entered");
                    break;
                case 4:
                    AnalyticsManager.trackFirstTimeUserQuestExperience(41, "level_4_entered");
                    break;
                case 5:
                    AnalyticsManager.trackFirstTimeUserQuestExperience(51, "level_5_entered");
                    break;
            }
        }

        GamePlayer currentplayer = GameUtility.GetGamePlayer();
        if (GameUtility.BattleReqCheck(mLevelStats.CostStamina, out m_launchShop))
        {
            return;
        }
        
        // Only completed or reached levels open battle select. Before that, any selection is
        // cleared and its arrow returns to the resting bounce of 90 to 80.
        if (m_service.CheckLevelCompleted(lvId) || m_service.IsReachedQuest(lvId))
        {
            QuestStatus.m_currentlID = (SecureUInt)lvId;
                
            QuestStatus.isEvent = false;

            if (m_selected_node != null)
            {
                m_selected_node.GetComponent<UISprite>().spriteName = "round_nodes_blue";
                Transform arrow = m_selected_node.transform.parent.parent.Find("arrow");
                if (arrow != null && arrow.gameObject.activeSelf)
                {
                    TweenPosition tp = arrow.GetComponent<TweenPosition>();
                    tp.from = new Vector3(0, 90, -10);
                    tp.to = new Vector3(0, 80, -10);
                }
                m_selected_node = null;
                m_node_dialog.SetActive(false);
            }

            Service.Get<HUDService>().EnableSquadFrame(false);
            Service.Get<PopupService>().ShowBattleSelect();
        }
    }

    void OnFlattenNodeInfoClicked()
    {
        Service.Get<PopupService>().ShowLevelInfo();
    }

    /// <summary>
    /// Clears the selection when the map is tapped. Blue and highlighted-blue sprites return to
    /// plain blue, and every other sprite becomes green.
    /// </summary>
    void OnMapClick()
    {
        if (m_selected_node != null)
        {

            UISprite sprite = m_selected_node.GetComponent<UISprite>();
            if (sprite.spriteName == "round_nodes_blue_hl" || sprite.spriteName == "round_nodes_blue")
            {
                sprite.spriteName = "round_nodes_blue";
            }
            else
            {
                sprite.spriteName = "round_nodes_green";
            }

            Transform arrow = m_selected_node.transform.parent.parent.Find("arrow");
            if (arrow != null && arrow.gameObject.activeSelf)
            {
                TweenPosition tp = arrow.GetComponent<TweenPosition>();
                tp.from = new Vector3(0, 90, -10);
                tp.to = new Vector3(0, 80, -10);
            }
            m_selected_node = null;
            m_node_dialog.SetActive(false);
        }
    }

    /// <summary>
    /// Node IDs of 11 and above are ignored when CheckForDLC returns true. Otherwise the node is
    /// clicked, the camera moves to it at speed 3, and it becomes the current level. Clicking a
    /// different node selects it and shows the dialog; clicking the selected node again closes the
    /// dialog and clears the selection.
    /// </summary>
    void OnFlattenNodeClicked(GameObject objClicked)
    {
        HQuestNode questNode = (HQuestNode)objClicked.GetComponentInParent<HQuestNode>();
        if (questNode.GetLevelData().NodeId >= 11 && GameUtility.CheckForDLC())
        {
            return;
        }
        questNode.Clicked();
        MLevelStats level = questNode.GetLevelData();

        if (m_flattened_nodes.ContainsKey(level.ID))
        {
            GameObject toNode = m_flattened_nodes[level.ID];
            float newCentre = 0.0f;
            newCentre = CheckCamBounds(((EvbeDorUtilities.RootScreenWidth() / 2) + ((-MAP_WIDTH / 2.0f) - toNode.gameObject.transform.localPosition.x)));
            Vector3 toPoint = new Vector3(newCentre, m_foremostground.transform.localPosition.y, m_foremostground.transform.localPosition.z);
            this.StartTask(MapMove(m_foremostground.transform.localPosition, toPoint, 3.0f));
        }

        QuestStatus.m_currentlID = (SecureUInt)level.ID;
        // Records the first click on the reached quest once per zone, guarded by the zone's
        // clicked flag.
        if (m_service.IsReachedQuest(level.ID) && !m_service.GetZone().b_reached_quest_clicked)
        {
            GameUtility.GetGamePlayer().ReachQuestClicked(m_service.GetZone());
        }

        questNode.toggleSheenNode();
        UISprite sprite = objClicked.GetComponent<UISprite>();;
        if (sprite.spriteName == "round_nodes_blue" || sprite.spriteName == "round_nodes_blue_hl")
        {
            sprite.spriteName = "round_nodes_blue_hl";
        }

        if (m_selected_node != null)
        {
            UISprite selected_sprite = m_selected_node.GetComponent<UISprite>();
            if (selected_sprite.spriteName == "round_nodes_blue" || selected_sprite.spriteName == "round_nodes_blue_hl")
            {
                selected_sprite.spriteName = "round_nodes_blue";
            }
        }

        if (m_selected_node != objClicked)
        {
            if (m_selected_node != null)
            {
                // Turns off the previous node's sheen, which the earlier toggle had switched on,
                // and resets its arrow.
                m_selected_node.transform.parent.GetComponent<HQuestNode>().toggleSheenNode();
                Transform prev_arrow = m_selected_node.transform.parent.parent.Find("arrow");
                if (prev_arrow != null && prev_arrow.gameObject.activeSelf)
                {
                    TweenPosition prev_tp = prev_arrow.GetComponent<TweenPosition>();
                    prev_tp.from = new Vector3(0, 90, -10);
                    prev_tp.to = new Vector3(0, 80, -10);
                }
            }
            m_selected_node = objClicked;
            // The dialog sits 100 units above the building and 20 units nearer, and shows the
            // level's stamina cost.
            m_node_dialog.transform.localPosition = objClicked.transform.parent.parent.localPosition + new Vector3(0, 100, -20);
            m_node_dialog.SetActive(true);
            m_node_dialog.transform.Find("LabelGroup/CostVar").GetComponent<UILabel>().text = level.CostStamina.ToString();

            Transform arrow = questNode.transform.parent.Find("arrow");
            if (arrow != null && arrow.gameObject.activeSelf)
            {
                TweenPosition tp = arrow.GetComponent<TweenPosition>();
                // Raises the bounce of the selected building's arrow to 220 to 210, so it clears
                // the dialog.
                tp.from = new Vector3(0, 220, -10);
                tp.to = new Vector3(0, 210, -10);
            }
        }
        else
        {
            m_node_dialog.SetActive(false);
            m_selected_node = null;
            Transform arrow = questNode.transform.parent.Find("arrow");
            if (arrow != null && arrow.gameObject.activeSelf)
            {
                TweenPosition tp = arrow.GetComponent<TweenPosition>();
                tp.from = new Vector3(0, 90, -10);
                tp.to = new Vector3(0, 80, -10);
            }
        }
    }

    /// <summary>
    /// The name of the clicked object's grandparent must parse as a uint, because uint.Parse throws
    /// otherwise. Level select opens only for an unlocked building, after its ID is stored as the
    /// current building.
    /// </summary>
    void OnBuildingClicked(GameObject objClicked)
    {
        uint lvId = uint.Parse(objClicked.transform.parent.parent.name);
        D.Log("Unlock? " + lvId + " " + m_service.CheckBuildingUnlocked(lvId));
        if (m_service.CheckBuildingUnlocked(lvId))
        {
            QuestStatus.m_currentbID = (SecureUInt)lvId;
            Service.Get<PopupService>().ShowLevelSelect();
        }
    }
}
