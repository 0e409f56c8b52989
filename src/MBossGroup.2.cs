/// <summary>
/// A boss_group row that adds no data to MMobGroup. Serialization passes straight to the base, and
/// BossId reads the inherited mob_id.
/// </summary>
public class MBossGroup : MMobGroup
{
	public MBossGroup()
	{
	}

	public override void FromDict( EvbeDor.DictionaryExtended info )
	{
		base.FromDict(info);
	}

	public override System.Collections.Generic.Dictionary< string, object > ToDict( )
	{
		System.Collections.Generic.Dictionary< string, object > dict = base.ToDict();
		return dict;
	}

	public uint BossId
	{
		get { return this.mob_id; }
	}

	public override string getTableName() { return "boss_group"; }
}
