/*
 * While enabled, the Android back button closes the topmost popup. If the gacha panel exists, its
 * confirmation buttons are re-enabled first, and other prefabs are unloaded. The popup is then
 * closed and an optional extra action runs, after which the HUD may reopen and the slots are
 * reactivated.
 */
using UnityEngine;
using EvbeDor;
using UnityExtensions;

public class UnitRemovePopup : MonoBehaviour
{
    public GalnovoAction m_extraAction;
    public bool m_openHUDAfterExtraAction = true;

    /// <summary>
    /// The subscription is paired with the removal in OnDisable, so only enabled popups react to
    /// the back button.
    /// </summary>
    void OnEnable()
    {
        ADUtilServiceManager.onAndroidBackClicked += RemovePopup;
    }

    void OnDisable()
    {
        ADUtilServiceManager.onAndroidBackClicked -= RemovePopup;
    }

    void RemovePopup()
    {
        // The gacha popup is found by the name of its instantiated clone; when it is absent, this
        // step is skipped.
        var gpopup = GameObject.Find("Gacha_Popup(Clone)");
        if (gpopup != null)
        {
            GachaConfirmationPanel gcp = gpopup.GetComponentInChildren<GachaConfirmationPanel>();
            if (gcp != null)
            {
                gcp.EnableButtons(true);
            }
        }
        GameUtility.UnloadOtherPrefabs();
        Service.Get<PopupService>().CloseTopestPopup(false);
        if (m_extraAction != null)
        {
            m_extraAction.InvokeEvent(new object[0]);
        }
        if (m_openHUDAfterExtraAction)
        {
            GameUtility.OpenHUD(true, HUDService.HUDType.Both);
        }
        Service.Get<HUDService>().SetSlotActive(true);
    }
}
