/*
 * Represents one inbox message for the player, with its text, expiry time, optional banner image,
 * optional link and optional list of gifts. Read and claimed state is written through the game
 * player but read back through InboxService, and IsRewardClaimed also trusts the local is_claimed
 * flag. ClaimRewards grants the gifts to the player, marks the message claimed and shows a reward
 * popup whose close action runs the caller's callback. The banner methods turn the image URL into
 * a file name and a path under LocalPath.BannerPath.
 */
using System;
using System.Collections.Generic;

using EvbeDor;
using EvbeDor.Analytics;

[Serializable]
public class InboxObject : StateObject
{
    public uint _id;
    public int message_id;
    public bool isBroadcast;
    public int link;
    public Language language;
    public string title;
    public string message;
    public double expire_time;
    public string image;
    public List<int> unit_id;
    public List<InboxGiftObject> gift;
    public bool is_viewed;
    public bool is_claimed;
    public int type;
    public int weight;

    /// <summary>Kind of message, from type: a plain message, or one whose OK unlocks the tutorial skip or a Facebook sync.</summary>
    public enum INBOX_TYPE { DEFAULT, SKIP_TUTORIAL, SYNC_FACEBOOK }

    /// <summary>
    /// Casts the raw type number straight to the enum, so 0, 1 and 2 map to DEFAULT, SKIP_TUTORIAL
    /// and SYNC_FACEBOOK, and any other number yields an unnamed enum value.
    /// </summary>
    public INBOX_TYPE InboxType { get { return (INBOX_TYPE)type; } }

    public string url;

    /// <summary>The web page a Web link opens; empty when there is none.</summary>
    public string URL { get { return url ?? string.Empty; } }

    public InboxObject() {}

    public InboxObject(System.Collections.Generic.Dictionary<string, object> dictionary) : this(new DictionaryExtended(dictionary)) {}

    public InboxObject(DictionaryExtended info) : base(info) {}

    public uint ID
    {
        get { return _id; }
    }

    public int MessageID
    {
        get { return message_id; }
    }

    public bool IsBroadcast
    {
        get { return isBroadcast; }
    }

    public int BroadcastLink
    {
        get { return link; }
    }

    public Language Language
    {
        get { return language; }
    }

    public string Title
    {
        get { return title; }
    }

    public string Message
    {
        get { return message; }
    }

    public double ExpiryTime
    {
        get { return expire_time; }
    }

    public string BannerURL
    {
        get { return image; }
    }

    public List<int> UnitIDs
    {
        get { return unit_id; }
    }

    /// <summary>
    /// True whenever a gift list exists, even an empty one.
    /// </summary>
    public bool GotReward
    {
        get { return (gift != null); }
    }

    public List<InboxGiftObject> Gift
    {
        get { return gift; }
    }

    /// <summary>
    /// The read mark is stored on the game player under the broadcast flag and message id pair, so
    /// a broadcast and a personal message with the same id are kept apart.
    /// </summary>
    public void SetIsRead()
    {
        GameUtility.GetGamePlayer().SetInboxRead( IsBroadcast, MessageID );
    }

    /// <summary>
    /// Reads through InboxService rather than the player, so it reflects what that service holds
    /// for the same broadcast flag and id pair.
    /// </summary>
    public bool IsRead()
    {
        return Service.Get<InboxService>().IsInboxRead( IsBroadcast, MessageID );
    }

    /// <summary>
    /// Sets the local flag as well so IsRewardClaimed turns true at once, without depending on the
    /// player record reaching InboxService.
    /// </summary>
    public void SetRewardClaimed()
    {
        is_claimed = true;
        GameUtility.GetGamePlayer().SetInboxClaimed( IsBroadcast, MessageID );
    }

    /// <summary>
    /// Counts the reward as claimed if either InboxService has a record for this broadcast flag and
    /// id, or the local is_claimed flag is set.
    /// </summary>
    public bool IsRewardClaimed()
    {
        if( !Service.Get<InboxService>().HasRewardBeenClaimedBefore( IsBroadcast, MessageID ) && ( !is_claimed ) )
        {
            return false;
        }
        return true;
    }

