/*
 * Runs the daily login popup. It locks the HUD under the "DAILY" key on Start. When any chest is
 * clicked, it disables every chest's collider, waits two seconds, opens the rest, hides the rarity
 * bar and label, and shows the claim button. Claim releases both HUD locks and closes the top
 * popup.
 */
using UnityEngine;
using System.Collections;
using EvbeDor;
using UnityExtensions;

public class DailyControlLayer : MonoBehaviour {
    const string KEY = "DAILY";
    [SerializeField]
    DailyLoginRewardList m_drl = null;
    [SerializeField]
    GameObject m_rarityBar = null;
    [SerializeField]
    GameObject m_claimButton = null;
    [SerializeField]
    GameObject m_label = null;
    HUDService m_hud;

    void OnEnable()
    {
        DailyClick.OnDailyClicked += OpenAllChest;
    }

    void OnDisable()
    {
        DailyClick.OnDailyClicked -= OpenAllChest;
    }

    void Start()
    {
        m_hud = Service.Get<HUDService>();
        m_hud.Lock(KEY);
        m_hud.SetPrismLock(true);
    }

    IEnumerator HoldSeconds(float seconds)
    {
        // Colliders go off at once so no second chest can be clicked during the wait.
        foreach (GameObject go in m_drl.ItemList)
        {
            go.GetComponent<DailyClick>().DisableCollider();
        }

        yield return new WaitForSeconds(seconds);

        foreach (GameObject go in m_drl.ItemList)
        {
            // The clicked chest already has m_open set, so only the others are revealed.
            go.GetComponent<DailyClick>().OpenChestAll();
        }

        if (m_rarityBar != null)
        {
            m_rarityBar.SetActive(false);
        }

        if (m_label != null)
        {
            m_label.SetActive(false);
        }
        
        if(m_claimButton!=null)
        {
            m_claimButton.SetActive(true);
        }
    }

    void OpenAllChest(params object[] data)
    {
        StartCoroutine(HoldSeconds(2));
    }

    void Claim()
    {
        StartCoroutine(HoldSeconds(1));
        m_hud.Unlock(KEY);
        m_hud.SetPrismLock(false);
        Service.Get<PopupService>().CloseTopestPopup(false);
    }
}
