/// <summary>
/// Holds a named hidden bonus from battle_hidden_bonus: a text ID and four float modifiers for
/// attack, defence, recovery and HP. FromDict and ToDict map each field to a key of the same name,
/// and the properties only read them.
/// </summary>
public class MBattleHiddenBonus : EvbeDor.MBaseObject
{
	public string _nm; // The text string name like "HB_FUTURE_UP"
	public float atk;
	public float def; 
	public float rec;
	public float hp;
	
	public MBattleHiddenBonus()
	{
	}

	public override void FromDict( EvbeDor.DictionaryExtended info )
	{
		base.FromDict(info);
		this._nm = info.Get<string>("_nm");
		// Convert.ToSingle accepts whichever numeric type the parsed data holds, so an integer 2
		// in the source becomes 2.0f.
		this.atk = System.Convert.ToSingle(info.Get<object>("atk"));
		this.def = System.Convert.ToSingle(info.Get<object>("def"));
		this.rec = System.Convert.ToSingle(info.Get<object>("rec"));
		this.hp = System.Convert.ToSingle(info.Get<object>("hp"));
	}

	public override System.Collections.Generic.Dictionary< string, object > ToDict( )
	{
		System.Collections.Generic.Dictionary< string, object > dict = base.ToDict();
		dict.Add("_nm", _nm);
		dict.Add("atk", atk);
		dict.Add("def", def);
		dict.Add("rec", rec);
		dict.Add("hp", hp);
		return dict;
	}

	public string Name
	{
		get { return this._nm; }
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

	public float HP
	{
		get { return this.hp; }
	}

	public override string getTableName() { return "battle_hidden_bonus"; }
}
