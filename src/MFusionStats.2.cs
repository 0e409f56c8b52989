/// <summary>
/// Holds four integer fusion values for HP, attack, recovery and defence from fusion_stats.
/// FromDict reads each with Get&lt;int&gt; after the base fields, and ToDict writes them back under
/// the same keys.
/// </summary>
public class MFusionStats : EvbeDor.MBaseObject
{
	public int hpf;
	public int atkf;
	public int recf;
	public int deff;

	public MFusionStats()
	{
	}

	public override void FromDict( EvbeDor.DictionaryExtended info )
	{
		base.FromDict(info);
		// These values are read in a different order from the field declarations, which has no
		// effect because each key is looked up by name.
		this.hpf = info.Get<int>("hpf");
		this.atkf = info.Get<int>("atkf");
		this.deff = info.Get<int>("deff");
		this.recf = info.Get<int>("recf");
	}

	public override System.Collections.Generic.Dictionary< string, object > ToDict( )
	{
		System.Collections.Generic.Dictionary< string, object > dict = base.ToDict();
		dict.Add("hpf", hpf);
		dict.Add("atkf", atkf);
		dict.Add("deff", deff);
		dict.Add("recf", recf);
		return dict;
	}

	public int HPFusion
	{
		get { return this.hpf; }
	}

	public int AttackFusion
	{
		get { return this.atkf; }
	}

	public int RecoveryFusion
	{
		get { return this.recf; }
	}

	public int DefenceFusion
	{
		get { return this.deff; }
	}

	public override string getTableName() { return "fusion_stats"; }
}
