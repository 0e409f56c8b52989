/*
 * Builds the dictionary of default fields sent with server requests. The device token is read once
 * at construction, while the client timestamp and the player key are fetched again on every
 * toDictionary call, so a single instance can be reused across requests.
 */
using UnityEngine;
using System.Collections.Generic;

public sealed class GB_DEFAULT {
    //Defaults
    public byte device_type;
    private double client_time;
    private string device_token;
    public byte language;
    public string server_identifier;
    public string publisher_id;
    public string account_type;

    //Constructors
    public GB_DEFAULT(){
		device_type = 2;
		device_token = UtilityBinding.getUUID();
    }
    //Dictionary Interface
    public Dictionary<string,object> toDictionary( bool config ){
		// player_key, session_token and server_identifier are added only when present, while
		// account_type and publisher_id are always added, null or not.
		Dictionary<string,object> defaults = new Dictionary<string, object>();
		defaults.Add("device_type", device_type);
		defaults.Add("language", language);
        defaults.Add("device_token" , device_token);
        defaults.Add("client_time", EvbeDor.EvbeDorUtilities.CurrentTimeStamp() );
        defaults.Add("publisher_id", publisher_id);

		string playerKey = EvbeDor.EvbeDorUtilities.getPlayerKey();
		if (!string.IsNullOrEmpty(playerKey))
		{
			defaults.Add("player_key", playerKey);
			// The session token is derived from the same player key added just above.
			defaults.Add("session_token", UtilityBinding.getSessionToken(playerKey));
		}
        

		if(server_identifier != null){
            defaults.Add( "server_identifier", server_identifier );
        }
        
		if( config )
        {
            // Requests game configs only when the caller passes config as true.
            defaults.Add("game_configs", "1");
        }
        
		defaults.Add("account_type", account_type);
		return defaults;
    }

}
