/*
 * Central access point to the HUD. It holds the HUD handler, the bottom button bar and the squad
 * display, which scene objects register through the Init methods, and it forwards calls to them.
 * Most forwarding methods do nothing when their target is not registered yet. A lock list keyed by
 * string disables the bottom buttons while any lock is held and re-enables them when the last lock
 * is released. Regaining focus or resuming the app refreshes the HUD.
 */
using System.Collections;

using UnityEngine;
using UnityExtensions;
using EvbeDor;

public class HUDService : CSingleton
{
    BottomHUDButton             m_bottom_handler;
    HUDHandler                  m_handler;
    HUD                         m_hud;
    UnitSetTeamDisplay          m_squad_handler;
    public static GalnovoAction    UPDATETAB;
    
    System.Collections.Generic.List<string> m_locks;

    /// <summary>
    /// Camera depths for the squad display: 5 while the team scene is shown and 4 otherwise.
    /// </summary>
    public enum SquadCamDepth
    {
        Default = 4,
        SquadScene = 5,
    }

    public enum HUDType
    {
        Top,
        Bottom,
        Both,
    }
    public HUD M_hud{get{return m_hud;}}

    public HUDService() : base()
    {
    }

    void Awake()
    {
        m_locks = new System.Collections.Generic.List<string>();
    }

    public void InitBottomHandler(BottomHUDButton _handler)
    {
        m_bottom_handler = _handler;
    }
    public void Init(HUDHandler handler)
    {
        m_handler = handler;

        if(m_handler != null)
        {
            // The HUD component is taken from the handler's object, so m_hud stays null when no
            // handler is given.
            m_hud = m_handler.GetComponent<HUD>();
        }
    }

    public HUDHandler GetHandler()
    {
        return m_handler;
    }

    public void RefreshHUD()
    {
        if(m_hud != null)
        {
            m_hud.RefreshHUD();
        }
    }

    public void OpenHUD(bool bOpen, HUDType type)
    {
        if(m_handler == null) return;

        if(type == HUDType.Both)
        {
            m_handler.ShowBottomHUD(bOpen);
            m_handler.ShowTopHUD(bOpen);
        }
        else if(type == HUDType.Top)
        {
            m_handler.ShowTopHUD(bOpen);
        }
        else if(type == HUDType.Bottom)
        {
            m_handler.ShowBottomHUD(bOpen);

        }
    }

    public void SetHUDTitle(string _title)
    {
        if(m_hud != null)
        {
            m_hud.SetTitle(_title);
        }
    }

    /// <summary>
    /// Requires Init to have set m_hud first.
    /// </summary>
    public void SetPrismLock(bool value)
    {
        m_hud.PrismLock = value;
    }


    /// <summary>
    /// Each id can hold one lock; calling Lock again with the same id returns false and changes
    /// nothing. InitBottomHandler must have run first.
    /// </summary>
    public bool Lock(string id)
    {
        if(m_locks.Contains(id)) 
            return false;
        m_bottom_handler.ToEnableBottomButtons(false);
        m_locks.Add(id);
        return true;
    }
    
    /// <summary>
    /// Returns false when the id holds no lock.
    /// </summary>
    public bool Unlock(string id)
    {
        if(m_locks.Contains(id))
        {
            m_locks.Remove(id);
            D.Warn("Unlocked");
            // Buttons are re-enabled once no locks remain.
            if(m_locks.Count == 0)
                m_bottom_handler.ToEnableBottomButtons(true);
            return true;
        }
        return false;
    }

    /// <summary>
    /// Creates the list if it is missing and reports unlocked in that case.
    /// </summary>
    public bool IsLocked()
    {
        if(m_locks == null)
        {
            m_locks = new System.Collections.Generic.List<string>();
            return false;
        }

        return m_locks.Count > 0;
    }


    public void ChangeTab(HUDHandler.HUDTabs tab)
    {
        if(m_bottom_handler != null)
        {
            m_bottom_handler.ChangeTab(tab);
        }
    }

    public void TriggerQuest()
    {
        if(m_bottom_handler != null)
        {
            m_bottom_handler.TriggerQuest();
        }
    }

