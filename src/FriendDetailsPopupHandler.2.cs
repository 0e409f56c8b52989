/*
 * Shows a details popup for a player who is already a friend. Init fills the title, display name,
 * last-login text, leader-unit icon and two button labels, then lets an optional
 * GeneralPopupOrganizer lay out the popup. The unit-details button opens the leader unit and
 * passes the close action along. The remove button swaps this popup for a confirmation whose OK
 * path deletes the friend and reports the result. Cancel and the Android back key close the top
 * popup and run the close action stored by Init.
 */
using UnityEngine;
using UnityExtensions;

public class FriendDetailsPopupHandler : MonoBehaviour {
	[SerializeField]
	private UILabel _labelTitle;
	[SerializeField]
	private UILabel _labelFriendName;
	[SerializeField]
	private UILabel _labelLastLogin;
	[SerializeField]
	private UILabel _unitDetailsButtonLabel;
	[SerializeField]
	private UILabel _removeFriendButtonLabel;
	[SerializeField]
	private UITexture _icon;
	private SocialPlayer player;
	private GalnovoAction _onRemoveFriendAction;
	private GalnovoAction _onPopupCloseAction;
	
	public void Init(SocialPlayer player, GalnovoAction onPopupCloseAction) {
		this.player = player;
		this._onPopupCloseAction = onPopupCloseAction;

		_labelTitle.text = Text.Get("FRIEND_DETAILS_TITLE", TextSubjectVerbAgreement.SINGULAR);
		_labelFriendName.text = player.getDisplayName();
		_labelLastLogin.text = Text.Get("LAST_LOGIN", TextSubjectVerbAgreement.SINGULAR) + " " + GameUtility.ConvertLongToDateText(player.lastLoginTime, true);
		_icon.mainTexture = GameUtility.GetIconThumbnailTextureForUnit(player.leaderCard);
		
		// The unit-details label is upper-cased here, while the remove label comes through
		// SetLocalizedText, and both are then fitted with ConstraintSize.
		_unitDetailsButtonLabel.text = Text.Get("UNIT_DETAILS", TextSubjectVerbAgreement.SINGULAR).ToUpper();
		_removeFriendButtonLabel.SetLocalizedText("BM_SQUAD_REMOVE");
		
		this._unitDetailsButtonLabel.ConstraintSize();
		this._removeFriendButtonLabel.ConstraintSize();

		// Organizing runs last, so it works on labels that already hold their final text and size.
		if (gameObject.GetComponent<GeneralPopupOrganizer> ()) {
			gameObject.GetComponent<GeneralPopupOrganizer> ().Organize ();
		}
	}
	
	private void OnEnable() {
		ADUtilServiceManager.onAndroidBackClicked += OnCancelButtonClicked;
	}
	
	private void OnDisable() {
		ADUtilServiceManager.onAndroidBackClicked -= OnCancelButtonClicked;
	}
	
	private void OnUnitDetailsButtonClicked() {
		D.Log("OnUnitDetailsButtonClicked");
		GameUtility.LaunchUnitDetailDisplay(player.leaderCard, _onPopupCloseAction, true, true);
	}

	private void OnRemoveFriendButtonClicked() {

		EvbeDor.Service.Get<PopupService>().CloseTopestPopup();
		// Both confirmation callbacks close that popup themselves, and autoClose is passed as
		// false.
		EvbeDor.Service.Get<PopupService>().ShowGeneralPopup(Text.Get("REMOVE_FRIEND_TITLE", TextSubjectVerbAgreement.SINGULAR), Text.Get("REMOVE_FRIEND_DESCRIPTION", TextSubjectVerbAgreement.SINGULAR), ErrorType.OtherErrors, Text.Get("BUTTON_OK", TextSubjectVerbAgreement.SINGULAR), (object[] action) => {
			EvbeDor.Service.Get<PopupService>().CloseTopestPopup();
			this.removeFriend();
		}, Text.Get("BUTTON_CANCEL", TextSubjectVerbAgreement.SINGULAR), (object[] action) => {
			EvbeDor.Service.Get<PopupService>().CloseTopestPopup();
		}, autoClose: false);
	}

	/// <summary>
	/// Shared by the cancel button and, while enabled, the Android back key.
	/// </summary>
	private void OnCancelButtonClicked() {
		EvbeDor.Service.Get<PopupService>().CloseTopestPopup();
		_onPopupCloseAction.InvokeEvent();
	}

	/// <summary>
	/// DeleteFriend's result picks the success popup or the error popup. _onPopupCloseAction is
	/// given to that popup and is also invoked once right after it appears.
	/// </summary>
	private void removeFriend() {
		if (GameUtility.GetGamePlayer().DeleteFriend(player.playerKey)) { // If successfully removed from Server
			PopupService popupService = EvbeDor.Service.Get<PopupService>();
			string okString = Text.Get("OK", TextSubjectVerbAgreement.SINGULAR);
			popupService.ShowGeneralPopup(Text.Get("FRIEND_REMOVED_TITLE", TextSubjectVerbAgreement.SINGULAR), Text.Get("FRIEND_REMOVED_BODY", TextSubjectVerbAgreement.SINGULAR), ErrorType.OtherErrors, okString, _onPopupCloseAction, "", null);
		} else {
			EvbeDor.Service.Get<PopupService>().ShowErrorPopup(Text.Get("ERROR_REMOVING_FRIEND_TITLE", TextSubjectVerbAgreement.SINGULAR), Text.Get("ERROR_REMOVING_FRIEND_BODY", TextSubjectVerbAgreement.SINGULAR), ErrorType.OtherErrors, Text.Get("OK", TextSubjectVerbAgreement.SINGULAR), _onPopupCloseAction);
		}
		_onPopupCloseAction.InvokeEvent();
	}

}
