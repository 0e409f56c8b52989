/*
 * Shows a two-button popup about another player. Init fills the title, name, level, last-login
 * text and leader icon, stores one callback per button, sizes the labels and runs an optional
 * GeneralPopupOrganizer. Either button closes the top popup and then invokes its own callback.
 */
using UnityEngine;
using UnityExtensions;

public class GenericSocialPopupHandler : MonoBehaviour {
	[SerializeField]
	private UILabel _labelTitle;
	[SerializeField]
	private UILabel _labelFriendName;
	[SerializeField]
	private UILabel _labelLevel;
	[SerializeField]
	private UILabel _labelLastLogin;
	[SerializeField]
	private UILabel _okButtonLabel;
	[SerializeField]
	private UILabel _cancelButtonLabel;
	[SerializeField]
	private UITexture _icon;
	private GalnovoAction _OKAction;
	private GalnovoAction _CancelAction;
	
	public void Init(string title, SocialPlayer player, string okButtonName, GalnovoAction okAction, string cancelButtonName, GalnovoAction cancelAction) {
		_labelTitle.text = title.ToUpper();
		_labelFriendName.text = player.getDisplayName();
		_labelLevel.text = Text.Get("LV", TextSubjectVerbAgreement.SINGULAR) + " " + player.playerLevel;
		_labelLastLogin.text = Text.Get("LAST_LOGIN", TextSubjectVerbAgreement.SINGULAR) + " " + GameUtility.ConvertLongToDateText(player.lastLoginTime, true);
		_icon.mainTexture = GameUtility.GetIconThumbnailTextureForUnit(player.leaderCard);
		// Button names are shown exactly as given, while the title is upper-cased.
		_okButtonLabel.text = okButtonName;
		_OKAction = okAction;
		_cancelButtonLabel.text = cancelButtonName;
		_CancelAction = cancelAction;
		
		this._labelTitle.ConstraintSize();
		this._okButtonLabel.ConstraintSize();
		this._cancelButtonLabel.ConstraintSize();

		if (gameObject.GetComponent<GeneralPopupOrganizer>()) {
			gameObject.GetComponent<GeneralPopupOrganizer> ().Organize ();
		}

	}
	
	/// <summary>
	/// The top popup is closed before the callback runs, so the callback starts with that popup
	/// already gone.
	/// </summary>
	private void OnOKButtonClicked() {
		EvbeDor.Service.Get<PopupService>().CloseTopestPopup();
		_OKAction.InvokeEvent();
	}
	
	private void OnCancelButtonClicked() {
		EvbeDor.Service.Get<PopupService>().CloseTopestPopup();
		_CancelAction.InvokeEvent();
	}
}
