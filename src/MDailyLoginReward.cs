/*
 * Thirty-day login reward record holding a reward type, stored as an int, and an unsigned reward
 * amount.
 */
using System.Collections.Generic;
using EvbeDor;

public class MDailyLoginReward : MBaseObject
{
	/// <summary>
	/// Stored by position, from None = 0 to HeroPower = 9, so inserting or reordering members
	/// changes what saved numbers mean.
	/// </summary>
	public enum DailyLoginRewardType
	{
		None,
		Gold,
		SocialPoints,
		Item,
		Material,
		Diamonds,
		Unit,
		EvolutionMaterial,
		Energy,
		HeroPower
	}

	public DailyLoginRewardType rt;
	public uint rai;

	public MDailyLoginReward() : base() {}

	public override void FromDict(DictionaryExtended info)
	{
		base.FromDict(info);
		rt = (DailyLoginRewardType)info.Get<int>("rt");
		// A negative or too-large stored value throws OverflowException; null gives 0.
		rai = System.Convert.ToUInt32(info.Get<object>("rai"));
	}

	public override Dictionary<string, object> ToDict()
	{
		Dictionary<string, object> info = base.ToDict();
		info.Add("rt", (int)rt);
		info.Add("rai", rai);
		return info;
	}

	public DailyLoginRewardType RewardType { get { return rt; } }
	public uint RewardAmount { get { return rai; } }

	public override string getTableName() {
		return "daily_login_thirty_day";
	}
}
