/*
 * Represents a shop bundle loaded from a server dictionary and written back by ToDict. It holds
 * coins, social currency, energy, hero power, inventory space, gacha tickets, evolution materials
 * and units, plus a purchase limit, an expiry, a promotion end and an optional trigger. Callers
 * check CanPurchaseBundle before PurchaseBundle, which raises the player's purchase count, grants
 * each positive content, logs analytics and flags the player as changed. ActivateTrigger stores an
 * event-triggered bundle's start time in the player's eventBundleTriggerTime, and
 * IsTriggerDurationOver and the trigger countdown read it back. Countdown strings measure against
 * the shop service's last bundle update time, while IsExpire uses the current time utility.
 */
using System;
using System.Collections.Generic;
using EvbeDor;
using EvbeDor.Analytics;

/// <summary>
/// Each field is read in the constructor and written in ToDict under a key equal to its own name,
/// so a rename must change both places together.
/// </summary>
[Serializable]
public class BundleObject : StateObject
{
    #region Variables
    public int bundle_id;
    public string _name;
    public string _description;
    /// <summary>
    /// A value of 1 marks an event bundle and 2 an event-triggered one (see IsEvent and
    /// IsEventTriggered). Only type 2 records a trigger start time.
    /// </summary>
    public int type;
    public int price;
    public int promo_price;
    /// <summary>
    /// A limit of 0 means unlimited: IsOverPurchaseLimit returns false and CanPurchaseBundle
    /// returns true straight away.
    /// </summary>
    public int purchase_limit;
    public int item_coins;
    public int item_hero_power;
    public int item_energy;
    public int item_social_currency;
    public int item_inventory_space;
    /// <summary>
    /// Stays null, not empty, when the source has no "item_unit" dictionary, so every reader checks
    /// for null.
    /// </summary>
    public List<BundleItemUnit> item_unit;
    public List<BundleItemEvoMaterial> item_evo_material;
    public int item_social_gacha_ticket;
    public int item_premium_gacha_ticket;
    /// <summary>
    /// A value of 0 means the bundle never expires. Otherwise it is compared with the current time,
    /// and the remaining time is formatted as seconds.
    /// </summary>
    public double end_date;
    /// <summary>
    /// A value of 0 means no promotion. IsOnPromotion is true only while the current time is
    /// strictly below this value.
    /// </summary>
    public double promo_end_date;
    /// <summary>
    /// Null means no trigger: the condition check and the duration check both return false.
    /// </summary>
    public BundleTrigger trigger;
    #endregion

    #region Constructors
    public BundleObject() { }  // empty constructor 
    public BundleObject(Dictionary<string, object> dictionary) : this(new DictionaryExtended(dictionary)) { }
    public BundleObject(DictionaryExtended info) : base(info)
    {    
        bundle_id = info.Get<int>("bundle_id");
        _name = info.Get<string>("_name");
        _description = info.Get<string>("_description");
        type = info.Get<int>("type");
        price = info.Get<int>("price");
        promo_price = info.Get<int>("promo_price");
        purchase_limit = info.Get<int>("purchase_limit");
        item_coins = info.Get<int>("item_coins");
        item_hero_power = info.Get<int>("item_hero_power");
        item_energy = info.Get<int>("item_energy");
        item_social_currency = info.Get<int>("item_social_currency");
        item_inventory_space = info.Get<int>("item_inventory_space");
        item_social_gacha_ticket = info.Get<int>("item_social_gacha_ticket");
        item_premium_gacha_ticket = info.Get<int>("item_premium_gacha_ticket");

        // Nested lists arrive as dictionaries whose values are the entries. The keys are ignored
        // and the order follows the dictionary's enumeration; ToDict fills these dictionaries with
        // keys "0", "1" and so on.
        Dictionary<string, object> dict = info.Get<Dictionary<string, object>>("item_unit");
        if (dict != null)
        {
            item_unit = new List<BundleItemUnit>();

            foreach (KeyValuePair<string, object> kvp in dict)
            {
                item_unit.Add(new BundleItemUnit(kvp.Value as Dictionary<string, object>));
            }
        }

        dict = info.Get<Dictionary<string, object>>("item_evo_material");
        if (dict != null)
        {
            item_evo_material = new List<BundleItemEvoMaterial>();

            foreach (KeyValuePair<string, object> kvp in dict)
            {
                item_evo_material.Add(new BundleItemEvoMaterial(kvp.Value as Dictionary<string, object>));
            }
        }

        // Dates are read as strings and parsed with the current culture. A null string converts to
        // 0, which means no expiry or no promotion.
        end_date = Convert.ToDouble(info.Get<string>("end_date"));
        promo_end_date = Convert.ToDouble(info.Get<string>("promo_end_date"));
        trigger = info.Get<BundleTrigger>("trigger");
    }
    #endregion

