/*
 * Shows a social friend's name, last login and leader unit thumbnail, with either friend or
 * stranger buttons depending on whether the player already has them as a friend. Init fills the
 * labels and starts a coroutine that loads the thumbnail. The button handlers close this popup and
 * route to add, remove (after a confirmation) or unit details. Add and remove report their result
 * in a popup that carries the close callback.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using EvbeDor;
using UnityExtensions;


public class FacebookFriendDetailsPopupHandler : MonoBehaviour
{
	[SerializeField] UILabel _labelTitle;
	[SerializeField] UILabel _labelFriendName;
	[SerializeField] UILabel _labelLastLogin;	
	[SerializeField] UILabel _addUnitButtonLabel;					
	[SerializeField] UILabel _infoButtonLabel1;
 	[SerializeField] UILabel _infoButtonLabel2;					
	[SerializeField] GameObject _buttonsFriend;
	[SerializeField] GameObject _buttonsStranger;
	[SerializeField] UITexture _icon;

	private FacebookFriend _fbPlayer;
	private GalnovoAction _onRemoveFriendAction;
	private GalnovoAction _onPopupCloseAction;

	public void Init( FacebookFriend fbPlayer, GalnovoAction onPopupCloseAction)
	{
		_fbPlayer = fbPlayer;
		_onPopupCloseAction = onPopupCloseAction;
		
		_labelTitle.text = Text.Get("FRIEND_DETAILS_TITLE");
		_labelFriendName.text = fbPlayer.FbName;
		_labelLastLogin.text = Text.Get( "LAST_LOGIN" ) + " " + GameUtility.ConvertLongToDateText( fbPlayer.socialPlayer.lastLoginTime, true );
		
		// The icon is set only once the coroutine finishes, so it may stay blank briefly while the
		// polling overlay shows.
		this.StartTask(PrecacheTexture(fbPlayer.socialPlayer.leaderCard));

		bool isFriend = GameUtility.GetGamePlayer().IsFriend( fbPlayer.socialPlayer.playerKey );

		// Exactly one button set is active, and it is chosen by the friend check on the player
		// key.
		_buttonsFriend.SetActive(isFriend);
		_buttonsStranger.SetActive(!isFriend);

		_addUnitButtonLabel.text = Text.Get( "BUTTON_ADD" );
		_infoButtonLabel1.text = Text.Get( "UNIT_DETAILS" );
		_infoButtonLabel2.text = Text.Get( "UNIT_DETAILS");

		_addUnitButtonLabel.ConstraintSize();
		_infoButtonLabel1.ConstraintSize();
		
		FBProfileHandler fbHandler = GetComponentInChildren<FBProfileHandler>();
		if (fbHandler != null)
		{
			fbHandler.GetComponent<FBProfileHandler>().Init(fbPlayer, FBProfileHandler.enumFBProfileShaderType.enumFBProfileShaderTypeSoftClip, FBProfileHandler.enumFBProfileMaskType.enumFBProfileMaskTypeRoundedSquare);
			fbHandler.gameObject.SetActive(true);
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
		GameUtility.LaunchUnitDetailDisplay(_fbPlayer.socialPlayer.leaderCard, null, true, true);				
	}

	/// <summary>
	/// The details popup closes before the confirmation opens. OK closes the confirmation and then
	/// removes the friend, while Cancel only closes it.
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
	
	private void OnAddFriendButtonClicked()
	{	
		Service.Get<PopupService>().CloseTopestPopup();
		addFriend();
	}
	
	private void OnCancelButtonClicked()
	{
		Service.Get<PopupService>().CloseTopestPopup();
	}
	
	/// <summary>
	/// Loads the leader unit's thumbnail bundle only if it is not already loaded, and waits for the
	/// load to finish before reading the texture. The polling overlay covers the wait and is hidden
	/// before the icon is assigned.
	/// </summary>
	IEnumerator PrecacheTexture(Unit data)
	{
		Service.Get<PopupService>().ShowPolling();
		UnitAssetService unit_loader = Service.Get<UnitAssetService>();
		if(!unit_loader.isUnitLoaded(data.unit_id, UnitBundleLoader.UNIT_ASSET_TYPE.THUMB)) {
			yield return this.StartTask( unit_loader.loadSingleUnitFlow(data.unit_id, UnitBundleLoader.UNIT_ASSET_TYPE.THUMB, false, false)).UntilDone;
		}
		Service.Get<PopupService>().HidePolling();
		_icon.mainTexture = GameUtility.GetIconThumbnailTextureForUnit(data);
	}

	/// <summary>
	/// The close callback is handed to the result popup and is also invoked directly afterwards, so
	/// it runs as soon as removal is attempted.
	/// </summary>
	private void removeFriend()
	{
		if ( GameUtility.GetGamePlayer().DeleteFriend( _fbPlayer.socialPlayer.playerKey ))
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
	
	/// <summary>
	/// Unlike removeFriend, the close callback here is only handed to the result popup and is never
	/// invoked directly.
	/// </summary>
	private void addFriend()
	{
		if ( GameUtility.GetGamePlayer().AddFriend( _fbPlayer.socialPlayer ))
		{
			Service.Get<PopupService>().ShowGeneralPopup(
				Text.Get("FRIEND_ADDED_TITLE"),
				Text.Get("FRIEND_ADDED_BODY"),
				ErrorType.OtherErrors, Text.Get("OK"), _onPopupCloseAction);
		}
		else
		{
			Service.Get<PopupService>().ShowErrorPopup(
				Text.Get("ERROR_ADDING_FRIEND_TITLE"),
				Text.Get("ERROR_ADDING_FRIEND_BODY"),
				ErrorType.OtherErrors,Text.Get("OK"), _onPopupCloseAction, true, false);
		}
	}
	

}
