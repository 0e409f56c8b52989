/*
 * Holds the top and bottom HUD panels and their notice badges, and hands itself to HUDService in
 * Awake so other code reaches it through that service. Callers show or hide panels, toggle
 * notices, set unread-inbox and mission counts, and animate the currency labels; HUD reads
 * m_current_tab when opening the shop. A scene can set toNavigateOnBottomHudPressed to decide
 * whether a bottom-HUD press may proceed.
 */
using UnityEngine;
using EvbeDor;

public class HUDHandler : MonoBehaviour
{
    public enum HUDTabs
    {
        QuestTab,
        TeamTab,
        ShopTab,
        BuildTab,
        SocialTab,
        InfoTab,
    }

    /// <summary>
    /// Returns whether a bottom-HUD press may proceed.
    /// </summary>
    public delegate bool ToNavigateOnBottomHudPressed();

    [SerializeField]
    private GameObject m_hud_top = null;
    [SerializeField]
    private GameObject m_hud_bottom = null;

    [SerializeField]
    private GameObject m_eventBundleObject = null;

    [SerializeField]
    private GameObject m_inboxIndicatorObject = null;

    [SerializeField]
    private GameObject m_tutorialNoticeObject = null;

    [SerializeField]
    private GameObject m_gachaTutorialNoticeObject = null;

    [SerializeField]
    private GameObject m_missionLogNoticeObject = null;

    // 通信による更新演出に必要なのでLabelを持っておく。
    [SerializeField]
    private UILabel m_premiumCurrencyLabel = null;
    [SerializeField]
    private UILabel m_currencyLabel = null;

    /// <summary>
    /// HUD.OnPrismPressed passes m_current_tab to the shop popup.
    /// </summary>
    public HUDTabs m_current_tab = HUDTabs.QuestTab;
    public HUDTabs m_prev_tab = HUDTabs.QuestTab;

    public ToNavigateOnBottomHudPressed toNavigateOnBottomHudPressed;

    private HUDService m_service;


    void Awake ()
    {
        m_service = Service.Get<HUDService>();
        m_service.Init ( this );

        // Scroll to "Safe area" edges of screen
        m_hud_top.transform.localPosition += new Vector3(0, (EvbeDorUtilities.RootScreenHeight() - EvbeDorUtilities.designedHeight) * 0.5f, 0);
        m_hud_bottom.transform.localPosition += new Vector3(0, -(EvbeDorUtilities.RootScreenHeight() - EvbeDorUtilities.designedHeight) * 0.5f, 0);

        m_current_tab = HUDTabs.QuestTab;
        m_prev_tab = HUDTabs.QuestTab;
        m_eventBundleObject.SetActive( false );
    }

    public void ShowBottomHUD(bool show)
    {
        // Hides by alpha only, so the panel stays active; a missing panel is ignored.
        if (m_hud_bottom != null)
            m_hud_bottom.GetComponent<UIPanel>().alpha = (show) ? 1.0f : 0.0f;
    }

    public void ShowTopHUD(bool show)
    {
        if (m_hud_top != null)
            m_hud_top.GetComponent<UIPanel>().alpha = (show) ? 1.0f : 0.0f;
    }

    private void OnDeveloperHack()
    {
    }

    public bool OnBottomHudPressed()
    {
        // With no delegate set, presses are always allowed.
        if (toNavigateOnBottomHudPressed != null)
        {
            return toNavigateOnBottomHudPressed();
        }
        return true;
    }

    public void EnableTutorialNotification(bool value)
    {
        m_tutorialNoticeObject.SetActive(value);
    }

    public void EnableGachaTutorialNotification(bool value)
    {
        m_gachaTutorialNoticeObject.SetActive(value);
    }

    public void EnableNewEventBundleObject(bool value)
    {
        m_eventBundleObject.SetActive(value);
    }

    public void SetUnreadInboxCount(int count)
    {
        // A zero or negative count hides the badge.
        if (count <= 0)
        {
            m_inboxIndicatorObject.SetActive(false);
            return;
        }

        m_inboxIndicatorObject.SetActive(true);
        // Only the first direct child named "Label" gets the count.
        foreach (Transform child in m_inboxIndicatorObject.transform)
        {
            if (child.name == "Label")
            {
                child.gameObject.GetComponent<UILabel>().text = count.ToString();
                break;
            }
        }
    }

    public void UpdateUnreadInboxCount()
    {
        int count = Service.Get<InboxService>().GetUnreadInboxCount();
        SetUnreadInboxCount(count);
    }

    public void SetPremiumCurrencyLabel(int value)
    {
        // Commas are stripped before int.Parse, e.g. "1,234" becomes 1234, and the label animates
        // from that shown value to the new one.
        string textValue = m_premiumCurrencyLabel.text.Replace(",", string.Empty);
        this.StartTask( m_premiumCurrencyLabel.LerpNumber( int.Parse(textValue), value, 1.0f ) );
    }

    public void SetCurrencyLabel(int value)
    {
        string textValue = m_currencyLabel.text.Replace(",", string.Empty);
        this.StartTask( m_currencyLabel.LerpNumber( int.Parse(textValue), value, 1.0f ) );
    }

    public void UpdateMissionLogCount(int count)
    {
        if (count <= 0)
        {
            m_missionLogNoticeObject.SetActive(false);
            return;
        }

        m_missionLogNoticeObject.SetActive(true);
        // Writes the count to the first UILabel found on the badge or its children.
        m_missionLogNoticeObject.GetComponentInChildren<UILabel>().text = count.ToString();
    }
}
