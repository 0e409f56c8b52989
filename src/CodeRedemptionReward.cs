/*
 * Turns a redeemed code's reward payload into typed fields and applies it to the local player. The
 * dictionary constructor reads five scalar amounts plus optional unit and evolution-material
 * collections. ToDict writes them back in the same shape, and GetBundleContentAsList flattens them
 * into string pairs for display. GetReward reads the same properties, adds each positive amount to
 * the player from GameUtility.GetGamePlayer, records analytics for coins, social currency,
 * evolution materials and units, and finally marks the player dirty. Both consumers only read what
 * the constructor set, so construction has to happen first.
 */
using System;
using System.Collections.Generic;
using EvbeDor;
using EvbeDor.Analytics;

[Serializable]
public class CodeRedemptionReward
    : StateObject
{
    // backend variables we might receive in info
    public int item_coins;
    public int item_hero_power;
    public int item_energy;
    public int item_social_currency;
    public int item_inventory_space;
    /// <summary>
    /// Left null when the payload has no item_unit entry. ToDict, GetBundleContentAsList and
    /// GetReward all test for null, so a null list and an empty list both mean no units.
    /// </summary>
    public List<BundleItemUnit> item_unit;
    public List<BundleItemEvoMaterial> item_evo_material;


    public CodeRedemptionReward()
    {

    }

    public CodeRedemptionReward(Dictionary<string, object> dictionary)
        : this(new DictionaryExtended(dictionary))
    {

    }
    public CodeRedemptionReward(DictionaryExtended info) : base(info)
    {       
        item_coins = info.Get<int>("item_coins");
		item_hero_power = info.Get<int>("item_hero_power");
		item_energy = info.Get<int>("item_energy");
		item_social_currency = info.Get<int>("item_social_currency");
		item_inventory_space = info.Get<int>("item_inventory_space");

        //unit
		var colUnit = info.Get<Dictionary<string, object>>("item_unit");
		// The collection arrives as a dictionary keyed by index strings. Only the values are used,
		// in the dictionary's enumeration order, and each value is cast to a nested dictionary for
		// BundleItemUnit.
		if(colUnit != null)
		{
	        item_unit = new List<BundleItemUnit>();
			foreach(var pair in colUnit)
			{
		        item_unit.Add(new BundleItemUnit(pair.Value as Dictionary<string, object>));
			}
		}
        
		//evo material
		var colEvo = info.Get<Dictionary<string, object>>("item_evo_material");
		// Same pattern as the units: the list is created only when the key is present, so a
		// payload without evolution materials keeps the field null.
		if(colEvo != null)
		{
	        item_evo_material = new List<BundleItemEvoMaterial>();
	        foreach( var pair in colEvo )
	        {
	            item_evo_material.Add(new BundleItemEvoMaterial(pair.Value as Dictionary<string, object>));
	        }
		}
		
    }


    public int ItemCoins { get { return this.item_coins; } }
    public int ItemSocialCurrency { get { return this.item_social_currency; } }
    public int ItemHeroPower { get { return this.item_hero_power; } }
    public int ItemEnergy { get { return this.item_energy; } }
    public int ItemInventorySpace { get { return this.item_inventory_space; } }
    public List<BundleItemUnit> ItemUnit { get { return item_unit; } }
    public List<BundleItemEvoMaterial> ItemEvoMaterial { get { return item_evo_material; } }

    public override Dictionary<string, object> ToDict()
    {
        Dictionary<string, object> dictionary = base.ToDict();
        dictionary.Add("item_coins", this.item_coins);
        dictionary.Add("item_hero_power", this.item_hero_power);
        dictionary.Add("item_energy", this.item_energy);
        dictionary.Add("item_social_currency", this.item_social_currency);
        dictionary.Add("item_inventory_space", this.item_inventory_space);
        // serialize unit
        if (this.item_unit != null)
        {
            Dictionary<string, object> dictionaryUnit = new Dictionary<string, object>();
            // Rebuilds the index-keyed shape the constructor reads, so three units become keys
            // "0", "1" and "2". Null lists are left out entirely, so a round trip through the
            // constructor keeps them null.
            int index = 0;
            foreach( var iter in this.item_unit)
            {
                dictionaryUnit.Add(index.ToString(), iter.ToDict());
                index++;
            }
            dictionary.Add("item_unit", dictionaryUnit);
        }
        // serialize evo
        if (this.item_evo_material != null)
        {
            Dictionary<string, object> dictionaryEvo = new Dictionary<string, object>();
            int index = 0;
            foreach( var iter in this.item_evo_material)
            {
                dictionaryEvo.Add(index.ToString(), iter.ToDict());
                index++;
            }
            dictionary.Add("item_evo_material", dictionaryEvo);
        }
        
        return dictionary;
    }

    //
    // Usefull when client wants to loop thru bundle contents with only string values return
    //
    public List<KeyValuePair<string,string>> GetBundleContentAsList()
    {
        // Only strictly positive amounts are listed, and zero or negative ones are skipped. The
        // order is fixed: coins, social currency, energy, hero power, inventory, then each
        // evolution material, then each unit.
        List<KeyValuePair<string,string>> data = new List<KeyValuePair<string, string>>();

        if (this.ItemCoins > 0)
        {
            KeyValuePair<string,string> pair = new KeyValuePair<string, string>("coins", this.ItemCoins.ToString());
            data.Add(pair);
        }
        
        if (this.ItemSocialCurrency > 0)
        {
            KeyValuePair<string,string> pair = new KeyValuePair<string, string>("social_currency", this.ItemSocialCurrency.ToString());
            data.Add(pair);
        }

        if (this.ItemEnergy > 0)
        {
            KeyValuePair<string,string> pair = new KeyValuePair<string, string>("energy", this.ItemEnergy.ToString());
            data.Add(pair);
        }
        
        if (this.ItemHeroPower > 0)
        {
            KeyValuePair<string,string> pair = new KeyValuePair<string, string>("hero_power", this.ItemHeroPower.ToString());
            data.Add(pair);
        }
        if (this.ItemInventorySpace > 0)
        {
            KeyValuePair<string,string> pair = new KeyValuePair<string, string>("inventory", this.ItemInventorySpace.ToString());
            data.Add(pair);
        }
        if (this.ItemEvoMaterial != null)
        {
            foreach (var iter in this.ItemEvoMaterial)
            {
                // Each material becomes its own "evo_material" entry with the value id:quantity,
                // for example "12:3". Repeated materials stay as separate pairs rather than being
                // merged.
                KeyValuePair<string, string> pair = new KeyValuePair<string, string>("evo_material", iter.EvoMaterialID.ToString() + ":" + iter.Quantity.ToString());
                data.Add(pair);
            }
        }
        
        if (this.ItemUnit != null)
        {
            foreach (var iter in this.ItemUnit)
            {
                KeyValuePair<string,string> pair = new KeyValuePair<string, string>("unit", iter.UnitID.ToString() + ":" + iter.Quantity.ToString());
                data.Add(pair);
            }
        }
        
        return data;
    }

    /*
    Add rewards to player database and saves 
    */
    public bool GetReward()
    {
        // The player is used without a null check, so this must only run once a player is loaded.
        GamePlayer player = GameUtility.GetGamePlayer();
        
        //
        // client retrieve code redemption reward
        //
        
        //bundle: coin
        if (this.ItemCoins > 0)
        {
            uint coin = 0;
            // ItemCoins is already known to be positive here, so its decimal string always parses
            // as a uint. The same value is cast back to int for both numeric analytics arguments.
            if (uint.TryParse(this.ItemCoins.ToString(), out coin))
            {
                player.AddCoins(coin, true);

                AnalyticsManager.trackResourceEarning(TrackingConstants.EARN_EVENT.CODE_REDEMPTION, 
                                                      TrackingConstants.RESOURCE_TYPE.GOLD,                                           
                                                      TrackingConstants.RESOURCE_SUB_TYPE.DEFAULT,
                                                      (int) coin,
                                                      true, // virtual
                                                      (int) coin);
            }
        }
        
        //bundle: social_currency
        if (this.ItemSocialCurrency > 0)
        {
            // Social currency is passed through as an int and tracked with the same amount for
            // both numeric analytics arguments, as in the coin case.
            player.AddSocialCurrency(this.ItemSocialCurrency);

            AnalyticsManager.trackResourceEarning(TrackingConstants.EARN_EVENT.CODE_REDEMPTION, 
                                                  TrackingConstants.RESOURCE_TYPE.SOCIAL_POINTS,                                           
                                                  TrackingConstants.RESOURCE_SUB_TYPE.DEFAULT,
                                                  this.ItemSocialCurrency,
                                                  true, // virtual
                                                  this.ItemSocialCurrency);
        }
        
        //bundle: energy
        if (this.ItemEnergy > 0)
        {
            // Energy, hero power and inventory space are granted without any analytics event.
            player.AddEnergy(this.ItemEnergy);
        }
        //bundle: hero_power
        if (this.ItemHeroPower > 0)
        {
            player.AddHeroPower(this.ItemHeroPower);
        }
        //bundle: inventory_space
        if (this.ItemInventorySpace > 0)
        {
            // Inventory space is added directly to the purchased-capacity field rather than
            // through a player method.
            player.item_inventory_capacity_purchased += this.ItemInventorySpace;
        }


        if (this.ItemEvoMaterial != null)
        {
            foreach (var iter in this.ItemEvoMaterial)
            {
                // Each material entry is granted once with its full quantity, and it produces
                // exactly one tracking event with a count of 1.
                uint _emid = uint.Parse( iter.emid.ToString());
                int _emq = iter.emq;
                
                EvolutionItem item = player.AddEvolutionItem(_emid,_emq, true);

                // Analytics
                AnalyticsManager.trackItems(item.itemId,
                                            item.ID,
                                            TrackingConstants.ITEM_TYPE.CONSUMABLE,
                                            TrackingConstants.AREA.CODE_REDEMPTION,
                                            1);
            }
        }

        if (this.ItemUnit != null)
        {
            foreach (var iter in this.ItemUnit)
            {
                uint _uid = uint.Parse( iter.uid.ToString());
                int _uq = iter.uq;
                
                // Knowledge is set once per unit entry, before any copies are added. The loop then
                // creates _uq separate units, each tracked on its own: a quantity of 3 gives three
                // AddUnit calls and three events. A quantity of zero or less still marks the unit
                // possessed but adds no units.
                player.SetPlayerUnitKnowledge(_uid, UnitKnowledgeType.Possess, true);
                for (int i = 0; i < _uq; i++)
                {
                    Unit unit = player.AddUnit(_uid, true);

                    // Analytics
                    AnalyticsManager.trackUnit(unit.unit_id,
                                               unit.ID,
                                               TrackingConstants.AREA.CODE_REDEMPTION,
                                               1);
                }
            }
        }
        
        //save
        player.IsDirty = true;
        // Always reports true, because nothing above returns early or inspects the results of the
        // player calls.
        return true;
    }
    
    public override string GetFileName()
    {
        return "BundleObject";
    }
}
