/*
 * Gives one access point to the on-screen header, footer and squad panel. The scene registers its
 * HUD handler, footer buttons and squad display through the Init methods, and other calls are
 * forwarded to whichever of these is registered. Most forwards do nothing until their target is
 * set, but the lock, prism, squad-scene and BackToQuest calls need it already registered. Footer
 * buttons stay disabled while any named lock is held, the header title follows the selected tab,
 * and the header is refreshed whenever the app comes back to the foreground.
 */
using System.Collections;
using System.Collections.Generic;
using EvbeDor;
using UnityEngine;
using UnityExtensions;

public class HUDService : CSingleton
{
    BottomHUDButton m_bottom_handler;
    HUDHandler m_handler             = null;
    HUD m_hud                        = null;
    UnitSetTeamDisplay m_squad_handler = null;

    /// <summary>
    /// Ids of the callers that currently hold the footer lock; each id appears at most once,
    /// because Lock refuses duplicates.
    /// </summary>
    List<string> m_locks;

    public UnitSetTeamDisplay SquadHandler { get { return m_squad_handler; } }
    public HUD M_hud { get { return m_hud; } }

    public static GalnovoAction UPDATETAB;

    /// <summary>
    /// Camera depth of the squad panel: 5 while the team scene is shown and 4 otherwise, as
    /// ShowTeamScene sets it.
    /// </summary>
    public enum SquadCamDepth
    {
        Default         = 4,
        SquadScene      = 5,
    }

    public enum HUDType
    {
        Top             = 0,
        Bottom          = 1,
        Both            = 2,
    }

    void Awake()
    {
        m_locks = new List<string>();
    }
    public void InitBottomHandler( BottomHUDButton _handler )
    {
        m_bottom_handler    = _handler;
    }

    public void Init( HUDHandler handler )
    {
        m_handler           = handler;
        if( m_handler != null )
        {
            // The HUD component is read from the same GameObject as the handler; a null handler
            // leaves any earlier m_hud unchanged.
            m_hud           = m_handler.GetComponent<HUD>();
        }
    }

    public HUDHandler GetHandler()
    {
        return m_handler;
    }

    public void RefreshHUD()
    {
        if( m_hud != null )
        {
            m_hud.RefreshHUD();
        }
    }

    public void OpenHUD( bool bOpen, HUDType type = HUDType.Both )
    {
        if( m_handler == null )
            return;

        // Both shows or hides the footer first and then the header.
        if( type == HUDType.Both )
        {
            m_handler.ShowBottomHUD( bOpen );
            m_handler.ShowTopHUD( bOpen );
        }
        else if( type == HUDType.Top )
        {
            m_handler.ShowTopHUD( bOpen );
        }
        else if( type == HUDType.Bottom )
        {
            m_handler.ShowBottomHUD( bOpen );
        }
    }

    public void SetHUDTitle(string _title)
    {
        if(m_hud != null)
        {
            m_hud.SetTitle(_title);
        }
    }

    public void SetPrismLock(bool value)
    {
        m_hud.PrismLock = value;
    }

    /// <summary>
    /// A second Lock with an id already held returns false and touches nothing; otherwise the
    /// footer buttons are disabled, except as skipTab directs, and the id is recorded.
    /// </summary>
    public bool Lock(string id, HUDHandler.HUDTabs skipTab = HUDHandler.HUDTabs.AllTab)
    {
        if( m_locks.Contains( id )) {
            return false;
        }

        m_bottom_handler.ToEnableBottomButtons( false, skipTab );
        m_locks.Add( id );
        return true;
    }

    /// <summary>
    /// Any successful release re-enables the footer buttons, even when other ids are still in the
    /// list; an id that was never locked returns false.
    /// </summary>
    public bool Unlock(string id, HUDHandler.HUDTabs skipTab = HUDHandler.HUDTabs.AllTab)
    {
        if( m_locks.Contains( id ))
        {
            m_locks.Remove( id );
            D.Log( "Unlocked" );
            m_bottom_handler.ToEnableBottomButtons( true, skipTab );
            return true;
        }

        return false;
    }

	public  bool	IsLocked()
	{
         // Creates the list if a call arrives before Awake and reports unlocked in that case.
         if( m_locks == null )
        {
            m_locks = new List<string>();
            return false;
        }

        return m_locks.Count > 0;
    }

    #region Footer
    public void ChangeTab( HUDHandler.HUDTabs tab )
    {
        if( m_bottom_handler != null )
        {
            // The footer switches tab before the title is set from that tab's text key. For
            // example, the build tab shows the upper-cased gacha button text, and a tab not listed
            // here keeps the current title.
            m_bottom_handler.ChangeTab( tab );
            if( tab == HUDHandler.HUDTabs.QuestTab )
            {
                SetHUDTitle( Text.Get( "HUD_FIGHT" ) );
            }
            else if( tab == HUDHandler.HUDTabs.TeamTab )
            {
                SetHUDTitle( Text.Get( "HUD_TEAM" ) );
            }
            else if( tab == HUDHandler.HUDTabs.ShopTab )
            {
                SetHUDTitle( Text.Get( "HUD_SHOP" ) );
            }
            else if( tab == HUDHandler.HUDTabs.BuildTab )
            {
                SetHUDTitle( Text.Get( "BUTTON_GACHA" ).ToUpper() );
            }
            else if( tab == HUDHandler.HUDTabs.SocialTab )
            {
                SetHUDTitle( Text.Get( "HUD_SOCIAL" ) );
            }
            else if( tab == HUDHandler.HUDTabs.InfoTab )
            {
                SetHUDTitle( Text.Get( "HUD_INFO" ) );
            }
        }
    }