    #region Properties
    public int BundleID { get { return bundle_id; } }
    public string Name { get { return _name; } }
    public string Description { get { return _description; } }
    public int Cost { get { return price; } }
    public int PromoCost { get { return promo_price; } }
    public int PurchaseLimit { get { return purchase_limit; } }
    public BundleType Type { get { return (BundleType)type; } }
    public bool IsEvent { get { return type == 1; } }
    public bool IsEventTriggered { get { return type == 2; } }
    public double ExpiryTime { get { return end_date; } }
    public double PromoEndTime { get { return promo_end_date; } }
    public int ItemCoins { get { return item_coins; } }
    public int ItemSocialCurrency { get { return item_social_currency; } }
    public int ItemHeroPower { get { return item_hero_power; } }
    public int ItemEnergy { get { return item_energy; } }
    public int ItemInventorySpace { get { return item_inventory_space; } }
    public int ItemSocialGachaTicket { get { return item_social_gacha_ticket; } }
    public int ItemPremiumGachaTicket { get { return item_premium_gacha_ticket; } }
    public List<BundleItemUnit> ItemUnit { get { return item_unit; } }
    public List<BundleItemEvoMaterial> ItemEvoMaterial { get { return item_evo_material; } }
    #endregion

    #region Public Methods
    /// <summary>
    /// Implement toDict so that mobile can save its data to the server.
    /// </summary>
    public override Dictionary<string, object> ToDict()
    {
        // Base fields go in first. Add throws if the base dictionary already holds any of the keys
        // below.
        Dictionary<string, object> dict = base.ToDict();
        dict.Add("bundle_id", bundle_id);
        dict.Add("_name", _name);
        dict.Add("_description", _description);
        dict.Add("type", type);
        dict.Add("price", price);
        dict.Add("promo_price", promo_price);
        dict.Add("purchase_limit", purchase_limit);
        dict.Add("item_coins", item_coins);
        dict.Add("item_hero_power", item_hero_power);
        dict.Add("item_energy", item_energy);
        dict.Add("item_social_currency", item_social_currency);
        dict.Add("item_inventory_space", item_inventory_space);
        dict.Add("item_social_gacha_ticket", item_social_gacha_ticket);
        dict.Add("item_premium_gacha_ticket", item_premium_gacha_ticket);

        if (item_unit != null)
        {
            Dictionary<string, object> itemUnits = new Dictionary<string, object>();
            int counter = 0;

            foreach (BundleItemUnit unit in item_unit)
            {
                // Entries get keys "0", "1", ... in list order, the shape the constructor reads
                // back.
                itemUnits.Add(counter.ToString(), unit.ToDict());
                counter += 1;
            }

            dict.Add("item_unit", itemUnits);
        }

        if (item_evo_material != null)
        {
            Dictionary<string, object> itemEvoMaterials = new Dictionary<string, object>();
            int counter = 0;

            foreach (BundleItemEvoMaterial mat in item_evo_material)
            {
                itemEvoMaterials.Add(counter.ToString(), mat.ToDict());
                counter += 1;
            }

            dict.Add("item_evo_material", itemEvoMaterials);
        }

        // end_date need to be a string. Otherwise it'll produce Infinity number.
        dict.Add("end_date", end_date.ToString());
		dict.Add("promo_end_date", promo_end_date.ToString());
        // The trigger is stored as the BundleTrigger object itself, unlike the item lists, which
        // are converted with ToDict.
        dict.Add("trigger", trigger);        

        return dict;
    }

