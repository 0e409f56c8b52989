/*
 * Keeps a login response's token and game user id and turns them into the access-info dictionary
 * that EvbeDorUtilities writes to, and reads back from, the encrypted token file.
 * UpdateGalnovoAccessInfo builds and saves that dictionary, GetGalnovoAccessInfo replaces it with
 * the saved copy, and IsUserGuest reads the network number stored in it.
 */
using System.Collections.Generic;
using UnityEngine;

using EvbeDor;
using UnityExtensions;

namespace EvbeDor
{
    public sealed class GalnovoLiveLoginResponse
    {
        public Dictionary<string, object> galnovo_access_Info { get; private set; }
        public string status;
        public string game_user_id;
        public string token;
        public string status_no;
        public NetworkType m_networkType;

        public GalnovoLiveLoginResponse() {
            this.galnovo_access_Info = new Dictionary<string, object>();
        }

        public void
        UpdateGalnovoAccessInfo(NetworkType networkType) {
			m_networkType = networkType;
            // The network type is recorded before this check, so it changes even when both token
            // and user id are empty and nothing is saved; either one being set is enough to clear
            // and overwrite the saved info.
            if (string.IsNullOrEmpty (this.token) && string.IsNullOrEmpty (this.game_user_id)) {
                return;
            }
            this.galnovo_access_Info.Clear ();
            this.galnovo_access_Info.Add ("galnovoAccessToken", token);
            this.galnovo_access_Info.Add ("game_user_id", game_user_id);
            this.galnovo_access_Info.Add("galnovoLastBindNetwork", (int)networkType);

			EvbeDorUtilities.SaveGalnovoAccessInfo (this.galnovo_access_Info);
        }

        public void
        GetGalnovoAccessInfo() {
            this.galnovo_access_Info = EvbeDorUtilities.GetGalnovoAccessInfo ();
        }

        public bool IsUserGuest {
            get {
                if (this.galnovo_access_Info.Count != 0) {
                    int lastNetwork = (int)this.galnovo_access_Info["galnovoLastBindNetwork"];
                    if (lastNetwork == 2) {
                        return true;
                    }
                }
                return false;
            }
        }
    }
}
