/*
 * Shows a details popup for a Facebook-linked player. Init fills the title, name, last-login text
 * and leader-unit icon from the FacebookFriend, then shows one of two button groups depending on
 * whether the current game player already counts that player's key as a friend. The button
 * handlers close the top popup and then do one of three things: open the leader unit's details,
 * ask for confirmation before deleting the friend, or add the friend. The add and remove paths
 * report success or failure in a follow-up popup whose OK button runs the close action stored by
 * Init, so Init must run before any button is pressed.
 */
using UnityEngine;
using UnityExtensions;

public class FacebookFriendDetailsPopupHandler : MonoBehaviour {
	[SerializeField]
	private UILabel _labelTitle;
	[SerializeField]
	private UILabel _labelFriendName;
	[SerializeField]
	private UILabel _labelLastLogin;
	[SerializeField]
	private UILabel _addUnitButtonLabel;
	[SerializeField]
	private UILabel _infoButtonLabel1;
	[SerializeField]
	private UILabel _infoButtonLabel2;
	[SerializeField]
	private GameObject _buttonsFriend;
	[SerializeField]
	private GameObject _buttonsStranger;
	[SerializeField]
	private UITexture _icon;

	private FacebookFriend _fbPlayer;
	private GalnovoAction _onRemoveFriendAction;
	private GalnovoAction _onPopupCloseAction;

	public void Init(FacebookFriend fbPlayer, GalnovoAction onPopupCloseAction) {

		this._fbPlayer = fbPlayer;
		this._onPopupCloseAction = onPopupCloseAction;
		
		_labelTitle.text = Text.Get("FRIEND_DETAILS_TITLE", TextSubjectVerbAgreement.SINGULAR);
		_labelFriendName.text = fbPlayer.FbName;
		_labelLastLogin.text = Text.Get("LAST_LOGIN", TextSubjectVerbAgreement.SINGULAR) + " " + GameUtility.ConvertLongToDateText(fbPlayer.socialPlayer.lastLoginTime, true);
		_icon.mainTexture = GameUtility.GetIconThumbnailTextureForUnit(fbPlayer.socialPlayer.leaderCard);

		// Exactly one button group stays active. A friend sees _buttonsFriend and anyone else sees
		// _buttonsStranger.
		bool isFriend = GameUtility.GetGamePlayer().IsFriend(fbPlayer.socialPlayer.playerKey);
		_buttonsFriend.SetActive(isFriend);
		_buttonsStranger.SetActive(!isFriend);

		this._addUnitButtonLabel.text = Text.Get("BUTTON_ADD", TextSubjectVerbAgreement.SINGULAR);
		this._infoButtonLabel1.text = Text.Get("UNIT_DETAILS", TextSubjectVerbAgreement.SINGULAR);
		this._infoButtonLabel2.text = Text.Get("UNIT_DETAILS", TextSubjectVerbAgreement.SINGULAR);
		
		// Only the add label and the first info label are fitted with ConstraintSize, and the
		// second info label keeps its prefab sizing.
		this._addUnitButtonLabel.ConstraintSize();
		this._infoButtonLabel1.ConstraintSize();

		// The profile picture child is optional. When present, it is initialised with the same
		// player in a soft-clip, rounded-square style and then switched on.
		FBProfileHandler profileHandler = GetComponentInChildren<FBProfileHandler>();
		if (profileHandler != null) {
			profileHandler.GetComponent<FBProfileHandler>().Init(fbPlayer, FBProfileHandler.enumFBProfileShaderType.enumFBProfileShaderTypeSoftClip, FBProfileHandler.enumFBProfileMaskType.enumFBProfileMaskTypeRoundedSquare);
			profileHandler.gameObject.SetActive(true);
		}
	}
	
	/// <summary>
	/// The Android back key acts as cancel only while this popup is enabled, and OnDisable removes
	/// the handler so a hidden popup stops reacting.
	/// </summary>
	private void OnEnable() {
		ADUtilServiceManager.onAndroidBackClicked += OnCancelButtonClicked;
	}
	
	private void OnDisable() {
		ADUtilServiceManager.onAndroidBackClicked -= OnCancelButtonClicked;
	}
	
	private void OnUnitDetailsButtonClicked() {
		D.Log("OnUnitDetailsButtonClicked");
		GameUtility.LaunchUnitDetailDisplay(_fbPlayer.socialPlayer.leaderCard, null, true, true);
	}

