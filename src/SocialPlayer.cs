/*
 * Holds a social player's profile (key, name, level, leader unit, login and last-used times,
 * social id, bot flag) and converts it to and from a string-keyed dictionary. ToDict writes each
 * field under a fixed key and the DictionaryExtended constructor reads the same keys back, so the
 * two must change together. getDisplayName chooses what to show, looking up
 * FacebookHelper.fbFriends for players who are not bots.
 */
using System;
using System.Collections.Generic;

using EvbeDor;

public class SocialPlayer
{
    public string playerKey;

    public string playerName;

    public int playerLevel;

    public long lastLoginTime;

    public Unit leaderCard;

    public string socialId;

    /// <summary>
    /// Only the copy and dictionary constructors set this; the key-only and full-argument
    /// constructors leave it false.
    /// </summary>
    public bool isBot = false;

    /// <summary>
    /// Stays 0 unless a constructor is given a value or the dictionary holds one.
    /// </summary>
    public long lastUsedTime = 0;

    #region JSONnify member functions
    //add/remove members here.
    public virtual Dictionary<string, object> ToDict()
    {
        Dictionary<string, object> dict = new Dictionary<string, object>();
        dict.Add("playerKey", playerKey);
        dict.Add("playerName", playerName);
        dict.Add("playerLevel", playerLevel);
        // Writes null when leaderCard is null, so a player built from only a key can still be
        // serialized.
        dict.Add("leaderCard", leaderCard != null ? leaderCard.ToDict() : null);
        dict.Add("lastLoginTime", lastLoginTime);
        dict.Add("lastUsedTime", lastUsedTime);
        dict.Add("socialId", socialId);
        dict.Add("isBot", isBot);
        return dict;
    }
    #endregion

    public SocialPlayer() { } //for JSON

    public SocialPlayer(string playerKey)
    {
        this.playerKey = playerKey;
    }

    public SocialPlayer(string playerKey, string playerName, int playerLevel, Unit leaderCard, long lastLoginTime, string socialId, long lastUsedTime = 0)
    {
        this.playerKey = playerKey;
        this.playerName = playerName;
        this.playerLevel = playerLevel;
        this.leaderCard = leaderCard;
        this.lastLoginTime = lastLoginTime;
        this.lastUsedTime = lastUsedTime;
        this.socialId = socialId;
    }

    /// <summary>
    /// Copies every field, including isBot, which the full-argument constructor cannot set.
    /// </summary>
    public SocialPlayer(SocialPlayer p)
    {
        this.playerKey = p.playerKey;
        this.playerName = p.playerName;
        this.playerLevel = p.playerLevel;
        this.leaderCard = p.leaderCard;
        this.lastLoginTime = p.lastLoginTime;
        this.lastUsedTime = p.lastUsedTime;
        this.socialId = p.socialId;
        this.isBot = p.isBot;
    }

    /// <summary>
    /// Wraps the plain dictionary so both input forms are parsed by the same constructor.
    /// </summary>
    public SocialPlayer(Dictionary<string,object> dictionary)
        :
    this( new EvbeDor.DictionaryExtended(dictionary) ) { }

    public SocialPlayer(EvbeDor.DictionaryExtended info )
    {
        playerKey = info.Get<string>("playerKey");
        playerName = info.Get<string>("playerName");
        playerLevel = info.Get<int>("playerLevel");
        leaderCard = new Unit(info.Get<Dictionary<string,object>>("leaderCard"));
        // Reading as object and converting means a number stored as another numeric type, such as
        // int or double, still ends up as a long.
        lastLoginTime = Convert.ToInt64( info.Get<object>("lastLoginTime") );
        lastUsedTime = Convert.ToInt64( info.Get<object>("lastUsedTime") );
        socialId = info.Get<string>("socialId");
        isBot = info.Get<bool>("isBot");
    }

    /// <summary>
    /// Bots use the stored playerName. Other players get their Facebook friend name when socialId
    /// matches an entry in fbFriends, and otherwise fall back to playerKey, never playerName. For
    /// example, a non-bot whose socialId is not in fbFriends gets its playerKey.
    /// </summary>
    public string getDisplayName()
    {
        if (isBot)
        {   // we cannot get NPC name from local
            return playerName;
        }
        else
        {
            if (socialId != null)
            {
                FacebookFriend temp;
                // On a miss TryGetValue sets temp to null, so the check below covers both a
                // missing entry and one stored as null.
                FacebookHelper.fbFriends.TryGetValue(socialId, out temp);
                if (temp != null)
                {
                    return temp.FbName;
                }    
            }
            return playerKey;
        }
    }

    /// <summary>
    /// This and the following properties read and write the same fields directly, so setting either
    /// name changes both.
    /// </summary>
    public string player_key
    {
        get
        {
            return this.playerKey;
        }
        set
        {
            this.playerKey = value;
        }
    }


    public string name
    {
        get
        {
            return this.playerName;
        }
        set
        {
            this.playerName = value;
        }
    }

    public int level
    {
        get
        {
            return this.playerLevel;
        }
        set
        {
            this.playerLevel = value;
        }
    }

    public long last_login
    {
        get
        {
            return this.lastLoginTime;
        }
        set
        {
            this.lastLoginTime = value;
        }
    }

    public Unit leader
    {
        get
        {
            return this.leaderCard;
        }
        set
        {
            this.leaderCard = value;
        }
    }

    public string social_id
    {
        get
        {
            return this.socialId;
        }
        set
        {
            this.socialId = value;
        }
    }

}