    public void TriggerTeam()
    {
        if(m_bottom_handler != null)
        {
            m_bottom_handler.TriggerTeam();
        }
    }

    public void TriggerShop()
    {
        if(m_bottom_handler != null)
        {
            m_bottom_handler.TriggerShop();
        }
    }

    public void TriggerGacha()
    {
        if(m_bottom_handler != null)
        {
            m_bottom_handler.TriggerGacha();
        }
    }

    public void TriggerSocial()
    {
        if(m_bottom_handler != null)
        {
            m_bottom_handler.TriggerSocial();
        }
    }


    public void TriggerInfo()
    {
        if(m_bottom_handler != null)
        {
            m_bottom_handler.TriggerInfo();
        }
    }

    // EOF HUD CONTROL


    // START SQUAD CONTROL
    public void InitSquadHandler(UnitSetTeamDisplay handler)
    {
        m_squad_handler = handler;
    }

    public UnitSetTeamDisplay GetSquadHandler()
    {
        return m_squad_handler;
    }

    public void SetSlotActive(bool value)
    {
        if(m_squad_handler != null)
        {
            m_squad_handler.SetActiveSlots(value);
        }
    }

    public void ShowSquadFrame (bool bMoveUp)
    {
        this.StartTask(_ShowSquadFrame(bMoveUp));
    }

    /// <summary>
    /// Waits for any slide in progress to finish before starting the next one, so moves do not
    /// overlap.
    /// </summary>
    IEnumerator _ShowSquadFrame(bool bMoveUp)
    {
        while(m_squad_handler.IsSquadFrameMoving)
        {
            yield return null;
        }

        m_squad_handler.MoveSlider(!bMoveUp);
    }

    /// <summary>
    /// Hiding the team scene also slides the squad frame and restores depth 4 with the move button
    /// enabled. Showing it sets depth 5 and disables the move button.
    /// </summary>
    public void ShowTeamScene(bool bShow)
    {
        if(!bShow) ShowSquadFrame(false);
        
        int camDepth = (int) SquadCamDepth.Default;
        if(bShow) camDepth = (int) SquadCamDepth.SquadScene;

        m_squad_handler.SetCamDepth(camDepth);
        m_squad_handler.EnableMoveButton(!bShow);
    }

    public void EnableSquadFrame(bool bEnable)
    {
        m_squad_handler.EnableSquadFrame(bEnable);
    }

    public void EnableSquadFrameClick(bool bEnable)
    {
        m_squad_handler.EnableSquadFrameClick(bEnable);
    }

    /// <summary>
    /// The tab and title are set before UPDATETAB is raised, so listeners see the quest tab.
    /// </summary>
    public void BackToQuest()
    {
        EnableSquadFrame(true);

        m_handler.m_current_tab = HUDHandler.HUDTabs.QuestTab;
        m_hud.SetTitle(Text.Get("HUD_FIGHT", TextSubjectVerbAgreement.SINGULAR));

        HUDService.UPDATETAB.InvokeEvent();
    }
    // END SQUAD CONTROL

    public void EnableTutorialNotification(bool value)
    {
        if(m_handler != null)
        {
            m_handler.EnableTutorialNotification(value);
        }
    }

	public void EnableGachaTutorialNotification(bool value)
	{
		if(m_handler != null)
		{
			m_handler.EnableGachaTutorialNotification(value);
		}
	}
    public void EnableNewEventBundleObject(bool value)
    {
        if(m_handler != null)
        {
            m_handler.EnableNewEventBundleObject(value);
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

    #region Mission log

    public void UpdateMissionLogCount(int count)
    {
        if(m_handler != null)
        {
            m_handler.UpdateMissionLogCount(count);
        }
    }

    #endregion


    void OnApplicationFocus(bool focusStatus)
    {
        if(focusStatus == true)
        {
            RefreshHUD();
        }
    }

    /// <summary>
    /// On resume a login is tracked and the HUD is refreshed; gaining focus refreshes it as well,
    /// so both can run when the user returns to the app.
    /// </summary>
    void OnApplicationPause(bool pause)
    {
        if(pause == false)
        {
            AnalyticsManager.trackLogin();
            RefreshHUD();

        }
    }

	//EOF
}
