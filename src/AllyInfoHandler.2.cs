/*
 * Holds editor-assigned labels for a player and a bot. The only behavior is OnCancelClicked, which
 * closes the topmost popup; Awake and OnProfileClicked have empty bodies.
 */
using EvbeDor;
using ResponsePackets;
using UnityEngine;

public class AllyInfoHandler : MonoBehaviour
{
    #region UI_COMPONENTS


    [SerializeField]
    private UILabel m_playerName;
    [SerializeField]
    private UILabel m_playerID;
    [SerializeField]
    private UILabel m_playerLevel;

    [SerializeField]
    private UILabel m_botName;
	[SerializeField]
	private UILabel m_botLev;
	[SerializeField]
	private UILabel m_botSkillLev;
	[SerializeField]
	private UILabel m_botType;
	[SerializeField]
	private UILabel m_botHp;
	[SerializeField]
	private UILabel m_botAtk;
	[SerializeField]
	private UILabel m_botRec;

    #endregion

    void Awake()
    {
    }

    /////// OUT INTERFACE ///////
    private void OnProfileClicked()
    {
    }

    private void OnCancelClicked()
    {
        Service.Get<PopupService>().CloseTopestPopup();
    }
}
