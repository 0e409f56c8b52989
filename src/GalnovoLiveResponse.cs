/*
 * Holds a reply's status as both text and number, an info message, a token and a game user id.
 */
using System;

[Serializable]
    public sealed class GalnovoLiveResponse
    {
        public string status;
        public string info;
        public int status_no;
        public string token;
        public string game_user_id;
    }
