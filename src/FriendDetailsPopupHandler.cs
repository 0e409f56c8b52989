/*
 * Shows an existing friend's details with unit-details and remove actions. Init fills labels and
 * the icon synchronously, then lets an optional GeneralPopupOrganizer lay out the popup. Cancel,
 * the back button and removal all invoke the close callback, and unit details passes it on to the
 * unit display.
 */
using UnityEngine;
using System;
using EvbeDor;
using UnityExtensions;

public class FriendDetailsPopupHandler : MonoBehaviour
{
	[SerializeField] UILabel _labelTitle;
	[SerializeField] UILabel _labelFriendName;
	[SerializeField] UILabel _labelLastLogin;	
	[SerializeField] UILabel _unitDetailsButtonLabel;
	[SerializeField] UILabel _removeFriendButtonLabel;
 	[SerializeField] UITexture _icon;

	private SocialPlayer player;
	private GalnovoAction _onRemoveFriendAction;
	private GalnovoAction _onPopupCloseAction;
	
	public void Init( SocialPlayer player, GalnovoAction onPopupCloseAction)
	{
		this.player = player;
		_onPopupCloseAction = onPopupCloseAction;
		
		_labelTitle.text = Text.Get("FRIEND_DETAILS_TITLE");
		_labelFriendName.text = player.getDisplayName();
		_labelLastLogin.text = Text.Get( "LAST_LOGIN" ) + " " + GameUtility.ConvertLongToDateText( player.lastLoginTime, true ); 
		// The thumbnail is read directly, with no loading step, so it depends on the unit's
		// thumbnail already being available.
		_icon.mainTexture = GameUtility.GetIconThumbnailTextureForUnit(player.leaderCard);					
		_unitDetailsButtonLabel.text = Text.Get("UNIT_DETAILS").ToUpper();
		_removeFriendButtonLabel.SetLocalizedText ("BM_SQUAD_REMOVE", true);

		_unitDetailsButtonLabel.ConstraintSize();
		_removeFriendButtonLabel.ConstraintSize ();

		// The organizer is optional; without one, the popup keeps its authored layout.
		if (gameObject.GetComponent<GeneralPopupOrganizer> ()) 
		{
			gameObject.GetComponent<GeneralPopupOrganizer> ().Organize ();
		}
	}

	void OnEnable()
	{
		ADUtilServiceManager.onAndroidBackClicked += OnCancelButtonClicked;
	}

	void OnDisable()
	{
		ADUtilServiceManager.onAndroidBackClicked -= OnCancelButtonClicked;
	}

	private void OnUnitDetailsButtonClicked()
	{
		D.Log("OnUnitDetailsButtonClicked");
		GameUtility.LaunchUnitDetailDisplay(player.leaderCard, _onPopupCloseAction, true, true);				
	}
	
	/// <summary>
	/// The details popup closes before the confirmation opens. Only OK proceeds to removeFriend.
	/// </summary>
	private void OnRemoveFriendButtonClicked()
	{
		Service.Get<PopupService>().CloseTopestPopup();
		Service.Get<PopupService>().ShowGeneralPopup(
				Text.Get("REMOVE_FRIEND_TITLE"), 
				Text.Get("REMOVE_FRIEND_DESCRIPTION"),
				ErrorType.OtherErrors,
				Text.Get("BUTTON_OK"), (action) => {
			Service.Get<PopupService>().CloseTopestPopup();
			removeFriend();
		}, Text.Get("BUTTON_CANCEL"), (action) => {
			Service.Get<PopupService>().CloseTopestPopup();
		}, false, false);				
	}
	
	/// <summary>
	/// Closes the popup and then runs the close callback when one was supplied, so the caller
	/// learns of back-button and cancel exits.
	/// </summary>
	private void OnCancelButtonClicked()
	{
		Service.Get<PopupService>().CloseTopestPopup();
		if( _onPopupCloseAction != null )
		{
			_onPopupCloseAction();
		}
	}
	
	/// <summary>
	/// The result popup receives the close callback, and it is also called directly afterwards, so
	/// it runs whether deletion succeeded or failed.
	/// </summary>
	private void removeFriend()
	{
		if ( GameUtility.GetGamePlayer().DeleteFriend( player.playerKey ))
		{
			Service.Get<PopupService>().ShowGeneralPopup(
				Text.Get("FRIEND_REMOVED_TITLE"),
				Text.Get("FRIEND_REMOVED_BODY"),
				ErrorType.OtherErrors, Text.Get("OK"), _onPopupCloseAction);
		}
		else
		{
			Service.Get<PopupService>().ShowErrorPopup(
				Text.Get("ERROR_REMOVING_FRIEND_TITLE"),
				Text.Get("ERROR_REMOVING_FRIEND_BODY"),
				ErrorType.OtherErrors, Text.Get("OK"), _onPopupCloseAction, true, false);
		}
		
		if (_onPopupCloseAction != null)
		{
			_onPopupCloseAction();
		}
	}
}
