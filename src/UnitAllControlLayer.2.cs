/*
 * Drives the all-units screen in three modes set through PanelControl.ACTIVATE_SCREEN: 0 for the
 * overall list, 1 for evolve and 2 for enhance. Tapping or holding a unit cell leads, by mode, to
 * the evolve or enhance layer in m_nextLayer or to the unit detail view. The m_nextLayer index
 * matches the mode number. An empty cell opens the inventory capacity purchase instead. Handlers
 * are attached in OnEnable and removed in OnDisable. The HUD and tutorial services cached in Awake
 * drive the tutorial gating that blocks hold and back actions during the level-up and evolve
 * tutorial steps.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using EvbeDor;
using EvbeDor.Analytics;

public class UnitAllControlLayer : MonoBehaviour
{
    [SerializeField] private GameObject m_unitsololayer;
    [SerializeField] private GameObject m_curLayer;
    [SerializeField] private GameObject m_sellbtn;
    [SerializeField] private UnitSoloDisplay m_usd;
    [SerializeField] private UILabel m_inventoryCapacityLabel;
    [SerializeField] private UILabel m_title;
    [SerializeField] private UnitDynamicListHandler m_unitDynamicList;
    [SerializeField] private Animation m_animation;
    [SerializeField] private TutorialControl m_controlbuttons;
    [SerializeField] private UnitEvolutionMaterialList m_evolveMatList;
    [SerializeField] private GameObject m_backButton;
    [SerializeField] private GameObject m_sortButton;
    [SerializeField] private GameObject[] m_nextLayer;

    private UnitDragContent m_prev;
    
    private int m_index;
    private int m_screen;
    private HUDService m_service;
    private TutorialService m_tutorial;
    private bool tutorial;

    /// <summary>
    /// Gate for opening the detail view from the overall list. LaunchDetail clears it, and OnEnable
    /// or any BACK_TO_ALL sets it again, so overall-mode taps are ignored between a launch and the
    /// next return.
    /// </summary>
    private bool m_unitdetail;

    /// <summary>
    /// Raised to return from the detail view; this layer listens to re-arm m_unitdetail and hands
    /// it to the detail view as its callback.
    /// </summary>
    public static GalnovoAction BACK_TO_ALL;
    /// <summary>
    /// Raised after the detail view opens, carrying the chosen unit and the list's last sort order.
    /// </summary>
    public static GalnovoAction VIEW_UNITS;

    /// <summary>
    /// True only while the tutorial has not reached EVOLVE_COMPLETE and evolve or enhance mode is
    /// active; overall mode (0) never counts as tutorial.
    /// </summary>
    public bool Tutorial { get { tutorial = (int)m_tutorial.CurrentTutorialStep < (int)TutorialService.TUTORIALSTEP.EVOLVE_COMPLETE && m_screen != 0; return tutorial; } }  

    /// <summary>
    /// Shows owned units against capacity, e.g. 48 units with a cap of 60 gives "48/60"; skipped
    /// when no label is assigned.
    /// </summary>
    void UpdateInventory()
    {
        int inventoryupdate = GameUtility.GetGamePlayer().GetAllUnits().Count;
        int inventorycap = GameUtility.GetGamePlayer().GetTotalUnitInventoryCapacityCap();
        if(m_inventoryCapacityLabel)
        {
            m_inventoryCapacityLabel.text = inventoryupdate + "/" + inventorycap;
        }
    }

    void EnableUnitDetail( params object[] data )
    {
        m_unitdetail = true;
    }

    void OnEnable()
    {
        ShopService.OnIAPListOpen += OnIAPListLaunch;
        DragContent.OnUnitSelected += OnUnitSelected;
        DragContent.OnUnitHold += OnUnitHold;
        ShopService.OnServiceClose += OnServiceClose;
        PanelControl.ACTIVATE_SCREEN += OnActiveScreen;

        // Listening to its own static action lets any raiser of BACK_TO_ALL re-enable detail
        // launches.
        BACK_TO_ALL += EnableUnitDetail;

        ADUtilServiceManager.onAndroidBackClicked += OnAndroidBack;

        // Re-arms detail launches on each show, so a launch that cleared the flag before the layer
        // was hidden does not block taps.
        m_unitdetail = true;
    }

    void OnDisable()
    {
        ShopService.OnIAPListOpen -= OnIAPListLaunch;
        DragContent.OnUnitSelected -= OnUnitSelected;
        DragContent.OnUnitHold -= OnUnitHold;
        ShopService.OnServiceClose -= OnServiceClose;
        PanelControl.ACTIVATE_SCREEN -= OnActiveScreen;

        BACK_TO_ALL -= EnableUnitDetail;

        ADUtilServiceManager.onAndroidBackClicked -= OnAndroidBack;
    }

    void Awake()
    {
        m_service = Service.Get<HUDService>();
        m_tutorial = Service.Get<TutorialService>();
    }

    void SetUsed( bool use )
    {
        if(use)
        {
            m_prev.Image.color = Color.grey;
        }
        else
        {
            m_prev.Image.color = Color.white;
        }
    }

    /// <summary>
    /// Refreshes the capacity label when a shop service closes, so a bought capacity increase shows
    /// at once.
    /// </summary>
    void OnServiceClose( params object[] data )
    {
        UpdateInventory();
    }

    /// <summary>
    /// data[0] must be the mode as a boxed int. The sell button appears only in overall mode. The
    /// unit list gets the mode before it refreshes, so it rebuilds for the new mode.
    /// </summary>
    void OnActiveScreen( params object[] data )
    {
        m_screen = (int) data [ 0 ];

        if(m_screen != 0)
        {
            m_sellbtn.SetActive( false );
        }
        else
        {
            m_sellbtn.SetActive( true );
        }

        m_unitDynamicList.screen = m_screen;
        m_unitDynamicList.Refresh();
        m_controlbuttons.m_screen = m_screen;

        // Modes outside 0 to 2 keep the previous title.
        if(m_title != null)
        {
            if (m_screen == 1)
            {
                m_title.SetLocalizedText("BM_UEVL_TITLE");
            }
            else if (m_screen == 2)
            {
                m_title.SetLocalizedText("BM_UEL_TITLE");
            }
            else if (m_screen == 0)
            {
                m_title.SetLocalizedText("BM_UOL_OVERALL_TITLE");
            }
        }
    }

    /// <summary>
    /// param[1] is the held unit; null marks an empty slot, which opens the capacity purchase
    /// instead.
    /// </summary>
    void OnUnitHold( params object[] param )
    {
        if((Unit)param[1] == null)
        {
            Service.Get<ShopService>().ShopButtonIncreaseUnitInventoryCapacity(string.Empty);
            return;
        }

        // Holds are ignored while the tutorial waits on the level-up step in enhance mode or the
        // evolve step in evolve mode. Unlike a tap, a hold opens the detail view in any mode and
        // does not check m_unitdetail.
        if((m_tutorial.CurrentTutorialStep == TutorialService.TUTORIALSTEP.LEVELUP && m_screen == 2) ||
                (m_tutorial.CurrentTutorialStep == TutorialService.TUTORIALSTEP.EVOLVE && m_screen == 1))
            {
                return;
            }
            
        //do unit detail view initialization here
        this.StartTask( LaunchDetail(BACK_TO_ALL, unit: ( ( Unit )param [ 1 ] ), orderType: m_unitDynamicList.LastSortOrder ) );
    }
    /// <summary>
    /// Grants 10 of evolution item 5, 1 of item 10 and 10000 coins, the same amounts the
    /// TransitToEvolve popup lists. It logs the gold as a tutorial earning, then refreshes the
    /// material list so the new stock shows.
    /// </summary>
    void TutorialGifts()
    {
        GamePlayer player = GameUtility.GetGamePlayer();
        player.AddEvolutionItem(5u, 10, false);
        player.AddEvolutionItem(10u, 1, false);
        player.AddCoins(10000u, false);
        AnalyticsManager.trackResourceEarning(TrackingConstants.EARN_EVENT.TUTORIAL, TrackingConstants.RESOURCE_TYPE.GOLD, 10000, false);

        if (m_evolveMatList != null)
            m_evolveMatList.Refresh();
    }

    /// <summary>
    /// Tags the purchase as launched from the team scene, then opens the shop limited to IAP items
    /// on the team tab.
    /// </summary>
    void OnIAPListLaunch( params object[] param )
    {
        var iapService = Service.Get<IAPService>();
        iapService.launchLocation = "team_scene"; 

        var popUpService = Service.Get<PopupService>();
        popUpService.ShowShopPopup(ShopState.ShopStateIAPOnly, HUDHandler.HUDTabs.TeamTab);
    }

    /// <summary>
    /// param[0] is the tapped cell and param[1] its unit; the unit is stored in
    /// UnitSoloDisplay.unitdata, where DetailDisplay later reads it.
    /// </summary>
    void OnUnitSelected( params object[] param )
    {
        if((Unit)param [ 1 ] == null)
        {
            Service.Get<ShopService>().ShopButtonIncreaseUnitInventoryCapacity(string.Empty);
            return;
        }
        
        Unit unit = ( Unit )param [ 1 ];
        if(unit == null)
        {
            D.Warn("Warning Unit cannot be found", false);
            return;
        }

        UnitSoloDisplay.unitdata = unit;
        if(m_screen == 2) //enhance
        {
            // The enhance layer receives the unit before the transition starts, and the bottom HUD
            // bar is switched off.
            m_nextLayer [ m_screen ].GetComponent<UnitEnhanceControlLayer>().InitUnitDisplay(unit);
            Service.Get<HUDService>().OpenHUD ( false, HUDService.HUDType.Bottom );
            this.StartTask ( TransitToEnhance() );
        }
        else if (m_screen == 1)
        {
            this.StartTask ( TransitToEvolve( ( Unit )param [ 1 ] ) ); //no need to do anything, nextlayer prepared itself.
        }
        else if (m_screen == 0 && m_unitdetail)
        {
            // Clears the new badge on the tapped cell, when it has a UnitScrollListItem, and the
            // unit's isNew flag before opening the detail.
            DragContent dupeCheck = ( DragContent )param [ 0 ];
            if(dupeCheck)
            {
                UnitScrollListItem newDupCheck = dupeCheck.gameObject.GetComponent<UnitScrollListItem>();
                if(newDupCheck != null)
                    newDupCheck.DisableNew();
            }
            unit.isNew = false;

            this.StartTask( LaunchDetail ( BACK_TO_ALL, unit: ( ( Unit )param [ 1 ] ), orderType: m_unitDynamicList.LastSortOrder ) );
        }
    }
    /// <summary>
    /// Disarms m_unitdetail, then waits for the unit's NB assets to load. It then opens the
    /// swipeable detail view with the callback and raises VIEW_UNITS. unit must be non-null because
    /// its unit_id is read.
    /// </summary>
    IEnumerator LaunchDetail( GalnovoAction callback = null, bool swipe = true, Unit unit = null, OrderType orderType = OrderType.ATK )
    {
        m_unitdetail = false;
        UnitAssetService unit_loader = Service.Get<UnitAssetService>();
        // Waiting here keeps the detail view from opening before the unit's assets are loaded.
        yield return this.StartTask( unit_loader.loadSingleUnitFlow( unit.unit_id, UnitBundleLoader.UNIT_ASSET_TYPE.NB, false, false ) ).UntilDone;
        GameUtility.LaunchUnitDetailDisplaySwipe(callback, swipe);
        VIEW_UNITS.InvokeEvent( unit, orderType );
        yield return null;
    }
    /// <summary>
    /// Hides the tutorial dialogue and plays the level-up transition to its end. It advances the
    /// tutorial when in tutorial, then hides this layer and unlocks the HUD with the tutorial key.
    /// </summary>
    IEnumerator TransitToEnhance()
    {
        m_tutorial.HideDialogue(true, false);
        yield return m_animation.PlayAnimationToEnd("Transition_Levelup", true, this);
        // Tutorial is read after the animation, so it reflects the mode and tutorial step at that
        // moment.
        if (this.Tutorial)
        {
            m_tutorial.HideDialogue(false, true);
            m_tutorial.ForwardProgress();
        }

        this.gameObject.SetActive(false);
        m_service.Unlock( m_tutorial.KEY );
    }

    /// <summary>
    /// Plays the evolve transition. In tutorial the HUD stays locked and a reward popup appears,
    /// and confirming it grants the items through TutorialGifts and logs a first-time team event.
    /// Outside tutorial the HUD is unlocked.
    /// </summary>
    IEnumerator TransitToEvolve( Unit unit )
    {
        m_tutorial.HideDialogue(true, false);
        yield return m_animation.PlayAnimationToEnd("Transition_Evolve", true, this);
        if (this.Tutorial)
        {
            m_tutorial.HideDialogue(false, true);
            m_tutorial.ForwardProgress();

            // These rewards are only displayed; the items are granted by TutorialGifts when the
            // popup is confirmed.
            var rewards = new[] 
            {
                new CustomReward(CustomReward.RewardType.EVOLVE_MATERIAL, 10, new EvolutionItem(5u)),
                new CustomReward(CustomReward.RewardType.EVOLVE_MATERIAL, 1, new EvolutionItem(10u)),
                new CustomReward(CustomReward.RewardType.GOLD, 10000, null),
            };
            Service.Get<PopupService>().ShowGeneralPopupReward(Text.Get("POPUP_REWARD_TITLE"), Text.Get("POPUP_REWARD_DESC"), rewards, Text.Get("BUTTON_OK"), (action) => { TutorialGifts(); AnalyticsManager.trackFirstTimeUserTeamExperience(14, "confirmed_materials_received"); }, true);
        }
        else
        {
            m_service.Unlock(m_tutorial.KEY);
        }

        this.gameObject.SetActive(false);
    }

    /// <summary>
    /// Back works in overall mode always. In enhance or evolve mode it is blocked while the
    /// tutorial waits on that mode's step: LEVELUP for enhance, EVOLVE for evolve.
    /// </summary>
    void OnAndroidBack()
    {
        if((m_tutorial.CurrentTutorialStep != TutorialService.TUTORIALSTEP.LEVELUP && m_screen == 2)
           ||
           (m_tutorial.CurrentTutorialStep != TutorialService.TUTORIALSTEP.EVOLVE && m_screen == 1)
           ||
           m_screen == 0)
        {
            OnBack();
        }
    }

    void OnBack()
    {
        m_service.ShowSquadFrame( true );
        m_animation.TryPlayClip("Transition_AllBots_back");
    }

    /// <summary>
    /// In evolve or enhance mode, activates the m_nextLayer entry at the mode's index when present.
    /// It then swaps the solo layer for the current layer and hides this one.
    /// </summary>
    void Select()
    {
        if(m_screen != 0)
        {
            if(m_nextLayer[m_screen] != null)
                m_nextLayer [ m_screen ].SetActive ( true ); //enhance/evolve
        }

        m_unitsololayer.SetActive ( false );
        m_curLayer.SetActive ( true );

        this.gameObject.SetActive ( false );
    }

    /// <summary>
    /// Every m_nextLayer element is dereferenced here, so none may be null for this to reach
    /// SetActive(true).
    /// </summary>
    void OverallDisplay()
    {
        foreach(GameObject go in m_nextLayer)
        {
            go.SetActive(false);
        }

        this.gameObject.SetActive(true);
    }

    void SellDisplay()
    {
        AnalyticsManager.trackViewCount("SELL_PAGE");
        m_animation.TryPlayClip("Transition_Sell");
    }

    /// <summary>
    /// Same steps as Select, fixed to the evolve layer at index 1 whatever the mode.
    /// </summary>
    void EvolveDisplay()
    {
        m_unitsololayer.SetActive ( false );
        m_curLayer.SetActive ( true );

        if(m_nextLayer[1] != null)
            m_nextLayer [ 1 ].SetActive ( true ); //enhance/evolve

        this.gameObject.SetActive ( false );
    }

    /// <summary>
    /// Same steps as Select for the enhance layer at index 2, plus switching off the bottom HUD bar
    /// as an enhance-mode tap does.
    /// </summary>
    void EnhanceDisplay()
    {
        m_unitsololayer.SetActive ( false );
        m_curLayer.SetActive ( true );

        if(m_nextLayer[2] != null)
            m_nextLayer [ 2 ].SetActive ( true ); //enhance/evolve

        this.gameObject.SetActive ( false );

        Service.Get<HUDService>().OpenHUD( false, HUDService.HUDType.Bottom );
    }

    /// <summary>
    /// Reopens the detail view for the unit last stored in UnitSoloDisplay.unitdata, using the
    /// list's current sort order.
    /// </summary>
    void DetailDisplay()
    {
        this.StartTask( LaunchDetail( BACK_TO_ALL, unit: UnitSoloDisplay.unitdata, orderType: m_unitDynamicList.LastSortOrder ) );
    }

    /// <summary>
    /// Raising BACK_TO_ALL also re-arms m_unitdetail here while this layer is enabled.
    /// </summary>
    void CancelDisplay()
    {
        m_unitsololayer.SetActive ( false );
        m_curLayer.SetActive ( true );

        BACK_TO_ALL.InvokeEvent();
    }
}
