/// <summary>
/// Holds the attack, defence and recovery floats of a battle_placement_bonus row. FromDict reads
/// them after the base fields and ToDict appends them, each under the field's own name.
/// </summary>
public class MBattlePlacementBonus : EvbeDor.MBaseObject
{
	public float atk;
	public float def; 
	public float rec;
	
	public MBattlePlacementBonus()
	{
	}

	public override void FromDict( EvbeDor.DictionaryExtended info )
	{
		base.FromDict(info);
		this.atk = System.Convert.ToSingle(info.Get<object>("atk"));
		this.def = System.Convert.ToSingle(info.Get<object>("def"));
		this.rec = System.Convert.ToSingle(info.Get<object>("rec"));
	}

	public override System.Collections.Generic.Dictionary< string, object > ToDict( )
	{
		System.Collections.Generic.Dictionary< string, object > dict = base.ToDict();
		// These keys must match the ones FromDict reads, or a round trip through a dictionary
		// loses the values.
		dict.Add("atk", atk);
		dict.Add("def", def);
		dict.Add("rec", rec);
		return dict;
	}

	public float Attack
	{
		get { return this.atk; }
	}

	public float Defence
	{
		get { return this.def; }
	}

	public float Recovery
	{
		get { return this.rec; }
	}

	public override string getTableName() { return "battle_placement_bonus"; }
}
