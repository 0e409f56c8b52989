/*
 * Holds the reward type and amount of a daily_login_thirty_day row. The type is stored as an int
 * and cast to the nested enum on read, and ToDict casts it back to an int.
 */
using System;
using EvbeDor;

public class MDailyLoginReward : EvbeDor.MBaseObject
{
	public enum DailyLoginRewardType
	{
		None,
		/// <summary>
		/// None is implicitly 0 and the rest count up from Gold = 1, so SocialPoints is 2 and
		/// HeroPower is 9; a stored int outside 0..9 still casts without error.
		/// </summary>
		Gold = 1,
		SocialPoints,
		Item,
		Material,
		Diamonds,
		Unit,
		EvolutionMaterial,
		Energy,
		HeroPower,
	}
	
	public DailyLoginRewardType rt;
	public uint rai;
	
	public MDailyLoginReward()
	{
	}
	
	public override void FromDict( EvbeDor.DictionaryExtended info )
	{
		base.FromDict(info);
		this.rt = (DailyLoginRewardType)info.Get<int>("rt");
		// Convert.ToUInt32 throws OverflowException on a negative amount.
		this.rai = Convert.ToUInt32(info.Get<object>("rai"));
	}
	
	public override System.Collections.Generic.Dictionary< string, object > ToDict( )
	{
		System.Collections.Generic.Dictionary< string, object > dict = base.ToDict();
		dict.Add("rt", (int)this.rt);
		dict.Add("rai", this.rai);
		return dict;
	}
	
	public DailyLoginRewardType RewardType
	{
		get { return this.rt; }
	}
	
	public uint RewardAmount
	{
		get { return this.rai; }
	}
	
	public override string getTableName() { return "daily_login_thirty_day"; }
}
