/// <summary>
/// Table record for attack types; both text fields are string IDs, not display text.
/// </summary>
public class MAttackType : EvbeDor.MBaseObject
{
	public string _nm; // Name of the attack; this is a text string ID
	public string _desc; // This is a tet string ID like "DESC_ATK_TYPE_ADVANTAGE"
	
	public MAttackType()
	{
	}

	public override void FromDict( EvbeDor.DictionaryExtended info )
	{
		// The base fields are read first so that the shared columns are filled before this table's
		// own.
		base.FromDict(info);
		this._nm = info.Get<string>("_nm");
		this._desc = info.Get<string>("_desc");
	}

	public override System.Collections.Generic.Dictionary< string, object > ToDict( )
	{
		// The base dictionary is reused, so a key added here that the base already wrote would
		// make Add throw.
		System.Collections.Generic.Dictionary< string, object > dict = base.ToDict();
		dict.Add("_nm", _nm);
		dict.Add("_desc", _desc);
		return dict;
	}

	public string Name
	{
		get { return this._nm; }
	}

	public string Description
	{
		get { return this._desc; }
	}

	public override string getTableName() { return "attack_type"; }
}
