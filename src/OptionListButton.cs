/*
 * One row in the options screen whose behaviour depends on its BUTTONTYPE. The type is set in Init
 * and used both to choose the icon and to route clicks. The choices are Facebook, platform sign-in
 * and sign-out, cloud data sync, the push notification toggle, leaderboards and achievements. A
 * sign-out button also polls the platform's authentication state every second and runs its
 * sign-out path when the user is no longer signed in. A sync posts the game state and waits for a
 * completion event, showing a waiting popup and then a success or failure popup.
 */
using EvbeDor;
using UnityEngine;
using UnityExtensions;

public class OptionListButton : MonoBehaviour
{
    public enum BUTTONTYPE
    {
        FACEBOOK,
        GOOGLE_SIGN_IN,
        GOOGLE_SIGN_OUT,
        SYNC_DATA,
        NOTIFICATION,
        ACHIEVEMENT,
        LEADERBOARD
    }

    [SerializeField]
    private UILabel m_labelButton;

    [SerializeField]
    private UILabel m_labelDescription;

    [SerializeField]
    private GameObject m_button;

    [SerializeField]
    private UISprite m_sprite;

    /// <summary>
    /// This value is set only by Init; LoadSprites, OnButtonClick, the polling and OnDestroy all
    /// branch on it.
    /// </summary>
    private BUTTONTYPE m_buttonType;

    /// <summary>
    /// Static events shared by every row; other screens subscribe to learn about the Facebook click
    /// and about sign-out.
    /// </summary>
    public static GalnovoAction ON_FACEBOOK_CLICKED;
    public static GalnovoAction ON_GOOGLE_SIGN_OUT;

    public void Init(BUTTONTYPE type, string name, string buttonName)
    {
        // A click handler is added on every Init call, so a row must be initialised only once.
        UIEventListener.Get(m_button).onClick += OnButtonClick;

        m_buttonType = type;
        m_labelButton.text = Text.Get(buttonName, TextSubjectVerbAgreement.SINGULAR).ToUpper();
        m_labelButton.ConstraintSize();
        m_labelDescription.text = Text.Get(name, TextSubjectVerbAgreement.SINGULAR).ToUpper();
        m_labelDescription.ConstraintSize();

        // The on/off text is worked out for every type but is only used by the notification row.
        string notificationToggle = (GameUtility.GetGamePlayer().pushNotificationEnabled) ? Text.Get("OPTIONS_NOTIFICATION_ON", TextSubjectVerbAgreement.SINGULAR) : Text.Get("OPTIONS_NOTIFICATION_OFF", TextSubjectVerbAgreement.SINGULAR);
        if (type == BUTTONTYPE.NOTIFICATION)
        {
            m_labelButton.SetLocalizedText(notificationToggle.ToUpper());
        }

        LoadSprites();

        if (type == BUTTONTYPE.GOOGLE_SIGN_OUT)
        {
            // Only the sign-out row polls, so it can react when sign-out happens outside this
            // button.
            StartCoroutine(PollingAuthentication());
        }
    }

    private void OnDestroy()
    {
        if (m_buttonType == BUTTONTYPE.GOOGLE_SIGN_OUT)
        {
            StopCoroutine(PollingAuthentication());
        }
    }

    private System.Collections.IEnumerator PollingAuthentication()
    {
        // With no local user the coroutine logs an error and ends, and nothing is polled.
        if (Social.localUser == null)
        {
            Debug.LogError("Social.localUser cannot be null.");
            yield break;
        }

        // The starting state is recorded so that only changes are acted on.
        bool authenticated = Social.localUser.authenticated;

        while (true)
        {
            yield return new WaitForSeconds(1);

            // Checking once a second means a change is seen within about a second, and the same
            // state is never handled twice.
            if (Social.localUser.authenticated != authenticated)
            {
                authenticated = Social.localUser.authenticated;

                switch (m_buttonType)
                {
                    case BUTTONTYPE.GOOGLE_SIGN_OUT:
                        // Only losing authentication runs the sign-out path; signing in again only
                        // updates the stored state.
                        if (!authenticated)
                            OnSignOutClicked();
                        break;
                }
            }
        }
    }

    private void LoadSprites()
    {
        switch (m_buttonType)
        {
            case BUTTONTYPE.FACEBOOK:
                {
                    m_sprite.spriteName = "Facebook_icon";
                    m_sprite.MakePixelPerfect();
                }
                break;
            case BUTTONTYPE.GOOGLE_SIGN_IN:
            case BUTTONTYPE.GOOGLE_SIGN_OUT:
                {
                    m_sprite.spriteName = "google_play";
                    m_sprite.MakePixelPerfect();
                }
                break;
            case BUTTONTYPE.LEADERBOARD:
                {
                    // The leaderboard and achievement icons keep their set size, since
                    // MakePixelPerfect is not called for them.
                    m_sprite.spriteName = "games_leaderboards";
                }
                break;
            case BUTTONTYPE.ACHIEVEMENT:
                {
                    m_sprite.spriteName = "achievements_icon";
                }
                break;
            case BUTTONTYPE.NOTIFICATION:
                {
                    m_sprite.spriteName = "notifications_icon";
                    m_sprite.MakePixelPerfect();
                }
                break;
            case BUTTONTYPE.SYNC_DATA:
                {
                    m_sprite.spriteName = "sync_data_icon";
                    m_sprite.MakePixelPerfect();
                }
                break;
        }
    }