    public void TriggerQuest()
    {
        if( m_bottom_handler != null )
        {
            m_bottom_handler.TriggerQuest();
        }
    }
    public void TriggerTeam()
    {
        if( m_bottom_handler != null )
        {
            m_bottom_handler.TriggerTeam();
        }
    }
    public void TriggerShop()
    {
        if( m_bottom_handler != null )
        {
            m_bottom_handler.TriggerShop();
        }
    }
    public void TriggerGacha()
    {
        if( m_bottom_handler != null )
        {
            m_bottom_handler.TriggerGacha();
        }
    }
    public void TriggerSocial()
    {
        if( m_bottom_handler != null )
        {
            m_bottom_handler.TriggerSocial();
        }
    }
    public void TriggerInfo()
    {
        if( m_bottom_handler != null )
        {
            m_bottom_handler.TriggerInfo();
        }
    }
    #endregion
    #region Squad Frame
    public void InitSquadHandler( UnitSetTeamDisplay handler )
    {
        m_squad_handler    = handler;
    }
    public UnitSetTeamDisplay GetSquadHandler()
    {
        return m_squad_handler;
    }
    public void SetSlotActive(bool value)
    {       
        if( m_squad_handler != null )
        {
            m_squad_handler.SetActiveSlots(value);          
        }
    }                       
    public void ShowSquadFrame( bool bMoveUp )
    {
        this.StartTask(_ShowSquadFrame( bMoveUp ));
    }

    /// <summary>
    /// Polls once per frame while the frame is still sliding, so a new move never starts in the
    /// middle of a running one.
    /// </summary>
    IEnumerator         _ShowSquadFrame( bool bMoveUp )
    {
        //if it's still moving, wait for it to stop.
        while( m_squad_handler.IsSquadFrameMoving == true )
        {
            yield return null;
        }
        
        // The slider gets the inverse of bMoveUp, so ShowSquadFrame(true) passes false to
        // MoveSlider.
        m_squad_handler.MoveSlider( ( bMoveUp == false ) );
    }

    public void ShowTeamScene( bool bShow )
    {
        // Hiding the team scene also sends the squad frame through ShowSquadFrame(false).
        if( false == bShow )
        {
            ShowSquadFrame( false );
        }

        // Showing the scene raises the depth from 4 to 5 and disables the move button; hiding it
        // restores depth 4 and turns the button back on.
        int             nCamDepth   = (int)HUDService.SquadCamDepth.Default;
        if( bShow == true )   { nCamDepth   = (int)HUDService.SquadCamDepth.SquadScene;   }
        m_squad_handler.SetCamDepth( nCamDepth );
        m_squad_handler.EnableMoveButton( !bShow );
    }

    public void EnableSquadFrame( bool bEnable )
    {
        m_squad_handler.EnableSquadFrame( bEnable );
    }

    public void EnableSquadFrameClick( bool bEnable )
    {
        m_squad_handler.EnableSquadFrameClick( bEnable );
    }

    public void BackToQuest()
    {
        EnableSquadFrame( true );
        // Sets the tab and the fight title directly instead of calling ChangeTab, so the footer is
        // not told; UPDATETAB is raised afterwards so its listeners see the new tab.
        m_handler.currentTab = HUDHandler.HUDTabs.QuestTab;
        m_hud.SetTitle( Text.Get( "HUD_FIGHT" ) );
        UPDATETAB.InvokeEvent();
    }

    #endregion
    #region tutorial

    public void EnableTutorialNotification(bool value)
    {
        if( m_handler != null )
        {
            m_handler.EnableTutorialNotification( value );
        }
    }
    #endregion

    public void EnableGachaTutorialNotification(bool value)
    {
        if(m_handler != null)
        {
            m_handler.EnableGachaTutorialNotification(value);
        }
    }
    #region Alert Notification

    public void EnableNewEventBundleObject(bool value, HUDHandler.ShopTabAlertType shopTabAlertType)
    {
        if(m_handler != null)
        {
            m_handler.EnableNewEventBundleObject(value, shopTabAlertType);
        }
    }

    public void SetUnreadInboxCount(int count)
    {
        if(m_handler != null)
        {
            m_handler.SetUnreadInboxCount(count);
        }
    }

    public void UpdateUnreadInboxCount()
    {
        if(m_handler != null)
        {
            m_handler.UpdateUnreadInboxCount();
        }
    }

    public void SetPremiumCurrencyLabel(int value)
    {
        if(m_handler != null)
        {
            m_handler.SetPremiumCurrencyLabel(value);
        }
    }

    public void SetCurrencyLabel(int value)
    {
        if(m_handler != null)
        {
			m_handler.SetCurrencyLabel(value);
        }
    }

    public void UpdateMissionLogCount(int count)
    {
        if(m_handler != null)
        {
            m_handler.UpdateMissionLogCount(count);
        }
    }
    #endregion

    private void OnApplicationFocus(bool focusStatus)
    {
        if(focusStatus)
        {
			// Regaining focus refreshes the header.
			RefreshHUD();
        }
    }

    private void OnApplicationPause(bool pause)
    {
        if(!pause)
        {
			// Resuming from pause records a login with analytics before the header refresh.
			AnalyticsManager.trackLogin();
			RefreshHUD();
        }
    }
}
