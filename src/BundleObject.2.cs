/*
 * Shop bundle record that pairs read-only properties over serialized fields with rules that decide
 * whether the bundle can be bought and code that grants its contents to the current game player.
 * Purchase limits compare the bundle's limit with the player's purchase count for BundleID.
 * Event-triggered bundles keep their start time in the player's eventBundleTriggerTime map:
 * ActivateTrigger writes it, and IsTriggerDurationOver and GetEventTriggerTimeLeftAsString read
 * it, so activation must come first. The countdown strings measure from the shop service's last
 * bundle update time, while IsExpire uses the live clock.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using EvbeDor;

[Serializable]
public class BundleObject : StateObject
{
	public int bundle_id;
	public string _name;
	public string _description;
	/// <summary>
	/// Raw BundleType value; IsEvent counts every value other than Normal as an event,
	/// EventTriggered included.
	/// </summary>
	public int type;
	public int price;
	public int promo_price;
	/// <summary>
	/// Zero means no limit: IsOverPurchaseLimit then returns false and CanPurchaseBundle returns
	/// true.
	/// </summary>
	public int purchase_limit;
	public int item_coins;
	public int item_hero_power;
	public int item_energy;
	public int item_social_currency;
	public int item_inventory_space;
	public List<BundleItemUnit> item_unit;
	public List<BundleItemEvoMaterial> item_evo_material;
	/// <summary>
	/// Zero means the bundle never expires; otherwise it is compared directly with
	/// EvbeDorUtilities.GetCurrentTime and the shop's last update time, so it must be in the same
	/// time units.
	/// </summary>
	public double end_date;
	/// <summary>
	/// Zero means no promotion is running, whatever the current time.
	/// </summary>
	public double promo_end_date;
	/// <summary>
	/// Null makes CheckIsTriggerConditionFulfilled and IsTriggerDurationOver both return false.
	/// </summary>
	public BundleTrigger trigger;
	
	public BundleObject()
	{}
	
	public BundleObject(Dictionary<string, object> dictionary) : this(new DictionaryExtended(dictionary))
	{}
	
	public BundleObject(DictionaryExtended info) : base(info)
	{}

	public int BundleID {
		get {
			return bundle_id;
			
		}
	}
	
	public string Name {
		get {
			return _name;
		}
	}
	
	public string Description {
		get {
			return _description;
		}
	}
	
	public int Cost {
		get {
			return price;
		}
	}
	
	public int PromoCost {
		get {
			return promo_price;
		}
	}
	
	public int PurchaseLimit {
		get {
			return purchase_limit;
			
		}
	}
	
	public BundleType Type {
		get {
			return (BundleType)type;
		}
	}
	
	public bool IsEvent {
		get {
			return type != (int)BundleType.Normal;
		}
	}
	
	public bool IsEventTriggered {
		get {
			return type == (int)BundleType.EventTriggered;
		}
	}
	
	public double ExpiryTime {
		get{
			return end_date;
		}
	}
	
	public double PromoEndTime {
		get {
			return promo_end_date;
		}
	}
	
	public int ItemCoins {
		get {
			return item_coins;
		}
		
	}
	
	public int ItemSocialCurrency {
		get {
			return item_social_currency;
		}
		
	}
	
	public int ItemHeroPower {
		get {
			return item_hero_power;
		}
		
	}
	
	public int ItemEnergy {
		get {
			return item_energy;
		}
		
	}
	
	public int ItemInventorySpace {
		get {
			return item_inventory_space;
		}
		
	}
	
	public List<BundleItemUnit> ItemUnit
	{
		get {
			return item_unit;
		}
	}
	
	public List<BundleItemEvoMaterial> ItemEvoMaterial
	{
		get {
			return item_evo_material;
		}
	}
	
	/// <summary>
	/// Builds pairs in a fixed order: coins, social_currency, energy, hero_power and inventory,
	/// each only when above zero, then one "evo_material" and one "unit" pair per list entry,
	/// valued "id:quantity". For example 500 coins plus a unit entry of id 21000 with quantity 2
	/// gives ("coins","500") then ("unit","21000:2").
	/// </summary>
	public List<KeyValuePair<string, string>> GetBundleContentAsList()
	{
		List<KeyValuePair<string, string>> itemList = new List<KeyValuePair<string, string>>();
		if (ItemCoins > 0)
		{
			KeyValuePair<string, string> coin = new KeyValuePair<string, string>(
					"coins", ItemCoins.ToString());
			itemList.Add(coin);
		}
		
		if (ItemSocialCurrency > 0)
		{
			KeyValuePair<string, string> socpoints = new KeyValuePair<string, string>(
					"social_currency", ItemSocialCurrency.ToString());
			itemList.Add(socpoints);
		}
		
		if (ItemEnergy > 0)
		{
			KeyValuePair<string, string> itemEnergy = new KeyValuePair<string, string>(
					"energy", ItemEnergy.ToString());
			itemList.Add(itemEnergy);
		}
		
		if (ItemHeroPower > 0)
		{
			KeyValuePair<string, string> heroPower = new KeyValuePair<string, string>(
					"hero_power", ItemHeroPower.ToString());
			itemList.Add(heroPower);
		}
		
		if (ItemInventorySpace > 0)
		{
			KeyValuePair<string, string> inventory = new KeyValuePair<string, string>(
					"inventory", ItemInventorySpace.ToString());
			itemList.Add(inventory);
		}
		if (ItemEvoMaterial != null)
		{
			foreach (BundleItemEvoMaterial evoMaterial in ItemEvoMaterial)
			{
				KeyValuePair<string, string> evoMaterialPair = new KeyValuePair<string, string>(
						"evo_material", evoMaterial.EvoMaterialID.ToString()+":"+evoMaterial.Quantity.ToString());
				itemList.Add(evoMaterialPair);
			}
		}
		
		if (ItemUnit != null)
		{
			foreach (BundleItemUnit unit in ItemUnit)
			{
				KeyValuePair<string, string> unitPair = new KeyValuePair<string, string>(
						"unit", unit.UnitID.ToString()+":"+unit.Quantity.ToString());
				itemList.Add(unitPair);
			}
		}
		
		return itemList;
	}
	
	public int GetPurchaseCount()
	{
		GamePlayer player = GameUtility.GetGamePlayer();
		return player.GetBundlePurchaseCount(BundleID);
	}
	
	/// <summary>
	/// Example: limit 3 with 1 purchase gives 2; the result goes negative past the limit, and for a
	/// zero limit it is never positive, which is why IsOverPurchaseLimit checks for zero first.
	/// </summary>
	public int GetPurchaseCountLeft()
	{
		return PurchaseLimit - GetPurchaseCount();
	}
	
	public bool IsOverPurchaseLimit()
	{
		if (PurchaseLimit == 0)
		{
			// no purchase limit
			return false;
		}
		
		// Limit 3 with 3 purchases leaves 0, which counts as over the limit.
		return GetPurchaseCountLeft()<=0;
	}
	
	/// <summary>
	/// Records the start time only for EventTriggered bundles and only the first time, so later
	/// calls never restart the trigger countdown.
	/// </summary>
	public void ActivateTrigger(long serverTime)
	{
		if (!IsEventTriggered)
		{
			return;
		}
		GamePlayer player = GameUtility.GetGamePlayer();
		if (player.eventBundleTriggerTime.ContainsKey(BundleID))
		{
			return;
		}
		player.eventBundleTriggerTime.Add(BundleID, serverTime);
	}
	
	/// <summary>
	/// Level triggers pass when the player's level is at least TriggerValue; Mission triggers pass
	/// when any completed level's LocationId equals TriggerValue; any other trigger type, or no
	/// trigger, returns false.
	/// </summary>
	public bool CheckIsTriggerConditionFulfilled()
	{
		if (trigger == null)
		{
			return false;
		}
		
		
		switch ((BundleTriggerType)trigger.TriggerType)
		{
		case BundleTriggerType.Level:
			GamePlayer player = GameUtility.GetGamePlayer();
			if (player.level >= trigger.TriggerValue)
			{
				return true;
			}
			break;
		case BundleTriggerType.Mission:
			List<MLevelStats> completedLevels = Service.Get<QuestService>().CompletedLevels;
			foreach (MLevelStats completedLevel in completedLevels)
			{
				if ((long)completedLevel.LocationId == trigger.TriggerValue)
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
	
	/// <summary>
	/// The promotion runs while currentTime is strictly before promo_end_date; there is no start
	/// date check.
	/// </summary>
	public bool IsOnPromotion(long currentTime)
	{
		if (promo_end_date == 0)
		{
			return false;
		}
		
		if (currentTime < promo_end_date)
		{
			return true;
		}
		
		return false;
	}
	
	/// <summary>
	/// Returns true whenever the network is unavailable, and false when there is no trigger or no
	/// recorded start time. Duration is in hours: with dur 24 and a start of 1000, the trigger is
	/// over from currentTime 87400 onward.
	/// </summary>
	public bool IsTriggerDurationOver(long currentTime)
	{
		if (trigger == null)
		{
			return false;
		}
		
		if (EvbeDorUtilities.IsNetworkNotAvailable())
		{
			return true;
		}
		
		if (GameUtility.GetGamePlayer().eventBundleTriggerTime.ContainsKey(BundleID))
		{
			long eventStartTime;
			if (GameUtility.GetGamePlayer().eventBundleTriggerTime.TryGetValue(BundleID, out eventStartTime))
			{
				long triggerDurationInSecs = trigger.Duration*3600;
				if (currentTime < triggerDurationInSecs+eventStartTime)
				{
					return false;
				}
				
				return true;
			}
			return false;
		}
		
		return false;
	}
	
	public bool IsExpire()
	{
		if (ExpiryTime == 0)
		{
			// means the bundle is always valid
			return false;
		}
		
		double currTime = EvbeDorUtilities.GetCurrentTime();
		double timeLeft = ExpiryTime - currTime;
		if (timeLeft <= 0)
		{
			return true;
		}
		
		return false;
	}
	
	public string GetPromoTimeLeftAsString()
	{
		double currTime = Service.Get<ShopService>().m_bundleLastUpdateTime;
		double timeLeft = PromoEndTime - currTime;
		return ConvertTimeToString(timeLeft);
	}
	
	public string GetEventTriggerTimeLeftAsString()
	{
		double currTime = Service.Get<ShopService>().m_bundleLastUpdateTime;
		// The start time is turned into a double through its string form; this needs an entry
		// written by ActivateTrigger and a non-null trigger, and dur is again hours times 3600.
		double triggeredStartTime = System.Convert.ToDouble(GameUtility.GetGamePlayer().eventBundleTriggerTime[BundleID].ToString());
		double timeLeft = triggeredStartTime + trigger.Duration*3600 - currTime;
		return ConvertTimeToString(timeLeft);
	}
	
	public string GetTimeLeftAsString()
	{
		double currTime = Service.Get<ShopService>().m_bundleLastUpdateTime;
		double timeLeft = ExpiryTime - currTime;
		return ConvertTimeToString(timeLeft);
	}
	
	/// <summary>
	/// Truncates rather than rounds and shows at most two units: 90061 seconds gives "1d 1h", 3725
	/// gives "1h 2m", 59 gives "0m", and zero or negative time gives "0m".
	/// </summary>
	private string ConvertTimeToString(double timeLeft)
	{
		string timeAsString = string.Empty;
		if (timeLeft <= 0)
		{
			timeAsString = "0m";
		}
		else if (timeLeft >= 86400)
		{
			int noOfDayLeft = (int)(timeLeft/86400);
			int remainingTimeInSecs = (int)(timeLeft%86400);
			int noOfHours = (int)(remainingTimeInSecs/3600);
			
			timeAsString = string.Format("{0}d {1}h", noOfDayLeft, noOfHours);
		}
		else if (timeLeft >= 3600)
		{
			int noOfHoursLeft = (int)(timeLeft/3600);
			int remainingTimeInSecs = (int)(timeLeft%3600);
			int noOfMinutes = (int)(remainingTimeInSecs/60);
			
			timeAsString = string.Format("{0}h {1}m", noOfHoursLeft, noOfMinutes);
		}
		else if (timeLeft < 3600)	// less than 1 hours
		{
			int noOfMinutes = (int)(timeLeft/60);
			
			timeAsString = string.Format("{0}m", noOfMinutes);
		}
		
		return timeAsString;
	}
	
	/// <summary>
	/// A zero limit returns true at once, so IsExpire is consulted only for bundles with a purchase
	/// limit.
	/// </summary>
	public bool CanPurchaseBundle()
	{
		if (PurchaseLimit == 0)
		{
			// no purchase limit
			return true;
		}
		
		if (IsOverPurchaseLimit() || IsExpire())
		{
			return false;
		}
		
		return true;
	}
	
	/// <summary>
	/// Checks neither the limit nor expiry itself, so CanPurchaseBundle is a separate step. The
	/// purchase count rises before any item is granted, and every path returns true.
	/// </summary>
	public bool PurchaseBundle()
	{
		GamePlayer player = GameUtility.GetGamePlayer();
		player.IncrementBundlePurchase(BundleID);
		if (ItemCoins > 0)
		{
			uint coin;
			// ItemCoins is already positive here, so the round trip through its string only
			// converts the int to uint for AddCoins.
			if (uint.TryParse(ItemCoins.ToString(), out coin))
			{
				player.AddCoins(coin, true);
				
				AnalyticsManager.trackResourceEarning(EvbeDor.Analytics.TrackingConstants.EARN_EVENT.BUNDLE,
                    EvbeDor.Analytics.TrackingConstants.RESOURCE_TYPE.GOLD, (int)coin, true);
			}
		}
		
		if (ItemSocialCurrency > 0)
		{
			player.AddSocialCurrency(ItemSocialCurrency);
			
			AnalyticsManager.trackResourceEarning(EvbeDor.Analytics.TrackingConstants.EARN_EVENT.BUNDLE,
                    EvbeDor.Analytics.TrackingConstants.RESOURCE_TYPE.SOCIAL_POINTS, ItemSocialCurrency, 
                    true);
		}
		
		if (ItemEnergy > 0)
		{
			player.AddEnergy(ItemEnergy);
		}
		
		if (ItemHeroPower > 0)
		{
			player.AddHeroPower(ItemHeroPower);
		}
		
		if (ItemInventorySpace > 0)
		{
			player.item_inventory_capacity_purchased += ItemInventorySpace;
		}
		
		if (ItemEvoMaterial != null)
		{
			foreach (BundleItemEvoMaterial evoMaterial in ItemEvoMaterial)
			{
				// uint.Parse throws if emid is negative. Each entry sends one tracking event with
				// a count of 1, whatever its quantity.
				uint evoMaterialID = uint.Parse(evoMaterial.emid.ToString());
				int noOfEvoMaterial = evoMaterial.emq;
				EvolutionItem item = player.AddEvolutionItem(evoMaterialID, noOfEvoMaterial, true);
				AnalyticsManager.trackItems(item.itemId, item.ID,
				EvbeDor.Analytics.TrackingConstants.ITEM_TYPE.CONSUMABLE, 
				EvbeDor.Analytics.TrackingConstants.AREA.BUNDLE, 1);
			}
		}
		
		if (ItemUnit != null)
		{
			foreach (BundleItemUnit unit in ItemUnit)
			{
				uint unitID = uint.Parse(unit.uid.ToString());
				int noOfUnit = unit.uq;
				// Possession is recorded once per entry; then uq separate units are added and
				// tracked one by one, so a quantity of zero or less still marks the unit as
				// possessed but adds none.
				player.SetPlayerUnitKnowledge(unitID, UnitKnowledgeType.Possess, true);
				for (int i = 0; i < noOfUnit; i++)
				{
					Unit itemUnit = player.AddUnit(unitID,true);

					AnalyticsManager.trackUnit(itemUnit.unit_id, itemUnit.ID, 
					EvbeDor.Analytics.TrackingConstants.AREA.BUNDLE, 1);
				}
			}
		}
		
		player.IsDirty = true;
		return true;
	}
	
	/// <summary>
	/// Recovers unit ids by splitting the "id:quantity" strings from GetBundleContentAsList;
	/// quantity is dropped and repeated entries yield repeated ids.
	/// </summary>
	public List<uint> GetRewardUnitList()
	{
		List<uint> unitIds = new List<uint>();
		foreach (KeyValuePair<string, string> content in GetBundleContentAsList())
		{
			if (content.Key.Equals("unit", StringComparison.Ordinal))
			{
				string[] tokens = content.Value.Split(':');
				uint unitId = uint.Parse(tokens[0]);
				unitIds.Add(unitId);
			}
		}
		
		return unitIds;
	}
	
	public override string GetFileName()
	{
		return "BundleObject";
	}
}

/// <summary>
/// Trigger settings for an EventTriggered bundle: tt is cast to BundleTriggerType, tv is compared
/// with the player level or a completed level's LocationId, and dur is a length in hours.
/// </summary>
[Serializable]
public class BundleTrigger : StateObject
{
//  trigger
//    - tv: trigger value
//    - dur: duration
//    - tt: trigger type
	public int tv;
	public int dur;
	public int tt;
	
	public BundleTrigger()
	{}
	
	public int TriggerType
	{
		get {
			return tt;
		}
	}
	
	public int Duration
	{
		get {
			return dur;
		}
	}
	
	public int TriggerValue
	{
		get {
			return tv;
		}
	}
	
	public override string GetFileName()
	{
		return "BundleTrigger";
	}
}

/// <summary>
/// One evolution material entry of a bundle; PurchaseBundle reads emid and emq directly while the
/// content list uses the properties.
/// </summary>
[Serializable]
public class BundleItemEvoMaterial : StateObject
{
//    - emid: evolution material id
//    - emq: evolution material quantity
	public int emid;
	public int emq;
	
	public BundleItemEvoMaterial()
	{}
	
	public int EvoMaterialID
	{
		get {
			return emid;
		}
	}
	
	public int Quantity
	{
		get {
			return emq;
		}
	}
	
	public override string GetFileName()
	{
		return "BundleItemEvoMaterial";
	}
}

[Serializable]
public class BundleItemUnit : StateObject
{
//    - uid: unit id
//    - uq: unit quantity
	public int uid;
	public int uq;
	
	public BundleItemUnit()
	{}
	
	public int UnitID
	{
		get {
			return uid;
		}
	}
	
	public int Quantity
	{
		get {
			return uq;
		}
	}
	
	public override string GetFileName()
	{
		return "BundleItemUnit";
	}
}
