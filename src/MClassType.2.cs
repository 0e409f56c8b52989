/// <summary>
/// Holds the per-class stat modifiers from class_type: a text ID name and six floats for HP,
/// attack, defence, recovery, ldmg (LessDamage) and resi (Resist). FromDict reads them after the
/// base fields with Convert.ToSingle, and ToDict writes them back under identical keys. The
/// properties are read-only views of the fields.
/// </summary>
public class MClassType : EvbeDor.MBaseObject
{
	public string _nm; // The text string name like "CLASS_BOSS"
	public float hp;
	public float atk;
	public float def;
	public float rec;
	public float ldmg;
	public float resi;

	public MClassType()
	{
	}

	public override void FromDict( EvbeDor.DictionaryExtended info )
	{
		base.FromDict(info);
		this._nm = info.Get<string>("_nm");
		// Convert.ToSingle on a boxed value lets integer or double source data load alike, and a
		// null value yields 0 instead of throwing.
		this.hp = System.Convert.ToSingle(info.Get<object>("hp"));
		this.atk = System.Convert.ToSingle(info.Get<object>("atk"));
		this.def = System.Convert.ToSingle(info.Get<object>("def"));
		this.rec = System.Convert.ToSingle(info.Get<object>("rec"));
		this.ldmg = System.Convert.ToSingle(info.Get<object>("ldmg"));
		this.resi = System.Convert.ToSingle(info.Get<object>("resi"));
	}

	public override System.Collections.Generic.Dictionary< string, object > ToDict( )
	{
		System.Collections.Generic.Dictionary< string, object > dict = base.ToDict();
		// These keys mirror FromDict exactly, so a ToDict result fed back through FromDict
		// restores every field.
		dict.Add("_nm", _nm);
		dict.Add("hp", hp);
		dict.Add("atk", atk);
		dict.Add("def", def);
		dict.Add("rec", rec);
		dict.Add("ldmg", ldmg);
		dict.Add("resi", resi);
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

	public float LessDamage
	{
		get { return this.ldmg; }
	}

	public float Resist
	{
		get { return this.resi; }
	}

	public override string getTableName() { return "class_type"; }
}
