/*
 * Asks the server whether today's login reward can be claimed, but only after the tutorial is
 * complete, the network is available and no resources are missing. The coroutine shows a polling
 * indicator during the request and then parses the JSON reply. When can_login is true, it opens
 * the daily login popup with the login day and item id and locks the prism HUD. A failed request
 * logs a warning and passes the status to the shared error handler.
 */
using System;
using System.Collections.Generic;

using UnityEngine;


using FieldTypeMap = System.Collections.Generic.Dictionary<string, object>;
using BattleServerModel = System.Collections.Generic.Dictionary<string, object>;
using FieldTypeLookupMap = System.Collections.Generic.Dictionary<string, object>;

using EvbeDor;
using System.Collections;
using JsonFx.Json;
using UnityExtensions;

public class DailyLogin {

    public DailyLogin()
    {
    }

    public void InitDailyLogin(MonoBehaviour bh)
    {
        TutorialService tut_service = Service.Get<TutorialService>();
        if (!tut_service.TutorialComplete)
        {
            return;
        }

        if (!EvbeDorUtilities.IsNetworkNotAvailable() && !GameUtility.HasMissingResource())
        {
            bh.StartTask(CheckDailyLogin());
        }
    }

    // Get data from server
	IEnumerator CheckDailyLogin () {
        Service.Get<PopupService>().ShowPolling();
        HttpTask request = Service.Get<ServerService>().GetDailyLoginReward();
        yield return request.UntilDone;
        
        Service.Get<PopupService>().HidePolling();
        if (request.Response.IsSuccess())
        {
            string json = request.Response.GetDecodedResponse();
            FieldTypeLookupMap data = JsonReader.Deserialize<FieldTypeLookupMap>(json);
            // A null reply or a missing can_login key counts as false, so no popup is shown.
            bool canLogin = data != null && data.ContainsKey("can_login") ? Convert.ToBoolean(data["can_login"]) : false;
            if (canLogin)
            {
                // Once can_login is true, login_day and item_id are read without a key check, so
                // the reply must contain both.
                int loginDay = Convert.ToInt32(data["login_day"]);
                // This item id is handed on with the day; DailyLoginRewardList later moves the
                // entry with this id into the slot the player clicks.
                int riggedID = Convert.ToInt32(data["item_id"]);

                Service.Get<PopupService>().ShowDailyLogin(loginDay, riggedID);
                Service.Get<HUDService>().SetPrismLock(true);
            }
        }
        else
        {
            D.Warn("Daily login Server called failed For url "+request.RequestUri);
            GameUtility.HandleErrorMessage(request.Response.Status);
        }
    }
}
