/*
 * Master-data row of "fusion_stats" holding four integers for HP, attack, recovery and defence.
 * Each is read from and written to the key of the same name and exposed through a read-only
 * property.
 */
using System.Collections.Generic;
using EvbeDor;

public class MFusionStats : MBaseObject
{
	public int hpf;
	public int atkf;
	public int recf;
	public int deff;

	public MFusionStats() {}

	public override void FromDict ( DictionaryExtended info )
	{
		base.FromDict(info);

		hpf = info.Get<int>("hpf");
		atkf = info.Get<int>("atkf");
		// The read order differs from the order of the field declarations, but each key still goes
		// to its matching field.
		deff = info.Get<int>("deff");
		recf = info.Get<int>("recf");
	}

	public override Dictionary<string, object> ToDict()
	{
		Dictionary<string, object> info = base.ToDict();

		info.Add("hpf", hpf);
		info.Add("atkf", atkf);
		info.Add("deff", deff);
		info.Add("recf", recf);

		return info;
	}


	public int HPFusion
	{
		get
		{
			return hpf;
		}
	}
	
	public int AttackFusion
	{
		get
		{
			return atkf;
		}
	}

	public int	RecoveryFusion
	{
		get
		{
			return recf;
		}
	}

	public int	DefenceFusion
	{
		get
		{
			return deff;
		}
	}
	public override string getTableName()
	{
		return "fusion_stats";
	}
}
