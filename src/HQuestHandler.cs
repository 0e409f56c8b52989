/*
 * Drives the quest map screen. Awake positions the parallax layers and clones a quest node, a
 * friend avatar and connecting lines under each level's building-list child, keyed by level ID in
 * m_flattened_nodes. Start shows the first-run popups and calls InitCamera, which scrolls
 * m_foremostground to the newest reached level or plays the unlock transit. Clicking a node
 * centers it and toggles a dialog, and the dialog's button starts a battle. Map and slider
 * colliders stay disabled until a camera move or AutoLaunchEvents turns them back on. MapMove,
 * Update and OnSliderChange keep the layer position and the slider value in step.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Facebook.MiniJSON;
using UnityExtensions;

public partial class HQuestHandler : MonoBehaviour {
	/// <summary>
	/// Far parallax layer. Its localScale.x sets how far InitMapPos offsets the two nearer layers.
	/// </summary>
	[SerializeField] private GameObject m_background;
	[SerializeField] private GameObject m_foreground;
	[SerializeField] private GameObject m_foremostground;
	[SerializeField] private GameObject m_buildinglist;
	[SerializeField] private GameObject m_startnode;
	[SerializeField] private GameObject m_endnode;
	/// <summary>
	/// InitMapPos places this from MAP_WIDTH and the screen width.
	/// </summary>
	[SerializeField] private GameObject m_mapController;
	[SerializeField] private UISlider m_slider;
	/// <summary>
	/// Template cloned under each level's base node. The clone is renamed QUEST_NODE_NAME so
	/// EnableTouch and InitCamera can find it again.
	/// </summary>
	[SerializeField] private GameObject m_quest_node;
	/// <summary>
	/// Template for the friend avatar cloned beside each level node. It is deactivated once all
	/// clones exist.
	/// </summary>
	[SerializeField] private GameObject m_friend_node;
	[SerializeField] private GameObject m_firstLevel;
	[SerializeField] private GameObject m_node_dialog;
	[SerializeField] private HQuestMapPathHandler m_follower;
	[SerializeField] private GameObject m_vortex;
	
	/// <summary>
	/// Layer x range that the slider maps onto 0..1. It is set in InitMapPos to 17408 minus the
	/// screen width.
	/// </summary>
	private float m_sliderMax;
	private float m_fadeSpeed = 3.0f;
	/// <summary>
	/// Seconds the slider stays idle before Update starts fading it out.
	/// </summary>
	private readonly float m_fadeTime = 1.5f;
	private QuestService m_service;
	private UIPanel m_panel;
	/// <summary>
	/// Only assigned here. Nothing in this class reads it.
	/// </summary>
	private bool m_isPressed;
	private float m_triggerSlider;
	/// <summary>
	/// True while the slider is shown or fading in. SliderFadeOut stops early when this becomes
	/// true.
	/// </summary>
	private bool m_bIsShowing;
	/// <summary>
	/// Keeps Update from starting a second fade-out until OnSliderChange clears it.
	/// </summary>
	private bool m_bIsFading;
	/// <summary>
	/// True while SliderFadeIn runs, so repeated slider changes don't stack fade-ins.
	/// </summary>
	private bool m_bIsTransiting;
	private float m_mapWidth;
	/// <summary>
	/// Sprite object of the highlighted node (the Background under a qst node). Its grandparent is
	/// the level's base node.
	/// </summary>
	private GameObject m_selected_node = null;
	/// <summary>
	/// InputEnabled changes the colliders only while this is false.
	/// </summary>
	private bool m_transiting = false;
	/// <summary>
	/// Written by BattleReqCheck through an out parameter. When true, the next IAP-list event opens
	/// the shop once.
	/// </summary>
	private bool m_launchShop = false;
	private Dictionary<int, GameObject> m_building_nodes;
	/// <summary>
	/// Level ID to building-list child. Only levels whose NodeId matches a child name get an entry,
	/// so lookups must check ContainsKey first.
	/// </summary>
	private Dictionary<uint, GameObject> m_flattened_nodes;
	
	// hack!
	private bool m_hack = true;
	
	/// <summary>
	/// Used to turn a node's local x into a layer offset that centers the node on screen.
	/// </summary>
	private readonly float MAP_WIDTH = 4096.0f;
	/// <summary>
	/// Sets the lower scroll bound: the layer x can't go below -MAP_LENGTH + screen width.
	/// </summary>
	private readonly float MAP_LENGTH = 17408.0f;
	
	/// <summary>
	/// Name given to each cloned quest node, used later to find its Background collider.
	/// </summary>
	private readonly string QUEST_NODE_NAME = "qst";
	
	#region Event Register

	/// <summary>
	/// Subscribes to static events. OnDisable must remove the same handlers, or the static events
	/// keep calling a disabled or destroyed handler.
	/// </summary>
	private void OnEnable()
	{
		ShopService.OnIAPListOpen += this.OnIAPListLaunch;
		BottomHUDButton.QuestButtonPressed += this.OnQuestSceneShown;
		EvoMatWherePopupHandler.m_onMissionAction += this.OnMissionBannerClick;
		EventsVortexHandler.EventsButtonPressed += this.OnMapClickTrigger;
	}
	
	private void OnDisable()
	{
		ShopService.OnIAPListOpen -= this.OnIAPListLaunch;
		BottomHUDButton.QuestButtonPressed -= this.OnQuestSceneShown;
		EvoMatWherePopupHandler.m_onMissionAction -= this.OnMissionBannerClick;
		EventsVortexHandler.EventsButtonPressed -= this.OnMapClickTrigger;
	}

	/// <summary>
	/// param[0] must be an MLevelStats. The handler scans the nodes for one with the same ID and
	/// eases the map to it over about a second, stopping at the first match.
	/// </summary>
	private void OnMissionBannerClick(params object[] param)
	{
		D.Log(param[0]);
		
		MLevelStats targetStats = param[0] as MLevelStats;
	
		foreach(KeyValuePair<uint, GameObject> pair in m_flattened_nodes)
		{
			GameObject node = pair.Value;
			HQuestNode qn = node.GetComponentInChildren<HQuestNode>();
			if(qn != null) {
				MLevelStats m = qn.GetLevelData();
				if(m != null && targetStats.ID == m.ID) {
					float value = 0.0f; 
					// Centering formula, used throughout the class. With a 1136-wide screen and a
					// node at x 3000: 568 + (-2048 - 3000) = -4480, which CheckCamBounds then
					// clamps.
					value = CheckCamBounds((float)(EvbeDor.EvbeDorUtilities.RootScreenWidth()/2 + (-MAP_WIDTH/2.0f - node.gameObject.transform.localPosition.x)));
				
					var to = new Vector3(value,m_foremostground.transform.localPosition.y, m_foremostground.transform.localPosition.z);
					this.StartTask(MapMove(m_foremostground.transform.localPosition, to, 1.0f));
					break;
				}
			}
		}
	}
	
	/// <summary>
	/// Acts only after a failed battle requirement check set m_launchShop. Clearing the flag keeps
	/// IAP-list events raised by other screens from reopening the shop.
	/// </summary>
	private void OnIAPListLaunch(params object[] param)
	{
		if(m_launchShop) {
			IAPService iapservice = EvbeDor.Service.Get<IAPService>();
			iapservice.launchLocation = "story_quest";
			
			PopupService popupService = EvbeDor.Service.Get<PopupService>();
			popupService.ShowShopPopup(ShopState.ShopStateIAPOnly, HUDHandler.HUDTabs.QuestTab);
			m_launchShop = false;
		}
	}
	#endregion Event Register
	#region Unity Events

	/// <summary>
	/// Runs once per instance of this game object.
	/// </summary>
	private void Awake()
	{
		AnalyticsManager.trackViewCount("LANDING_PAGE");
		m_launchShop = false;
		// Touch starts off. InitCamera, MapMove or AutoLaunchEvents re-enables it once the opening
		// scroll is settled.
		m_slider.GetComponent<Collider>().enabled = false;
		gameObject.GetComponent<Collider>().enabled = false;
		
		m_service = EvbeDor.Service.Get<QuestService>();
		m_service.RefreshZone();
		
		m_panel = gameObject.GetComponent<UIPanel>();
		// Clips to the full screen width and 1.5 times the screen height.
		m_panel.clipRange = new Vector4(0f, 0f, EvbeDor.EvbeDorUtilities.RootScreenWidth(), EvbeDor.EvbeDorUtilities.RootScreenHeight()*1.5f);
		
		m_slider.sliderValue = 0.01f;
		// Shifts the slider down by half the extra height above the designed height. For example,
		// 768 against 640 moves it 64 units down.
		m_slider.transform.localPosition += new Vector3(0.0f,-(EvbeDor.EvbeDorUtilities.RootScreenHeight()-EvbeDor.EvbeDorUtilities.designedHeight)*0.5f,0.0f);
		
		gameObject.GetComponent<BoxCollider>().size = new Vector3 (EvbeDor.EvbeDorUtilities.RootScreenWidth(), EvbeDor.EvbeDorUtilities.RootScreenHeight(), 1.0f);
		
		// Order matters: the layers must be positioned before nodes are attached.
		// m_flattened_nodes must exist before Start calls InitCamera and before EnableTouch runs.
		InitMapPos();
		InitFlattenedNodes();
		
		if (m_node_dialog != null)
		{
			m_node_dialog.SetActive(false);
			m_node_dialog.transform.Find("LabelGroup/EnterLabel").GetComponent<UILabel>().SetLocalizedText("QUEST_NODE_ENTER_BTN");
			m_node_dialog.transform.Find("InfoLabel").GetComponent<UILabel>().SetLocalizedText("QUEST_NODE_INFO");
		}
		
		// Start playing title bgm
		if(EvbeDor.Service.Get<SoundService>().isMusicPlaying("BGM_TITLE") == false)
		{
			EvbeDor.Service.Get<SoundService>().Play("BGM_TITLE", SoundOpt.DontCare, string.Empty, true);
		}
			
		EvbeDor.Service.Get<HUDService>().OpenHUD(true, HUDService.HUDType.Both);
		EvbeDor.Service.Get<InboxService>().GetInboxData(null, true);
		EvbeDor.Service.Get<ShopService>().GetBundleData(null, true);
		
		InitVortex();

		// PreDLC Starter Pack
		EvbeDor.Service.Get<ShopPromotionService>().StartPreDLCStarterPack();
	
		// Reports the NodeId of the latest completed level to both the achievement and leaderboard
		// managers on each load.
		AchievementManager.levelCompleted(EvbeDor.Service.Get<QuestService>().GetLatestCompleteLevel().NodeId);
		LeaderboardManager.levelCompleted(EvbeDor.Service.Get<QuestService>().GetLatestCompleteLevel().NodeId);

        FacebookHelper.GetPermissions(GetPermissions);
	}
	
	/// <summary>
	/// Toggles the slider, the full-screen map collider and the Background collider of every active
	/// node. Each active entry must have a qst child holding a Background, which InitFlattenedNodes
	/// guarantees.
	/// </summary>
	public void EnableTouch(bool enable) {
		m_slider.GetComponent<Collider>().enabled = enable;
		gameObject.GetComponent<Collider>().enabled = enable;

		foreach (GameObject node in m_flattened_nodes.Values) {
			if (node.activeSelf) {
				Transform child = node.transform.Find(QUEST_NODE_NAME).Find("Background");
				child.gameObject.GetComponent<Collider>().enabled = enable;
			}
		}
    }
	
	/// <summary>
	/// Reads the permission list returned for the Facebook call. Dictionary indexing expects a data
	/// list whose entries each carry permission and status keys. When publish_actions is granted
	/// and the network is up, it posts the latest completed level's ID as the score, which
	/// GetFBFriendByBuilding later matches against level IDs.
	/// </summary>
	private void GetPermissions(FBResult result) {
        Dictionary<string, object> dict = Json.Deserialize(result.Text) as Dictionary<string, object>;
        List<object> data = dict["data"] as List<object>;
        foreach (Dictionary<string, object> p in data) {
            if (p["permission"].Equals("publish_actions") && p["status"].Equals("granted") 
                && !EvbeDor.EvbeDorUtilities.IsNetworkNotAvailable()) {
                MLevelStats level = EvbeDor.Service.Get<QuestService>().GetLatestCompleteLevel();
                FacebookHelper.PostScoreToFB((int) level.ID);
            }
		}
	}
	
	/// <summary>
	/// Replaces InitCamera on event launches, so it must restore touch itself because Awake left
	/// the colliders off.
	/// </summary>
	private void AutoLaunchEvents() {
		m_slider.GetComponent<Collider>().enabled = true;
		gameObject.GetComponent<Collider>().enabled = true;
		EvbeDor.Service.Get<PopupService>().ShowSpecialEvents();
	}
	
	private void Start()
	{
		TutorialService tutorialService = EvbeDor.Service.Get<TutorialService>();

        // Register title for quest screen
        EvbeDor.Service.Get<HUDService>().SetHUDTitle(Text.Get("QUEST_TITLE", TextSubjectVerbAgreement.SINGULAR));
        //  gacha tutorial highlight
        if (!tutorialService.HasCompleteGachaTutorial())
        {
            // if player has the highlight disable, re-enable it when the mandatory is complete
            if (tutorialService.CanStartGachaTutorial())
                EvbeDor.Service.Get<HUDService>().EnableGachaTutorialNotification(true);
            else
                EvbeDor.Service.Get<HUDService>().EnableGachaTutorialNotification(false);
        }
		
		// check new mission log
		if(EvbeDor.Service.Get<QuestService>().CheckNewMissionLog())
		{
			EvbeDor.Service.Get<PopupService>().ShowGeneralPopup(Text.Get("POPUP_NEW_MISSION_LOG_TITLE", TextSubjectVerbAgreement.SINGULAR),
			                                                      Text.Get("POPUP_NEW_MISSION_LOG_DESCRIPTION", TextSubjectVerbAgreement.SINGULAR),
			                                                      ErrorType.OtherErrors,
			                                                      Text.Get("BUTTON_OK", TextSubjectVerbAgreement.SINGULAR),
			                                                      (action) => {
																	EvbeDor.Service.Get<PopupService>().CloseTopestPopup(false);
																	EvbeDor.Service.Get<PopupService>().ShowStoryInfoPopup();
																	EvbeDor.Service.Get<HUDService>().TriggerInfo();
			                                                      },
			                                                      Text.Get("BUTTON_CANCEL", TextSubjectVerbAgreement.SINGULAR),
			                                                      (action) => {
                                                                  EvbeDor.Service.Get<PopupService>().CloseTopestPopup(false);
																  },
			                                                      false, false);
		}
		
		// Rate App Popup
		List<MLevelStats> levels = EvbeDor.Service.Get<QuestService>().CompletedLevels;
		// Requires exactly six completed levels, so the prompt appears only at that count and only
		// while rateApp is still 0, outside events.
		if(levels != null && levels.Count == 6 && GameUtility.GetGamePlayer().rateApp == 0 && !QuestStatus.isEvent)
		{
			EvbeDor.Service.Get<PopupService>().ShowRateAppPopup();
		}
		
		tutorialService.CheckIndicatorHighLight();
		
		// Step 0 is a brand-new player. The starter selection opens on top and the camera still
		// moves to the reached node.
		if (tutorialService.CurrentTutorialStep == 0)
		{
			EvbeDor.Service.Get<PopupService>().ShowStarterSelection();
			InitCamera(false);
		}
		else
		{
			if (!EvbeDor.EvbeDorUtilities.IsNetworkNotAvailable())
			{
				EvbeDor.Service.Get<IAPService>().LoadProductList();
			}
			
			// Event launches need the network. Offline, the normal camera move and daily login run
			// instead.
			if (QuestStatus.isEvent && !EvbeDor.EvbeDorUtilities.IsNetworkNotAvailable())
			{
				AutoLaunchEvents();
			}
			else
			{
				InitCamera(false);
				EvbeDor.Service.Get<DailyService>().InitDailyLogin(this);
			}
		}
	}
	#endregion Unity Events

	#region Callbacks
	/// <summary>
	/// bJump true skips the unlock transit, so returning via the quest button only recenters on the
	/// reached node.
	/// </summary>
	private void OnQuestSceneShown(params object[] objects)
	{
		InitCamera(true /*this is so we don't run extra logic*/);
	}
	
	/// <summary>
	/// Handles three cases. If reached_quest_id has no node, it restores touch and may center on
	/// the previous reached node. If the reached node differs from the last played one and bJump is
	/// false, it plays the unlock transit from the last played node. Otherwise it eases to the
	/// reached node.
	/// </summary>
	private void InitCamera(bool bJump = false)
	{
		var parentZone = m_service.GetZone();
		// 3 situations could apppen.
		if (!m_flattened_nodes.ContainsKey(parentZone.reached_quest_id))
		{
			m_slider.GetComponent<Collider>().enabled = true;
			gameObject.GetComponent<Collider>().enabled = true;
			
			// The reached ID lies beyond the mapped nodes, for example past the last built level.
			// The previous node is used instead.
			if (m_flattened_nodes.ContainsKey(parentZone.prev_reached_quest_id))
			{
				var bgn = m_flattened_nodes[parentZone.prev_reached_quest_id]; 
				var bgn_script = bgn.transform.Find(QUEST_NODE_NAME).GetComponent<HQuestNode>();
				if (bgn_script != null)
				{
					this.StartTask(bgn_script.StarsFadeIn());
				}

				float etno1_pos = 0.0f; 
				etno1_pos = CheckCamBounds((float)(EvbeDor.EvbeDorUtilities.RootScreenWidth()/2 + (-MAP_WIDTH/2.0f - bgn.gameObject.transform.localPosition.x)));
				
				var etno1_to = new Vector3(etno1_pos,m_foremostground.transform.localPosition.y, m_foremostground.transform.localPosition.z);
				this.StartTask(MapMove(m_foremostground.transform.localPosition, etno1_to));
				
				// Shows the completion popup once per reached ID. OK stores the ID in
				// end_of_node_seen and marks the player dirty so the value is saved.
				if(m_service.GetZone().end_of_node_seen != m_service.GetZone().reached_quest_id)
				{
					EvbeDor.Service.Get<PopupService>().ShowGeneralPopup(Text.Get("QUEST_COMPLETION_TITLE", TextSubjectVerbAgreement.SINGULAR),
					                                                      Text.Get("QUEST_COMPLETION_MESSAGE", TextSubjectVerbAgreement.SINGULAR),
					                                                      ErrorType.OtherErrors,
					                                                      Text.Get("BUTTON_OK", TextSubjectVerbAgreement.SINGULAR),
					                                                      (action) => {
																			EvbeDor.Service.Get<PopupService>().CloseTopestPopup(false);
																			m_service.GetZone().end_of_node_seen = m_service.GetZone().reached_quest_id;
																			GameUtility.GetGamePlayer().IsDirty = true;
					                                                      },
					                                                      string.Empty);
				}
			}
			
			return;
		}
		
		// valid reached_quest
		var current_reached_node = m_flattened_nodes[parentZone.reached_quest_id];
		
		// Guards against an entry that maps to null, restoring touch before returning.
		if (current_reached_node == null)
		{
			m_slider.GetComponent<Collider>().enabled = true;
			gameObject.GetComponent<Collider>().enabled = true;
			return;
		}

		uint lastplayedQuestId = parentZone.last_played_quest_id;
		D.Log(lastplayedQuestId + " " + parentZone.reached_quest_id);
		if (parentZone.reached_quest_id != lastplayedQuestId 
			&& !bJump) // coming from last level completed, showing new unlock transit
		{
			// Without the last played node there is no start point for the transit, so touch is
			// restored and the view stays put.
			if (!m_flattened_nodes.ContainsKey(lastplayedQuestId))
			{
				m_slider.GetComponent<Collider>().enabled = true;
				gameObject.GetComponent<Collider>().enabled = true;
				return;
			}
			var last_played_node = m_flattened_nodes[lastplayedQuestId];
			
			float value = 0.0f; 
			value = CheckCamBounds((float)(EvbeDor.EvbeDorUtilities.RootScreenWidth()/2 + (-MAP_WIDTH/2.0f - last_played_node.gameObject.transform.localPosition.x)));
			
			var from = new Vector3(value,m_foremostground.transform.localPosition.y, m_foremostground.transform.localPosition.z);
			
			value = CheckCamBounds((float)(EvbeDor.EvbeDorUtilities.RootScreenWidth()/2 + (-MAP_WIDTH/2.0f - current_reached_node.gameObject.transform.localPosition.x)));
			var to = new Vector3(value,m_foremostground.transform.localPosition.y, m_foremostground.transform.localPosition.z);
			
			// The list of nodes to reveal starts with the newly reached node and adds the mapped
			// nodes of every fork out of the last played level.
			var bgs = new List<GameObject>();
			bgs.Add(current_reached_node);
			
			MLevelStats lastplayedLevelData = m_service.GetLevelById(lastplayedQuestId);
			if (lastplayedLevelData == null) {
				D.Error("Cannot find level data for location " + lastplayedQuestId);
				return;
			}
			if (lastplayedLevelData.HasForkedPath()) {
				List<uint> forkedLocations = lastplayedLevelData.GetForkedLocations();
				foreach (var locationId in forkedLocations) {
					if (!m_flattened_nodes.ContainsKey(locationId)) {
						continue;
					}
					var bgn = m_flattened_nodes[locationId]; 
					bgs.Add(bgn);
				}
			}

			this.StartTask(NewUnlockNodeTransit(from, to, last_played_node, bgs));
			// Records the reached quest as the previous one, so the next InitCamera without bJump
			// takes the plain branch.
			GameUtility.GetGamePlayer().UpdatePrevReachedQuest(parentZone);
		}
		else
		{
			float value = 0.0f; 
			value = CheckCamBounds((float)(EvbeDor.EvbeDorUtilities.RootScreenWidth()/2 + (-MAP_WIDTH/2.0f - current_reached_node.gameObject.transform.localPosition.x)));
			var to = new Vector3 (value, m_foremostground.transform.localPosition.y, m_foremostground.transform.localPosition.z);
			this.StartTask(MapMove(m_foremostground.transform.localPosition, to));
		}
	}
	
	//check camera bound
	private float CheckCamBounds(float xPos)
	{
		var value = xPos;
		if (xPos > 0.0f)
		{
			value = 0.0f;
		}
		else if (xPos < -MAP_LENGTH + EvbeDor.EvbeDorUtilities.RootScreenWidth())
		{
			value = -MAP_LENGTH + EvbeDor.EvbeDorUtilities.RootScreenWidth();
		}
		return value;
	}

	/// <summary>
	/// Walks the unlock chain from the first level and clones m_firstLevel for each completed or
	/// reached level. The walk stops at the first level that is neither, or when the next ID is 0.
	/// </summary>
	private void InitNodesWithoutArt()
	{
		if (m_hack)
		{
			//lagacy, no use;
			var deltaX = new Vector3(150,0,0);
			var deltaY = new Vector3(0,-100,0);
			var maxdelta_Y = 3;
			// Grid layout: x grows by 150 per level while y cycles through 0, -100 and -200. The
			// fourth level (ix 3, iy 0) sits 450 right of the template.
			int ix = 0;
			int iy = 0;
			int id = 0;
			var itr = m_service.GetFirstLevel();
			do
			{
				if (!m_service.CheckLevelCompleted(itr.ID) && !m_service.IsReachedQuest(itr.ID)) break;
				var clone = UnityEngine.Object.Instantiate(m_firstLevel) as GameObject;
				
				clone.transform.parent = m_firstLevel.transform.parent;
				clone.name = itr.ID.ToString();
				clone.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
				clone.transform.localPosition = m_firstLevel.transform.localPosition;
				clone.transform.localPosition += deltaX * ix;
				clone.transform.localPosition += deltaY * iy;
				
				// The label shows the zero-based index, not the level ID.
				clone.transform.Find("name").GetComponent<UILabel>().text = id.ToString();
				
				var star1 = clone.transform.Find("star1");
				star1.gameObject.SetActive (false);
				
				var star2 = clone.transform.Find("star2");
				star2.gameObject.SetActive (false);
				
				var star3 = clone.transform.Find("star3");
				star3.gameObject.SetActive (false);
								
				// Reward level 1 shows one star, 2 shows two, and 3 or more shows all three.
				int lv_stars = m_service.GetRewardLevel(itr.ID);
				if (lv_stars > 0)
				{
					star1.gameObject.SetActive(true);
				}
				if (lv_stars > 1)
				{
					star2.gameObject.SetActive(true);
				}
				if (lv_stars > 2)
				{
					star3.gameObject.SetActive(true);
				}
				
				++iy;
				++id;
				++ix;
	
				itr = m_service.GetLevelById(itr.UnlockLocationId);
				
				if (iy >= maxdelta_Y)
				{
					iy = 0;
				}
				
			}while(itr.ID != 0);
			
			m_firstLevel.SetActive(false);
		}
	}
	
	/// <summary>
	/// For a 1136-wide screen, the controller x is 2048 - 568 - 20 = 1460.
	/// </summary>
	private void InitMapPos()
	{
		m_mapWidth = MAP_WIDTH;
		
		m_mapController.transform.localPosition = new Vector3(m_mapWidth/2.0f - EvbeDor.EvbeDorUtilities.RootScreenWidth()/2 - 20, 0.0f, 0.0f);
		m_sliderMax = 17408 - EvbeDor.EvbeDorUtilities.RootScreenWidth();
		
		// Offsets the middle and front layers by 15% and 33% of the background's x scale and pulls
		// each 1 unit toward the camera in z.
		m_foreground.transform.localPosition += new Vector3(m_background.transform.localScale.x*0.15f,0,-1);
		m_foremostground.transform.localPosition += new Vector3(m_background.transform.localScale.x*0.33f,0,-1);
		
		var backdrop = m_background.GetComponent<HQuestBGFollow>();
		var midback = m_foreground.GetComponent<HQuestBGFollow>();
		var front = m_buildinglist.GetComponent<HQuestBGFollow>();
		
		// The followers are initialised after the offsets so they start from the adjusted
		// positions.
		backdrop.Init();
		midback.Init();
		front.Init();
	}
	
	/// <summary>
	/// Builds the level nodes in NodeId order. Each level with a matching building-list child gets
	/// lines to its reachable unlock and fork targets, a friend avatar and a quest node, and is
	/// then registered by level ID. The debug logs index levels 0 to 2, so at least three levels
	/// must exist.
	/// </summary>
	private void InitFlattenedNodes()
	{
		m_flattened_nodes = new Dictionary<uint, GameObject>();
		var levels = m_service.GetAllLevels();
		levels.Sort(new SortLevelsByNodeID());
		
		D.Log("---nodes[0]: " + levels[0].NodeId);
		D.Log("---nodes[0].ID: " + levels[0].ID);
		D.Log("---nodes[1]: " + levels[1].NodeId);
		D.Log("---nodes[2]: " + levels[2].NodeId);
		
		string levelIds = string.Empty;
		
		foreach (var level in levels)
		{
			var basenode = m_buildinglist.transform.Find(level.NodeId.ToString());
			
			levelIds += level.ID.ToString() + ", ";
			if (basenode != null)
			{
				var labelNode = basenode.transform.Find("art_guide");
				
				if (labelNode != null)
				{
					labelNode.gameObject.SetActive(false);
				}
				
				var arrow = basenode.transform.Find("arrow");
				
				// Completed levels lose their arrow. Only reached, uncompleted levels keep a
				// bouncing pointer.
				if (arrow != null && m_service.CheckLevelCompleted(level.ID))
				{
					// hide arrows
					arrow.gameObject.SetActive(false);
				}
				
				// Ends up holding the last line drawn, or null if no target was reachable. That
				// line is handed to the node.
				GameObject lineObj = null;
				var nd = new List<MLevelStats>();
				var lu = m_service.GetLevelById(level.UnlockLocationId);
				if (lu != null)
				{
					nd.Add(lu);
				}
				if (level.HasForkedPath()) {
					List<uint> forkedLocations = level.GetForkedLocations();
					foreach (var locationId in forkedLocations) {
						lu = m_service.GetLevelById(locationId);
						if (lu != null)
						{
							nd.Add(lu);
						}
					}
				}

				// Targets that are unreachable or have no building-list child get no line.
				while (nd.Count > 0)
				{
					var r = nd[0];
					nd.RemoveAt(0);
					if (r == null || !m_service.IsReachableQuest(r.ID)) continue;
					var basened = m_buildinglist.transform.Find(r.NodeId.ToString());
					
					if(null == basened) continue;
					
					//connecting line
					lineObj = UnityEngine.Object.Instantiate(Resources.Load("Quest/Node_Line")) as GameObject;
					lineObj.transform.parent = basenode.transform;
					lineObj.transform.localPosition = Vector3.zero;
					var diff = basened.localPosition - basenode.transform.localPosition;
					diff.z = 0;
					// Each line starts at the base node and is stretched to the distance to the
					// target, 16 units thick. It is then rotated by atan2 of the direction,
					// converted to degrees.
					lineObj.transform.localScale = new Vector3(diff.magnitude, 16.0f, 1.0f);
					diff.Normalize();
					var rotation = Mathf.Atan2(diff.y, diff.x);
					lineObj.transform.Rotate(new Vector3(0f, 0f, 57.29578f * rotation));
					lineObj.transform.localPosition += new Vector3(0.0f,0.0f,-3.0f);
				}
				
				// A friend whose score equals this level's ID sits on the node. If none matches,
				// null is passed on and the node receives false for the friend flag.
				var friendData = GetFBFriendByBuilding((int)level.ID);
				GameObject fb = UnityEngine.Object.Instantiate(m_friend_node) as GameObject;
				fb.transform.parent = basenode.transform;
				fb.transform.localScale = new Vector3(0.5f, 0.5f, 0.5f);
				fb.transform.localPosition = new Vector3(38.0f, 29.0f, -5.0f);
				fb.GetComponent<FBProfileHandler>().Init(
					friendData, FBProfileHandler.enumFBProfileShaderType.enumFBProfileShaderTypeSoftClip,
        			FBProfileHandler.enumFBProfileMaskType.enumFBProfileMaskTypeCircle);
				
				var node = UnityEngine.Object.Instantiate(m_quest_node) as GameObject;
				node.transform.parent = basenode.transform;
				node.name = QUEST_NODE_NAME;
				node.transform.localScale = new Vector3 (1.0f, 1.0f, 1.0f);
				node.transform.localPosition = new Vector3 (0f, 0f, -4f);
				
				var qn = node.GetComponent<HQuestNode>();
				qn.SetLevelData(level, friendData != null, lineObj);
				
				// Add throws on a duplicate level ID.
				m_flattened_nodes.Add(level.ID,basenode.gameObject);
			}
		}
		
		// Templates are hidden only after all clones exist. Clones copy the active state at
		// Instantiate time.
		m_friend_node.SetActive(false);
		m_quest_node.SetActive(false);
	}
	
	/// <summary>
	/// Builds the building variant, keyed by building ID. It places a half-scale quest node with
	/// building data and a friend avatar 50 units to the right.
	/// </summary>
	private void InitBuildingData()
	{
		m_building_nodes = new Dictionary<int, GameObject>();
		var buildings = m_service.GetBuildingIDs();
		foreach (var building in buildings)
		{
			var basenode = m_buildinglist.transform.Find(building.ToString());
			if (basenode != null)
			{
				m_building_nodes.Add(building, basenode.gameObject);
				
				//FB
				var fb = UnityEngine.Object.Instantiate(Resources.Load("Quest/FBpf")) as GameObject;
				fb.transform.parent = basenode.transform;
				fb.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
				fb.transform.localPosition = new Vector3(50.0f, 0f, 0f);
				fb.GetComponent<FBProfileHandler>().Init(
					GetFBFriendByBuilding(building), FBProfileHandler.enumFBProfileShaderType.enumFBProfileShaderTypeSoftClip, 
					FBProfileHandler.enumFBProfileMaskType.enumFBProfileMaskTypeCircle);
				
				var node = UnityEngine.Object.Instantiate(m_quest_node) as GameObject;
				node.transform.parent = basenode.transform;
				node.transform.localScale = new Vector3(0.5f, 0.5f, 0.5f);
				node.transform.localPosition = new Vector3(0.0f,0.0f,0.0f);
				
				var qn = node.GetComponent<HQuestNode>();
				qn.SetBuildingData((uint)building);
			}
		}
		
		m_quest_node.SetActive(false);
	}
	
	/// <summary>
	/// Returns early when no vortex is assigned. Otherwise it blanks the label and hides its
	/// background.
	/// </summary>
	private void InitVortex()
	{
		if (m_vortex == null)
		{
			return;
		}
		
		var sp_vortexLabel = m_vortex.transform.Find("Label");
		var sp_vortexLabelBG = m_vortex.transform.Find("LabelBG");
		if (EvbeDor.EvbeDorUtilities.IsNetworkNotAvailable())
		{
			sp_vortexLabel.GetComponent<UILabel>().text = string.Empty;
			sp_vortexLabelBG.GetComponent<UISprite>().alpha = 0.0f;
		}
		else
		{
			sp_vortexLabel.GetComponent<UILabel>().text = string.Empty;
			sp_vortexLabelBG.GetComponent<UISprite>().alpha = 0.0f;
		}
	}
	
	/// <summary>
	/// Linear scan of the cached friends. Returns the first friend whose score equals _id, or null.
	/// </summary>
	private FacebookFriend GetFBFriendByBuilding(int _id)
	{
		var databaseFBFriend = FacebookHelper.fbFriends;
	    foreach (var fb in databaseFBFriend)
		{
			if (fb.Value.score == _id)
			{
				return fb.Value;
			}
	   	}
		return null;
	}
	#endregion Callbacks
	#region Slider and Clicks

	/// <summary>
	/// Unlock sequence (from HQuestHandler.2.cs, taking every node to reveal): hold on the last
	/// played node, fade in its stars, pan to the new node, then unlock each revealed node in turn.
	/// </summary>
	private IEnumerator NewUnlockNodeTransit(Vector3 from, Vector3 to, GameObject prev_node, List<GameObject> cur_nodes)
	{
		InputEnabled(false);
		m_transiting = true;
		m_slider.GetComponent<Collider>().enabled = false;
		gameObject.GetComponent<Collider>().enabled = false;
		HQuestNode prev_quest = prev_node.transform.Find(QUEST_NODE_NAME).GetComponent<HQuestNode>();
		if (prev_quest != null)
		{
			yield return this.StartTask(MapMove(from, from, 1.0f)).UntilDone;
			yield return this.StartTask(prev_quest.StarsFadeIn()).UntilDone;
		}
		yield return this.StartTask(MapMove(from, to, 1.0f)).UntilDone;
		foreach (GameObject cur_node in cur_nodes)
		{
			HQuestNode cur_quest = cur_node.transform.Find(QUEST_NODE_NAME).GetComponent<HQuestNode>();
			if (cur_quest != null)
			{
				yield return this.StartTask(cur_quest.Unlock()).UntilDone;
			}
		}
		m_transiting = false;
		InputEnabled(true);
	}

	/// <summary>
	/// Eases the front layer's x from from to to. Time runs at speed per second through a double
	/// SmoothStep, so speed 1 takes about one second and speed 3 about a third. Once time passes 1,
	/// SmoothStep clamps and Lerp returns exactly to, which ends the loop and hands touch back
	/// through InputEnabled.
	/// </summary>
	private IEnumerator MapMove(Vector3 from, Vector3 to, float speed = 1.0f)
	{
		InputEnabled(false);
		
		m_slider.GetComponent<Collider>().enabled = false;
		gameObject.GetComponent<Collider>().enabled = false;
		
		float time = 0.0f;
		var calcVector = Vector3.zero;
				
		while(calcVector != to)
		{
			calcVector = Vector3.Lerp(from, to, Mathf.SmoothStep(0, 1, Mathf.SmoothStep(0, 1, time)));
			m_foremostground.transform.localPosition = new Vector3 (calcVector.x, m_foremostground.transform.localPosition.y, m_foremostground.transform.localPosition.z);
			
			time += Time.deltaTime*speed;
			
			yield return null;
		}
		
		InputEnabled(true);
	}

	/// <summary>
	/// During a forced tutorial the colliders are left as they are, so the tutorial keeps control
	/// of input.
	/// </summary>
	private void InputEnabled(bool bEnable)
	{
        if (EvbeDor.Service.Get<TutorialService>().IsForceTutorialEnabled())
		{
			return;
		}
		
		if (!m_transiting)
		{
			m_slider.GetComponent<Collider>().enabled = bEnable;
			gameObject.GetComponent<Collider>().enabled = bEnable;
		}
	}
	
	/// <summary>
	/// Raises alpha each frame by m_fadeSpeed times the frame time until it reaches 1. It then
	/// clears m_bIsTransiting so the next slider change can start another fade-in.
	/// </summary>
	private IEnumerator SliderFadeIn()
	{
		var m_alphaControl = (m_slider.gameObject.GetComponent<ChangeAlpha>());
		float m_alpha = 0f;
		while (m_alphaControl.m_alpha < 1.0f)
		{
			m_alpha += m_fadeSpeed*Time.deltaTime;
			m_alphaControl.m_alpha = m_alpha;
			yield return null;
		}
		m_bIsTransiting = false;
	}
	
	/// <summary>
	/// Lowers alpha until it reaches 0. It stops at once if the slider is shown again mid-fade.
	/// </summary>
	private IEnumerator SliderFadeOut()
	{
		var m_alphaControl = (m_slider.gameObject.GetComponent<ChangeAlpha>());
		float m_alpha = m_alphaControl.m_alpha;
		while (m_alphaControl.m_alpha > 0f)
		{
			if (m_bIsShowing)
			{
				break;
			}
		
			m_alpha -= m_fadeSpeed*Time.deltaTime;
			m_alphaControl.m_alpha = m_alpha;
			yield return null;
		}
	}
	
	/// <summary>
	/// The slider value follows the layer: x -4480 with m_sliderMax 16272 gives about 0.275. After
	/// m_fadeTime idle seconds, one fade-out starts.
	/// </summary>
	private void Update()
	{
		m_slider.sliderValue = (float)(-m_foremostground.transform.localPosition.x) / m_sliderMax;
	
		m_triggerSlider += Time.deltaTime;
		if (m_triggerSlider > m_fadeTime && !m_bIsFading)
		{
			m_bIsShowing = false;
			m_bIsFading = true;
			this.StartTask(SliderFadeOut());
		}
	}
	
	/// <summary>
	/// Inverse of Update's mapping. It moves the layer from the slider value, resets the idle timer
	/// and starts a fade-in if one isn't running.
	/// </summary>
	private void OnSliderChange()
	{
		if (m_follower != null)
		{
			m_follower.SetPosition(m_slider.sliderValue);
		}
		
		m_foremostground.transform.localPosition = new Vector3(-(m_slider.sliderValue*m_sliderMax), m_foremostground.transform.localPosition.y, m_foremostground.transform.localPosition.z);
		
		m_triggerSlider = 0.0f;
		if (!m_bIsTransiting && !m_bIsShowing)
		{
			m_bIsShowing = true;
			m_bIsTransiting = true;
			m_bIsFading = false;
			this.StartTask(SliderFadeIn());
		}
		
	}
	
	// Flattened
	private void OnFlattenNodeDialogClicked(GameObject objClicked)
	{
		var uint_currentlevel = (uint) QuestStatus.m_currentlID;
		var curLevel = m_service.GetZone().GetLevelStatsByID(uint_currentlevel);
		
		// for tutorial tracking (only when tutorial is disabled)
        if (curLevel.NodeId < 6 && !EvbeDor.Service.Get<TutorialService>().TutorialComplete)
        {
            // easier way to do mission tracking based on nodeId
            switch (curLevel.NodeId)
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
		
		var player = GameUtility.GetGamePlayer ();
		
		// Check Stamina
		if(GameUtility.BattleReqCheck(curLevel.CostStamina, out m_launchShop))
		{
			return;
		}
	
		// If current quest node is readyquest or completedquest
		if (m_service.CheckLevelCompleted(uint_currentlevel) || m_service.IsReachableQuest(uint_currentlevel))
		{
			QuestStatus.m_currentlID = uint_currentlevel;
			QuestStatus.isEvent = false;
			
			if (m_selected_node != null)
			{
				string selected_name = m_selected_node.GetComponent<UISprite>().spriteName;
				// Strips the three-character highlight suffix that ToggleQuestNodeHighlight added.
				m_selected_node.GetComponent<UISprite>().spriteName = selected_name.Substring(0, selected_name.Length-3);
				
				var arrow = m_selected_node.transform.parent.parent.Find("arrow");
				if (arrow != null && arrow.gameObject.activeSelf)
				{
					// Arrow tween positions: 80 to 90 above the node normally, and 210 to 220
					// while the dialog is open above it.
					var tp = arrow.GetComponent<TweenPosition>();
					tp.from = new Vector3(0, 90, -10);
					tp.to = new Vector3(0, 80, -10);
				}
				
				m_selected_node = null;
				
				m_node_dialog.SetActive(false);
			}
			
			EvbeDor.Service.Get<HUDService>().EnableSquadFrame(false);
			
			EvbeDor.Service.Get<PopupService>().ShowBattleSelect();
		}
	}
	
	private void OnFlattenNodeInfoClicked()
	{
		EvbeDor.Service.Get<PopupService>().ShowLevelInfo();
	}
	
	private void OnMapClickTrigger(params object[] objects)
	{
		//call OnMapClick
		OnMapClick();
	}
	
	/// <summary>
	/// Appends "_hl" or strips the last three characters, so "node" becomes "node_hl" and back. The
	/// marker is expected only as a suffix.
	/// </summary>
	private void ToggleQuestNodeHighlight(ref UISprite pSprite)
	{
		var spriteName = pSprite.spriteName;
		
		// if name contains _hl
		if (pSprite.spriteName.Contains("_hl"))
		{
			// remove _hl
			spriteName = spriteName.Substring(0, spriteName.Length - 3);
		}
		else
		{
			//add _hl
			spriteName += "_hl";
		}
		
		pSprite.spriteName = spriteName;
	}
	
	/// <summary>
	/// Tapping empty map, or the events button, clears the selection: it un-highlights the node,
	/// lowers its arrow and hides the dialog.
	/// </summary>
	private void OnMapClick()
	{
		if (m_selected_node != null)
		{
			var node = m_selected_node.GetComponent<UISprite>();

			ToggleQuestNodeHighlight(ref node);
			
			var arrow = m_selected_node.transform.parent.parent.Find("arrow");
			if (arrow != null && arrow.gameObject.activeSelf)
			{
				var tp = arrow.GetComponent<TweenPosition>();
				tp.from = new Vector3(0, 90, -10);
				tp.to = new Vector3(0, 80, -10);
			}
			
			m_selected_node = null;

			m_node_dialog.SetActive(false);
		}
	}
	
	/// <summary>
	/// First click on a node highlights it, opens the dialog above it and raises its arrow. A
	/// second click on the same node closes the dialog. Either way the map eases to the node at
	/// speed 3.
	/// </summary>
	private void OnFlattenNodeClicked(GameObject objClicked)
	{
        var fqn = objClicked.GetComponentInParent<HQuestNode>();

        // Dlc check, don't allow player to go further
        if (fqn.GetLevelData().NodeId >= 11 &&
            GameUtility.CheckForDLC(true))
            return;

		fqn.Clicked();
		var data = fqn.GetLevelData();
		
		// node is completed or available
		if (!m_service.CheckLevelCompleted(data.ID) && !m_service.IsReachableQuest(data.ID))
		{
			D.Warn(string.Format("!m_service.CheckLevelCompleted ({0}) && !m_service.IsReachableQuest ({0})", data.ID));
			return;
		}
		
		if (m_flattened_nodes.ContainsKey(data.ID))
		{
			var node = m_flattened_nodes[data.ID];
			float value = 0.0f; 
			value = CheckCamBounds((float)(EvbeDor.EvbeDorUtilities.RootScreenWidth()/2 + (-MAP_WIDTH/2.0f - node.gameObject.transform.localPosition.x)));

			var to = new Vector3(value,m_foremostground.transform.localPosition.y, m_foremostground.transform.localPosition.z);

			this.StartTask(MapMove(m_foremostground.transform.localPosition, to, 3.0f));
		}
		
		// set current node data
		QuestStatus.m_currentlID = data.ID;
		
		// Shoot the reach quest clicked event
		if (m_service.IsReachedQuest(data.ID) && !m_service.GetZone().b_reached_quest_clicked)
		{
			GameUtility.GetGamePlayer().ReachQuestClicked(m_service.GetZone(), true);
		}
		
		var sprite = objClicked.GetComponent<UISprite>(); 
		// Toggled before the branch. On a second click this removes the highlight, which is why
		// the else branch doesn't toggle again.
		ToggleQuestNodeHighlight(ref sprite);
		
		// show popup node dialog
		if (m_selected_node != objClicked)
		{
			if (m_selected_node != null)
			{
				var is_sprite = m_selected_node.GetComponent<UISprite>(); 
				ToggleQuestNodeHighlight(ref is_sprite);
				
				var prev_arrow = m_selected_node.transform.parent.parent.Find("arrow");
				if (prev_arrow != null && prev_arrow.gameObject.activeSelf)
				{
					var prev_tp = prev_arrow.GetComponent<TweenPosition>();
					prev_tp.from = new Vector3(0, 90, -10);
					prev_tp.to = new Vector3(0, 80, -10);
				}
			}
			
			m_selected_node = objClicked;
			
			// objClicked is the Background inside the qst node, so parent.parent is the level's
			// base node. The dialog sits 100 above it.
			m_node_dialog.transform.localPosition = objClicked.transform.parent.parent.localPosition
						+ new Vector3(0.0f, 100.0f, -31.0f); 
			m_node_dialog.SetActive(true);
			
			m_node_dialog.transform.Find("LabelGroup/CostVar").GetComponent<UILabel>().text = data.CostStamina.ToString();
			
			var arrow = fqn.transform.parent.Find("arrow");
			if (arrow != null && arrow.gameObject.activeSelf)
			{
				var tp = arrow.GetComponent<TweenPosition>();
				tp.from = new Vector3(0, 220, -10);
				tp.to = new Vector3(0, 210, -10);
			}
		}
		else
		{
			m_node_dialog.SetActive(false);
			m_selected_node = null;

			var arrow = fqn.transform.parent.Find("arrow");
			if (arrow != null && arrow.gameObject.activeSelf)
			{
				var tp = arrow.GetComponent<TweenPosition>();
				tp.from = new Vector3(0, 90, -10);
				tp.to = new Vector3(0, 80, -10);
			}
		}
	}
	
	/// <summary>
	/// Base nodes are named by ID, so the grandparent's name is parsed as a uint. A non-numeric
	/// name makes uint.Parse throw.
	/// </summary>
	private void OnBuildingClicked(GameObject objClicked)
	{
		var iBuildingID = uint.Parse(objClicked.transform.parent.parent.name);
		
		D.Log("Unlock? " + iBuildingID + " " + m_service.CheckBuildingUnlocked(iBuildingID));
		// Check if building is unlocked
		if (m_service.CheckBuildingUnlocked(iBuildingID))
		{
			// Set Current Building ID
			QuestStatus.m_currentbID = iBuildingID;
	
			EvbeDor.Service.Get<PopupService>().ShowLevelSelect();
		}
	}
	#endregion Slider and Clicks
}
