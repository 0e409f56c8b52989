using System.Collections.Generic;
using EvbeDor;

/// <summary>
/// A summoning banner loaded from data, with costs, rewards and an optional promotion window.
/// </summary>
public class Gacha
{
//    "_id": 2,
//    "_nm": "test banner",
//    "ca": 5,
//    "sp": 500,
//    "dc": 10,
//    "e": true,
//    "gi": 1001,
//    "sr": 50,
//    "cr": 60000,
//    "psd": 1542421200,
//    "ped": 1542507600,
//    "bin": "BannerEpic",
//    "u": {
//        "21000": {
//            "i": 21000,
//            "q": 5
//        }
//    }
	public uint _id;
	public string _nm;
	public int ca;
	public int sp;
	public int dc;
	public bool e;
	public int gi;
	public int sr;
	public int cr;
	public double psd; // Promotion Start Date
	public double ped; // Promotion End Date
	public string bin;
	public Dictionary<string, GachaExtraUnits> u;
	
	public Gacha() {}
	
	public Gacha(Dictionary<string, object> dictionary) : this(new DictionaryExtended(dictionary))
	{}

	/// <summary>
	/// The extra unit dictionary u is not read here, and ToDict does not write it, so it survives
	/// neither path.
	/// </summary>
	public Gacha(DictionaryExtended info)
	{
		_id = System.Convert.ToUInt32(info.Get<object>("_id"));
		_nm = info.Get<string>("_nm");
		ca = info.Get<int>("ca");
		sp = info.Get<int>("sp");
		dc = info.Get<int>("dc");
		e = info.Get<bool>("e");
		gi = info.Get<int>("gi");
		sr = info.Get<int>("sr");
		cr = info.Get<int>("cr");
		// Promotion times are compared against the current time, so they use the same unit,
		// seconds as in the sample above.
		psd = info.Get<double>("psd");
		ped = info.Get<double>("ped");
		bin = info.Get<string>("bin");
	}
	
	/// <summary>
	/// Gets the Database ID.
	/// </summary>
	/// <value>The database ID.</value>
	public uint ID  
	{
		get {return _id;}
	}
	/// <summary>
	/// Gets the name.
	/// </summary>
	/// <value>The name.</value>
	public string Name  
	{
		get {return _nm;}
	}
	/// <summary>
	/// Gets the amount of Unit that is returned
	/// </summary>
	/// <value> The Unit amount.</value> 
	public int CardAmount
	{
		get {return ca;}
	}
	/// <summary>
	/// Gets the Social Currency cost.
	/// </summary>
	/// <value>The Social Currency cost.</value>
	public int SocialCurrencyCost  
	{
		get {return sp;}
	}
	/// <summary>
	/// Gets the Premium Currency cost.
	/// </summary>
	/// <value>The Premium Currency cost.</value>
	public int PremiumCurrencyCost  
	{
		get {return dc;}
	}
	/// <summary>
	/// Returns whether the gacha is enabled or not.
	/// </summary>
	/// <value>Returns true if it is enabled</value>
	public bool IsEnabled  
	{
		get {return e;}
	}
	/// <summary>
	/// Gets the Gacha data ID.
	/// </summary>
	/// <value>Gacha data ID</value>
	public int GachaDataID  
	{
		get {return gi;}
	}
	/// <summary>
	/// Gets the Social Currency Reward.
	/// </summary>
	/// <value>The Social Currency Reward in Different Banners</value>
	public int SocialCurrencyReward  
	{
		get {return sr;}
	}
	/// <summary>
	/// Gets the Coins Reward
	/// </summary>
	/// <value>The Coins Reward in Different Banners</value>
	public int CoinsReward  
	{
		get {return cr;}
	}
	/// <summary>
	/// Gets the Promotion Start Date.
	/// </summary>
	/// <value>The start date.</value>
	public double PromoStartDate
	{
		get {return psd;}
	}
	/// <summary>
	/// Gets the Promotion End Date.
	/// </summary>
	/// <value>The end date.</value>
	public double PromoEndDate  
	{
		get {return ped;}
	}
	/// <summary>
	/// Gets the banner name.
	/// </summary>
	/// <value>The banner name.</value>
	public string BannerName  
	{
		get {return bin;}
	}
	/// <summary>
	/// Gets the gacha extra unit dictionary.
	/// </summary>
	/// <value>The extra unit dictionary</value>
	public Dictionary<string, GachaExtraUnits> GachaExtraUnitsDictionary  
	{
		get {return u;}
	}

	/// <summary>
	/// Gets the dictionary form of the Gacha class.
	/// </summary>
	/// <returns>Returns the data from Gacha class in Dictionary form</returns>
	public Dictionary<string, object> ToDict()
	{
		Dictionary<string, object> dictionary = new Dictionary<string, object>();
		dictionary.Add("_id", _id);
		dictionary.Add("_nm", _nm);
		dictionary.Add("ca", ca);
		dictionary.Add("sp", sp);
		dictionary.Add("dc", dc);
		dictionary.Add("e", e);
		dictionary.Add("gi", gi);
		dictionary.Add("sr", sr);
		dictionary.Add("cr", cr);
		dictionary.Add("psd", psd);
		dictionary.Add("ped", ped);
		dictionary.Add("bin", bin);

		return dictionary;
	}
	/// <summary>
	/// Gets the filename to save Gacha as JSON on disk.
	/// </summary>
	/// <returns>Returns the Gacha Filename to save on disk</returns>
	public string GetFileName()
	{
		return "Gacha";
	}

	/// <summary>
	/// Check whether if it is promotion event
	/// </summary>
	/// <returns><c>true</c>, is promotion event, if start date and end date > 0 <c>false</c> otherwise.</returns>
	public bool IsPromo()
	{
		// Both dates must be positive; if either is 0, the banner is not a promotion and never
		// expires.
		if(PromoStartDate > 0 && PromoEndDate > 0)
			return true;

		return false;
	}

	public bool IsExpired(double currentTime)
	{
		if(!IsPromo())
		{
			return false;
		}
		
		// The window includes the start and excludes the end, so a promo banner counts as expired
		// both before it starts and after it ends.
		if (currentTime >= PromoStartDate && currentTime < PromoEndDate) 
		{
			return false;
		}
		return true;
	}
}
