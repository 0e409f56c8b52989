/*
 * A skill effect record with a name, description, target and type ids, stat values, affliction
 * settings, HP bounds and a color string. FromDict and ToDict use the same keys besides the base
 * ones, so a saved row loads back unchanged. Each field is exposed through a read-only property
 * that gives its short key a longer name; none of them computes anything.
 */
using System.Collections.Generic;
using EvbeDor;

public class MSkillSubGroup : MBaseObject
{
	public string _nm;
	public string _desc;
	/// <summary>
	/// The three ids are stored as plain integers; this record does not look them up in any other
	/// table.
	/// </summary>
	public int tti;
	public int afi;
	public int sti;
	public int ap;
	public int dfc;
	public int rec;
	public int cr;
	public int hp;
	public int mp;
	public int skc;
	public int tr;
	public int ot;
	public int ld;
	/// <summary>
	/// The next six fields form two triples of the same shape. Each gives type, chance and turns as
	/// the properties below name them: cat, cac and catr for causing an affliction, and rat, rac
	/// and ratr for resisting one.
	/// </summary>
	public int cat;
	public int cac;
	public int catr;
	public int rat;
	public int rac;
	public int ratr;
	/// <summary>
	/// awhg and awhl are the HP bounds exposed as WhenHPMoreThan and WhenHPLessThan. They are
	/// stored as given, and nothing here compares them or checks that one lies below the other.
	/// </summary>
	public int awhg;
	public int awhl;
	/// <summary>
	/// Kept as the raw string; nothing in this class splits or checks it.
	/// </summary>
	public string sci;

	public MSkillSubGroup()
	{
	}

	public override void FromDict(DictionaryExtended info)
	{
		base.FromDict(info);

		_nm = info.Get<string>("_nm");
		_desc = info.Get<string>("_desc");
		tti = info.Get<int>("tti");
		afi = info.Get<int>("afi");
		sti = info.Get<int>("sti");
		ap = info.Get<int>("ap");
		dfc = info.Get<int>("dfc");
		rec = info.Get<int>("rec");
		cr = info.Get<int>("cr");
		hp = info.Get<int>("hp");
		mp = info.Get<int>("mp");
		skc = info.Get<int>("skc");
		tr = info.Get<int>("tr");
		ot = info.Get<int>("ot");
		ld = info.Get<int>("ld");
		cat = info.Get<int>("cat");
		cac = info.Get<int>("cac");
		catr = info.Get<int>("catr");
		rat = info.Get<int>("rat");
		rac = info.Get<int>("rac");
		ratr = info.Get<int>("ratr");
		awhg = info.Get<int>("awhg");
		awhl = info.Get<int>("awhl");
		sci = info.Get<string>("sci");
	}

	public override Dictionary<string, object> ToDict()
	{
		var ret = base.ToDict();

		ret.Add( "_nm", _nm);
		ret.Add( "_desc", _desc);
		ret.Add( "tti", tti);
		ret.Add( "afi", afi);
		ret.Add( "sti", sti);
		ret.Add( "ap", ap);
		ret.Add( "dfc", dfc);
		ret.Add( "rec", rec);
		ret.Add( "cr", cr);
		ret.Add( "hp", hp);
		ret.Add( "mp", mp);
		ret.Add( "skc", skc);
		ret.Add( "tr", tr);
		ret.Add( "ot", ot);
		ret.Add( "ld", ld);
		ret.Add( "cat", cat);
		ret.Add( "cac", cac);
		ret.Add( "catr", catr);
		ret.Add( "rat", rat);
		ret.Add( "rac", rac);
		ret.Add( "ratr", ratr);
		ret.Add( "awhg", awhg);
		ret.Add( "awhl", awhl);
		ret.Add( "sci", sci);

		return ret;
	}
	
	public string SkillName
	{
		get { return _nm; }
	}

	public string SkillDescription
	{
		get { return _desc; }
	}

	public int TargetTypeId
	{
		get { return tti; }
	}

	public int AffectTargetId
	{
		get { return afi; }
	}

	public int SkillTypeId
	{
		get { return sti; }
	}

	public int AttackPower
	{
		get { return ap; }
	}

	public int Defense
	{
		get { return dfc; }
	}

	public int Recovery
	{
		get { return rec; }
	}

	public int Critical
	{
		get { return cr; }
	}

	public int HP
	{
		get { return hp; }
	}

	public int MP
	{
		get { return mp; }
	}

	public int SkillChance
	{
		get { return skc; }
	}

	public int Turn
	{
		get { return tr; }
	}

	public int Others
	{
		get { return ot; }
	}

	public int LessDamage
	{
		get { return ld; }
	}

	public int CauseAfflictionType
	{
		get { return cat; }
	}

	public int CauseAfflictionChance
	{
		get { return cac; }
	}

	public int CauseAfflictionTurn
	{
		get { return catr; }
	}

	public int ResistAfflictionType
	{
		get { return rat; }
	}

	public int ResistAfflictionChance
	{
		get { return rac; }
	}

	public int ResistAfflictionTurn
	{
		get { return ratr; }
	}

	public int WhenHPMoreThan
	{
		get { return awhg; }
	}

	public int WhenHPLessThan
	{
		get { return awhl; }
	}

	public string ColorsToActivate
	{
		get { return sci; }
	}

    public override string getTableName()
    {
		return "skill_sub_group";
    }
}
