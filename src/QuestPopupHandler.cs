/*
 * Drives a quest start popup. Awake hides the play button and clears its background sprite,
 * SetStarLevel paints up to three star sprites, and the click handlers either load the battle
 * scene or close the popup. When m_hack is true, play instead raises the static MissionComplete
 * event and closes the popup without loading a scene.
 */
using UnityEngine;
using EvbeDor;
using UnityExtensions;

public class QuestPopupHandler : MonoBehaviour
{
    [SerializeField]
    UILabel m_questTitle;
    [SerializeField]
    UILabel m_questDescription;
    [SerializeField]
    UISprite m_prevStar1;
    [SerializeField]
    UISprite m_prevStar2;
    [SerializeField]
    UISprite m_prevStar3;

    [SerializeField]
    UISprite m_star1;
    [SerializeField]
    UISprite m_star2;
    [SerializeField]
    UISprite m_star3;

    [SerializeField]
    UIButton m_playButton;

    bool m_hack;

    /// <summary>
    /// Backing delegate for MissionComplete; the event's add and remove go straight to this static
    /// field, so subscribers are shared by every instance.
    /// </summary>
    static GalnovoAction s_missionComplete;

    public static event GalnovoAction MissionComplete
    {
        add
        {
            s_missionComplete += value;
        }

        remove
        {
            s_missionComplete -= value;
        }
    }

    void Awake()
    {
        m_playButton.gameObject.SetActive(false);
        m_playButton.transform.FindChild("Background").GetComponent<UISprite>().spriteName = string.Empty;
    }

    void OnClickPlay()
    {
        if (m_hack)
        {
            s_missionComplete.InvokeEvent();
            Service.Get<PopupService>().CloseTopestPopup();
            return;
        }

        D.Log.Invoke("Getting scene service");
        SceneService ss = Service.Get<SceneService>();
        ss.LoadScene(ss.BattleScene, string.Empty);
    }

    void OnClickClose()
    {
        Service.Get<PopupService>().CloseTopestPopup();
    }

    /// <summary>
    /// Stars are reset to inactive, then the first n are lit. Example: 2 lights star1 and star2 and
    /// leaves star3 inactive; 0, a negative number or a number above 3 leaves all three inactive.
    /// Nothing changes if any star is unassigned.
    /// </summary>
    public void SetStarLevel(int stars)
    {
        if (m_star1 == null || m_star2 == null || m_star3 == null)
        {
            return;
        }

        m_star1.spriteName = "star_inactive";
        m_star2.spriteName = "star_inactive";
        m_star3.spriteName = "star_inactive";
        switch (stars)
        {
            case 3:
                m_star3.spriteName = "star_active";
                m_star2.spriteName = "star_active";
                m_star1.spriteName = "star_active";
                break;
            case 2:
                m_star2.spriteName = "star_active";
                m_star1.spriteName = "star_active";
                break;
            case 1:
                m_star1.spriteName = "star_active";
                break;
            default:
                break;
        }
    }
}
