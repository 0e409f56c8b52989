/// <summary>
/// Holds a named element modifier from element_mods with float HP, attack, defence and recovery
/// values. FromDict reads them after the base fields, and ToDict writes them back under matching
/// keys.
/// </summary>
public class MElementMods : EvbeDor.MBaseObject
{
	public string _nm; // The text string name like "ELEMENT_MOD_DEFLECT"
	public float hp;
	public float atk;
	public float def;
	public float rec;
	
	public MElementMods()
	{
	}

	public override void FromDict( EvbeDor.DictionaryExtended info )
	{
		base.FromDict(info);
		this._nm = info.Get<string>("_nm");
		// Convert.ToSingle takes the boxed value whatever its numeric type, so 1 and 1.0 in the
		// data load the same.
		this.hp = System.Convert.ToSingle(info.Get<object>("hp"));
		this.atk = System.Convert.ToSingle(info.Get<object>("atk"));
		this.def = System.Convert.ToSingle(info.Get<object>("def"));
		this.rec = System.Convert.ToSingle(info.Get<object>("rec"));
	}

	public override System.Collections.Generic.Dictionary< string, object > ToDict( )
	{
		System.Collections.Generic.Dictionary< string, object > dict = base.ToDict();
		dict.Add("_nm", _nm);
		dict.Add("hp", hp);
		dict.Add("atk", atk);
		dict.Add("def", def);
		dict.Add("rec", rec);
		return dict;
	}

	public string Name
	{
		get { return this._nm; }
	}

	public float HP
	{
		get { return this.hp; }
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
	
	public override string getTableName() { return "element_mods"; }
}
