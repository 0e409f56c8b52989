/*
 * Lets the player type a promotional code and redeem it with the server. Start localizes the
 * labels and hooks the input field, so submitting or leaving the field upper-cases the text and
 * enables the redeem button. RedeemButtonPressed rejects a blank field or a missing network;
 * otherwise it shows a polling indicator and sends the code. RedeemCodeResponse turns the server's
 * JSON reward bundle into reward entries shown in a popup, or shows an invalid-code error.
 */
using UnityEngine;
using System.Collections.Generic;
using EvbeDor;
using UnityExtensions;
using JsonFx.Json;

public class CodeRedemptionPage : MonoBehaviour
{
	public SocialScene socialScene;
	
	public UILabel titleLabel;
	public UILabel descriptionLabel;
	public UILabel codeLabel;
	
	public UILabel redeemLabel;
	public UIInput inputField;
	public UIButton searchButton;
	
	// Use this for initialization
	void Start ()
	{
		titleLabel.SetLocalizedText("SOCIAL_CODE_REDEMPTION_TITLE");
		descriptionLabel.SetLocalizedText("SOCIAL_CODE_REDEMPTION_DESCRIPTION");
		codeLabel.SetLocalizedText("SOCIAL_CODE_REDEMPTION_CODE_PLACEHOLDER");
		
		redeemLabel.SetLocalizedText("BUTTON_REDEEM");
		inputField.onSubmit += onSubmit;
		inputField.onSelected += onSelected;
		
		// The button stays disabled until onSubmit or onSelected checks the text; OnDisable
		// restores this state and clears the field.
		searchButton.isEnabled = false;
		
		if( gameObject.GetComponentInChildren<GeneralPopupOrganizer>() ) {
			gameObject.GetComponentInChildren<GeneralPopupOrganizer>().Organize();
		}
	}
	
	void OnDisable() {
		inputField.text = string.Empty;
		searchButton.isEnabled = false;
	}
	
	public void RedeemButtonPressed () {
		// Blank input shows an error popup whose OK button closes it, then returns without calling
		// the server.
		if ( inputField.text.Length == 0 ) {
			inputField.text = string.Empty;
			
			PopupService service = Service.Get<PopupService>();
			string log = Text.Get("BUTTON_OK", TextSubjectVerbAgreement.SINGULAR );
			
			service.ShowGeneralPopup(Text.Get("ERROR_REDEMPTION_CODE_INPUT_FIELD_BLANK_TITLE", TextSubjectVerbAgreement.SINGULAR ),
			                         Text.Get("ERROR_REDEMPTION_CODE_INPUT_FIELD_BLANK_DESCRIPTION", TextSubjectVerbAgreement.SINGULAR ),
			                         ErrorType.OtherErrors,
			                         log,
			                         delegate (object[] action) {
				Service.Get<PopupService>().CloseTopestPopup(false);
				return;
			},
			string.Empty, null, false, false);
			return;
		}
		
		Debug.Log("startSearch for " + inputField.text);
		
		// The polling indicator stays on screen until RedeemCodeResponse hides it.
		if ( !EvbeDorUtilities.IsNetworkNotAvailable() ) {
			Service.Get<PopupService>().ShowPolling( string.Empty );
			Service.Get<ServerService>().RedeemCode(inputField.text, 0, RedeemCodeResponse);
		}
		else {
			Service.Get<PopupService>().ShowNetworkUnAvailable(null);
		}
		
		// Disabled right after sending, or when the network is missing; the server response
		// re-enables it.
		searchButton.isEnabled = false;
	}
	
	bool isValidKey(string text) {
		//maximum character length is not decided ...
		if ( text.Length < 0 ) {
			return false;
		}
		
		return true;
	}
	
	/// <summary>
	/// Codes are upper-cased here, and again when the field is deselected, before the redeem button
	/// is enabled.
	/// </summary>
	void onSubmit(string val) {
		inputField.text = val.ToUpper();
		
		searchButton.isEnabled = isValidKey(inputField.text);
		
	}
	