	private void OnRemoveFriendButtonClicked() {
		
		// The details popup is closed first, so the confirmation becomes the top popup. Both
		// confirmation callbacks close it themselves before acting, and autoClose is passed as
		// false.
		EvbeDor.Service.Get<PopupService>().CloseTopestPopup();
		EvbeDor.Service.Get<PopupService>().ShowGeneralPopup(Text.Get("REMOVE_FRIEND_TITLE", TextSubjectVerbAgreement.SINGULAR), Text.Get("REMOVE_FRIEND_DESCRIPTION", TextSubjectVerbAgreement.SINGULAR), ErrorType.OtherErrors, Text.Get("BUTTON_OK", TextSubjectVerbAgreement.SINGULAR), (object[] action) => {
			EvbeDor.Service.Get<PopupService>().CloseTopestPopup();
			this.removeFriend();
		}, Text.Get("BUTTON_CANCEL", TextSubjectVerbAgreement.SINGULAR), (object[] action) => {
			EvbeDor.Service.Get<PopupService>().CloseTopestPopup();
		}, autoClose: false);
	}
	
	private void OnAddFriendButtonClicked() {
		EvbeDor.Service.Get<PopupService>().CloseTopestPopup();
		addFriend();
	}
	
	/// <summary>
	/// Cancel only closes the top popup and does not run _onPopupCloseAction.
	/// </summary>
	private void OnCancelButtonClicked() {
		EvbeDor.Service.Get<PopupService>().CloseTopestPopup();
	}
	
	/// <summary>
	/// Reached from the confirmation's OK callback after that popup has closed. DeleteFriend's
	/// boolean result picks the success popup or the error popup. In both cases _onPopupCloseAction
	/// is handed to that popup and is also invoked once right after it is shown.
	/// </summary>
	private void removeFriend() {
		if (GameUtility.GetGamePlayer().DeleteFriend(_fbPlayer.socialPlayer.playerKey)) { // If successfully removed from Server
			PopupService popupService = EvbeDor.Service.Get<PopupService>();
			string okString = Text.Get("OK", TextSubjectVerbAgreement.SINGULAR);
			popupService.ShowGeneralPopup(Text.Get("FRIEND_REMOVED_TITLE", TextSubjectVerbAgreement.SINGULAR), Text.Get("FRIEND_REMOVED_BODY", TextSubjectVerbAgreement.SINGULAR), ErrorType.OtherErrors, okString, _onPopupCloseAction, "", null);
		} else {
			EvbeDor.Service.Get<PopupService>().ShowErrorPopup(Text.Get("ERROR_REMOVING_FRIEND_TITLE", TextSubjectVerbAgreement.SINGULAR), Text.Get("ERROR_REMOVING_FRIEND_BODY", TextSubjectVerbAgreement.SINGULAR), ErrorType.OtherErrors, Text.Get("OK", TextSubjectVerbAgreement.SINGULAR), _onPopupCloseAction);
		}
		_onPopupCloseAction.InvokeEvent();
	}
	
	/// <summary>
	/// Unlike removeFriend, this does not invoke _onPopupCloseAction directly; here it is only
	/// passed to the result popup's OK button.
	/// </summary>
	private void addFriend() {
		if (GameUtility.GetGamePlayer().AddFriend(_fbPlayer.socialPlayer)) { // If successfully added to Server
			PopupService popupService = EvbeDor.Service.Get<PopupService>();
			string okString = Text.Get("OK", TextSubjectVerbAgreement.SINGULAR);
			popupService.ShowGeneralPopup(Text.Get("FRIEND_ADDED_TITLE", TextSubjectVerbAgreement.SINGULAR), Text.Get("FRIEND_ADDED_BODY", TextSubjectVerbAgreement.SINGULAR), ErrorType.OtherErrors, okString, _onPopupCloseAction, "", null);
		} else {
			EvbeDor.Service.Get<PopupService>().ShowErrorPopup(Text.Get("ERROR_ADDING_FRIEND_TITLE", TextSubjectVerbAgreement.SINGULAR), Text.Get("ERROR_ADDING_FRIEND_BODY", TextSubjectVerbAgreement.SINGULAR), ErrorType.OtherErrors, Text.Get("OK", TextSubjectVerbAgreement.SINGULAR), _onPopupCloseAction);
		}
	}
}
