using System;

/// <summary>
/// valid_until is in milliseconds but created_on is in seconds, so divide valid_until by 1000
/// before comparing the two.
/// </summary>
[Serializable]
    public sealed class AdminMessage
    {
        public string message_body;
        public string message_title;
        public string redeem_code;
        public string message_code;

        /// <summary>
        /// Returns the time that the admin message will become expired, in milliseconds from 1970 GMT+0
        /// </summary>
        public long valid_until;

        /// <summary>
        /// Returns the time that the admin message has been created, in seconds from 1970 GMT+0
        /// </summary>
        public int created_on;
    }