    /// <summary>
    /// Return bundle content in the form of a list of KeyValuePair.
    /// </summary>
    public List<KeyValuePair<string, string>> GetBundleContentAsList()
    {
        // Only positive amounts are listed, in a fixed order: currencies and tickets, then
        // evolution materials, then units. Materials and units are encoded as "id:quantity", so
        // unit 12 with quantity 3 becomes ("unit", "12:3"), the form GetRewardUnitList splits.
        List<KeyValuePair<string, string>> list = new List<KeyValuePair<string, string>>();

        if (ItemCoins > 0)
        {
            KeyValuePair<string, string> kvp = new KeyValuePair<string, string>("coins", ItemCoins.ToString());
            list.Add(kvp);
        }

        if (ItemSocialCurrency > 0)
        {
            KeyValuePair<string, string> kvp = new KeyValuePair<string, string>("social_currency", ItemSocialCurrency.ToString());
            list.Add(kvp);
        }

        if (ItemEnergy > 0)
        {
            KeyValuePair<string, string> kvp = new KeyValuePair<string, string>("energy", ItemEnergy.ToString());
            list.Add(kvp);
        }

        if (ItemHeroPower > 0)
        {
            KeyValuePair<string, string> kvp = new KeyValuePair<string, string>("hero_power", ItemHeroPower.ToString());
            list.Add(kvp);
        }

        if (ItemInventorySpace > 0)
        {
            // Listed under the key "inventory", not under the field's name.
            KeyValuePair<string, string> kvp = new KeyValuePair<string, string>("inventory", ItemInventorySpace.ToString());
            list.Add(kvp);
        }
        
        if (ItemSocialGachaTicket > 0)
        {
            KeyValuePair<string, string> kvp = new KeyValuePair<string, string>("social_gacha_ticket", ItemSocialGachaTicket.ToString());
            list.Add(kvp);
        }

        if (ItemPremiumGachaTicket > 0)
        {
            KeyValuePair<string, string> kvp = new KeyValuePair<string, string>("premium_gacha_ticket", ItemPremiumGachaTicket.ToString());
            list.Add(kvp);
        }

        if (ItemEvoMaterial != null)
        {
            foreach (BundleItemEvoMaterial evoMaterial in ItemEvoMaterial)
            {
                KeyValuePair<string, string> kvp = new KeyValuePair<string, string>("evo_material", evoMaterial.EvoMaterialID.ToString() + ":" + evoMaterial.Quantity.ToString());
                list.Add(kvp);
            }

        }

        if (ItemUnit != null)
        {
            foreach (BundleItemUnit unit in ItemUnit)
            {
                KeyValuePair<string, string> kvp = new KeyValuePair<string, string>("unit", unit.UnitID.ToString() + ":" + unit.Quantity.ToString());
                list.Add(kvp);
            }

        }

        return list;
    }

    /// <summary>
    /// Return the number of times player has purchased this bundle.
    /// </summary>
    public int GetPurchaseCount()
    {
        GamePlayer gamePlayer = GameUtility.GetGamePlayer();
        return gamePlayer.GetBundlePurchaseCount(BundleID);
    }

    /// <summary>
    /// Can return negative value in case the purchase count exceeds the limit
    /// </summary>
    public int GetPurchaseCountLeft()
    {
        // With a limit of 3 and 5 purchases this gives -2. With a limit of 0 it is never positive,
        // which is why IsOverPurchaseLimit handles 0 first.
        return PurchaseLimit - GetPurchaseCount();
    }

    /// <summary>
    /// Return true if player has reached the purchase limit. A limit of 0 means no limit.
    /// </summary>
    public bool IsOverPurchaseLimit()
    {
        if (PurchaseLimit == 0)
        {
            return false;
        }

        // A limit of 3 with 3 purchases leaves 0, so the limit counts as reached.
        return GetPurchaseCountLeft() <= 0;
    }

