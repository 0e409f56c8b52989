/*
 * Connects TeamMenuItem's static events to the SquadSetup component on the parent object and shows
 * stat totals for the selected formation. It subscribes in OnEnable and unsubscribes in OnDisable.
 * A team selection stores the index, pushes it to SquadSetup, adds up cost, HP, recovery and
 * per-element attack over the five slots, then refreshes the labels and the scroll indicator text.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class TeamSetupControlLayer : MonoBehaviour
{
    #region member variables

    public GameObject scrollIndicator;
    
    private int m_currentSelectedTeam;

  private int m_teamCost;
  private int m_HP;
  private int m_recovery;
  private int m_blueAttack;
  private int m_redAttack;
  private int m_greenAttack;
  private int m_yellowAttack;
  private int m_purpleAttack;
    #endregion

    [SerializeField]
    private UILabel m_labelTeamCost;

    [SerializeField]
    private UILabel m_labelTeamHP;

    [SerializeField]
    private UILabel m_labelPurpleAttack;

    [SerializeField]
    private UILabel m_labelYellowAttack;

    [SerializeField]
    private UILabel m_labelBlueAttack;

    [SerializeField]
    private UILabel m_labelGreenAttack;

    [SerializeField]
    private UILabel m_labelRedAttack;

    [SerializeField]
    private UILabel m_labelRecovery;

    private void OnEnable()
    {
        // Removing a freshly built delegate in OnDisable matches these, because delegates with the
        // same target and method compare equal.
        TeamMenuItem.OnFormationSlotClicked += new GalnovoAction(OnFormationSlotClicked);
        TeamMenuItem.OnFormationSlotHeld += new GalnovoAction(OnFormationSlotHeld);
        TeamMenuItem.OnTeamMenuSelected += new GalnovoAction(OnTeamMenuSelected);
    }

    private void OnDisable()
    {
        TeamMenuItem.OnFormationSlotClicked -= new GalnovoAction(OnFormationSlotClicked);
        TeamMenuItem.OnFormationSlotHeld -= new GalnovoAction(OnFormationSlotHeld);
        TeamMenuItem.OnTeamMenuSelected -= new GalnovoAction(OnTeamMenuSelected);

    }

    void Start()
    {
    }

    void Update()
    {
    }

    #region events 

    /// <summary>
    /// param[0] is the card's m_currentIndex and param[1] is the slot's Button object. The parent's
    /// name is the Formation/{i} box, so it parses to the slot position; a non-numeric name makes
    /// Convert.ToInt32 throw.
    /// </summary>
    private void OnFormationSlotClicked(params object[] param)
    {
        int index = (int)param[0];
        GameObject formationSlot = (GameObject)param[1];
        int teamIndex = Convert.ToInt32(formationSlot.transform.parent.name);
        transform.parent.GetComponent<SquadSetup>().OnFormationSlotClicked(index, teamIndex);
    }

    /// <summary>
    /// Same unpacking as the click handler, forwarded to SquadSetup's hold handler.
    /// </summary>
    private void OnFormationSlotHeld(params object[] param)
    {
        int index = (int)param[0];
        GameObject formationSlot = (GameObject)param[1];
        int teamIndex = Convert.ToInt32(formationSlot.transform.parent.name);
        transform.parent.GetComponent<SquadSetup>().OnFormationSlotHeld(index, teamIndex);
    }


    #endregion

    #region button callbacks

    /// <summary>
    /// param[1] is the card's m_curIdx; every card raises this event when it enters the selector's
    /// range.
    /// </summary>
    void OnTeamMenuSelected(params object[] param)
    {
        m_currentSelectedTeam = (int)param[1];
        SquadSetup squadSetup = transform.parent.GetComponent<SquadSetup>();

        squadSetup.M_currentSelectedTeam = m_currentSelectedTeam;

        CalculateTeamStats();//Simple logic to calculate attacks and all that

        UILabel label = scrollIndicator.GetComponentInChildren<UILabel>();

        // For team 3 the indicator reads "Formation No. : 3".
        label.text = string.Format("Formation No. : {0}", m_currentSelectedTeam);
    }

    void onResetPressed()
    {
        transform.parent.GetComponent<SquadSetup>().ResetCurrentFormation();
    }

    void onBackPressed()
    {
        transform.parent.GetComponent<SquadSetup>().OnTeamBackButtonPressed(m_currentSelectedTeam);
    }


    #endregion

    /// <summary>
    /// All totals are zeroed first so that selecting another team does not add to the old numbers.
    /// Example: slots holding a red unit with attack 100, a red one with 50 and a blue one with 80
    /// give red 150 and blue 80. Ids of 0 are skipped. Units are looked up by id string, so an id
    /// missing from the inventory throws KeyNotFoundException. An element outside the five only
    /// logs a warning, but its cost, HP and recovery still count.
    /// </summary>
    private void CalculateTeamStats()
    {
        //Team info bar calculation
        m_teamCost = 0;
        m_HP = 0;
        m_recovery = 0;
        m_blueAttack = 0;
        m_redAttack = 0;
        m_greenAttack = 0;
        m_yellowAttack = 0;
        m_purpleAttack = 0;

        GamePlayer gamePlayer = GameUtility.GetGamePlayer();
        Dictionary<string, Unit> unitInventory = gamePlayer.GetAllUnits();

        //Select team at specific point
        List<int> currentTeam = GameUtility.GetGamePlayer().formations[m_currentSelectedTeam];

        //Calculation goes here
        int squadSize = 5;
        Unit currentUnit = null;
        MUnit currentMasterData = null;
        int currentUnitID = 0;
        for (int i=0; i<squadSize; ++i)
        {
            currentUnitID = currentTeam[i];
            if (currentUnitID == 0)
                continue;

            currentUnit = unitInventory[currentUnitID.ToString()];
            currentMasterData = currentUnit.getMetaUnit();

            m_teamCost += currentMasterData.Cost;
            m_HP += currentUnit.GetTotalHP();
            m_recovery += currentUnit.GetTotalRecovery();
            switch (currentMasterData.UnitElement)
            {
                case MUnit.enumUnitElement.eRED:
                    m_redAttack += currentUnit.GetTotalAttack();
                    break;
                case MUnit.enumUnitElement.eGREEN:
                    m_greenAttack += currentUnit.GetTotalAttack();
                    break;
                case MUnit.enumUnitElement.eBLUE:
                    m_blueAttack += currentUnit.GetTotalAttack();
                    break;
                case MUnit.enumUnitElement.ePURPLE:
                    m_purpleAttack += currentUnit.GetTotalAttack();
                    break;
                case MUnit.enumUnitElement.eYELLOW:
                    m_yellowAttack += currentUnit.GetTotalAttack();
                    break;
                default:
                    D.Warn("Element Doesn't Exist");
                    break;
            }
        }
        RefreshStatDisplay();
    }

    /// <summary>
    /// Copies each total into its label.
    /// </summary>
    private void RefreshStatDisplay()
    {
        //Cost Display
        m_labelTeamCost.text = m_teamCost.ToString();
        m_labelTeamHP.text = m_HP.ToString();
        m_labelPurpleAttack.text = m_purpleAttack.ToString();
        m_labelYellowAttack.text = m_yellowAttack.ToString();
        m_labelBlueAttack.text = m_blueAttack.ToString();
        m_labelGreenAttack.text = m_greenAttack.ToString();
        m_labelRedAttack.text = m_redAttack.ToString();
        m_labelRecovery.text = m_recovery.ToString();
    }
}