    public string GetTimeLeftString()
    {
        double currentTime = EvbeDorUtilities.GetCurrentTime();

        double timeLeft = ExpiryTime - currentTime;

        // An expired message shows zero minutes, with the singular wording forced.
        if( timeLeft <= 0 )
        {
            return string.Format( Text.Get( "INBOX_MINUTES_LEFT", TextSubjectVerbAgreement.SINGULAR ), 0 );
        }

        string timeString = string.Empty;
        // Only the largest whole unit is shown and the value is truncated, so 1.9 days left reads
        // as 1 day and 59 seconds left reads as 0 minutes; the count also goes to Text.Get so it
        // can pick matching wording.
        if( timeLeft >= Constants.NUMBER_OF_SECONDS_PER_DAY )
        {
            int days = (int)(timeLeft / Constants.NUMBER_OF_SECONDS_PER_DAY);
            timeString = string.Format( Text.Get( "INBOX_DAYS_LEFT", days ), days );
        }
        else if( timeLeft >= Constants.NUMBER_OF_SECONDS_PER_HOUR )
        {
            int hours = (int)(timeLeft / Constants.NUMBER_OF_SECONDS_PER_HOUR);
            timeString = string.Format( Text.Get( "INBOX_HOURS_LEFT", hours ), hours );
        }
        else
        {
            int minutes = (int)(timeLeft / Constants.NUMBER_OF_SECONDS_PER_MINUTE);
            timeString = string.Format( Text.Get( "INBOX_MINUTES_LEFT", minutes ), minutes );
        }

        return timeString;
    }

    public bool IsExpire()
    {
        return IsExpire(EvbeDorUtilities.GetCurrentTime());
    }

