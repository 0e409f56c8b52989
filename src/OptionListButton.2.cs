/*
 * Drives one row of the options screen, with behaviour chosen by its BUTTONTYPE. Init sets the
 * labels and icon, and a click routes to the Facebook event, a game-services call, the
 * notification toggle or a data sync. The notification row shows the player's current push setting
 * on its button and refreshes it after each toggle. A sync posts the game state behind a polling
 * popup and subscribes PostComplete to GameStateManager.OnStatePosted. PostComplete unsubscribes
 * itself before showing the success or failure popup.
 */
using EvbeDor;
using UnityEngine;

public class OptionListButton : MonoBehaviour
{
	public enum BUTTONTYPE
	{
		FACEBOOK = 0,
		GOOGLE_SIGN_IN = 1,
		GOOGLE_SIGN_OUT = 2,
		SYNC_DATA = 3,
		NOTIFICATION = 4,
		ACHIEVEMENT = 5,
		LEADERBOARD = 6
	}

	[SerializeField]
	private UILabel m_labelButton;

	[SerializeField]
	private UILabel m_labelDescription;

	[SerializeField]
	private GameObject m_button;

	[SerializeField]
	private UISprite m_sprite;

	private BUTTONTYPE m_buttonType;

	public static GalnovoAction ON_FACEBOOK_CLICKED;

	public static GalnovoAction ON_GOOGLE_SIGN_OUT;

	public void Init(BUTTONTYPE type, string name, string buttonName)
	{
		// Each Init call adds another click handler.
		UIEventListener.Get(m_button).onClick += OnButtonClick;
		m_buttonType = type;
		m_labelButton.SetLocalizedText(buttonName, true);
		m_labelDescription.SetLocalizedText(name, true);
		// This text is computed for every type but used only by the notification row, whose button
		// label is replaced by the upper-cased on or off text.
		string notificationToggle = ((!GameUtility.GetGamePlayer().pushNotificationEnabled) ? Text.Get("OPTIONS_NOTIFICATION_OFF") : Text.Get("OPTIONS_NOTIFICATION_ON"));
		if (type == BUTTONTYPE.NOTIFICATION)
		{
			m_labelButton.SetLocalizedText(notificationToggle.ToUpper(), true);
		}
		LoadSprites();
	}

	private void LoadSprites()
	{
		switch (m_buttonType)
		{
		case BUTTONTYPE.FACEBOOK:
			m_sprite.spriteName = "Facebook_icon";
			break;
		case BUTTONTYPE.GOOGLE_SIGN_IN:
		// Sign-in and sign-out share the same icon.
		case BUTTONTYPE.GOOGLE_SIGN_OUT:
			m_sprite.spriteName = "google_play";
			break;
		case BUTTONTYPE.LEADERBOARD:
			m_sprite.spriteName = "games_leaderboards";
			break;
		case BUTTONTYPE.ACHIEVEMENT:
			m_sprite.spriteName = "achievements_icon";
			break;
		case BUTTONTYPE.NOTIFICATION:
			m_sprite.spriteName = "notifications_icon";
			break;
		case BUTTONTYPE.SYNC_DATA:
			m_sprite.spriteName = "sync_data_icon";
			break;
		}
		// Resizes the sprite to the chosen sprite's native pixel size.
		m_sprite.MakePixelPerfect();
	}

	private void OnButtonClick(GameObject param)
	{
		switch (m_buttonType)
		{
		case BUTTONTYPE.FACEBOOK:
			if (ON_FACEBOOK_CLICKED != null)
			{
				ON_FACEBOOK_CLICKED.InvokeEvent();
			}
			break;
		case BUTTONTYPE.GOOGLE_SIGN_IN:
			NativeGameServicesManager.Instance.Initialize();
			break;
		case BUTTONTYPE.GOOGLE_SIGN_OUT:
			OnSignOutClicked();
			break;
		case BUTTONTYPE.LEADERBOARD:
			Social.ShowLeaderboardUI();
			break;
		case BUTTONTYPE.ACHIEVEMENT:
			Social.ShowAchievementsUI();
			break;
		case BUTTONTYPE.NOTIFICATION:
		{
			OnNotificationButtonClicked();
			// Read after the toggle, so the label shows the new state.
			string data = ((!GameUtility.GetGamePlayer().pushNotificationEnabled) ? Text.Get("OPTIONS_NOTIFICATION_OFF") : Text.Get("OPTIONS_NOTIFICATION_ON"));
			m_labelButton.SetLocalizedText(data, true);
			break;
		}
		case BUTTONTYPE.SYNC_DATA:
			OnSyncDataButtonClicked();
			break;
		}
	}

	private void OnSignOutClicked()
	{
		NativeGameServicesManager.Instance.SignOut();
		if (ON_GOOGLE_SIGN_OUT != null)
		{
			ON_GOOGLE_SIGN_OUT.InvokeEvent();
		}
	}

	private void OnSyncDataButtonClicked()
	{
		// With no network, only a popup is shown; nothing is subscribed or posted.
		if (EvbeDorUtilities.IsNetworkNotAvailable())
		{
			Service.Get<PopupService>().ShowNetworkUnAvailable();
			return;
		}
		// Subscribing before the post starts means PostComplete is already attached whenever
		// OnStatePosted fires.
		GameStateManager.OnStatePosted += PostComplete;
		GameUtility.GetGamePlayer().updateSocialData();
		Service.Get<PopupService>().ShowPolling();
		GameUtility.GetGameStateManager().PostGameStateOnS3();
	}

	public void PostComplete(bool isSuccess)
	{
		GameStateManager.OnStatePosted -= PostComplete;
		Service.Get<PopupService>().HidePolling();
		if (isSuccess)
		{
			Service.Get<PopupService>().ShowGeneralPopup(string.Empty, Text.Get("SYNC_SUCCESS"), ErrorType.OtherErrors, Text.Get("BUTTON_OK"), null);
		}
		else
		{
			Service.Get<PopupService>().ShowGeneralPopup(string.Empty, Text.Get("SYNC_FAILED"), ErrorType.OtherErrors, Text.Get("BUTTON_OK"), null);
		}
	}

	private void OnNotificationButtonClicked()
	{
		// Flips the player's push flag and marks the player dirty. Enabling reschedules all local
		// notifications, and disabling clears them.
		GameUtility.GetGamePlayer().pushNotificationEnabled = !GameUtility.GetGamePlayer().pushNotificationEnabled;
		GameUtility.GetGamePlayer().IsDirty = true;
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