    public void ActivateTrigger(long serverTime)
    {
        // Records serverTime as the start of this bundle's trigger window, only for type 2 bundles
        // and only the first time, so later calls never restart the countdown.
        if (!IsEventTriggered)
        {
            return;
        }

        GamePlayer gamePlayer = GameUtility.GetGamePlayer();

        if (gamePlayer.eventBundleTriggerTime.ContainsKey(BundleID))
        {
            return;
        }

        gamePlayer.eventBundleTriggerTime.Add(BundleID, serverTime);
    }

    public bool CheckIsTriggerConditionFulfilled()
    {
        // Level triggers pass when the player's level is at least TriggerValue, for example level
        // 10 against value 10. Mission triggers pass when any completed level's LocationId equals
        // TriggerValue. Other types, a missing trigger or an unmet condition return false.
        if (trigger == null)
        {
            return false;
        }

        BundleTriggerType triggerType = (BundleTriggerType)trigger.TriggerType;

        switch (triggerType)
        {
            case BundleTriggerType.Level:

                GamePlayer gamePlayer = GameUtility.GetGamePlayer();

                if (gamePlayer.level >= trigger.TriggerValue)
                {
                    return true;
                }
            break;

            case BundleTriggerType.Mission:

                List<MLevelStats> completedLevels = Service.Get<QuestService>().CompletedLevels;

                foreach(MLevelStats mLevelStat in completedLevels)
                {
                    if (mLevelStat.LocationId == trigger.TriggerValue)
                    {
                        return true;
                    }
                }
            break;

            default:
                return false;
        }

        return false;
    }

