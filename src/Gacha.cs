/*
 * Describes one gacha draw offer loaded from metadata: its unit count, social and premium prices,
 * rewards, banner and an optional promotion window. The social price is not returned as stored; it
 * is recomputed on every read from the current player's talent level. IsPromo and IsExpired
 * together decide whether a timed offer is currently available. The caller supplies the current
 * time, in the same units as psd and ped.
 */
using System;
using System.Collections.Generic;
using static BH6Constants;
using EvbeDor;


public class Gacha
{
    public uint _id;

    public string _nm;

    public int ca;//Count of the units be given from this gacha

    public int sp;

    public int dc;

    public bool e;

    public int gi; // GachaDataID
    
    public int sr; // Social Points Reward
    public int cr; // Gold Dividend Reward
    
    public double psd; // promo start date, both this and ped have to be nonzero to activate PromoGacha feature
    public double ped; // promo end date

    public string bin; // banner name
    
    public Dictionary<string, GachaExtraUnits> u;//Includes all the specified Units to be given from the Gacha


	public Gacha() { }
	public Gacha(Dictionary<string, object> dictionary)
		: this(new DictionaryExtended(dictionary))
	{
		
	}

	public Gacha(DictionaryExtended info)
	{
		
		// The id is read as a plain object and converted, so any numeric type the payload carries
		// becomes a uint.
		_id = Convert.ToUInt32(info.Get<object>("_id"));

		_nm  = info.Get<string>("_nm");
		ca  = info.Get<int>("ca");
		sp  = info.Get<int>("sp");
		dc  = info.Get<int>("dc");
		e  = info.Get<bool>("e");		
        gi = info.Get<int>("gi");
		sr = info.Get<int>("sr");
		cr = info.Get<int>("cr");
		psd = info.Get<double>("psd");
		ped = info.Get<double>("ped");
		bin = info.Get<string>("bin");
		
	}
    public uint ID { get { return this._id; } }
    public string Name { get { return this._nm; } }
    public int CardAmount { get { return this.ca; } }

    public int SocialCurrencyCost {
        get {
            // Each level of talent 5 takes 20 off the base price, so sp 300 at talent level 2
            // costs 300 − 40 = 260. When no player is loaded, the full sp is charged.
            int discount = 0;
            var player = GameUtility.GetGamePlayer();
            if (player != null) {
                discount = player.GetTalentLevel(5) * 20;
            }
            return this.sp - discount;
        }
    }

    public int PremiumCurrencyCost { get { return this.dc; } }
    public bool IsEnabled { get { return this.e; } }
    public int GachaDataID { get { return this.gi; } }
    public int SocialCurrencyReward { get { return this.sr; } }
	public int CoinsReward { get { return this.cr; } }
	

	public double PromoStartDate { get { return this.psd; } }
	public double PromoEndDate { get { return this.ped; } }
	
	public string BannerName { get { return this.bin; } }

    public Dictionary<string, GachaExtraUnits> GachaExtraUnitsDictionary { get { return this.u; } }
	
	
	/// <summary>
	/// Writes every scalar key the constructor reads, so the output can be fed back in. The u
	/// dictionary is not written.
	/// </summary>
	public Dictionary<string, object> ToDict()
	{
		Dictionary<string, object> dictionary = new Dictionary<string, object>();
		dictionary.Add("_id", this._id);
		dictionary.Add("_nm", this._nm);
		dictionary.Add("ca", this.ca);
		dictionary.Add("sp", this.sp);
		dictionary.Add("dc", this.dc);
		dictionary.Add("e", this.e);
        dictionary.Add("gi", this.gi);
		dictionary.Add("sr", this.sr);
		dictionary.Add("cr", this.cr);
		dictionary.Add("psd", this.psd);
		dictionary.Add("ped", this.ped);
		dictionary.Add("bin", this.bin);
		return dictionary;
	}

	public string GetFileName()
	{
		return "Gacha";
	}
	
	public bool IsPromo()
	{
		//both dates has to be nonzero to be a promo gacha
		if (this.PromoStartDate > 0 && this.PromoEndDate > 0)
			return true;
		
		return false;
	}
	
	//no promo expired = valid
	public bool IsExpired(double currentTime)
	{
		//no promo = always valid
		if (!IsPromo())
			return false;
		
		// The window includes its start and excludes its end. With psd 100 and ped 200, times 100
		// and 199 are valid while 99 and 200 count as expired, so a promo that has not started yet
		// is treated the same as one that has ended.
		if (currentTime >= PromoStartDate &&
		    currentTime < PromoEndDate)
			return false;
		
		return true;
	}
}
