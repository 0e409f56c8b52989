/*
 * Decides what the player sees after startup. The tutorial check runs while the tutorial is
 * incomplete, or when the network is down or resources are missing; otherwise the server is asked
 * for today's login reward. If a reward is due, the daily login popup opens with the login day and
 * the server-chosen item ID, and the prism is locked. If not, the news popup shows when broadcasts
 * exist (always when forced, else only if one is unread), and otherwise the forced-tutorial check
 * runs. InitDailyLogin stores m_questHandler, which every later tutorial check uses, so it must
 * run before LaunchNewsPopup.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using JsonFx.Json;
using EvbeDor;
using UnityExtensions;

public class DailyService : EvbeDor.CSingleton {

	HQuestHandler m_questHandler;

	public bool m_dailylogin_launched;

	// Called after popup close.
	public void InitDailyLogin(MonoBehaviour bh) {

		TutorialService tutorialService = Service.Get<TutorialService>();
		m_questHandler = bh.GetComponent<HQuestHandler>();

		if (!tutorialService.TutorialComplete) {
			Service.Get<TutorialService>().CheckForForceTutorial(bh.GetComponent<HQuestHandler>());
		} else {
			if (!EvbeDorUtilities.IsNetworkNotAvailable() && !GameUtility.HasMissingResource()) {
				bh.StartTask(CheckDailyLogin());
			} else {
				Service.Get<TutorialService>().CheckForForceTutorial(bh.GetComponent<HQuestHandler>());
			}
		}
	}

	IEnumerator CheckDailyLogin(){
		D.Log("Checking Daily Login");

		Service.Get<PopupService>().ShowPolling(string.Empty);
		HttpTask request = Service.Get<ServerService>().GetDailyLoginReward(0, null);
		yield return request.UntilDone;
		Service.Get<PopupService>().HidePolling();
		
		if(request.Response.IsSuccess()) {
			string json = request.Response.GetDecodedResponse();
			Dictionary<string, object> data = JsonReader.Deserialize<Dictionary<string, object>>(json);
			// A missing or false can_login counts as no reward, and so does a body that
			// deserializes to null.
			bool canLogin = data != null && data.ContainsKey("can_login") && Convert.ToBoolean(data["can_login"]);
			if(canLogin){
				GameUtility.GetGamePlayer().doneDailyLogin = true;

				m_dailylogin_launched = true;

				// login_day sets the calendar day, and item_id becomes the rigged chest prize in
				// DailyLoginRewardList.
				int loginDay = Convert.ToInt32(data["login_day"]);
				int riggedID = Convert.ToInt32(data["item_id"]);
				Service.Get<PopupService>().ShowDailyLogin(loginDay, riggedID);

				Service.Get<HUDService>().SetPrismLock(true);
			}
			else {

				// No login reward today, show the news popup instead.
				this.StartTask(_LaunchNewsPopup(false));
			}

			// モバメ連動.
			Service.Get<IAPService>().GetInAppPurchaseData(IAPDataRequestLocation.IAPDataRequestLocationDailyService);
		} else {
			D.Warn ("Daily login Server called failed For url " + request.RequestUri);
			GameUtility.HandleErrorMessage(request.Response.Status);

		}
	}

	public void LaunchNewsPopup() {
		this.StartTask(_LaunchNewsPopup(true));
	}

	IEnumerator _LaunchNewsPopup(bool bForce = false) {

		var service = Service.Get<InboxService>();

		// Wait inbox data load.
		while (service.m_get_inbox_data) {
			// Waits frame by frame until InboxService clears m_get_inbox_data, so the broadcast
			// list is read only after it has loaded.
			yield return null;
		}

		List<InboxObject> broadcasts = service.InboxBroadcastObjectList;
		if( broadcasts != null && broadcasts.Count>0 ) {
			// When forced (after a claim), news shows whenever any broadcast exists; otherwise it
			// shows only when at least one is unread.
			if( bForce ) {
				Service.Get<PopupService>().ShowNewsPopup(action => StartCoroutine("CheckForceTutorial"));
			} else {
				bool bShow = false;
				foreach(var broadcast in broadcasts) {
					if(!broadcast.IsRead()) {
						bShow = true;
						break;
					}
				}
				if( bShow ) {
					Service.Get<PopupService>().ShowNewsPopup(action => StartCoroutine("CheckForceTutorial"));
				}else {
					Service.Get<TutorialService>().CheckForForceTutorial(m_questHandler);
				}
			}
		}else {
			Service.Get<TutorialService>().CheckForForceTutorial(m_questHandler);
		}

		yield return null;
	}

	// Stop Coroutine 後にお知らせが重なって起動する事があるので遅延呼び出し.
	IEnumerator CheckForceTutorial() {
		yield return new WaitForSeconds(0.1f);

		Service.Get<TutorialService>().CheckForForceTutorial(m_questHandler);
		yield return null;
	}



}