    public bool IsOnPromotion(long currentTime)
    {
        if (promo_end_date == 0)
        {
            return false;
        }

        // currentTime is compared with the double promo_end_date, so at exactly the end time the
        // promotion is already over.
        if (currentTime < promo_end_date)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Return true if event trigger's remaining time is over. This requires current client time as a base
    /// to set the endtime,
    /// </summary>
    public bool IsTriggerDurationOver(long currentTime)
    {
    	if (trigger == null)
        {
            return false;
        }

        // Without a network the trigger counts as over, so a triggered bundle ends while offline.
        if (EvbeDorUtilities.IsNetworkNotAvailable())
        {
            return true;
        }

        // A trigger that was never activated is reported as not over.
        if (GameUtility.GetGamePlayer().eventBundleTriggerTime.ContainsKey(BundleID))
        {
            long triggerStartTime;
            if (GameUtility.GetGamePlayer().eventBundleTriggerTime.TryGetValue(BundleID, out triggerStartTime))
            {
                // Duration is in hours. A start of 1000 with 2 hours gives an end of 8200: at 8199
                // the window is still open, and at 8200 it is over.
                long triggerDurationInSeconds = trigger.Duration * 3600;
                if (currentTime < triggerDurationInSeconds + triggerStartTime)
                {
                    return false;
                }

                return true;
            }

            return false;
        }

        return false;
    }

    /// <summary>
    /// No expiry time is when expiry time is set to 0
    /// </summary>
    public bool IsExpire()
    {
        // Uses the current time utility, not the shop's last update time that the countdown
        // strings use. An ExpiryTime of 5000 at time 5000 leaves 0, which counts as expired.
        if (ExpiryTime == 0)
        {
            return false;
        }

        double currentTime = EvbeDorUtilities.GetCurrentTime();
        double timeLeft = ExpiryTime - currentTime;

        if (timeLeft <= 0)
        {
            return true;
        }

        return false;
    }

    public string GetPromoTimeLeftAsString()
    {
        // The countdowns use the shop service's last bundle update time, so the text changes only
        // when that value changes.
        double currentTime = Service.Get<ShopService>().m_bundleLastUpdateTime;
        double timeLeft = PromoEndTime - currentTime;
        return ConvertTimeToString(timeLeft);
    }

    public string GetEventTriggerTimeLeftAsString()
    {
        double currentTime = Service.Get<ShopService>().m_bundleLastUpdateTime;
        double triggerStartedTime = Convert.ToDouble(GameUtility.GetGamePlayer().eventBundleTriggerTime[BundleID].ToString());
        double triggerEndTime = triggerStartedTime + (trigger.Duration * 3600);
        double timeLeft = triggerEndTime - currentTime;
        return ConvertTimeToString(timeLeft);
    }

    public string GetTimeLeftAsString()
    {
        double currentTime = Service.Get<ShopService>().m_bundleLastUpdateTime;
        double timeLeft = ExpiryTime - currentTime;
        return ConvertTimeToString(timeLeft);
    }

    /// <summary>
    /// Converts time to string in seconds. The maximum unit of time is day.
    /// </summary>
    private string ConvertTimeToString(double timeLeft)
    {
        // Seconds are shown in the two largest units and truncated. For example, 93784 gives 1 day
        // 2 hours (93784 % 86400 = 7384, then / 3600 = 2); 5400 gives 1 hour 30 minutes; 119 gives
        // 1 minute; 59 gives 0 minutes. Zero or negative time shows 0 minutes. The unit suffixes
        // come from the DAY_SHORT, HOUR_SHORT and MINUTE_SHORT texts.
        string timeAsString = String.Empty;

        if (timeLeft <= 0)
        {
            timeAsString = String.Format("0{0}", Text.Get("MINUTE_SHORT", TextSubjectVerbAgreement.SINGULAR));
        }
        else
        {
            if (timeLeft >= (24 * 3600))
            {
                int days = (int)(timeLeft / (24 * 3600));
                int hours = ((int)timeLeft % (24 * 3600) / 3600);
                timeAsString = String.Format("{0}{1} {2}{3}", days, Text.Get("DAY_SHORT", TextSubjectVerbAgreement.SINGULAR), hours, Text.Get("HOUR_SHORT", TextSubjectVerbAgreement.SINGULAR));
            }
            else if (timeLeft >= (1 * 3600))
            {
                int hours = ((int)timeLeft / 3600);
                int minutes = ((int)timeLeft % 3600 / 60);
                timeAsString = String.Format("{0}{1} {2}{3}", hours, Text.Get("HOUR_SHORT", TextSubjectVerbAgreement.SINGULAR), minutes, Text.Get("MINUTE_SHORT", TextSubjectVerbAgreement.SINGULAR));
            }
            else
            {
                timeAsString = String.Format("{0}{1}", (int)(timeLeft / 60), Text.Get("MINUTE_SHORT", TextSubjectVerbAgreement.SINGULAR));
            }
        }

        return timeAsString;
    }

    /// <summary>
    /// Use it to check before purchasing bundle
    /// </summary>
    public bool CanPurchaseBundle()
    {
        // Unlimited bundles return true here before the expiry check, so expiry is checked only
        // for bundles that have a limit.
        if (PurchaseLimit == 0)
        {
            return true;
        }

        if (IsOverPurchaseLimit() || IsExpire())
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Updates the player based on what he has purchased from the bundle.
    /// </summary>
    public bool PurchaseBundle()
    {
        // PurchaseBundle does not call CanPurchaseBundle itself and always returns true. The
        // purchase count is raised before any content is granted.
        GamePlayer gamePlayer = GameUtility.GetGamePlayer();
        gamePlayer.IncrementBundlePurchase(BundleID);

        uint amount;

        if (ItemCoins > 0)
        {
            // A positive int always parses as uint, so this step only converts the type for
            // AddCoins and the analytics call.
            if (uint.TryParse(ItemCoins.ToString(), out amount))
            {
                gamePlayer.AddCoins(amount, true);
                AnalyticsManager.trackResourceEarning(TrackingConstants.EARN_EVENT.BUNDLE, TrackingConstants.RESOURCE_TYPE.GOLD, TrackingConstants.RESOURCE_SUB_TYPE.DEFAULT, (int)amount, true, (int)amount);
            }
        }

        if (ItemSocialCurrency > 0)
        {   
            gamePlayer.AddSocialCurrency(ItemSocialCurrency);
            AnalyticsManager.trackResourceEarning(TrackingConstants.EARN_EVENT.BUNDLE, TrackingConstants.RESOURCE_TYPE.SOCIAL_POINTS, TrackingConstants.RESOURCE_SUB_TYPE.DEFAULT, ItemSocialCurrency, true, ItemSocialCurrency);
        }

        if (ItemEnergy > 0)
        {
            gamePlayer.AddEnergy(ItemEnergy);
        }

        if (ItemHeroPower > 0)
        {
            gamePlayer.AddHeroPower(ItemHeroPower);
        }

        if (ItemInventorySpace > 0)
        {
            // Inventory space is added directly to the player's purchased capacity, with no method
            // call and no analytics.
            gamePlayer.item_inventory_capacity_purchased += ItemInventorySpace;
        }

        if (ItemSocialGachaTicket > 0)
        {
            gamePlayer.AddGachaTicket(GachaTicketType.Social, ItemSocialGachaTicket);
        }

        if (ItemPremiumGachaTicket > 0)
        {
            gamePlayer.AddGachaTicket(GachaTicketType.Premium, ItemPremiumGachaTicket);
        }

        if (ItemEvoMaterial != null)
        {
            foreach (BundleItemEvoMaterial bundleItemEvoMaterial in ItemEvoMaterial)
            {
                // The int ID goes through ToString and uint.Parse, so a negative ID throws
                // OverflowException.
                uint evoItemId = uint.Parse(bundleItemEvoMaterial.emid.ToString());
                int amountToAdd = bundleItemEvoMaterial.emq;
                EvolutionItem newEvoItem = gamePlayer.AddEvolutionItem(evoItemId, amountToAdd, true);

                // Logs one analytics event per material entry with a count of 1, whatever emq is.
                AnalyticsManager.trackItems(newEvoItem.itemId, newEvoItem.ID, TrackingConstants.ITEM_TYPE.CONSUMABLE, TrackingConstants.AREA.BUNDLE, 1);
            }
        }

        if (ItemUnit != null)
        {
            foreach (BundleItemUnit bundleItem in ItemUnit)
            {
                uint unitIdToAdd = uint.Parse(bundleItem.uid.ToString());
                int amountToAdd = bundleItem.uq;

                // Marks the unit as possessed once per entry, even when uq is 0.
                gamePlayer.SetPlayerUnitKnowledge(unitIdToAdd, UnitKnowledgeType.Possess, true);

                // Adds and tracks one unit per point of uq: a uq of 2 adds two separate units, and
                // 0 or less adds none.
                for (int i = 0; i < amountToAdd; i++)
                {
                    Unit unit = gamePlayer.AddUnit(unitIdToAdd, true);

                    AnalyticsManager.trackUnit(unit.unit_id, unit.ID, TrackingConstants.AREA.BUNDLE, 1);
                }
            }
        }  
        
        // Set after all grants, so the player is flagged as changed only once every content has
        // been applied.
        gamePlayer.IsDirty = true;

        return true;
    }

    public List<uint> GetRewardUnitList()
    {
        // Rebuilds unit IDs from the "unit" entries of GetBundleContentAsList. For example, "12:3"
        // yields 12, once per entry whatever the quantity.
        List<uint> list = new List<uint>();
        List<KeyValuePair<string, string>> contentList = GetBundleContentAsList();

        foreach (KeyValuePair<string, string> kvp in contentList)
        {
            if (kvp.Key.Equals("unit", StringComparison.Ordinal))
            {
                string[] valueAsArray = kvp.Value.Split(new[] { ':' });
                uint unitId = uint.Parse(valueAsArray[0]);
                list.Add(unitId);
            }
        }

        return list;
    }
    #endregion

    #region Overrides
    public override string GetFileName()
    {
        return "BundleObject";
    }
    #endregion
}