    /// <summary>
    /// Reaching the expiry time exactly already counts as expired.
    /// </summary>
    public bool IsExpire(double currentTime)
    {
        double timeLeft = ExpiryTime - currentTime;

        if( timeLeft <= 0 )
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Gifts are granted in list order and each converted reward goes to the same index in rewards;
    /// a gift whose type matches none of the branches grants nothing and leaves its slot null. The
    /// method returns true once the loop finishes.
    /// </summary>
    public bool ClaimRewards(GalnovoAction OnClaimRewardsCallback = null)
    {
        GamePlayer player = GameUtility.GetGamePlayer();
        CustomReward[] rewards = new CustomReward[gift.Count];
        int i = 0;

        foreach( InboxGiftObject gift in this.gift )
        {
            if (gift.type.Equals("gold", StringComparison.Ordinal))
            {
                player.AddCoins(Convert.ToUInt32(gift.quantity), true);
                AnalyticsManager.trackResourceEarning(TrackingConstants.EARN_EVENT.INBOX, TrackingConstants.RESOURCE_TYPE.GOLD, gift.quantity, false);
                rewards[i] = new CustomReward(CustomReward.CustomRewardType.GOLD, gift.quantity);
            }
            else if (gift.type.Equals("premium_currency", StringComparison.Ordinal))
            {
                player.AddPremiumCurrency(gift.quantity);
                AnalyticsManager.trackResourceEarning(TrackingConstants.EARN_EVENT.INBOX, TrackingConstants.RESOURCE_TYPE.PREMIUM_CURRENCY, gift.quantity, false);
                rewards[i] = new CustomReward(CustomReward.CustomRewardType.PREMIUM_CURRENCY, gift.quantity);
            }
            else if (gift.type.Equals("social_currency", StringComparison.Ordinal))
            {
                player.AddSocialCurrency(gift.quantity);
                AnalyticsManager.trackResourceEarning(TrackingConstants.EARN_EVENT.INBOX, TrackingConstants.RESOURCE_TYPE.SOCIAL_POINTS, gift.quantity, false);
                rewards[i] = new CustomReward(CustomReward.CustomRewardType.SOCIAL_CURRENCY, gift.quantity);
            }
            else if (gift.type.Equals("unit", StringComparison.Ordinal))
            {
                // The key goes through its string form into uint.Parse, so a negative key throws.
                uint unit_id = uint.Parse(gift.key.ToString());
                int level = gift.level;
                player.SetPlayerUnitKnowledge(unit_id, UnitKnowledgeType.Possess, true);
                // Each copy is a separate unit: with quantity 3, three units are added, each given
                // the XP that GetLevelXP returns for level - 1 and tracked once, while the popup
                // gets a single entry carrying the count.
                for (int qty = 0; qty < gift.quantity; qty++)
                {
                    Unit u = player.AddUnit(unit_id, true);

                    uint exp = u.GetLevelXP(level - 1);
                    u.AddEXP((int)exp);

                    AnalyticsManager.trackUnit(u.unit_id, u.ID, TrackingConstants.AREA.INBOX, 1);
                }
                rewards[i] = new CustomReward(CustomReward.CustomRewardType.UNIT, gift.quantity, new Unit(unit_id));
            }
            else if (gift.type.Equals("energy", StringComparison.Ordinal))
            {
                player.AddEnergy(gift.quantity);
                rewards[i] = new CustomReward(CustomReward.CustomRewardType.BATTLE_ENERGY, gift.quantity);
            }
            else if (gift.type.Equals("hero_power", StringComparison.Ordinal))
            {
                player.AddHeroPower(gift.quantity);
                rewards[i] = new CustomReward(CustomReward.CustomRewardType.DEPLOY_ENERGY, gift.quantity);
            }
            else if (gift.type.Equals("evo_material", StringComparison.Ordinal))
            {
                uint evoID = uint.Parse(gift.key.ToString());
                EvolutionItem ev = player.AddEvolutionItem(evoID, gift.quantity, true);
                AnalyticsManager.trackItems(ev.itemId, ev.ID, TrackingConstants.ITEM_TYPE.CONSUMABLE, TrackingConstants.AREA.INBOX, 1);
                rewards[i] = new CustomReward(CustomReward.CustomRewardType.EVO, gift.quantity, new EvolutionItem(evoID));
            }

            ++i;
        }

        // The claim is recorded after the gifts have been granted and before the popup opens, so
        // it sticks whether or not the popup is ever closed.
        player.IsDirty = true;
        SetRewardClaimed();

        Service.Get<PopupService>().ShowGeneralPopupReward(
            Text.Get( "POPUP_REWARD_TITLE" ),
            Text.Get( "POPUP_REWARD_DESC" ),
            rewards,
            Text.Get( "BUTTON_OK" ),
            action =>
                {
                    // The callback runs only from the popup's close action, after the claim is
                    // stored, and receives the broadcast flag and message id.
                    if( OnClaimRewardsCallback != null )
                    {
                        OnClaimRewardsCallback.InvokeEvent( isBroadcast, MessageID );
                    }
                },
            false );

        return true;
    }

    #region Banner

    /// <summary>
    /// A null or empty URL means no banner.
    /// </summary>
    /// <summary>Whether the gifts include premium currency (prisms), which the server hands out itself.</summary>
    public bool HasPrism()
    {
        return gift != null && gift.Exists(g => g.type == "premium_currency");
    }

    /// <summary>
    /// Drops a link this version can't follow: a link type ProcessLink does not know, or a Web link
    /// without a URL.
    /// </summary>
    public void CheckLink()
    {
        if (!Enum.IsDefined(typeof(InboxBroadcastLinkType), link) || (link == (int)InboxBroadcastLinkType.Web && URL.Length == 0))
        {
            link = 0;
        }
    }

    public bool HasBanner()
    {
        if(string.IsNullOrEmpty(BannerURL)) {
            return false;
        }
        return true;
    }

    /// <summary>
    /// True only when the URL yields a non-empty file name and a file already exists at
    /// GetBannerLocalPath.
    /// </summary>
    public bool CheckBannerFileExists()
    {
        string filename = GetBannerName();
        if(string.IsNullOrEmpty(filename)) {
            return false;
        }

        if( !System.IO.File.Exists( GetBannerLocalPath() ) )
        {
            return false;
        }
        return true;
    }

    public string GetBannerName()
    {
        // Takes the part after the last '/', so "a/b/banner.png" gives "banner.png" and a URL with
        // no '/' is returned whole.
        string[] splitData = BannerURL.Split('/');
        int len = splitData.Length;
        if(len == 0) {
            return string.Empty;
        }
        return splitData[len - 1];
    }

    public string GetBannerLocalPath()
    {
        // Joins the folder and file name with no separator between them.
        return string.Format( "{0}{1}", LocalPath.BannerPath, GetBannerName() );
    }

    #endregion

    public override string GetFileName()
    {
        return "Inbox";
    }
}