    private void OnButtonClick(GameObject param)
    {
        switch (m_buttonType)
        {
            case BUTTONTYPE.FACEBOOK:
                {
                    // The Facebook event fires only if something has subscribed.
                    if (ON_FACEBOOK_CLICKED != null)
                    {
                        ON_FACEBOOK_CLICKED.InvokeEvent();
                    }
                }
                break;
            case BUTTONTYPE.GOOGLE_SIGN_IN:
                {
                    // Sign-in is requested by initializing the game services manager.
                    NativeGameServicesManager.Instance.Initialize();
                }
                break;
            case BUTTONTYPE.GOOGLE_SIGN_OUT:
                {
                    OnSignOutClicked();
                }
                break;
            case BUTTONTYPE.LEADERBOARD:
                {
                    // Leaderboards and achievements open the platform's own Social UI.
                    Social.ShowLeaderboardUI();
                }
                break;
            case BUTTONTYPE.ACHIEVEMENT:
                {
                    Social.ShowAchievementsUI();
                }
                break;
            case BUTTONTYPE.NOTIFICATION:
                {
                    OnNotificationButtonClicked();
                    string notificationToggle = (GameUtility.GetGamePlayer().pushNotificationEnabled) ? Text.Get("OPTIONS_NOTIFICATION_ON", TextSubjectVerbAgreement.SINGULAR) : Text.Get("OPTIONS_NOTIFICATION_OFF", TextSubjectVerbAgreement.SINGULAR);
                    // The label is refreshed after the toggle so that it shows the new state.
                    m_labelButton.SetLocalizedText(notificationToggle);
                }
                break;
            case BUTTONTYPE.SYNC_DATA:
                {
                    OnSyncDataButtonClicked();
                }
                break;
        }
    }

    private void OnSignOutClicked()
    {
        // The manager is signed out before listeners hear of it, so listeners see the signed-out
        // state.
        NativeGameServicesManager.Instance.SignOut();
        if (ON_GOOGLE_SIGN_OUT != null)
        {
            ON_GOOGLE_SIGN_OUT.InvokeEvent();
        }
    }

    private void OnSyncDataButtonClicked()
    {
        // Without a network, a popup is shown and nothing is posted or subscribed.
        if (EvbeDorUtilities.IsNetworkNotAvailable())
        {
            Service.Get<PopupService>().ShowNetworkUnAvailable(null);
            return;
        }

        // The subscription comes before the post so that a fast completion is not missed;
        // PostComplete removes it.
        GameStateManager.OnStatePosted += PostComplete;

        // Social data is updated before the post so that the saved state includes it.
        GameUtility.GetGamePlayer().updateSocialData();
        Service.Get<PopupService>().ShowPolling(string.Empty);
        GameUtility.GetGameStateManager().PostGameStateOnS3();
    }

    public void PostComplete(bool isSuccess)
    {
        // The handler removes itself first, so each sync click is handled only once.
        GameStateManager.OnStatePosted -= PostComplete;
        Service.Get<PopupService>().HidePolling();

        // Both outcomes use the same single-button popup and differ only in the message key.
        if (isSuccess)
        {
            Service.Get<PopupService>().ShowGeneralPopup(string.Empty,
                                                         Text.Get("SYNC_SUCCESS", TextSubjectVerbAgreement.SINGULAR),
                                                         ErrorType.OtherErrors,
                                                         Text.Get("BUTTON_OK", TextSubjectVerbAgreement.SINGULAR),
                                                         null,
                                                         string.Empty,
                                                         null,
                                                         true,
                                                         false);
        }
        else
        {
            Service.Get<PopupService>().ShowGeneralPopup(string.Empty,
                                                         Text.Get("SYNC_FAILED", TextSubjectVerbAgreement.SINGULAR),
                                                         ErrorType.OtherErrors,
                                                         Text.Get("BUTTON_OK", TextSubjectVerbAgreement.SINGULAR),
                                                         null,
                                                         string.Empty,
                                                         null,
                                                         true,
                                                         false);
        }
    }

    private void OnNotificationButtonClicked()
    {
        // The setting is flipped and the player is marked dirty so the change is saved.
        GameUtility.GetGamePlayer().pushNotificationEnabled = !GameUtility.GetGamePlayer().pushNotificationEnabled;
        string notificationToggle = (GameUtility.GetGamePlayer().pushNotificationEnabled) ? Text.Get("OPTIONS_NOTIFICATION_ON", TextSubjectVerbAgreement.SINGULAR) : Text.Get("OPTIONS_NOTIFICATION_OFF", TextSubjectVerbAgreement.SINGULAR);
        GameUtility.GetGamePlayer().IsDirty = true;
        // Turning it on reschedules all local notifications, and turning it off clears them.
        if (GameUtility.GetGamePlayer().pushNotificationEnabled)
        {
            Service.Get<BH6NotificationService>().ReschedAllLocalNotifications();
        }
        else
        {
            Service.Get<BH6NotificationService>().ClearAllLocalNotifications();
        }
    }
}