	void onSelected(bool selected) {
		if ( !selected ) {
			inputField.text = inputField.text.ToUpper();
			searchButton.isEnabled = isValidKey(inputField.text);
		}
	}
	
	
	/// <summary>
	/// Called back by ServerService with the HTTP response as param[0]; it re-enables the redeem
	/// button after both success and failure.
	/// </summary>
	public void RedeemCodeResponse(object[] param)
	{
		Service.Get<PopupService>().HidePolling();
		
		searchButton.isEnabled = true;
		HttpResponse response = param[0] as HttpResponse;
		
		if ( response.IsSuccess() ) {
			Debug.Log("RedeemCodeResponse Success");
			Debug.Log(response.GetDecodedResponse());
			string str = response.GetDecodedResponse();
			// A success with an empty body, or a body that deserializes to null, shows no popup.
			if ( !string.IsNullOrEmpty(str) ) {
				CodeRedemptionReward reward = JsonReader.Deserialize<CodeRedemptionReward>(str);
				if ( reward != null ) {
					
					reward.GetReward();
					
					// Each bundle entry fills the reward slot with the same index, and the entry's
					// key string selects the reward type.
					List<KeyValuePair<string, string>> bundleList = reward.GetBundleContentAsList();
					CustomReward[] rewardList = new CustomReward[bundleList.Count];
					int i = 0;
					foreach( KeyValuePair<string, string>  kvp in bundleList ) { 
						// The key "hero_power" maps to Stamina, and "social_currency" maps to
						// Gems.
						if (kvp.Key.Equals("hero_power", System.StringComparison.Ordinal))
						{
							rewardList[i] = new CustomReward((int)CustomRewardType.Stamina, int.Parse (kvp.Value), null);
						}
						else if (kvp.Key.Equals("energy", System.StringComparison.Ordinal))
						{
							rewardList[i] = new CustomReward((int)CustomRewardType.Energy, int.Parse (kvp.Value), null);
						}
						else if (kvp.Key.Equals("coins", System.StringComparison.Ordinal))
						{
							rewardList[i] = new CustomReward((int)CustomRewardType.Coin, int.Parse (kvp.Value), null);
						}
						else if (kvp.Key.Equals("social_currency", System.StringComparison.Ordinal))
						{
							rewardList[i] = new CustomReward((int)CustomRewardType.Gems, int.Parse (kvp.Value), null);
						}
						else if (kvp.Key.Equals("unit", System.StringComparison.Ordinal))
						{
							// Unit and evolution-material values have the form "id:amount", so
							// "12:3" yields id 12 and amount 3. A value without a colon, or with
							// non-numeric parts, makes the parse throw.
							string[] temp = kvp.Value.Split(':');
							uint unitId = uint.Parse(temp[0]);
							int unitAmount = int.Parse (temp[1]);
							
							rewardList[i] = new CustomReward((int)CustomRewardType.GetItem, unitAmount, new Unit(unitId));
						}
						else if (kvp.Key.Equals("evo_material", System.StringComparison.Ordinal))
						{
							string[] temp = kvp.Value.Split(':');
							uint itemId = uint.Parse(temp[0]);
							int itemAmount = int.Parse (temp[1]);
							
							rewardList[i] = new CustomReward((int)CustomRewardType.EvolutionItem, itemAmount, new EvolutionItem(itemId));
						}
						i++;
					}
					
					Service.Get<PopupService>().ShowGeneralPopupReward(Text.Get("POPUP_REWARD_TITLE", TextSubjectVerbAgreement.SINGULAR),
					                                                               Text.Get("POPUP_REWARD_DESC", TextSubjectVerbAgreement.SINGULAR),
					                                                               rewardList,
					                                                               Text.Get("BUTTON_OK", TextSubjectVerbAgreement.SINGULAR),
					                                                               null, false);
				}
			}
		}
		else {
			Debug.Log("RedeemCodeResponse failed");
			
			// Any unsuccessful response is reported to the player as an invalid code.
			Service.Get<PopupService>().ShowErrorPopup(Text.Get("ERROR_REDEMPTION_CODE_INVALID_CODE_TITLE", TextSubjectVerbAgreement.SINGULAR),
			                                                       Text.Get("ERROR_REDEMPTION_CODE_INVALID_CODE_DESCRIPTION", TextSubjectVerbAgreement.SINGULAR),
			                                                       ErrorType.OtherErrors,
			                                                       Text.Get("BUTTON_OK", TextSubjectVerbAgreement.SINGULAR),
			                                                       null, true, false);
		}
	}
}
